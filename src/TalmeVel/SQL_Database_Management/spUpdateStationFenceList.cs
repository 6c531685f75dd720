/*
 * Installs UpdateStationFenceList, the write side of a station's geofence: one call clears a
 * station's points, and later calls append points one at a time. It installs version 1.0 on any
 * connection when CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateStationFenceList : SqlDbMgmt
    {
        private string entityName = "UpdateStationFenceList";
        private string entityType = "Procedure";
        public spUpdateStationFenceList()
        {
        }
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 0))
            {
                InstallRoutine(1, 0);
            }
        }
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string command = GetGenerateMethod(entityType, entityName);
            command += " " + entityType + " [dbo].[" + entityName + "]";
            // A @pointNum of 0 deletes all points for the station and inserts nothing. Any other
            // value inserts @lat and @lng, but @pointNum itself is not stored, so point order
            // relies on insertion order through idx, which GetStationFenceList sorts by.
            // Coordinates are kept as text.
            command += @"
					@stationNum as int,
					@pointNum as int,
					@lat as nvarchar(50),
					@lng as nvarchar(50)
				as
				BEGIN
					begin transaction

					if (@pointNum = 0)
					begin
						Delete from StationGeoFence where StationNum = @stationNum
					end
					else
					begin
						Insert into StationGeoFence (StationNum, Lat, Lng) values (@stationNum, @lat, @lng)
					end
					commit
				END
				 ";
            ExecuteNonQuery(command, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
