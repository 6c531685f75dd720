/*
 * Defines and versions the GetVehicleDataForMaint stored procedure, which returns two result sets:
 * first the same ordered vehicle list with a used-in-any-activity flag, then the VehicleContact
 * rows of those vehicles. Execute installs through InstallRoutine when CheckForUpdate returns
 * false for version 1.4, and InstallRoutine records that version after sending the definition. The
 * change-number overload installs nothing and only shows a message naming the procedure.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spGetVehicleDataForMaint : SqlDbMgmt
	{
		private string entityName = "GetVehicleDataForMaint";
		private string entityType = "Procedure";
		public spGetVehicleDataForMaint()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 4)) InstallRoutine(1, 4);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			// This overload neither prepares the connection nor touches the database; it only
			// shows a topmost message box, so installing requires the two-argument Execute.
			WELRITRO.Common.TopMostMessageBox.Show("Must use primary execute method for " + entityName);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string createMethod = GetGenerateMethod(entityType, entityName);

			// A caller that wants the contacts has to move past the vehicle list to the second
			// result set. The second loop reuses @ctr and @limit over the same lclIdx sequence. It
			// copies every VehicleContact row whose vehicleIdx equals the vehicle's idx into @t2,
			// taking vehicleID from @t1's display VehicleID. Vehicles without contacts add
			// nothing, and an empty @t1 leaves @t2 empty. For example, a vehicle with two contact
			// rows adds two @t2 rows sharing its VehicleID. The final set is ordered by the
			// contact's own idx, not by vehicle order.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
				as
				BEGIN
					set nocount on
	
					declare @t1 table
					(
						lclIdx integer unique identity,
						idx integer,
						VehicleID nchar(10),
						VehicleType nvarchar(50),
						VehicleUsed bit,
						Active bit,
						ColorStatus int,
						crewList nvarchar(800)
					)
				declare @t2 table
				(
					idx int,
					vehicleIdx int,
					vehicleID nvarchar(100),
					Enabled bit,
					contactRef nvarchar(100),
					WantWx bit,
					WantMap bit
				)

					insert into @t1 (idx, VehicleID, VehicleType, Active, ColorStatus, crewList) select a.idx, a.VehicleID, b.VehicleType, a.active, a.ColorStatus, a.crewList from Vehicles a join VehicleTypes b on a.VehicleType = b.idx where b.VehicleType like 'Ambulance' and a.VehicleID not like '*%' and a.VehicleID not like '#%' order by b.VehicleType, a.VehicleID
					insert into @t1 (idx, VehicleID, VehicleType, Active, ColorStatus, crewList) select a.idx, a.VehicleID, b.VehicleType, a.active, a.ColorStatus, a.crewList from Vehicles a join VehicleTypes b on a.VehicleType = b.idx where b.VehicleType not like 'Ambulance' and a.VehicleID not like '*%' and a.VehicleID not like '#%' order by a.VehicleID
					insert into @t1 (idx, VehicleID, VehicleType, Active, ColorStatus, crewList) select a.idx, a.VehicleID, b.VehicleType, a.active, a.ColorStatus, a.crewList from Vehicles a join VehicleTypes b on a.VehicleType = b.idx where a.VehicleID like '*%' or a.VehicleID like '#%' order by a.VehicleID
	
					declare @ctr int
					declare @limit int
	
					select @ctr = 0
					select @limit = max(lclIdx) from @t1
	
					while (@ctr < @limit)
					begin
						select @ctr = @ctr + 1
						declare @searchVehicle int
						declare @searchResult bit
						declare @searchCount int
		
						select @searchResult = 0
		
						select @searchVehicle = idx from @t1 where lclIdx = @ctr
						select @searchResult = count (*) from activity_vehicle where vehicleID = @searchVehicle
						if (@searchResult > 0)
							select @searchResult = 1
						update @t1 set VehicleUsed = @searchResult where lclIdx = @ctr
					end
					select idx, VehicleID, VehicleType, VehicleUsed, Active, ColorStatus, crewList from @t1


					select @ctr = 0
					select @limit = max(lclIdx) from @t1
					while (@ctr < @limit)
					begin
						select @ctr = @ctr + 1
						declare @vehicleIdx int
						declare @vehicleID nvarchar(100)

						select @vehicleIdx = idx, @vehicleID = VehicleID from @t1 where lclIdx = @ctr
						if (exists(select * from VehicleContact where vehicleIdx = @vehicleIdx))
						begin
							insert into @t2 (idx, vehicleIdx, vehicleID, Enabled, contactRef, WantWx, WantMap)
								select idx, vehicleIdx, @vehicleID, Enabled, contactRef, WantWx, WantMap from VehicleContact where vehicleIdx = @vehicleIdx
						end
					end
					select * from @t2 order by idx
				END
				 ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
