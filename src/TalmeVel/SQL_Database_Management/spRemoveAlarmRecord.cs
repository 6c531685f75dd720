/*
 * Installs version 1.2 of a procedure that deletes the ScheduledRunAlarms rows for one refRecord.
 * Execute prepares, fills the routines table and installs only when CheckForUpdate returns false;
 * the change-number overload stops after preparing.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spRemoveAlarmRecord : SqlDbMgmt
    {
        private string entityName = "RemoveAlarmRecord";
        private string entityType = "Procedure";

        public spRemoveAlarmRecord() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                InstallRoutine(1, 2);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMethod = GetGenerateMethod(entityType, entityName);

            // The delete runs in its own transaction and removes every row with that refRecord; if
            // none match, it deletes nothing and still commits.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@refRecord as int
				as
				begin
					begin transaction
					delete from ScheduledRunAlarms where refRecord = @refRecord
					commit
				end ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
