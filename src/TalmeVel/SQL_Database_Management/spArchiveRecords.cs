/*
 * Installs the ArchiveRecords procedure at version 1.1 on any database, primary or not, when
 * CheckForUpdate finds that version not recorded. The three-argument Execute only calls Prepare
 * and FillRoutinesTable and installs nothing.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
  internal class spArchiveRecords : SqlDbMgmt
  {
    private string entityName = "ArchiveRecords";
    private string entityType = "Procedure";

    public spArchiveRecords()
    { }

    public override void Execute(SqlConnection conn, bool isPrimary)
    {
      Prepare(conn, false);

      FillRoutinesTable(true);

      if (!CheckForUpdate(entityType, entityName, 1, 1))
        InstallRoutine(1, 1);
    }
    public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
    {
      Prepare(conn, false);

      FillRoutinesTable(true);
    }

    private void InstallRoutine(int majorVersion, int minorVersion)
    {
      string generateText = GetGenerateMethod(entityType, entityName);

      // The procedure moves each Activity older than @beforeDate into the Hist tables, together
      // with its comments, vehicles and patient info, one activity per transaction. The identity
      // lclIdx numbers the selected rows from 1, so three old activities give @ctr values 1, 2 and
      // 3. With none, max returns null and the loop does not run. Child rows are deleted before
      // their Activity row. An error rolls back only that activity, returns its message as a
      // result set and stops the loop by setting @ctr to @limit.
      string install = generateText + @" " + entityType + @" [dbo].[" + entityName + @"]
					@beforeDate varchar(50)

				as
				begin
					SET NOCOUNT ON

					-- declare @maxDate varchar(50)
					-- select @maxDate = '2017-01-01'

					declare @t1 table
					(
						lclIdx integer unique identity,
						idx integer
					)

					insert into @t1 select idx from Activity where ActivityAlarmTime < @beforeDate

					declare @ctr integer
					declare @limit integer
					declare @wrkIdx integer

					select @ctr = 0
					select @limit = max(lclIdx) from @t1
					while (@ctr < @limit)
					begin
						select @ctr = @ctr + 1
						BEGIN TRY
							BEGIN TRANSACTION
							select @wrkIdx = idx from @t1 where lclIdx = @ctr
							insert into HistActivity select * from Activity where idx = @wrkIdx
							insert into HistActivity_DispatcherComments select * from Activity_DispatcherComments where ActivityID = @wrkIdx
							insert into HistActivity_Vehicle select * from Activity_Vehicle where Activity = @wrkIdx
							insert into HistPatientInfo select * from PatientInfo where ActivityIdx = @wrkIdx

							delete from PatientInfo where ActivityIdx = @wrkIdx
							delete from Activity_Vehicle where Activity = @wrkIdx
							delete from Activity_DispatcherComments where ActivityID = @wrkIdx
							delete from Activity where idx = @wrkIdx

							COMMIT
							SELECT 'Success'
						END TRY
						BEGIN CATCH
							IF @@TRANCOUNT > 0
								ROLLBACK TRAN
							DECLARE @ErrorMessage NVARCHAR(4000) = ERROR_MESSAGE()
							DECLARE @ErrorSeverity INT = ERROR_SEVERITY()
							DECLARE @ErrorState INT = ERROR_STATE()

							-- Use RAISERROR inside the CATCH block to return error  
							-- information about the original error that caused  
							-- execution to jump to the CATCH block.  
							-- RAISERROR (@ErrorMessage, -- Message text.  
							--		   @ErrorSeverity, -- Severity.  
							--		   @ErrorState -- State.  
							--		   );
							SELECT @ErrorMessage
							select @ctr = @limit
						END CATCH
					end
				end
				";

      ExecuteNonQuery(install, @"InstallRoutine");

      SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
    }
  }  //  spArchiveRecords
}    //  namespace TalmeVel.SQL_Database_Management
