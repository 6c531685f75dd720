using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Installs GetCallsMatchingRunNumber, which matches either RunNumber or agencyRunNumber
	/// against a like pattern, over current or archived calls.
	/// </summary>
	class spGetCallsMatchingRunNumber : SqlDbMgmt
	{
		private string entityName = "GetCallsMatchingRunNumber";
		private string entityType = "Procedure";
		public spGetCallsMatchingRunNumber()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 6))
			{
				InstallRoutine(1, 6);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string sql = GetGenerateMethod(entityType, entityName);
			// No '%' is added here, so @runNumber matches exactly unless the caller puts wildcards
			// in it. Rows are staged in @t1, whose identity idx numbers them from 1 so the loop
			// can walk them. The loop fills ActivityType from ActivityTypes only for rows with a
			// null MasterCatalog; rows with a master keep a null ActivityType. When nothing
			// matches, max(idx) is null, so @ctr < @limit is unknown and the loop never runs. If
			// no ActivityTypes row matches, @activityType is set to null, so a row never takes the
			// type of the row before it.
			sql = sql + @" " + entityType + @" [dbo].[" + entityName + @"]
					@fdNum as nvarchar(10),
					@runNumber as nvarchar(200),
					@start as DateTime,
					@end as DateTime,
					@useArchives as int
				as
				begin
					declare @ctr int
					declare @limit int
					declare @mCat nvarchar(10)
					declare @activityTypeInt int
					declare @activityType nvarchar(50)
					declare @t1 table
					(
						idx int unique identity,
						RunNumber nvarchar(50),
						agencyRunNumber nvarchar(30),
						ActivityAlarmTime datetime,
						ActivityAddress nvarchar(200),
						ActivityReason nvarchar(200),
						MasterCatalog nvarchar(10),
						MasterIdx int,
						fdNum nvarchar(10),
						idx1 int,
						ActivityType nvarchar(50),
						activityTypeInt int,
						LocationName nvarchar(255),
						DispatchLocation int
					)

					if (@useArchives = 0)
						insert into @t1 (RunNumber, agencyRunNumber, ActivityAlarmTime, ActivityAddress, ActivityReason, MasterCatalog, MasterIdx, fdNum, idx1, activityTypeInt, LocationName, DispatchLocation)
							select 
								RunNumber, 
								agencyRunNumber,
								ActivityAlarmTime, 
								ActivityAddress, 
								ActivityReason, 
								MasterCatalog, 
								MasterIdx, 
								coalesce(masterCatalog, @fdNum), 
								coalesce(masterIdx, a.idx),
								ActivityType,
								LocationName,
								DispatchLocation
							from 
								Activity a  -- join ActivityTypes b on a.ActivityType = b.idx 
									where ((RunNumber like @runNumber) or (agencyRunNumber like @runNumber)) and ActivityAlarmTime between @start and @end 
					else
						insert into @t1 (RunNumber, agencyRunNumber, ActivityAlarmTime, ActivityAddress, ActivityReason, MasterCatalog, MasterIdx, fdNum, idx1, activityTypeInt, LocationName, DispatchLocation)
							select 
								RunNumber, 
								agencyRunNumber,
								ActivityAlarmTime, 
								ActivityAddress, 
								ActivityReason, 
								MasterCatalog, 
								MasterIdx, 
								coalesce(masterCatalog, @fdNum), 
								coalesce(masterIdx, a.idx),
								ActivityType,
								LocationName,
								DispatchLocation
							from 
								HistActivity a  -- join ActivityTypes b on a.ActivityType = b.idx 
									where ((RunNumber like @runNumber) or (agencyRunNumber like @runNumber)) and ActivityAlarmTime between @start and @end 


					select @limit = max(idx) from @t1
					select @ctr = 0
					while (@ctr < @limit)
					begin
						select @ctr = @ctr + 1
						
						select @mCat = MasterCatalog, @activityTypeInt = activityTypeInt from @t1 where idx = @ctr
						if (@mCat is null)
						begin
							set @activityType = (select LTRIM(RTRIM(abbr)) from ActivityTypes where idx = @activityTypeInt)
							update @t1 set ActivityType = @activityType where idx = @ctr
						end
					end

					select 
						RunNumber, 
						agencyRunNumber,
						ActivityAlarmTime, 
						ActivityAddress, 
						ActivityReason, 
						MasterCatalog, 
						MasterIdx, 
						fdNum,
						idx1 as 'index',
						ActivityType,
						LocationName,
						DispatchLocation
					from @t1
					order by ActivityAlarmTime desc
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
