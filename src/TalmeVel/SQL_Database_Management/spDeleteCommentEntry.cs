/*
 * Installs the DeleteCommentEntry procedure. Execute prepares the connection and routines table,
 * then calls InstallRoutine when CheckForUpdate for version 1.1 returns false. InstallRoutine
 * sends the body and records that version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spDeleteCommentEntry : SqlDbMgmt
    {
        private string entityName = "DeleteCommentEntry";
        private string entityType = "Procedure";

        public spDeleteCommentEntry() : base()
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
            // Deletes one comment by its own idx, then logs an UpdateInformation row citing the
            // event's run number; @eventID is used only to find that run number. If no Activity
            // row has that id, @runNumber stays NULL, and under the default null-concatenation
            // setting the description becomes NULL too.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@eventID int,
					@idx int,
					@computer as nvarchar(255)
				as
				begin
					begin transaction
					delete from Activity_DispatcherComments where idx = @idx
					declare @runNumber nvarchar(50)
					select @runNumber = RunNumber from Activity where idx = @eventID
					insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventID, 1, @computer, 'Deleted comment from ' + @runNumber)
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
