/*
 * Maintains the Activity_Notifications table through numbered version steps that Execute runs in
 * order. A missing table is created with an identity idx, a timestamp and a request column and
 * recorded as version 1.0. Step 1.1 widens request, and steps 1.2 to 1.4 add the primary key and
 * two timestamp indexes. The change-number Execute only prepares and calls FillRoutinesTable and
 * runs no step for this table.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
      class tblActivity_Notifications : SqlDbMgmt
      {
            private string entityName = "Activity_Notifications";
            private string entityType = "Table";

            public tblActivity_Notifications()
            {
            }
            public override void Execute(SqlConnection conn, bool isPrimary)
            {

                  this.Prepare(conn, false);

                  if (!this.CheckTableExists(entityName))
                        CreateTable(1, 0);

                  // The schema is passed to AddColumns, but step 1.1 does not read it.
                  DataTable schema = this.GetTableSchema(entityName);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 1))
                        this.AddColumns(schema, 1, 1);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 2))
                        this.ManageKeysAndIndices(1, 2);
                  
                  if (!this.CheckForUpdate(entityType, entityName, 1, 3))
                        this.ManageKeysAndIndices(1, 3);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 4))
                        this.ManageKeysAndIndices(1, 4);

            }

         public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
         {

            // This just executes those routines pertaining to this table

            this.Prepare(conn,false);
            this.FillRoutinesTable(true);
         }

            /// <summary>
            /// Each key adds an object only after checking by name that it is missing. A table
            /// built by CreateTable already has PK_Activity_Notifications, so on such a table step
            /// 1.2 only records the version. A key with no case builds nothing but is still
            /// recorded.
            /// </summary>
            private void ManageKeysAndIndices(int majorVersion, int minorVersion)
            {
                  string sql = "";

                  switch (majorVersion * 100 + minorVersion)
                  {
                        case 102:

                              if (!TestKeyOrIndexExists(entityName, "PK_Activity_Notifications"))
                                    sql = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_Activity_Notifications PRIMARY KEY CLUSTERED (idx)";

                              break;

                        case 103:

                              if (!TestKeyOrIndexExists(entityName, "IX_Activity_Notifications_1"))
                                    sql = "CREATE NONCLUSTERED INDEX IX_Activity_Notifications_1 ON " + entityName + "(timestamp)";

                              break;

                        // Indexes 1 and 2 cover the same timestamp column, ascending and then
                        // descending.
                        case 104:

                              if (!TestKeyOrIndexExists(entityName, "IX_Activity_Notifications_2"))
                                    sql = "CREATE NONCLUSTERED INDEX IX_Activity_Notifications_2 ON " + entityName + "(timestamp desc)";

                              break;
                  }
                  if (!String.IsNullOrEmpty(sql))
                  {
                        ExecuteNonQuery(sql, "ManageKeysAndIndices");
                  }
                  this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
            /// <summary>
            /// Step 1.1 widens the existing request column from nvarchar(50) to nvarchar(200)
            /// instead of adding a column, and it does not consult the schema. The version is
            /// recorded only when a statement ran, so other keys record nothing.
            /// </summary>
            private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
            {
                  string sql = "";

                  int key = majorVersion * 100 + minorVersion;

                  if (key == 101)
                        sql = @"ALTER TABLE Activity_Notifications ALTER COLUMN request NVARCHAR(200) not NULL;";
                  
                  if (!String.IsNullOrEmpty(sql))
                  {
                        this.ExecuteNonQuery(sql, "AddColumns");
                        this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
                  }
            }

            /// <summary>
            /// The table already carries its clustered primary key on idx, the key that step 1.2
            /// tests for.
            /// </summary>
            private void CreateTable(int majorVersion, int minorVersion)
            {
                  string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[Activity_Notifications](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[timestamp] [datetime] NOT NULL,
					[request] [nvarchar](50) NOT NULL,
				 CONSTRAINT [PK_Activity_Notifications] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";

                  ExecuteNonQuery(sql, "CreateTable");
                  this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
      }
}
