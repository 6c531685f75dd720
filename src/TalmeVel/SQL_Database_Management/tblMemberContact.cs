/*
 * Creates MemberContact, which holds one contact reference per row for a member idx, and keeps it
 * current through numbered version steps. The plain Execute creates the table at version 1.0 when
 * it is missing. It then copies each member's notification address into the table once, as step
 * 1.1. The change-number overload handles changes 102 and 103, adding the WantWx and WantMap flag
 * columns when their versions are unrecorded.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class tblMemberContact : SqlDbMgmt
	{
		string entityName = "MemberContact";
		string entityType = "Table";
		#region Publics
		public tblMemberContact() { }
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			if (CheckTableExists(entityName) == false)
			{
				CreateTable(1, 0);
			}
			GetTableSchema(entityName);
			if (CheckForUpdate(entityType, entityName, 1, 1) == false)
			{
				PopulateDataSet(1, 1);
			}
		}
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
			// The schema is read after FillRoutinesTable and passed to AddColumns, so that
			// AddColumns can skip a column that is already present.
			DataTable tableSchema = GetTableSchema(entityName);
			switch (changeNumber)
			{
				case 102:
					{
						if (CheckForUpdate(entityType, entityName, 1, 2) == false)
						{
							AddColumns(tableSchema, 1, 2);
						}
						break;
					}
				case 103:
					{
						if (CheckForUpdate(entityType, entityName, 1, 3) == false)
						{
							AddColumns(tableSchema, 1, 3);
						}
						break;
					}

			}
		}
		#endregion
		#region Privates
		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string allCommands = "";
			int testValue = majorVersion * 100 + minorVersion;
			switch (testValue)
			{
				case 102:
					{						                                              
						bool columnExists = SqlDbMgmt.TestColumnExists(tableSchema, "WantWx");
						if (columnExists == false)								         
						{                                                                
							// Added with default 1, so existing contacts start with the flag on.
							allCommands = "ALTER TABLE [dbo].[MemberContact] ADD WantWx[bit] NOT NULL default 1";
						}
						break;
					}
				case 103:
					{
						bool columnExists = SqlDbMgmt.TestColumnExists(tableSchema, "WantMap");
						if (columnExists == false)
						{
							allCommands = "ALTER TABLE [dbo].[MemberContact] ADD WantMap[bit] NOT NULL default 1";
						}
						break;
					}
			}

			// The version is recorded only when a column is added; when the column already exists,
			// the step is checked again on the next run.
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
				CREATE TABLE [dbo].[MemberContact](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[memberIdx] int not null,
					[Enabled] bit not null,
					[contactRef] nvarchar(100) not null
				 CONSTRAINT [PK_MemberContact] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
			ExecuteNonQuery(sqlCommand, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		private void PopulateDataSet(int majV, int minV)
		{
			int testValue = majV * 100 + minV;
			switch (testValue)
			{
				case 101:
					{
						// Copies one enabled row for each member with a non-empty
						// notificationaddress; null and empty values are skipped.
						string allCommands = @"insert into [MemberContact] 
								(memberIdx, [Enabled], contactRef) 
								select idx, 1, notificationaddress from members where notificationaddress is not null and notificationaddress != ''";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						break;
					}
			}
			// Recorded after the insert whether or not any member matched, so a later run does not
			// copy the addresses a second time.
			SetVersionInfo(entityType, entityName, majV, minV);

		}
		#endregion
	}
}
