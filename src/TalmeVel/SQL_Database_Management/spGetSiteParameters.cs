using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Installs the procedure that returns every SiteParameters row.
    /// </summary>
    class spGetSiteParameters : SqlDbMgmt
    {
        private string entityName = "GetSiteParameters";
        private string entityType = "Procedure";

        public spGetSiteParameters() { }

        /// <summary>
        /// This runs for both primary and secondary databases. Install or upgrade happens only when
        /// the recorded version is older than 1.0.
        /// </summary>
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

            // The procedure takes no parameters and has no filter, so callers look up the entries
            // they need by name.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					select * from SiteParameters
				end ";

            // The version is recorded only after the script succeeds.
            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
