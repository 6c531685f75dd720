/*
 * Keeps the ActivityLogs table, which holds timestamped source and message text, in step with
 * numbered versions. The two-argument Execute creates it when it is missing and adds timestamp
 * indexes for versions 1.1 and 1.2. The three-argument Execute applies change 1.02, which empties
 * the table, or change 1.06, which installs an insert trigger that prunes old rows. Each step runs
 * only when CheckForUpdate returns false and records itself with SetVersionInfo.
 */
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class tblActivityLogs : SqlDbMgmt
	{
		private string entityName = "ActivityLogs";
		private string entityType = "Table";

		public tblActivityLogs()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			base.Prepare(conn, false);
			if (!CheckTableExists(entityName))
			{
				CreateTable(1, 0);
			}

            DataTable tableSchema = base.GetTableSchema(entityName);

			if (!CheckForUpdate(entityType, entityName, 1, 1))
			{
				ManageKeysAndIndices(1, 1);
			}
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                ManageKeysAndIndices(1, 2);
            }
		}


        /// <summary>
        /// Creates a trigger that, after each insert, deletes every row whose timestamp is more
        /// than one week before the server's current time, so the table holds about a week of
        /// entries.
        /// </summary>
        private void ManageTriggers(int majorVersion, int minorVersion)
        {
            string sql;

            sql = @"
				CREATE TRIGGER ActivityLogsInsertTrigger
				   ON  ActivityLogs
				   AFTER INSERT
				AS 
				BEGIN
					SET NOCOUNT ON
					DECLARE @OneWeekAgo DATETIME
					SELECT @OneWeekAgo = DATEADD(week,-1,GETDATE())

					DELETE FROM ActivityLogs where timestamp < @oneWeekAgo
				END
				";
            ExecuteNonQuery(sql, "ManageTriggers");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        /// <summary>
        /// Applies one change by number: 101 returns at once without recording anything, 102
        /// empties the table, and 106 adds the pruning trigger; other numbers do nothing.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            int major = changeNumber / 100;
            int minor = changeNumber % 100;
            Prepare(conn, false);

            FillRoutinesTable(true);

            switch (changeNumber)
            {
                case 1_01:
                    return;

                case 1_02:
                    if (!CheckForUpdate(entityType, entityName, major, minor))
                    {
                        TruncateTableForSizeIssues(major, minor);
                    }
                    return;

                case 1_06:
                    if (!CheckForUpdate(entityType, entityName, 1, 6))
                    {
                        ManageTriggers(1, 6);
                    }
                    return;
            }
        }

        private void TruncateTableForSizeIssues(int majorVersion, int minorVersion)
        {
            // TRUNCATE removes every row but leaves the table definition and its indexes in place.
            string sql = "TRUNCATE TABLE " + entityName;
            ExecuteNonQuery(sql, "TruncateTableForSizeIssues");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

		/// <summary>
		/// Builds one CREATE INDEX on timestamp per version, skipped when an index of that name
		/// already exists; the version is recorded either way.
		/// </summary>
		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string sql = "";

			switch (majorVersion * 100 + minorVersion)
			{
			//1st go at this
			case 101:
				if (!TestKeyOrIndexExists(entityName, "IX_ActivityLogs_1"))
					sql = "CREATE NONCLUSTERED INDEX IX_ActivityLogs_1 ON " + entityName + "(timestamp)";
				break;
            case 102:
                if (!TestKeyOrIndexExists(entityName, "IX_ActivityLogs_2"))
                    sql = "CREATE NONCLUSTERED INDEX IX_ActivityLogs_2 ON " + entityName + "(timestamp DESC)";
                break;
			}

            if (!string.IsNullOrEmpty(sql))
                ExecuteNonQuery(sql, "ManageKeysAndIndices");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";

			int changeNumber = (majorVersion * 100 + minorVersion);
			// With no cases, sql stays empty, so neither a statement nor SetVersionInfo runs.
			switch (changeNumber)
			{
			}

			if (!string.IsNullOrEmpty(sql))
			{
				ExecuteNonQuery(sql, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}

		}

		/// <summary>
		/// Creates the table with no key or index; the timestamp indexes come later from
		/// ManageKeysAndIndices.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[ActivityLogs](
					[timestamp] [datetime] NOT NULL,
					[source] [nvarchar](50) NOT NULL,
					[message] [nvarchar](2048) NOT NULL
				) ON [PRIMARY]
				";
			ExecuteNonQuery(sql, "CreateTable");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
