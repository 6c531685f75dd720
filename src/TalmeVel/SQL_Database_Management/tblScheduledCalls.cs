/*
 * Creates and upgrades the ScheduledCalls table. Each schema change is tied to a major.minor
 * version. The parameterless Execute creates the table at version 1.0 if it is missing. It then
 * runs steps 1.2 to 1.12 in order, each only when CheckForUpdate returns false for it. Each step
 * is routed to AddColumns, ManageKeysAndIndices or PopulateData, which switch on major*100+minor
 * and report through SetVersionInfo. The three-argument Execute applies a single later change
 * selected by a packed change number.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// The table name is shared by the existence and index checks, by the ALTER built in
    /// ManageKeysAndIndices and by every version call.
    /// </summary>
    class tblScheduledCalls : SqlDbMgmt
    {
        private string entityName = "ScheduledCalls";
        private string entityType = "Table";

        public tblScheduledCalls() : base()
        { }

        /// <summary>
        /// This overload does not test isPrimary, so it upgrades whenever it is called.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            bool doesTableExist = CheckTableExists(entityName);

            if (!doesTableExist)
            {
                CreateTable(1, 0);
            }

            // This is a single snapshot taken before any column is added. Each AddColumns case
            // tests a different column, so the stale snapshot does not cause a second ADD of the
            // same column within a run.
            DataTable tableSchema = GetTableSchema(entityName);

            if (!CheckForUpdate(entityType, entityName, 1, 2))
                AddColumns(tableSchema, 1, 2);

            if (!CheckForUpdate(entityType, entityName, 1, 3))
                AddColumns(tableSchema, 1, 3);

            if (!CheckForUpdate(entityType, entityName, 1, 4))
                AddColumns(tableSchema, 1, 4);

            if (!CheckForUpdate(entityType, entityName, 1, 6))
                AddColumns(tableSchema, 1, 6);

            if (!CheckForUpdate(entityType, entityName, 1, 7))
                AddColumns(tableSchema, 1, 7);

            if (!CheckForUpdate(entityType, entityName, 1, 8))
                AddColumns(tableSchema, 1, 8);

            if (!CheckForUpdate(entityType, entityName, 1, 9))
                AddColumns(tableSchema, 1, 9);

            // CreateTable defines no key, so the clustered primary key on idx is only added at
            // this step.
            if (!CheckForUpdate(entityType, entityName, 1, 10))
                ManageKeysAndIndices(1, 10);

            if (!CheckForUpdate(entityType, entityName, 1, 11))
                AddColumns(tableSchema, 1, 11);

            // Version 1.12 copies PatientName (added in 1.6) into PatientLastName (added in 1.11),
            // so it must run after both of them.
            if (!CheckForUpdate(entityType, entityName, 1, 12))
                PopulateData(1, 12);
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            DataTable tableSchema = GetTableSchema(entityName);

            FillRoutinesTable(true);

            // The number is split into its parts, for example 113 gives 113/100 = 1 and 113%100 =
            // 13.
            int majorVersion = changeNumber / 100;
            int minorVersion = changeNumber % 100;

            // Only 113 is handled. Any other number ends after the preparation calls.
            switch (changeNumber)
            {
                case 113:
                    if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
                        AddColumns(tableSchema, majorVersion, minorVersion);

                    break;
            }
        }

        private void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string execString = "";
            int verVal = majorVersion * 100 + minorVersion;
            // Only 1*100+10 = 110 builds a statement. It is skipped when PK_ScheduledCalls already
            // exists.
            if (verVal == 110)
            {
                if (!TestKeyOrIndexExists(entityName, "PK_ScheduledCalls"))
                    execString = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_ScheduledCalls PRIMARY KEY CLUSTERED (idx)";
            }

            if (!String.IsNullOrEmpty(execString))
            {
                ExecuteNonQuery(execString, "ManageKeysAndIndices");
            }

            // The version is passed on even when no key statement ran.
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        private void PopulateData(int majorVersion, int minorVersion)
        {
            string execString = "";
            int verVal = majorVersion * 100 + minorVersion;
            // Rows whose PatientName is null are left untouched, so their PatientLastName stays
            // null.
            if (verVal == 112)
            {
                execString = "Update ScheduledCalls set PatientLastName = PatientName where PatientName is not null";
            }
            if (!String.IsNullOrEmpty(execString))
            {
                ExecuteNonQuery(execString, "PopulateData");
            }

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        /// <summary>
        /// Adds the columns that belong to a version, keyed as major*100+minor. SetVersionInfo is
        /// called only when an ALTER was actually built.
        /// </summary>
        private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string execString = "";
            int verVal = majorVersion * 100 + minorVersion;


            switch (verVal)
            {
                case 102:
                    if (!TestColumnExists(tableSchema, "RunOnce"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD RunOnce [bit] NOT NULL default 0";
                    break;
                case 103:
                    if (!TestColumnExists(tableSchema, "Reason"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD Reason [nvarchar](255) NULL";
                    break;
                case 104:
                    // One ALTER adds seven columns, but only ToLocationOrName is checked. If that
                    // column exists, none of the seven are added.
                    if (!TestColumnExists(tableSchema, "ToLocationOrName"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD ToLocationOrName [nvarchar](255) NULL,
										ToStreetAddress [nvarchar](255) NULL,
										ToAptSuite [nvarchar](30) NULL,
										ToCity [nvarchar](50) NULL,
										ToState [nvarchar](2) NULL,
										ToZip [nvarchar](10) NULL,
										ToPhone [nvarchar](50) NULL";
                    break;
                case 106:
                    // This column is nullable and has no WITH VALUES, so SQL Server leaves
                    // existing rows NULL; the '' default applies only to later inserts that omit
                    // it.
                    if (!TestColumnExists(tableSchema, "PatientName"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD PatientName [nvarchar](200) default ''";
                    break;
                case 107:
                    if (!TestColumnExists(tableSchema, "WillCall"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD WillCall [bit] NOT NULL default 0";
                    break;
                case 108:
                    if (!TestColumnExists(tableSchema, "Notation"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD Notation [nvarchar](255) NOT NULL default ''";
                    break;
                case 109:
                    if (!TestColumnExists(tableSchema, "ToNotation"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD ToNotation [nvarchar](255) NOT NULL default ''";
                    break;
                case 111:
                    // PatientFirstName alone decides whether all nine Patient columns are added.
                    if (!TestColumnExists(tableSchema, "PatientFirstName"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD PatientFirstName [nvarchar](200) NULL,
										PatientMI [nvarchar](200) NULL,
										PatientLastName [nvarchar](200) NULL,
										PatientAddress [nvarchar](200) NULL,
										PatientCity [nvarchar](200) NULL,
										PatientState [nvarchar](200) NULL,
										PatientZip [nvarchar](200) NULL,
										PatientDOB [nvarchar](200) NULL,
										PatientPhone [nvarchar](200) NULL";
                    break;
                case 113:
                    // Because the column is NOT NULL, SQL Server writes the default 1 into every
                    // existing row.
                    if (!TestColumnExists(tableSchema, "DispatchLocation"))
                        execString = @"ALTER TABLE [dbo].[ScheduledCalls] ADD DispatchLocation [int] NOT NULL default 1";
                    break;

                default:
                    break;
            }

            if (!String.IsNullOrEmpty(execString))
            {
                ExecuteNonQuery(execString, "AddColumns");
                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

        /// <summary>
        /// The table is created without a primary key; version 1.10 adds it. State is declared
        /// nchar(2) here, while the other State columns in this code are nvarchar.
        /// </summary>
        private void CreateTable(int majorVersion, int minorVersion)
        {
            string execString = @"
					CREATE TABLE [dbo].[ScheduledCalls](
						[idx] [int] IDENTITY(1,1) NOT NULL,
						[LocationOrName] [nvarchar](255) NULL,
						[StreetAddress] [nvarchar](255) NULL,
						[AptSuite] [nvarchar](30) NULL,
						[City] [nvarchar](50) NULL,
						[State] [nchar](2) NULL,
						[Zip] [nvarchar](10) NULL,
						[Phone] [nvarchar](50) NULL,
						[TimeOfDay] [nvarchar](5) NULL,
						[StartDate] DateTime NULL,
						[EndDate] DateTime NULL,
						[Sun] [bit] NULL,
						[Mon] [bit] NULL,
						[Tue] [bit] NULL,
						[Wed] [bit] NULL,
						[Thu] [bit] NULL,
						[Fri] [bit] NULL,
						[Sat] [bit] NULL
					) ON [PRIMARY]
				";

            ExecuteNonQuery(execString, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
