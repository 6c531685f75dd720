/*
 * Creates the Placemark table, an address with a latitude and longitude, then adds its keys in
 * versioned steps. The two-argument Execute does work only for the primary call. It creates the
 * table without keys, then step 1.1 adds the clustered primary key on idx and step 1.2 adds a
 * (Lat, Lng) index. Each step runs when CheckForUpdate returns false for its pair and records the
 * pair through SetVersionInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class tblPlacemark : SqlDbMgmt
	{
		private string entityName = "Placemark";
		private string entityType = "Table";

		public tblPlacemark() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// With isPrimary false, no connection is prepared and nothing runs.
			if (isPrimary)
			{
				Prepare(conn, false);
				if (!CheckTableExists(entityName))
					CreateTable(1,0);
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
		/// The version is recorded even when the key or index already exists and no SQL is sent.
		/// </summary>
		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string actionText = "";
			int chgNum = majorVersion * 100 + minorVersion;
			switch (chgNum)
			{
				case 101:
					if (!TestKeyOrIndexExists(entityName, "PK_Placemark"))
						actionText = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_Placemark PRIMARY KEY CLUSTERED (idx)";
					break;
				case 102:
					if (!TestKeyOrIndexExists(entityName, "IX_PlacemarkLatLng_1"))
						actionText = "CREATE NONCLUSTERED INDEX IX_PlacemarkLatLng_1 ON " + entityName + "(Lat,Lng)";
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
		/// The table is created without a primary key, which step 1.1 adds afterwards.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string actionText = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[Placemark](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[Address] [nvarchar](2048) NOT NULL,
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
