/*
 * Brings the ActivityTypes table up to its current schema and seed rows by running numbered
 * version steps in order. Each step is named by a major and minor version. A step runs only when
 * the base-class CheckForUpdate returns false for that version, and the step methods record the
 * version through SetVersionInfo. The first Execute creates the table if it is missing and then
 * walks versions 1.1 to 1.5. The second Execute runs only the step tied to a given change number.
 * Inside the step methods the version becomes a key of major*100+minor, so version 1.4 is case
 * 104.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
      class tblActivityTypes : SqlDbMgmt
      {
            private string entityName = "ActivityTypes";
            private string entityType = "Table";

            public tblActivityTypes()
            {
            }
            public override void Execute(SqlConnection conn, bool isPrimary)
            {

                  this.Prepare(conn,false);

                  // A freshly created table is recorded at version 1.0 and then goes through the
                  // same later steps as a table that already existed.
                  if(!this.CheckTableExists(entityName))
                        this.CreateTable(1, 0);

                  // The schema is read once, before any column is added, so later steps in this
                  // call see the columns as they were here; each step tests a different column, so
                  // none depends on a column added earlier in the same call.
                  DataTable schema = this.GetTableSchema(entityName);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 1))
                        this.AddColumns(schema, 1, 1);

                  // Steps 1.2 and 1.3 insert seed rows; PopulateDataSet records the version even
                  // when the rows were already present.
                  if (!this.CheckForUpdate(entityType, entityName, 1, 2))
                        this.PopulateDataSet(1, 2);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 3))
                        this.PopulateDataSet(1, 3);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 4))
                        this.AddColumns(schema, 1, 4);            // canUse

                  if (!this.CheckForUpdate(entityType, entityName, 1, 5))
                        this.AddColumns(schema, 1, 5);            // filename
            }

         /// <summary>
         /// Runs one change only. Change 106 adds defaultNotification, and change 107 inserts a row
         /// that writes canUse, filename and defaultNotification, so 107 needs steps 1.4 and 1.5
         /// and change 106 to have run first.
         /// </summary>
         public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
         {

            // This just executes those routines pertaining to this table

            this.Prepare(conn,false);
            this.FillRoutinesTable(true);

            DataTable schema = this.GetTableSchema(entityName);

            // Any change number other than 106 or 107 does nothing after the preparation above.
            switch (changeNumber)
            {
                  case 106:
                  if (!this.CheckForUpdate(entityType, entityName, 1, 6))
                        this.AddColumns(schema, 1, 6);            // defaultNotification
                        break;

                  case 107:
                  if (!this.CheckForUpdate(entityType, entityName, 1, 7))
                        this.PopulateDataSet(1, 7);
                        break;
            }
         }

            /// <summary>
            /// Builds at most one ALTER TABLE statement for the requested version. A column is
            /// added only if the schema snapshot lacks it. The version is recorded only when a
            /// statement ran, so a key with no case, or a column already present, leaves sql empty
            /// and records nothing.
            /// </summary>
            private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
            {
                  string sql = "";

                  // For example major 1 and minor 5 give 1*100+5 = 105, which selects the filename
                  // column.
                  switch (majorVersion * 100 + minorVersion)
                  {
                        case 104:                           // add canUse column
                              if (!SqlDbMgmt.TestColumnExists(tableSchema, "canUse"))
                                    sql = "ALTER TABLE [dbo].[ActivityTypes] ADD canUse [bit] NOT NULL default 1";
                              break;

                        case 105:                           // add filename column
                              if (!SqlDbMgmt.TestColumnExists(tableSchema, "fileName"))
                                    sql = "ALTER TABLE [dbo].[ActivityTypes] ADD filename [nvarchar](255) NOT NULL default ''";
                              break;

                        case 106:                           // add defaultNotification column
                              if (!SqlDbMgmt.TestColumnExists(tableSchema, "defaultNotification"))
                                    sql = "ALTER TABLE [dbo].[ActivityTypes] ADD defaultNotification [int] NOT NULL default 1";
                              break;
                  }

                  if (!String.IsNullOrEmpty(sql))
                  {
                        ExecuteNonQuery(sql, "AddColumns");
                        this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
                  }
            }

            /// <summary>
            /// Creates the table with an identity key idx and the Activity and Abbr columns; every
            /// later column comes from AddColumns.
            /// </summary>
            private void CreateTable(int majorVersion, int minorVersion)
            {
                  string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[ActivityTypes](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[Activity] [nvarchar](50) NOT NULL,
					[Abbr] [nvarchar](50) NULL,
				 CONSTRAINT [PK_ActivityTypes] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";

                  ExecuteNonQuery(sql, "CreateTable");
                  this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
            /// <summary>
            /// Each insert is guarded by a not-exists test on Activity, so running a step again
            /// adds no duplicate. LIKE with no wildcard compares the whole value. The version is
            /// recorded after the switch for every key, including keys with no case.
            /// </summary>
            private void PopulateDataSet(int majV, int minV)
            {
                  string sql;

                  switch (majV * 100 + minV)
                  {
                        case 102:
                              sql = @"if (not exists (select * from ActivityTypes where Activity like 'Medical'))
								insert into ActivityTypes (Activity, Abbr) values ('Medical', 'Med')";
                              ExecuteNonQuery(sql, "PopulateDataSet");

                              sql = @"if (not exists (select * from ActivityTypes where Activity like 'Fire'))
								insert into ActivityTypes (Activity, Abbr) values ('Fire', 'Fire')";
                              ExecuteNonQuery(sql, "PopulateDataSet");
                              break;

                        case 103:
                              sql = @"if (not exists (select * from ActivityTypes where Activity like 'Police'))
								insert into ActivityTypes (Activity, Abbr) values ('Police', 'Police')";
                              ExecuteNonQuery(sql, "PopulateDataSet");
                              break;

                        case 107:
                              sql = @"if (not exists (select * from ActivityTypes where Activity like 'Interfacility Transfer'))
								insert into ActivityTypes (Activity, Abbr, canUse, filename, defaultNotification) values ('Interfacility Transfer', 'IFT', 1, 'ambulance4.ico', 0)";
                              ExecuteNonQuery(sql, "PopulateDataSet");
                              break;
                  }

                  this.SetVersionInfo(entityType, entityName, majV, minV);
            }
      }
}
