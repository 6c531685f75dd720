/*
 * Installs version 1.0 of a parameterless procedure that returns every row of ZipCodes. Execute
 * does nothing unless isPrimary is true; on the primary it prepares, fills the routines table and
 * installs only when CheckForUpdate returns false.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spReadZipData : SqlDbMgmt
    {
        private string entityName = "ReadZipData";
        private string entityType = "Procedure";

        public spReadZipData() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // On a non-primary connection this overload returns without even preparing, so the
            // procedure is neither checked nor installed there.
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 0))
                {
                    InstallRoutine(1, 0);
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

            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	as
				begin
					select * from ZipCodes
				end ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
