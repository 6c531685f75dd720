/*
 * Installs DeleteSlavedIncidentsBetweenDates at version 1.1; it works like the plain range delete
 * but also filters Activity rows by masterCatalog, then hands each matching event to
 * DeleteEventAndVehiclesOnEvent in alarm-time order.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spDeleteSlavedIncidentsBetweenDates
	class spDeleteSlavedIncidentsBetweenDates : SqlDbMgmt
	{
		string entityName = "DeleteSlavedIncidentsBetweenDates";
		string entityType = "Procedure";

		public spDeleteSlavedIncidentsBetweenDates() { }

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
			// @masterCatalog is trimmed and used as a LIKE pattern, so an exact value such as '12'
			// matches catalog '12', while any % or _ the caller includes acts as a wildcard.
			// Matching events are numbered from 1 in the table variable; an empty match leaves
			// max(idx) NULL so the loop never runs, and the outer commit closes the transaction
			// around all nested deletions.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@masterCatalog nvarchar(10),
					@start DateTime,
					@end DateTime
				as
				begin
					begin transaction
					select @masterCatalog = LTRIM(RTRIM(@masterCatalog))
					declare @t1 table
					(
						idx int identity,
						eventID int
					)
					insert into @t1 (eventID) select idx from Activity where ActivityAlarmTime between @start and @end and masterCatalog like @masterCatalog order by activityalarmtime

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
	#endregion spDeleteSlavedIncidentsBetweenDates
}
