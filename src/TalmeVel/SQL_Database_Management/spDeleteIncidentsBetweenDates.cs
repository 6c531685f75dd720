/*
 * Installs DeleteIncidentsBetweenDates at version 1.1, a procedure that deletes every Activity
 * event whose alarm time falls within a range by calling DeleteEventAndVehiclesOnEvent once per
 * event.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spDeleteIncidentsBetweenDates
	class spDeleteIncidentsBetweenDates : SqlDbMgmt
	{
		string entityName = "DeleteIncidentsBetweenDates";
		string entityType = "Procedure";

		public spDeleteIncidentsBetweenDates() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 1))
			{
				InstallRoutine(1, 1);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			// The table variable numbers matching events 1..n in alarm-time order, and the loop
			// walks idx from 1 to max(idx); with no matches max(idx) is NULL, the while test is
			// not true and nothing is deleted. BETWEEN includes both ends, and the nested
			// procedure's own begin and commit only adjust the transaction count, so the outer
			// commit finalizes all deletions.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@start DateTime,
					@end DateTime
				as
				begin
					begin transaction
					declare @t1 table
					(
						idx int identity,
						eventID int
					)
					insert into @t1 (eventID) select idx from Activity where ActivityAlarmTime between @start and @end order by activityalarmtime

					declare @idx int
					declare @limit int

					select @idx = 0
					select @limit = max(idx) from @t1

					while (@idx < @limit)
					begin
						select @idx = @idx + 1
						declare @eventToKill int
						select @eventToKill = eventID from @t1 where idx = @idx
						exec DeleteEventAndVehiclesOnEvent @eventToKill
					end
					commit
				end";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spDeleteIncidentsBetweenDates
}
