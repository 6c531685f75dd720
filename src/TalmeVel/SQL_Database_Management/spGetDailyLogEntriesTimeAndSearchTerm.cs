/*
 * Installs, at version 1.0 and only on the primary database, a stored procedure that returns
 * DailyLogs entries in a time window, optionally narrowed by a search term on Issue. Execute calls
 * InstallRoutine only when CheckForUpdate returns false, and InstallRoutine records the version
 * after running the text.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;

namespace TalmeVel.SQL_Database_Management
{
    class spGetDailyLogEntriesTimeAndSearchTerm : SqlDbMgmt
    {
        string entityName = "GetDailyLogEntriesTimeAndSearchTerm";
        string entityType = "Procedure";

        public spGetDailyLogEntriesTimeAndSearchTerm()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // Non-primary databases get neither the version check nor the install.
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
            // Only prepares the connection and refreshes the routines table.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // The term is trimmed first, so a term made only of spaces counts as empty and returns
            // every entry in the window. Otherwise Issue is compared with LIKE and no % is added
            // here: 'pump' matches only an Issue equal to 'pump', while '%pump%' matches any Issue
            // containing it. BETWEEN includes both ends of the window.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"					@fdNum as int,
					@start as DateTime,
					@end as DateTime,
					@term as nvarchar(2048)
				as
				begin
				select @term = LTRIM(RTRIM(@term))
				if (len(@term) = 0)
					select idx, timestamp, UserName, Computer, Issue, @fdNum as 'fdNum' from DailyLogs where timestamp between @start and @end order by timestamp desc
				else
					select idx, timestamp, UserName, Computer, Issue, @fdNum as 'fdNum' from DailyLogs where (timestamp between @start and @end) and (Issue like @term) order by timestamp desc
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
