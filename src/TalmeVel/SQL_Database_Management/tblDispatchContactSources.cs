/*
 * Creates the DispatchContactSources lookup table, which has a single DispatchContact column, and
 * seeds it with seven contact-source names. Execute creates the table at version 1.0 when it is
 * missing. It then runs the version 1.2 seeding step only when CheckForUpdate reports that step as
 * not yet recorded. The change-number overload only refreshes routines through FillRoutinesTable.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class tblDispatchContactSources : SqlDbMgmt
	{
		string entityName = "DispatchContactSources";
		string entityType = "Table";
		#region Publics
		public tblDispatchContactSources() { }
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			if (CheckTableExists(entityName) == false)
			{
				CreateTable(1, 0);
			}
			GetTableSchema(entityName);
			if (CheckForUpdate(entityType, entityName, 1, 2) == false)
			{
				PopulateDataSet(1, 2);
			}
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
			// Version 1.0 creates the table with no key, index or identity column, so duplicate
			// names are kept out only by the existence checks in PopulateDataSet.
			string sqlCommand = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[DispatchContactSources](
					[DispatchContact] [nvarchar](50) NOT NULL
				) ON [PRIMARY]
				";
			ExecuteNonQuery(sqlCommand, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		private void PopulateDataSet(int majV, int minV)
		{
			// Major 1 and minor 2 give key 102, the only seeding case.
			int testValue = majV * 100 + minV;
			switch (testValue)
			{
				case 102:
					{
						// Each name gets its own existence check and insert, run as a separate
						// call, so a name already present is skipped while the others are still
						// added. The patterns have no wildcards, so LIKE compares the whole value.
						string allCommands = @"if (not exists(select * from DispatchContactSources where DispatchContact like '911'))
								insert into DispatchContactSources (DispatchContact) values ('911')";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						allCommands = @"if (not exists(select * from DispatchContactSources where DispatchContact like 'Private Alarm'))
								insert into DispatchContactSources (DispatchContact) values ('Private Alarm')";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						allCommands = @"if (not exists(select * from DispatchContactSources where DispatchContact like 'Radio'))
								insert into DispatchContactSources (DispatchContact) values ('Radio')";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						allCommands = @"if (not exists(select * from DispatchContactSources where DispatchContact like 'Telephone Direct'))
								insert into DispatchContactSources (DispatchContact) values ('Telephone Direct')";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						allCommands = @"if (not exists(select * from DispatchContactSources where DispatchContact like 'Walk-In'))
								insert into DispatchContactSources (DispatchContact) values ('Walk-In')";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						allCommands = @"if (not exists(select * from DispatchContactSources where DispatchContact like 'Other'))
								insert into DispatchContactSources (DispatchContact) values ('Other')";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						allCommands = @"if (not exists(select * from DispatchContactSources where DispatchContact like 'Unknown'))
								insert into DispatchContactSources (DispatchContact) values ('Unknown')";
						ExecuteNonQuery(allCommands, "PopulateDataSet");

						break;
					}
			}
			// Version 1.2 is recorded after all seven statements, and also for a key with no case,
			// where nothing runs.
			SetVersionInfo(entityType, entityName, majV, minV);

		}
		#endregion
	}
}
