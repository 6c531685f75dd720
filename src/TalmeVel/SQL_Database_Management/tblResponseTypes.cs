/*
 * Creates and versions the ResponseTypes table through SqlDbMgmt helpers, in the same order on
 * every call to the two-argument Execute, whatever isPrimary is. It calls Prepare, creates the
 * table at 1.0 if missing, reads its schema for the 1.1 column step, and seeds nine response types
 * at 1.2. The 1.1 and 1.2 steps each run only when CheckForUpdate returns false for their version.
 * Each step encodes its version as major*100+minor to choose its SQL.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class tblResponseTypes : SqlDbMgmt
	{
		string entityName = "ResponseTypes";
		string entityType = "Table";

		public tblResponseTypes()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			if (!CheckTableExists(entityName))
			{
				CreateTable(1, 0);
			}

			// The schema is read after any create, so AddColumns receives the table's current
			// columns.
			DataTable tableSchema = GetTableSchema(entityName);

			if (!CheckForUpdate(entityType, entityName, 1, 1))
			{
				// AddColumns has no case for 101, so it runs nothing and stamps no 1.1 version.
				AddColumns(tableSchema, 1, 1);
			}

			if (!CheckForUpdate(entityType, entityName, 1, 2))
			{
				PopulateDataSet(1, 2);
			}

			return;
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			return;
		}

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			var version = majorVersion * 100 + minorVersion;

			switch (version)
			{
				default:
					break;
			}

			if (!String.IsNullOrEmpty(sql))
			{
				ExecuteNonQuery(sql, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			// Unlike IncidentFailureCodes, the clustered primary key on idx is part of CREATE
			// TABLE, so the table has its key from 1.0.
			string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[ResponseTypes](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[DisplayOrder] [int] NOT NULL,
					[TypeName] [nvarchar](50) NOT NULL,
				 CONSTRAINT [PK_ResponseTypes] PRIMARY KEY CLUSTERED 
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
			string sql = null;
			int version = majV * 100 + minV;
			switch (version)
			{
				// Reached from Execute's (1, 2): 1*100+2 = 102.
				case 102:
					// Each name is inserted only when no row matches it, and LIKE with no
					// wildcards acts as an equality match under the column's collation, so
					// rerunning this case adds nothing for names already present; DisplayOrder
					// runs 1 to 9 in the order of the statements.
					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'Police'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (1, 'Police')";
					ExecuteNonQuery(sql, "PopulateDataSet");

					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'County'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (2, 'County')";
					ExecuteNonQuery(sql, "PopulateDataSet");

					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'State'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (3, 'State')";
					ExecuteNonQuery(sql, "PopulateDataSet");

					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'Electric'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (4, 'Electric')";
					ExecuteNonQuery(sql, "PopulateDataSet");

					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'Gas'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (5, 'Gas')";
					ExecuteNonQuery(sql, "PopulateDataSet");

					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'Water'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (6, 'Water')";
					ExecuteNonQuery(sql, "PopulateDataSet");

					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'Other'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (7, 'Other')";
					ExecuteNonQuery(sql, "PopulateDataSet");

					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'Chaplain'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (8, 'Chaplain')";
					ExecuteNonQuery(sql, "PopulateDataSet");

					sql = @"if (not exists(select * from ResponseTypes where TypeName like 'Helicopter'))
								insert into ResponseTypes (DisplayOrder, TypeName) values (9, 'Helicopter')";
					ExecuteNonQuery(sql, "PopulateDataSet");
					break;

				default:
					break;
			}
			// Stamped as 1.2 after all nine statements.
			SetVersionInfo(entityType, entityName, majV, minV);
		}
	}
}
