/*
 * Installs a stored procedure that lists calls, newest first, whose address starts with a given
 * text and whose alarm time falls in a range. Execute prepares, fills the routines table and
 * installs version 1.5 only when CheckForUpdate returns false; the change-number overload never
 * installs. InstallRoutine appends the procedure text to what GetGenerateMethod returns, runs it,
 * then records the version with SetVersionInfo.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetCallsMatchingAddress : SqlDbMgmt
	{
		private string entityName = "GetCallsMatchingAddress";
		private string entityType = "Procedure";
		public spGetCallsMatchingAddress()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 5))
			{
				InstallRoutine(1, 5);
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
			// @address is trimmed and given a trailing '%', so ' 12 Main ' becomes '12 Main%' and
			// matches '12 Main St' but not 'East 12 Main'. @showArchives 0 reads Activity, and any
			// other value reads HistActivity. The inner join drops calls whose ActivityType has no
			// ActivityTypes row, and between includes both @start and @end. fdNum and index fall
			// back to @fdNum and the row's own idx when MasterCatalog or MasterIdx is null.
			sql = sql + @" " + entityType + @" [dbo].[" + entityName + @"]
					@fdNum as nvarchar(10),
					@address as nvarchar(200),
					@start as DateTime,
					@end as DateTime,
					@showArchives as int
				as
				begin
					select @address = LTRIM(RTRIM(@address)) + '%'
					if (@showArchives = 0)
						select 
							RunNumber, 
							ActivityAlarmTime, 
							ActivityAddress, 
							ActivityCity,
							ActivityState,
							ActivityReason, 
							MasterCatalog, 
							MasterIdx, 
							coalesce(masterCatalog, @fdNum) as 'fdNum', 
							coalesce(masterIdx, a.idx) as 'index', 
							LTRIM(RTRIM(b.abbr)) as 'ActivityType',
							LocationName,
							DispatchLocation
						from 
							Activity a join ActivityTypes b on a.ActivityType = b.idx 
								where ActivityAddress like @address and ActivityAlarmTime between @start and @end 
						order by ActivityAlarmTime desc
					else
						select 
							RunNumber, 
							ActivityAlarmTime, 
							ActivityAddress, 
							ActivityCity,
							ActivityState,
							ActivityReason, 
							MasterCatalog, 
							MasterIdx, 
							coalesce(masterCatalog, @fdNum) as 'fdNum', 
							coalesce(masterIdx, a.idx) as 'index', 
							LTRIM(RTRIM(b.abbr)) as 'ActivityType',
							LocationName,
							DispatchLocation
						from 
							HistActivity a join ActivityTypes b on a.ActivityType = b.idx 
								where ActivityAddress like @address and ActivityAlarmTime between @start and @end 
						order by ActivityAlarmTime desc
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
