/*
 * Creates the StationList table of named stations, brings it up to later versions and seeds three
 * default stations. Execute acts on every call, whatever isPrimary is. It prepares the base state,
 * creates the table at 1.0 when it is missing, and reads its schema once. It then runs the 1.1
 * column step and the 1.2 seed step, each gated by CheckForUpdate returning false. The Coords
 * column for 1.3 is added only through the overload given change number 103.
 */
using TalmeVel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;


namespace TalmeVel.SQL_Database_Management
{
	internal class tblStationList : SqlDbMgmt
	{
		private string entityName = "StationList";
		private string entityType = "Table";


		public tblStationList() : base()
		{

		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{

			Prepare(conn, false);

			if(CheckTableExists(entityName) == false)
			{
				CreateTable(1, 0);
			}

			// The schema is read once before any ALTER and passed on, so column checks see the
			// columns as they were at this point.
			DataTable tableSchema = GetTableSchema(entityName);

			if(CheckForUpdate(entityType, entityName, 1, 1) == false)
			{
				AddColumns(tableSchema, 1, 1);
			}

			if(CheckForUpdate(entityType, entityName, 1, 2) == false)
			{
				PopulateDataSet(1, 2);
			}
		}



		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			DataTable tableSchema = GetTableSchema(entityName);

			// Only change number 103 does anything beyond preparing the state and filling the
			// routines table; 0 and any other value stop here.
			if(changeNumber != 0)
			{
				switch(changeNumber)
				{
					case 103:
						if(CheckForUpdate(entityType, entityName, 1, 3) == false)
							AddColumns(tableSchema, 1, 3);
						break;
				}
			}
		}

		

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			// For change number 103 the key is 1 * 100 + 3 = 103, the only case handled.
			int VersionKey = majorVersion * 100 + minorVersion;
			switch(VersionKey)
			{
				case 103:
					// Coords is added only when the schema read earlier lacks it. Its empty-string
					// default lets the NOT NULL column be added to a table that already has rows.
					if (SqlDbMgmt.TestColumnExists(tableSchema, "Coords") == false)
					sql = "ALTER TABLE [dbo].[StationList] ADD Coords [nvarchar] (50) NOT NULL default ''";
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
				CREATE TABLE [dbo].[StationList](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[Name] [nvarchar](50) NOT NULL,
				 CONSTRAINT [PK_StationList] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";

			ExecuteNonQuery(sql, "CreateTable");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}


		private void PopulateDataSet(int majV, int minV)
		{
			string sql;
			int VersionKey = majV * 100 + minV;
			switch (VersionKey)
			{
				case 102:
					// Inserts are keyed on Name, so rerunning the seed adds none of stations 1, 2
					// or 3 a second time.
					sql = "if (not exists(select * from StationList where Name='1'))insert into StationList (Name) values ('1')";
					ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from StationList where Name='2'))insert into StationList (Name) values ('2')";
					ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from StationList where Name='3'))insert into StationList (Name) values ('3')";
					ExecuteNonQuery(sql, "PopulateDataSet");
					break;
			}
			// The version is recorded whether or not any row was inserted.
			SetVersionInfo(entityType, entityName, majV, minV);
		}
	}

}
