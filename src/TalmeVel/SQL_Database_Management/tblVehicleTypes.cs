/*
 * Builds and upgrades the VehicleTypes lookup table in steps keyed by major and minor version
 * numbers. The two-argument Execute prepares the connection and creates the table when it is
 * absent, recording it as 1.0. It then runs each later step in ascending order, and only when
 * CheckForUpdate returns false for that version; each step records its own version once done. The
 * three-argument Execute only prepares and refreshes stored routines.
 */
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class tblVehicleTypes : SqlDbMgmt
	{
		private string entityName = "VehicleTypes";
		private string entityType = "Table";

		public tblVehicleTypes()
		{
        }

		/// <summary>
		/// Always executed.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// Unlike the weather and zip code tables, this path ignores isPrimary and runs on
			// every connection.
			Prepare(conn,false);

			if (!CheckTableExists(entityName))
			{
                CreateTable(1, 0);
			}
            // The schema is read after any creation, so it reflects the table as it now stands.
            DataTable tableSchema = GetTableSchema(entityName);

            if (!CheckForUpdate(entityType, entityName, 1, 1))
            {
                AddColumns(tableSchema, 1, 1);
            }

            // Each data step is checked on its own, so a database already at 1.2 gets only the 1.3
            // and 1.4 rows.
            if (!CheckForUpdate(entityType, entityName, 1, 2))
			{
				PopulateDataSet(1, 2);
			}

            if (!CheckForUpdate(entityType, entityName, 1, 3))
            {
                PopulateDataSet(1, 3);
            }

            if (!CheckForUpdate(entityType, entityName, 1, 4))
            {
                PopulateDataSet(1, 4);
            }
		}

		/// <summary>
		/// Only executed if stored procedures need to be replaced in a datase.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn,false);
			this.FillRoutinesTable(true);
		}

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string queryText = "";


			if (!string.IsNullOrEmpty(queryText))
			{
				this.ExecuteNonQuery(queryText,"AddColumns");
				SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
			}
		}

		/// <summary>
		/// Creates the table with an identity key idx and a required VehicleType name, then records
		/// the given version, which is 1.0 when called from Execute.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string queryText = @"
				CREATE TABLE [dbo].[VehicleTypes](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[VehicleType] [nvarchar](50) NOT NULL,
				 CONSTRAINT [PK_VehicleTypes] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";

			this.ExecuteNonQuery(queryText,"CreateTable");
            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(int majV, int minV)
		{
			string queryText;

			// Folds the version into one number for the switch, e.g. major 1 and minor 3 give
			// 1*100+3 = 103, which inserts Police Car.
			int testCode = majV * 100 + minV;

			switch (testCode)
			{
				// Each insert is guarded by a NOT EXISTS test on the same name, so running the
				// step again adds no duplicate row; LIKE without wildcards compares against the
				// whole name.
				case 102:
					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Engine'))
								insert into VehicleTypes (VehicleType) values ('Engine')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Tender'))
								insert into VehicleTypes (VehicleType) values ('Tender')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Ladder'))
								insert into VehicleTypes (VehicleType) values ('Ladder')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Quint'))
								insert into VehicleTypes (VehicleType) values ('Quint')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Mini-Pumper'))
								insert into VehicleTypes (VehicleType) values ('Mini-Pumper')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Utility'))
								insert into VehicleTypes (VehicleType) values ('Utility')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Ambulance'))
								insert into VehicleTypes (VehicleType) values ('Ambulance')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Inspector Van'))
								insert into VehicleTypes (VehicleType) values ('Inspector Van')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Command'))
								insert into VehicleTypes (VehicleType) values ('Command')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Grass Rig'))
								insert into VehicleTypes (VehicleType) values ('Grass Rig')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Rescue Squad'))
								insert into VehicleTypes (VehicleType) values ('Rescue Squad')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");

					queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Boat'))
								insert into VehicleTypes (VehicleType) values ('Boat')";
					this.ExecuteNonQuery(queryText,"PopulateDataSet");
					break;

                // Later additions get their own version, so databases that already ran 1.2 receive
                // only the new name.
                case 103:
                    queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Police Car'))
								insert into VehicleTypes (VehicleType) values ('Police Car')";
                    this.ExecuteNonQuery(queryText, "PopulateDataSet");
                    break;

                case 104:
                    queryText = @"if (not exists (select * from VehicleTypes where VehicleType like 'Helicopter'))
								insert into VehicleTypes (VehicleType) values ('Helicopter')";
                    this.ExecuteNonQuery(queryText, "PopulateDataSet");
                    break;

			}

            // Runs after the switch whatever the code, so a version with no matching case is still
            // recorded even though it inserts nothing.
            SetVersionInfo(this.entityType, this.entityName, majV, minV);
		}
	}

}
