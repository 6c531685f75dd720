using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Installs the procedure that returns the sound list ordered by idx.
    /// </summary>
    class spGetSoundData : SqlDbMgmt
    {
        private string entityName = "GetSoundData";
        private string entityType = "Procedure";

        public spGetSoundData() { }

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

            // Ordering by idx keeps the list stable wherever callers rely on its position.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					select * from SoundList order by idx
				end ";

            // The version is recorded only after a successful install.
            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
