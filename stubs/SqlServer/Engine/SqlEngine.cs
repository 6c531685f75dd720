// Stand-in for SQL Server written for this project (not SQL Server): the engine the TDS front end
// calls. One in-memory store per catalog name; every call runs under one lock.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
	public sealed class SqlEngine : IEngine
	{
		readonly object gate = new object();
		readonly Dictionary<string, Database> databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

		public SqlEngine() { }

		Database GetDatabase(string name)
		{
			if (string.IsNullOrEmpty(name)) name = "master";
			Database db;
			// A database name not seen before is created empty on first use, whereas SQL Server
			// refuses to open a database that does not exist.
			if (!databases.TryGetValue(name, out db)) databases[name] = db = new Database { Name = name };
			return db;
		}

		static string ParamName(string name, int index)
		{
			if (string.IsNullOrEmpty(name)) return null;
			return name.StartsWith("@") ? name : "@" + name;
		}

		static SqlType ParamType(SqlParam p)
		{
			if (!string.IsNullOrEmpty(p.TypeName))
			{
				string tn = p.TypeName.ToLowerInvariant();
				string a1 = null, a2 = null;
				if (tn == "decimal" || tn == "numeric") { a1 = p.Precision == 0 ? "18" : p.Precision.ToString(); a2 = p.Scale.ToString(); }
				else if (tn == "nvarchar" || tn == "varchar" || tn == "nchar" || tn == "char" || tn == "varbinary" || tn == "binary")
					a1 = p.Length < 0 || p.Length > (tn.StartsWith("n") ? 4000 : 8000) ? "max" : p.Length == 0 ? (tn.StartsWith("n") ? "4000" : "8000") : p.Length.ToString();
				var t = SqlType.FromName(tn, a1, a2, false);
				if (t != null) return t;
			}
			var ov = SqlType.OfValue(p.Value);
			return ov.Name == "nvarchar" ? SqlType.NVarCharMax : ov;
		}

		/// <summary>A parameter value as one of the CLR types the engine stores.</summary>
		static object ParamValue(SqlParam p)
		{
			object v = p.Value;
			if (v == null || v is DBNull) return null;
			// Only the clock time is kept and the offset is dropped, whereas SQL Server stores a
			// datetimeoffset value together with its offset.
			if (v is DateTimeOffset) return ((DateTimeOffset)v).DateTime;
			if (v is char) return v.ToString();
			if (v is char[]) return new string((char[])v);
			if (v is sbyte || v is ushort || v is uint) return Convert.ToInt64(v);
			if (v is ulong) return Convert.ToDecimal(v);
			if (v is Enum) return Convert.ToInt32(v);
			return v;
		}

		public ExecResult ExecuteBatch(string database, string sql, IList<SqlParam> parameters)
		{
			lock (gate)
			{
				var result = new ExecResult();
				var session = new Session(GetDatabase(database), result.Results);
				var frame = new Frame();
				// Any error here ends the call and rolls back every open transaction, whereas SQL
				// Server rolls back on an error only for some errors or when XACT_ABORT is on.
				try
				{
					if (parameters != null)
						for (int i = 0; i < parameters.Count; i++)
						{
							var p = parameters[i];
							string n = ParamName(p.Name, i);
							if (n == null) throw new SqlErrorException(8178, 16, "The parameterized query expects a parameter name for parameter " + (i + 1) + ".");
							var type = ParamType(p);
							frame.Vars[n] = new Variable { Type = type, Value = Values.ConvertTo(ParamValue(p), type) };
						}
					var stmts = new Parser(sql ?? "").ParseBatch();
					session.RunBatch(stmts, frame);
					if (parameters != null)
						foreach (var p in parameters.Where(p => p.IsOutput && !string.IsNullOrEmpty(p.Name)))
							result.OutputValues[ParamName(p.Name, 0)] = frame.Vars[ParamName(p.Name, 0)].Value;
				}
				catch (SqlErrorException e) { session.RollbackAll(); result.Error = e; }
				catch (Exception e) { session.RollbackAll(); result.Error = Internal(e); }
				session.EndBatch();
				return result;
			}
		}

		public ExecResult ExecuteProcedure(string database, string procedureName, IList<SqlParam> parameters)
		{
			lock (gate)
			{
				var result = new ExecResult();
				var session = new Session(GetDatabase(database), result.Results);
				try
				{
					string name = Session.BareName((procedureName ?? "").Split(';')[0]);
					var args = new List<Session.CallArg>();
					if (parameters != null)
						foreach (var p in parameters)
							args.Add(new Session.CallArg { Name = string.IsNullOrEmpty(p.Name) ? null : ParamName(p.Name, 0), Value = ParamValue(p), Output = p.IsOutput });
					Dictionary<string, object> outs;
					result.ReturnStatus = session.CallProcedure(name, args, out outs);
					if (parameters != null)
						for (int i = 0; i < parameters.Count; i++)
						{
							var p = parameters[i];
							if (!p.IsOutput) continue;
							object v;
							if (outs.TryGetValue("#" + i, out v) || (p.Name != null && outs.TryGetValue(ParamName(p.Name, i), out v)))
								result.OutputValues[string.IsNullOrEmpty(p.Name) ? "#" + i : ParamName(p.Name, i)] = v;
						}
				}
				catch (SqlErrorException e) { session.RollbackAll(); result.Error = e; }
				catch (Exception e) { session.RollbackAll(); result.Error = Internal(e); }
				session.EndBatch();
				return result;
			}
		}

		static SqlErrorException Internal(Exception e)
		{
			return new SqlErrorException(50000, 16, "The SQL Server stand-in failed internally (" + e.GetType().Name + ": " + e.Message + ").");
		}
	}
}
