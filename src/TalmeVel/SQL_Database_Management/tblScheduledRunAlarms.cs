/*
 * Creates and upgrades the ScheduledRunAlarms table by version. If the table is missing, Execute
 * creates it at 1.0. It then applies steps 1.1 and 1.3 to 1.17 in a fixed order: eleven column
 * additions, then a key and two indexes (1.13 to 1.15), the Patient columns (1.16) and finally the
 * removal of every row (1.17). Each step runs only when CheckForUpdate returns false for its
 * version. The three-argument Execute applies one of the changes 1.18 to 1.21, chosen by a packed
 * change number. All steps report their version through SetVersionInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// The entity fields feed the name checks, the ALTER and CREATE INDEX strings that are built by
    /// concatenation, and every version call.
    /// </summary>
    class tblScheduledRunAlarms : SqlDbMgmt
    {
        private string entityName = "ScheduledRunAlarms";
        private string entityType = "Table";

        public tblScheduledRunAlarms() : base()
        { }

        /// <summary>
        /// isPrimary is not consulted; the upgrade runs on every call.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            bool doesTableExist = CheckTableExists(entityName);

            if (!doesTableExist)
            {
                CreateTable(1, 0);
            }

            // Captured once before the column steps. Each AddColumns case checks a different
            // column, so columns added earlier in this run need not appear in the snapshot.
            DataTable tableSchema = GetTableSchema(entityName);

            if (!CheckForUpdate(entityType, entityName, 1, 1))
                AddColumns(tableSchema, 1, 1);

            if (!CheckForUpdate(entityType, entityName, 1, 3))
                AddColumns(tableSchema, 1, 3);

            if (!CheckForUpdate(entityType, entityName, 1, 4))
                AddColumns(tableSchema, 1, 4);

            if (!CheckForUpdate(entityType, entityName, 1, 5))
                AddColumns(tableSchema, 1, 5);

            if (!CheckForUpdate(entityType, entityName, 1, 6))
                AddColumns(tableSchema, 1, 6);

            if (!CheckForUpdate(entityType, entityName, 1, 7))
                AddColumns(tableSchema, 1, 7);

            if (!CheckForUpdate(entityType, entityName, 1, 8))
                AddColumns(tableSchema, 1, 8);

            if (!CheckForUpdate(entityType, entityName, 1, 9))
                AddColumns(tableSchema, 1, 9);

            if (!CheckForUpdate(entityType, entityName, 1, 10))
                AddColumns(tableSchema, 1, 10);

            if (!CheckForUpdate(entityType, entityName, 1, 11))
                AddColumns(tableSchema, 1, 11);

            if (!CheckForUpdate(entityType, entityName, 1, 12))
                AddColumns(tableSchema, 1, 12);

            // The clustered key on idx is added here because CreateTable declares none. The
            // indexes on alarmTime follow at 1.14 and 1.15.
            if (!CheckForUpdate(entityType, entityName, 1, 13))
                ManageKeysAndIndices(1, 13);

            if (!CheckForUpdate(entityType, entityName, 1, 14))
                ManageKeysAndIndices(1, 14);

            if (!CheckForUpdate(entityType, entityName, 1, 15))
                ManageKeysAndIndices(1, 15);

            if (!CheckForUpdate(entityType, entityName, 1, 16))
                AddColumns(tableSchema, 1, 16);

            // Version 1.17 empties the table. It is the last step of this sequence, so every row
            // present at that point is removed.
            if (!CheckForUpdate(entityType, entityName, 1, 17))
                PopulateData(1, 17);
        }

        /// <summary>
        /// Handles one change per call: 118, 119 and 120 pass literal versions, while 121 uses the
        /// split values 121/100 = 1 and 121%100 = 21. Any other number only prepares and reads the
        /// schema.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            DataTable tableSchema = GetTableSchema(entityName);

            FillRoutinesTable(true);

            int majorVersion = changeNumber / 100;
            int minorVersion = changeNumber % 100;

            switch (changeNumber)
            {
                case 118:
                    if (!CheckForUpdate(entityType, entityName, 1, 18))
                        ManageKeysAndIndices(1, 18);

                    break;
                case 119:
                    if (!CheckForUpdate(entityType, entityName, 1, 19))
                        ManageKeysAndIndices(1, 19);

                    break;
                case 120:
                    if (!CheckForUpdate(entityType, entityName, 1, 20))
                        ManageKeysAndIndices(1, 20);

                    break;
                case 121:
                    if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
                        AddColumns(tableSchema, majorVersion, minorVersion);

                    break;
            }
        }

        private void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string execString = "";

            // Unlike the other tables, each case runs its statement directly, so a single version
            // can create more than one index.
            switch (majorVersion * 100 + minorVersion)
            {
                case 113:
                    if (!TestKeyOrIndexExists(entityName, "PK_ScheduledRunAlarms"))
                    {
                        execString = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_ScheduledRunAlarms PRIMARY KEY CLUSTERED (idx)";
                        ExecuteNonQuery(execString, "ManageKeysAndIndices");
                    }
                    break;
                case 114:
                    if (!TestKeyOrIndexExists(entityName, "IX_ScheduledRunAlarms_1"))
                    {
                        execString = "CREATE NONCLUSTERED INDEX IX_ScheduledRunAlarms_1 ON " + entityName + "(alarmTime)";
                        ExecuteNonQuery(execString, "ManageKeysAndIndices");
                    }
                    break;
                case 115:
                    if (!TestKeyOrIndexExists(entityName, "IX_ScheduledRunAlarms_2"))
                    {
                        execString = "CREATE NONCLUSTERED INDEX IX_ScheduledRunAlarms_2 ON " + entityName + "(alarmTime desc)";
                        ExecuteNonQuery(execString, "ManageKeysAndIndices");
                    }
                    break;
                case 118:
                    // Version 1.18 creates two indexes over the same pair of columns in opposite
                    // orders, (closed, alarmTime) and (alarmTime, closed). Each index is checked
                    // and created on its own, so if one already exists the other is still built.
                    if (!TestKeyOrIndexExists(entityName, "IX_ScheduledRunAlarms_3"))
                    {
                        execString = "CREATE NONCLUSTERED INDEX IX_ScheduledRunAlarms_3 ON " + entityName + "(closed, alarmTime)";
                        ExecuteNonQuery(execString, "ManageKeysAndIndices");
                    }
                    if (!TestKeyOrIndexExists(entityName, "IX_ScheduledRunAlarms_4"))
                    {
                        execString = "CREATE NONCLUSTERED INDEX IX_ScheduledRunAlarms_4 ON " + entityName + "(alarmTime, closed)";
                        ExecuteNonQuery(execString, "ManageKeysAndIndices");
                    }

                    break;
                case 119:
                    if (!TestKeyOrIndexExists(entityName, "IX_ScheduledRunAlarms_5"))
                    {
                        execString = "CREATE NONCLUSTERED INDEX IX_ScheduledRunAlarms_5 ON " + entityName + "( [refRecord]) INCLUDE([idx])";
                        ExecuteNonQuery(execString, "ManageKeysAndIndices");
                    }

                    break;
                case 120:
                    if (!TestKeyOrIndexExists(entityName, "IX_ScheduledRunAlarms_6"))
                    {
                        execString = "CREATE NONCLUSTERED INDEX IX_ScheduledRunAlarms_6 ON " + entityName + "( [refRecord],[alarmTime], [closed] ) INCLUDE ([idx])";
                        ExecuteNonQuery(execString, "ManageKeysAndIndices");
                    }

                    break;
            }

            // Reached for every version, including ones with no case and ones whose indexes
            // already existed.
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        private void PopulateData(int majorVersion, int minorVersion)
        {
            string execString = "";
            int verVal = majorVersion * 100 + minorVersion;
            // Only 1*100+17 = 117 has a statement. It deletes every row, and the version is then
            // passed on.
            if (verVal == 117)
            {
                execString = "delete from ScheduledRunAlarms";
            }
            if (!String.IsNullOrEmpty(execString))
            {
                ExecuteNonQuery(execString, "PopulateData");
            }

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        /// <summary>
        /// Adds the column or columns that belong to a version, keyed as major*100+minor. Most
        /// columns here are nullable with a '' default and no WITH VALUES, so SQL Server leaves
        /// existing rows NULL and fills '' only on later inserts that omit the column.
        /// </summary>
        private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string execString = "";

            switch (majorVersion * 100 + minorVersion)
            {
                case 101:
                    if (!TestColumnExists(tableSchema, "sApt"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD sApt [nvarchar](50)";
                    break;
                case 103:
                    if (!TestColumnExists(tableSchema, "patientName"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD patientName [nvarchar](200) default ''";
                    break;
                case 104:
                    if (!TestColumnExists(tableSchema, "Notation"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD Notation [nvarchar](255) default ''";
                    break;
                case 105:
                    if (!TestColumnExists(tableSchema, "ToNotation"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD ToNotation [nvarchar](255) default ''";
                    break;
                case 106:
                    if (!TestColumnExists(tableSchema, "eLoc"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD eLoc [nvarchar](255) default ''";
                    break;
                case 107:
                    if (!TestColumnExists(tableSchema, "eAddress"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD eAddress [nvarchar](255) default ''";
                    break;
                case 108:
                    if (!TestColumnExists(tableSchema, "eApt"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD eApt [nvarchar](50) default ''";
                    break;
                case 109:
                    if (!TestColumnExists(tableSchema, "eCity"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD eCity [nvarchar](50) default ''";
                    break;
                case 110:
                    if (!TestColumnExists(tableSchema, "eState"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD eState [nvarchar](2) default ''";
                    break;
                case 111:
                    if (!TestColumnExists(tableSchema, "eZip"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD eZip [nvarchar](10) default ''";
                    break;
                case 112:
                    if (!TestColumnExists(tableSchema, "ePhone"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD ePhone [nvarchar](30) default ''";
                    break;
                case 116:
                    // One ALTER adds nine Patient columns, gated only on PatientFirstName. If that
                    // column exists, none of the nine are added.
                    if (!TestColumnExists(tableSchema, "PatientFirstName"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD PatientFirstName [nvarchar](200) NULL,
										PatientMI [nvarchar](200) NULL,
										PatientLastName [nvarchar](200) NULL,
										PatientAddress [nvarchar](200) NULL,
										PatientCity [nvarchar](200) NULL,
										PatientState [nvarchar](200) NULL,
										PatientZip [nvarchar](200) NULL,
										PatientDOB [nvarchar](200) NULL,
										PatientPhone [nvarchar](200) NULL";
                    break;
                case 121:
                    if (!TestColumnExists(tableSchema, "DispatchLocation"))
                        execString = @"ALTER TABLE [dbo].[ScheduledRunAlarms] ADD DispatchLocation [int] NOT NULL default 1";
                    break;
                default:
                    break;
            }

            // The version reaches SetVersionInfo only if an ALTER ran. A column that already
            // exists, or a version without a case, leaves it unrecorded here.
            if (!String.IsNullOrEmpty(execString))
            {
                ExecuteNonQuery(execString, "AddColumns");
                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

        /// <summary>
        /// Creates the base table with every column NOT NULL and no key, then passes the given
        /// version on. Execute calls it with (1, 0); the key and indexes come from later versions.
        /// </summary>
        private void CreateTable(int majorVersion, int minorVersion)
        {
            string execString = @"
						CREATE TABLE [dbo].[ScheduledRunAlarms](
							[idx] [int] IDENTITY(1,1) NOT NULL,
							[refRecord] [int] NOT NULL,
							[alarmTime] [datetime] NOT NULL,
							[displaySource] [nvarchar](255) NOT NULL,
							[displayDest] [nvarchar](255) NOT NULL,
							[displayReason] [nvarchar](255) NOT NULL,
							[sLoc] [nvarchar](255) NOT NULL,
							[sAddress] [nvarchar](255) NOT NULL,
							[sCity] [nvarchar](50) NOT NULL,
							[sState] [nvarchar](2) NOT NULL,
							[sZip] [nvarchar](10) NOT NULL,
							[sPhone] [nvarchar](30) NOT NULL,
							[closed] [bit] NOT NULL
						) ON [PRIMARY]
						";

            ExecuteNonQuery(execString, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
