/*
 * Installs a stored procedure that, for each run number in an alarm-time window, returns the
 * activity-vehicle rows that first reached each of four status times. Execute runs on any
 * connection: it prepares it, loads the routine list and installs version 1.1 when CheckForUpdate
 * returns false. The changeNumber overload only prepares and loads. InstallRoutine runs the script
 * and then records the version.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetFirstInLastOutVehicleDetails : SqlDbMgmt
    {
        #region Internal Usage
        private string entityName = "GetFirstInLastOutVehicleDetails";
        private string entityType = "Procedure";
        #endregion
        #region Public Methods
        public spGetFirstInLastOutVehicleDetails()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 1))
            {
                InstallRoutine(1, 1);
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
            // @list numbers each distinct run from 1, and the loop visits them up to MAX(lidx1);
            // with no matching rows @limit is null and the loop is skipped. For each run, four
            // top(1) selects pick the row with the earliest Enroute, On Scene, Returning and In
            // Quarters time, ignoring nulls. A run therefore yields up to four rows, one vehicle
            // row may appear more than once, and a stage with no time in any row adds nothing. The
            // final select orders runs descending and, within a run, by lidx rather than by stage.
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
						Enroute datetime,
						[On Scene] datetime,
						Returning datetime,
						[In Quarters] datetime,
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
						b.T_10_8 as 'Enroute',
						b.T_10_23 as 'On-Scene',
						b.T_10_19 as 'Returning',
						b.T_10_96 as 'In Quarters',
						a.idx,
						a.MasterCatalog,
						a.MasterIdx,
                        a.DispatchTime
					from 
						((Activity a join Activity_Vehicle b on a.idx = b.Activity) join Vehicles c on b.VehicleID = c.idx)
					where 
						a.MasterCatalog is null
						and a.ActivityAlarmTime between @start and @end
					order by
						a.ActivityAlarmTime desc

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
						Enroute datetime,
						[On Scene] datetime,
						Returning datetime,
						[In Quarters] datetime,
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

						insert into @results select top(1) * from @data where RunNumber = @currentRun and Enroute is not null order by Enroute
						insert into @results select top(1) * from @data where RunNumber = @currentRun and [On Scene] is not null order by [On Scene]
						insert into @results select top(1) * from @data where RunNumber = @currentRun and Returning is not null order by Returning
						insert into @results select top(1) * from @data where RunNumber = @currentRun and [In Quarters] is not null order by [In Quarters]
	
					end
					select RunNumber, ActivityAlarmTime, ActivityReason, ActivityAddress, ActivityCity, ActivityState, ActivityZip,
							Vehicle, Enroute, [On Scene], Returning, [In Quarters], idx, MasterCatalog, MasterIdx, DispatchTime
						from @results      
						order by RunNumber desc, lidx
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
