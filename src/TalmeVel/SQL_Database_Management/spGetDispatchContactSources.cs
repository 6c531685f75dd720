/*
 * Installs, at version 1.0 and only on the primary database, a parameterless stored procedure that
 * returns every row and column of DispatchContactSources. Execute prepares the connection, loads
 * the routines table and runs InstallRoutine only when CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetDispatchContactSources : SqlDbMgmt
    {
        string entityName = "GetDispatchContactSources";
        string entityType = "Procedure";

        public spGetDispatchContactSources()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // Every step, including Prepare, is skipped for a non-primary connection.
            if (isPrimary)
            {
                Prepare(conn, false);

                FillRoutinesTable(true);

                if (!CheckForUpdate(entityType, entityName, 1, 0))
                {
                    InstallRoutine(1,0);
                }
            }
        }

        //------------------------------
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            // This overload prepares the connection and reloads the routines table whatever
            // isPrimary is.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // select * means the result columns follow whatever the table holds at call time.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"				as
				begin
					select * from DispatchContactSources
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
