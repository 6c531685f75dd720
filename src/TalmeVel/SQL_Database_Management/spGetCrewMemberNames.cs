/*
 * Installs, at version 1.0, a stored procedure that returns member names formatted as surname,
 * comma, given name. Execute runs on every database it is given and calls InstallRoutine only when
 * CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetCrewMemberNames : SqlDbMgmt
    {
        string entityName = "GetCrewMemberNames";
        string entityType = "Procedure";

        public spGetCrewMemberNames()
        {
            
        }

        /// <summary>
        /// There is no isPrimary check here, so the procedure is installed wherever this runs.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 0))
            {
                InstallRoutine(1,0);
            }
        }

        //------------------------------
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            // Only prepares the connection and reloads the routines table.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // The LIKE patterns have no wildcards, so they drop only the surnames 'Developer' and
            // 'Default', compared under the column's collation. A null surname or given name makes
            // the concatenated CrewName null.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"				as
				begin
					select surname + ', ' + givenname as 'CrewName' from Members where surname not like 'Developer' and Surname not like 'Default'
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
