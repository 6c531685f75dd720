/*
 * Installs, at version 1.2, a stored procedure that lists members with a role above 1 as possible
 * dispatchers, with their idx and a name formatted as surname, comma, given name. Execute runs
 * regardless of isPrimary and calls InstallRoutine only when CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetDispatcherData : SqlDbMgmt
    {
        string entityName = "GetDispatcherData";
        string entityType = "Procedure";

        public spGetDispatcherData()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // No isPrimary check, so every database passed in gets the procedure.
            Prepare(conn, false);

            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                InstallRoutine(1,2);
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

            // Rows are sorted by surname and then by given name, so two members with the same
            // surname are ordered by given name.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"				as
				begin
					select idx, surname + ', ' + givenname as 'Dispatcher' from members where role > 1 order by surname, givenname
					-- select idx, Dispatcher from Dispatchers order by idx
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
