/*
 * Installs version 1.3 of a procedure that deletes one Rolodex row by idx. Execute works only on
 * the primary connection and installs only when CheckForUpdate returns false; the change-number
 * overload only prepares.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spRoloDeleteDepartment : SqlDbMgmt
    {
        private string entityName = "RoloDeleteDepartment";
        private string entityType = "Procedure";

        public spRoloDeleteDepartment() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 3))
                {
                    InstallRoutine(1, 3);
                }
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMethod = GetGenerateMethod(entityType, entityName);

            // Deletes just the row with that idx; rows whose masterIdx points at it are left in
            // place. spRoloDeletePrimary is the variant that also removes those rows.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@idx int
				as
				begin
					begin transaction
					delete from Rolodex where idx = @idx
					commit
				end
				 ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
