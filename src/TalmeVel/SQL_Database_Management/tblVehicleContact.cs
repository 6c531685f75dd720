/*
 * Creates the VehicleContact table, which links a vehicle index to a contact reference with an
 * enabled flag. On any call, Execute only creates the table at 1.0 when it is missing and reads
 * its schema. The WantWx and WantMap columns are added only through the change-number overload:
 * 101 gives version 1.1 and 102 gives 1.2. Each column step runs when CheckForUpdate reports false
 * and records its version only after its ALTER runs.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblVehicleContact : SqlDbMgmt
	{
		private string entityName = "VehicleContact";
		private string entityType = "Table";
        

		public tblVehicleContact() : base()
		{
		}
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			if(CheckTableExists(entityName) == false)
			{
				CreateTable(1, 0);
			}

			GetTableSchema(entityName);
		}


		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			DataTable tableSchema = GetTableSchema(entityName);

			// Each change number selects exactly one step. Bringing an old table to 1.2 therefore
			// takes one call with 101 and another with 102; any other number changes nothing.
			switch(changeNumber)
			{
				case 101:
					if(CheckForUpdate(entityType, entityName, 1, 1) == false)
						AddColumns(tableSchema, 1, 1);
					break;
				case 102:
					if(CheckForUpdate(entityType, entityName, 1, 2) == false)
						AddColumns(tableSchema, 1, 2);
					break;
            }
		}

		

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			switch(majorVersion * 100 + minorVersion)
			{
				case 101:
					// Both flags are NOT NULL bits defaulting to 1, so existing contacts start
					// with the flag set.
					if (SqlDbMgmt.TestColumnExists(tableSchema, "WantWx") == false)
					sql = "ALTER TABLE [dbo].[VehicleContact] ADD WantWx[bit] NOT NULL default 1";
					break;
				case 102:
					if (SqlDbMgmt.TestColumnExists(tableSchema, "WantMap") == false)
					sql = "ALTER TABLE [dbo].[VehicleContact] ADD WantMap[bit] NOT NULL default 1";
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
			// The identity column idx is the clustered primary key; vehicleIdx, Enabled and
			// contactRef must all be given on insert.
			string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[VehicleContact](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[vehicleIdx] int not null,
					[Enabled] bit not null,
					[contactRef] nvarchar(100) not null
				 CONSTRAINT [PK_VehicleContact] PRIMARY KEY CLUSTERED 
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
			int VersionKey = majV * 100 + minV;
			switch (VersionKey)
			{
			}
			SetVersionInfo(entityType, entityName, majV, minV);
		}

	}

}
