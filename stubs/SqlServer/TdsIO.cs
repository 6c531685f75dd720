// Stand-in for SQL Server (not SQL Server), written for this project: byte-level helpers of the
// TDS front end -- a reader over one request message and a writer of token streams.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>Reads little-endian TDS values from the payload of one client message.</summary>
	internal sealed class PayloadReader
	{
		readonly byte[] buf;
		public int Pos;

		public PayloadReader(byte[] payload, int start = 0) { buf = payload; Pos = start; }

		public int Length { get { return buf.Length; } }
		public bool AtEnd { get { return Pos >= buf.Length; } }
		public byte Peek() { Need(1); return buf[Pos]; }

		void Need(int n)
		{
			if (n < 0 || Pos + n > buf.Length) throw new InvalidDataException("TDS message ends too early");
		}

		public byte Byte() { Need(1); return buf[Pos++]; }
		public ushort UShort() { Need(2); ushort v = BitConverter.ToUInt16(buf, Pos); Pos += 2; return v; }
		public short Short() { Need(2); short v = BitConverter.ToInt16(buf, Pos); Pos += 2; return v; }
		public int Int() { Need(4); int v = BitConverter.ToInt32(buf, Pos); Pos += 4; return v; }
		public uint UInt() { Need(4); uint v = BitConverter.ToUInt32(buf, Pos); Pos += 4; return v; }
		public long Long() { Need(8); long v = BitConverter.ToInt64(buf, Pos); Pos += 8; return v; }
		public ulong ULong() { Need(8); ulong v = BitConverter.ToUInt64(buf, Pos); Pos += 8; return v; }
		public float Float() { Need(4); float v = BitConverter.ToSingle(buf, Pos); Pos += 4; return v; }
		public double Double() { Need(8); double v = BitConverter.ToDouble(buf, Pos); Pos += 8; return v; }
		public void Skip(int n) { Need(n); Pos += n; }

		public byte[] Bytes(int n)
		{
			Need(n);
			var r = new byte[n];
			Buffer.BlockCopy(buf, Pos, r, 0, n);
			Pos += n;
			return r;
		}

		/// <summary>n UTF-16 characters.</summary>
		public string Chars(int n)
		{
			Need(n * 2);
			string s = Encoding.Unicode.GetString(buf, Pos, n * 2);
			Pos += n * 2;
			return s;
		}

		public string BVarChar() { return Chars(Byte()); }

		/// <summary>Skips ALL_HEADERS (TDS 7.2+) at the start of SQLBatch, RPC and transaction-manager requests.</summary>
		public void SkipAllHeaders()
		{
			if (buf.Length - Pos < 4) return;
			int total = BitConverter.ToInt32(buf, Pos);
			if (total >= 4 && Pos + total <= buf.Length) Pos += total;
		}

		/// <summary>A string given as UTF-16 at (offset, character count) relative to the start of the payload (LOGIN7).</summary>
		public string At(int offset, int count)
		{
			if (count <= 0 || offset < 0 || offset + count * 2 > buf.Length) return "";
			return Encoding.Unicode.GetString(buf, offset, count * 2);
		}
	}

	/// <summary>Builds a token stream in memory (little-endian); TdsSession splits it into packets.</summary>
	internal sealed class TokenWriter
	{
		public readonly MemoryStream Stream = new MemoryStream();
		readonly BinaryWriter w;

		public TokenWriter() { w = new BinaryWriter(Stream, Encoding.Unicode); }

		public long Position { get { return Stream.Position; } }
		public void Byte(byte v) { w.Write(v); }
		public void UShort(int v) { w.Write((ushort)v); }
		public void Short(short v) { w.Write(v); }
		public void Int(int v) { w.Write(v); }
		public void UInt(uint v) { w.Write(v); }
		public void Long(long v) { w.Write(v); }
		public void ULong(ulong v) { w.Write(v); }
		public void Float(float v) { w.Write(v); }
		public void Double(double v) { w.Write(v); }
		public void Bytes(byte[] v) { w.Write(v); }
		public void Bytes(byte[] v, int offset, int count) { w.Write(v, offset, count); }
		public void Chars(string s) { w.Write(Encoding.Unicode.GetBytes(s ?? "")); }

		/// <summary>A string with a one-byte character count.</summary>
		public void BVarChar(string s)
		{
			s = s ?? "";
			if (s.Length > 255) s = s.Substring(0, 255);
			Byte((byte)s.Length); Chars(s);
		}

		/// <summary>A string with a two-byte character count.</summary>
		public void UsVarChar(string s)
		{
			s = s ?? "";
			if (s.Length > 65535) s = s.Substring(0, 65535);
			UShort(s.Length); Chars(s);
		}

		/// <summary>Writes a placeholder USHORT length; call EndLength with the returned mark when the token is written.</summary>
		public long BeginLength() { long mark = Stream.Position; UShort(0); return mark; }

		public void EndLength(long mark)
		{
			w.Flush();
			long end = Stream.Position;
			Stream.Position = mark;
			w.Write((ushort)(end - mark - 2));
			w.Flush();
			Stream.Position = end;
		}

		public byte[] ToArray() { w.Flush(); return Stream.ToArray(); }
	}
}
