/*
 * Creates the UserIssues table, which stores timestamped issue text by area, and upgrades it step
 * by step on every Execute call. After the table is created at 1.0 and its schema is read once,
 * four steps run in ascending version order. Versions 1.1 and 1.2 add the UserName and Computer
 * columns. Versions 1.3 and 1.4 add two nonclustered indexes on timestamp, ascending then
 * descending. Each step runs only when CheckForUpdate reports false for its version.
 */
using TalmeVel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;


namespace TalmeVel.SQL_Database_Management
{
	internal class tblUserIssues : SqlDbMgmt
	{
		private string entityName = "UserIssues";
		private string entityType = "Table";


		public tblUserIssues() : base()
		{

		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			if(CheckTableExists(entityName) == false)
			{
				CreateTable(1, 0);
			}

			// One schema read serves both column steps; each step checks only the column it adds,
			// so the read can be taken before either ALTER.
			DataTable tableSchema = GetTableSchema(entityName);

			if(CheckForUpdate(entityType, entityName, 1, 1) == false)
			{
				AddColumns(tableSchema, 1, 1);
			}
			if(CheckForUpdate(entityType, entityName, 1, 2) == false)
			{
				AddColumns(tableSchema, 1, 2);
			}
			if(CheckForUpdate(entityType, entityName, 1, 3) == false)
			{
				ManageKeysAndIndices(1, 3);
			}
            if (CheckForUpdate(entityType, entityName, 1, 4) == false)
            {
                ManageKeysAndIndices(1, 4);
            }
		}



		/// <summary>
		/// The change number is ignored; this overload only prepares the base state and fills the
		/// routines table.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		/// <summary>
		/// Unlike AddColumns, this records the version even when the index already exists and no
		/// SQL runs, so the step is marked applied in both cases.
		/// </summary>
		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string sql = "";
			int VersionKey = majorVersion * 100 + minorVersion;
			switch(VersionKey)
			{
				case 103:
					if(TestKeyOrIndexExists(entityName, "IX_UserIssues_1") == false)
						sql = "CREATE NONCLUSTERED INDEX IX_UserIssues_1 ON " + entityName + "(timestamp)";
					break;
				case 104:
					if(TestKeyOrIndexExists(entityName, "IX_UserIssues_2") == false)
						sql = "CREATE NONCLUSTERED INDEX IX_UserIssues_2 ON " + entityName + "(timestamp desc)";
					break;
			}
			if(string.IsNullOrEmpty(sql) == false)
			{
				ExecuteNonQuery(sql, "ManageKeysAndIndices");
			}
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}



		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			int VersionKey = majorVersion * 100 + minorVersion;
			switch(VersionKey)
			{
				case 101:
					if (SqlDbMgmt.TestColumnExists(tableSchema, "UserName") == false)
					sql = "ALTER TABLE [dbo].[UserIssues] ADD UserName [nvarchar] (50) NOT NULL default ''";
					break;
				case 102:
					if (SqlDbMgmt.TestColumnExists(tableSchema, "Computer") == false)
					sql = "ALTER TABLE [dbo].[UserIssues] ADD Computer [nvarchar] (50) NOT NULL default ''";
					break;
			}
			// When the column already exists, no SQL runs and no version is recorded.
			if(string.IsNullOrEmpty(sql) == false)
			{
				ExecuteNonQuery(sql, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[UserIssues](
					[timestamp] [datetime] NOT NULL,
					[Area] [nvarchar](50) NOT NULL,
					[Issue] [nvarchar](2048) NOT NULL
				) ON [PRIMARY]
				";

			ExecuteNonQuery(sql, "CreateTable");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}




	}

}
