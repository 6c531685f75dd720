/*
 * Installs the GetAmboXprtDetails report procedure at version 1.4 on any database when
 * CheckForUpdate finds that version not recorded. The three-argument Execute only calls Prepare
 * and FillRoutinesTable.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
  internal class spGetAmboXprtDetails : SqlDbMgmt
  {
    private string entityName = "GetAmboXprtDetails";
    private string entityType = "Procedure";

    public spGetAmboXprtDetails()
    { }

    public override void Execute(SqlConnection conn, bool isPrimary)
    {
      Prepare(conn, false);

      FillRoutinesTable(true);

      if (!CheckForUpdate(entityType, entityName, 1, 4))
        InstallRoutine(1, 4);
    }

    public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
    {
      Prepare(conn, false);

      FillRoutinesTable(true);
    }

    private void InstallRoutine(int majorVersion, int minorVersion)
    {
      string generateText = GetGenerateMethod(entityType, entityName);

      // Lists ambulance runs whose alarm time lies between @start and @end, both ends included,
      // newest first. There is one row per vehicle on a run, so a run with two ambulances gives
      // two rows. The vehicle shows its alias, or its VehicleID when the alias is null. TimesMiles
      // is an empty column, and the status time columns are renamed to readable headings.
      string install = generateText + @" " + entityType + @" [dbo].[" + entityName + @"]
					@fdNum as nvarchar(10),
					@start as DateTime,
					@end as DateTime
				as
				begin
					select 
						a.RunNumber,
						a.ActivityAlarmTime, 
						a.ActivityAddress,
						a.ActivityCity,
						a.ActivityState,
						a.ActivityZip,
						coalesce(b.Alias, c.VehicleID) as 'Vehicle',
						'' as TimesMiles,
						b.T_10_8 as 'Enroute',
						b.T_10_23 as 'On-Scene',
						b.T_10_8_H as 'To Hosp.',
						b.T_10_23_H as 'At Hosp.',
						b.T_10_19 as 'Returning',
						b.T_10_96 as 'In Quarters',
						b.StartMileage, 
						b.EndMileage,
						b.HospitalName,
						a.idx,
						a.MasterCatalog,
						a.MasterIdx,
                        a.DispatchTime
					from 
						(((Activity a join Activity_Vehicle b on a.idx = b.Activity) join Vehicles c on b.VehicleID = c.idx) join VehicleTypes d on c.VehicleType = d.idx)
					where 
						a.ActivityAlarmTime between @start and @end
						and d.VehicleType like 'Ambulance'
					order by
						a.ActivityAlarmTime desc
				end ";
      ExecuteNonQuery(install, @"InstallRoutine");

      SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
    }
  }  //  spGetAmboXprtDetails
}    //  namespace TalmeVel.SQL_Database_Management
