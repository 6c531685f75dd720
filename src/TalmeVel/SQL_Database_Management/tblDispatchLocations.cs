/*
 * Sets up the DispatchLocations table on the primary database during the two-argument Execute. It
 * creates the table at version 1.0 when it is missing, then applies change 101, which seeds a
 * default dispatch office. The versioned Execute only calls Prepare and FillRoutinesTable and
 * applies no change.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblDispatchLocations : SqlDbMgmt
	{
		string entityName = "DispatchLocations";
		string entityType = "Table";

		public tblDispatchLocations() : base()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn, false);

				if (!CheckTableExists(entityName))
				{
					// need to create the table
					CreateTable(1, 0);
				}

				// get the definition of the table so we can check individual columns
				GetTableSchema(entityName);

				// The value is fixed at 101, so the test below always passes and only
				// CheckForUpdate decides whether the seed runs.
				int changeNumber = 101;

				if (changeNumber == 101)
				{
					if (!CheckForUpdate(entityType, entityName, 1, 1))
					{
						PopulateDataSet(1, 1);
					}
				}
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("\r\n\t\t\t\tSET ANSI_NULLS ON\r\n\t\t\t\tSET QUOTED_IDENTIFIER ON\r\n\t\t\t\tCREATE TABLE [dbo].[DispatchLocations](\r\n\t\t\t\t\t[id] [int] IDENTITY(1,1) NOT NULL,\r\n\t\t\t\t\t[Location] [varchar](100) NOT NULL\r\n\t\t\t\t) ON [PRIMARY]\r\n\t\t\t\t");
			
			ExecuteNonQuery(sb.ToString(), "CreateTable");

			// MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(int majV, int minV)
		{
			string script = "";

			int changeNumber = (majV * 100) + minV;

			switch (changeNumber)
			{
				case 101:
					// This seeds only an empty table: if any location row exists, even one a user
					// added, no default is inserted, yet version 1.1 is still recorded.
					script = "if (not exists(select * from DispatchLocations))\r\n\t\t\t\t\t\t\t\t\t\t\t" +
                                        "insert into DispatchLocations (Location) values ('Primary Dispatch Office')";
					ExecuteNonQuery(script, "PopulateDataSet");
					break;
			}
			// MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
			SetVersionInfo(entityType, entityName, majV, minV);
		}
	}
}
