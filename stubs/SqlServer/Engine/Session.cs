// Stand-in for SQL Server written for this project (not SQL Server): runs parsed statements of one
// batch or procedure call: control flow, variables, transactions, INSERT/UPDATE/DELETE, EXEC.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace SqlServerStandIn
{
	internal sealed class Variable { public SqlType Type; public object Value; public Table Table; }

	internal sealed class Frame
	{
		public readonly Dictionary<string, Variable> Vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
		public string Routine;          // procedure/function/trigger name, null for a batch
		public Table Inserted, Deleted;  // trigger pseudo tables
		public object ReturnValue;
		public string GotoLabel;
		public object ScopeIdentity;    // SCOPE_IDENTITY(): the last identity this scope inserted
	}

	internal enum Flow { Next, Break, Continue, Return, Goto }

	/// <summary>A feature the stand-in does not run; a procedure call reports it naming the procedure.</summary>
	internal sealed class UnsupportedException : SqlErrorException
	{
		public UnsupportedException(string what) : base(50000, 16, "The SQL Server stand-in does not run " + what + ".") { }
	}

	internal sealed class RefComparer : IEqualityComparer<object[]>
	{
		public static readonly RefComparer Instance = new RefComparer();
		public bool Equals(object[] a, object[] b) { return ReferenceEquals(a, b); }
		public int GetHashCode(object[] a) { return RuntimeHelpers.GetHashCode(a); }
	}

	internal sealed partial class Session
	{
		readonly Database db;
		List<StatementResult> results;
		bool fmtOnly, noCount;
		string identityInsert;
		readonly HashSet<string> openKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		object lastIdentity;
		int tranCount, rowCount, depth;
		List<Action> undo = new List<Action>();
		SqlErrorException catchError;

		public Session(Database db, List<StatementResult> results)
		{
			this.db = db; this.results = results;
		}

		// ---------- transactions ----------
		void OnUndo(Action a) { if (tranCount > 0) undo.Add(a); }

		public void RollbackAll()
		{
			for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
			undo.Clear();
			tranCount = 0;
		}

		public void EndBatch()
		{
			// No connection state outlives a call here: a transaction left open at the end is committed.
			undo.Clear(); tranCount = 0;
		}

		// ---------- statements ----------
		public void RunBatch(List<Stmt> stmts, Frame f)
		{
			Flow fl = RunList(stmts, f);
			if (fl == Flow.Goto) throw new SqlErrorException(133, 15, "A GOTO statement references the label '" + f.GotoLabel + "' but the label has not been declared.");
		}

		Flow RunList(List<Stmt> stmts, Frame f)
		{
			for (int i = 0; i < stmts.Count; i++)
			{
				Flow fl = Run(stmts[i], f);
				if (fl == Flow.Goto)
				{
					int at = stmts.FindIndex(s => s is LabelStmt && string.Equals(((LabelStmt)s).Label, f.GotoLabel, StringComparison.OrdinalIgnoreCase));
					if (at < 0) return fl;
					f.GotoLabel = null; i = at; continue;
				}
				if (fl != Flow.Next) return fl;
			}
			return Flow.Next;
		}

		Flow Run(Stmt s, Frame f)
		{
			try { return RunCore(s, f); }
			catch (SqlErrorException e)
			{
				// the innermost statement that failed, for diagnostics (not sent to the client)
				if (!e.Data.Contains("statement")) e.Data["statement"] = (f.Routine != null ? f.Routine + ": " : "") + s.Text;
				throw;
			}
		}

		Flow RunCore(Stmt s, Frame f)
		{
			switch (s)
			{
				case SelectStmt x: RunSelect(x, f); return Flow.Next;
				case InsertStmt x: RunInsert(x, f); return Flow.Next;
				case UpdateStmt x: RunUpdate(x, f); return Flow.Next;
				case DeleteStmt x: RunDelete(x, f); return Flow.Next;
				case TruncateStmt x: RunTruncate(x); return Flow.Next;
				case DeclareStmt x: RunDeclare(x, f); return Flow.Next;
				case SetVarStmt x: Assign(f, x.Var, x.Op, Eval(x.Value, EmptyEnv(f))); rowCount = 1; return Flow.Next;
				case SetOptionStmt x: RunSetOption(x); return Flow.Next;
				case IfStmt x:
					if (Values.IsTrue(Eval(x.Cond, EmptyEnv(f)))) return Run(x.Then, f);
					return x.Else != null ? Run(x.Else, f) : Flow.Next;
				case WhileStmt x:
					{
						int guard = 0;
						while (Values.IsTrue(Eval(x.Cond, EmptyEnv(f))))
						{
							Flow fl = Run(x.Body, f);
							if (fl == Flow.Break) break;
							if (fl == Flow.Return || fl == Flow.Goto) return fl;
							if (++guard > 10000000) throw new SqlErrorException(50000, 16, "The SQL Server stand-in stopped a WHILE loop after 10,000,000 iterations.");
						}
						return Flow.Next;
					}
				case BlockStmt x: return RunList(x.Body, f);
				case TryStmt x:
					{
						// This catches every error of class 19 or lower, including name-resolution
						// errors such as 208. SQL Server does not catch those in a CATCH block at
						// the same level as the failing statement.
						try { return RunList(x.Try.Body, f); }
						catch (SqlErrorException e) when (!(e is UnsupportedException) && e.Class <= 19)
						{
							var saved = catchError;
							catchError = e;
							try { return RunList(x.Catch.Body, f); }
							finally { catchError = saved; }
						}
					}
				case TranStmt x: RunTran(x); return Flow.Next;
				case ReturnStmt x:
					f.ReturnValue = x.Value == null ? null : Eval(x.Value, EmptyEnv(f));
					return Flow.Return;
				case BreakStmt x: return x.Continue ? Flow.Continue : Flow.Break;
				case GotoStmt x: f.GotoLabel = x.Label; return Flow.Goto;
				case LabelStmt _: return Flow.Next;
				case NoopStmt _: return Flow.Next;
				// SQL Server sends the PRINT text to the client as an informational message. Here
				// the value is only evaluated, and nothing reaches the client or the results.
				case PrintStmt x: Eval(x.Value, EmptyEnv(f)); return Flow.Next;
				case RaiserrorStmt x: RunRaiserror(x, f); return Flow.Next;
				case ExecStmt x: RunExec(x, f); return Flow.Next;
				case CreateTableStmt x: CreateTable(x); return Flow.Next;
				case AlterTableStmt x: AlterTable(x, f); return Flow.Next;
				case CreateIndexStmt x: CreateIndex(x); return Flow.Next;
				case DropStmt x: Drop(x); return Flow.Next;
				case CreateRoutineStmt x: CreateRoutine(x); return Flow.Next;
				case KeyStmt x: RunKey(x); return Flow.Next;
			}
			throw new UnsupportedException("the statement " + s.GetType().Name);
		}

		void RunTran(TranStmt x)
		{
			switch (x.Op)
			{
				case "BEGIN": tranCount++; break;
				case "COMMIT":
					if (tranCount == 0) throw new SqlErrorException(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
					if (--tranCount == 0) undo.Clear();
					break;
				case "ROLLBACK":
					// Inside a trigger, SQL Server counts an open transaction even without BEGIN
					// TRANSACTION, and a ROLLBACK there aborts the batch with error 3609. Here a
					// ROLLBACK with no BEGIN open raises 3903, and any other ROLLBACK lets the
					// batch continue.
					if (tranCount == 0) throw new SqlErrorException(3903, 16, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
					RollbackAll();
					break;
				case "SAVE": throw new UnsupportedException("SAVE TRANSACTION");
			}
		}

		void RunRaiserror(RaiserrorStmt x, Frame f)
		{
			var env = EmptyEnv(f);
			if (x.Throw)
			{
				if (x.Args.Count == 0)
				{
					if (catchError == null) throw new SqlErrorException(10704, 16, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
					throw catchError;
				}
				int num = Convert.ToInt32(Eval(x.Args[0], env));
				throw new SqlErrorException(num, 16, Values.ToSqlString(Eval(x.Args[1], env)), (byte)Convert.ToInt32(Eval(x.Args[2], env)));
			}
			object m = Eval(x.Args[0], env);
			int sev = x.Args.Count > 1 ? Convert.ToInt32(Eval(x.Args[1], env)) : 16;
			int state = x.Args.Count > 2 ? Convert.ToInt32(Eval(x.Args[2], env)) : 1;
			// SQL Server looks up the text of a numeric message id in sys.messages. Here the
			// number itself becomes the message text, and it is also used as the error number.
			string msg = Values.ToSqlString(m) ?? "";
			var fmtArgs = x.Args.Skip(3).Select(a => Eval(a, env)).ToList();
			int ai = 0;
			// SQL Server applies each specifier's flags, width and precision, and formats %x and
			// %o in hex and octal. Here every specifier is replaced by the argument's plain string
			// form, with NULL shown as "(null)".
			msg = System.Text.RegularExpressions.Regex.Replace(msg, "%[-+ 0#]*[0-9]*(?:\\.[0-9]+)?[hl]?[dDisSuUxXoO]", mm => ai < fmtArgs.Count ? Values.ToSqlString(fmtArgs[ai++]) ?? "(null)" : mm.Value);
			// SQL Server sends a message of severity 10 or lower to the client as information.
			// Here it is dropped without any trace in the results.
			if (sev <= 10) return; // informational
			throw new SqlErrorException(m is int ? (int)m : 50000, (byte)Math.Min(sev, 25), msg, (byte)state);
		}

		void RunSetOption(SetOptionStmt x)
		{
			if (x.Option == "IDENTITY_INSERT")
			{
				Table t = ResolveTable(x.Table, null);
				if (t.IdentityColumn == null)
					throw new SqlErrorException(8106, 16, "Table '" + t.Name + "' does not have the identity property. Cannot perform SET operation.");
				if (x.Value == "ON")
				{
					if (identityInsert != null && !string.Equals(identityInsert, t.Name, StringComparison.OrdinalIgnoreCase))
						throw new SqlErrorException(8107, 16, "IDENTITY_INSERT is already ON for table 'dbo." + identityInsert + "'. Cannot perform SET operation for table '" + t.Name + "'.");
					identityInsert = t.Name;
				}
				else if (string.Equals(identityInsert, t.Name, StringComparison.OrdinalIgnoreCase)) identityInsert = null;
				return;
			}
			foreach (var opt in (x.Option ?? "").Split(','))
			{
				if (opt == "FMTONLY") fmtOnly = x.Value == "ON";
				else if (opt == "NOCOUNT") noCount = x.Value == "ON";
				else if (opt == "ROWCOUNT" && x.Value != "0") throw new UnsupportedException("SET ROWCOUNT");
				// the other SET options change nothing the stand-in does
			}
		}

		void RunDeclare(DeclareStmt x, Frame f)
		{
			foreach (var v in x.Vars)
			{
				Variable existing;
				if (v.TableDef != null)
				{
					// Declaring a name that already exists in the frame reuses the existing
					// variable. SQL Server rejects a second DECLARE of the same name in one batch
					// or routine with a compile error.
					if (!f.Vars.TryGetValue(v.Name, out existing))
						f.Vars[v.Name] = new Variable { Table = BuildTable(v.TableDef, true) };
					continue;
				}
				if (!f.Vars.TryGetValue(v.Name, out existing))
					f.Vars[v.Name] = existing = new Variable { Type = v.Type };
				if (v.Init != null) existing.Value = Values.ConvertTo(Eval(v.Init, EmptyEnv(f)), v.Type);
			}
		}

		internal Variable GetVar(Frame f, string name)
		{
			Variable v;
			if (f.Vars.TryGetValue(name, out v)) return v;
			throw new SqlErrorException(137, 15, "Must declare the scalar variable \"" + name + "\".");
		}

		internal void Assign(Frame f, string name, string op, object value)
		{
			Variable v = GetVar(f, name);
			if (v.Table != null) throw new SqlErrorException(137, 15, "Must declare the scalar variable \"" + name + "\".");
			if (op != null && op != "=") value = Values.Arith(op.Substring(0, 1), v.Value, value);
			v.Value = Values.ConvertTo(value, v.Type);
		}

		void AddResult(ResultSet rs, int count)
		{
			results.Add(new StatementResult { Rows = rs, RowCount = noCount && rs == null ? -1 : count });
		}

		// ---------- table lookup ----------
		internal Table ResolveTable(NamedSource ns, Frame f)
		{
			if (ns.IsVariable)
			{
				Variable v;
				if (f != null && f.Vars.TryGetValue(ns.Name, out v) && v.Table != null) return v.Table;
				throw new SqlErrorException(1087, 15, "Must declare the table variable \"" + ns.Name + "\".");
			}
			if (f != null && ns.Schema == null)
			{
				if (f.Inserted != null && ns.Name.Equals("inserted", StringComparison.OrdinalIgnoreCase)) return f.Inserted;
				if (f.Deleted != null && ns.Name.Equals("deleted", StringComparison.OrdinalIgnoreCase)) return f.Deleted;
			}
			if (ns.Name.StartsWith("#")) throw new UnsupportedException("temporary tables (" + ns.Name + ")");
			Table sys = SystemView(ns);
			if (sys != null) return sys;
			Table t;
			if (db.Tables.TryGetValue(ns.Name, out t)) return t;
			throw new SqlErrorException(208, 16, "Invalid object name '" + (ns.Text ?? ns.Name) + "'.");
		}

		Table TargetTable(NamedSource ns, Frame f)
		{
			Table t = ResolveTable(ns, f);
			if (t == f?.Inserted || t == f?.Deleted) throw new SqlErrorException(286, 16, "The logical tables INSERTED and DELETED cannot be updated.");
			if (t.ObjectId == -1) throw new SqlErrorException(259, 16, "Ad hoc updates to system catalogs are not allowed.");
			return t;
		}

		// ---------- row changes (keys, undo) ----------
		void InsertRows(Table t, List<object[]> rows)
		{
			t.CheckKeys(null, rows);
			t.Rows.AddRange(rows);
			foreach (var r in rows) t.KeysAdd(r);
			if (tranCount > 0 && !t.IsVariable)
				OnUndo(() => { var set = new HashSet<object[]>(rows, RefComparer.Instance); t.Rows.RemoveAll(set.Contains); foreach (var r in rows) t.KeysRemove(r); });
		}

		void DeleteRows(Table t, List<object[]> rows)
		{
			var set = new HashSet<object[]>(rows, RefComparer.Instance);
			t.Rows.RemoveAll(set.Contains);
			foreach (var r in rows) t.KeysRemove(r);
			if (tranCount > 0 && !t.IsVariable)
				OnUndo(() => { t.Rows.AddRange(rows); foreach (var r in rows) t.KeysAdd(r); });
		}

		void UpdateRows(Table t, List<object[]> rows, List<object[]> newValues)
		{
			t.CheckKeys(rows, newValues);
			var olds = new List<object[]>();
			for (int i = 0; i < rows.Count; i++)
			{
				olds.Add((object[])rows[i].Clone());
				t.KeysRemove(rows[i]);
				Array.Copy(newValues[i], rows[i], newValues[i].Length);
				t.KeysAdd(rows[i]);
			}
			if (tranCount > 0 && !t.IsVariable)
				OnUndo(() =>
				{
					for (int i = 0; i < rows.Count; i++) { t.KeysRemove(rows[i]); Array.Copy(olds[i], rows[i], olds[i].Length); t.KeysAdd(rows[i]); }
				});
		}

		// ---------- SELECT ----------
		void RunSelect(SelectStmt x, Frame f)
		{
			var q = x.Query;
			if (q.Into != null) { RunSelectInto(q, f); return; }
			bool assign = q.Items.Any(i => i.AssignVar != null);
			if (assign)
			{
				if (q.Items.Any(i => i.AssignVar == null))
					throw new SqlErrorException(141, 15, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
				int n = RunAssignSelect(q, f);
				rowCount = n;
				return;
			}
			QueryResult r = RunQuery(q, f, null, fmtOnly);
			var rs = new ResultSet();
			for (int i = 0; i < r.Names.Count; i++)
			{
				var ci = r.Types[i].ToColumnInfo(r.Names[i]);
				ci.Nullable = r.Base[i] == null || r.Base[i].Nullable;
				ci.Identity = r.Base[i] != null && r.Base[i].Identity;
				rs.Columns.Add(ci);
			}
			if (!fmtOnly) rs.Rows.AddRange(r.Rows);
			WidenColumns(rs);
			rowCount = rs.Rows.Count;
			results.Add(new StatementResult { Rows = rs, RowCount = rs.Rows.Count });
		}

		/// <summary>A computed string longer than the type worked out for its column widens the column.</summary>
		static void WidenColumns(ResultSet rs)
		{
			for (int i = 0; i < rs.Columns.Count; i++)
			{
				var c = rs.Columns[i];
				if (c.Length <= 0) continue;
				bool str = c.TypeName == "nvarchar" || c.TypeName == "varchar" || c.TypeName == "nchar" || c.TypeName == "char";
				bool bin = c.TypeName == "varbinary" || c.TypeName == "binary";
				if (!str && !bin) continue;
				int max = 0;
				foreach (var row in rs.Rows)
				{
					var v = row[i];
					int len = v is string ? ((string)v).Length : v is byte[] ? ((byte[])v).Length : 0;
					if (len > max) max = len;
				}
				if (max <= c.Length) continue;
				if (c.TypeName == "nchar") c.TypeName = "nvarchar";
				if (c.TypeName == "char") c.TypeName = "varchar";
				if (c.TypeName == "binary") c.TypeName = "varbinary";
				c.Length = max > (c.TypeName == "nvarchar" ? 4000 : 8000) ? -1 : max;
			}
		}

		void RunSelectInto(SelectQuery q, Frame f)
		{
			if (q.Into.IsVariable) throw new SqlErrorException(102, 15, "Incorrect syntax near '" + q.Into.Name + "'.");
			QueryResult r = RunQuery(q, f, null);
			CheckNewObjectName(q.Into.Name, true);
			var t = new Table { Name = q.Into.Name, ObjectId = db.NewObjectId() };
			bool keepIdentity = r.SingleSource && q.GroupBy == null;
			for (int i = 0; i < r.Names.Count; i++)
			{
				if (string.IsNullOrEmpty(r.Names[i]))
					throw new SqlErrorException(1038, 15, "An object or column name is missing or empty. For SELECT INTO statements, verify each column has a name.");
				if (t.ColumnIndex(r.Names[i]) >= 0)
					throw new SqlErrorException(2705, 16, "Column names in each table must be unique. Column name '" + r.Names[i] + "' in table '" + t.Name + "' is specified more than once.");
				var b = r.Base[i];
				var c = new Column { Name = r.Names[i], Type = r.Types[i], Nullable = b == null || b.Nullable };
				if (b != null && b.Identity && keepIdentity && t.IdentityColumn == null) { c.Identity = true; c.Seed = b.Seed; c.Incr = b.Incr; c.Nullable = false; }
				t.Columns.Add(c);
			}
			if (!fmtOnly)
			{
				t.Rows.AddRange(r.Rows);
				var idc = t.IdentityColumn;
				if (idc != null)
				{
					int ix = t.Columns.IndexOf(idc);
					foreach (var row in t.Rows) if (row[ix] != null) t.SeenIdentity(Convert.ToInt64(row[ix]));
				}
			}
			db.Tables[t.Name] = t;
			rowCount = t.Rows.Count;
			AddResult(null, t.Rows.Count);
		}

		// ---------- INSERT ----------
		void RunInsert(InsertStmt x, Frame f)
		{
			Table t = TargetTable(x.Target, f);
			List<int> cols;
			bool idInsert = identityInsert != null && string.Equals(identityInsert, t.Name, StringComparison.OrdinalIgnoreCase);
			if (x.Columns != null)
			{
				cols = new List<int>();
				foreach (var cn in x.Columns)
				{
					int ci = t.ColumnIndex(cn);
					if (ci < 0) throw new SqlErrorException(207, 16, "Invalid column name '" + cn + "'.");
					if (cols.Contains(ci)) throw new SqlErrorException(264, 16, "The column name '" + cn + "' is specified more than once in the SET clause or column list of an INSERT. A column cannot be assigned more than one value in the same clause. Modify the clause to make sure that a column is updated only once. If this statement updates or inserts columns into a view, column aliasing can conceal the duplication in your code.");
					cols.Add(ci);
				}
			}
			else
			{
				if (idInsert && !x.DefaultValues)
					throw new SqlErrorException(8101, 16, "An explicit value for the identity column in table '" + t.Name + "' can only be specified when a column list is used and IDENTITY_INSERT is ON.");
				cols = Enumerable.Range(0, t.Columns.Count).Where(i => !t.Columns[i].Identity).ToList();
			}
			var idCol = t.IdentityColumn;
			int idIx = idCol == null ? -1 : t.Columns.IndexOf(idCol);
			if (idIx >= 0 && cols.Contains(idIx) && !idInsert)
				throw new SqlErrorException(544, 16, "Cannot insert explicit value for identity column in table '" + t.Name + "' when IDENTITY_INSERT is set to OFF.");
			if (idIx >= 0 && idInsert && !cols.Contains(idIx))
				throw new SqlErrorException(545, 16, "Explicit value must be specified for identity column in table '" + t.Name + "' either when IDENTITY_INSERT is set to ON or when a replication user is inserting into a NOT FOR REPLICATION identity column.");

			// the source rows
			List<object[]> source = new List<object[]>();
			var env = EmptyEnv(f);
			if (x.Rows != null)
			{
				foreach (var row in x.Rows)
				{
					if (row.Count != cols.Count)
						throw row.Count > cols.Count
							? new SqlErrorException(110, 15, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.")
							: new SqlErrorException(109, 15, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
					source.Add(row.Select(e => ReferenceEquals(e, Parser.DefaultMarkerExpr) ? (object)DefaultMarker.Value : Eval(e, env)).ToArray());
				}
			}
			else if (x.Query != null)
			{
				QueryResult r = RunQuery(x.Query, f, null);
				if (r.Names.Count != cols.Count)
					throw new SqlErrorException(r.Names.Count > cols.Count ? 121 : 120, 15, "The select list for the INSERT statement contains " + (r.Names.Count > cols.Count ? "more" : "fewer") + " items than the insert list. The number of SELECT values must match the number of INSERT columns.");
				source = r.Rows;
			}
			else if (x.Exec != null)
			{
				var saved = results;
				var captured = new List<StatementResult>();
				results = captured;
				try { RunExec(x.Exec, f); }
				finally { results = saved; }
				foreach (var sr in captured.Where(c => c.Rows != null))
				{
					if (sr.Rows.Columns.Count != cols.Count) throw new SqlErrorException(213, 16, "Column name or number of supplied values does not match table definition.");
					source.AddRange(sr.Rows.Rows);
				}
			}
			else source.Add(new object[0]);
			if (fmtOnly) return;

			var newRows = new List<object[]>();
			foreach (var src in source)
			{
				var row = new object[t.Columns.Count];
				var given = new bool[t.Columns.Count];
				for (int k = 0; k < cols.Count && k < src.Length; k++)
				{
					int ci = cols[k];
					if (src[k] is DefaultMarker) continue;
					row[ci] = Values.ConvertForStore(src[k], t.Columns[ci].Type, t.Columns[ci].Name);
					given[ci] = true;
				}
				for (int ci = 0; ci < t.Columns.Count; ci++)
				{
					var c = t.Columns[ci];
					if (given[ci])
					{
						if (c.Identity && row[ci] != null) t.SeenIdentity(Convert.ToInt64(row[ci]));
						continue;
					}
					// A SQL Server rowversion comes from a database-wide counter, and every UPDATE
					// of the row changes it. Here a timestamp column gets the clock ticks at
					// insert only, and UPDATE leaves it unchanged.
					if (c.Identity) { row[ci] = Values.ConvertTo(t.NextIdentity(), c.Type); }
					else if (c.Default != null) row[ci] = Values.ConvertForStore(Eval(c.Default, EmptyEnv(f)), c.Type, c.Name);
					else if (c.Type.Name == "timestamp") row[ci] = BitConverter.GetBytes(DateTime.Now.Ticks);
				}
				for (int ci = 0; ci < t.Columns.Count; ci++)
					if (row[ci] == null && !t.Columns[ci].Nullable)
						throw NullInto(t, t.Columns[ci], "INSERT");
				newRows.Add(row);
			}
			InsertRows(t, newRows);
			if (idIx >= 0 && newRows.Count > 0 && !t.IsVariable)
			{
				lastIdentity = f.ScopeIdentity = Convert.ToDecimal(newRows[newRows.Count - 1][idIx]);
			}
			rowCount = newRows.Count;
			AddResult(null, newRows.Count);
			// Outside an explicit transaction nothing is recorded for undo. If a trigger fails,
			// the rows already stored stay. SQL Server rolls back the statement together with its
			// trigger's changes.
			FireTriggers(t, "INSERT", newRows, null);
		}

		internal sealed class DefaultMarker { public static readonly DefaultMarker Value = new DefaultMarker(); }

		SqlErrorException NullInto(Table t, Column c, string op)
		{
			return new SqlErrorException(515, 16, "Cannot insert the value NULL into column '" + c.Name + "', table '" + (t.IsVariable ? "@" + t.Name.TrimStart('@') : db.Name + ".dbo." + t.Name) + "'; column does not allow nulls. " + op + " fails.");
		}

		// ---------- UPDATE / DELETE ----------
		/// <summary>The rows of the target that the statement touches, with the environment of each.</summary>
		List<KeyValuePair<object[], Env>> TargetRows(NamedSource target, TableSource from, Expr where, Expr top, Frame f, out Table t)
		{
			var list = new List<KeyValuePair<object[], Env>>();
			var seen = new HashSet<object[]>(RefComparer.Instance);
			Scope scope; List<object[][]> tuples;
			int si = -1;
			t = null;
			if (from != null)
			{
				BuildFrom(from, f, null, out scope, out tuples);
				si = scope.FindSource(target.Name, null);
				if (si >= 0)
				{
					t = scope.Sources[si].Table;
					if (t == null || t.ObjectId == -1 || (!t.IsVariable && !db.Tables.ContainsKey(t.Name)))
						throw new SqlErrorException(4421, 16, "The target '" + target.Name + "' of the data modification is not a table.");
					if (t == f.Inserted || t == f.Deleted) throw new SqlErrorException(286, 16, "The logical tables INSERTED and DELETED cannot be updated.");
				}
				else
				{
					// target not named in FROM: it is joined to every FROM row
					t = TargetTable(target, f);
					scope.Sources.Add(new SourceDesc { Name = target.IsVariable ? target.Name : t.Name, Alias = target.Alias, Columns = t.Columns, Table = t });
					si = scope.Sources.Count - 1;
					var nt = new List<object[][]>();
					foreach (var r in t.Rows) foreach (var tu in tuples) { var a = new object[si + 1][]; Array.Copy(tu, a, tu.Length); a[si] = r; nt.Add(a); }
					tuples = nt;
				}
			}
			else
			{
				t = TargetTable(target, f);
				scope = new Scope();
				scope.Sources.Add(new SourceDesc { Name = target.IsVariable ? target.Name : t.Name, Alias = target.Alias, Columns = t.Columns, Table = t });
				tuples = t.Rows.Select(r => new[] { r }).ToList();
				si = 0;
			}
			long limit = long.MaxValue;
			if (top != null) limit = Convert.ToInt64(Eval(top, EmptyEnv(f)));
			foreach (var tu in tuples)
			{
				var env = new Env { Scope = scope, Row = tu, Frame = f };
				if (where != null && !Values.IsTrue(Eval(where, env))) continue;
				var row = tu[si];
				if (row == null || !seen.Add(row)) continue;
				if (list.Count >= limit) break;
				list.Add(new KeyValuePair<object[], Env>(row, env));
			}
			return list;
		}

		void RunUpdate(UpdateStmt x, Frame f)
		{
			Table t;
			var targets = TargetRows(x.Target, x.From, x.Where, x.Top, f, out t);
			if (fmtOnly) return;
			var sets = new List<KeyValuePair<int, SetClause>>();
			foreach (var s in x.Sets)
			{
				int ci = -1;
				if (s.Column != null)
				{
					ci = t.ColumnIndex(s.Column);
					if (ci < 0) throw new SqlErrorException(207, 16, "Invalid column name '" + s.Column + "'.");
					if (t.Columns[ci].Identity) throw new SqlErrorException(8102, 16, "Cannot update identity column '" + t.Columns[ci].Name + "'.");
				}
				sets.Add(new KeyValuePair<int, SetClause>(ci, s));
			}
			var rows = new List<object[]>();
			var newValues = new List<object[]>();
			foreach (var kv in targets)
			{
				var row = kv.Key;
				var nv = (object[])row.Clone();
				foreach (var s in sets)
				{
					var c = s.Value;
					object v;
					if (ReferenceEquals(c.Value, Parser.DefaultMarkerExpr))
						v = s.Key >= 0 && t.Columns[s.Key].Default != null ? Eval(t.Columns[s.Key].Default, EmptyEnv(f)) : null;
					else v = Eval(c.Value, kv.Value);
					if (s.Key >= 0)
					{
						var col = t.Columns[s.Key];
						if (c.Op != "=" && c.Var == null) v = Values.Arith(c.Op.Substring(0, 1), row[s.Key], v);
						v = Values.ConvertForStore(v, col.Type, col.Name);
						if (v == null && !col.Nullable) throw NullInto(t, col, "UPDATE");
						nv[s.Key] = v;
						if (c.Var != null) Assign(f, c.Var, "=", v);
					}
					else Assign(f, c.Var, c.Op, v);
				}
				rows.Add(row); newValues.Add(nv);
			}
			List<object[]> before = rows.Select(r => (object[])r.Clone()).ToList();
			UpdateRows(t, rows, newValues);
			rowCount = rows.Count;
			AddResult(null, rows.Count);
			FireTriggers(t, "UPDATE", rows, before);
		}

		void RunDelete(DeleteStmt x, Frame f)
		{
			Table t;
			var targets = TargetRows(x.Target, x.From, x.Where, x.Top, f, out t);
			if (fmtOnly) return;
			var rows = targets.Select(kv => kv.Key).ToList();
			DeleteRows(t, rows);
			rowCount = rows.Count;
			AddResult(null, rows.Count);
			FireTriggers(t, "DELETE", null, rows);
		}

		void RunTruncate(TruncateStmt x)
		{
			Table t = TargetTable(x.Target, null);
			if (fmtOnly) return;
			var rows = t.Rows.ToList();
			var oldId = t.IdentityLast;
			t.Rows.Clear();
			t.InvalidateKeys();
			t.IdentityLast = null;
			OnUndo(() => { t.Rows.AddRange(rows); t.InvalidateKeys(); t.IdentityLast = oldId; });
		}

		// ---------- triggers ----------
		void FireTriggers(Table t, string evt, List<object[]> inserted, List<object[]> deleted)
		{
			if (t.IsVariable || t.ObjectId < 0) return;
			foreach (var r in db.Routines.Values.Where(r => r.Kind == "TRIGGER" && string.Equals(r.TriggerTable, t.Name, StringComparison.OrdinalIgnoreCase)).ToList())
			{
				var h = ParsedRoutine(r);
				if (!h.TriggerEvents.Contains(evt)) continue;
				var f = new Frame { Routine = r.Name };
				f.Inserted = Table.FromColumns("inserted", t.Columns); f.Inserted.ObjectId = -1;
				f.Deleted = Table.FromColumns("deleted", t.Columns); f.Deleted.ObjectId = -1;
				if (inserted != null) f.Inserted.Rows.AddRange(inserted.Select(a => (object[])a.Clone()));
				if (deleted != null) f.Deleted.Rows.AddRange(deleted.Select(a => (object[])a.Clone()));
				bool savedNoCount = noCount; int savedRowCount = rowCount;
				Enter();
				try
				{
					var saved = results;
					results = new List<StatementResult>(); // a trigger's own counts are not part of the caller's results
					try { RunList(h.Body, f); }
					finally { results = saved; }
				}
				catch (UnsupportedException e) { throw new UnsupportedException("trigger '" + r.Name + "' (" + TrimUnsupported(e.Message) + ")"); }
				finally { depth--; noCount = savedNoCount; rowCount = savedRowCount; }
			}
		}

		void Enter()
		{
			if (++depth > 32) { depth--; throw new SqlErrorException(217, 16, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32)."); }
		}

		internal static string TrimUnsupported(string msg)
		{
			const string pre = "The SQL Server stand-in does not run ";
			if (msg.StartsWith(pre)) msg = msg.Substring(pre.Length);
			return msg.TrimEnd('.');
		}

		// ---------- keys ----------
		void RunKey(KeyStmt x)
		{
			switch (x.Kind + " " + x.Op)
			{
				case "MASTER CREATE":
					if (db.SymmetricKeys.ContainsKey(x.Name)) throw new SqlErrorException(15578, 16, "There is already a master key in the database. Please drop it before performing this statement.");
					db.SymmetricKeys[x.Name] = Guid.NewGuid();
					return;
				case "MASTER DROP":
					if (!db.SymmetricKeys.Remove(x.Name)) throw new SqlErrorException(15151, 16, "Cannot drop the master key, because it does not exist or you do not have permission.");
					return;
				case "MASTER OPEN": case "MASTER CLOSE": return;
				case "CERTIFICATE CREATE":
					if (db.Certificates.ContainsKey(x.Name)) throw new SqlErrorException(15232, 16, "A certificate with name '" + x.Name + "' already exists or this certificate already has been added to the database.");
					if (!db.SymmetricKeys.ContainsKey("##MS_DatabaseMasterKey##")) throw new SqlErrorException(15581, 16, "Please create a master key in the database or open the master key in the session before performing this operation.");
					db.Certificates[x.Name] = DateTime.Now;
					return;
				case "CERTIFICATE DROP":
					if (!db.Certificates.Remove(x.Name)) throw new SqlErrorException(15151, 16, "Cannot drop the certificate '" + x.Name + "', because it does not exist or you do not have permission.");
					return;
				case "SYMMETRIC CREATE":
					if (db.SymmetricKeys.ContainsKey(x.Name)) throw new SqlErrorException(15282, 16, "A key with name '" + x.Name + "' or user defined unique identifier already exists or you do not have permissions to create it.");
					if (x.Algorithm != "TRIPLE_DES" && x.Algorithm != "TRIPLE_DES_3KEY") throw new UnsupportedException("the symmetric key algorithm " + x.Algorithm);
					// The key material here is always random, so KEY_SOURCE and IDENTITY_VALUE
					// cannot recreate the same key, as they can in SQL Server.
					SymmetricAlgorithm alg = TripleDES.Create();
					alg.KeySize = x.Algorithm == "TRIPLE_DES" ? 128 : 192;
					alg.GenerateKey();
					db.SymmetricKeys[x.Name] = Guid.NewGuid();
					db.KeySecrets[x.Name] = alg;
					return;
				case "SYMMETRIC DROP":
					if (!db.SymmetricKeys.Remove(x.Name)) throw new SqlErrorException(15151, 16, "Cannot drop the symmetric key '" + x.Name + "', because it does not exist or you do not have permission.");
					db.KeySecrets.Remove(x.Name);
					return;
				case "SYMMETRIC OPEN":
					if (!db.SymmetricKeys.ContainsKey(x.Name) || x.Name.StartsWith("##"))
						throw new SqlErrorException(15151, 16, "Cannot find the symmetric key '" + x.Name + "', because it does not exist or you do not have permission.");
					// SQL Server opens a symmetric key only with a valid DECRYPTION BY
					// certificate, key or password. Here the key only has to exist and not be a
					// system key.
					openKeys.Add(x.Name);
					return;
				case "SYMMETRIC CLOSE":
					if (x.Name == null) openKeys.Clear();
					else openKeys.Remove(x.Name);
					return;
			}
			throw new UnsupportedException(x.Op + " " + x.Kind);
		}

		// ---------- EXEC ----------
		internal sealed class CallArg { public string Name; public object Value; public bool Output; public bool Default; }

		void RunExec(ExecStmt x, Frame f)
		{
			var env = EmptyEnv(f);
			if (x.Dynamic != null)
			{
				string sql = Values.ToSqlString(Eval(x.Dynamic, env));
				var stmts = new Parser(sql ?? "").ParseBatch();
				Enter();
				try { RunBatch(stmts, new Frame()); }
				finally { depth--; }
				return;
			}
			var args = new List<CallArg>();
			foreach (var a in x.Args)
			{
				var ca = new CallArg { Name = a.Name, Output = a.Output, Default = a.Default };
				if (!a.Default) ca.Value = Eval(a.Value, env);
				if (a.Output)
				{
					var ve = a.Value as VarExpr;
					if (ve == null) throw new SqlErrorException(179, 15, "Cannot use the OUTPUT option when passing a constant to a stored procedure.");
				}
				args.Add(ca);
			}
			Dictionary<string, object> outs;
			int status = CallProcedure(x.Proc.Name, args, out outs);
			for (int i = 0; i < x.Args.Count; i++)
			{
				if (!x.Args[i].Output) continue;
				object v;
				if (outs.TryGetValue(PositionKey(i), out v))
					Assign(f, ((VarExpr)x.Args[i].Value).Name, "=", v);
			}
			if (x.ReturnVar != null) Assign(f, x.ReturnVar, "=", status);
		}

		static string PositionKey(int i) { return "#" + i; }

		/// <summary>Runs a stored procedure (or system procedure) with the given arguments; returns the return status.
		/// Output values come back keyed both by parameter name and by "#position" of the argument.</summary>
		internal int CallProcedure(string name, List<CallArg> args, out Dictionary<string, object> outputs)
		{
			outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			if (name.Equals("sp_rename", StringComparison.OrdinalIgnoreCase)) { SpRename(args); return 0; }
			// every call runs under the engine's one lock, so an application lock is always granted at once
			if (name.Equals("sp_getapplock", StringComparison.OrdinalIgnoreCase)) return 0;
			Routine r;
			if (!db.Routines.TryGetValue(name, out r) || r.Kind != "PROCEDURE")
				throw new SqlErrorException(2812, 16, "Could not find stored procedure '" + name + "'.");
			Parser.RoutineHeader h;
			try { h = ParsedRoutine(r); }
			catch (SqlErrorException e) { throw NotRun(r.Name, e); }
			var f = new Frame { Routine = r.Name };
			var bound = new bool[h.Params.Count];
			var argOf = new int[h.Params.Count];
			for (int i = 0; i < argOf.Length; i++) argOf[i] = -1;
			int positional = 0;
			for (int ai = 0; ai < args.Count; ai++)
			{
				var a = args[ai];
				int pi;
				// SQL Server rejects an unnamed argument that follows a named one, with error 119.
				// Here an unnamed argument always takes the next position in order, whatever named
				// arguments came before it.
				if (string.IsNullOrEmpty(a.Name))
				{
					pi = positional++;
					if (pi >= h.Params.Count) throw new SqlErrorException(8144, 16, "Procedure or function " + r.Name + " has too many arguments specified.");
				}
				else
				{
					string an = a.Name.StartsWith("@") ? a.Name : "@" + a.Name;
					pi = h.Params.FindIndex(pp => string.Equals(pp.Name, an, StringComparison.OrdinalIgnoreCase));
					if (pi < 0) throw new SqlErrorException(8145, 16, an + " is not a parameter for procedure " + r.Name + ".");
				}
				// If an argument names a parameter that is already bound, it binds that parameter
				// again, and the later argument wins. SQL Server raises error 8143 for a parameter
				// supplied more than once.
				var prm = h.Params[pi];
				if (a.Output && !prm.Output)
					throw new SqlErrorException(8162, 16, "The formal parameter \"" + prm.Name + "\" was not declared as an OUTPUT parameter, but the actual parameter passed in requested output.");
				object v;
				if (a.Default)
				{
					if (!prm.HasDefault) throw new SqlErrorException(201, 16, "Procedure or function '" + r.Name + "' expects parameter '" + prm.Name + "', which was not supplied.");
					v = Eval(prm.Default, EmptyEnv(f));
				}
				else v = a.Value;
				try { v = Values.ConvertTo(v, prm.Type); }
				catch (SqlErrorException)
				{
					throw new SqlErrorException(8114, 16, "Error converting data type " + SqlType.OfValue(a.Value).Name + " to " + prm.Type.Name + ".");
				}
				f.Vars[prm.Name] = new Variable { Type = prm.Type, Value = v };
				bound[pi] = true; argOf[pi] = ai;
			}
			for (int pi = 0; pi < h.Params.Count; pi++)
			{
				if (bound[pi]) continue;
				var prm = h.Params[pi];
				if (!prm.HasDefault) throw new SqlErrorException(201, 16, "Procedure or function '" + r.Name + "' expects parameter '" + prm.Name + "', which was not supplied.");
				f.Vars[prm.Name] = new Variable { Type = prm.Type, Value = Values.ConvertTo(Eval(prm.Default, EmptyEnv(f)), prm.Type) };
			}
			bool savedNoCount = noCount;
			Enter();
			try { RunList(h.Body, f); }
			catch (UnsupportedException e) { throw NotRun(r.Name, e); }
			finally { depth--; noCount = savedNoCount; }
			for (int pi = 0; pi < h.Params.Count; pi++)
			{
				if (!h.Params[pi].Output || argOf[pi] < 0 || !args[argOf[pi]].Output) continue;
				object v = f.Vars[h.Params[pi].Name].Value;
				outputs[h.Params[pi].Name] = v;
				outputs[PositionKey(argOf[pi])] = v;
			}
			if (f.ReturnValue == null) return 0;
			return Convert.ToInt32(Values.ConvertTo(f.ReturnValue, SqlType.Int));
		}

		static SqlErrorException NotRun(string proc, SqlErrorException e)
		{
			if (e is UnsupportedException || e.Number == 50000)
				return new UnsupportedProcException(proc, TrimUnsupported(e.Message));
			return new UnsupportedProcException(proc, "it could not read its text: " + e.Message.TrimEnd('.'));
		}

		internal sealed class UnsupportedProcException : SqlErrorException
		{
			public UnsupportedProcException(string proc, string why)
				: base(50000, 16, "The SQL Server stand-in does not run procedure '" + proc + "': " + why + ".") { }
		}

		internal Parser.RoutineHeader ParsedRoutine(Routine r)
		{
			if (r.Parsed != null) return r.Parsed;
			if (r.ParseError != null) throw r.ParseError;
			try { r.Parsed = new Parser(r.Definition).ParseRoutine(); }
			catch (SqlErrorException e) { r.ParseError = e; throw; }
			return r.Parsed;
		}

		void SpRename(List<CallArg> args)
		{
			if (args.Count < 2) throw new SqlErrorException(201, 16, "Procedure or function 'sp_rename' expects parameter '@newname', which was not supplied.");
			string oldName = Values.ToSqlString(args[0].Value) ?? "", newName = Values.ToSqlString(args[1].Value) ?? "";
			string kind = args.Count > 2 ? (Values.ToSqlString(args[2].Value) ?? "").ToUpperInvariant() : "OBJECT";
			var parts = oldName.Split('.').Select(s => s.Trim().Trim('[', ']')).ToList();
			if (kind == "COLUMN")
			{
				if (parts.Count < 2) throw new SqlErrorException(15248, 11, "Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.");
				Table t; if (!db.Tables.TryGetValue(parts[parts.Count - 2], out t)) throw new SqlErrorException(15248, 11, "Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.");
				int ci = t.ColumnIndex(parts[parts.Count - 1]);
				if (ci < 0) throw new SqlErrorException(15248, 11, "Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.");
				if (t.ColumnIndex(newName) >= 0) throw new SqlErrorException(15335, 11, "Error: The new name '" + newName + "' is already in use as a COLUMN name and would cause a duplicate that is not permitted.");
				string old = t.Columns[ci].Name;
				t.Columns[ci].Name = newName;
				foreach (var ix in db.IndexesOf(t.Name)) { Rename(ix.Columns, old, newName); Rename(ix.Include, old, newName); }
				foreach (var u in t.Uniques) Rename(u.Columns, old, newName);
				foreach (var c in db.Constraints.Values.Where(c => string.Equals(c.Table, t.Name, StringComparison.OrdinalIgnoreCase)))
				{ if (string.Equals(c.Column, old, StringComparison.OrdinalIgnoreCase)) c.Column = newName; if (c.Columns != null) Rename(c.Columns, old, newName); }
				t.InvalidateKeys();
				return;
			}
			if (kind == "INDEX")
			{
				var ix = parts.Count >= 2 ? db.IndexesOf(parts[parts.Count - 2]).FirstOrDefault(i => string.Equals(i.Name, parts[parts.Count - 1], StringComparison.OrdinalIgnoreCase)) : null;
				if (ix == null) throw new SqlErrorException(15248, 11, "Either the parameter @objname is ambiguous or the claimed @objtype (INDEX) is wrong.");
				ix.Name = newName;
				return;
			}
			string name = parts[parts.Count - 1];
			if (db.ObjectExists(newName)) throw new SqlErrorException(15335, 11, "Error: The new name '" + newName + "' is already in use as a object name and would cause a duplicate that is not permitted.");
			Table tt; Routine rr; ConstraintInfo cc;
			if (db.Tables.TryGetValue(name, out tt))
			{
				CheckNewObjectName(newName, true);
				db.Tables.Remove(name);
				foreach (var ix in db.IndexesOf(tt.Name).ToList()) ix.Table = newName;
				foreach (var c in db.Constraints.Values.Where(c => string.Equals(c.Table, tt.Name, StringComparison.OrdinalIgnoreCase))) c.Table = newName;
				foreach (var r in db.Routines.Values.Where(r => string.Equals(r.TriggerTable, tt.Name, StringComparison.OrdinalIgnoreCase))) r.TriggerTable = newName;
				tt.Name = newName;
				db.Tables[newName] = tt;
			}
			else if (db.Routines.TryGetValue(name, out rr)) { db.Routines.Remove(name); rr.Name = newName; db.Routines[newName] = rr; }
			else if (db.Constraints.TryGetValue(name, out cc))
			{
				db.Constraints.Remove(name);
				foreach (var ix in db.IndexesOf(cc.Table).Where(i => string.Equals(i.Name, cc.Name, StringComparison.OrdinalIgnoreCase))) ix.Name = newName;
				Table ct; if (db.Tables.TryGetValue(cc.Table, out ct)) { foreach (var u in ct.Uniques.Where(u => string.Equals(u.Name, cc.Name, StringComparison.OrdinalIgnoreCase))) u.Name = newName; foreach (var c in ct.Columns.Where(c => string.Equals(c.DefaultName, cc.Name, StringComparison.OrdinalIgnoreCase))) c.DefaultName = newName; }
				cc.Name = newName; db.Constraints[newName] = cc;
			}
			else throw new SqlErrorException(15248, 11, "Either the parameter @objname is ambiguous or the claimed @objtype (" + kind + ") is wrong.");
		}

		static void Rename(List<string> list, string old, string nw)
		{
			for (int i = 0; i < list.Count; i++) if (string.Equals(list[i], old, StringComparison.OrdinalIgnoreCase)) list[i] = nw;
		}
	}
}
