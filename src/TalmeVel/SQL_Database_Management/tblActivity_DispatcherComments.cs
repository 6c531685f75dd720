/*
 * Keeps the Activity_DispatcherComments table in line with its versioned schema. The first Execute
 * creates the bare table if it is missing, then runs step 1.1 to index ActivityID and step 1.2 to
 * rebuild the table with an identity idx column. The second Execute runs step 1.3, which puts a
 * clustered primary key on that idx column and so depends on step 1.2 having run. Each step
 * records its version through SetVersionInfo after its statement, if any, has run.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
      class tblActivity_DispatcherComments : SqlDbMgmt
      {
            private string entityName = "Activity_DispatcherComments";
            private string entityType = "Table";

            public tblActivity_DispatcherComments()
            {
            }
            public override void Execute(SqlConnection conn, bool isPrimary)
            {

                  this.Prepare(conn, false);

                  // The created table has no idx column; that column only appears after the
                  // rebuild in step 1.2.
                  if (!this.CheckTableExists(entityName))
                        this.CreateTable(1, 0);

                  DataTable schema = this.GetTableSchema(entityName);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 1))
                        this.ManageKeysAndIndices(1, 1);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 2))
                        this.UpdateTable(1, 2);
            }

            public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
            {

                  // This just executes those routines pertaining to this table

                  this.Prepare(conn,false);
                  this.FillRoutinesTable(true);

                  // Only change number 103 does anything here.
                  switch (changeNumber)
                  {
                       case 103:
                         if (!this.CheckForUpdate(entityType, entityName, 1, 3))
                                    this.UpdateTable(1, 3);
                                break;
                  }
            }
            /// <summary>
            /// This records the version even when no statement was built.
            /// </summary>
            private void UpdateTable(int majorVersion, int minorVersion)
            {
                  string sql = "";

                  // Both cases build a statement: Execute reaches 102 and change number 103
                  // reaches 103.
                  switch (majorVersion * 100 + minorVersion)
                  {
                        case 102:                           // Sets comment field to MAX type
                              // The rebuild copies rows into a new table, drops the old one and
                              // renames the new one into place. idx is left out of the insert list
                              // and IDENTITY_INSERT is off, so each copied row gets a fresh idx
                              // counting from 1. Dropping the old table also drops its ActivityID
                              // index, so the script creates IX_Activity_DispatcherComments_1
                              // again at the end. HOLDLOCK TABLOCKX holds an exclusive lock on the
                              // old table during the copy.
                              sql = @"
						SET ANSI_NULLS ON
						SET QUOTED_IDENTIFIER ON
						CREATE TABLE [dbo].[Tmp_Activity_DispatcherComments]
							(
							idx int NOT NULL IDENTITY (1, 1),
							ActivityID int NOT NULL,
							Comment nvarchar(MAX) NULL
							)  ON [PRIMARY]
							 TEXTIMAGE_ON [PRIMARY]

						-- ALTER TABLE [dbo].[Tmp_Activity_DispatcherComments] SET (LOCK_ESCALATION = TABLE)
						SET IDENTITY_INSERT dbo.Tmp_Activity_DispatcherComments OFF
						IF EXISTS(SELECT * FROM dbo.Activity_DispatcherComments)
							 EXEC('INSERT INTO dbo.Tmp_Activity_DispatcherComments (ActivityID, Comment)
								SELECT ActivityID, Comment FROM dbo.Activity_DispatcherComments WITH (HOLDLOCK TABLOCKX)')
						DROP TABLE dbo.Activity_DispatcherComments
						EXECUTE sp_rename N'dbo.Tmp_Activity_DispatcherComments', N'Activity_DispatcherComments', 'OBJECT' 
						CREATE NONCLUSTERED INDEX IX_Activity_DispatcherComments_1 ON dbo.Activity_DispatcherComments
							(
							ActivityID
							) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
						";
                              break;

                        case 103:
                              // The key goes on idx, which exists only after the rebuild in step
                              // 1.2, so that step must run first.
                              sql = @"
						ALTER TABLE dbo.Activity_DispatcherComments ADD CONSTRAINT
							PK_Activity_DispatcherComments PRIMARY KEY CLUSTERED 
							(
							idx
							) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
						";
                              break;
                  }
                  if (!String.IsNullOrEmpty(sql))
                  {
                        ExecuteNonQuery(sql, "UpdateTable");
                  }
                  this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }

            /// <summary>
            /// The index is checked by name first, so a database that already has it only gets its
            /// version recorded.
            /// </summary>
            private void ManageKeysAndIndices(int majorVersion, int minorVersion)
            {

                  string sql = "";

                  int key = majorVersion * 100 + minorVersion;

                  // Only key 101 builds a statement; other keys just record the version.
                  if (key == 101)                   // Adds index on activityID column
                        if (!TestKeyOrIndexExists(entityName, "IX_Activity_DispatcherComments_1"))
                              sql = "CREATE NONCLUSTERED INDEX IX_Activity_DispatcherComments_1 ON " + entityName + "(ActivityID)";

                  if (!String.IsNullOrEmpty(sql))
                        ExecuteNonQuery(sql, "ManageKeysAndIndices");

                  this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);

            }

            /// <summary>
            /// Creates the original two-column table with no key, identity or index; steps 1.1 to
            /// 1.3 add these.
            /// </summary>
            private void CreateTable(int majorVersion, int minorVersion)
            {
                  string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[Activity_DispatcherComments](
					[ActivityID] [int] NOT NULL,
					[Comment] [nvarchar](max) NULL
				) ON [PRIMARY]
				";

                  ExecuteNonQuery(sql, "CreateTable");
                  this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
      }
}
