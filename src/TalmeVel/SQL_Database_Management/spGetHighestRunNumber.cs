using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management {
	class spGetHighestRunNumber : SqlDbMgmt {

		String entityName = "GetHighestRunNumber";
		String entityType = "Procedure";

		public spGetHighestRunNumber() { }

		public override void Execute(SqlConnection conn, bool isPrimary) {
			Prepare(conn, false);
			FillRoutinesTable(true);

			// lastVersion = 1.1

			if (!CheckForUpdate(entityType, entityName, 1, 1)) {
				InstallRoutine(1, 1);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber) {
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion) {

			String genMethod = GetGenerateMethod(entityType, entityName);

			// With no wildcards, like matches only the exact text 'Unassigned', and top(1) yields
			// an empty result when no row from the current year qualifies.
			String sql = genMethod + " " + entityType + " [dbo].[" + entityName + "]" + @"
				as
				begin
					select top(1) RunNumber from Activity where runNumber not like 'Unassigned' and(year(activityalarmtime) = year(getdate())) order by runNumber desc
				end ";

			ExecuteNonQuery(sql);
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
