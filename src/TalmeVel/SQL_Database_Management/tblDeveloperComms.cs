/*
 * Brings the DeveloperComms table up to its latest schema on every Execute, regardless of
 * isPrimary. A missing table is created at version 1.0 with timestamp, message and processed
 * columns. Step 1.2 then adds seven more columns in one batch, and steps 1.3 and 1.4 add ascending
 * and descending timestamp indexes. Each step runs only when CheckForUpdate reports that its
 * version is not yet recorded. The change-number overload only refreshes routines through
 * FillRoutinesTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class tblDeveloperComms : SqlDbMgmt
	{
		string entityName = "DeveloperComms";
		string entityType = "Table";
		/// <summary>
		/// Holds column-name and ALTER-text pairs filled by AddColumns for version 1.2; the list
		/// lives on the instance and is not cleared between calls.
		/// </summary>
		System.Collections.Generic.List<buildCommandData> buildCommands = new System.Collections.Generic.List<buildCommandData>();
		#region Publics
		public tblDeveloperComms() { }
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			if (CheckTableExists(entityName) == false)
			{
				CreateTable(1, 0);
			}
			// Read before the 1.2 step so that AddColumns can check which columns already exist.
			DataTable tableSchema = GetTableSchema(entityName);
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
		}
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
		}
		#endregion
		#region Privates
		private void PopulateDataSet(int majV, int minV)
		{
			int testValue = majV * 100 + minV;
			switch (testValue)
			{
				case 105:
					{
						string allCommands = @"
						declare @dispatchers table
						(
							idx integer unique identity,
							memberName nvarchar(200)
						)

						insert into @dispatchers(memberName) select LoginName from Members where role >= 2

						insert into DeveloperComms (timestamp, message, CanProcess, Recipient, Color, Expiration, Duration)
						select getdate(), 'For incidents, place unmappable address information after a # character', 1, memberName, 'Black', '2015-11-01', 30 from @dispatchers

						insert into DeveloperComms (timestamp, message, CanProcess, Recipient, Color, Expiration, Duration)
						select getdate(), 'For incidents, if you reference a location from the Rolodex, using the tab key will update the rest of the address fields from the Rolodex.', 1, memberName, 'Black', '2015-11-01', 30 from @dispatchers

						delete from @dispatchers
						insert into @dispatchers(memberName) select LoginName from Members where role >= 3

						insert into DeveloperComms (timestamp, message, CanProcess, Recipient, Color, Expiration, Duration)
						select getdate(), 'Vehicles on Calls allows filtering, and you can save/load your filters for reuse.', 1, memberName, 'Black', '2015-11-01', 30 from @dispatchers
						";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						break;
					}
			}
			SetVersionInfo(entityType, entityName, majV, minV);

		}
		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string sqlCommand = "";
			// Major 1 and minor 3 give 103, which selects the ascending timestamp index; 104
			// selects the descending one.
			int testValue = majorVersion * 100 + minorVersion;
			switch (testValue)
			{
				case 103:
					{
						bool keyExists = TestKeyOrIndexExists(entityName, "IX_DeveloperComms_1");
						if (keyExists == false)
						{
							sqlCommand = "CREATE NONCLUSTERED INDEX IX_DeveloperComms_1 ON " + entityName + "(timestamp)";
						}
						break;
					}
				case 104:
					{
						bool keyExists = TestKeyOrIndexExists(entityName, "IX_DeveloperComms_2");
						if (keyExists == false)
						{
							sqlCommand = "CREATE NONCLUSTERED INDEX IX_DeveloperComms_2 ON " + entityName + "(timestamp desc)";
						}
						break;
					}
			}
			if (!String.IsNullOrEmpty(sqlCommand))
				ExecuteNonQuery(sqlCommand, "ManageKeysAndIndices");

			// Recorded whether or not the index was created, so an index that already existed
			// still marks the step done.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);

		}
		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string allCommands = "";
			int testValue = majorVersion * 100 + minorVersion;
			switch (testValue)
			{
				case 102:
					{
						// Each column gets a NOT NULL default, so existing rows receive a value
						// when it is added; for example, Color becomes Black and Duration becomes
						// 10.
						buildCommands.Add(new buildCommandData("CanProcess",		"ALTER TABLE [dbo].[DeveloperComms] ADD CanProcess [bit] NOT NULL default 1\r\n"));
						buildCommands.Add(new buildCommandData("Recipient",			"ALTER TABLE [dbo].[DeveloperComms] ADD Recipient [nvarchar] (50) NOT NULL default N''\r\n"));
						buildCommands.Add(new buildCommandData("RecipientType",		"ALTER TABLE [dbo].[DeveloperComms] ADD RecipientType [nvarchar] (50) NOT NULL default N''\r\n"));
						buildCommands.Add(new buildCommandData("Color",				"ALTER TABLE [dbo].[DeveloperComms] ADD Color [nvarchar] (50) NOT NULL default N'Black'\r\n"));
						buildCommands.Add(new buildCommandData("Expiration",		"ALTER TABLE [dbo].[DeveloperComms] ADD Expiration [datetime] NOT NULL default '12-31-2050'\r\n"));
						buildCommands.Add(new buildCommandData("Duration",			"ALTER TABLE [dbo].[DeveloperComms] ADD Duration [int] NOT NULL default 10\r\n"));
						buildCommands.Add(new buildCommandData("HyperLink",			"ALTER TABLE [dbo].[DeveloperComms] ADD HyperLink[nvarchar] (300) NOT NULL default N''\r\n"));
						// allCommands is threaded through ConditionalCommands, so each call
						// receives the text built so far along with the schema and column name,
						// and the returned text replaces it.
						foreach (buildCommandData bcd in buildCommands)
						{
							allCommands = ConditionalCommands(tableSchema, bcd.columnName, allCommands, bcd.commandText);
						}
						break;
					}
			}

			// All collected ALTER statements, each ending in a line break, run as one batch. If
			// nothing was collected, the version is not recorded and the step is checked again on
			// the next run.
			if (!String.IsNullOrEmpty(allCommands))
			{
				ExecuteNonQuery(allCommands, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
		private void CreateTable(int majorVersion, int minorVersion)
		{
			// Version 1.0 layout; later steps add the remaining columns and the timestamp indexes.
			string sqlCommand = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[DeveloperComms](
					[timestamp] [datetime] NOT NULL,
					[message] [nvarchar](200) NOT NULL,
					[processed] [bit] NOT NULL
				) ON [PRIMARY]
				ALTER TABLE [dbo].[DeveloperComms] ADD  CONSTRAINT [DF_DeveloperComms_processed]  DEFAULT ((0)) FOR [processed]
				";
			ExecuteNonQuery(sqlCommand, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		#endregion
		#region Support Classes
		/// <summary>
		/// Pairs a column name with the ALTER statement that adds that column; AddColumns uses
		/// these pairs to build the 1.2 batch.
		/// </summary>
		private class buildCommandData
		{
			public string columnName;
			public string commandText;
			public buildCommandData(string colName, string cmd)
			{
				columnName = colName;
				commandText = cmd;
			}
		}
		#endregion
	}
}
