/*
 * Installs, at version 1.0 and only on the primary database, a stored procedure that returns the
 * newest entries from DailyLogs. Execute prepares the connection, loads the routines table, and
 * calls InstallRoutine only when CheckForUpdate returns false. InstallRoutine runs the text and
 * then records the version.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;

namespace TalmeVel.SQL_Database_Management
{
    class spGetDailyLogEntries : SqlDbMgmt
    {
        string entityName = "GetDailyLogEntries";
        string entityType = "Procedure";

        public spGetDailyLogEntries()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // When the connection is not the primary, the whole check and install are skipped.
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
            // Only prepares the connection and reloads the routines table.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // The procedure returns at most 100 rows, newest timestamp first, and copies @fdNum
            // into an fdNum column on every row.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"					@fdNum as int,
					@start as DateTime,
					@end as DateTime
				as
				begin
					select top(100) idx, timestamp, UserName, Computer, Issue, @fdNum as 'fdNum' from DailyLogs order by timestamp desc
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
