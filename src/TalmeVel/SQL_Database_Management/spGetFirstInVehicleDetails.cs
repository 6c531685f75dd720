/*
 * Installs a stored procedure that, for each run number with an alarm in a given window, returns
 * the one vehicle row that reached the scene first, with its vehicle type and response minutes.
 * Execute works on any connection: it prepares it, loads the routine list and installs version
 * 1.13 when CheckForUpdate returns false. The changeNumber overload only prepares and loads.
 * InstallRoutine runs the script and then records the version through SetVersionInfo.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetFirstInVehicleDetails : SqlDbMgmt
    {
        #region Internal Usage
        /// <summary>
        /// Combined with entityType, this names the [dbo] procedure in the script and keys the
        /// version lookup and record.
        /// </summary>
        private string entityName = "GetFirstInVehicleDetails";
        private string entityType = "Procedure";
        #endregion
        #region Public Methods
        public spGetFirstInVehicleDetails()
        {
        }

        /// <summary>
        /// Reinstalls only when the stored version is not 1.13.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 13))
            {
                // The same 1 and 13 tested above are passed on, so the version SetVersionInfo
                // writes matches the one CheckForUpdate compared.
                InstallRoutine(1, 13);
            }
        }
        /// <summary>
        /// Only prepares the connection and loads the routine list; no version check or install
        /// happens here.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        #endregion
        #region Private Methods
        #region Create/Update routine(s)
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // create the entity
            string generateMethod = GetGenerateMethod(entityType, entityName);
            // Only vehicles with both enroute and on-scene times are kept, and on-scene times in
            // year 9999 are excluded. ResponseMinutes counts whole minute boundaries from the
            // alarm to on-scene; for example, an alarm at 10:00:50 and on-scene at 10:05:10 gives
            // 5. The top(1) per run returns the row with the earliest on-scene time, with ties
            // broken by the identity order from the ordered insert.
            // SupportAgencies is always returned as an empty string.
            // @fdNum is unused.
            string createRoutine = generateMethod + " " +  entityType + " [dbo].[" + entityName + "]\r\n" +
            @"					@fdNum as nvarchar(10),
					@start as DateTime,
					@end as DateTime
				as
				begin
					declare @data table
					(
						lidx integer unique identity,
						RunNumber varchar(50),
						ActivityAlarmTime datetime,
						ActivityReason varchar(200),
						ActivityAddress varchar(200),
						ActivityCity varchar(50),
						ActivityState varchar(2),
						ActivityZip integer,
						Vehicle varchar(10),
						VehicleType varchar(50),
						Enroute datetime,
						[On-Scene] datetime,
						ResponseMinutes integer,
						idx integer,
						MasterCatalog varchar(255),
						MasterIdx integer,
                        DispatchTime DateTime
					)
					insert into @data
					select
						a.RunNumber,
						a.ActivityAlarmTime, 
						a.ActivityReason,
						a.ActivityAddress,
						a.ActivityCity,
						a.ActivityState,
						a.ActivityZip,
						coalesce(b.Alias, c.VehicleID) as 'Vehicle',
						d.VehicleType,
						b.T_10_8 as 'Enroute',
						b.T_10_23 as 'On-Scene',
						-- Datediff(minute, a.ActivityAlarmTime, b.T_10_23) as 'ResponseMinutes',
						case when datepart(YEAR, b.T_10_23) = 9999 THEN NULL ELSE datediff(minute, a.ActivityAlarmTime, b.T_10_23) END as 'ResponseMinutes',
						a.idx,
						a.MasterCatalog,
						a.MasterIdx,
                        a.DispatchTime
					from 
						(((Activity a join Activity_Vehicle b on a.idx = b.Activity) join Vehicles c on b.VehicleID = c.idx) join VehicleTypes d on c.VehicleType = d.idx)
					where 
						a.ActivityAlarmTime between @start and @end
						-- and d.VehicleType like 'Ambulance'
						and b.T_10_8 is not null
						and b.T_10_23 is not null
						and DatePart(YEAR, b.T_10_23) != 9999
					order by
						a.ActivityAlarmTime desc,
						--b.T_10_23 desc
						Datediff(ss, a.ActivityAlarmTime, b.T_10_23) asc

					declare @list table
					(
						lidx1 integer unique identity,
						RunNumber varchar(50)
					)

					insert into @list select distinct(RunNumber) from @data
					
					declare @results table
					(
						lidx integer,
						RunNumber varchar(50),
						ActivityAlarmTime datetime,
						ActivityReason varchar(200),
						ActivityAddress varchar(200),
						ActivityCity varchar(50),
						ActivityState varchar(2),
						ActivityZip integer,
						Vehicle varchar(10),
						VehicleType varchar(50),
						Enroute datetime,
						[On-Scene] datetime,
						ResponseMinutes integer,
						idx integer,
						MasterCatalog varchar(255),
						MasterIdx integer,
                        DispatchTime DateTime
					)
					
					declare @count integer
					declare @limit integer
					select @limit = MAX(lidx1) from @list
					select @count = 0
					
					while (@count < @limit)
					begin
						select @count = @count + 1
						declare @currentRun varchar(50)
						select @currentRun = RunNumber from @list where lidx1 = @count
						insert into @results select top(1) * from @data where RunNumber = @currentRun order by [On-Scene] asc, lidx asc
					end
					select RunNumber, '' as 'SupportAgencies', ActivityAlarmTime, ActivityReason, ActivityAddress, ActivityCity, ActivityState, ActivityZip,
							Vehicle, VehicleType, Enroute, [On-Scene], ResponseMinutes, idx, MasterCatalog, MasterIdx, DispatchTime
						from @results      
						order by RunNumber desc
				end ";
            // run the creation script to install the entity
            ExecuteNonQuery(createRoutine, "InstallRoutine");
            // update the database to reflect the change
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
        #endregion
    }
}
