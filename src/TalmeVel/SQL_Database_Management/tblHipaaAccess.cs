/*
 * Creates the HipaaAccess table in one batch when Execute finds it missing. The batch also adds a
 * clustered primary key on idx and nonclustered indexes on RunNumber, RecordTitle and RecordTime.
 * The table is stamped directly at version 1.1, and Execute has no later version steps, so an
 * existing table is left as it is. The change-number overload only refreshes routines through
 * FillRoutinesTable.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class tblHipaaAccess : SqlDbMgmt
	{
		string entityName = "HipaaAccess";
		string entityType = "Table";
		#region Publics
		public tblHipaaAccess() { }
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			if (CheckTableExists(entityName) == false)
			{
				CreateTable(1, 1);
			}
			GetTableSchema(entityName);
		}
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
		}
		#endregion
		#region Privates
		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string allCommands = "";
			int testValue = majorVersion * 100 + minorVersion;
			switch (testValue)
			{
			}

			if (!String.IsNullOrEmpty(allCommands))
			{
				ExecuteNonQuery(allCommands, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
		private void CreateTable(int majorVersion, int minorVersion)
		{
			// All five statements, separated by semicolons, run in one ExecuteNonQuery batch, so
			// the key and indexes are made only together with the table and are never added to an
			// existing one. User is bracketed because USER is a T-SQL reserved word.
			string sqlCommand = @"
					CREATE TABLE dbo.HipaaAccess
						(
						idx int NOT NULL IDENTITY (1, 1),
						RecordTime datetime NULL,
						Computer nvarchar(255) NULL,
						[User] nvarchar(255) NULL,
						Access nvarchar(255) NULL,
						RecordTitle nvarchar(255) NULL,
						RunNumber nvarchar(30) NULL,
						EventId int NULL
						)  ON [PRIMARY];

					ALTER TABLE dbo.HipaaAccess ADD CONSTRAINT
						PK_Hipaa_1 PRIMARY KEY CLUSTERED 
						(
						idx
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];

					CREATE NONCLUSTERED INDEX IX_Hipaa_1 ON dbo.HipaaAccess
						(
						RunNumber
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];
					CREATE NONCLUSTERED INDEX IX_Hipaa_2 ON dbo.HipaaAccess
						(
						RecordTitle
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];
					CREATE NONCLUSTERED INDEX IX_Hipaa_3 ON dbo.HipaaAccess
						(
						RecordTime
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];
				";
			ExecuteNonQuery(sqlCommand, "CreateTable");
			// Records 1.1, the version Execute passes in, rather than 1.0.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		#endregion
	}
}
