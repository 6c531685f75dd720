/*
 * Installs the CreatePositionRecord procedure on the primary connection only. Execute prepares the
 * connection and routines table, asks CheckForUpdate about version 1.1, and calls InstallRoutine
 * on false. InstallRoutine records the version after sending the body.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spCreatePositionRecord : SqlDbMgmt
    {
        private string entityName = "CreatePositionRecord";
        private string entityType = "Procedure";

        public spCreatePositionRecord() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            // Any non-primary connection returns at once, with no preparation.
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
            // Adds a row only when no existing location matches @location by LIKE. Repeated calls
            // for one location keep the first coordinates stored, and % or _ in @location widen
            // the match.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@location nvarchar(512),
					@Lat float,
					@Lng float
				as
				begin
					if (not exists(select * from PositionRecord where location like @location))
					begin
						begin transaction
						insert into PositionRecord(location, Lat, Lng) values (@location, @Lat, @Lng)
						commit
					end
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
