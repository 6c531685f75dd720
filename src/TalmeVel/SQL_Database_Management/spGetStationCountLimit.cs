/*
 * Keeps the GetStationCountLimit stored procedure at version 1.0. The procedure returns the
 * station count limit held in SiteParameters. Execute checks and installs it on every connection,
 * primary or not. The changeNumber overload only prepares the connection and refills the routines
 * table.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetStationCountLimit : SqlDbMgmt
    {
        private string entityName = "GetStationCountLimit";
        private string entityType = "Procedure";

        public spGetStationCountLimit() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);

            /* check version */
            if (!CheckForUpdate(entityType, entityName, 1, 0)) { InstallRoutine(1, 0); }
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

            // The procedure converts the StationCountLimit ParmValue to int and falls back to 3
            // when no such row exists or its value is null. It returns one row with a single
            // unnamed column. For example, a missing parameter yields 3, and a stored '5' yields
            // 5.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					declare @countLimit int
	
					select @countLimit = CONVERT(int, ParmValue) from SiteParameters where ParmName = 'StationCountLimit'
					if (@countLimit is null)
						select @countLimit = 3;
					select @countLimit
				end
				 ";

            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
