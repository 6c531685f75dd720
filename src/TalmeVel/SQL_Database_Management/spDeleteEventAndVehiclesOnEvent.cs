/*
 * Installs the DeleteEventAndVehiclesOnEvent procedure at version 1.2 whenever CheckForUpdate
 * reports it absent or older, regardless of isPrimary; the procedure erases one event and every
 * row keyed to it inside one transaction.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spDeleteEventAndVehiclesOnEvent
	class spDeleteEventAndVehiclesOnEvent : SqlDbMgmt
	{
		string entityName = "DeleteEventAndVehiclesOnEvent";
		string entityType = "Procedure";

		public spDeleteEventAndVehiclesOnEvent() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 2))
			{
				InstallRoutine(1, 2);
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
			// The Activity row is deleted last, after the dispatcher comments, vehicle
			// assignments, patient info and ReactData rows that carry its id, so no such row is
			// left pointing at a removed event; both range-delete procedures call this one per
			// event, so it must exist before they run.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@EventID as int
				as
				begin
					begin transaction
					delete from activity_dispatchercomments where activityID = @EventID
					delete from activity_vehicle where Activity = @EventID
					delete from patientInfo where ActivityIdx = @EventID
					delete from ReactData where EventIdx = @EventID
					delete from Activity where idx = @EventID
					commit
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spDeleteEventAndVehiclesOnEvent
}
