/*
 * Creates the VehicleContextMenuItems table, which pairs menu text with the text it generates, and
 * records version 1.0 for it. Execute does this on any call when the table is missing and then
 * reads the schema. The change-number overload ignores its number and only prepares the base state
 * and fills the routines table.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;



namespace TalmeVel.SQL_Database_Management
{
	internal class tblVehicleContextMenuItems : SqlDbMgmt
	{
		private string entityName = "VehicleContextMenuItems";
		private string entityType = "Table";
        

		public tblVehicleContextMenuItems() : base()
		{
		}
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			// The CREATE runs only when the table is missing, so repeated calls leave an existing
			// table and its rows untouched.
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
		}

		

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			int VersionKey = majorVersion * 100 + minorVersion;
			switch(VersionKey)
			{
					
			}
			if(string.IsNullOrEmpty(sql) == false)
			{
				ExecuteNonQuery(sql, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
		private void CreateTable(int majorVersion, int minorVersion)
		{
			// The identity column idx is the clustered primary key; both text columns are NOT
			// NULL, so every row needs a menu text and a text to generate.
			string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[VehicleContextMenuItems](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[MenuText] [nvarchar](50) NOT NULL,
					[TextToGenerate] [nvarchar](100) NOT NULL,
				 CONSTRAINT [PK_VehicleContextMenuItems] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
			ExecuteNonQuery(sql, "CreateTable");

			// The version is recorded only after the CREATE statement has run.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}

}
