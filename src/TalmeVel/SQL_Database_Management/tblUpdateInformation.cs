/*
 * Creates the UpdateInformation table, which logs a timestamped update type per event and
 * computer, and applies its later changes. On any call, Execute creates the table at 1.0 when it
 * is missing. It then adds the Description column for 1.1 when CheckForUpdate reports false. The
 * 1.2 step, which resets the timestamp default, runs only through the overload given change number
 * 102. Column and constraint steps record their version only after their SQL runs.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblUpdateInformation : SqlDbMgmt
	{

		private string entityName = "UpdateInformation";
		private string entityType = "Table";
        

		public tblUpdateInformation() : base()
		{
		}
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			if(CheckTableExists(entityName) == false)
			{
				CreateTable(1, 0);
			}

			DataTable tableSchema = GetTableSchema(entityName);

			if(CheckForUpdate(entityType, entityName, 1, 1) == false)
			{
				AddColumns(tableSchema, 1, 1);
			}
		}


		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			DataTable tableSchema = GetTableSchema(entityName);

			// Any change number other than 102 does nothing beyond preparing the state and filling
			// the routines table.
			if(changeNumber == 102)
			{
				// The change number is split back into its parts: 102 / 100 = 1 and 102 % 100 = 2,
				// giving version 1.2.
				if(CheckForUpdate(entityType, entityName, changeNumber/100, changeNumber%100) == false)
                    AddColumns(tableSchema, changeNumber/100, changeNumber%100);
			}
		}
		

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			switch(majorVersion * 100 + minorVersion)
			{
				case 101:
					if (SqlDbMgmt.TestColumnExists(tableSchema, "Description") == false)
					sql = "ALTER TABLE [dbo].[UpdateInformation] ADD Description [nvarchar](255) NOT NULL default ''";
					break;
				case 102:
					// This case has no existence check. It drops DF_UpdateInformation_timestamp
					// and adds it again with getUTCdate(), so it needs the constraint to exist
					// under that name, as CreateTable makes it.
					sql = @"ALTER TABLE [dbo].[UpdateInformation] DROP CONSTRAINT [DF_UpdateInformation_timestamp]
						ALTER TABLE [dbo].[UpdateInformation] ADD CONSTRAINT DF_UpdateInformation_timestamp DEFAULT getUTCdate() FOR timestamp
						";
					break;
			}
			if(string.IsNullOrEmpty(sql) == false)
			{
				ExecuteNonQuery(sql, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
        private void CreateTable(int majorVersion, int minorVersion)
		{
			// The timestamp and Computer columns get defaults, so inserts may leave them out. The
			// nonclustered index orders rows by timestamp.
			string sql = @"
					CREATE TABLE dbo.UpdateInformation
						(
						timestamp datetime NOT NULL,
						EventID int NULL,
						MasterCatalog nvarchar(255) NULL,
						MasterIdx int NULL,
						UpdateType int NOT NULL,
						Computer nvarchar(50) NOT NULL
						)  ON [PRIMARY]

					ALTER TABLE dbo.UpdateInformation ADD CONSTRAINT
						DF_UpdateInformation_timestamp DEFAULT getUTCdate() FOR timestamp

					ALTER TABLE dbo.UpdateInformation ADD CONSTRAINT
						DF_UpdateInformation_Computer DEFAULT '' FOR Computer
					CREATE NONCLUSTERED INDEX IX_UpdateTimestamp ON dbo.UpdateInformation
						(
						timestamp
						) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
				";
			ExecuteNonQuery(sql, "CreateTable");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}

}
