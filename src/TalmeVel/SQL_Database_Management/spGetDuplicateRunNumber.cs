/*
 * Installs, at version 1.0, a stored procedure that returns only the RunNumber of each live
 * Activity row whose MasterCatalog and MasterIdx equal the given fdNum and event number. Execute
 * installs it on any database when CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetDuplicateRunNumber : SqlDbMgmt
    {
        string entityName = "GetDuplicateRunNumber";
        string entityType = "Procedure";

        public spGetDuplicateRunNumber()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // There is no isPrimary guard here.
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

            // This is the same lookup as the duplicate-run-data procedure but returns one column,
            // one row for each linked run.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"					@fdNum as int,
					@eventNum as int
				as
				begin
					select RunNumber from Activity where MasterCatalog = @fdNum and MasterIdx = @eventNum
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
