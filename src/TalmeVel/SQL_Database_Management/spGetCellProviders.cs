/*
 * Installs, at version 1.0 and only on the primary database, a stored procedure that returns every
 * CellProviders row ordered by ProviderName. Execute checks the installed version through
 * CheckForUpdate and calls InstallRoutine only when that returns false.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetCellProviders : SqlDbMgmt
    {
        string entityName = "GetCellProviders";
        string entityType = "Procedure";

        public spGetCellProviders()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // Non-primary databases are skipped entirely, including the Prepare step.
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
            // This overload runs whatever isPrimary is, and only prepares the connection and
            // reloads the routines table.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // The procedure takes no parameters, so the verb and name are followed directly by the
            // body.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"				as
				begin
					select * from CellProviders order by ProviderName
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
