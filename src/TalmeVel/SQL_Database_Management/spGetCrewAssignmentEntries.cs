/*
 * Installs, at version 1.1 and only on the primary database, a parameterless stored procedure that
 * returns every CrewAssignments row with its idx and four crew-member and fdNum pairs. Execute
 * prepares the connection, loads the routines table and runs InstallRoutine only when
 * CheckForUpdate returns false for that version.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetCrewAssignmentEntries : SqlDbMgmt
    {
        string entityName = "GetCrewAssignmentEntries";
        string entityType = "Procedure";

        public spGetCrewAssignmentEntries()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // Nothing is prepared or installed when the connection is not the primary.
            if (isPrimary)
            {
                Prepare(conn, false);

                FillRoutinesTable(true);

                if (!CheckForUpdate(entityType, entityName, 1, 1))
                {
                    InstallRoutine(1,1);
                }
            }
        }

        //------------------------------
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            // Only prepares the connection and refreshes the routines table; the procedure is
            // never installed through this overload.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // Each row carries four fixed crew slots, each paired with its own fdNum column. The
            // query has no filter, so every assignment row is returned.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"				as
				begin
					select  idx,
							crewMember1, fdNum1, 
							crewMember2, fdNum2, 
							crewMember3, fdNum3, 
							crewMember4, fdNum4 
					from CrewAssignments
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
