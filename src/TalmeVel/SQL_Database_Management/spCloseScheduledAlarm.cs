/*
 * Installs the CloseScheduledAlarm procedure. Execute prepares the connection and routines table
 * and runs InstallRoutine when CheckForUpdate for version 1.1 returns false. InstallRoutine sends
 * the body and records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spCloseScheduledAlarm : SqlDbMgmt
    {
        private string entityName = "CloseScheduledAlarm";
        private string entityType = "Procedure";

        public spCloseScheduledAlarm() : base()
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
            // Sets closed = 1 on one ScheduledRunAlarms row chosen by idx; an unknown idx updates
            // nothing. Closed rows can later be removed by CleanOutScheduledAlarms once their
            // alarmTime is before the kill time.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int
				as
				begin
					begin transaction
					update ScheduledRunAlarms set closed = 1 where idx = @idx
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
