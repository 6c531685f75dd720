// Stand-in for SQL Server written for this project (not SQL Server): the catalog views the project
// queries (INFORMATION_SCHEMA.TABLES/ROUTINES/COLUMNS, sys.indexes, sys.data_spaces,
// sys.symmetric_keys, sys.certificates), built from the store on each use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
	internal sealed partial class Session
	{
		static Table View(string name, params string[] cols)
		{
			var t = new Table { Name = name, ObjectId = -1 };
			foreach (var c in cols)
			{
				var parts = c.Split(':');
				SqlType type;
				switch (parts[1])
				{
					case "i": type = SqlType.Int; break;
					case "b": type = SqlType.Bit; break;
					case "d": type = SqlType.DateTime; break;
					case "g": type = SqlType.Guid; break;
					case "s": type = new SqlType("nvarchar", 128); break;
					case "t": type = new SqlType("nvarchar", 4000); break;
					default: type = new SqlType("varchar", 20); break;
				}
				t.Columns.Add(new Column { Name = parts[0], Type = type });
			}
			return t;
		}

		Table SystemView(NamedSource ns)
		{
			if (ns.Schema == null || ns.IsVariable) return null;
			string schema = ns.Schema.ToLowerInvariant(), name = ns.Name.ToLowerInvariant();
			if (schema == "information_schema")
			{
				switch (name)
				{
					case "tables":
						{
							var t = View("TABLES", "TABLE_CATALOG:s", "TABLE_SCHEMA:s", "TABLE_NAME:s", "TABLE_TYPE:v");
							// Every table is listed under schema dbo, while SQL Server reports
							// each table's own schema.
							foreach (var x in db.Tables.Values.OrderBy(x => x.ObjectId)) t.Rows.Add(new object[] { db.Name, "dbo", x.Name, "BASE TABLE" });
							return t;
						}
					case "routines":
						{
							var t = View("ROUTINES", "SPECIFIC_CATALOG:s", "SPECIFIC_SCHEMA:s", "SPECIFIC_NAME:s", "ROUTINE_CATALOG:s", "ROUTINE_SCHEMA:s",
								"ROUTINE_NAME:s", "ROUTINE_TYPE:v", "DATA_TYPE:s", "ROUTINE_BODY:v", "ROUTINE_DEFINITION:t", "CREATED:d", "LAST_ALTERED:d");
							foreach (var r in db.Routines.Values.Where(r => r.Kind == "PROCEDURE" || r.Kind == "FUNCTION").OrderBy(r => r.ObjectId))
							{
								string def = r.Definition.Length > 4000 ? r.Definition.Substring(0, 4000) : r.Definition;
								string dataType = null;
								if (r.Kind == "FUNCTION")
								{
									try { var h = ParsedRoutine(r); dataType = h.ReturnType != null ? h.ReturnType.Name : "TABLE"; }
									catch (SqlErrorException) { dataType = "TABLE"; }
								}
								t.Rows.Add(new object[] { db.Name, "dbo", r.Name, db.Name, "dbo", r.Name, r.Kind, dataType, "SQL", def, r.Created, r.Altered });
							}
							return t;
						}
					case "columns":
						{
							var t = View("COLUMNS", "TABLE_CATALOG:s", "TABLE_SCHEMA:s", "TABLE_NAME:s", "COLUMN_NAME:s", "ORDINAL_POSITION:i", "COLUMN_DEFAULT:t",
								"IS_NULLABLE:v", "DATA_TYPE:s", "CHARACTER_MAXIMUM_LENGTH:i", "NUMERIC_PRECISION:i", "NUMERIC_SCALE:i");
							foreach (var x in db.Tables.Values.OrderBy(x => x.ObjectId))
								for (int i = 0; i < x.Columns.Count; i++)
								{
									var c = x.Columns[i];
									var ty = c.Type;
									object maxLen = ty.IsString || ty.IsBinary ? (object)(ty.Length < 0 ? -1 : ty.Length) : null;
									object prec = null, scale = null;
									switch (ty.Name)
									{
										case "int": prec = 10; scale = 0; break;
										case "bigint": prec = 19; scale = 0; break;
										case "smallint": prec = 5; scale = 0; break;
										case "tinyint": prec = 3; scale = 0; break;
										case "float": prec = 53; break;
										case "real": prec = 24; break;
										case "money": prec = 19; scale = 4; break;
										case "decimal": case "numeric": prec = (int)ty.Precision; scale = (int)ty.Scale; break;
									}
									// COLUMN_DEFAULT is always null in this stub, while SQL Server
									// gives the text of the column's default definition.
									t.Rows.Add(new object[] { db.Name, "dbo", x.Name, c.Name, i + 1, null, c.Nullable ? "YES" : "NO", ty.Name, maxLen, prec, scale });
								}
							return t;
						}
				}
				// Any other INFORMATION_SCHEMA view raises UnsupportedException, while SQL Server
				// offers many more of them.
				throw new UnsupportedException("the view INFORMATION_SCHEMA." + ns.Name);
			}
			if (schema != "sys") return null;
			switch (name)
			{
				case "indexes":
					{
						var t = View("indexes", "object_id:i", "name:s", "index_id:i", "type:i", "type_desc:s", "is_unique:b", "data_space_id:i", "ignore_dup_key:b",
							"is_primary_key:b", "is_unique_constraint:b", "fill_factor:i", "is_padded:b", "is_disabled:b", "is_hypothetical:b", "allow_row_locks:b", "allow_page_locks:b");
						foreach (var x in db.Tables.Values.OrderBy(x => x.ObjectId))
						{
							var ixs = db.IndexesOf(x.Name).OrderBy(i => i.IndexId).ToList();
							if (!ixs.Any(i => i.Clustered))
								t.Rows.Add(new object[] { x.ObjectId, null, 0, 0, "HEAP", false, 1, false, false, false, 0, false, false, false, true, true });
							foreach (var i in ixs)
								t.Rows.Add(new object[] { x.ObjectId, i.Name, i.IndexId, i.Clustered ? 1 : 2, i.Clustered ? "CLUSTERED" : "NONCLUSTERED", i.Unique, 1, false,
									i.PrimaryKey, i.UniqueConstraint, 0, false, false, false, true, true });
						}
						return t;
					}
				case "data_spaces":
					{
						var t = View("data_spaces", "name:s", "data_space_id:i", "type:v", "type_desc:s", "is_default:b", "is_system:b");
						t.Rows.Add(new object[] { "PRIMARY", 1, "FG", "ROWS_FILEGROUP", true, false });
						return t;
					}
				case "symmetric_keys":
					{
						var t = View("symmetric_keys", "name:s", "principal_id:i", "symmetric_key_id:i", "key_length:i", "key_algorithm:v", "algorithm_desc:s", "create_date:d", "modify_date:d", "key_guid:g");
						int id = 100;
						foreach (var kv in db.SymmetricKeys)
						{
							bool master = kv.Key.StartsWith("##");
							// create_date and modify_date are the time of the query, not when the
							// key was created as SQL Server reports them.
							t.Rows.Add(new object[] { kv.Key, 1, master ? 101 : 256 + id++, master ? 256 : 192, master ? "A3" : "D3", master ? "AES_256" : "TRIPLE_DES", DateTime.Now, DateTime.Now, kv.Value });
						}
						return t;
					}
				case "certificates":
					{
						var t = View("certificates", "name:s", "certificate_id:i", "principal_id:i", "subject:s", "expiry_date:d", "start_date:d");
						int id = 256;
						// The subject repeats the certificate name and expiry_date is a fixed
						// date, whereas SQL Server reports both from the certificate itself.
						foreach (var kv in db.Certificates) t.Rows.Add(new object[] { kv.Key, id++, 1, kv.Key, new DateTime(2099, 12, 31), kv.Value });
						return t;
					}
			}
			throw new UnsupportedException("the view sys." + ns.Name);
		}
	}
}
