/*
 * Installs, at version 1.1, a stored procedure that returns idx, RunNumber and DispatchTime for
 * every live Activity row linked to a master call through MasterCatalog and MasterIdx. Execute
 * runs on any database and calls InstallRoutine only when CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetDuplicateRunData : SqlDbMgmt
    {
        string entityName = "GetDuplicateRunData";
        string entityType = "Procedure";

        public spGetDuplicateRunData()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // isPrimary is not consulted before installing.
            Prepare(conn, false);

            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 1))
            {
                InstallRoutine(1,1);
            }
        }

        //------------------------------
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            // Only prepares the connection and refreshes the routines table.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // Both keys must match, and only the live Activity table is searched; rows with a null
            // MasterCatalog or MasterIdx never match.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"					@fdNum as int,
					@eventNum as int
				as
				begin
					select idx, RunNumber, DispatchTime from Activity where MasterCatalog = @fdNum and MasterIdx = @eventNum
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
