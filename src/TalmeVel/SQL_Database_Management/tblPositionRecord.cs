/*
 * Creates the PositionRecord table, a location string with a latitude and longitude, and adds its
 * keys in versioned steps. When called as primary, Execute creates the table if it is missing. It
 * then applies step 1.1, a clustered primary key on idx, and step 1.2, a nonclustered index on
 * location, in that order. Each step runs only when CheckForUpdate returns false for its (major,
 * minor) pair and ends by recording that pair with SetVersionInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class tblPositionRecord : SqlDbMgmt
	{
		private string entityName = "PositionRecord";
		private string entityType = "Table";

		public tblPositionRecord() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// A non-primary call does nothing here.
			if (isPrimary)
			{
				Prepare(conn, false);
				if (!CheckTableExists(entityName))
					CreateTable(1, 0);
				GetTableSchema(entityName);
				if (!CheckForUpdate(entityType, entityName, 1, 1))
					ManageKeysAndIndices(1, 1);
				if (!CheckForUpdate(entityType, entityName, 1, 2))
					ManageKeysAndIndices(1, 2);
			}

		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

		}


		/// <summary>
		/// The change number is major*100+minor, for example 1.2 gives 102. An existing key or
		/// index leaves actionText empty, so no SQL runs, yet the version is still recorded.
		/// </summary>
		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string actionText = "";
			int chgNum = majorVersion * 100 + minorVersion;
			switch (chgNum)
			{
				case 101:
					if (!TestKeyOrIndexExists(entityName, "PK_PositionRecord"))
						actionText = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_PositionRecord PRIMARY KEY CLUSTERED (idx)";
					break;
				case 102:
					if (!TestKeyOrIndexExists(entityName, "IX_PositionRecord_1"))
						actionText = "CREATE NONCLUSTERED INDEX IX_PositionRecord_1 ON " + entityName + "(location)";
					break;
			}
			if (!String.IsNullOrEmpty(actionText))
				ExecuteNonQuery(actionText, "ManageKeysAndIndices");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}


		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string actionText = "";
			int chgNum = majorVersion * 100 + minorVersion;
			switch (chgNum)
			{

			}
			if (!String.IsNullOrEmpty(actionText))
			{
				ExecuteNonQuery(actionText, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}

		/// <summary>
		/// The version recorded is 1.0. The idx identity column has no key here until step 1.1.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string actionText = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[PositionRecord](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[location] [nvarchar](512) NOT NULL,
					[Lat] [float] NOT NULL,
					[Lng] [float] NOT NULL
				) ON [PRIMARY]
				";
			ExecuteNonQuery(actionText, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(int majV, int minV)
		{

		}
	}
}
