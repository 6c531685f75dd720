// Stand-in for SQL Server (not SQL Server), written for this project: TDS data types of the front
// end -- TYPE_INFO and values of RPC parameters (read), of result columns and output parameters (written).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// Parses the TYPE_INFO and values of RPC parameters into CLR objects, and builds TYPE_INFO and
	/// value bytes for result columns and output parameters; Conv turns engine values into the CLR
	/// type a column needs. On the reading side, Read returns a TdsType, and that TdsType then
	/// reads the value that follows. On the writing side, ForColumn picks a type from the declared
	/// SQL type and the column's values, MakeFixed may switch it to a fixed-length code, and
	/// WriteTypeInfo is sent before each WriteValue. Unlike SQL Server, several types are swapped,
	/// widened or clamped, as noted below.
	/// </summary>
	internal enum TdsKind { Null, Int, Bit, Float, Decimal, Money, DateTime, Date, Time, DateTime2, DateTimeOffset, NChar, Char, Binary, Guid, Xml, Variant }

	/// <summary>How a value's length is given: fixed, one byte, two bytes, PLP chunks (max types) or four bytes (text/ntext/image, sql_variant).</summary>
	internal enum TdsLen { Fixed, Byte, UShort, Plp, Long }

	internal sealed class TdsType
	{
		public byte Code;
		public TdsKind Kind;
		public TdsLen Len;
		/// <summary>Fixed size, or maximum length in bytes.</summary>
		public int Size;
		public byte Precision, Scale;
		public byte[] Collation;

		/// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
		public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		public static readonly Encoding Ansi = GetAnsi();
		static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
		static readonly DateTime MinDateTime = new DateTime(1753, 1, 1);

		static Encoding GetAnsi()
		{
			try { return Encoding.GetEncoding(1252); }
			catch (Exception) { return Encoding.GetEncoding(28591); }
		}

		TdsType(byte code, TdsKind kind, TdsLen len, int size) { Code = code; Kind = kind; Len = len; Size = size; }

		// ---------------------------------------------------------------- reading (RPC parameters)

		/// <summary>Reads a TYPE_INFO as an RPC parameter carries it.</summary>
		public static TdsType Read(PayloadReader r)
		{
			byte code = r.Byte();
			TdsType t = FixedType(code);
			if (t != null) return t;
			switch (code)
			{
				case 0x26: return new TdsType(code, TdsKind.Int, TdsLen.Byte, r.Byte());
				case 0x68: return new TdsType(code, TdsKind.Bit, TdsLen.Byte, r.Byte());
				case 0x6D: return new TdsType(code, TdsKind.Float, TdsLen.Byte, r.Byte());
				case 0x6E: return new TdsType(code, TdsKind.Money, TdsLen.Byte, r.Byte());
				case 0x6F: return new TdsType(code, TdsKind.DateTime, TdsLen.Byte, r.Byte());
				case 0x24: return new TdsType(code, TdsKind.Guid, TdsLen.Byte, r.Byte());
				case 0x37: case 0x3F: case 0x6A: case 0x6C:
					t = new TdsType(code, TdsKind.Decimal, TdsLen.Byte, r.Byte());
					t.Precision = r.Byte(); t.Scale = r.Byte();
					return t;
				case 0x28: return new TdsType(code, TdsKind.Date, TdsLen.Byte, 3);
				case 0x29: case 0x2A: case 0x2B:
					t = new TdsType(code, code == 0x29 ? TdsKind.Time : code == 0x2A ? TdsKind.DateTime2 : TdsKind.DateTimeOffset, TdsLen.Byte, 0);
					t.Scale = r.Byte();
					return t;
				case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
				{
					int size = r.UShort();
					TdsKind kind = code == 0xA5 || code == 0xAD ? TdsKind.Binary : code == 0xA7 || code == 0xAF ? TdsKind.Char : TdsKind.NChar;
					t = new TdsType(code, kind, size == 0xFFFF ? TdsLen.Plp : TdsLen.UShort, size);
					if (kind != TdsKind.Binary) t.Collation = r.Bytes(5);
					return t;
				}
				case 0x22: case 0x23: case 0x63:
					t = new TdsType(code, code == 0x22 ? TdsKind.Binary : code == 0x23 ? TdsKind.Char : TdsKind.NChar, TdsLen.Long, r.Int());
					if (code != 0x22) t.Collation = r.Bytes(5);
					return t;
				case 0xF1:
					if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.Chars(r.UShort()); }
					return new TdsType(code, TdsKind.Xml, TdsLen.Plp, -1);
				case 0x62: return new TdsType(code, TdsKind.Variant, TdsLen.Long, r.Int());
				// Types outside this switch, such as table-valued parameters and CLR user-defined
				// types, throw here, whereas SQL Server accepts them as RPC parameters.
				default: throw new NotSupportedException(string.Format("TDS data type 0x{0:X2} is not supported by this stand-in", code));
			}
		}

		static TdsType FixedType(byte code)
		{
			switch (code)
			{
				case 0x1F: return new TdsType(code, TdsKind.Null, TdsLen.Fixed, 0);
				case 0x30: return new TdsType(code, TdsKind.Int, TdsLen.Fixed, 1);
				case 0x32: return new TdsType(code, TdsKind.Bit, TdsLen.Fixed, 1);
				case 0x34: return new TdsType(code, TdsKind.Int, TdsLen.Fixed, 2);
				case 0x38: return new TdsType(code, TdsKind.Int, TdsLen.Fixed, 4);
				case 0x7F: return new TdsType(code, TdsKind.Int, TdsLen.Fixed, 8);
				case 0x3B: return new TdsType(code, TdsKind.Float, TdsLen.Fixed, 4);
				case 0x3E: return new TdsType(code, TdsKind.Float, TdsLen.Fixed, 8);
				case 0x7A: return new TdsType(code, TdsKind.Money, TdsLen.Fixed, 4);
				case 0x3C: return new TdsType(code, TdsKind.Money, TdsLen.Fixed, 8);
				case 0x3A: return new TdsType(code, TdsKind.DateTime, TdsLen.Fixed, 4);
				case 0x3D: return new TdsType(code, TdsKind.DateTime, TdsLen.Fixed, 8);
				default: return null;
			}
		}

		/// <summary>Lower-case SQL name of the type.</summary>
		public string SqlName
		{
			get
			{
				switch (Kind)
				{
					case TdsKind.Int: return Size == 1 ? "tinyint" : Size == 2 ? "smallint" : Size == 8 ? "bigint" : "int";
					case TdsKind.Bit: return "bit";
					case TdsKind.Float: return Size == 4 ? "real" : "float";
					case TdsKind.Decimal: return "decimal"; // SqlClient sends decimal parameters as NUMERICN
					case TdsKind.Money: return Size == 4 ? "smallmoney" : "money";
					case TdsKind.DateTime: return Size == 4 ? "smalldatetime" : "datetime";
					case TdsKind.Date: return "date";
					case TdsKind.Time: return "time";
					case TdsKind.DateTime2: return "datetime2";
					case TdsKind.DateTimeOffset: return "datetimeoffset";
					case TdsKind.NChar: return Code == 0xEF ? "nchar" : Code == 0x63 ? "ntext" : "nvarchar";
					case TdsKind.Char: return Code == 0xAF ? "char" : Code == 0x23 ? "text" : "varchar";
					case TdsKind.Binary: return Code == 0xAD ? "binary" : Code == 0x22 ? "image" : "varbinary";
					case TdsKind.Guid: return "uniqueidentifier";
					case TdsKind.Xml: return "xml";
					case TdsKind.Variant: return "sql_variant";
					default: return "nvarchar";
				}
			}
		}

		/// <summary>Length as SqlParam/ColumnInfo give it: characters for character types, bytes otherwise, -1 for max.</summary>
		public int SqlLength
		{
			get
			{
				if (Len == TdsLen.Plp || (Len == TdsLen.Long && Kind != TdsKind.Variant)) return -1;
				if (Kind == TdsKind.NChar) return Size / 2;
				return Size;
			}
		}

		public object ReadValue(PayloadReader r)
		{
			int len;
			switch (Len)
			{
				case TdsLen.Fixed: len = Size; break;
				case TdsLen.Byte: len = r.Byte(); if (len == 0) return null; break;
				case TdsLen.UShort: len = r.UShort(); if (len == 0xFFFF) return null; break;
				case TdsLen.Long:
					len = r.Int();
					if (len == -1 || (Kind == TdsKind.Variant && len == 0)) return null;
					if (Kind == TdsKind.Variant) return ReadVariant(r, len);
					break;
				default: // PLP
				{
					ulong total = r.ULong();
					if (total == ulong.MaxValue) return null;
					var data = new List<byte>();
					for (uint n; (n = r.UInt()) != 0;) data.AddRange(r.Bytes((int)n));
					return Decode(new PayloadReader(data.ToArray()), data.Count);
				}
			}
			return Kind == TdsKind.Null ? null : Decode(r, len);
		}

		object ReadVariant(PayloadReader r, int len)
		{
			byte code = r.Byte();
			int props = r.Byte();
			int end = r.Pos + props;
			TdsType t = FixedType(code);
			if (t == null)
			{
				switch (code)
				{
					case 0x24: t = new TdsType(code, TdsKind.Guid, TdsLen.Fixed, 16); break;
					case 0x6A: case 0x6C: t = new TdsType(code, TdsKind.Decimal, TdsLen.Fixed, 17) { Precision = r.Byte(), Scale = r.Byte() }; break;
					case 0x28: t = new TdsType(code, TdsKind.Date, TdsLen.Fixed, 3); break;
					case 0x29: t = new TdsType(code, TdsKind.Time, TdsLen.Fixed, 0) { Scale = r.Byte() }; break;
					case 0x2A: t = new TdsType(code, TdsKind.DateTime2, TdsLen.Fixed, 0) { Scale = r.Byte() }; break;
					case 0x2B: t = new TdsType(code, TdsKind.DateTimeOffset, TdsLen.Fixed, 0) { Scale = r.Byte() }; break;
					case 0xA5: case 0xAD: t = new TdsType(code, TdsKind.Binary, TdsLen.Fixed, 0); break;
					case 0xA7: case 0xAF: t = new TdsType(code, TdsKind.Char, TdsLen.Fixed, 0); r.UShort(); t.Collation = r.Bytes(5); break;
					case 0xE7: case 0xEF: t = new TdsType(code, TdsKind.NChar, TdsLen.Fixed, 0); break;
					default: throw new NotSupportedException(string.Format("sql_variant base type 0x{0:X2} is not supported", code));
				}
			}
			r.Pos = end;
			return t.Decode(r, len - 2 - props);
		}

		object Decode(PayloadReader r, int len)
		{
			switch (Kind)
			{
				case TdsKind.Int:
					switch (len) { case 1: return r.Byte(); case 2: return r.Short(); case 4: return r.Int(); default: return r.Long(); }
				case TdsKind.Bit: return r.Byte() != 0;
				case TdsKind.Float: if (len == 4) return r.Float(); return r.Double();
				case TdsKind.Decimal:
				{
					bool positive = r.Byte() == 1;
					byte[] mag = r.Bytes(len - 1);
					// A decimal parameter whose magnitude needs more than 96 bits throws here,
					// since a System.Decimal cannot hold it, though SQL Server takes values of up
					// to 38 digits.
					for (int i = 12; i < mag.Length; i++)
						if (mag[i] != 0) throw new OverflowException("decimal parameter value is too large for this stand-in");
					Array.Resize(ref mag, Math.Max(mag.Length, 12));
					return new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, Scale);
				}
				case TdsKind.Money:
					if (len == 4) return r.Int() / 10000m;
					{ long hi = r.Int(); long lo = r.UInt(); return ((hi << 32) | lo) / 10000m; }
				case TdsKind.DateTime:
					if (len == 4) { int days = r.UShort(); int minutes = r.UShort(); return Base1900.AddDays(days).AddMinutes(minutes); }
					{ int days = r.Int(); uint ticks = r.UInt(); return Base1900.AddDays(days).AddMilliseconds((long)(ticks / 0.3 + 0.5)); }
				case TdsKind.Date: return new DateTime(ReadDays(r) * TimeSpan.TicksPerDay);
				case TdsKind.Time: return new TimeSpan(ReadTimeTicks(r, len));
				case TdsKind.DateTime2: { long t = ReadTimeTicks(r, len - 3); return new DateTime(ReadDays(r) * TimeSpan.TicksPerDay + t); }
				case TdsKind.DateTimeOffset:
				{
					long t = ReadTimeTicks(r, len - 5);
					long utc = ReadDays(r) * TimeSpan.TicksPerDay + t;
					var offset = TimeSpan.FromMinutes(r.Short());
					return new DateTimeOffset(new DateTime(utc + offset.Ticks), offset);
				}
				case TdsKind.NChar: return r.Chars(len / 2);
				case TdsKind.Xml: return r.Chars(len / 2).TrimStart('\uFEFF');
				case TdsKind.Char: return CodePage(Collation).GetString(r.Bytes(len));
				case TdsKind.Binary: return r.Bytes(len);
				case TdsKind.Guid: return new Guid(r.Bytes(16));
				default: r.Skip(len); return null;
			}
		}

		static long ReadDays(PayloadReader r) { return r.Byte() | (r.Byte() << 8) | (r.Byte() << 16); }

		long ReadTimeTicks(PayloadReader r, int n)
		{
			long v = 0;
			for (int i = 0; i < n; i++) v |= (long)r.Byte() << (8 * i);
			for (int s = Scale; s < 7; s++) v *= 10;
			return v;
		}

		static Encoding CodePage(byte[] collation)
		{
			if (collation == null || collation.Length < 5 || collation[4] != 0) return Ansi; // SQL collations used here are Latin1
			int lcid = collation[0] | (collation[1] << 8) | ((collation[2] & 0x0F) << 16);
			try { return lcid == 0x0409 ? Ansi : Encoding.GetEncoding(new CultureInfo(lcid).TextInfo.ANSICodePage); }
			catch (Exception) { return Ansi; }
		}

		// ---------------------------------------------------------------- writing (result columns, output parameters)

		/// <summary>The TYPE_INFO to send for a column (or output parameter) of the given SQL type, widened where the values need it.</summary>
		public static TdsType ForColumn(string typeName, int length, byte precision, byte scale, IEnumerable<object> values)
		{
			string name = (typeName ?? "").Trim().ToLowerInvariant();
			int paren = name.IndexOf('(');
			if (paren >= 0) name = name.Substring(0, paren).Trim();
			byte timeScale = scale > 0 && scale <= 7 ? scale : (byte)7;
			switch (name)
			{
				case "int": return new TdsType(0x26, TdsKind.Int, TdsLen.Byte, 4);
				case "bigint": return new TdsType(0x26, TdsKind.Int, TdsLen.Byte, 8);
				case "smallint": return new TdsType(0x26, TdsKind.Int, TdsLen.Byte, 2);
				case "tinyint": return new TdsType(0x26, TdsKind.Int, TdsLen.Byte, 1);
				case "bit": return new TdsType(0x68, TdsKind.Bit, TdsLen.Byte, 1);
				case "float": return new TdsType(0x6D, TdsKind.Float, TdsLen.Byte, 8);
				case "real": return new TdsType(0x6D, TdsKind.Float, TdsLen.Byte, 4);
				case "money": return new TdsType(0x6E, TdsKind.Money, TdsLen.Byte, 8);
				case "smallmoney": return new TdsType(0x6E, TdsKind.Money, TdsLen.Byte, 4);
				case "datetime": return new TdsType(0x6F, TdsKind.DateTime, TdsLen.Byte, 8);
				case "smalldatetime": return new TdsType(0x6F, TdsKind.DateTime, TdsLen.Byte, 4);
				case "date": return new TdsType(0x28, TdsKind.Date, TdsLen.Byte, 3);
				case "time": return new TdsType(0x29, TdsKind.Time, TdsLen.Byte, 0) { Scale = timeScale };
				case "datetime2": return new TdsType(0x2A, TdsKind.DateTime2, TdsLen.Byte, 0) { Scale = timeScale };
				case "datetimeoffset": return new TdsType(0x2B, TdsKind.DateTimeOffset, TdsLen.Byte, 0) { Scale = timeScale };
				case "uniqueidentifier": return new TdsType(0x24, TdsKind.Guid, TdsLen.Byte, 16);
				case "decimal": case "numeric": return DecimalType(name == "numeric" ? (byte)0x6C : (byte)0x6A, precision, scale, values);
				case "nvarchar": case "sysname": return Sized(0xE7, TdsKind.NChar, length <= 0 && length != -1 ? (name == "sysname" ? 128 : 4000) : length, values);
				case "nchar": return Sized(0xEF, TdsKind.NChar, length <= 0 && length != -1 ? 1 : length, values);
				case "varchar": return Sized(0xA7, TdsKind.Char, length <= 0 && length != -1 ? 8000 : length, values);
				case "char": return Sized(0xAF, TdsKind.Char, length <= 0 && length != -1 ? 1 : length, values);
				case "varbinary": return Sized(0xA5, TdsKind.Binary, length <= 0 && length != -1 ? 8000 : length, values);
				case "binary": return Sized(0xAD, TdsKind.Binary, length <= 0 && length != -1 ? 1 : length, values);
				case "timestamp": case "rowversion": return Sized(0xAD, TdsKind.Binary, 8, values);
				// ntext and xml columns go as nvarchar(max), text as varchar(max) and image as
				// varbinary(max), whereas SQL Server describes them with their own NTEXT, XML,
				// TEXT and IMAGE TYPE_INFO.
				case "ntext": case "xml": return Sized(0xE7, TdsKind.NChar, -1, values);
				case "text": return Sized(0xA7, TdsKind.Char, -1, values);
				case "image": return Sized(0xA5, TdsKind.Binary, -1, values);
				// SQL Server itself sends sql_variant columns with the SSVARIANT type and a
				// per-value base type, not as nvarchar.
				default: return Sized(0xE7, TdsKind.NChar, 4000, values); // sql_variant and anything unknown: as text
			}
		}

		/// <summary>Character and binary types: length in characters (bytes for binary), -1 for max; widened to fit the values.</summary>
		static TdsType Sized(byte code, TdsKind kind, int length, IEnumerable<object> values)
		{
			int bytes = length == -1 ? -1 : kind == TdsKind.NChar ? length * 2 : length;
			if (bytes > 8000) bytes = -1;
			if (bytes != -1)
			{
				int longest = 0;
				foreach (object v in values)
				{
					if (v == null || v is DBNull) continue;
					byte[] b = EncodeBytes(kind, v);
					if (b != null && b.Length > longest) longest = b.Length;
				}
				if (longest > bytes)
				{
					if (code == 0xEF) code = 0xE7; else if (code == 0xAF) code = 0xA7; else if (code == 0xAD) code = 0xA5;
					bytes = longest <= 8000 ? 8000 : -1;
				}
			}
			var t = new TdsType(code, kind, bytes == -1 ? TdsLen.Plp : TdsLen.UShort, bytes == -1 ? 0xFFFF : bytes);
			// Every character column gets this one collation and is encoded with Ansi, whatever
			// its source collation; SQL Server reports each column's own collation.
			if (kind != TdsKind.Binary) t.Collation = DefaultCollation;
			return t;
		}

		static TdsType DecimalType(byte code, byte precision, byte scale, IEnumerable<object> values)
		{
			bool declared = precision > 0;
			int p = declared ? Math.Min((int)precision, 38) : 18, s = declared ? Math.Min((int)scale, p) : 0;
			if (!declared)
				foreach (object v in values)
				{
					decimal d;
					if (TryDecimal(v, out d)) s = Math.Max(s, (decimal.GetBits(d)[3] >> 16) & 0xFF);
				}
			int intDigits = 1;
			foreach (object v in values)
			{
				decimal d;
				if (!TryDecimal(v, out d)) continue;
				d = Math.Abs(decimal.Truncate(d));
				int n = d == 0 ? 1 : d.ToString(CultureInfo.InvariantCulture).Length;
				intDigits = Math.Max(intDigits, n);
			}
			p = Math.Min(38, Math.Max(p, intDigits + s));
			var t = new TdsType(code, TdsKind.Decimal, TdsLen.Byte, DecimalSize(p));
			t.Precision = (byte)p; t.Scale = (byte)s;
			return t;
		}

		static int DecimalSize(int precision) { return precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17; }

		static bool TryDecimal(object v, out decimal d)
		{
			d = 0;
			if (v == null || v is DBNull) return false;
			try { d = Conv.ToDecimal(v); return true; }
			catch (Exception) { return false; }
		}

		/// <summary>For a column that holds no NULL: SqlClient reads a NOT NULL column of an int, bit, float,
		/// money or datetime type in its fixed-length form (INT4, not INTN), so send it that way.</summary>
		public void MakeFixed()
		{
			byte code = 0;
			switch (Code)
			{
				case 0x26: code = Size == 1 ? (byte)0x30 : Size == 2 ? (byte)0x34 : Size == 4 ? (byte)0x38 : (byte)0x7F; break;
				case 0x68: code = 0x32; break;
				case 0x6D: code = Size == 4 ? (byte)0x3B : (byte)0x3E; break;
				case 0x6E: code = Size == 4 ? (byte)0x7A : (byte)0x3C; break;
				case 0x6F: code = Size == 4 ? (byte)0x3A : (byte)0x3D; break;
			}
			if (code != 0) { Code = code; Len = TdsLen.Fixed; }
		}

		public void WriteTypeInfo(TokenWriter w)
		{
			w.Byte(Code);
			switch (Len)
			{
				case TdsLen.Byte:
					if (Kind == TdsKind.Date) break;
					if (Kind == TdsKind.Time || Kind == TdsKind.DateTime2 || Kind == TdsKind.DateTimeOffset) { w.Byte(Scale); break; }
					w.Byte((byte)Size);
					if (Kind == TdsKind.Decimal) { w.Byte(Precision); w.Byte(Scale); }
					break;
				case TdsLen.UShort: case TdsLen.Plp:
					w.UShort(Len == TdsLen.Plp ? 0xFFFF : Size);
					if (Collation != null) w.Bytes(Collation);
					break;
			}
		}

		/// <summary>Writes a value (null or DBNull for NULL), converting it to this type; a value that cannot be converted goes as NULL.</summary>
		public void WriteValue(TokenWriter w, object value)
		{
			byte[] data = null;
			if (value != null && !(value is DBNull))
			{
				// A value that fails conversion is logged to standard error and sent as NULL,
				// whereas SQL Server fails the statement with a conversion error.
				try { data = Encode(value); }
				catch (Exception e)
				{
					Console.Error.WriteLine("SQL Server stand-in: cannot send {0} '{1}' as {2}; sent NULL ({3})", value.GetType().Name, value, SqlName, e.Message);
				}
			}
			switch (Len)
			{
				case TdsLen.Fixed:
					w.Bytes(data != null && data.Length == Size ? data : new byte[Size]);
					return;
				case TdsLen.Byte:
					if (data == null) { w.Byte(0); return; }
					w.Byte((byte)data.Length); w.Bytes(data);
					return;
				case TdsLen.UShort:
					if (data == null) { w.UShort(0xFFFF); return; }
					w.UShort(data.Length); w.Bytes(data);
					return;
				default: // PLP
					if (data == null) { w.ULong(ulong.MaxValue); return; }
					w.ULong((ulong)data.Length);
					if (data.Length > 0) { w.UInt((uint)data.Length); w.Bytes(data); }
					w.UInt(0);
					return;
			}
		}

		byte[] Encode(object v)
		{
			switch (Kind)
			{
				case TdsKind.Int:
				{
					long n = Conv.ToInt64(v);
					switch (Size)
					{
						case 1: return new[] { checked((byte)n) };
						case 2: return BitConverter.GetBytes(checked((short)n));
						case 4: return BitConverter.GetBytes(checked((int)n));
						default: return BitConverter.GetBytes(n);
					}
				}
				case TdsKind.Bit: return new[] { Conv.ToBool(v) ? (byte)1 : (byte)0 };
				case TdsKind.Float: return Size == 4 ? BitConverter.GetBytes((float)Conv.ToDouble(v)) : BitConverter.GetBytes(Conv.ToDouble(v));
				case TdsKind.Decimal:
				{
					decimal d = Conv.ToDecimal(v);
					int[] bits = decimal.GetBits(d);
					int s = (bits[3] >> 16) & 0xFF;
					var mag = new BigInteger(new decimal(bits[0], bits[1], bits[2], false, 0));
					if (s < Scale) mag *= BigInteger.Pow(10, Scale - s);
					else if (s > Scale)
					{
						BigInteger div = BigInteger.Pow(10, s - Scale), rem;
						mag = BigInteger.DivRem(mag, div, out rem);
						if (rem * 2 >= div) mag += 1;
					}
					if (mag >= BigInteger.Pow(10, Precision)) throw new OverflowException("value does not fit decimal(" + Precision + "," + Scale + ")");
					var data = new byte[Size];
					data[0] = (byte)(d < 0 && !mag.IsZero ? 0 : 1);
					byte[] m = mag.ToByteArray();
					Buffer.BlockCopy(m, 0, data, 1, Math.Min(m.Length, Size - 1));
					return data;
				}
				case TdsKind.Money:
				{
					long n = (long)decimal.Round(Conv.ToDecimal(v) * 10000m, MidpointRounding.AwayFromZero);
					if (Size == 4) return BitConverter.GetBytes(checked((int)n));
					var data = new byte[8];
					Buffer.BlockCopy(BitConverter.GetBytes((int)(n >> 32)), 0, data, 0, 4);
					Buffer.BlockCopy(BitConverter.GetBytes((uint)n), 0, data, 4, 4);
					return data;
				}
				case TdsKind.DateTime:
				{
					DateTime dt = Conv.ToDateTime(v);
					if (Size == 4)
					{
						dt = dt.AddSeconds(30);
						int days = (int)(dt.Date - Base1900).TotalDays, minutes = dt.Hour * 60 + dt.Minute;
						var data = new byte[4];
						Buffer.BlockCopy(BitConverter.GetBytes(checked((ushort)days)), 0, data, 0, 2);
						Buffer.BlockCopy(BitConverter.GetBytes((ushort)minutes), 0, data, 2, 2);
						return data;
					}
					else
					{
						// A datetime earlier than 1753-01-01 is clamped to that day here, rather
						// than raising the out-of-range error that SQL Server gives.
						if (dt < MinDateTime) dt = MinDateTime;
						int days = (int)(dt.Date - Base1900).TotalDays;
						long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
						if (ticks >= 300L * 86400)
						{
							if (dt.Date.Year == 9999 && dt.Month == 12 && dt.Day == 31) ticks = 300L * 86400 - 1;
							else { days++; ticks -= 300L * 86400; }
						}
						var data = new byte[8];
						Buffer.BlockCopy(BitConverter.GetBytes(days), 0, data, 0, 4);
						Buffer.BlockCopy(BitConverter.GetBytes((uint)ticks), 0, data, 4, 4);
						return data;
					}
				}
				case TdsKind.Date: return DateBytes(Conv.ToDateTime(v));
				case TdsKind.Time: return TimeBytes(Conv.ToTimeSpan(v).Ticks % TimeSpan.TicksPerDay);
				case TdsKind.DateTime2:
				{
					DateTime dt = Conv.ToDateTime(v);
					return Concat(TimeBytes(dt.TimeOfDay.Ticks), DateBytes(dt));
				}
				case TdsKind.DateTimeOffset:
				{
					DateTimeOffset dto = v is DateTimeOffset ? (DateTimeOffset)v : new DateTimeOffset(DateTime.SpecifyKind(Conv.ToDateTime(v), DateTimeKind.Unspecified), TimeSpan.Zero);
					DateTime utc = dto.UtcDateTime;
					return Concat(Concat(TimeBytes(utc.TimeOfDay.Ticks), DateBytes(utc)), BitConverter.GetBytes((short)dto.Offset.TotalMinutes));
				}
				case TdsKind.Guid: return Conv.ToGuid(v).ToByteArray();
				default: return EncodeBytes(Kind, v);
			}
		}

		/// <summary>Bytes of a character or binary value.</summary>
		static byte[] EncodeBytes(TdsKind kind, object v)
		{
			switch (kind)
			{
				case TdsKind.NChar: return Encoding.Unicode.GetBytes(Conv.ToStr(v));
				case TdsKind.Char: return Ansi.GetBytes(Conv.ToStr(v));
				case TdsKind.Binary: return Conv.ToBytes(v);
				default: return null;
			}
		}

		static byte[] DateBytes(DateTime dt)
		{
			long days = dt.Ticks / TimeSpan.TicksPerDay;
			return new[] { (byte)days, (byte)(days >> 8), (byte)(days >> 16) };
		}

		byte[] TimeBytes(long ticks)
		{
			for (int s = Scale; s < 7; s++) ticks /= 10;
			int n = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
			var b = new byte[n];
			for (int i = 0; i < n; i++) b[i] = (byte)(ticks >> (8 * i));
			return b;
		}

		static byte[] Concat(byte[] a, byte[] b)
		{
			var r = new byte[a.Length + b.Length];
			Buffer.BlockCopy(a, 0, r, 0, a.Length);
			Buffer.BlockCopy(b, 0, r, a.Length, b.Length);
			return r;
		}
	}

	/// <summary>Lenient conversions of engine values to the CLR type a column needs.</summary>
	internal static class Conv
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static long ToInt64(object v)
		{
			if (v is bool) return (bool)v ? 1 : 0;
			if (v is string) { string s = ((string)v).Trim(); long n; return long.TryParse(s, NumberStyles.Integer, Inv, out n) ? n : (long)decimal.Parse(s, NumberStyles.Float, Inv); }
			if (v is double || v is float) return (long)Math.Round(Convert.ToDouble(v, Inv)); // SQL truncates; close enough for a stand-in
			return Convert.ToInt64(v, Inv);
		}

		public static double ToDouble(object v)
		{
			if (v is bool) return (bool)v ? 1 : 0;
			if (v is string) return double.Parse(((string)v).Trim(), NumberStyles.Float, Inv);
			return Convert.ToDouble(v, Inv);
		}

		public static decimal ToDecimal(object v)
		{
			if (v is bool) return (bool)v ? 1 : 0;
			if (v is string) return decimal.Parse(((string)v).Trim(), NumberStyles.Float, Inv);
			if (v is double || v is float)
			{
				double d = Convert.ToDouble(v, Inv);
				return decimal.Parse(d.ToString("R", Inv), NumberStyles.Float, Inv);
			}
			return Convert.ToDecimal(v, Inv);
		}

		public static bool ToBool(object v)
		{
			if (v is bool) return (bool)v;
			if (v is string)
			{
				string s = ((string)v).Trim();
				if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
				if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
				return decimal.Parse(s, NumberStyles.Float, Inv) != 0;
			}
			return Convert.ToDecimal(v, Inv) != 0;
		}

		public static DateTime ToDateTime(object v)
		{
			if (v is DateTime) return (DateTime)v;
			if (v is DateTimeOffset) return ((DateTimeOffset)v).DateTime;
			if (v is TimeSpan) return new DateTime(1900, 1, 1).Add((TimeSpan)v);
			if (v is string) return DateTime.Parse(((string)v).Trim(), Inv, DateTimeStyles.AllowWhiteSpaces);
			if (v is double || v is float || v is decimal) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv));
			if (v is int || v is long || v is short || v is byte) return new DateTime(1900, 1, 1).AddDays(Convert.ToInt64(v, Inv));
			return Convert.ToDateTime(v, Inv);
		}

		public static TimeSpan ToTimeSpan(object v)
		{
			if (v is TimeSpan) return (TimeSpan)v;
			if (v is string)
			{
				TimeSpan ts;
				if (TimeSpan.TryParse(((string)v).Trim(), Inv, out ts)) return ts;
			}
			return ToDateTime(v).TimeOfDay;
		}

		public static Guid ToGuid(object v)
		{
			if (v is Guid) return (Guid)v;
			if (v is byte[]) return new Guid((byte[])v);
			return new Guid(Convert.ToString(v, Inv).Trim());
		}

		public static byte[] ToBytes(object v)
		{
			if (v is byte[]) return (byte[])v;
			if (v is Guid) return ((Guid)v).ToByteArray();
			if (v is string) return TdsType.Ansi.GetBytes((string)v);
			if (v is int) { var b = BitConverter.GetBytes((int)v); Array.Reverse(b); return b; }
			if (v is long) { var b = BitConverter.GetBytes((long)v); Array.Reverse(b); return b; }
			return Encoding.Unicode.GetBytes(ToStr(v));
		}

		public static string ToStr(object v)
		{
			if (v is string) return (string)v;
			if (v is bool) return (bool)v ? "1" : "0";
			// DateTime becomes ISO-like text with milliseconds, whereas SQL Server's default CAST
			// of datetime to varchar uses the 'Mon dd yyyy hh:miAM' style.
			if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
			if (v is Guid) return ((Guid)v).ToString().ToUpperInvariant();
			if (v is byte[]) return "0x" + BitConverter.ToString((byte[])v).Replace("-", "");
			if (v is double) return ((double)v).ToString("R", Inv);
			if (v is float) return ((float)v).ToString("R", Inv);
			var f = v as IFormattable;
			return f != null ? f.ToString(null, Inv) : v.ToString();
		}
	}
}
