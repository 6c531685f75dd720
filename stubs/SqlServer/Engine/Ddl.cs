// Stand-in for SQL Server written for this project (not SQL Server): CREATE/ALTER/DROP of tables,
// columns, constraints, indexes and routines (routines are kept as text).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
	internal sealed partial class Session
	{
		/// <summary>The name the program's licence check looks for; the stand-in never holds it.</summary>
		const string RefusedTable = "TELVILIOQualifier";

		void CheckNewObjectName(string name, bool isTable)
		{
			// A table of this one name is always refused with error 50000, where SQL Server would
			// create it.
			if (isTable && string.Equals(name, RefusedTable, StringComparison.OrdinalIgnoreCase))
				throw new SqlErrorException(50000, 16, "The SQL Server stand-in does not hold a table named '" + name + "'.");
			if (db.ObjectExists(name))
				throw new SqlErrorException(2714, 16, "There is already an object named '" + name + "' in the database.");
			// Temporary tables throw UnsupportedException, where SQL Server creates them in
			// tempdb.
			if (name.StartsWith("#")) throw new UnsupportedException("temporary tables (" + name + ")");
		}

		static string AutoName(string prefix, string table, string col)
		{
			string t = table.Length > 8 ? table.Substring(0, 8) : table;
			string c = col == null ? "" : (col.Length > 8 ? col.Substring(0, 8) : col) + "__";
			return prefix + "__" + t + "__" + c + Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
		}

		Column MakeColumn(ColumnDef d)
		{
			var c = new Column { Name = d.Name, Type = d.Type, Identity = d.Identity, Seed = d.Seed, Incr = d.Incr, Default = d.Default };
			// With neither NULL nor NOT NULL declared, a column is nullable unless it is an
			// identity, ignoring the ANSI_NULL_DFLT settings that SQL Server consults.
			c.Nullable = d.Nullable ?? !d.Identity;
			if (d.Identity)
			{
				if (!(c.Type.Name == "int" || c.Type.Name == "bigint" || c.Type.Name == "smallint" || c.Type.Name == "tinyint" || ((c.Type.Name == "decimal" || c.Type.Name == "numeric") && c.Type.Scale == 0)))
					throw new SqlErrorException(2749, 16, "Identity column '" + d.Name + "' must be of data type int, bigint, smallint, tinyint, or decimal or numeric with a scale of 0, and constrained to be nonnullable.");
				if (d.Nullable == true) throw new SqlErrorException(8147, 16, "Could not create IDENTITY attribute on nullable column '" + d.Name + "', table '" + "'.");
			}
			return c;
		}

		/// <summary>Builds a table (or table variable) from its definition, without registering it.</summary>
		internal Table BuildTable(CreateTableStmt x, bool variable)
		{
			var t = new Table { Name = x.Name.Name, IsVariable = variable, ObjectId = variable ? -2 : 0 };
			foreach (var d in x.Columns)
			{
				if (t.ColumnIndex(d.Name) >= 0)
					throw new SqlErrorException(2705, 16, "Column names in each table must be unique. Column name '" + d.Name + "' in table '" + t.Name + "' is specified more than once.");
				if (d.Identity && t.IdentityColumn != null)
					throw new SqlErrorException(2744, 16, "Multiple identity columns specified for table '" + t.Name + "'. Only one identity column per table is allowed.");
				t.Columns.Add(MakeColumn(d));
			}
			if (variable)
			{
				// FOREIGN KEY and CHECK entries of a table variable are skipped without error,
				// where SQL Server rejects the first and enforces the second.
				foreach (var cd in x.Constraints)
				{
					if (cd.Kind == "PK" || cd.Kind == "UQ")
					{
						foreach (var cn in cd.Columns) if (t.ColumnIndex(cn) < 0) throw new SqlErrorException(1911, 16, "Column name '" + cn + "' does not exist in the target table or view.");
						if (cd.Kind == "PK") foreach (var cn in cd.Columns) t.Columns[t.ColumnIndex(cn)].Nullable = false;
						t.Uniques.Add(new UniqueKey { Name = cd.Kind, IsPrimary = cd.Kind == "PK", Columns = cd.Columns.ToList() });
					}
				}
			}
			return t;
		}

		void CreateTable(CreateTableStmt x)
		{
			CheckNewObjectName(x.Name.Name, true);
			if (x.Columns.Count == 0) throw new SqlErrorException(102, 15, "Incorrect syntax near ')'.");
			Table t = BuildTable(x, false);
			t.ObjectId = db.NewObjectId();
			// constraints first checked, then registered with the table
			var pending = new List<Action>();
			foreach (var d in x.Columns)
				if (d.Default != null) { var dn = d.DefaultName ?? AutoName("DF", t.Name, d.Name); PrepareConstraintName(dn); var col = t.Columns[t.ColumnIndex(d.Name)]; col.DefaultName = dn; pending.Add(() => AddConstraintInfo(dn, "D", t.Name, col.Name, null, null)); }
			foreach (var cd in x.Constraints) pending.Add(PrepareConstraint(t, cd));
			db.Tables[t.Name] = t;
			try { foreach (var a in pending) a(); }
			catch { DropTableObjects(t); db.Tables.Remove(t.Name); throw; }
		}

		void PrepareConstraintName(string name)
		{
			if (db.ObjectExists(name))
				throw new SqlErrorException(2714, 16, "There is already an object named '" + name + "' in the database.");
		}

		void AddConstraintInfo(string name, string kind, string table, string column, List<string> cols, string refTable)
		{
			if (db.ObjectExists(name))
				throw new SqlErrorException(2714, 16, "There is already an object named '" + name + "' in the database.");
			db.Constraints[name] = new ConstraintInfo { Name = name, Kind = kind, Table = table, Column = column, Columns = cols, RefTable = refTable, ObjectId = db.NewObjectId() };
		}

		/// <summary>Validates a constraint against the table and returns the action that records it.</summary>
		Action PrepareConstraint(Table t, ConstraintDef cd)
		{
			switch (cd.Kind)
			{
				case "PK":
				case "UQ":
					{
						string name = cd.Name ?? AutoName(cd.Kind, t.Name, null);
						foreach (var cn in cd.Columns)
						{
							int ci = t.ColumnIndex(cn);
							if (ci < 0) throw new SqlErrorException(1911, 16, "Column name '" + cn + "' does not exist in the target table or view.");
							// A key column declared nullable is refused only if some row holds
							// NULL there and is otherwise made NOT NULL; SQL Server's ALTER TABLE
							// refuses any nullable key column with 8111.
							if (cd.Kind == "PK" && t.Columns[ci].Nullable && t.Rows.Any(r => r[ci] == null))
								throw new SqlErrorException(8111, 16, "Cannot define PRIMARY KEY constraint on nullable column in table '" + t.Name + "'.");
						}
						if (cd.Kind == "PK" && t.Uniques.Any(u => u.IsPrimary))
							throw new SqlErrorException(1779, 16, "Table '" + t.Name + "' already has a primary key defined on it.");
						// A requested clustered key on a table that already has a clustered index
						// quietly becomes nonclustered, where SQL Server refuses it with error
						// 1902.
						bool clustered = cd.Clustered && !db.IndexesOf(t.Name).Any(i => i.Clustered);
						return () =>
						{
							AddConstraintInfo(name, cd.Kind == "PK" ? "PK" : "UQ", t.Name, null, cd.Columns.ToList(), null);
							var u = new UniqueKey { Name = name, IsPrimary = cd.Kind == "PK", Columns = cd.Columns.ToList() };
							try { t.Uniques.Add(u); t.CheckKeys(null, new object[0][]); }
							catch (SqlErrorException)
							{
								t.Uniques.Remove(u); db.Constraints.Remove(name);
								throw new SqlErrorException(1505, 16, "The CREATE UNIQUE INDEX statement terminated because a duplicate key was found for the object name 'dbo." + t.Name + "' and the index name '" + name + "'.");
							}
							if (cd.Kind == "PK") foreach (var cn in cd.Columns) t.Columns[t.ColumnIndex(cn)].Nullable = false;
							AddIndex(new IndexInfo { Name = name, Table = t.Name, Unique = true, Clustered = clustered, PrimaryKey = cd.Kind == "PK", UniqueConstraint = cd.Kind == "UQ", Columns = cd.Columns.ToList() });
						};
					}
				case "FK":
					{
						string name = cd.Name ?? AutoName("FK", t.Name, null);
						foreach (var cn in cd.Columns) if (t.ColumnIndex(cn) < 0) throw new SqlErrorException(1769, 16, "Foreign key '" + name + "' references invalid column '" + cn + "' in referencing table '" + t.Name + "'.");
						Table rt;
						if (!db.Tables.TryGetValue(cd.RefTable, out rt) && !string.Equals(cd.RefTable, t.Name, StringComparison.OrdinalIgnoreCase))
							throw new SqlErrorException(1767, 16, "Foreign key '" + name + "' references invalid table '" + cd.RefTable + "'.");
						if (rt == null) rt = t;
						// The referenced columns need not form a primary or unique key, and
						// existing rows are not checked, where SQL Server raises 1776 or, by
						// default, tests the rows.
						if (cd.RefColumns != null)
							foreach (var cn in cd.RefColumns) if (rt.ColumnIndex(cn) < 0) throw new SqlErrorException(1770, 16, "Foreign key '" + name + "' references invalid column '" + cn + "' in referenced table '" + rt.Name + "'.");
						return () => AddConstraintInfo(name, "F", t.Name, null, cd.Columns.ToList(), rt.Name);
					}
				case "CK":
					{
						string name = cd.Name ?? AutoName("CK", t.Name, null);
						// Only the name is recorded and the condition is not kept in the catalog,
						// so no existing row is tested here, whereas SQL Server tests existing
						// rows and enforces the check afterwards.
						return () => AddConstraintInfo(name, "C", t.Name, null, null, null);
					}
				case "DF":
					{
						int ci = t.ColumnIndex(cd.ForColumn);
						if (ci < 0) throw new SqlErrorException(1752, 16, "Column '" + cd.ForColumn + "' in table '" + t.Name + "' is invalid for creating a default constraint.");
						var col = t.Columns[ci];
						if (col.DefaultName != null || col.Default != null)
							throw new SqlErrorException(1781, 16, "Column already has a DEFAULT bound to it.");
						if (col.Identity) throw new SqlErrorException(1754, 16, "Defaults cannot be created on columns with an IDENTITY attribute. Table '" + t.Name + "', column '" + col.Name + "'.");
						string name = cd.Name ?? AutoName("DF", t.Name, col.Name);
						return () => { AddConstraintInfo(name, "D", t.Name, col.Name, null, null); col.Default = cd.Default; col.DefaultName = name; };
					}
			}
			throw new UnsupportedException("this constraint");
		}

		void AddIndex(IndexInfo ix)
		{
			var existing = db.IndexesOf(ix.Table).ToList();
			ix.IndexId = ix.Clustered ? 1 : Math.Max(1, existing.Select(i => i.IndexId).DefaultIfEmpty(1).Max()) + 1;
			db.Indexes.Add(ix);
		}

		void AlterTable(AlterTableStmt x, Frame f)
		{
			Table t = TargetTable(x.Table, null);
			switch (x.Action)
			{
				// Columns are added one at a time and the constraints after them, so a later
				// failure leaves the earlier columns and constraints in place, where SQL Server
				// rolls back the whole ALTER TABLE.
				case "ADD":
					{
						foreach (var d in x.Columns)
						{
							if (t.ColumnIndex(d.Name) >= 0)
								throw new SqlErrorException(2705, 16, "Column names in each table must be unique. Column name '" + d.Name + "' in table '" + t.Name + "' is specified more than once.");
							if (d.Identity && t.IdentityColumn != null)
								throw new SqlErrorException(2744, 16, "Multiple identity columns specified for table '" + t.Name + "'. Only one identity column per table is allowed.");
							var c = MakeColumn(d);
							if (!c.Nullable && c.Default == null && !c.Identity && t.Rows.Count > 0)
								throw new SqlErrorException(4901, 16, "ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '" + d.Name + "' cannot be added to non-empty table '" + t.Name + "' because it does not satisfy these conditions.");
							string dn = null;
							if (c.Default != null)
							{
								dn = d.DefaultName ?? AutoName("DF", t.Name, c.Name);
								if (db.ObjectExists(dn)) throw new SqlErrorException(2714, 16, "There is already an object named '" + dn + "' in the database.");
							}
							t.Columns.Add(c);
							if (dn != null) { c.DefaultName = dn; AddConstraintInfo(dn, "D", t.Name, c.Name, null, null); }
							int n = t.Columns.Count;
							for (int i = 0; i < t.Rows.Count; i++)
							{
								var row = t.Rows[i];
								var nr = new object[n];
								Array.Copy(row, nr, n - 1);
								if (c.Identity) nr[n - 1] = Values.ConvertTo(t.NextIdentity(), c.Type);
								else if (c.Default != null && (!c.Nullable || d.WithValues)) nr[n - 1] = Values.ConvertForStore(Eval(c.Default, EmptyEnv(f)), c.Type, c.Name);
								t.Rows[i] = nr;
							}
							t.InvalidateKeys();
						}
						var pending = new List<Action>();
						foreach (var cd in x.Constraints) pending.Add(PrepareConstraint(t, cd));
						foreach (var a in pending) a();
						return;
					}
				case "ALTERCOL":
					{
						var d = x.Columns[0];
						int ci = t.ColumnIndex(d.Name);
						if (ci < 0) throw new SqlErrorException(4924, 16, "ALTER TABLE ALTER COLUMN failed because column '" + d.Name + "' does not exist in table '" + t.Name + "'.");
						var c = t.Columns[ci];
						bool nullable = d.Nullable ?? true;
						bool inKey = t.Uniques.Any(u => u.IsPrimary && u.Columns.Any(k => string.Equals(k, c.Name, StringComparison.OrdinalIgnoreCase)));
						if (inKey && nullable) throw new SqlErrorException(8111, 16, "Cannot define PRIMARY KEY constraint on nullable column in table '" + t.Name + "'.");
						var converted = new object[t.Rows.Count];
						for (int i = 0; i < t.Rows.Count; i++)
						{
							object v = t.Rows[i][ci];
							if (v == null && !nullable) throw new SqlErrorException(515, 16, "Cannot insert the value NULL into column '" + c.Name + "', table '" + db.Name + ".dbo." + t.Name + "'; column does not allow nulls. UPDATE fails.");
							converted[i] = Values.ConvertForStore(v, d.Type, c.Name);
						}
						for (int i = 0; i < t.Rows.Count; i++) t.Rows[i][ci] = converted[i];
						c.Type = d.Type; c.Nullable = nullable;
						t.InvalidateKeys();
						return;
					}
				case "DROPCOLS":
					{
						// Likewise, columns named before a failing one stay dropped, where SQL
						// Server drops none.
						foreach (var name in x.Names)
						{
							int ci = t.ColumnIndex(name);
							if (ci < 0) throw new SqlErrorException(4924, 16, "ALTER TABLE DROP COLUMN failed because column '" + name + "' does not exist in table '" + t.Name + "'.");
							var c = t.Columns[ci];
							string dep = c.DefaultName
								?? db.IndexesOf(t.Name).Where(i => i.Columns.Concat(i.Include).Any(k => string.Equals(k, c.Name, StringComparison.OrdinalIgnoreCase))).Select(i => i.Name).FirstOrDefault()
								?? db.Constraints.Values.Where(k => string.Equals(k.Table, t.Name, StringComparison.OrdinalIgnoreCase) && k.Columns != null && k.Columns.Any(cc => string.Equals(cc, c.Name, StringComparison.OrdinalIgnoreCase))).Select(k => k.Name).FirstOrDefault();
							if (dep != null)
								throw new SqlErrorException(5074, 16, "The object '" + dep + "' is dependent on column '" + c.Name + "'.");
							if (t.Columns.Count == 1) throw new SqlErrorException(4923, 16, "ALTER TABLE DROP COLUMN failed because '" + c.Name + "' is the only data column in table '" + t.Name + "'. A table must have at least one data column.");
							t.Columns.RemoveAt(ci);
							for (int i = 0; i < t.Rows.Count; i++)
							{
								var row = t.Rows[i];
								var nr = new object[row.Length - 1];
								Array.Copy(row, nr, ci);
								Array.Copy(row, ci + 1, nr, ci, row.Length - ci - 1);
								t.Rows[i] = nr;
							}
							t.InvalidateKeys();
						}
						return;
					}
				case "DROPCONSTRAINT":
					foreach (var name in x.Names)
					{
						ConstraintInfo ci;
						if (!db.Constraints.TryGetValue(name, out ci) || !string.Equals(ci.Table, t.Name, StringComparison.OrdinalIgnoreCase))
							throw new SqlErrorException(3728, 16, "'" + name + "' is not a constraint.");
						RemoveConstraint(t, ci);
					}
					return;
				case "CHECKCONSTRAINT":
					// Only confirms that each name is a FOREIGN KEY or CHECK constraint of this
					// table; nothing is enabled and no row is rechecked, unlike SQL Server.
					foreach (var name in x.Names)
					{
						ConstraintInfo ci;
						if (!db.Constraints.TryGetValue(name, out ci) || !string.Equals(ci.Table, t.Name, StringComparison.OrdinalIgnoreCase) || (ci.Kind != "F" && ci.Kind != "C"))
							throw new SqlErrorException(4917, 16, "Constraint '" + name + "' does not exist.");
					}
					return;
				// Table options are accepted and ignored, where SQL Server applies them.
				case "SETOPTS": return;
			}
			throw new UnsupportedException("this ALTER TABLE form");
		}

		void RemoveConstraint(Table t, ConstraintInfo ci)
		{
			db.Constraints.Remove(ci.Name);
			if (ci.Kind == "D")
				foreach (var c in t.Columns.Where(c => string.Equals(c.DefaultName, ci.Name, StringComparison.OrdinalIgnoreCase))) { c.Default = null; c.DefaultName = null; }
			if (ci.Kind == "PK" || ci.Kind == "UQ")
			{
				t.Uniques.RemoveAll(u => string.Equals(u.Name, ci.Name, StringComparison.OrdinalIgnoreCase));
				db.Indexes.RemoveAll(i => string.Equals(i.Name, ci.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(i.Table, t.Name, StringComparison.OrdinalIgnoreCase));
			}
		}

		void CreateIndex(CreateIndexStmt x)
		{
			Table t;
			if (x.Table.IsVariable || !db.Tables.TryGetValue(x.Table.Name, out t))
				throw new SqlErrorException(1088, 16, "Cannot find the object \"" + (x.Table.Text ?? x.Table.Name) + "\" because it does not exist or you do not have permissions.");
			if (db.IndexesOf(t.Name).Any(i => string.Equals(i.Name, x.Name, StringComparison.OrdinalIgnoreCase)))
				throw new SqlErrorException(1913, 16, "The operation failed because an index or statistics with name '" + x.Name + "' already exists on table 'dbo." + t.Name + "'.");
			foreach (var cn in x.Columns.Concat(x.Include))
				if (t.ColumnIndex(cn) < 0) throw new SqlErrorException(1911, 16, "Column name '" + cn + "' does not exist in the target table or view.");
			if (x.Clustered && db.IndexesOf(t.Name).Any(i => i.Clustered))
				throw new SqlErrorException(1902, 16, "Cannot create more than one clustered index on table 'dbo." + t.Name + "'. Drop the existing clustered index '" + db.IndexesOf(t.Name).First(i => i.Clustered).Name + "' before creating another.");
			if (x.Unique)
			{
				var u = new UniqueKey { Name = x.Name, IsIndex = true, Columns = x.Columns.ToList() };
				t.Uniques.Add(u);
				try { t.CheckKeys(null, new object[0][]); }
				catch (SqlErrorException)
				{
					t.Uniques.Remove(u);
					throw new SqlErrorException(1505, 16, "The CREATE UNIQUE INDEX statement terminated because a duplicate key was found for the object name 'dbo." + t.Name + "' and the index name '" + x.Name + "'.");
				}
			}
			AddIndex(new IndexInfo { Name = x.Name, Table = t.Name, Unique = x.Unique, Clustered = x.Clustered, Columns = x.Columns.ToList(), Include = x.Include.ToList() });
		}

		void DropTableObjects(Table t)
		{
			db.Indexes.RemoveAll(i => string.Equals(i.Table, t.Name, StringComparison.OrdinalIgnoreCase));
			foreach (var c in db.Constraints.Values.Where(c => string.Equals(c.Table, t.Name, StringComparison.OrdinalIgnoreCase)).ToList()) db.Constraints.Remove(c.Name);
			foreach (var r in db.Routines.Values.Where(r => r.Kind == "TRIGGER" && string.Equals(r.TriggerTable, t.Name, StringComparison.OrdinalIgnoreCase)).ToList()) db.Routines.Remove(r.Name);
		}

		void Drop(DropStmt x)
		{
			for (int i = 0; i < x.Names.Count; i++)
			{
				var n = x.Names[i];
				switch (x.Kind)
				{
					case "TABLE":
						{
							Table t;
							if (!db.Tables.TryGetValue(n.Name, out t))
							{
								if (x.IfExists) continue;
								throw new SqlErrorException(3701, 11, "Cannot drop the table '" + (n.Text ?? n.Name) + "', because it does not exist or you do not have permission.");
							}
							var refs = db.Constraints.Values.FirstOrDefault(c => c.Kind == "F" && string.Equals(c.RefTable, t.Name, StringComparison.OrdinalIgnoreCase) && !string.Equals(c.Table, t.Name, StringComparison.OrdinalIgnoreCase));
							if (refs != null) throw new SqlErrorException(3726, 16, "Could not drop object '" + (n.Text ?? n.Name) + "' because it is referenced by a FOREIGN KEY constraint.");
							DropTableObjects(t);
							db.Tables.Remove(t.Name);
							if (string.Equals(identityInsert, t.Name, StringComparison.OrdinalIgnoreCase)) identityInsert = null;
							break;
						}
					case "PROCEDURE": case "FUNCTION": case "TRIGGER": case "VIEW":
						{
							Routine r;
							// A name held by a routine of another kind gets the not-found error
							// 3701 here, where SQL Server reports error 3705 pointing to the right
							// DROP statement.
							if (!db.Routines.TryGetValue(n.Name, out r) || r.Kind != x.Kind)
							{
								if (x.IfExists) continue;
								throw new SqlErrorException(3701, 11, "Cannot drop the " + x.Kind.ToLowerInvariant() + " '" + (n.Text ?? n.Name) + "', because it does not exist or you do not have permission.");
							}
							db.Routines.Remove(r.Name);
							break;
						}
					case "INDEX":
						{
							string table = x.IndexTables[i];
							var ix = db.IndexesOf(table).FirstOrDefault(k => string.Equals(k.Name, n.Name, StringComparison.OrdinalIgnoreCase));
							if (ix == null)
							{
								if (x.IfExists) continue;
								throw new SqlErrorException(3701, 11, "Cannot drop the index '" + table + "." + n.Name + "', because it does not exist or you do not have permission.");
							}
							if (ix.PrimaryKey || ix.UniqueConstraint)
								throw new SqlErrorException(3723, 16, "An explicit DROP INDEX is not allowed on index '" + table + "." + n.Name + "'. It is being used for " + (ix.PrimaryKey ? "PRIMARY KEY" : "UNIQUE KEY") + " constraint enforcement.");
							db.Indexes.Remove(ix);
							Table t; if (db.Tables.TryGetValue(table, out t)) t.Uniques.RemoveAll(u => u.IsIndex && string.Equals(u.Name, ix.Name, StringComparison.OrdinalIgnoreCase));
							break;
						}
				}
			}
		}

		/// <summary>
		/// Definitions are stored as unparsed text, so a body with syntax errors is accepted, where
		/// SQL Server rejects it at CREATE or ALTER.
		/// </summary>
		void CreateRoutine(CreateRoutineStmt x)
		{
			Routine r;
			string name = x.Name.Name;
			if (x.Alter)
			{
				if (!db.Routines.TryGetValue(name, out r) || r.Kind != x.Kind)
					throw new SqlErrorException(208, 16, "Invalid object name '" + (x.Name.Text ?? name) + "'.");
				r.Definition = x.Definition; r.Altered = DateTime.Now; r.Parsed = null; r.ParseError = null;
				if (x.TriggerTable != null) r.TriggerTable = x.TriggerTable.Name;
				return;
			}
			if (db.ObjectExists(name)) throw new SqlErrorException(2714, 16, "There is already an object named '" + name + "' in the database.");
			if (x.Kind == "TRIGGER")
			{
				Table t;
				if (!db.Tables.TryGetValue(x.TriggerTable.Name, out t))
					throw new SqlErrorException(8197, 16, "The object '" + (x.TriggerTable.Text ?? x.TriggerTable.Name) + "' does not exist or is invalid for this operation.");
			}
			db.Routines[name] = new Routine
			{
				Name = name, Kind = x.Kind, Definition = x.Definition, TriggerTable = x.TriggerTable == null ? null : db.Tables[x.TriggerTable.Name].Name,
				ObjectId = db.NewObjectId(), Created = DateTime.Now, Altered = DateTime.Now
			};
		}
	}
}
