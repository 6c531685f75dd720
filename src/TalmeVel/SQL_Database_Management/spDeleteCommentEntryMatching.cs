/*
 * Installs the DeleteCommentEntryMatching procedure. Execute prepares the connection and routines
 * table and runs InstallRoutine when CheckForUpdate for version 1.1 returns false. InstallRoutine
 * then records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spDeleteCommentEntryMatching : SqlDbMgmt
    {
        private string entityName = "DeleteCommentEntryMatching";
        private string entityType = "Procedure";

        public spDeleteCommentEntryMatching() : base()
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
            // Removes every comment on @eventID whose text matches @comment by LIKE, so one call
            // can delete several rows, and % or _ in @comment broaden the match. The log row is
            // written even when nothing matched. Its description uses the event's run number,
            // which is NULL if the event does not exist.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@eventID int,
					@comment nvarchar(max),
					@computer as nvarchar(255)
				as
				begin
					begin transaction
					delete from Activity_DispatcherComments where ActivityID = @eventID and Comment like @comment
					declare @runNumber nvarchar(50)
					select @runNumber = RunNumber from Activity where idx = @eventID
					insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventID, 1, @computer, 'Deleted comment(s) from ' + @runNumber)
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
