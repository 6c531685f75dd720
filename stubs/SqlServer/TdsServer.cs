// Stand-in for SQL Server (not SQL Server), written for this project: a small TDS 7.4 server that
// lets System.Data.SqlClient talk to the in-memory engine (IEngine). No TLS, no MARS, any login.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
	public sealed class TdsServer : IDisposable
	{
		readonly IEngine engine;
		readonly object engineLock = new object();
		readonly List<TcpClient> clients = new List<TcpClient>();
		TcpListener listener;
		Thread acceptThread;
		volatile bool stopping;
		int nextSpid = 51;

		public TdsServer(IEngine engine)
		{
			if (engine == null) throw new ArgumentNullException("engine");
			this.engine = engine;
		}

		/// <summary>The port the server listens on (after Start).</summary>
		public int Port { get; private set; }

		/// <summary>Listens on 127.0.0.1:port; port 0 picks a free port (see Port).</summary>
		public void Start(int port)
		{
			if (listener != null) throw new InvalidOperationException("already started");
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" };
			acceptThread.Start();
		}

		void AcceptLoop()
		{
			while (!stopping)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { if (stopping) return; Thread.Sleep(50); continue; }
				client.NoDelay = true;
				lock (clients) clients.Add(client);
				int spid = Interlocked.Increment(ref nextSpid);
				var t = new Thread(() =>
				{
					try { new TdsSession(client, engine, engineLock, (ushort)spid).Run(); }
					catch (Exception e) { if (!stopping && !(e is IOException) && !(e is ObjectDisposedException)) Console.Error.WriteLine("SQL Server stand-in: connection " + spid + ": " + e); }
					finally
					{
						lock (clients) clients.Remove(client);
						try { client.Close(); } catch (Exception) { }
					}
				}) { IsBackground = true, Name = "TDS connection " + spid };
				t.Start();
			}
		}

		public void Stop()
		{
			if (stopping) return;
			stopping = true;
			try { if (listener != null) listener.Stop(); } catch (Exception) { }
			lock (clients)
			{
				foreach (var c in clients) try { c.Close(); } catch (Exception) { }
				clients.Clear();
			}
			if (acceptThread != null) acceptThread.Join(2000);
		}

		public void Dispose() { Stop(); }
	}

	/// <summary>One client connection: reads request messages, answers each with one response message.</summary>
	internal sealed class TdsSession
	{
		// packet types
		const byte PktSqlBatch = 1, PktRpc = 3, PktReply = 4, PktAttention = 6, PktTransaction = 14, PktLogin7 = 16, PktPrelogin = 18;
		// tokens
		const byte TokColMetadata = 0x81, TokRow = 0xD1, TokError = 0xAA, TokInfo = 0xAB, TokLoginAck = 0xAD, TokEnvChange = 0xE3,
			TokReturnStatus = 0x79, TokReturnValue = 0xAC, TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;
		// DONE status bits
		const ushort DoneMore = 0x01, DoneError = 0x02, DoneInXact = 0x04, DoneCount = 0x10, DoneAttn = 0x20;
		const ushort CmdSelect = 0xC1, CmdOther = 0xC3;
		const string ServerName = "SQLSTANDIN";

		static readonly Regex UseRegex = new Regex(@"^\s*use\s+(\[(?<db>[^\]]+)\]|(?<db>[^\s;\[\]]+))\s*(;|\r?\n|$)", RegexOptions.IgnoreCase);

		readonly NetworkStream stream;
		readonly IEngine engine;
		readonly object engineLock;
		readonly ushort spid;
		int packetSize = 4096;
		string loginDatabase = "master", database = "master";
		int transactionDepth;
		long transactionId;
		readonly Dictionary<int, string> prepared = new Dictionary<int, string>();
		int nextHandle = 1;

		public TdsSession(TcpClient client, IEngine engine, object engineLock, ushort spid)
		{
			stream = client.GetStream();
			this.engine = engine;
			this.engineLock = engineLock;
			this.spid = spid;
		}

		// ---------------------------------------------------------------- message loop

		public void Run()
		{
			byte type, status;
			byte[] payload;
			while (ReadMessage(out type, out status, out payload))
			{
				var w = new TokenWriter();
				switch (type)
				{
					case PktPrelogin:
						if (!Prelogin(payload, w)) { Send(w); return; }
						break;
					case PktLogin7:
					{
						int negotiated;
						bool ok = Login(payload, w, out negotiated);
						Send(w); // the login reply still goes in packets of the size the client starts with
						if (!ok) return;
						packetSize = negotiated;
						continue;
					}
					// Requests on a connection are handled one after another on this thread, so an
					// attention arrives only after the request it was meant to cancel has
					// finished, and it just gets a DONE with the attention bit. SQL Server stops
					// the running request.
					case PktAttention:
						Done(w, TokDone, DoneAttn, 0, -1);
						break;
					default:
						if ((status & 0x18) != 0) // RESETCONNECTION: a pooled connection is reused
						{
							if (database != loginDatabase) EnvChange(w, 1, loginDatabase, database);
							database = loginDatabase;
							if ((status & 0x08) != 0) transactionDepth = 0;
						}
						try
						{
							if (type == PktSqlBatch) SqlBatch(payload, w);
							else if (type == PktRpc) Rpc(payload, w);
							else if (type == PktTransaction) Transaction(payload, w);
							else throw new NotSupportedException("TDS packet type " + type + " is not supported by this stand-in");
						}
						catch (Exception e) when (!(e is IOException))
						{
							if (!(e is NotSupportedException)) Console.Error.WriteLine("SQL Server stand-in: bad request: " + e);
							w = new TokenWriter();
							Error(w, 50000, 16, 1, e.Message, "");
							Done(w, TokDone, DoneError, 0, -1);
						}
						break;
				}
				Send(w);
			}
		}

		/// <summary>Reads packets up to the one with the EOM bit; false when the client has gone.</summary>
		bool ReadMessage(out byte type, out byte status, out byte[] payload)
		{
			type = 0; status = 0; payload = null;
			var header = new byte[8];
			var body = new MemoryStream();
			bool first = true;
			while (true)
			{
				if (!ReadExact(header, 8)) return false;
				int len = (header[2] << 8) | header[3];
				if (len < 8) throw new InvalidDataException("bad TDS packet length " + len);
				if (first) { type = header[0]; status = header[1]; first = false; }
				var data = new byte[len - 8];
				if (!ReadExact(data, data.Length)) return false;
				body.Write(data, 0, data.Length);
				if ((header[1] & 0x01) != 0) break;
			}
			payload = body.ToArray();
			return true;
		}

		bool ReadExact(byte[] buf, int count)
		{
			int got = 0;
			while (got < count)
			{
				int n = stream.Read(buf, got, count - got);
				if (n <= 0) return false;
				got += n;
			}
			return true;
		}

		/// <summary>Sends the token stream as one tabular-result message, in packets of the negotiated size.</summary>
		void Send(TokenWriter w)
		{
			byte[] data = w.ToArray();
			int chunk = packetSize - 8, offset = 0;
			byte packetId = 1;
			var packet = new byte[packetSize];
			do
			{
				int n = Math.Min(chunk, data.Length - offset);
				bool last = offset + n >= data.Length;
				packet[0] = PktReply;
				packet[1] = (byte)(last ? 1 : 0);
				packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
				packet[4] = (byte)(spid >> 8); packet[5] = (byte)spid;
				packet[6] = packetId++; packet[7] = 0;
				Buffer.BlockCopy(data, offset, packet, 8, n);
				stream.Write(packet, 0, n + 8);
				offset += n;
			} while (offset < data.Length);
			stream.Flush();
		}

		// ---------------------------------------------------------------- PRELOGIN and LOGIN7

		bool Prelogin(byte[] payload, TokenWriter w)
		{
			// the client's ENCRYPTION option: 0 off, 1 on, 2 not supported, 3 required
			byte clientEncrypt = 2;
			var r = new PayloadReader(payload);
			while (!r.AtEnd && r.Peek() != 0xFF)
			{
				byte option = r.Byte();
				int offset = (r.Byte() << 8) | r.Byte();
				int length = (r.Byte() << 8) | r.Byte();
				if (option == 1 && length >= 1 && offset < payload.Length) clientEncrypt = payload[offset];
			}
			// options: VERSION (6 bytes), ENCRYPTION (1), INSTOPT (1), THREADID (4), MARS (1)
			byte[][] values =
			{
				new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 },
				new byte[] { 2 },      // ENCRYPT_NOT_SUP: no TLS at all
				new byte[] { 0 },
				BitConverter.GetBytes((int)spid),
				new byte[] { 0 },
			};
			int pos = values.Length * 5 + 1;
			for (int i = 0; i < values.Length; i++)
			{
				w.Byte((byte)i);
				w.Byte((byte)(pos >> 8)); w.Byte((byte)pos);
				w.Byte(0); w.Byte((byte)values[i].Length);
				pos += values[i].Length;
			}
			w.Byte(0xFF);
			foreach (var v in values) w.Bytes(v);
			// The reply is sent and the connection then closes when the client requires
			// encryption, because no TLS exists here. SQL Server would carry out a TLS handshake
			// inside the PRELOGIN exchange instead.
			if (clientEncrypt == 1 || clientEncrypt == 3)
			{
				Console.Error.WriteLine("SQL Server stand-in: a client asked for encryption, which this stand-in does not support (use Encrypt=false)");
				return false; // the client reports that the server does not support encryption
			}
			return true;
		}

		bool Login(byte[] payload, TokenWriter w, out int negotiated)
		{
			negotiated = packetSize;
			var r = new PayloadReader(payload);
			if (payload.Length < 94) throw new InvalidDataException("LOGIN7 too short");
			int requested = BitConverter.ToInt32(payload, 8);
			byte optionFlags2 = payload[25];
			int ibDatabase = BitConverter.ToUInt16(payload, 68), cchDatabase = BitConverter.ToUInt16(payload, 70);
			int cbSspi = BitConverter.ToUInt16(payload, 80);
			if ((optionFlags2 & 0x80) != 0 && cbSspi > 0)
			{
				Error(w, 18452, 14, 1, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication. (This SQL Server stand-in accepts SQL logins only.)", "");
				Done(w, TokDone, DoneError, 0, -1);
				return false;
			}
			// The user name and password fields are never read, so any SQL login succeeds. SQL
			// Server checks them and answers a bad login with error 18456.
			string db = r.At(ibDatabase, cchDatabase);
			loginDatabase = database = string.IsNullOrEmpty(db) ? "master" : db;
			negotiated = requested <= 0 ? 4096 : Math.Max(512, Math.Min(32767, requested));

			EnvChange(w, 1, database, "master");
			Info(w, 5701, 2, "Changed database context to '" + database + "'.");
			w.Byte(TokEnvChange); // SQL collation
			long mark = w.BeginLength();
			w.Byte(7); w.Byte(5); w.Bytes(TdsType.DefaultCollation); w.Byte(0);
			w.EndLength(mark);
			EnvChange(w, 2, "us_english", "");
			Info(w, 5703, 1, "Changed language setting to us_english.");
			w.Byte(TokLoginAck);
			mark = w.BeginLength();
			w.Byte(1);                                   // SQL_TSQL
			w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
			w.BVarChar("SQL Server stand-in");
			w.Bytes(new byte[] { 13, 0, 0x0F, 0xA1 });   // 13.0.4001
			w.EndLength(mark);
			EnvChange(w, 4, negotiated.ToString(), packetSize.ToString());
			Done(w, TokDone, 0, 0, -1);
			return true;
		}

		// ---------------------------------------------------------------- requests

		void SqlBatch(byte[] payload, TokenWriter w)
		{
			var r = new PayloadReader(payload);
			r.SkipAllHeaders();
			string sql = r.Chars((payload.Length - r.Pos) / 2);
			var m = UseRegex.Match(sql);
			if (m.Success)
			{
				// The name is taken as written and never checked against the engine's databases.
				// SQL Server answers USE of a database that does not exist with error 911 and
				// keeps the current database.
				string db = m.Groups["db"].Value;
				if (!db.Equals(database, StringComparison.OrdinalIgnoreCase)) EnvChange(w, 1, db, database);
				database = db;
				Info(w, 5701, 1, "Changed database context to '" + db + "'.");
				sql = sql.Substring(m.Length);
				if (sql.Trim().Length == 0) { Done(w, TokDone, 0, 0, -1); return; }
			}
			ExecResult result = Execute(() => engine.ExecuteBatch(database, sql, new List<SqlParam>()));
			WriteResults(w, result, TokDone, "", true);
		}

		void Rpc(byte[] payload, TokenWriter w)
		{
			var r = new PayloadReader(payload);
			r.SkipAllHeaders();
			while (!r.AtEnd)
			{
				int nameLen = r.UShort();
				string procName = null;
				int procId = 0;
				if (nameLen == 0xFFFF) procId = r.UShort(); else procName = r.Chars(nameLen);
				r.UShort(); // option flags (WithRecomp, NoMetaData, ReuseMetaData)
				var ps = new List<SqlParam>();
				var types = new List<TdsType>();
				while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0xFE && r.Peek() != 0x80)
				{
					var p = new SqlParam { Name = r.BVarChar() };
					byte flags = r.Byte();
					TdsType t = TdsType.Read(r);
					p.Value = t.ReadValue(r);
					p.IsOutput = (flags & 0x01) != 0;
					p.TypeName = t.SqlName;
					p.Length = t.SqlLength;
					p.Precision = t.Precision;
					p.Scale = t.Scale;
					if (p.Name.Length > 0 && p.Name[0] != '@') p.Name = "@" + p.Name;
					ps.Add(p); types.Add(t);
				}
				bool more = !r.AtEnd;
				if (more) r.Byte(); // batch separator
				if (procName != null)
				{
					string bare = procName.Trim().Replace("[", "").Replace("]", "");
					if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || bare.Equals("sys.sp_executesql", StringComparison.OrdinalIgnoreCase)) procId = 10;
					else if (bare.EndsWith("sp_prepexec", StringComparison.OrdinalIgnoreCase)) procId = 13;
					else if (bare.EndsWith("sp_execute", StringComparison.OrdinalIgnoreCase)) procId = 12;
					else if (bare.EndsWith("sp_unprepare", StringComparison.OrdinalIgnoreCase)) procId = 15;
				}
				RunRpc(w, procName, procId, ps, more);
			}
		}

		void RunRpc(TokenWriter w, string procName, int procId, List<SqlParam> ps, bool more)
		{
			ExecResult result;
			int skip; // leading parameters that belong to the system procedure itself
			switch (procId)
			{
				case 0:
					skip = 0;
					result = Execute(() => engine.ExecuteProcedure(database, procName, ps));
					break;
				case 10: // sp_executesql @stmt, @params, @p1...
				{
					skip = Math.Min(2, ps.Count);
					string sql = ps.Count > 0 ? Convert.ToString(ps[0].Value) : "";
					var rest = ps.GetRange(skip, ps.Count - skip);
					result = Execute(() => engine.ExecuteBatch(database, sql, rest));
					break;
				}
				case 13: // sp_prepexec @handle OUTPUT, @params, @stmt, @p1...
				{
					skip = Math.Min(3, ps.Count);
					string sql = ps.Count > 2 ? Convert.ToString(ps[2].Value) : "";
					int handle = nextHandle++;
					prepared[handle] = sql;
					var rest = ps.GetRange(skip, ps.Count - skip);
					result = Execute(() => engine.ExecuteBatch(database, sql, rest));
					if (ps.Count > 0) result.OutputValues[ps[0].Name] = handle;
					skip = 0;
					break;
				}
				case 12: // sp_execute @handle, @p1...
				{
					skip = Math.Min(1, ps.Count);
					string sql;
					if (ps.Count == 0 || ps[0].Value == null || !prepared.TryGetValue(Convert.ToInt32(ps[0].Value), out sql))
						throw new NotSupportedException("sp_execute: unknown prepared handle");
					var rest = ps.GetRange(skip, ps.Count - skip);
					result = Execute(() => engine.ExecuteBatch(database, sql, rest));
					break;
				}
				case 15: // sp_unprepare @handle
					if (ps.Count > 0 && ps[0].Value != null) prepared.Remove(Convert.ToInt32(ps[0].Value));
					result = new ExecResult();
					skip = ps.Count;
					break;
				default:
					throw new NotSupportedException("system procedure id " + procId + " is not supported by this stand-in");
			}
			WriteResults(w, result, TokDoneInProc, procName ?? "", false);
			if (result.Error == null)
			{
				w.Byte(TokReturnStatus);
				w.Int(result.ReturnStatus ?? 0);
				for (int i = skip; i < ps.Count; i++)
				{
					SqlParam p = ps[i];
					if (!p.IsOutput) continue;
					object value;
					if (!result.OutputValues.TryGetValue(p.Name, out value)) value = p.Value;
					TdsType t = TdsType.ForColumn(p.TypeName, p.Length, p.Precision, p.Scale, new[] { value });
					w.Byte(TokReturnValue);
					w.UShort(i);
					w.BVarChar(p.Name);
					w.Byte(0x01);
					w.UInt(0);    // user type
					w.UShort(0);  // flags
					t.WriteTypeInfo(w);
					t.WriteValue(w, value);
				}
			}
			Done(w, TokDoneProc, (ushort)((more ? DoneMore : 0) | (result.Error != null ? DoneError : 0)), 0, -1);
		}

		/// <summary>Transaction-manager requests (SqlConnection.BeginTransaction, Commit, Rollback). The engine keeps no
		/// state between calls, so they are only acknowledged: statements in them take effect at once and a rollback undoes nothing.</summary>
		void Transaction(byte[] payload, TokenWriter w)
		{
			var r = new PayloadReader(payload);
			r.SkipAllHeaders();
			int request = r.UShort();
			byte[] descriptor = BitConverter.GetBytes(transactionId);
			switch (request)
			{
				case 5: // begin
					transactionDepth = 1;
					EnvChangeBytes(w, 8, BitConverter.GetBytes(++transactionId), new byte[0]);
					break;
				case 7: case 8: // commit, rollback
					transactionDepth = 0;
					EnvChangeBytes(w, (byte)(request == 7 ? 10 : 9), new byte[0], descriptor);
					break;
				case 9: break; // save point
				default: throw new NotSupportedException("transaction request " + request + " is not supported by this stand-in");
			}
			Done(w, TokDone, 0, 0, -1);
		}

		ExecResult Execute(Func<ExecResult> call)
		{
			try
			{
				ExecResult result;
				// All connections share one lock, so engine calls from different sessions run
				// strictly one at a time. SQL Server runs sessions concurrently and governs them
				// with its own locking.
				lock (engineLock) result = call();
				return result ?? new ExecResult();
			}
			catch (SqlErrorException e) { return new ExecResult { Error = e }; }
			catch (Exception e)
			{
				Console.Error.WriteLine("SQL Server stand-in: engine failure: " + e);
				return new ExecResult { Error = new SqlErrorException(50000, 16, "SQL Server stand-in engine failure: " + e.Message) };
			}
		}

		// ---------------------------------------------------------------- response tokens

		/// <summary>Result sets and counts of the statements, then the error if any. For a batch (final) the last DONE ends the response.</summary>
		void WriteResults(TokenWriter w, ExecResult result, byte doneToken, string procName, bool final)
		{
			for (int i = 0; i < result.Results.Count; i++)
			{
				StatementResult s = result.Results[i];
				bool last = final && i == result.Results.Count - 1 && result.Error == null;
				ushort more = last ? (ushort)0 : DoneMore;
				if (s.Rows != null)
				{
					WriteResultSet(w, s.Rows);
					Done(w, doneToken, (ushort)(more | DoneCount), CmdSelect, s.Rows.Rows.Count);
				}
				else if (s.RowCount >= 0) Done(w, doneToken, (ushort)(more | DoneCount), CmdOther, s.RowCount);
				else Done(w, doneToken, more, CmdOther, -1);
			}
			if (result.Error != null)
			{
				Error(w, result.Error.Number, result.Error.Class, result.Error.State, result.Error.Message, procName);
				if (final) Done(w, doneToken, DoneError, 0, -1);
			}
			else if (final && result.Results.Count == 0) Done(w, doneToken, 0, 0, -1);
		}

		void WriteResultSet(TokenWriter w, ResultSet rs)
		{
			int n = rs.Columns.Count;
			var types = new TdsType[n];
			w.Byte(TokColMetadata);
			w.UShort(n);
			for (int c = 0; c < n; c++)
			{
				ColumnInfo col = rs.Columns[c];
				types[c] = TdsType.ForColumn(col.TypeName, col.Length, col.Precision, col.Scale, ColumnValues(rs, c));
				bool nullable = col.Nullable || ColumnValues(rs, c).Any(v => v == null || v is DBNull);
				if (!nullable) types[c].MakeFixed();
				w.UInt(0); // user type
				int flags = (nullable ? 0x01 : 0) | (col.Identity ? 0x10 : 0x08);
				w.UShort(flags);
				types[c].WriteTypeInfo(w);
				w.BVarChar(col.Name ?? "");
			}
			foreach (object[] row in rs.Rows)
			{
				w.Byte(TokRow);
				for (int c = 0; c < n; c++) types[c].WriteValue(w, row != null && c < row.Length ? row[c] : null);
			}
		}

		static IEnumerable<object> ColumnValues(ResultSet rs, int c)
		{
			foreach (object[] row in rs.Rows)
				if (row != null && c < row.Length) yield return row[c];
		}

		void Done(TokenWriter w, byte token, ushort status, ushort curCmd, long count)
		{
			if (transactionDepth > 0) status |= DoneInXact;
			w.Byte(token);
			w.UShort(status);
			w.UShort(curCmd);
			w.Long(count < 0 ? 0 : count);
		}

		void Error(TokenWriter w, int number, byte cls, byte state, string message, string procName) { Message(w, TokError, number, cls, state, message, procName); }

		void Info(TokenWriter w, int number, byte state, string message) { Message(w, TokInfo, number, 0, state, message, ""); }

		void Message(TokenWriter w, byte token, int number, byte cls, byte state, string message, string procName)
		{
			w.Byte(token);
			long mark = w.BeginLength();
			w.Int(number);
			w.Byte(state);
			w.Byte(cls);
			w.UsVarChar(message);
			w.BVarChar(ServerName);
			w.BVarChar(procName ?? "");
			w.Int(1); // line number
			w.EndLength(mark);
		}

		void EnvChange(TokenWriter w, byte type, string newValue, string oldValue)
		{
			w.Byte(TokEnvChange);
			long mark = w.BeginLength();
			w.Byte(type);
			w.BVarChar(newValue);
			w.BVarChar(oldValue);
			w.EndLength(mark);
		}

		void EnvChangeBytes(TokenWriter w, byte type, byte[] newValue, byte[] oldValue)
		{
			w.Byte(TokEnvChange);
			long mark = w.BeginLength();
			w.Byte(type);
			w.Byte((byte)newValue.Length); w.Bytes(newValue);
			w.Byte((byte)oldValue.Length); w.Bytes(oldValue);
			w.EndLength(mark);
		}
	}
}
