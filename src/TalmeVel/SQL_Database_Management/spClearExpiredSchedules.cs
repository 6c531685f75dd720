/*
 * Installs the ClearExpiredSchedules procedure, which deletes ScheduledCalls rows whose end has
 * passed. Execute prepares the connection and routines table and calls InstallRoutine when
 * CheckForUpdate for version 1.3 returns false. InstallRoutine sends the body and records the
 * version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spClearExpiredSchedules : SqlDbMgmt
    {
        private string entityName = "ClearExpiredSchedules";
        private string entityType = "Procedure";

        public spClearExpiredSchedules() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);

            // Reinstalls only when the stored version is not 1.3.
            if (this.CheckForUpdate(entityType, entityName, 1, 3) == false)
            {
                InstallRoutine(1, 3);
            }
        }

        /// <summary>
        /// This overload prepares the connection and fills the routines table but never checks or
        /// installs the procedure.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string drop = GetGenerateMethod(entityType, entityName);
            // With @recIdx given, only that ScheduledCalls row is copied into @calls; left NULL,
            // all rows are copied. The identity column numbers the copies 1 to n, so the loop
            // steps @ctr up to MAX(idx). With no rows, @limit is NULL and the loop is skipped.
            // Each row's dates get its TimeOfDay added, and a RunOnce row's end becomes its start.
            // For example, EndDate 1 March with TimeOfDay 08:00 gives an end of 08:00 on 1 March,
            // which is marked for deletion once now is later.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@recIdx int = NULL
				as
				begin
					begin transaction
					declare @calls table
					(
						idx int identity,
						origIdx int,
						startDate DateTime,
						endDate DateTime,
						TimeOfDay Time,
						RunOnce bit,
						shouldDelete bit
					)
					if (@recIdx is not null)
						insert into @calls (origIdx, startDate, endDate, TimeOfDay, RunOnce, shouldDelete) select idx, StartDate, EndDate, TimeOfDay, RunOnce, 0 from ScheduledCalls where idx = @recIdx
					else
						insert into @calls (origIdx, startDate, endDate, TimeOfDay, RunOnce, shouldDelete) select idx, StartDate, EndDate, TimeOfDay, RunOnce, 0 from ScheduledCalls

					declare @ctr int
					declare @limit int
					select @limit = MAX(idx) from @calls
					select @ctr = 0
					declare @curDate DateTime
					select @curDate = GETDATE()
	
					while (@ctr < @limit)
					BEGIN
						select @ctr = @ctr + 1
						declare @endDate DateTime
						declare @startDate DateTime
						declare @time Time
						declare @runOnce bit
						select @endDate = endDate, @startDate = startdate, @time = timeofday, @runOnce = RunOnce from @calls where idx = @ctr
						select @startDate = @startDate + cast(@time as DateTime)
						select @endDate = @endDate + cast(@time as DateTime)
						if (@runOnce = 1)
							select @endDate = @startDate
						update @calls set startDate = @startDate, endDate = @endDate where idx = @ctr
						if (@endDate < @curDate)
							update @calls set shouldDelete = 1 where idx = @ctr
					END

					delete from ScheduledCalls where idx in (select origIdx from @calls where shouldDelete = 1)
					commit
					end ";

            // The body is sent before the version is recorded.
            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
