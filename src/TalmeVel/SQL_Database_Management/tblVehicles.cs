/*
 * Creates the Vehicles table and adds its later columns on each Execute call. The table is created
 * at 1.0 with a foreign key from VehicleType to VehicleTypes.idx. Versions 1.1, 1.2 and 1.3 then
 * add Active, ColorStatus and crewList in that order, each when CheckForUpdate reports false for
 * its version. All three steps use the single schema read taken before them.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblVehicles : SqlDbMgmt
	{
		private string entityName = "Vehicles";
		private string entityType = "Table";


		public tblVehicles() : base()
		{
		}
		public override void Execute(SqlConnection conn, bool isPrimary)
		{

			Prepare(conn, false);

			if(CheckTableExists(entityName) == false)
			{
				CreateTable(1, 0);
			}

			// One schema read serves all three column steps; each step checks only the column it
			// adds.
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
				AddColumns(tableSchema, 1, 3);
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

		

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			// The version pair selects the column, so 1.2 gives 1 * 100 + 2 = 102 and adds
			// ColorStatus.
			switch(majorVersion * 100 + minorVersion)
			{
				case 101:
					if (SqlDbMgmt.TestColumnExists(tableSchema, "Active") == false)
					sql = "ALTER TABLE [dbo].[Vehicles] ADD Active [bit] NOT NULL default 1";
					break;
				case 102:
					if (SqlDbMgmt.TestColumnExists(tableSchema, "ColorStatus") == false)
					sql = "ALTER TABLE [dbo].[Vehicles] ADD ColorStatus [int] NOT NULL default 0";
					break;
				case 103:
					if (SqlDbMgmt.TestColumnExists(tableSchema, "crewList") == false)
					sql = "ALTER TABLE [dbo].[Vehicles] ADD crewList [nvarchar](800) NOT NULL default ''";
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
			// The foreign key requires that VehicleTypes, with its idx column, exists before this
			// batch runs, or the batch fails. WITH CHECK validates existing rows against the key,
			// and the final line keeps the constraint enabled.
			string sql = @"
				CREATE TABLE [dbo].[Vehicles](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[VehicleType] [int] NOT NULL,
					[VehicleID] [nchar](10) NOT NULL,
				 CONSTRAINT [PK_Vehicles] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				ALTER TABLE [dbo].[Vehicles]  WITH CHECK ADD  CONSTRAINT [FK_Vehicles_VehicleTypes] FOREIGN KEY([VehicleType])
				REFERENCES [dbo].[VehicleTypes] ([idx])
				ALTER TABLE [dbo].[Vehicles] CHECK CONSTRAINT [FK_Vehicles_VehicleTypes]
				";
			ExecuteNonQuery(sql, "CreateTable");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

}
