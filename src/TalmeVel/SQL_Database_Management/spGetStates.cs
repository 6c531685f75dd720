using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Installs the procedure that returns the states and territories reference table.
    /// </summary>
    class spGetStates : SqlDbMgmt
    {
        private string entityName = "GetStates";
        private string entityType = "Procedure";

        public spGetStates() { }

        /// <summary>
        /// Only a primary database gets this procedure installed; for a secondary one the call does
        /// nothing.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);

                /* check version */
                if (!CheckForUpdate(entityType, entityName, 1, 0)) { InstallRoutine(1, 0); }
            }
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

            // The table is returned in full and in no guaranteed order.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					select * from InData_StatesTerritories
				end ";

            // The version is recorded only after the script succeeds.
            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
