/*
 * Installs a stored procedure that, for each run number with an alarm in a given window, returns
 * one arriving vehicle row drawn from six listed vehicle types, with response minutes counted from
 * dispatch. Execute works on any connection: it prepares it, loads the routine list and installs
 * version 1.5 when CheckForUpdate returns false. The changeNumber overload only prepares and
 * loads. InstallRoutine executes the script and then records that version.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetFirstInWaterSupplyVehicleDetails : SqlDbMgmt
    {
        #region Internal Usage
        /// <summary>
        /// Joined with entityType, this names the [dbo] procedure in the script and keys the
        /// version check and record.
        /// </summary>
        private string entityName = "GetFirstInWaterSupplyVehicleDetails";
        private string entityType = "Procedure";
        #endregion
        #region Public Methods
        public spGetFirstInWaterSupplyVehicleDetails()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 5))
            {
                // Passes the same 1 and 5 checked above, which SetVersionInfo then records after
                // the script runs.
                InstallRoutine(1, 5);
            }
        }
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
            // Rows enter @data newest alarm first, then by seconds from dispatch to on-scene
            // ascending, so lidx follows that order. The per-run top(1) has no order by of its
            // own. With no matching rows, MAX(lidx1) is null, the loop never runs and the result
            // set is empty. Output is sorted by RunNumber as text, descending.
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
						DispatchTime datetime
					)
					insert into @data
					select
						a.RunNumber,
						a.ActivityAlarmTime, 
						a.ActivityAddress,
						a.ActivityCity,
						a.ActivityState,
						a.ActivityZip,
						coalesce(b.Alias, c.VehicleID) as 'Vehicle',
						d.VehicleType,
						b.T_10_8 as 'Enroute',
						b.T_10_23 as 'On-Scene',
						case when datepart(YEAR, b.T_10_23) = 9999 THEN NULL ELSE datediff(minute, a.DispatchTime, b.T_10_23) END as 'ResponseMinutes',
						-- Datediff(minute, a.ActivityAlarmTime, b.T_10_23) as 'ResponseMinutes',
						a.idx,
						a.MasterCatalog,
						a.MasterIdx,
						a.DispatchTime
					from 
						(((Activity a join Activity_Vehicle b on a.idx = b.Activity) join Vehicles c on b.VehicleID = c.idx) join VehicleTypes d on c.VehicleType = d.idx)
					where 
						a.ActivityAlarmTime between @start and @end
						and d.VehicleType in ('Engine', 'Tender', 'Ladder', 'Quint', 'Mini-Pumper', 'Grass Rig')
						/*
							((d.VehicleType like 'Engine') 
								or (d.VehicleType like 'Tender') 
								or (d.VehicleType like 'Ladder') 
								or (d.VehicleType like 'Quint')
								or (d.VehicleType like 'Mini-Pumper')
								or (d.VehicleType like 'Grass Rig'))
						*/
						and b.T_10_8 is not null
						and b.T_10_23 is not null
						and DatePart(YEAR, b.T_10_23) != 9999
					order by
						a.ActivityAlarmTime desc,
						--b.T_10_23 desc
						Datediff(ss, a.DispatchTime, b.T_10_23) asc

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
						DispatchTime datetime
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
						insert into @results select top(1) * from @data where RunNumber = @currentRun
					end
					select RunNumber, ActivityAlarmTime, ActivityAddress, ActivityCity, ActivityState, ActivityZip,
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
