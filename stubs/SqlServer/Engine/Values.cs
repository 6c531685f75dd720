// Stand-in for SQL Server written for this project (not SQL Server): SQL types, conversions,
// comparison and arithmetic on the CLR values the engine stores.
using System;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
	internal sealed class SqlType
	{
		public string Name;      // lower case, canonical
		public int Length;       // chars or bytes; -1 = max; 0 = not given
		public byte Precision, Scale;

		public SqlType(string name, int length = 0, byte precision = 0, byte scale = 0)
		{
			Name = name; Length = length; Precision = precision; Scale = scale;
		}

		public static readonly SqlType Int = new SqlType("int");
		public static readonly SqlType BigInt = new SqlType("bigint");
		public static readonly SqlType Bit = new SqlType("bit");
		public static readonly SqlType Float = new SqlType("float");
		public static readonly SqlType DateTime = new SqlType("datetime");
		public static readonly SqlType NVarChar = new SqlType("nvarchar", 4000);
		public static readonly SqlType NVarCharMax = new SqlType("nvarchar", -1);
		public static readonly SqlType VarBinaryMax = new SqlType("varbinary", -1);
		public static readonly SqlType Guid = new SqlType("uniqueidentifier");
		public static readonly SqlType Decimal = new SqlType("decimal", 0, 38, 10);

		public bool IsString { get { return Name == "nvarchar" || Name == "varchar" || Name == "nchar" || Name == "char" || Name == "ntext" || Name == "text" || Name == "sysname" || Name == "xml"; } }
		public bool IsBinary { get { return Name == "varbinary" || Name == "binary" || Name == "image" || Name == "timestamp"; } }
		public bool IsDate { get { return Name == "datetime" || Name == "datetime2" || Name == "smalldatetime" || Name == "date"; } }

		/// <summary>Builds a type from its name as written and its arguments (null when absent).</summary>
		public static SqlType FromName(string name, string arg1, string arg2, bool inCast)
		{
			string n = name.ToLowerInvariant();
			switch (n)
			{
				case "integer": n = "int"; break;
				case "dec": n = "decimal"; break;
				case "character": n = "char"; break;
				case "sysname": return new SqlType("nvarchar", 128);
				case "rowversion": n = "timestamp"; break;
				case "double": n = "float"; break;
			}
			switch (n)
			{
				case "int": case "bigint": case "smallint": case "tinyint": case "bit": case "float": case "real":
				case "money": case "smallmoney": case "datetime": case "smalldatetime": case "date": case "datetime2":
				case "time": case "datetimeoffset": case "uniqueidentifier": case "ntext": case "text": case "image": case "xml":
				case "timestamp": case "sql_variant":
					return new SqlType(n, n == "ntext" || n == "text" || n == "image" || n == "xml" ? -1 : 0);
				case "decimal": case "numeric":
					return new SqlType(n, 0, (byte)(arg1 == null ? 18 : int.Parse(arg1)), (byte)(arg2 == null ? 0 : int.Parse(arg2)));
				case "nvarchar": case "varchar": case "nchar": case "char": case "varbinary": case "binary":
					int len;
					if (arg1 == null) len = inCast ? 30 : 1;
					else if (arg1.Equals("max", StringComparison.OrdinalIgnoreCase)) len = -1;
					else len = int.Parse(arg1);
					return new SqlType(n, len);
			}
			return null;
		}

		public ColumnInfo ToColumnInfo(string colName)
		{
			var c = new ColumnInfo { Name = colName, TypeName = Name, Length = Length, Precision = Precision, Scale = Scale };
			switch (Name)
			{
				case "smalldatetime": c.TypeName = "datetime"; break;
				case "smallmoney": c.TypeName = "money"; break;
				case "timestamp": c.TypeName = "binary"; c.Length = 8; break;
				case "xml": c.TypeName = "ntext"; c.Length = -1; break;
				case "sql_variant": c.TypeName = "nvarchar"; c.Length = 4000; break;
				case "datetimeoffset": c.TypeName = "datetime2"; break;
			}
			if (c.TypeName == "money") { c.Precision = 19; c.Scale = 4; }
			if ((c.TypeName == "nvarchar" || c.TypeName == "varchar" || c.TypeName == "varbinary") && c.Length == 0) c.Length = c.TypeName == "nvarchar" ? 4000 : 8000;
			if ((c.TypeName == "nchar" || c.TypeName == "char" || c.TypeName == "binary") && c.Length == 0) c.Length = 1;
			return c;
		}

		public override string ToString()
		{
			if (Name == "decimal" || Name == "numeric") return Name + "(" + Precision + "," + Scale + ")";
			if (Length != 0 && (IsString || IsBinary) && Name != "ntext" && Name != "text" && Name != "image" && Name != "xml")
				return Name + "(" + (Length < 0 ? "max" : Length.ToString()) + ")";
			return Name;
		}

		// Data type precedence, highest first (SQL Server's order).
		static readonly string[] Precedence = {
			"sql_variant", "xml", "datetimeoffset", "datetime2", "datetime", "smalldatetime", "date", "time", "float", "real",
			"decimal", "numeric", "money", "smallmoney", "bigint", "int", "smallint", "tinyint", "bit", "ntext", "text", "image",
			"timestamp", "uniqueidentifier", "nvarchar", "nchar", "varchar", "char", "varbinary", "binary" };

		public static int Rank(SqlType t)
		{
			int i = Array.IndexOf(Precedence, t.Name);
			return i < 0 ? Precedence.Length : i;
		}

		public static SqlType Higher(SqlType a, SqlType b)
		{
			if (a == null) return b;
			if (b == null) return a;
			if (a.Name == b.Name)
			{
				if (a.Length < 0 || b.Length < 0) return a.Length < 0 ? a : b;
				if (a.Length != b.Length) return a.Length > b.Length ? a : b;
				return a.Scale >= b.Scale ? a : b;
			}
			return Rank(a) <= Rank(b) ? a : b;
		}

		public static SqlType OfValue(object v)
		{
			if (v == null) return SqlType.Int;
			if (v is int) return SqlType.Int;
			if (v is long) return SqlType.BigInt;
			if (v is short) return new SqlType("smallint");
			if (v is byte) return new SqlType("tinyint");
			if (v is bool) return SqlType.Bit;
			if (v is double) return SqlType.Float;
			if (v is float) return new SqlType("real");
			if (v is decimal) return SqlType.Decimal;
			if (v is DateTime) return SqlType.DateTime;
			if (v is TimeSpan) return new SqlType("time");
			if (v is Guid) return SqlType.Guid;
			if (v is byte[]) return SqlType.VarBinaryMax;
			return SqlType.NVarChar;
		}
	}

	internal static class Values
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static readonly CompareInfo Cmp = CultureInfo.InvariantCulture.CompareInfo;

		static SqlErrorException ConvFail(object v, SqlType t)
		{
			string tn = t.Name;
			if (t.IsDate && v is string)
				return new SqlErrorException(241, 16, "Conversion failed when converting date and/or time from character string.");
			if (v is string)
				return new SqlErrorException(245, 16, "Conversion failed when converting the nvarchar value '" + v + "' to data type " + tn + ".");
			return new SqlErrorException(529, 16, "Explicit conversion from data type " + SqlType.OfValue(v).Name + " to " + tn + " is not allowed.");
		}

		static SqlErrorException Overflow(string tn)
		{
			return new SqlErrorException(8115, 16, "Arithmetic overflow error converting expression to data type " + tn + ".");
		}

		public static bool IsNumeric(object v)
		{
			return v is int || v is long || v is short || v is byte || v is decimal || v is double || v is float || v is bool;
		}

		static bool IsIntegral(object v) { return v is int || v is long || v is short || v is byte || v is bool; }

		static decimal ToDecimal(object v)
		{
			if (v is bool) return (bool)v ? 1 : 0;
			if (v is double) return (decimal)(double)v;
			if (v is float) return (decimal)(float)v;
			return Convert.ToDecimal(v, Inv);
		}

		static double ToDouble(object v)
		{
			if (v is bool) return (bool)v ? 1 : 0;
			return Convert.ToDouble(v, Inv);
		}

		static long ToLongTruncating(object v, SqlType t)
		{
			try
			{
				if (v is bool) return (bool)v ? 1 : 0;
				if (v is decimal) return (long)decimal.Truncate((decimal)v);
				if (v is double || v is float)
				{
					double d = ToDouble(v);
					if (d > long.MaxValue || d < long.MinValue || double.IsNaN(d)) throw Overflow(t.Name);
					return (long)Math.Truncate(d);
				}
				return Convert.ToInt64(v, Inv);
			}
			catch (OverflowException) { throw Overflow(t.Name); }
		}

		/// <summary>Converts a value to a SQL type the way SQL Server's implicit/explicit conversion does. style is CONVERT's style (0 if none).</summary>
		public static object ConvertTo(object v, SqlType t, int style = 0)
		{
			if (v == null || t == null) return v;
			switch (t.Name)
			{
				case "int": case "bigint": case "smallint": case "tinyint":
					{
						long l;
						if (v is string)
						{
							string s = ((string)v).Trim();
							if (s.Length == 0) l = 0;
							else if (!long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out l)) throw ConvFail(v, t);
						}
						else if (v is DateTime) l = (long)Math.Floor((((DateTime)v) - new DateTime(1900, 1, 1)).TotalDays + 0.5);
						else if (IsNumeric(v)) l = ToLongTruncating(v, t);
						else throw ConvFail(v, t);
						switch (t.Name)
						{
							case "int": if (l < int.MinValue || l > int.MaxValue) throw Overflow("int"); return (int)l;
							case "smallint": if (l < short.MinValue || l > short.MaxValue) throw Overflow("smallint"); return (short)l;
							case "tinyint": if (l < 0 || l > 255) throw Overflow("tinyint"); return (byte)l;
							default: return l;
						}
					}
				case "bit":
					if (v is bool) return v;
					if (v is string)
					{
						string s = ((string)v).Trim();
						if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
						if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
						decimal dm;
						if (s.Length == 0) return false;
						if (decimal.TryParse(s, NumberStyles.Number, Inv, out dm)) return dm != 0;
						throw ConvFail(v, t);
					}
					if (IsNumeric(v)) return ToDecimal(v) != 0;
					throw ConvFail(v, t);
				case "decimal": case "numeric": case "money": case "smallmoney":
					{
						decimal d;
						if (v is string)
						{
							string s = ((string)v).Trim();
							if (t.Name.EndsWith("money")) s = s.TrimStart('$');
							if (!decimal.TryParse(s, NumberStyles.Number, Inv, out d)) throw ConvFail(v, t);
						}
						else if (IsNumeric(v)) { try { d = ToDecimal(v); } catch (OverflowException) { throw Overflow(t.Name); } }
						else throw ConvFail(v, t);
						int scale = t.Name.EndsWith("money") ? 4 : t.Scale;
						d = Math.Round(d, scale, MidpointRounding.AwayFromZero);
						// Money and smallmoney come out of FromName with precision 0, and decimals
						// above precision 28 also skip this test, so none of them ever overflows
						// here. SQL Server raises error 8115 for any value outside the type's
						// range or precision, for example a smallmoney above 214,748.3647.
						if (t.Precision > 0 && t.Precision < 29 && Math.Abs(d) >= Pow10(t.Precision - scale)) throw Overflow(t.Name);
						return d;
					}
				case "float": case "real":
					{
						double d;
						if (v is string)
						{
							if (!double.TryParse(((string)v).Trim(), NumberStyles.Float, Inv, out d))
							{
								if (((string)v).Trim().Length == 0) d = 0; else throw ConvFail(v, t);
							}
						}
						else if (v is DateTime) d = (((DateTime)v) - new DateTime(1900, 1, 1)).TotalDays;
						else if (IsNumeric(v)) d = ToDouble(v);
						else throw ConvFail(v, t);
						if (t.Name == "real") return (float)d;
						return d;
					}
				case "datetime": case "smalldatetime": case "datetime2": case "date": case "datetimeoffset":
					{
						DateTime dt;
						if (v is DateTime) dt = (DateTime)v;
						else if (v is string)
						{
							if (((string)v).Trim().Length == 0) dt = new DateTime(1900, 1, 1);
							else if (!TryParseDate((string)v, out dt)) throw ConvFail(v, t);
						}
						else if (IsNumeric(v) && !(v is bool)) dt = new DateTime(1900, 1, 1).AddDays(ToDouble(v));
						else if (v is TimeSpan) dt = new DateTime(1900, 1, 1) + (TimeSpan)v;
						else throw ConvFail(v, t);
						// A datetimeoffset result here is a plain DateTime that carries no offset,
						// unlike SQL Server, which keeps the time zone offset with the value.
						if (t.Name == "date") dt = dt.Date;
						else if (t.Name == "datetime") dt = RoundDateTime(dt);
						else if (t.Name == "smalldatetime") dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0).AddMinutes(dt.Second >= 30 ? 1 : 0);
						return dt;
					}
				case "time":
					if (v is TimeSpan) return v;
					if (v is DateTime) return ((DateTime)v).TimeOfDay;
					if (v is string) { DateTime d2; if (TryParseDate((string)v, out d2)) return d2.TimeOfDay; }
					throw ConvFail(v, t);
				case "uniqueidentifier":
					if (v is Guid) return v;
					if (v is string) { Guid g; if (System.Guid.TryParse(((string)v).Trim(), out g)) return g; throw new SqlErrorException(8169, 16, "Conversion failed when converting from a character string to uniqueidentifier."); }
					if (v is byte[] && ((byte[])v).Length == 16) return new Guid((byte[])v);
					throw ConvFail(v, t);
				case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "xml": case "sysname": case "sql_variant":
					{
						string s = ToSqlString(v, t, style);
						if (t.Length > 0 && s.Length > t.Length) s = s.Substring(0, t.Length); // explicit conversion truncates
						if ((t.Name == "nchar" || t.Name == "char") && t.Length > 0 && s.Length < t.Length) s = s.PadRight(t.Length);
						return s;
					}
				case "varbinary": case "binary": case "image": case "timestamp":
					{
						// Only byte arrays, strings, int, long, Guid and bool convert to binary;
						// decimal, float, smallint, tinyint and date values raise a conversion
						// error. SQL Server converts these to binary as well, so CAST(1.5 AS
						// varbinary) succeeds there.
						byte[] b;
						if (v is byte[]) b = (byte[])v;
						else if (v is string) b = Encoding.Unicode.GetBytes((string)v); // strings carry no varchar/nvarchar mark: taken as nvarchar
						else if (v is int) { int i = (int)v; b = new[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i }; }
						else if (v is long) { b = BitConverter.GetBytes((long)v); Array.Reverse(b); }
						else if (v is Guid) b = ((Guid)v).ToByteArray();
						else if (v is bool) b = new[] { (byte)((bool)v ? 1 : 0) };
						else throw ConvFail(v, t);
						if (t.Length > 0 && b.Length > t.Length) { var c = new byte[t.Length]; Array.Copy(b, c, t.Length); b = c; }
						return b;
					}
			}
			return v;
		}

		static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }

		public static DateTime RoundDateTime(DateTime dt)
		{
			// datetime keeps 1/300 s
			long ticks = dt.Ticks % TimeSpan.TicksPerSecond;
			double ms = ticks / 10000.0;
			double rounded = Math.Round(ms * 0.3) / 0.3;
			return new DateTime(dt.Ticks - ticks + (long)Math.Round(rounded * 10000));
		}

		static readonly string[] DateFormats = {
			"yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
			"yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyy-MM-dd HH:mm",
			"M/d/yyyy", "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm tt", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss.FFF",
			"M-d-yyyy", "M.d.yyyy", "MMM d yyyy", "MMM d yyyy h:mmtt", "MMM d yyyy h:mm tt", "MMM dd yyyy hh:mmtt", "d MMM yyyy",
			"HH:mm", "HH:mm:ss", "HH:mm:ss.FFFFFFF", "h:mm tt", "h:mmtt" };

		public static bool TryParseDate(string s, out DateTime dt)
		{
			s = s.Trim();
			if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out dt))
			{
				if (dt.Year == 1 && dt.Month == 1 && dt.Day == 1) dt = new DateTime(1900, 1, 1) + dt.TimeOfDay;
				return true;
			}
			return DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out dt);
		}

		/// <summary>Text form of a value as CONVERT(nvarchar, v[, style]) gives it.</summary>
		public static string ToSqlString(object v, SqlType t = null, int style = 0)
		{
			if (v == null) return null;
			if (v is string) return (string)v;
			if (v is bool) return (bool)v ? "1" : "0";
			if (v is DateTime)
			{
				var d = (DateTime)v;
				switch (style)
				{
					case 1: return d.ToString("MM/dd/yy", Inv);
					case 24: return d.ToString("HH:mm:ss", Inv);
					// Every style other than 1 and 24 falls to the datetime style-0 form 'mon dd
					// yyyy hh:miAM', and so does a date or datetime2 value. SQL Server's CONVERT
					// formats each style in its own way, giving 'yyyy-mm-dd hh:mi:ss' for style
					// 120, and it gives 'yyyy-mm-dd' for a date by default.
					default:
						string mon = d.ToString("MMM", Inv);
						string day = d.Day.ToString(Inv).PadLeft(2);
						string hour = (d.Hour % 12 == 0 ? 12 : d.Hour % 12).ToString(Inv).PadLeft(2);
						return mon + " " + day + " " + d.Year + " " + hour + ":" + d.Minute.ToString("00", Inv) + (d.Hour < 12 ? "AM" : "PM");
				}
			}
			if (v is double)
			{
				// style 0: at most 6 significant digits, exponent as e+006
				string g = ((double)v).ToString("G6", Inv);
				int e = g.IndexOf('E');
				if (e < 0) return g;
				int exp = int.Parse(g.Substring(e + 1), Inv);
				return g.Substring(0, e) + "e" + (exp < 0 ? "-" : "+") + Math.Abs(exp).ToString("000", Inv);
			}
			// A real is written with all the digits needed to round-trip it. SQL Server's style 0
			// caps real, like float, at six significant digits, so 1.2345678 would come back as
			// 1.23457 there.
			if (v is float) return ((float)v).ToString("R", Inv);
			if (v is decimal) return ((decimal)v).ToString(Inv);
			if (v is byte[])
			{
				var b = (byte[])v;
				if (t != null && (t.Name == "varchar" || t.Name == "char")) return Encoding.GetEncoding(28591).GetString(b);
				return Encoding.Unicode.GetString(b, 0, b.Length & ~1);
			}
			if (v is Guid) return ((Guid)v).ToString().ToUpperInvariant();
			if (v is TimeSpan) return ((TimeSpan)v).ToString("hh\\:mm\\:ss\\.fffffff", Inv);
			return Convert.ToString(v, Inv);
		}

		/// <summary>Converts a computed value to a result column's type without cutting strings or binaries short.</summary>
		public static object Coerce(object v, SqlType t)
		{
			if (v == null) return null;
			if (t.IsString) return v is string ? v : ConvertTo(v, new SqlType(t.Name == "nchar" || t.Name == "char" ? "nvarchar" : t.Name, -1));
			if (t.IsBinary) return v is byte[] ? v : ConvertTo(v, new SqlType(t.Name, -1));
			return ConvertTo(v, t);
		}

		/// <summary>Converts for storing into a column: as ConvertTo, but a too long string is error 8152.</summary>
		public static object ConvertForStore(object v, SqlType t, string column)
		{
			if (v == null) return null;
			if (t.IsString && t.Length > 0)
			{
				string s = v is string ? (string)v : ToSqlString(v, t);
				if (s.Length > t.Length && s.TrimEnd().Length > t.Length)
					throw new SqlErrorException(8152, 16, "String or binary data would be truncated.");
				return ConvertTo(s.Length > t.Length ? s.TrimEnd() : s, t);
			}
			if (t.IsBinary && t.Length > 0)
			{
				object b = ConvertTo(v, new SqlType(t.Name, -1));
				if (((byte[])b).Length > t.Length) throw new SqlErrorException(8152, 16, "String or binary data would be truncated.");
				return b;
			}
			return ConvertTo(v, t);
		}

		/// <summary>Compares two non-null values after converting to the type of higher precedence. Strings compare case-insensitively, trailing blanks ignored.</summary>
		public static int Compare(object a, object b)
		{
			if (a is string && b is string) return CompareStrings((string)a, (string)b);
			if (a.GetType() == b.GetType() && a is IComparable && !(a is string)) return ((IComparable)a).CompareTo(b);
			if (IsNumeric(a) && IsNumeric(b))
			{
				if (a is double || b is double || a is float || b is float) return ToDouble(a).CompareTo(ToDouble(b));
				if (IsIntegral(a) && IsIntegral(b)) return ToLongTruncating(a, SqlType.BigInt).CompareTo(ToLongTruncating(b, SqlType.BigInt));
				return ToDecimal(a).CompareTo(ToDecimal(b));
			}
			SqlType ta = SqlType.OfValue(a), tb = SqlType.OfValue(b);
			SqlType hi = SqlType.Higher(ta, tb);
			if (a is byte[] && b is byte[]) return CompareBytes((byte[])a, (byte[])b);
			object ca = hi == ta ? a : ConvertTo(a, hi), cb = hi == tb ? b : ConvertTo(b, hi);
			if (ca is string && cb is string) return CompareStrings((string)ca, (string)cb);
			if (ca is byte[] && cb is byte[]) return CompareBytes((byte[])ca, (byte[])cb);
			if (IsNumeric(ca) && IsNumeric(cb)) return Compare(ca, cb);
			return ((IComparable)ca).CompareTo(cb);
		}

		public static int CompareStrings(string a, string b)
		{
			return Cmp.Compare(a.TrimEnd(' '), b.TrimEnd(' '), CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth);
		}

		static int CompareBytes(byte[] a, byte[] b)
		{
			for (int i = 0; i < Math.Min(a.Length, b.Length); i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
			return a.Length.CompareTo(b.Length);
		}

		/// <summary>A key for grouping/DISTINCT that matches Compare's equality for the common cases.</summary>
		public static string Key(object v)
		{
			if (v == null) return "\u0001null";
			if (v is string) return "s" + ((string)v).TrimEnd(' ').ToUpperInvariant();
			// A double or real outside decimal's range fails in ToDecimalSafe and becomes the key
			// n0. All such values therefore group together with zero, whereas SQL Server groups
			// them by their own values.
			if (IsNumeric(v)) return "n" + (ToDecimalSafe(v) / 1.0000000000000000000000000000m).ToString(Inv);
			if (v is DateTime) return "d" + ((DateTime)v).Ticks;
			if (v is byte[]) return "b" + Convert.ToBase64String((byte[])v);
			return "o" + Convert.ToString(v, Inv);
		}

		static decimal ToDecimalSafe(object v)
		{
			try { return ToDecimal(v); } catch (OverflowException) { return 0; }
		}

		public static object Arith(string op, object a, object b)
		{
			if (a == null || b == null) return null;
			if (op == "+" && (a is string || b is string) && !(IsNumeric(a) || IsNumeric(b) || a is DateTime || b is DateTime))
				return ToSqlString(a) + ToSqlString(b);
			if (op == "+" && a is byte[] && b is byte[])
			{
				var x = (byte[])a; var y = (byte[])b; var r = new byte[x.Length + y.Length];
				Array.Copy(x, r, x.Length); Array.Copy(y, 0, r, x.Length, y.Length); return r;
			}
			if (a is TimeSpan || b is TimeSpan)
				throw new SqlErrorException(402, 16, "The data types " + SqlType.OfValue(a).Name + " and " + SqlType.OfValue(b).Name + " are incompatible in the " + OpName(op) + " operator.");
			if (a is DateTime || b is DateTime)
			{
				if (a is DateTime && b is DateTime)
				{
					if (op == "-") return new DateTime(1900, 1, 1) + (((DateTime)a) - ((DateTime)b));
					if (op == "+") return ((DateTime)a) + (((DateTime)b) - new DateTime(1900, 1, 1));
				}
				else if (a is DateTime && (op == "+" || op == "-"))
				{
					double days = ToDouble(ConvertTo(b, SqlType.Float));
					return ((DateTime)a).AddDays(op == "+" ? days : -days);
				}
				else if (b is DateTime && op == "+") return ((DateTime)b).AddDays(ToDouble(ConvertTo(a, SqlType.Float)));
				throw new SqlErrorException(8117, 16, "Operand data type datetime is invalid for " + OpName(op) + " operator.");
			}
			// one side a string: converted to the other's numeric type (string has lower precedence)
			if (a is string) a = ConvertTo(a, SqlType.OfValue(b));
			if (b is string) b = ConvertTo(b, SqlType.OfValue(a));
			if (!IsNumeric(a) || !IsNumeric(b))
				throw new SqlErrorException(8117, 16, "Operand data type " + SqlType.OfValue(IsNumeric(a) ? b : a).Name + " is invalid for " + OpName(op) + " operator.");
			if (a is double || b is double || a is float || b is float)
			{
				double x = ToDouble(a), y = ToDouble(b);
				if ((op == "/" || op == "%") && y == 0) throw DivZero();
				switch (op) { case "+": return x + y; case "-": return x - y; case "*": return x * y; case "/": return x / y; case "%": return x % y; }
			}
			if (a is decimal || b is decimal)
			{
				decimal x = ToDecimal(a), y = ToDecimal(b);
				if ((op == "/" || op == "%") && y == 0) throw DivZero();
				try
				{
					// Decimal division always rounds to 6 decimal places here. SQL Server derives
					// the result scale from the operands' precision and scale; that scale is at
					// least 6 but can be larger, so it may keep more digits.
					switch (op) { case "+": return x + y; case "-": return x - y; case "*": return x * y; case "/": return Math.Round(x / y, 6); case "%": return x % y; }
				}
				catch (OverflowException) { throw Overflow("numeric"); }
			}
			{
				bool wide = a is long || b is long;
				long x = ToLongTruncating(a, SqlType.BigInt), y = ToLongTruncating(b, SqlType.BigInt);
				if (op == "&" || op == "|" || op == "^")
				{
					long r0 = op == "&" ? x & y : op == "|" ? x | y : x ^ y;
					if (a is bool && b is bool) return r0 != 0;
					return wide ? (object)r0 : (int)r0;
				}
				if ((op == "/" || op == "%") && y == 0) throw DivZero();
				long r;
				try
				{
					checked
					{
						switch (op) { case "+": r = x + y; break; case "-": r = x - y; break; case "*": r = x * y; break; case "/": r = x / y; break; default: r = x % y; break; }
					}
				}
				catch (OverflowException) { throw Overflow(wide ? "bigint" : "int"); }
				if (wide) return r;
				if (r > int.MaxValue || r < int.MinValue) throw Overflow("int");
				return (int)r;
			}
		}

		static string OpName(string op)
		{
			switch (op) { case "+": return "add"; case "-": return "subtract"; case "*": return "multiply"; case "/": return "divide"; default: return "modulo"; }
		}

		static SqlErrorException DivZero() { return new SqlErrorException(8134, 16, "Divide by zero error encountered."); }

		public static object Negate(object v)
		{
			if (v == null) return null;
			if (v is int) return -(int)v;
			if (v is long) return -(long)v;
			if (v is short) return -(short)v;
			if (v is byte) return -(int)(byte)v;
			if (v is decimal) return -(decimal)v;
			if (v is double) return -(double)v;
			if (v is float) return -(float)v;
			if (v is string) return Negate(ConvertTo(v, SqlType.Float));
			throw new SqlErrorException(8117, 16, "Operand data type " + SqlType.OfValue(v).Name + " is invalid for minus operator.");
		}

		/// <summary>LIKE with %, _ and [...] classes, case-insensitive; trailing blanks of the value ignored as SQL Server does for the pattern's end.</summary>
		public static bool Like(string s, string p, char? escape)
		{
			return LikeAt(s, 0, p, 0, escape) || LikeAt(s.TrimEnd(' '), 0, p, 0, escape);
		}

		static bool LikeAt(string s, int si, string p, int pi, char? esc)
		{
			while (pi < p.Length)
			{
				char c = p[pi];
				if (esc.HasValue && c == esc.Value && pi + 1 < p.Length)
				{
					if (si >= s.Length || char.ToUpperInvariant(s[si]) != char.ToUpperInvariant(p[pi + 1])) return false;
					si++; pi += 2; continue;
				}
				if (c == '%')
				{
					while (pi < p.Length && p[pi] == '%') pi++;
					if (pi == p.Length) return true;
					for (int k = si; k <= s.Length; k++) if (LikeAt(s, k, p, pi, esc)) return true;
					return false;
				}
				if (si >= s.Length) return false;
				if (c == '_') { si++; pi++; continue; }
				if (c == '[')
				{
					int close = p.IndexOf(']', pi + 1);
					if (close > pi + 1)
					{
						string set = p.Substring(pi + 1, close - pi - 1);
						bool neg = set.StartsWith("^");
						if (neg) set = set.Substring(1);
						bool hit = false;
						char sc = char.ToUpperInvariant(s[si]);
						for (int k = 0; k < set.Length; k++)
						{
							if (k + 2 < set.Length && set[k + 1] == '-')
							{
								if (sc >= char.ToUpperInvariant(set[k]) && sc <= char.ToUpperInvariant(set[k + 2])) hit = true;
								k += 2;
							}
							else if (char.ToUpperInvariant(set[k]) == sc) hit = true;
						}
						if (hit == neg) return false;
						si++; pi = close + 1; continue;
					}
				}
				if (char.ToUpperInvariant(s[si]) != char.ToUpperInvariant(c)) return false;
				si++; pi++;
			}
			return si == s.Length;
		}

		public static bool IsTrue(object v)
		{
			return v is bool && (bool)v;
		}
	}
}
