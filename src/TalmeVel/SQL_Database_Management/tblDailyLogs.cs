/*
 * Brings the DailyLogs table up to its latest schema through numbered version steps, but only when
 * Execute is called with isPrimary true. A missing table is created at version 1.0. Each step from
 * 1.1 to 1.5 then runs only when CheckForUpdate reports that its version is not yet recorded, and
 * records that version through SetVersionInfo. Steps 1.1 and 1.2 add columns; steps 1.3 to 1.5 add
 * the primary key and two timestamp indexes. The overload that takes a change number ignores it
 * and only refreshes routines through FillRoutinesTable.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class tblDailyLogs : SqlDbMgmt
	{
		string entityName = "DailyLogs";
		string entityType = "Table";
		#region Publics
		public tblDailyLogs() { }
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary == true)
			{
				Prepare(conn, false);
				if (CheckTableExists(entityName) == false)
				{
					CreateTable(1, 0);
				}
				// The schema is read once here, so both column steps test against the same
				// snapshot; this works because the two steps add different columns.
				DataTable tableSchema = GetTableSchema(entityName);
				if (CheckForUpdate(entityType, entityName, 1, 1) == false)
				{
					AddColumns(tableSchema, 1, 1);
				}
				if (CheckForUpdate(entityType, entityName, 1, 2) == false)
				{
					AddColumns(tableSchema, 1, 2);
				}
				if (CheckForUpdate(entityType, entityName, 1, 3) == false)
				{
					ManageKeysAndIndices(1, 3);
				}
				if (CheckForUpdate(entityType, entityName, 1, 4) == false)
				{
					ManageKeysAndIndices(1, 4);
				}
				if (CheckForUpdate(entityType, entityName, 1, 5) == false)
				{
					ManageKeysAndIndices(1, 5);
				}
			}
		}
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}
		#endregion
		#region Privates
		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string sqlCommand = "";
			// Combines the version into one switch key; for example, major 1 and minor 4 give 104,
			// which selects the ascending timestamp index.
			int testValue = majorVersion * 100 + minorVersion;
			switch (testValue)
			{
				case 103:
					{
						// A table made by CreateTable already has PK_DailyLogs, so on such a table
						// this step runs no SQL and only records version 1.3.
						bool keyExists = TestKeyOrIndexExists(entityName, "PK_DailyLogs");
						if (keyExists == false)
						{
							sqlCommand = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_DailyLogs PRIMARY KEY CLUSTERED (idx)";
						}
						break;
					}
				case 104:
					{
						bool keyExists = TestKeyOrIndexExists(entityName, "IX_DailyLogs_1");
						if (keyExists == false)
						{
							sqlCommand = "CREATE NONCLUSTERED INDEX IX_DailyLogs_1 ON " + entityName + "(timestamp)";
						}
						break;
					}
				case 105:
					{
						bool keyExists = TestKeyOrIndexExists(entityName, "IX_DailyLogs_2");
						if (keyExists == false)
						{
							sqlCommand = "CREATE NONCLUSTERED INDEX IX_DailyLogs_2 ON " + entityName + "(timestamp desc)";
						}
						break;
					}
			}
			if (!String.IsNullOrEmpty(sqlCommand))
				ExecuteNonQuery(sqlCommand, "ManageKeysAndIndices");

			// The version is recorded even when the key or index already existed, so the step is
			// not checked again on later runs.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);

		}
		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string allCommands = "";
			int testValue = majorVersion * 100 + minorVersion;
			switch (testValue)
			{
				case 101:
					{
						bool columnExists = SqlDbMgmt.TestColumnExists(tableSchema, "UserName");
						if (columnExists == false)
						{
							allCommands = "ALTER TABLE [dbo].[DailyLogs] ADD UserName [nvarchar] (50) NOT NULL default ''";
						}
						break;
					}
				case 102:
					{
						bool columnExists = SqlDbMgmt.TestColumnExists(tableSchema, "Computer");
						if (columnExists == false)
						{
							allCommands = "ALTER TABLE [dbo].[DailyLogs] ADD Computer [nvarchar] (50) NOT NULL default ''";
						}
						break;
					}
			}

			// Unlike ManageKeysAndIndices, this records the version only when a column was added;
			// when the column already exists nothing is recorded, and the check repeats on the
			// next run.
			if (!String.IsNullOrEmpty(allCommands))
			{
				ExecuteNonQuery(allCommands, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string sqlCommand = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[DailyLogs](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[timestamp] [datetime] NOT NULL,
					[Issue] [nvarchar](2048) NOT NULL
				 CONSTRAINT [PK_DailyLogs] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
			ExecuteNonQuery(sqlCommand, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		#endregion
	}
}
