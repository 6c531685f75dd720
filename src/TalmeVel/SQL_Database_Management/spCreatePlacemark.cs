/*
 * Installs the CreatePlacemark procedure on the primary connection only. There, Execute prepares
 * the connection and routines table and calls InstallRoutine when CheckForUpdate for version 1.1
 * returns false. InstallRoutine then records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spCreatePlacemark : SqlDbMgmt
    {
        private string entityName = "CreatePlacemark";
        private string entityType = "Procedure";

        public spCreatePlacemark() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            // Non-primary connections skip preparation and installation entirely.
            if (isPrimary == true)
            {
                this.Prepare(conn, false);
                this.FillRoutinesTable(true);

                if (this.CheckForUpdate(entityType, entityName, 1, 1) == false)
                {
                    InstallRoutine(1, 1);
                }
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string drop = GetGenerateMethod(entityType, entityName);
            // Inserts a placemark only when no row has exactly the same Lat and Lng. A second call
            // with the same coordinates but a different address adds nothing. The existence check
            // runs before the transaction starts.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@Address nvarchar(2048),
					@Lat float,
					@Lng float
				as
				begin
					if (not exists(select * from Placemark where Lat = @Lat and Lng = @Lng))
					begin
						begin transaction
						insert into Placemark(Address, Lat, Lng) values (@Address, @Lat, @Lng)
						commit
					end
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
