/*
 * Installs a stored procedure that returns all Activity_DispatcherComments rows for one activity
 * ID, sorted by idx. Execute prepares the connection and fills the routines table, then installs
 * version 1.0 only when CheckForUpdate returns false. After the script runs, InstallRoutine
 * records that version.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spReadComments : SqlDbMgmt
    {
        private string entityName = "ReadComments";
        private string entityType = "Procedure";

        public spReadComments() { }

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
        /// Prepares and fills the routines table but never installs, so a change-number pass leaves
        /// the procedure as it is.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMethod = GetGenerateMethod(entityType, entityName);

            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@eventID int
				as
				begin
					select * from Activity_DispatcherComments where ActivityID = @eventID order by idx
				end ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
