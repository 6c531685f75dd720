using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetStationList : SqlDbMgmt
    {
        private string entityName = "GetStationList";
        private string entityType = "Procedure";

        public spGetStationList() { }

        /// <summary>
        /// Install or upgrade runs only when the recorded version is older than 1.1.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);

            /* check version */
            if (!CheckForUpdate(entityType, entityName, 1, 1)) { InstallRoutine(1, 1); }
        }

        /*
         * This should only be called for Secondary databases that
         * may be getting updated after the primary has been upgraded. 
         */
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            /* don't want a DROP generated here */
            string sql = GetGenerateMethod(this.entityType, this.entityName);

            // A limit of 0 returns no rows, and ordering by idx decides which stations fall within
            // the limit.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@limit as int
				as
				begin
					select top(@limit) * from StationList order by idx
				end ";

            // The version is recorded only after the script succeeds.
            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }
    }
}
