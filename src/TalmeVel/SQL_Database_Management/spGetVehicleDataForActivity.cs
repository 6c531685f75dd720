/*
 * Defines and versions the GetVehicleDataForActivity stored procedure, which returns every vehicle
 * assignment for one activity with the vehicle's ID and type name, its timestamps, mileage,
 * hospital and crew. Execute installs the definition through InstallRoutine only when
 * CheckForUpdate returns false for version 2.6, and InstallRoutine records that version once the
 * statement has been sent. The change-number overload only prepares.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spGetVehicleDataForActivity : SqlDbMgmt
	{
		private string entityName = "GetVehicleDataForActivity";
		private string entityType = "Procedure";
		public spGetVehicleDataForActivity()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 2, 6)) InstallRoutine(2, 6);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string createMethod = GetGenerateMethod(entityType, entityName);

			// Rows are chosen by @EventID alone. @fdNum is not used for filtering and is simply
			// copied into VehicleFdNum on every row. After the load, HospitalName is overwritten
			// from HospitalNames wherever Hospital equals its idx, so a row whose Hospital has no
			// match keeps the name stored in activity_vehicle.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@fdNum int,
					@EventID int
				as
				begin
				declare @resSet table
				(
					VehicleFdNum int,
					VehicleName nvarchar(50),
					vehicleType nvarchar(50),
					idx int,
					Activity int,
					VehicleID int,
					T_10_8 datetime,
					T_10_23 datetime,
					T_10_8_H datetime,
					T_10_23_H datetime,
					T_10_19 datetime,
					T_10_96 datetime,
					StartMileage float,
					EndMIleage float,
					Hospital int,
					HospitalName nvarchar(200),
					MoveUp bit,
					crewList nvarchar(800),
					Alias nvarchar(10)
				)
				insert into @resSet
						(VehicleFdNum, VehicleName, vehicleType, idx, Activity, VehicleID,
						T_10_8, T_10_23, T_10_8_H, T_10_23_H,
						T_10_19, T_10_96, StartMileage, EndMileage, Hospital, HospitalName, MoveUp, crewList, Alias)
					select @fdNum, b.vehicleid as VehicleName, c.vehicletype, 
						a.idx, a.Activity, a.VehicleID,
						a.T_10_8, a.T_10_23,
						a.T_10_8_H, a.T_10_23_H,
						a.T_10_19, a.T_10_96,
						a.StartMileage, a.EndMileage,
						a.Hospital, a.HospitalName, a.MoveUp, a.crewList,
						a.Alias
					from ((activity_vehicle a join vehicles b on a.vehicleid = b.idx)
							join vehicletypes c on b.vehicletype = c.idx)
					where a.activity = @EventID
					order by a.activity asc,
						b.vehicleid 
				--update @resSet set HospitalName = a.HospitalName from HospitalNames a where Hospital + 1 = a.idx
				update @resSet set HospitalName = a.HospitalName from HospitalNames a where Hospital = a.idx
				select * from @resSet
				end
				 ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
