/*
 * Installs version 1.3 of a procedure that deletes a Rolodex primary entry together with its
 * departments. Execute acts only when isPrimary is true and installs only when CheckForUpdate
 * returns false, and InstallRoutine records the version after running the script.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spRoloDeletePrimary : SqlDbMgmt
    {
        private string entityName = "RoloDeletePrimary";
        private string entityType = "Procedure";

        public spRoloDeletePrimary() { }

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

            // Departments pointing at @idx through masterIdx go first, then the primary row
            // itself, both in one transaction; for idx 5 with two departments, three rows are
            // removed.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@idx int
				as
				begin
					begin transaction
					delete from Rolodex where masterIdx = @idx
					delete from Rolodex where idx = @idx
					commit
				end
				 ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
