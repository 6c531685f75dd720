// Stand-in for SQL Server written for this project (not SQL Server): the in-memory store of one
// catalog (tables and rows, routines as text, indexes, constraints, key names and secrets).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace SqlServerStandIn
{
	internal sealed class Column
	{
		public string Name;
		public SqlType Type;
		public bool Nullable = true;
		public bool Identity;
		public long Seed = 1, Incr = 1;
		public Expr Default;
		public string DefaultName;   // the DF constraint holding the default

		public Column Clone() { return (Column)MemberwiseClone(); }
	}

	/// <summary>A unique key (PRIMARY KEY, UNIQUE constraint or unique index) with its key set.</summary>
	internal sealed class UniqueKey
	{
		public string Name; public bool IsPrimary, IsIndex;
		public List<string> Columns;
		public int[] Ordinals;
		public Dictionary<string, int> Keys;   // key -> count, built lazily
	}

	internal sealed class Table
	{
		public string Name;
		public int ObjectId;
		public bool IsVariable;
		public List<Column> Columns = new List<Column>();
		public List<object[]> Rows = new List<object[]>();
		public long? IdentityLast;   // last identity value handed out (null: none yet)
		public List<UniqueKey> Uniques = new List<UniqueKey>();
		public DateTime Created = DateTime.Now;

		/// <summary>
		/// Column names match case-insensitively here whatever the database collation, whereas SQL
		/// Server makes them case-sensitive under a case-sensitive collation.
		/// </summary>
		public int ColumnIndex(string name)
		{
			for (int i = 0; i < Columns.Count; i++)
				if (string.Equals(Columns[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
			return -1;
		}

		public Column IdentityColumn { get { return Columns.FirstOrDefault(c => c.Identity); } }

		public long NextIdentity()
		{
			var c = IdentityColumn;
			IdentityLast = IdentityLast.HasValue ? IdentityLast.Value + c.Incr : c.Seed;
			return IdentityLast.Value;
		}

		public void SeenIdentity(long v)
		{
			var c = IdentityColumn;
			if (!IdentityLast.HasValue || (c.Incr > 0 ? v > IdentityLast.Value : v < IdentityLast.Value)) IdentityLast = v;
		}

		// ----- unique keys -----
		public void InvalidateKeys() { foreach (var u in Uniques) { u.Keys = null; u.Ordinals = null; } }

		string KeyOf(UniqueKey u, object[] row)
		{
			if (u.Ordinals == null) u.Ordinals = u.Columns.Select(ColumnIndex).ToArray();
			var parts = new string[u.Ordinals.Length];
			for (int i = 0; i < parts.Length; i++) parts[i] = Values.Key(u.Ordinals[i] < 0 ? null : row[u.Ordinals[i]]);
			return string.Join("\u0002", parts);
		}

		string KeyText(UniqueKey u, object[] row)
		{
			return string.Join(", ", u.Ordinals.Select(o => o < 0 || row[o] == null ? "<NULL>" : Values.ToSqlString(row[o])));
		}

		void Build(UniqueKey u)
		{
			if (u.Keys != null) return;
			u.Keys = new Dictionary<string, int>();
			foreach (var r in Rows) { string k = KeyOf(u, r); int n; u.Keys.TryGetValue(k, out n); u.Keys[k] = n + 1; }
		}

		/// <summary>
		/// Both messages always name schema dbo, where SQL Server names the table's own schema.
		/// </summary>
		SqlErrorException Dup(UniqueKey u, object[] row)
		{
			if (u.IsIndex)
				return new SqlErrorException(2601, 14, "Cannot insert duplicate key row in object 'dbo." + Name + "' with unique index '" + u.Name + "'. The duplicate key value is (" + KeyText(u, row) + ").");
			return new SqlErrorException(2627, 14, "Violation of " + (u.IsPrimary ? "PRIMARY KEY" : "UNIQUE KEY") + " constraint '" + u.Name + "'. Cannot insert duplicate key in object 'dbo." + Name + "'. The duplicate key value is (" + KeyText(u, row) + ").");
		}

		/// <summary>Checks that replacing oldRows by newRows (either may hold nulls) keeps every key unique.</summary>
		public void CheckKeys(IList<object[]> oldRows, IList<object[]> newRows)
		{
			foreach (var u in Uniques)
			{
				Build(u);
				var delta = new Dictionary<string, int>();
				if (oldRows != null) foreach (var r in oldRows) { if (r == null) continue; string k = KeyOf(u, r); int n; delta.TryGetValue(k, out n); delta[k] = n - 1; }
				foreach (var r in newRows)
				{
					if (r == null) continue;
					string k = KeyOf(u, r);
					int n, d; u.Keys.TryGetValue(k, out n); delta.TryGetValue(k, out d);
					if (n + d + 1 > 1) throw Dup(u, r);
					delta[k] = d + 1;
				}
			}
		}

		public void KeysAdd(object[] row) { foreach (var u in Uniques) if (u.Keys != null) { string k = KeyOf(u, row); int n; u.Keys.TryGetValue(k, out n); u.Keys[k] = n + 1; } }
		public void KeysRemove(object[] row) { foreach (var u in Uniques) if (u.Keys != null) { string k = KeyOf(u, row); int n; if (u.Keys.TryGetValue(k, out n)) { if (n <= 1) u.Keys.Remove(k); else u.Keys[k] = n - 1; } } }

		/// <summary>A copy with the same columns and no rows (for SELECT INTO, table variables of a routine, ...).</summary>
		public static Table FromColumns(string name, IEnumerable<Column> cols)
		{
			var t = new Table { Name = name };
			foreach (var c in cols) t.Columns.Add(c.Clone());
			return t;
		}
	}

	internal sealed class IndexInfo
	{
		public string Name; public string Table; public bool Unique, Clustered, PrimaryKey, UniqueConstraint;
		public List<string> Columns = new List<string>(), Include = new List<string>();
		public int IndexId;
	}

	internal sealed class ConstraintInfo
	{
		public string Name; public string Kind; public string Table; public string Column; public int ObjectId;
		public List<string> Columns; public string RefTable;
	}

	internal sealed class Routine
	{
		public string Name; public string Kind; public string Definition; public string TriggerTable;
		public int ObjectId; public DateTime Created, Altered;
		public Parser.RoutineHeader Parsed; public SqlErrorException ParseError;
	}

	internal sealed class Database
	{
		public string Name;
		/// <summary>
		/// Table, routine and constraint names are likewise found ignoring case under any
		/// collation, unlike SQL Server with a case-sensitive collation.
		/// </summary>
		public readonly Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, Routine> Routines = new Dictionary<string, Routine>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, ConstraintInfo> Constraints = new Dictionary<string, ConstraintInfo>(StringComparer.OrdinalIgnoreCase);
		public readonly List<IndexInfo> Indexes = new List<IndexInfo>();
		public readonly Dictionary<string, Guid> SymmetricKeys = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, SymmetricAlgorithm> KeySecrets = new Dictionary<string, SymmetricAlgorithm>(StringComparer.OrdinalIgnoreCase); // a symmetric key's random secret
		public readonly Dictionary<string, DateTime> Certificates = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
		int nextObjectId = 1000;

		public int NewObjectId() { return nextObjectId += 16; }

		/// <summary>Whether a schema-scoped object (table, routine, constraint) already has this name.</summary>
		public bool ObjectExists(string name)
		{
			return Tables.ContainsKey(name) || Routines.ContainsKey(name) || Constraints.ContainsKey(name);
		}

		public int? ObjectIdOf(string name)
		{
			Table t; Routine r; ConstraintInfo c;
			if (Tables.TryGetValue(name, out t)) return t.ObjectId;
			if (Routines.TryGetValue(name, out r)) return r.ObjectId;
			if (Constraints.TryGetValue(name, out c)) return c.ObjectId;
			return null;
		}

		/// <summary>
		/// Only tables and routines are searched, so a constraint's object id gives null, whereas
		/// SQL Server also finds constraints by object id.
		/// </summary>
		public string NameOfObjectId(int id)
		{
			foreach (var t in Tables.Values) if (t.ObjectId == id) return t.Name;
			foreach (var r in Routines.Values) if (r.ObjectId == id) return r.Name;
			return null;
		}

		public IEnumerable<IndexInfo> IndexesOf(string table)
		{
			return Indexes.Where(i => string.Equals(i.Table, table, StringComparison.OrdinalIgnoreCase));
		}
	}
}
