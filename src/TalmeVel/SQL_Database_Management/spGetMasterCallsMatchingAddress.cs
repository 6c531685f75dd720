using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management {
	class spGetMasterCallsMatchingAddress : SqlDbMgmt {

		String entityName = "GetMasterCallsMatchingAddress";
		String entityType = "Procedure";

		public spGetMasterCallsMatchingAddress() { }

		public override void Execute(SqlConnection conn, bool isPrimary) {
			Prepare(conn, false);
			FillRoutinesTable(true);

			//last version = 1.4
			if (!CheckForUpdate(entityType, entityName, 1, 4)) {
				InstallRoutine(1, 4);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber) {
			Prepare(conn, false);
			FillRoutinesTable(true);
		}


		private void InstallRoutine(int majorVersion, int minorVersion) {
			String genMethod = GetGenerateMethod(entityType, entityName);

			// Only @masterIdx filters rows; @runNumber and @fdNum are trimmed and returned as
			// columns, and @idx comes back unchanged as 'index'. @showArchives = 0 reads Activity,
			// and any other value reads HistActivity, NULL included because the comparison is then
			// not true. The inner join drops an activity whose ActivityType has no ActivityTypes
			// row, which gives an empty result.
			String sql = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@runNumber as nvarchar(20),
					@fdNum as nvarchar(10),
					@idx as int,
					@masterIdx as int,
					@showArchives as int
				as
				begin

					if (@showArchives = 0)
						select 
							LTRIM(RTRIM(@runNumber)) as RunNumber, 
							ActivityAlarmTime, 
							ActivityAddress,
							ActivityCity,
							ActivityState, 
							ActivityReason, 
							MasterCatalog, 
							MasterIdx,
							LTRIM(RTRIM(@fdNum)) as 'fdNum',
							@idx as 'index',
							LTRIM(RTRIM(b.abbr)) as 'ActivityType',
							LocationName,
							DispatchLocation
						from 
							Activity a join ActivityTypes b on a.ActivityType = b.idx 
						where 
							a.idx = @masterIdx 
						order by 
							ActivityAlarmTime desc
					else
						select 
							LTRIM(RTRIM(@runNumber)) as RunNumber, 
							ActivityAlarmTime, 
							ActivityAddress, 
							ActivityCity,
							ActivityState, 
							ActivityReason, 
							MasterCatalog, 
							MasterIdx,
							LTRIM(RTRIM(@fdNum)) as 'fdNum',
							@idx as 'index',
							LTRIM(RTRIM(b.abbr)) as 'ActivityType',
							LocationName,
							DispatchLocation
						from 
							HistActivity a join ActivityTypes b on a.ActivityType = b.idx 
						where 
							a.idx = @masterIdx 
						order by 
							ActivityAlarmTime desc
				end ";

			ExecuteNonQuery(sql);
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
