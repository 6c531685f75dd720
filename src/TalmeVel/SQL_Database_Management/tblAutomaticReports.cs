/*
 * Manages the AutomaticReports table on the primary database only. The versioned Execute creates
 * the table at version 1.0 when it is missing, then reads its schema. For change 101 it adds a
 * Creator column, but only when CheckForUpdate returns false for version 1.1. The schema read
 * after creation is what AddColumns checks before it alters anything, and the two-argument Execute
 * does nothing.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblAutomaticReports : SqlDbMgmt
	{
		string entityName = "AutomaticReports";
		string entityType = "Table";

		public tblAutomaticReports() : base()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			if (isPrimary)
			{
				Prepare(conn, false);

				// Creating the table first means the schema read just below describes the table as
				// it now stands.
				if (!CheckTableExists(entityName))
				{
					// need to create the table
					CreateTable(1, 0);
				}

				// get the definition of the table so we can check individual columns
				DataTable tbl = GetTableSchema(entityName);

				if (changeNumber == 101)
				{
					if (!CheckForUpdate(entityType, entityName, 1, 1))
					{
						AddColumns(tbl, 1, 1);
					}
				}
			}
		}

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string script = "";

			// The versions are packed into one number, e.g. 1 and 1 give 101; a minor version of
			// 100 or more would collide with the next major version.
			int changeNumber = (majorVersion * 100) + minorVersion;
			switch (changeNumber)
			{
				case 101:

					// The version is recorded inside this branch, so when Creator already exists,
					// version 1.1 is not written here.
					if (!TestColumnExists(tableSchema, "Creator"))
					{
						// NOT NULL needs the empty-string default so that rows already in the
						// table get a value when the column is added.
						script = "ALTER TABLE [dbo].[" + entityName + "] ADD Creator " +
							"[varchar] (100) NOT NULL default ''";
						ExecuteNonQuery(script, "AddColumns");

						// MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
						SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
					}

					break;
			}
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("\r\n\t\t\t\tSET ANSI_NULLS ON\r\n\t\t\t\tSET QUOTED_IDENTIFIER ON\r\n\t\t\t\tCREATE TABLE [dbo].[" + entityName + "](\r\n\t\t\t\t\t[idx] [int] IDENTITY(1,1) NOT NULL,\r\n\t\t\t\t\t[formTypeName] [nvarchar](200) NOT NULL,\r\n\t\t\t\t\t[fdNum] [int] default(-1),\r\n\t\t\t\t\t[selectedFilter] [nvarchar](200) default(''),\r\n\t\t\t\t\t[boolFilterChecked] [bit] default(0),\r\n\t\t\t\t CONSTRAINT [PK_" + entityName + "] PRIMARY KEY CLUSTERED \r\n\t\t\t\t(\r\n\t\t\t\t\t[idx] ASC\r\n\t\t\t\t)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n\t\t\t\t) ON [PRIMARY]\r\n\t\t\t\t");

			ExecuteNonQuery(sb.ToString(), "CreateTable");

			// MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
