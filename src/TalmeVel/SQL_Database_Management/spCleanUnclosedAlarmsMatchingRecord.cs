/*
 * Installs the CleanUnclosedAlarmsMatchingRecord procedure. Execute prepares the connection and
 * routines table, then asks CheckForUpdate about version 1.1. If that returns false,
 * InstallRoutine sends the body and records the same version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spCleanUnclosedAlarmsMatchingRecord : SqlDbMgmt
    {
        private string entityName = "CleanUnclosedAlarmsMatchingRecord";
        private string entityType = "Procedure";

        public spCleanUnclosedAlarmsMatchingRecord() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);

            if (this.CheckForUpdate(entityType, entityName, 1, 1) == false)
            {
                InstallRoutine(1, 1);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string drop = GetGenerateMethod(entityType, entityName);
            // Unlike CleanOutScheduledAlarms, this removes only open (closed = 0)
            // ScheduledRunAlarms whose refRecord equals @recordIdx. Closed alarms for that record
            // are kept.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@recordIdx as int
				as
				begin
					begin transaction
					delete from ScheduledRunAlarms where closed = 0 and refRecord = @recordIdx
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
