/*
 * Creates and upgrades the Rolodex table step by step through numbered versions. The parameterless
 * Execute creates the table when it is missing. It then walks versions 1.2 to 1.10 in a fixed
 * order and runs a step only when CheckForUpdate returns false for that version. Each step is
 * dispatched to AddColumns, ManageKeysAndIndices or PopulateDataSet, which encode the version as
 * major*100+minor and switch on it. The three-argument Execute applies a single later change
 * picked by changeNumber. Every step hands its version to SetVersionInfo once its statement has
 * run.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Both Execute overloads override SqlDbMgmt and must start with Prepare(conn, false) before
    /// calling any of the base helpers used below.
    /// </summary>
    class tblRolodex : SqlDbMgmt
    {
        /// <summary>
        /// The same name is passed to the existence, schema and index checks and, with entityType,
        /// to every CheckForUpdate and SetVersionInfo call.
        /// </summary>
        private string entityName = "Rolodex";
        private string entityType = "Table";

        public tblRolodex() : base()
        { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // When isPrimary is false this overload does nothing at all.
            if (isPrimary)
            {
                Prepare(conn, false);

                // A new table starts at version 1.1 with the base columns only, so the upgrade
                // steps below still run against it and add City, State, Zip and the rest.
                bool doesTableExist = CheckTableExists(entityName);

                if (!doesTableExist)
                {
                    CreateTable(1, 1);
                }


                // The schema is read once, before any column is added. TestColumnExists checks
                // this snapshot, and each AddColumns step tests a different column, so columns
                // added earlier in the same run do not need to appear in it.
                DataTable tableSchema = GetTableSchema(entityName);

                if (!CheckForUpdate(entityType, entityName, 1, 2))
                    AddColumns(tableSchema, 1, 2);
                if (!CheckForUpdate(entityType, entityName, 1, 3))
                    AddColumns(tableSchema, 1, 3);
                if (!CheckForUpdate(entityType, entityName, 1, 4))
                    AddColumns(tableSchema, 1, 4);
                if (!CheckForUpdate(entityType, entityName, 1, 5))
                    AddColumns(tableSchema, 1, 5);
                // Version 1.6 indexes SpeedCode, so it has to come after 1.5, which adds that
                // column.
                if (!CheckForUpdate(entityType, entityName, 1, 6))
                    ManageKeysAndIndices(1, 6);
                if (!CheckForUpdate(entityType, entityName, 1, 7))
                    AddColumns(tableSchema, 1, 7);
                if (!CheckForUpdate(entityType, entityName, 1, 8))
                    AddColumns(tableSchema, 1, 8);
                if (!CheckForUpdate(entityType, entityName, 1, 9))
                    AddColumns(tableSchema, 1, 9);
                // Version 1.10 rewrites State values, so it relies on 1.3 having added the State
                // column.
                if (!CheckForUpdate(entityType, entityName, 1, 10))
                    PopulateDataSet(1, 10);
            }
        }

        /// <summary>
        /// Applies at most one change. The change number packs major and minor, so 111 means
        /// version 1.11. Any number not listed still runs Prepare, FillRoutinesTable and the schema
        /// read, but changes nothing.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);

                DataTable tableSchema = GetTableSchema(entityName);

                switch (changeNumber)
                {
                    case 111:
                        if (!CheckForUpdate(entityType, entityName, 1, 11))
                            AddColumns(tableSchema, 1, 11);
                        break;
                    case 112:
                        if (!CheckForUpdate(entityType, entityName, 1, 12))
                            ManageKeysAndIndices(1, 12);
                        break;
                    case 113:
                        // Versions 1.13 and 1.14 both index (Name, masterIdx) under different
                        // names; 1.14 also carries idx as an included column.
                        if (!CheckForUpdate(entityType, entityName, 1, 13))
                            ManageKeysAndIndices(1, 13);
                        break;
                    case 114:
                        if (!CheckForUpdate(entityType, entityName, 1, 14))
                            ManageKeysAndIndices(1, 14);

                        break;
                }
            }
        }

        private void PopulateDataSet(int majV, int minV)
        {
            string execString;
            // For example, majV 1 and minV 10 give 1*100+10 = 110, the only value that has
            // statements.
            int verVal = majV * 100 + minV;

            if (verVal == 110)
            {
                // The order of these updates matters. '60' is replaced before UPPER runs. UPPER
                // skips nulls, so the last update turns the remaining null States into ''.
                execString = "update Rolodex set State='IL' where State = '60'";
                ExecuteNonQuery(execString, "PopulateDataSet");

                execString = "update Rolodex set State = UPPER(State) where State is not null";
                ExecuteNonQuery(execString, "PopulateDataSet");

                execString = "update Rolodex set State = '' where State is null";
                ExecuteNonQuery(execString, "PopulateDataSet");
            }

            // The version is passed on even when verVal matches nothing and no statement runs.
            SetVersionInfo(entityType, entityName, majV, minV);

        }

        private void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string execString = "";

            // Each case first looks the index up by name. When it already exists, execString stays
            // "" and nothing is executed.
            switch (majorVersion * 100 + minorVersion)
            {
                case 106:
                    if (!TestKeyOrIndexExists(entityName, "IX_Rolodex_4"))
                        execString = "CREATE NONCLUSTERED INDEX IX_Rolodex_4 ON Rolodex(SpeedCode)";
                    break;
                case 112:
                    if (!TestKeyOrIndexExists(entityName, "IX_Rolodex_5"))
                        execString = "CREATE NONCLUSTERED INDEX IX_Rolodex_5 ON Rolodex([masterIdx])";
                    break;
                case 113:
                    if (!TestKeyOrIndexExists(entityName, "IX_Rolodex_6"))
                        execString = "CREATE NONCLUSTERED INDEX IX_Rolodex_6 ON Rolodex( [Name], [masterIdx] )";
                    break;
                case 114:
                    if (!TestKeyOrIndexExists(entityName, "IX_Rolodex_7"))
                        execString = "CREATE NONCLUSTERED INDEX IX_Rolodex_7 ON Rolodex( [Name], [masterIdx] ) INCLUDE([idx])";
                    break;
                default:
                    break;
            }

            if (!String.IsNullOrEmpty(execString))
                ExecuteNonQuery(execString, "ManageKeysAndIndices");

            // Unlike AddColumns, this passes the version on whether or not an index was created.
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        /// <summary>
        /// Adds the single column that belongs to a version, for example (1, 5) gives 105 and adds
        /// SpeedCode. The NOT NULL columns carry DEFAULT '', which lets SQL Server fill existing
        /// rows so the ALTER succeeds on a table that already holds data.
        /// </summary>
        private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string execString = "";

            switch (majorVersion * 100 + minorVersion)
            {
                case 102:
                    if (!TestColumnExists(tableSchema, "City"))
                        execString = @"ALTER TABLE [dbo].[Rolodex] ADD City [nvarchar](50) NULL";
                    break;
                case 103:
                    if (!TestColumnExists(tableSchema, "State"))
                        execString = @"ALTER TABLE [dbo].[Rolodex] ADD State [nvarchar](2) NULL";
                    break;
                case 104:
                    if (!TestColumnExists(tableSchema, "Zip"))
                        execString = @"ALTER TABLE [dbo].[Rolodex] ADD Zip [nvarchar](10) NULL";
                    break;
                case 105:
                    if (!TestColumnExists(tableSchema, "SpeedCode"))
                        execString = @"ALTER TABLE [dbo].[Rolodex] ADD SpeedCode [nvarchar](20) NOT NULL DEFAULT ''";
                    break;
                case 107:
                    if (!TestColumnExists(tableSchema, "FacilityType"))
                        execString = @"ALTER TABLE [dbo].[Rolodex] ADD FacilityType [nvarchar](50) NOT NULL DEFAULT ''";
                    break;
                case 108:
                    if (!TestColumnExists(tableSchema, "SpecialNotes"))
                        execString = @"ALTER TABLE [dbo].[Rolodex] ADD SpecialNotes [nvarchar](250) NOT NULL DEFAULT ''";
                    break;
                case 109:
                    if (!TestColumnExists(tableSchema, "PrePlanFile"))
                        execString = @"ALTER TABLE [dbo].[Rolodex] ADD PrePlanFile [nvarchar](255) NOT NULL DEFAULT ''";
                    break;
                case 111:
                    if (!TestColumnExists(tableSchema, "FacilityNumber"))
                        execString = @"ALTER TABLE [dbo].[Rolodex] ADD FacilityNumber [nvarchar](100) NOT NULL DEFAULT ''";
                    break;
                default:
                    break;
            }

            // SetVersionInfo is called only when a statement was built. If the column already
            // exists, or the version has no case, nothing is executed or passed on.
            if (!String.IsNullOrEmpty(execString))
            {
                ExecuteNonQuery(execString, "AddColumns");
                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

        /// <summary>
        /// Builds the table, its clustered primary key PK_Rolodex_1 on idx and three nonclustered
        /// indexes in one batch, and passes the given version on. Execute calls it with (1, 1).
        /// </summary>
        private void CreateTable(int majorVersion, int minorVersion)
        {
            string execString = @"
					CREATE TABLE dbo.Rolodex
						(
						idx int NOT NULL IDENTITY (1, 1),
						Name nvarchar(100) NOT NULL,
						Department nvarchar(100) NULL,
						AddressLine1 nvarchar(100) NULL,
						AddressLine2 nvarchar(100) NULL,
						Phone nvarchar(30) NULL,
						PhExt nvarchar(10) NULL,
						Fax nvarchar(30) NULL,
						FaxExt nvarchar(10) NULL,
						masterIdx int NULL
						)  ON [PRIMARY];
					ALTER TABLE dbo.Rolodex ADD CONSTRAINT
						PK_Rolodex_1 PRIMARY KEY CLUSTERED 
						(
						idx
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];
					CREATE NONCLUSTERED INDEX IX_Rolodex_1 ON dbo.Rolodex
						(
						idx
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];
					CREATE NONCLUSTERED INDEX IX_Rolodex_2 ON dbo.Rolodex
						(
						Name
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];
					CREATE NONCLUSTERED INDEX IX_Rolodex_3 ON dbo.Rolodex
						(
						Department,
						Name
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];
				";

            ExecuteNonQuery(execString, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
