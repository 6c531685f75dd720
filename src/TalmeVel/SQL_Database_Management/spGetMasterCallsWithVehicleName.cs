/*
 * Installs or updates the GetMasterCallsWithVehicleName stored procedure, which lists live calls
 * whose vehicle ID or alias starts with a given text within an alarm-time window, newest first.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMasterCallsWithVehicleName : SqlDbMgmt
	{ 
		private string entityName = "GetMasterCallsWithVehicleName";
		private string entityType = "Procedure";

		//-----------------------------------------------------------------------------------------------
		// Constructors/Destructors 
		//-----------------------------------------------------------------------------------------------
		public spGetMasterCallsWithVehicleName()
		{
		}

		//-----------------------------------------------------------------------------------------------
		// Execute
		//-----------------------------------------------------------------------------------------------
		/// <summary>
		/// Executes this database method
		/// </summary>
		/// <param name="conn">the db connection to operate with</param>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// isPrimary is not consulted here, so the routine is installed on any connection
			// passed in.
			Prepare(conn, false);
			FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                InstallRoutine(1, 2);
            }
        }
		/// <summary>
		/// The change-number overload only prepares and fills the routines table; it never installs
		/// the procedure.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}


		//-----------------------------------------------------------------------------------------------
		// InstallRoutine
		//-----------------------------------------------------------------------------------------------
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// The caller's name is trimmed and a trailing '%' is added, so ' M12 ' becomes 'M12%'
			// and matches 'M12' and 'M123' in either vehicleID or alias. BETWEEN includes both
			// @start and @end. A call that has no master reference reports its own idx and @fdNum
			// in place of the master values. The inner joins give one row for each vehicle
			// assigned to a call.
			string sql = GetGenerateMethod(entityType, entityName) +
				" " + entityType + " [dbo].[" + entityName + "]" +
				@"
					@fdNum as nvarchar(10),
					@vehicleName as nvarchar(20),
					@start as DateTime,
					@end as DateTime
				as
				begin
					select @vehicleName = LTRIM(RTRIM(@vehicleName)) + '%'
					select 
						c.vehicleID as 'Vehicle Name', 
						b.alias as 'Alias', 
						a.RunNumber, 
						a.ActivityAlarmTime, 
						a.ActivityAddress, 
						a.ActivityReason, 
						coalesce(masterCatalog, @fdNum) as 'fdNum', 
						coalesce(masterIdx, a.idx) as 'index', 
						LTRIM(RTRIM(d.abbr)) as 'ActivityType',
						a.LocationName as 'LocationName'
					from 
						(((activity a join activity_vehicle b on a.idx = b.activity) join vehicles c on b.vehicleID = c.idx) join ActivityTypes d on a.ActivityType = d.idx)
					where 
						((c.VehicleID like @vehicleName) or (b.alias like @vehicleName)) and a.ActivityAlarmTime between @start and @end
					order by 
						a.activityAlarmTime desc                
				end ";

			// The version is recorded only after the procedure text has been run.
			ExecuteNonQuery(sql, "InstallRoutine");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}
}
