// Stand-in for SQL Server written for this project (not SQL Server): the built-in functions and
// aggregates the project's SQL uses (with the date parts it passes them), ENCRYPTBYKEY and
// DECRYPTBYKEY with the catalog's symmetric keys, and user-defined functions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SqlServerStandIn
{
	internal sealed partial class Session
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		object Arg(FuncExpr fx, int i, Env env) { return i < fx.Args.Count ? Eval(fx.Args[i], env) : null; }

		void ArgCount(FuncExpr fx, int min, int max)
		{
			if (fx.Args.Count < min || fx.Args.Count > max)
				throw new SqlErrorException(174, 15, "The " + fx.Name + " function requires " + (min == max ? min.ToString() : min + " to " + max) + " argument(s).");
		}

		static string Str(object v) { return Values.ToSqlString(v); }
		static int Int(object v) { return (int)Values.ConvertTo(v, SqlType.Int); }

		object CallFunction(FuncExpr fx, Env env)
		{
			Routine udf;
			if (fx.Schema != null || (db.Routines.TryGetValue(fx.Name, out udf) && udf.Kind == "FUNCTION" && !IsAggregateName(fx.Name)))
				return CallScalarFunction(fx.Name, fx.Args.Select(a => Eval(a, env)).ToList());
			if (IsAggregateName(fx.Name)) return Aggregate(fx, env);
			switch (fx.Name)
			{
				case "getdate": return Values.RoundDateTime(DateTime.Now);
				case "getutcdate": return Values.RoundDateTime(DateTime.UtcNow);
				case "scope_identity": ArgCount(fx, 0, 0); return env.Frame.ScopeIdentity;
				case "isnull": ArgCount(fx, 2, 2); { object a = Arg(fx, 0, env); if (a != null) return a; if (IsNullLiteral(fx.Args[0])) return Arg(fx, 1, env); Column bc; return Values.ConvertTo(Arg(fx, 1, env), TypeOf(fx.Args[0], env, out bc)); }
				case "coalesce": foreach (var a in fx.Args) { object v = Eval(a, env); if (v != null) return v; } return null;
				case "convert": case "try_convert":
					{
						object v = Arg(fx, 0, env);
						int style = fx.Args.Count > 1 ? Int(Arg(fx, 1, env) ?? 0) : 0;
						try { return Values.ConvertTo(v, fx.CastType, style); }
						catch (SqlErrorException) when (fx.Name == "try_convert") { return null; }
					}
				case "ltrim": ArgCount(fx, 1, 1); { string s = Str(Arg(fx, 0, env)); return s == null ? null : s.TrimStart(' '); }
				case "rtrim": ArgCount(fx, 1, 1); { string s = Str(Arg(fx, 0, env)); return s == null ? null : s.TrimEnd(' '); }
				case "len": ArgCount(fx, 1, 1); { string s = Str(Arg(fx, 0, env)); return s == null ? null : (object)s.TrimEnd(' ').Length; }
				case "left": case "right":
					{
						ArgCount(fx, 2, 2);
						string s = Str(Arg(fx, 0, env)); object n = Arg(fx, 1, env);
						if (s == null || n == null) return null;
						int k = Int(n);
						if (k < 0) throw new SqlErrorException(536, 16, "Invalid length parameter passed to the " + fx.Name + " function.");
						k = Math.Min(k, s.Length);
						return fx.Name == "left" ? s.Substring(0, k) : s.Substring(s.Length - k);
					}
				case "substring":
					{
						ArgCount(fx, 3, 3);
						string s = Str(Arg(fx, 0, env)); object st = Arg(fx, 1, env), ln = Arg(fx, 2, env);
						if (s == null || st == null || ln == null) return null;
						int start = Int(st), len = Int(ln);
						if (len < 0) throw new SqlErrorException(537, 16, "Invalid length parameter passed to the LEFT or SUBSTRING function.");
						int from = Math.Max(1, start), to = Math.Min(s.Length + 1, start + len);
						return to <= from ? "" : s.Substring(from - 1, to - from);
					}
				case "charindex":
					{
						ArgCount(fx, 2, 3);
						string find = Str(Arg(fx, 0, env)), s = Str(Arg(fx, 1, env));
						if (find == null || s == null) return null;
						int start = fx.Args.Count > 2 ? Math.Max(1, Int(Arg(fx, 2, env) ?? 1)) : 1;
						if (find.Length == 0) return 0;
						if (start > s.Length) return 0;
						// CHARINDEX always compares ignoring case in this stub, whereas SQL Server
						// follows the collation, so under a case-sensitive collation SQL Server
						// can return 0 where this stub finds a match.
						return Inv.CompareInfo.IndexOf(s, find, start - 1, CompareOptions.IgnoreCase) + 1;
					}
				// UPPER, CHAR and SOUNDEX check no argument count here and read only the first
				// argument; SQL Server rejects such a call with the wrong number of arguments.
				case "upper": { string s = Str(Arg(fx, 0, env)); return s == null ? null : s.ToUpperInvariant(); }
				case "char": { object n = Arg(fx, 0, env); if (n == null) return null; return ((char)Int(n)).ToString(); }
				case "soundex": { string s = Str(Arg(fx, 0, env)); return s == null ? null : Soundex(s); }
				case "year": { object v = Arg(fx, 0, env); if (v == null) return null; return ((DateTime)Values.ConvertTo(v, SqlType.DateTime)).Year; }
				case "dateadd":
					{
						ArgCount(fx, 2, 2);
						object n = Arg(fx, 0, env), dv = Arg(fx, 1, env);
						if (n == null || dv == null) return null;
						var d = (DateTime)Values.ConvertTo(dv, SqlType.DateTime);
						int k = Int(n);
						try { return Values.RoundDateTime(DateAdd(fx.DatePart, k, d)); }
						catch (ArgumentOutOfRangeException) { throw new SqlErrorException(517, 16, "Adding a value to a 'datetime' column caused an overflow."); }
					}
				case "datediff":
					{
						ArgCount(fx, 2, 2);
						object a = Arg(fx, 0, env), b = Arg(fx, 1, env);
						if (a == null || b == null) return null;
						long r = DateDiff(fx.DatePart, (DateTime)Values.ConvertTo(a, SqlType.DateTime), (DateTime)Values.ConvertTo(b, SqlType.DateTime));
						if (r > int.MaxValue || r < int.MinValue) throw new SqlErrorException(535, 16, "The datediff function resulted in an overflow. The number of dateparts separating two date/time instances is too large. Try to use datediff with a less precise datepart.");
						return (int)r;
					}
				case "datepart":
					{
						ArgCount(fx, 1, 1);
						object v = Arg(fx, 0, env); if (v == null) return null;
						// Only the year part is handled; SQL Server's DATEPART also takes month,
						// day, hour and other parts, which raise UnsupportedException in this
						// stub.
						if (fx.DatePart != "year") throw new UnsupportedException("DATEPART(" + fx.DatePart + ", ...)");
						return ((DateTime)Values.ConvertTo(v, SqlType.DateTime)).Year;
					}
				case "object_id":
					{
						string n = Str(Arg(fx, 0, env)); if (n == null) return null;
						return db.ObjectIdOf(BareName(n));
					}
				case "columnproperty":
					{
						object id = Arg(fx, 0, env); string col = Str(Arg(fx, 1, env)), prop = Str(Arg(fx, 2, env));
						if (id == null || col == null || prop == null) return null;
						string tn = db.NameOfObjectId(Int(id)); Table t;
						if (tn == null || !db.Tables.TryGetValue(tn, out t)) return null;
						int ci = t.ColumnIndex(col); if (ci < 0) return null;
						// Only the IsIdentity property is answered; SQL Server's COLUMNPROPERTY
						// knows many other properties, which raise UnsupportedException here.
						if (prop.Equals("IsIdentity", StringComparison.OrdinalIgnoreCase)) return t.Columns[ci].Identity ? 1 : 0;
						throw new UnsupportedException("COLUMNPROPERTY(..., '" + prop + "')");
					}
				case "error_message": return catchError == null ? null : catchError.Message;
				case "error_severity": return catchError == null ? null : (object)(int)catchError.Class;
				case "error_state": return catchError == null ? null : (object)(int)catchError.State;
				case "key_guid":
					{
						string n = Str(Arg(fx, 0, env)); Guid g;
						return n != null && db.SymmetricKeys.TryGetValue(n, out g) && !n.StartsWith("##") ? (object)g : null;
					}
				// The ciphertext layout is this stub's own: the 16-byte key GUID, then the IV,
				// then the encrypted marker and text. Bytes produced by SQL Server's ENCRYPTBYKEY
				// therefore do not decrypt in this stub.
				case "encryptbykey":
					{
						ArgCount(fx, 2, 2);
						object g = Arg(fx, 0, env), v = Arg(fx, 1, env);
						SymmetricAlgorithm alg = g == null || v == null ? null : OpenKey((Guid)Values.ConvertTo(g, SqlType.Guid));
						if (alg == null) return null;
						Column ignore; // nvarchar as UTF-16, varchar one byte a character
						byte[] plain = v as byte[] ?? (TypeOf(fx.Args[1], env, out ignore).Name.StartsWith("n") ? Encoding.Unicode : Encoding.GetEncoding(28591)).GetBytes(Str(v));
						alg.GenerateIV();
						using (var enc = alg.CreateEncryptor())
						{
							byte[] body = enc.TransformFinalBlock(KeyMagic.Concat(plain).ToArray(), 0, KeyMagic.Length + plain.Length);
							return ((Guid)Values.ConvertTo(g, SqlType.Guid)).ToByteArray().Concat(alg.IV).Concat(body).ToArray();
						}
					}
				case "decryptbykey":
					{
						ArgCount(fx, 1, 1);
						object v = Arg(fx, 0, env); if (v == null) return null;
						var b = (byte[])Values.ConvertTo(v, SqlType.VarBinaryMax);
						SymmetricAlgorithm alg = b.Length < 16 ? null : OpenKey(new Guid(b.Take(16).ToArray()));
						int ivLen = alg == null ? 0 : alg.BlockSize / 8;
						if (alg == null || b.Length < 16 + ivLen) return null;
						try
						{
							byte[] plain;
							using (var dec = alg.CreateDecryptor(alg.Key, b.Skip(16).Take(ivLen).ToArray())) plain = dec.TransformFinalBlock(b, 16 + ivLen, b.Length - 16 - ivLen);
							return plain.Take(KeyMagic.Length).SequenceEqual(KeyMagic) ? plain.Skip(KeyMagic.Length).ToArray() : null;
						}
						catch (CryptographicException) { return null; } // not this key's ciphertext
					}
			}
			throw new UnsupportedException("the function " + fx.Name.ToUpperInvariant() + "()");
		}

		/// <summary>Leads the clear text inside each ciphertext, so DECRYPTBYKEY knows its own key's ciphertext.</summary>
		static readonly byte[] KeyMagic = BitConverter.GetBytes(0xbaadf00d);

		/// <summary>The secret of the symmetric key with this GUID when the session has the key open; otherwise null.</summary>
		SymmetricAlgorithm OpenKey(Guid g)
		{
			string name = db.SymmetricKeys.FirstOrDefault(k => k.Value == g).Key;
			SymmetricAlgorithm alg;
			return name != null && openKeys.Contains(name) && db.KeySecrets.TryGetValue(name, out alg) ? alg : null;
		}

		internal static string BareName(string n)
		{
			var parts = n.Split('.');
			return parts[parts.Length - 1].Trim().Trim('[', ']', '"');
		}

		/// <summary>
		/// Only day, week and minute are handled; SQL Server's DATEADD accepts many more date parts
		/// (year, month, hour, second and others), which raise UnsupportedException here.
		/// </summary>
		static DateTime DateAdd(string part, int n, DateTime d)
		{
			switch (part)
			{
				case "day": return d.AddDays(n);
				case "week": return d.AddDays(7.0 * n);
				case "minute": return d.AddMinutes(n);
			}
			throw new UnsupportedException("DATEADD(" + part + ", ...)");
		}

		/// <summary>
		/// Only minute and second are handled; SQL Server's DATEDIFF accepts many more date parts,
		/// which raise UnsupportedException here.
		/// </summary>
		static long DateDiff(string part, DateTime a, DateTime b)
		{
			switch (part)
			{
				case "minute": return (Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
				case "second": return (Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
			}
			throw new UnsupportedException("DATEDIFF(" + part + ", ...)");
		}

		static long Trunc(DateTime d, long unit) { return d.Ticks - d.Ticks % unit; }

		static string Soundex(string s)
		{
			const string codes = "01230120022455012623010202"; // A..Z
			var letters = s.Trim().ToUpperInvariant();
			int start = 0;
			while (start < letters.Length && (letters[start] < 'A' || letters[start] > 'Z')) start++;
			if (start >= letters.Length) return "0000";
			var sb = new StringBuilder(); sb.Append(letters[start]);
			char last = codes[letters[start] - 'A'];
			for (int i = start + 1; i < letters.Length && sb.Length < 4; i++)
			{
				char c = letters[i];
				if (c < 'A' || c > 'Z') break;
				char code = codes[c - 'A'];
				if (c == 'H' || c == 'W') continue;
				if (code != '0' && code != last) sb.Append(code);
				last = code;
			}
			return sb.ToString().PadRight(4, '0');
		}

		// ---------- aggregates ----------
		object Aggregate(FuncExpr fx, Env env)
		{
			if (env.Group == null)
				throw new SqlErrorException(147, 15, "An aggregate may not appear in the WHERE clause unless it is in a subquery contained in a HAVING clause or a select list, and the column being aggregated is an outer reference.");
			if (fx.Star) return env.Group.Count;
			if (fx.Args.Count != 1) throw new SqlErrorException(174, 15, "The " + fx.Name + " function requires 1 argument(s).");
			var vals = new List<object>();
			foreach (var row in env.Group)
			{
				object v = Eval(fx.Args[0], new Env { Scope = env.Scope, Row = row, Outer = env.Outer, Frame = env.Frame });
				if (v != null) vals.Add(v);
			}
			if (fx.Name == "count") return vals.Count;
			object best = null;
			foreach (var v in vals) if (best == null || (fx.Name == "min" ? Values.Compare(v, best) < 0 : Values.Compare(v, best) > 0)) best = v;
			return best;
		}

		// ---------- result types of functions ----------
		SqlType FunctionType(FuncExpr fx, Env env, out Column baseCol)
		{
			baseCol = null;
			Column ignore;
			Func<int, SqlType> argType = i => i < fx.Args.Count ? TypeOf(fx.Args[i], env, out ignore) : SqlType.Int;
			Routine r;
			if (fx.Schema != null || (db.Routines.TryGetValue(fx.Name, out r) && r.Kind == "FUNCTION" && !IsAggregateName(fx.Name)))
			{
				if (db.Routines.TryGetValue(fx.Name, out r) && r.Kind == "FUNCTION")
				{
					try { var h = ParsedRoutine(r); if (h.ReturnType != null) return h.ReturnType; } catch (SqlErrorException) { }
				}
				return SqlType.NVarChar;
			}
			switch (fx.Name)
			{
				case "count": return SqlType.Int;
				case "min": case "max": { var t = argType(0); if (fx.Args.Count == 1) TypeOf(fx.Args[0], env, out baseCol); var b = baseCol; baseCol = b == null ? null : new Column { Name = b.Name, Type = b.Type, Nullable = true }; return t; }
				case "getdate": case "getutcdate": return SqlType.DateTime;
				case "scope_identity": return new SqlType("numeric", 0, 38, 0);
				case "dateadd": { var t = argType(1); return t.IsDate ? t : SqlType.DateTime; }
				case "datediff": case "datepart": case "year": case "len": case "charindex": case "object_id": case "columnproperty":
				case "error_severity": case "error_state":
					return SqlType.Int;
				// SQL Server's ERROR_MESSAGE returns nvarchar(4000), while this stub describes its
				// result as nvarchar(128).
				case "error_message": return new SqlType("nvarchar", 128);
				case "isnull": { if (IsNullLiteral(fx.Args[0])) return argType(1); var t = argType(0); TypeOf(fx.Args[0], env, out baseCol); return t; }
				case "coalesce":
					{
						SqlType t = null;
						for (int i = 0; i < fx.Args.Count; i++) if (!IsNullLiteral(fx.Args[i])) t = SqlType.Higher(t, argType(i));
						return t ?? SqlType.Int;
					}
				case "convert": case "try_convert": return fx.CastType;
				case "ltrim": case "rtrim": case "left": case "right": case "substring": case "upper":
					{
						var t = argType(0);
						if (!t.IsString) return new SqlType("varchar", 8000);
						if (t.Name == "ntext" || t.Name == "text") return new SqlType(t.Name == "ntext" ? "nvarchar" : "varchar", -1);
						if (t.Name == "nchar" || t.Name == "char") return new SqlType(t.Name == "nchar" ? "nvarchar" : "varchar", t.Length);
						return t;
					}
				case "char": return new SqlType("char", 1);
				case "soundex": return new SqlType("varchar", 4);
				case "key_guid": return SqlType.Guid;
				case "encryptbykey": case "decryptbykey": return new SqlType("varbinary", 8000);
			}
			throw new UnsupportedException("the function " + fx.Name.ToUpperInvariant() + "()");
		}

		// ---------- user-defined functions ----------
		Routine FunctionRoutine(string name)
		{
			Routine r;
			if (!db.Routines.TryGetValue(name, out r) || r.Kind != "FUNCTION")
				throw new SqlErrorException(4121, 16, "Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo." + name + "\", or the name is ambiguous.");
			return r;
		}

		Frame BindFunction(Routine r, Parser.RoutineHeader h, List<object> args)
		{
			if (args.Count > h.Params.Count) throw new SqlErrorException(8144, 16, "Procedure or function " + r.Name + " has too many arguments specified.");
			if (args.Count < h.Params.Count) throw new SqlErrorException(313, 16, "An insufficient number of arguments were supplied for the procedure or function " + r.Name + ".");
			var f = new Frame { Routine = r.Name };
			for (int i = 0; i < h.Params.Count; i++)
				f.Vars[h.Params[i].Name] = new Variable { Type = h.Params[i].Type, Value = Values.ConvertTo(args[i], h.Params[i].Type) };
			return f;
		}

		Parser.RoutineHeader ParsedFunction(Routine r)
		{
			try { return ParsedRoutine(r); }
			catch (SqlErrorException e) { throw new UnsupportedException("function '" + r.Name + "' (" + TrimUnsupported(e.Message) + ")"); }
		}

		object CallScalarFunction(string name, List<object> args)
		{
			Routine r = FunctionRoutine(name);
			var h = ParsedFunction(r);
			if (h.ReturnType == null) throw new SqlErrorException(4121, 16, "Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo." + name + "\", or the name is ambiguous.");
			var f = BindFunction(r, h, args);
			Enter();
			int savedRowCount = rowCount;
			var saved = results;
			results = new List<StatementResult>();
			try { RunList(h.Body, f); }
			finally { depth--; results = saved; rowCount = savedRowCount; }
			return Values.ConvertTo(f.ReturnValue, h.ReturnType);
		}

		Table CallTableFunction(string name, List<object> args)
		{
			Routine r = FunctionRoutine(name);
			var h = ParsedFunction(r);
			var f = BindFunction(r, h, args);
			Enter();
			int savedRowCount = rowCount;
			var saved = results;
			results = new List<StatementResult>();
			try
			{
				if (h.InlineQuery != null)
				{
					var qr = RunQuery(h.InlineQuery, f, null);
					var t = new Table { Name = name, ObjectId = -1 };
					for (int i = 0; i < qr.Names.Count; i++) t.Columns.Add(new Column { Name = qr.Names[i], Type = qr.Types[i] });
					t.Rows = qr.Rows;
					return t;
				}
				if (h.ReturnTable == null) throw new SqlErrorException(208, 16, "Invalid object name '" + name + "'.");
				var rt = BuildTable(h.ReturnTable, true);
				f.Vars[h.ReturnTableVar] = new Variable { Table = rt };
				RunList(h.Body, f);
				return rt;
			}
			finally { depth--; results = saved; rowCount = savedRowCount; }
		}
	}
}
