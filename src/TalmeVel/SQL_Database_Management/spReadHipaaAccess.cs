/*
 * Installs version 1.0 of a procedure that searches HipaaAccess by recordTitle. After preparing
 * and filling the routines table, Execute installs it only when CheckForUpdate returns false, and
 * InstallRoutine then records the version.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spReadHipaaAccess : SqlDbMgmt
    {
        private string entityName = "ReadHipaaAccess";
        private string entityType = "Procedure";

        public spReadHipaaAccess() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 0))
            {
                InstallRoutine(1, 0);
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

            // The search text is trimmed and then matched with LIKE, so callers supply any
            // wildcards: '  Smith% ' becomes 'Smith%' and matches titles that start with Smith,
            // while 'Smith' alone matches only that exact title.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@search as nvarchar(255)
				as
				begin
					select @search = LTRIM(RTRIM(@search))
					select * from HipaaAccess where recordTitle like @search
				end ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
