/*
 * Defines the GetEventIndicesAndRunNumber stored procedure, which returns idx, RunNumber, master
 * and dispatch fields of Activity rows whose alarm time falls in a range, ordered by idx. Execute
 * prepares the connection and loads the routines table, then generates the procedure at version
 * 1.2 when CheckForUpdate returns false.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management {
	class spGetEventIndicesAndRunNumber : SqlDbMgmt {

		String entityName = "GetEventIndicesAndRunNumber";
		String entityType = "Procedure";

		public spGetEventIndicesAndRunNumber() { }

		public override void Execute(SqlConnection conn, bool isPrimary) {
			Prepare(conn, false);
			FillRoutinesTable(true);

			// lastVersion = 1.2

			if (!CheckForUpdate(entityType, entityName, 1, 2)) {
				InstallRoutine(1, 2);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber) {
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion) {

			String genMethod = GetGenerateMethod(entityType, entityName);

			// BETWEEN is inclusive at both ends, so an alarm stamped exactly at @end is still
			// returned.
			String sql = genMethod + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@start as DateTime,
					@end as DateTime
				as
				begin
					select idx, RunNumber, MasterCatalog, MasterIdx, DispatchLocation, DispatchTime from Activity where ActivityAlarmTime between @start and @end order by idx
				end ";

			ExecuteNonQuery(sql);
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
