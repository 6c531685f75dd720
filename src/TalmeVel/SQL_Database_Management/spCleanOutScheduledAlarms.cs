/*
 * Installs the CleanOutScheduledAlarms procedure. Execute prepares the connection and routines
 * table, then calls InstallRoutine when CheckForUpdate for version 1.1 returns false.
 * InstallRoutine sends the text and records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spCleanOutScheduledAlarms : SqlDbMgmt
    {
        private string entityName = "CleanOutScheduledAlarms";
        private string entityType = "Procedure";

        public spCleanOutScheduledAlarms() : base()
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
            // Removes only alarms already marked closed whose alarmTime is earlier than the
            // caller's @killTime. Open alarms stay, however old they are.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@killTime as DateTime
				as
				begin
					begin transaction
					delete from ScheduledRunAlarms where closed = 1 and alarmTime < @killTime
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
