/*
 * Installs, or replaces when out of date, a SQL Server stored procedure that lists trauma-related
 * calls whose alarm time falls in a given range. Execute hands the connection to the base class,
 * loads the routines table, and asks CheckForUpdate about version 1.6. Only when that returns
 * false does InstallRoutine run. InstallRoutine puts the verb from GetGenerateMethod in front of
 * the procedure text, executes it, and calls SetVersionInfo only after ExecuteNonQuery returns.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Diagnostics;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Takes its connection handling, routine lookup and version bookkeeping from SqlDbMgmt; this
	/// class supplies only the procedure's name, type, text and version.
	/// </summary>
	class spGetTraumaCallInfo : SqlDbMgmt
	{
		#region Entity Info

		/// <summary>
		/// Used as the [dbo] procedure name in the generated SQL and as the key passed to
		/// GetGenerateMethod, CheckForUpdate and SetVersionInfo, so every use must agree.
		/// </summary>
		private string entityName = "GetTraumaCallInfo";
		private string entityType = "Procedure";

		#endregion Entity Info

		public spGetTraumaCallInfo() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// The isPrimary argument is ignored here; false is always passed to Prepare.
			Prepare(conn, false);

			// Fill the t_Routines table with the list of known routines installed on a ESS Server
			FillRoutinesTable(true);

			// With major/minor version numbers and the name and routine type, check for an update
			if (!CheckForUpdate(entityType, entityName, 1, 6))
			{
				// Keep this pair equal to the one passed to CheckForUpdate above, because
				// SetVersionInfo records whatever version InstallRoutine receives.
				InstallRoutine(1, 6);
			}
		}

		/// <summary>
		/// This overload does nothing for any change number; the procedure's text changes only
		/// through the version check in the other Execute.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			// Nothing to change since the initial change.
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// p is the statement's leading verb, chosen by the base class from the type and name,
			// so the batch reads p followed by "Procedure [dbo].[GetTraumaCallInfo]" and the
			// parameter list.
			string p = GetGenerateMethod(entityType, entityName);
			// Candidate rows are gathered into @t1 from the Activity tables when @showArchives is
			// 0 and from the Hist tables otherwise. Every activity in the inclusive @start..@end
			// window is inserted and then flagged if its type is TRAUMA. Activities with a vehicle
			// ID or alias starting with 'trauma', or a patient subtype starting with 'trauma', are
			// added already flagged. Unflagged rows are deleted, and GROUP BY over every output
			// column folds repeats: a TRAUMA-type call with two trauma vehicles gives three rows
			// but one result. fdNum falls back to @fdNum only where MasterCatalog is null.
			string sql1 = p + " " + entityType + " [dbo].[" + entityName + "]"+ @"
					@fdNum as nvarchar(10),
					@start as DateTime,
					@end as DateTime,
					@showArchives as int
				as
				begin
					declare @traumaActivityType int
					select @traumaActivityType = idx from ActivityTypes where abbr like 'TRAUMA'
					declare @t1 table
					(
						ctr int identity,
						fdNum nvarchar(50),
						RunNumber nvarchar(50),
						ActivityType int,
						ActivityAddress nvarchar(200),
						ActivityAlarmTime DateTime,
						ActivityIdx integer,
						MasterCatalog nvarchar(255),
						MasterIdx int,
						wantThisOne bit,
						DispatchLocation int,
                        DispatchTime DateTime
					)

					IF (@showArchives = 0)
					BEGIN
						-------------------------------------------------------------------------------
						insert into @t1 
							(RunNumber, ActivityType, MasterCatalog, MasterIdx, fdNum, 
								ActivityAddress, ActivityAlarmTime, ActivityIdx, DispatchLocation, DispatchTime)
							select
								b.RunNumber,
								b.ActivityType,
								b.MasterCatalog,
								b.MasterIdx,
								coalesce(masterCatalog, @fdNum),
								b.ActivityAddress,
								b.ActivityAlarmTime,
								b.idx,
								b.DispatchLocation,
                                b.DispatchTime
							from Activity b
							where (b.activityAlarmTime between @start and @end)

						update @t1 set wantThisOne = 1 where activityType = @traumaActivityType
						-------------------------------------------------------------------------------
						insert into @t1 
							(RunNumber, ActivityType, MasterCatalog, MasterIdx, fdNum, 
								ActivityAddress, ActivityAlarmTime, ActivityIdx, WantThisOne, DispatchLocation, DispatchTime)
							select
								b.RunNumber,
								b.ActivityType,
								b.MasterCatalog,
								b.MasterIdx,
								coalesce(masterCatalog, @fdNum),
								b.ActivityAddress,
								b.ActivityAlarmTime,
								b.idx, 
								1,
								b.DispatchLocation,
                                b.DispatchTime
							from ((Activity b join Activity_Vehicle c on b.idx = c.Activity) join Vehicles d on c.VehicleID = d.idx)
							where 
								(b.activityAlarmTime between @start and @end) and
								((d.VehicleID like 'trauma%') or (c.Alias like 'trauma%'))
						-------------------------------------------------------------------------------
						insert into @t1 
							(RunNumber, ActivityType, MasterCatalog, MasterIdx, fdNum, 
								ActivityAddress, ActivityAlarmTime, ActivityIdx, WantThisOne, DispatchLocation, DispatchTime)
							select
								b.RunNumber,
								b.ActivityType,
								b.MasterCatalog,
								b.MasterIdx,
								coalesce(masterCatalog, @fdNum),
								b.ActivityAddress,
								b.ActivityAlarmTime,
								b.idx, 
								1,
								b.DispatchLocation,
                                b.DispatchTime
							from (Activity b join PatientInfo c on b.idx = c.ActivityIdx)
							where 
								(b.activityAlarmTime between @start and @end) and
								(c.ptSubType like 'trauma%')
						-------------------------------------------------------------------------------
					END
					ELSE
					BEGIN
						-------------------------------------------------------------------------------
						insert into @t1 
							(RunNumber, ActivityType, MasterCatalog, MasterIdx, fdNum, 
								ActivityAddress, ActivityAlarmTime, ActivityIdx, DispatchLocation, DispatchTime)
							select
								b.RunNumber,
								b.ActivityType,
								b.MasterCatalog,
								b.MasterIdx,
								coalesce(masterCatalog, @fdNum),
								b.ActivityAddress,
								b.ActivityAlarmTime,
								b.idx,
								b.DispatchLocation,
                                b.DispatchTime
							from HistActivity b
							where (b.activityAlarmTime between @start and @end)

						update @t1 set wantThisOne = 1 where activityType = @traumaActivityType
						-------------------------------------------------------------------------------
						insert into @t1 
							(RunNumber, ActivityType, MasterCatalog, MasterIdx, fdNum, 
								ActivityAddress, ActivityAlarmTime, ActivityIdx, WantThisOne, DispatchLocation, DispatchTime)
							select
								b.RunNumber,
								b.ActivityType,
								b.MasterCatalog,
								b.MasterIdx,
								coalesce(masterCatalog, @fdNum),
								b.ActivityAddress,
								b.ActivityAlarmTime,
								b.idx, 
								1,
								b.DispatchLocation,
                                b.DispatchTime
							from ((HistActivity b join HistActivity_Vehicle c on b.idx = c.Activity) join Vehicles d on c.VehicleID = d.idx)
							where 
								(b.activityAlarmTime between @start and @end) and
								((d.VehicleID like 'trauma%') or (c.Alias like 'trauma%'))
						-------------------------------------------------------------------------------
						insert into @t1 
							(RunNumber, ActivityType, MasterCatalog, MasterIdx, fdNum, 
								ActivityAddress, ActivityAlarmTime, ActivityIdx, WantThisOne, DispatchLocation, DispatchTime)
							select
								b.RunNumber,
								b.ActivityType,
								b.MasterCatalog,
								b.MasterIdx,
								coalesce(masterCatalog, @fdNum),
								b.ActivityAddress,
								b.ActivityAlarmTime,
								b.idx, 
								1,
								b.DispatchLocation,
                                b.DispatchTime
							from (HistActivity b join HistPatientInfo c on b.idx = c.ActivityIdx)
							where 
								(b.activityAlarmTime between @start and @end) and
								(c.ptSubType like 'trauma%')
						-------------------------------------------------------------------------------
					END

					delete from @t1 where WantThisOne is null or wantThisOne = 0

					select RunNumber, MasterCatalog, MasterIdx, fdNum, ActivityType,
						ActivityAddress, ActivityAlarmTime, ActivityIdx, DispatchLocation, DispatchTime
					from @t1 
						group by RunNumber, ActivityType, MasterCatalog, MasterIdx, fdNum, ActivityType,
							ActivityAddress, ActivityAlarmTime, ActivityIdx, DispatchLocation, DispatchTime
						order by ActivityAlarmTime
				end";

			// The whole definition runs as one batch; its rows are produced only when the
			// installed procedure is later called.
			ExecuteNonQuery(sql1, "InstallRoutine");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
