/*
 * Installs GetStationFenceList, a procedure that returns every StationGeoFence row for one station
 * in idx order, which is the order UpdateStationFenceList inserts points. Execute installs it at
 * version 1.0 when CheckForUpdate returns false, on primary and non-primary connections alike.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    class spGetStationFenceList : SqlDbMgmt
    {
        private string entityName = "GetStationFenceList";
        private string entityType = "Procedure";
        public spGetStationFenceList()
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
        /// <summary>
        /// Only prepares the connection and loads routine info; it never installs anything.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        /// <summary>
        /// The header comes from GetGenerateMethod followed by the type and bracketed name, then
        /// the parameter and body text.
        /// </summary>
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string command = GetGenerateMethod(entityType, entityName);
            command += " " + entityType + " [dbo].[" + entityName + "]";
            command += @"
					@stationNum as int
				as
				begin
					select * from StationGeoFence where StationNum = @stationNum order by idx
				end ";
            ExecuteNonQuery(command, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
