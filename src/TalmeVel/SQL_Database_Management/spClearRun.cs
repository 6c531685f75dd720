/*
 * Installs the ClearRun procedure, which removes one event and its dependent rows. Execute
 * prepares the connection and routines table, then calls InstallRoutine when CheckForUpdate for
 * version 1.1 returns false. InstallRoutine then records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spClearRun : SqlDbMgmt
    {
        private string entityName = "ClearRun";
        private string entityType = "Procedure";

        public spClearRun() : base()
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
            // Deletes the event's dispatcher comments, then its vehicle rows, then the Activity
            // row, checking @@ERROR after each delete. Any nonzero error jumps to fail, rolls the
            // transaction back and returns 1. Otherwise the procedure commits and returns 0.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@eventID int
				as
				begin
					begin transaction
					delete from Activity_DispatcherComments where ActivityID = @eventID
					if @@ERROR <> 0 goto fail
					delete from Activity_Vehicle where Activity = @eventID
					if @@ERROR <> 0 goto fail
					delete from Activity where idx = @eventID
					if @@ERROR <> 0 goto fail
					commit transaction
					return 0
				fail:
					rollback transaction
					return 1
				end
				 ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
