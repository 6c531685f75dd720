/*
 * Tracks and installs versioned database objects on SQL Server. Each subclass is bound to a
 * connection, either through the constructor or through Prepare, and both make sure the
 * ESSDispatchUpdates history table exists. It then loads the routine list with FillRoutinesTable
 * and asks CheckForUpdate whether the recorded version already meets its target. If not, it runs a
 * CREATE or ALTER chosen by GetGenerateMethod through ExecuteNonQuery, and records the new version
 * with SetVersionInfo. The static UpdateTableExists flag is shared by every instance, and failures
 * in ExecuteNonQuery and SetVersionInfo are written to activityLogs instead of being thrown.
 */
using WELRITRO.Common;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Holds a major.minor pair. The private parameterless constructor leaves the two-argument
	/// constructor as the only way to create one from outside.
	/// </summary>
	public class SqlVersionInformation
	{
		public int MajorVersion { get; set; }
		public int MinorVersion { get; set; }

		private SqlVersionInformation()
		{ }

		public SqlVersionInformation(int majV, int minV)
		{
			MajorVersion = majV;
			MinorVersion = minV;
		}
	}

	internal abstract class SqlDbMgmt
    {
        /// <summary>
        /// Used by every query. It stays null for instances made with the protected constructor
        /// until Prepare is called, so Prepare must come before any other call.
        /// </summary>
        private SqlConnection conn;
        /// <summary>
        /// Static, so once any instance has found or created the table, every instance skips the
        /// check whatever connection it uses. Prepare with resetUpdateTableExists set to true
        /// forces a new check.
        /// </summary>
        public static bool UpdateTableExists = false;
        /// <summary>
        /// Per-instance copy of INFORMATION_SCHEMA.ROUTINES, filled by FillRoutinesTable and read
        /// by GetGenerateMethod; it stays null until filled.
        /// </summary>
        private DataTable routines;

        /// <summary>
        /// Subclasses check and install their object here; isPrimaryDB lets a subclass skip work on
        /// a database that is not the primary.
        /// </summary>
        public abstract void Execute(System.Data.SqlClient.SqlConnection connection, bool isPrimaryDB);
        public abstract void Execute(System.Data.SqlClient.SqlConnection connection, bool isPrimaryDB, int changeNumber);

        protected SqlDbMgmt() { }

        /// <summary>
        /// Checks the history table straight away, so the connection must already be open. Only
        /// SqlException is caught during that check, so other errors reach the caller.
        /// </summary>
        public SqlDbMgmt(System.Data.SqlClient.SqlConnection conn) // constructor
        {
            this.conn = conn;
            VerifyOrCreateUpdateTable();
        }

        /// <summary>
        /// With the default false, the table check is skipped when the shared flag is already set.
        /// </summary>
        public void Prepare(SqlConnection connection, bool resetUpdateTableExists = false)
        {
            conn = connection;
            if (resetUpdateTableExists)
            {
                UpdateTableExists = false;
            }
            VerifyOrCreateUpdateTable();
        }

        /// <summary>
        /// The comparison ignores case: every data source except the single name shown gives true.
        /// </summary>
        public bool UsesEncryption()
        {
            return conn.DataSource.ToLower() != "sqlhost.example";
        }

        /// <summary>
        /// True when the highest recorded version is at or above the requested one. Example:
        /// recorded 1.13 and requested 1.13 gives true, while recorded 1.12 gives false. With no
        /// rows the recorded version is 0.0, so only a request for 0.0 gives true.
        /// </summary>
        internal bool CheckForUpdate(string entityType, string entityName, int majorVersion, int minorVersion)
        {
            bool retVal = false;
            VerifyOrCreateUpdateTable();
            // GetVersionInformation always returns an object and never null.
            SqlVersionInformation informationVersion = GetVersionInformation(entityType, entityName);
            if (informationVersion != null)
            {
                retVal = (informationVersion.MajorVersion > majorVersion ||
                    (informationVersion.MajorVersion == majorVersion && informationVersion.MinorVersion >= minorVersion));
            }
            return retVal;
        }

        /// <summary>
        /// Reads every history row for the entity and keeps the highest major.minor pair, so row
        /// order does not decide the result. Example: rows 1.2, 1.13 and 1.5 give 1.13, because
        /// minor numbers compare as integers. LIKE matching means % or _ in the names act as
        /// wildcards.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private SqlVersionInformation GetVersionInformation(string entityType, string entityName)
        {
            using (SqlCommand cmd = new SqlCommand("select * from ESSDispatchUpdates where EntityType like @entityType" +
                " and EntityName like @entityName" +
				" order by timestamp desc", conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@entityType", entityType ?? string.Empty);
                cmd.Parameters.AddWithValue("@entityName", entityName ?? string.Empty);
                DataSet dataSet = new DataSet();
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    adapter.Fill(dataSet);
                }

				SqlVersionInformation retVal = new SqlVersionInformation(0, 0);
				foreach (DataRow row in dataSet.Tables[0].Rows)
				{
					// These casts need non-null int columns, which the table made by
					// CreateUpdateTable guarantees.
					int majV = (int)row["majorVersion"];
					int minV = (int)row["minorVersion"];
					if (majV > retVal.MajorVersion || ((majV == retVal.MajorVersion) && (minV > retVal.MinorVersion)))
					{
						retVal.MajorVersion = majV;
						retVal.MinorVersion = minV;
					}
				}
				return retVal;
            }
		}

		/// <summary>
		/// Probes the table with FMTONLY, which returns column metadata and no rows, and creates
		/// the table when SQL Server reports the object as missing. Any other SqlException is
		/// swallowed and the flag stays false, so the next call probes again.
		/// </summary>
		private void VerifyOrCreateUpdateTable()
        {
            if (UpdateTableExists)
            {
                return;
			}
			try
            {
                using (SqlCommand cmd = new SqlCommand("SET FMTONLY ON; SELECT * FROM ESSDispatchUpdates; SET FMTONLY OFF;", conn))
                {
                    using (DataTable table = new DataTable())
                    {
                        table.Load(cmd.ExecuteReader());
                    }
                    UpdateTableExists = true;
                }
            }
            catch (SqlException x)
            {
                if (x.Errors[0].Class == 16 && x.Errors[0].Number == 208) // 208 == object name is invalid
                {
                    CreateUpdateTable();
                }
            }
        }

        /// <summary>
        /// ExecuteNonQuery logs failures instead of throwing, so the flag is set either way.
        /// </summary>
        private void CreateUpdateTable()
        {
            string commandText =
                @"
				CREATE TABLE [dbo].[ESSDispatchUpdates](
					[timestamp] [datetime] NOT NULL,
					[EntityType] [nvarchar] (50) NOT NULL,
					[EntityName] [nvarchar] (100) NOT NULL,
					[majorVersion] [int] NOT NULL,
					[minorVersion] [int] NOT NULL
				)
				";

            ExecuteNonQuery(commandText);
            UpdateTableExists = true;
        }

        /// <summary>
        /// Loads the routine list once per instance; pass false to reload after routines have been
        /// created or altered on the server.
        /// </summary>
        protected void FillRoutinesTable(bool useExistingTableData = true)
        {
            if ((routines == null) || !useExistingTableData)
            {
                string command =
                   "select ROUTINE_NAME, ROUTINE_TYPE, ROUTINE_BODY, ROUTINE_DEFINITION from INFORMATION_SCHEMA.ROUTINES order by ROUTINE_TYPE, ROUTINE_NAME";
                routines = LoadDataTableFromReader(command);
            }
        }

        /// <summary>
        /// Runs any command text and returns all of its rows in a new table. Exceptions reach the
        /// caller.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public System.Data.DataTable LoadDataTableFromReader(string command)
        {
            DataTable retTable = new DataTable();
            using (SqlCommand cmd = new SqlCommand(command, this.conn))
            {
                retTable.Load(cmd.ExecuteReader());
                return retTable;
            }
        }

        /// <summary>
        /// Runs a statement and never throws. On failure it writes the error into activityLogs,
        /// tagged with the caller's member name, by calling itself with memberName set to
        /// "ExecuteNonQuery". That marker makes a failing log insert stop there instead of
        /// recursing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        protected void ExecuteNonQuery(string nonQueryCommand, [CallerMemberName] string memberName = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand(nonQueryCommand, this.conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception x)
            {
                if (memberName != "ExecuteNonQuery")
                {
                    if (string.IsNullOrWhiteSpace(memberName))
                    {
                        memberName = "SqlDbMgmt.ExecuteNonQuery";
                    }

                    // Single quotes in the message become backticks so the text stays inside its
                    // string literal.
                    string command = "insert into activityLogs (timestamp, source, message) values (GETDATE(), '" +
                        memberName + "', '" + x.Message.Replace('\'', '`') + "')";
                    this.ExecuteNonQuery(command, "ExecuteNonQuery");
					if (SQLUpdater.wantDebug)
					{
						TopMostMessageBox.Show("Failed managing dBase element update." + Environment.NewLine + x.Message);
					}
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row as an int. It returns -1 on any exception,
        /// including a null or non-int result that fails the cast.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        protected int ExecuteScalar(string scalarCommand)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand(scalarCommand, this.conn))
                {
                    cmd.CommandType = CommandType.Text;
                    return (int)cmd.ExecuteScalar();
                }
            }
            catch (Exception)
            {
            }
            return -1; // error
        }

        /// <summary>
        /// True when the table's schema can be read; any failure, including a missing table, gives
        /// false.
        /// </summary>
        internal bool CheckTableExists(string entityName)
        {
            DataTable schema = GetTableSchema(entityName);
            return schema != null;
        }

        /// <summary>
        /// Returns a table holding only column definitions, read through FMTONLY, or null on any
        /// error. tableName goes into the query text as written.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        internal DataTable GetTableSchema(string tableName)
        {
            using (SqlCommand cmd = new SqlCommand("SET FMTONLY ON; SELECT * FROM " + tableName + "; SET FMTONLY OFF;", this.conn))
            {
                try
                {
                    DataTable table = new DataTable();
                    table.Load(cmd.ExecuteReader());
                    return table;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Matches column names while ignoring case. tableSchema must not be null, so use this
        /// after CheckTableExists or after a null check on GetTableSchema.
        /// </summary>
        internal static bool TestColumnExists(DataTable tableSchema, string columnName)
        {
            foreach (DataColumn column in tableSchema.Columns)
            {
                if (column.ColumnName.ToLower() == columnName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists the table's real indexes and keys, leaving out hypothetical ones and the heap
        /// entry with index_id 0, and compares names exactly, case included. An unknown table makes
        /// OBJECT_ID null, so no rows come back and the result is false.
        /// </summary>
        internal bool TestKeyOrIndexExists(string tableName, string indexOrKeyName)
        {
            using (SqlCommand cmd = new SqlCommand(@"
						SELECT i.name AS index_name
							,is_primary_key
						FROM sys.indexes AS i
						INNER JOIN sys.data_spaces AS ds ON i.data_space_id = ds.data_space_id
						WHERE is_hypothetical = 0 AND i.index_id <> 0 -- and i.name like 'IX_%'
						AND i.object_id = OBJECT_ID(@tableName)
					", this.conn))
            {
				cmd.Parameters.Add("tableName", SqlDbType.NVarChar);
                cmd.Parameters["tableName"].Value = tableName;
                DataTable table = new DataTable();
                table.Load(cmd.ExecuteReader());
                foreach (DataRow row in table.Rows)
                {
                    if (row["index_name"].ToString() == indexOrKeyName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives ALTER when the cached routine list holds a routine with the same type and name,
        /// ignoring case, and CREATE otherwise. Without FillRoutinesTable first it always gives
        /// CREATE. An entityType of "Procedure" matches the PROCEDURE type that INFORMATION_SCHEMA
        /// reports.
        /// </summary>
        internal string GetGenerateMethod(string entityType, string entityName)
        {
            if (this.routines == null)
            {
                return "CREATE";
            }
            foreach (DataRow row in routines.Rows)
            {
                if (row["ROUTINE_TYPE"].ToString().ToLower() == entityType.ToLower() &&
                    row["ROUTINE_NAME"].ToString().ToLower() == entityName.ToLower())
                {
                    return "ALTER";
                }
            }
            return "CREATE";
        }

        /// <summary>
        /// Appends a history row stamped with local time; rows are never updated, and
        /// GetVersionInformation reads the highest one. Failures are logged with source
        /// SetVersionInfo and the marker member name, so a failing log insert is not retried.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void SetVersionInfo(string entityType, string entityName, int majorVersion, int minorVersion)
        {
            string command = "insert into ESSDispatchUpdates (timestamp, entityType, entityName, majorVersion, minorVersion) values (" +
                "@timestamp, @entityType, @entityName, @majorVersion, @minorVersion)";
            try
            {
                using (SqlCommand cmd = new SqlCommand(command, this.conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@timestamp", DateTime.Now);
                    cmd.Parameters.AddWithValue("@entityType", entityType ?? string.Empty);
                    cmd.Parameters.AddWithValue("@entityName", entityName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@majorVersion", majorVersion);
                    cmd.Parameters.AddWithValue("@minorVersion", minorVersion);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception x)
            {
                this.ExecuteNonQuery("insert into activityLogs (timestamp, source, message) values (GETDATE(), 'SetVersionInfo', '" +
                    x.Message.Replace('\'', '`') + "')", "ExecuteNonQuery");
                if (SQLUpdater.wantDebug)
                {
                    TopMostMessageBox.Show("Failed managing dBase element update." + Environment.NewLine + x.Message);
                }
            }
        }

        /// <summary>
        /// Appends addOn to originalString only when the column is missing. Example: "a" and "b"
        /// give "ab" without the column and "a" with it.
        /// </summary>
        protected static string ConditionalCommands(DataTable tableSchema, string columnName, string originalString, string addOn)
        {
            string retString;
            if (!TestColumnExists(tableSchema, columnName))
            {
                retString = originalString + addOn;
            }
            else
            {
                retString = originalString;
            }
            return retString;
        }
    }
}
