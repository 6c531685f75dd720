using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management {
	class spGetMasterCallsMatchingRunNumber : SqlDbMgmt {

		String entityName = "GetMasterCallsMatchingRunNumber";
		String entityType = "Procedure";

		public spGetMasterCallsMatchingRunNumber() { }

		public override void Execute(SqlConnection conn, bool isPrimary) {
			Prepare(conn, false);
			FillRoutinesTable(true);

			//last version = 1.3
			if (!CheckForUpdate(entityType, entityName, 1, 3)) {
				InstallRoutine(1, 3);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber) {
			Prepare(conn, false);
			FillRoutinesTable(true);
		}


		private void InstallRoutine(int majorVersion, int minorVersion) {
			String genMethod = GetGenerateMethod(entityType, entityName);

			// @masterIdx alone selects the row, and the other inputs are echoed back as columns,
			// with the text ones trimmed. @useArchives = 0 reads Activity, and every other value
			// reads HistActivity, NULL included because the test is then not true. Unlike
			// GetMasterCallsMatchingAddress, this result omits ActivityCity and ActivityState and
			// adds agencyRunNumber. The inner join on ActivityTypes returns nothing for an
			// activity whose type has no matching row.
			String sql = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@runNumber as nvarchar(20),
					@agencyRunNumber as nvarchar(30),
					@fdNum as nvarchar(10),
					@idx as int,
					@masterIdx as int,
					@useArchives as int
				as
				begin

					if (@useArchives = 0)
						select 
							LTRIM(RTRIM(@runNumber)) as RunNumber, 
							LTRIM(RTRIM(@agencyRunNumber)) as agencyRunNumber, 
							ActivityAlarmTime, 
							ActivityAddress, 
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
							LTRIM(RTRIM(@agencyRunNumber)) as agencyRunNumber, 
							ActivityAlarmTime, 
							ActivityAddress, 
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
