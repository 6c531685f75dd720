using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Installs the procedure that returns the enabled contacts of a single member.
    /// </summary>
    class spGetSingleUserContacts : SqlDbMgmt
    {
        private string entityName = "GetSingleUserContacts";
        private string entityType = "Procedure";

        public spGetSingleUserContacts() { }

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
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            /* don't want a DROP generated here */
            string sql = GetGenerateMethod(this.entityType, this.entityName);

            // Unlike GetRunNotificationEmail, this procedure does not check whether the member is
            // active or has notifications turned off. An unknown index returns an empty set.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@userIdx int
				as
				begin
					select contactRef, WantWx, WantMap from MemberContact where memberIdx = @userIdx and Enabled = 1
				end ";

            // The version is recorded only after the script succeeds.
            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
