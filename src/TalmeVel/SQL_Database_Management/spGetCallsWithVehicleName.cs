/*
 * Installs or refreshes, at version 1.8, a stored procedure that lists the vehicle assignments on
 * calls in an alarm-time window, matching a vehicle name prefix against either the vehicle's ID or
 * the alias stored on the assignment. Execute prepares the connection, loads the routines table
 * and calls InstallRoutine only when CheckForUpdate returns false. @showArchives chooses between
 * the live activity tables and the Hist tables.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;

namespace TalmeVel.SQL_Database_Management
{
    class spGetCallsWithVehicleName : SqlDbMgmt
    {
        /// <summary>
        /// Procedure name; together with entityType it is used both in the generated header and in
        /// the version lookup.
        /// </summary>
        string entityName = "GetCallsWithVehicleName";
        string entityType = "Procedure";

        public spGetCallsWithVehicleName()
        {
            
        }

        /// <summary>
        /// isPrimary is not checked, so the procedure is installed on every database passed in.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 8))
            {
                InstallRoutine(1,8);
            }
        }

        //------------------------------
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            // Only prepares the connection and reloads the routines table; no version check or
            // install happens here.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // '@vehicleName' is trimmed and given a trailing %, so 'M1' matches 'M12' by ID or by
            // alias. The joins to activity_vehicle and vehicles are inner, so a call appears once
            // for each assigned vehicle that matches. The joins to VehicleTypes and ActivityTypes
            // are left joins, so rows with no matching type still appear, with nulls in those
            // columns. fdNum falls back to the trimmed @fdNum and index to the call's idx when the
            // master fields are null. PatientName is returned as an empty string.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"					@fdNum as nvarchar(10),
					@vehicleName as nvarchar(20),
					@start as DateTime,
					@end as DateTime,
					@showArchives as int
				as
				begin

					select @vehicleName = LTRIM(RTRIM(@vehicleName)) + '%'

					if (@showArchives = 0)
						select 
							c.vehicleID as 'Vehicle Name', 
							b.alias as 'Alias', 
							e.vehicleType as 'VehicleType',
							b.HospitalName as 'HospitalName',
							a.RunNumber, 
							a.ActivityAlarmTime, 
							a.ActivityAddress, 
							a.ActivityReason, 
							coalesce(masterCatalog, LTRIM(RTRIM(@fdNum))) as 'fdNum', 
							coalesce(masterIdx, a.idx) as 'index', 
							LTRIM(RTRIM(d.abbr)) as 'ActivityType',
							'' as PatientName,
							a.LocationName as 'LocationName',
							a.DispatchLocation,
                            a.DispatchTime
						from 
							((((activity a join activity_vehicle b on a.idx = b.activity) join vehicles c on b.vehicleID = c.idx) left outer join VehicleTypes e on c.vehicleType = e.idx) left outer join ActivityTypes d on a.ActivityType = d.idx)
						where 
							((c.VehicleID like @vehicleName) or (b.alias like @vehicleName)) and 
							a.ActivityAlarmTime between @start and @end 
						order by 
							a.activityAlarmTime desc
					else
						select 
							c.vehicleID as 'Vehicle Name', 
							b.alias as 'Alias', 
							e.vehicleType as 'VehicleType',
							b.HospitalName as 'HospitalName',
							a.RunNumber, 
							a.ActivityAlarmTime, 
							a.ActivityAddress, 
							a.ActivityReason, 
							coalesce(masterCatalog, LTRIM(RTRIM(@fdNum))) as 'fdNum', 
							coalesce(masterIdx, a.idx) as 'index', 
							LTRIM(RTRIM(d.abbr)) as 'ActivityType',
							'' as PatientName,
							a.LocationName as 'LocationName',
							a.DispatchLocation,
                            a.DispatchTime
						from 
							((((HistActivity a join HistActivity_vehicle b on a.idx = b.activity) join vehicles c on b.vehicleID = c.idx) left outer join VehicleTypes e on c.vehicleType = e.idx) left outer join ActivityTypes d on a.ActivityType = d.idx)
						where 
							((c.VehicleID like @vehicleName) or (b.alias like @vehicleName)) and 
							a.ActivityAlarmTime between @start and @end 
						order by 
							a.activityAlarmTime desc
				end ";

            // The version pair is recorded after the procedure text has run.
            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
