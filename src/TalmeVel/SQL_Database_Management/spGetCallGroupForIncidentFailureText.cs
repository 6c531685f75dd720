/*
 * Installs or alters a stored procedure that returns callGroup from IncidentFailureCodes rows
 * whose callTypeDescriptionText matches @callText with LIKE. Version 1.2 is checked and installed
 * only when Execute is called with isPrimary true.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
    internal class spGetCallGroupForIncidentFailureText : SqlDbMgmt
    {
        private string entityName = "GetCallGroupForIncidentFailureText";
        private string entityType = "Procedure";

        public spGetCallGroupForIncidentFailureText()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
				Prepare(conn, false);

				FillRoutinesTable(true);

				if (!CheckForUpdate(entityType, entityName, 1, 2))
					InstallRoutine(1, 2);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
			Prepare(conn, false);

			FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            var generateMethod = GetGenerateMethod(entityType, entityName);

            // @callText is nvarchar(50), so a longer argument is silently truncated. Without
            // wildcards the LIKE acts as an exact match, and every matching row is returned.
            var nonquery = generateMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@callText nvarchar(50)
				as
				begin
					select callGroup from IncidentFailureCodes where callTypeDescriptionText like @callText
				end ";

            ExecuteNonQuery(nonquery, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
