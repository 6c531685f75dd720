// Stand-in for SQL Server written for this project (not SQL Server): the built-in functions the
// project's SQL uses, aggregates and user-defined functions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
				case "getdate": case "sysdatetime": case "current_timestamp": return Values.RoundDateTime(DateTime.Now);
				case "getutcdate": case "sysutcdatetime": return Values.RoundDateTime(DateTime.UtcNow);
				case "isnull": ArgCount(fx, 2, 2); { object a = Arg(fx, 0, env); if (a != null) return a; if (IsNullLiteral(fx.Args[0])) return Arg(fx, 1, env); Column bc; return Values.ConvertTo(Arg(fx, 1, env), TypeOf(fx.Args[0], env, out bc)); }
				case "coalesce": foreach (var a in fx.Args) { object v = Eval(a, env); if (v != null) return v; } return null;
				case "nullif": ArgCount(fx, 2, 2); { object a = Arg(fx, 0, env), b = Arg(fx, 1, env); return a != null && b != null && Values.Compare(a, b) == 0 ? null : a; }
				case "iif": ArgCount(fx, 3, 3); return Values.IsTrue(Arg(fx, 0, env)) ? Arg(fx, 1, env) : Arg(fx, 2, env);
				case "cast": case "convert": case "try_cast": case "try_convert":
					{
						object v = Arg(fx, 0, env);
						int style = fx.Args.Count > 1 ? Int(Arg(fx, 1, env) ?? 0) : 0;
						if (fx.Name.StartsWith("try_")) { try { return Values.ConvertTo(v, fx.CastType, style); } catch (SqlErrorException) { return null; } }
						if (v is string && fx.CastType.IsDate && style == 103)
						{
							DateTime d; if (DateTime.TryParseExact(((string)v).Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yyyy HH:mm:ss" }, Inv, DateTimeStyles.None, out d)) return d;
						}
						return Values.ConvertTo(v, fx.CastType, style);
					}
				case "ltrim": ArgCount(fx, 1, 1); { string s = Str(Arg(fx, 0, env)); return s == null ? null : s.TrimStart(' '); }
				case "rtrim": ArgCount(fx, 1, 1); { string s = Str(Arg(fx, 0, env)); return s == null ? null : s.TrimEnd(' '); }
				case "trim": ArgCount(fx, 1, 1); { string s = Str(Arg(fx, 0, env)); return s == null ? null : s.Trim(' '); }
				case "len": ArgCount(fx, 1, 1); { string s = Str(Arg(fx, 0, env)); return s == null ? null : (object)s.TrimEnd(' ').Length; }
				case "datalength":
					{
						object v = Arg(fx, 0, env);
						if (v == null) return null;
						if (v is byte[]) return ((byte[])v).Length;
						if (v is string) return ((string)v).Length * 2;
						if (v is int) return 4; if (v is long || v is double || v is DateTime) return 8; if (v is bool || v is byte) return 1;
						return Str(v).Length;
					}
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
						return Inv.CompareInfo.IndexOf(s, find, start - 1, CompareOptions.IgnoreCase) + 1;
					}
				case "patindex":
					{
						string pat = Str(Arg(fx, 0, env)), s = Str(Arg(fx, 1, env));
						if (pat == null || s == null) return null;
						for (int i = 0; i < s.Length; i++)
						{
							string pp = pat.StartsWith("%") ? pat.Substring(1) : pat;
							if (Values.Like(s.Substring(i), pp, null)) return i + 1;
							if (!pat.StartsWith("%")) break;
						}
						return 0;
					}
				case "replace":
					{
						ArgCount(fx, 3, 3);
						string s = Str(Arg(fx, 0, env)), a = Str(Arg(fx, 1, env)), b = Str(Arg(fx, 2, env));
						if (s == null || a == null || b == null) return null;
						if (a.Length == 0) return s;
						var sb = new StringBuilder(); int i = 0;
						while (true)
						{
							int k = Inv.CompareInfo.IndexOf(s, a, i, CompareOptions.IgnoreCase);
							if (k < 0) { sb.Append(s, i, s.Length - i); break; }
							sb.Append(s, i, k - i).Append(b); i = k + a.Length;
						}
						return sb.ToString();
					}
				case "upper": { string s = Str(Arg(fx, 0, env)); return s == null ? null : s.ToUpperInvariant(); }
				case "lower": { string s = Str(Arg(fx, 0, env)); return s == null ? null : s.ToLowerInvariant(); }
				case "reverse": { string s = Str(Arg(fx, 0, env)); if (s == null) return null; var a = s.ToCharArray(); Array.Reverse(a); return new string(a); }
				case "replicate": { string s = Str(Arg(fx, 0, env)); object n = Arg(fx, 1, env); if (s == null || n == null) return null; int k = Int(n); if (k < 0) return null; return string.Concat(Enumerable.Repeat(s, k)); }
				case "space": { object n = Arg(fx, 0, env); if (n == null) return null; int k = Int(n); return k < 0 ? null : new string(' ', k); }
				case "stuff":
					{
						string s = Str(Arg(fx, 0, env)); object st = Arg(fx, 1, env), ln = Arg(fx, 2, env); string ins = Str(Arg(fx, 3, env)) ?? "";
						if (s == null || st == null || ln == null) return null;
						int start = Int(st), len = Int(ln);
						if (start < 1 || start > s.Length || len < 0) return null;
						return s.Substring(0, start - 1) + ins + s.Substring(Math.Min(s.Length, start - 1 + len));
					}
				case "concat": return string.Concat(fx.Args.Select(a => Str(Eval(a, env)) ?? ""));
				case "char": case "nchar": { object n = Arg(fx, 0, env); if (n == null) return null; return ((char)Int(n)).ToString(); }
				case "ascii": case "unicode": { string s = Str(Arg(fx, 0, env)); return string.IsNullOrEmpty(s) ? null : (object)(int)s[0]; }
				case "quotename": { string s = Str(Arg(fx, 0, env)); return s == null ? null : "[" + s.Replace("]", "]]") + "]"; }
				case "str":
					{
						object v = Arg(fx, 0, env); if (v == null) return null;
						int len = fx.Args.Count > 1 ? Int(Arg(fx, 1, env)) : 10, dec = fx.Args.Count > 2 ? Int(Arg(fx, 2, env)) : 0;
						double d = (double)Values.ConvertTo(v, SqlType.Float);
						string s = Math.Round(d, dec, MidpointRounding.AwayFromZero).ToString("F" + dec, Inv);
						return s.Length > len ? new string('*', len) : s.PadLeft(len);
					}
				case "soundex": { string s = Str(Arg(fx, 0, env)); return s == null ? null : Soundex(s); }
				case "difference":
					{
						string a = Str(Arg(fx, 0, env)), b = Str(Arg(fx, 1, env)); if (a == null || b == null) return null;
						string x = Soundex(a), y = Soundex(b); int n = 0; for (int i = 0; i < 4; i++) if (x[i] == y[i]) n++; return n;
					}
				case "isnumeric":
					{
						object v = Arg(fx, 0, env);
						if (v == null) return 0; if (Values.IsNumeric(v)) return 1;
						decimal d; return decimal.TryParse(Str(v).Trim(), NumberStyles.Any, Inv, out d) ? 1 : 0;
					}
				case "isdate": { object v = Arg(fx, 0, env); DateTime d; return v is DateTime || (v is string && Values.TryParseDate((string)v, out d)) ? 1 : 0; }
				case "abs": { object v = Arg(fx, 0, env); if (v == null) return null; return Values.Compare(v, 0) < 0 ? Values.Negate(v) : v; }
				case "sign": { object v = Arg(fx, 0, env); if (v == null) return null; return Values.Compare(v, 0); }
				case "floor": case "ceiling":
					{
						object v = Arg(fx, 0, env); if (v == null) return null;
						if (v is int || v is long || v is short || v is byte) return v;
						if (v is decimal) return fx.Name == "floor" ? Math.Floor((decimal)v) : Math.Ceiling((decimal)v);
						double d = (double)Values.ConvertTo(v, SqlType.Float); return fx.Name == "floor" ? Math.Floor(d) : Math.Ceiling(d);
					}
				case "round":
					{
						object v = Arg(fx, 0, env); object n = Arg(fx, 1, env); if (v == null || n == null) return null;
						int k = Int(n);
						if (v is decimal) return k >= 0 ? Math.Round((decimal)v, k, MidpointRounding.AwayFromZero) : Math.Round((decimal)v / Pow(10, -k), MidpointRounding.AwayFromZero) * Pow(10, -k);
						if (v is double || v is float) { double d = Convert.ToDouble(v, Inv); return k >= 0 ? Math.Round(d, k, MidpointRounding.AwayFromZero) : Math.Round(d / Math.Pow(10, -k), MidpointRounding.AwayFromZero) * Math.Pow(10, -k); }
						if (k >= 0) return v;
						long l = Convert.ToInt64(v, Inv); long m = (long)Math.Pow(10, -k); long r = (long)Math.Round((double)l / m, MidpointRounding.AwayFromZero) * m;
						return v is long ? (object)r : (int)r;
					}
				case "power": { object a = Arg(fx, 0, env), b = Arg(fx, 1, env); if (a == null || b == null) return null; return Values.ConvertTo(Math.Pow(Convert.ToDouble(Values.ConvertTo(a, SqlType.Float)), Convert.ToDouble(Values.ConvertTo(b, SqlType.Float))), SqlType.OfValue(a)); }
				case "sqrt": { object a = Arg(fx, 0, env); return a == null ? null : (object)Math.Sqrt(Convert.ToDouble(Values.ConvertTo(a, SqlType.Float))); }
				case "rand": return new Random().NextDouble();
				case "pi": return Math.PI;
				case "newid": return Guid.NewGuid();
				case "year": case "month": case "day":
					{
						object v = Arg(fx, 0, env); if (v == null) return null;
						var d = (DateTime)Values.ConvertTo(v, SqlType.DateTime);
						return fx.Name == "year" ? d.Year : fx.Name == "month" ? d.Month : d.Day;
					}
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
				case "datediff": case "datediff_big":
					{
						ArgCount(fx, 2, 2);
						object a = Arg(fx, 0, env), b = Arg(fx, 1, env);
						if (a == null || b == null) return null;
						long r = DateDiff(fx.DatePart, (DateTime)Values.ConvertTo(a, SqlType.DateTime), (DateTime)Values.ConvertTo(b, SqlType.DateTime));
						if (fx.Name == "datediff_big") return r;
						if (r > int.MaxValue || r < int.MinValue) throw new SqlErrorException(535, 16, "The datediff function resulted in an overflow. The number of dateparts separating two date/time instances is too large. Try to use datediff with a less precise datepart.");
						return (int)r;
					}
				case "datepart": case "datename":
					{
						ArgCount(fx, 1, 1);
						object v = Arg(fx, 0, env); if (v == null) return null;
						var d = (DateTime)Values.ConvertTo(v, SqlType.DateTime);
						if (fx.Name == "datename")
						{
							if (fx.DatePart == "month") return d.ToString("MMMM", Inv);
							if (fx.DatePart == "weekday") return d.ToString("dddd", Inv);
							return DatePart(fx.DatePart, d).ToString(Inv);
						}
						return DatePart(fx.DatePart, d);
					}
				case "eomonth": { object v = Arg(fx, 0, env); if (v == null) return null; var d = (DateTime)Values.ConvertTo(v, SqlType.DateTime); return new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)); }
				case "object_id":
					{
						string n = Str(Arg(fx, 0, env)); if (n == null) return null;
						return db.ObjectIdOf(BareName(n));
					}
				case "object_name": { object v = Arg(fx, 0, env); return v == null ? null : db.NameOfObjectId(Int(v)); }
				case "columnproperty":
					{
						object id = Arg(fx, 0, env); string col = Str(Arg(fx, 1, env)), prop = Str(Arg(fx, 2, env));
						if (id == null || col == null || prop == null) return null;
						string tn = db.NameOfObjectId(Int(id)); Table t;
						if (tn == null || !db.Tables.TryGetValue(tn, out t)) return null;
						int ci = t.ColumnIndex(col); if (ci < 0) return null;
						switch (prop.ToLowerInvariant())
						{
							case "isidentity": return t.Columns[ci].Identity ? 1 : 0;
							case "allowsnull": return t.Columns[ci].Nullable ? 1 : 0;
							case "precision": return t.Columns[ci].Type.Length != 0 ? t.Columns[ci].Type.Length : (int)t.Columns[ci].Type.Precision;
							case "scale": return (int)t.Columns[ci].Type.Scale;
							case "iscomputed": return 0;
						}
						return null;
					}
				case "db_name": return db.Name;
				case "db_id": return 5;
				case "scope_identity": return scopeIdentity;
				case "ident_current": { string n = Str(Arg(fx, 0, env)); Table t; if (n == null || !db.Tables.TryGetValue(BareName(n), out t) || t.IdentityColumn == null) return null; return t.IdentityLast.HasValue ? (decimal)t.IdentityLast.Value : (decimal)t.IdentityColumn.Seed; }
				case "host_name": return Environment.MachineName;
				case "suser_sname": case "suser_name": case "user_name": case "current_user": case "system_user": case "session_user": return "dbo";
				case "app_name": return "";
				case "error_message": return catchError == null ? null : catchError.Message;
				case "error_number": return catchError == null ? null : (object)catchError.Number;
				case "error_severity": return catchError == null ? null : (object)(int)catchError.Class;
				case "error_state": return catchError == null ? null : (object)(int)catchError.State;
				case "error_line": return catchError == null ? null : (object)1;
				case "error_procedure": return catchError == null ? null : env.Frame.Routine;
				case "xact_state": return tranCount > 0 ? 1 : 0;
				case "key_guid":
					{
						string n = Str(Arg(fx, 0, env)); Guid g;
						return n != null && db.SymmetricKeys.TryGetValue(n, out g) && !n.StartsWith("##") ? (object)g : null;
					}
				case "encryptbykey": case "decryptbykey": throw new UnsupportedException("the encryption functions");
			}
			throw new UnsupportedException("the function " + fx.Name.ToUpperInvariant() + "()");
		}

		static decimal Pow(int b, int e) { decimal r = 1; for (int i = 0; i < e; i++) r *= b; return r; }

		internal static string BareName(string n)
		{
			var parts = n.Split('.');
			return parts[parts.Length - 1].Trim().Trim('[', ']', '"');
		}

		static DateTime DateAdd(string part, int n, DateTime d)
		{
			switch (part)
			{
				case "year": return d.AddYears(n);
				case "quarter": return d.AddMonths(3 * n);
				case "month": return d.AddMonths(n);
				case "dayofyear": case "day": case "weekday": return d.AddDays(n);
				case "week": return d.AddDays(7.0 * n);
				case "hour": return d.AddHours(n);
				case "minute": return d.AddMinutes(n);
				case "second": return d.AddSeconds(n);
				case "millisecond": return d.AddMilliseconds(n);
				case "microsecond": return d.AddTicks(10L * n);
				default: return d.AddTicks(n / 100);
			}
		}

		static long DateDiff(string part, DateTime a, DateTime b)
		{
			switch (part)
			{
				case "year": return b.Year - a.Year;
				case "quarter": return (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3;
				case "month": return (b.Year - a.Year) * 12 + b.Month - a.Month;
				case "dayofyear": case "day": case "weekday": return (long)(b.Date - a.Date).TotalDays;
				case "week": return (long)((b.Date.AddDays(-(int)b.DayOfWeek)) - (a.Date.AddDays(-(int)a.DayOfWeek))).TotalDays / 7;
				case "hour": return (Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
				case "minute": return (Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
				case "second": return (Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
				case "millisecond": return (Trunc(b, TimeSpan.TicksPerMillisecond) - Trunc(a, TimeSpan.TicksPerMillisecond)) / TimeSpan.TicksPerMillisecond;
				case "microsecond": return (b.Ticks - a.Ticks) / 10;
				default: return (b.Ticks - a.Ticks) * 100;
			}
		}

		static long Trunc(DateTime d, long unit) { return d.Ticks - d.Ticks % unit; }

		static int DatePart(string part, DateTime d)
		{
			switch (part)
			{
				case "year": return d.Year;
				case "quarter": return (d.Month - 1) / 3 + 1;
				case "month": return d.Month;
				case "dayofyear": return d.DayOfYear;
				case "day": return d.Day;
				case "week": { var jan1 = new DateTime(d.Year, 1, 1); return (d.DayOfYear - 1 + (int)jan1.DayOfWeek) / 7 + 1; }
				case "weekday": return (int)d.DayOfWeek + 1;
				case "hour": return d.Hour;
				case "minute": return d.Minute;
				case "second": return d.Second;
				case "millisecond": return d.Millisecond;
				case "microsecond": return (int)(d.Ticks % TimeSpan.TicksPerSecond / 10);
				default: return (int)(d.Ticks % TimeSpan.TicksPerSecond * 100);
			}
		}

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
			if (fx.Star) return fx.Name == "count_big" ? (object)(long)env.Group.Count : env.Group.Count;
			if (fx.Args.Count != 1) throw new SqlErrorException(174, 15, "The " + fx.Name + " function requires 1 argument(s).");
			var vals = new List<object>();
			foreach (var row in env.Group)
			{
				object v = Eval(fx.Args[0], new Env { Scope = env.Scope, Row = row, Outer = env.Outer, Frame = env.Frame });
				if (v != null) vals.Add(v);
			}
			if (fx.Distinct) { var seen = new HashSet<string>(); vals = vals.Where(v => seen.Add(Values.Key(v))).ToList(); }
			switch (fx.Name)
			{
				case "count": return vals.Count;
				case "count_big": return (long)vals.Count;
				case "min": case "max":
					{
						object best = null;
						foreach (var v in vals) if (best == null || (fx.Name == "min" ? Values.Compare(v, best) < 0 : Values.Compare(v, best) > 0)) best = v;
						return best;
					}
				case "sum": case "avg":
					{
						if (vals.Count == 0) return null;
						object sum = vals[0] is bool || vals[0] is byte || vals[0] is short ? 0 : vals[0] is int ? (object)0 : vals[0] is long ? (object)0L : vals[0] is decimal ? (object)0m : 0.0;
						if (vals[0] is string) throw new SqlErrorException(8117, 16, "Operand data type nvarchar is invalid for " + fx.Name + " operator.");
						foreach (var v in vals) sum = Values.Arith("+", sum, v is bool ? (object)((bool)v ? 1 : 0) : v);
						if (fx.Name == "sum") return sum;
						return Values.Arith("/", sum, vals.Count);
					}
			}
			throw new UnsupportedException("the aggregate " + fx.Name.ToUpperInvariant() + "()");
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
				case "count_big": case "datediff_big": return SqlType.BigInt;
				case "min": case "max": { var t = argType(0); if (fx.Args.Count == 1) TypeOf(fx.Args[0], env, out baseCol); var b = baseCol; baseCol = b == null ? null : new Column { Name = b.Name, Type = b.Type, Nullable = true }; return t; }
				case "sum": { var t = argType(0); if (t.Name == "tinyint" || t.Name == "smallint" || t.Name == "bit") return SqlType.Int; if (t.Name == "decimal" || t.Name == "numeric") return new SqlType("decimal", 0, 38, t.Scale); if (t.Name == "real") return SqlType.Float; return t; }
				case "avg": { var t = argType(0); if (t.Name == "tinyint" || t.Name == "smallint" || t.Name == "bit") return SqlType.Int; if (t.Name == "decimal" || t.Name == "numeric") return new SqlType("decimal", 0, 38, Math.Max((byte)6, t.Scale)); if (t.Name == "real") return SqlType.Float; return t; }
				case "getdate": case "getutcdate": case "current_timestamp": case "eomonth": return SqlType.DateTime;
				case "sysdatetime": case "sysutcdatetime": return new SqlType("datetime2");
				case "dateadd": { var t = argType(1); return t.IsDate ? t : SqlType.DateTime; }
				case "datediff": case "datepart": case "year": case "month": case "day": case "len": case "charindex": case "patindex":
				case "datalength": case "ascii": case "unicode": case "isnumeric": case "isdate": case "object_id": case "columnproperty": case "db_id":
				case "error_number": case "error_severity": case "error_state": case "error_line": case "xact_state": case "sign": case "difference":
					return SqlType.Int;
				case "datename": case "error_message": case "error_procedure": case "host_name": case "suser_sname": case "suser_name": case "user_name":
				case "current_user": case "system_user": case "session_user": case "app_name": case "object_name": case "db_name": case "quotename":
					return new SqlType("nvarchar", 128);
				case "isnull": { if (IsNullLiteral(fx.Args[0])) return argType(1); var t = argType(0); TypeOf(fx.Args[0], env, out baseCol); return t; }
				case "coalesce": case "iif":
					{
						SqlType t = null;
						for (int i = fx.Name == "iif" ? 1 : 0; i < fx.Args.Count; i++) if (!IsNullLiteral(fx.Args[i])) t = SqlType.Higher(t, argType(i));
						return t ?? SqlType.Int;
					}
				case "nullif": case "abs": case "floor": case "ceiling": case "round": case "power": return argType(0);
				case "cast": case "convert": case "try_cast": case "try_convert": return fx.CastType;
				case "ltrim": case "rtrim": case "trim": case "left": case "right": case "substring": case "upper": case "lower": case "reverse":
				case "replace": case "stuff": case "replicate":
					{
						var t = argType(0);
						if (!t.IsString) return new SqlType("varchar", 8000);
						if (t.Name == "ntext" || t.Name == "text") return new SqlType(t.Name == "ntext" ? "nvarchar" : "varchar", -1);
						if (t.Name == "nchar" || t.Name == "char") return new SqlType(t.Name == "nchar" ? "nvarchar" : "varchar", t.Length);
						if (fx.Name == "replace" || fx.Name == "stuff" || fx.Name == "replicate") return new SqlType(t.Name, t.Name == "nvarchar" ? 4000 : 8000);
						return t;
					}
				case "space": case "str": return new SqlType("varchar", 8000);
				case "char": return new SqlType("char", 1);
				case "nchar": return new SqlType("nchar", 1);
				case "concat": return SqlType.NVarCharMax;
				case "soundex": return new SqlType("varchar", 4);
				case "sqrt": case "rand": case "pi": return SqlType.Float;
				case "newid": case "key_guid": return SqlType.Guid;
				case "scope_identity": case "ident_current": return new SqlType("numeric", 0, 38, 0);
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
