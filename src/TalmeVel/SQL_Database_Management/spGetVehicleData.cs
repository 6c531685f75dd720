/*
 * Defines and versions the GetVehicleData stored procedure, which lists each vehicle joined to its
 * type name, along with its active flag, color status, crew list and a flag saying whether any
 * activity_vehicle row refers to it. Execute prepares the connection and routine table, then calls
 * InstallRoutine only when CheckForUpdate returns false for version 1.3. The overload that takes a
 * change number does the same preparation but never installs anything.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spGetVehicleData : SqlDbMgmt
	{
		private string entityName = "GetVehicleData";
		private string entityType = "Procedure";
		public spGetVehicleData()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 3)) InstallRoutine(1, 3);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string createMethod = GetGenerateMethod(entityType, entityName);

			// The three inserts load ambulances, then other types, then IDs starting with '*' or
			// '#', each sorted by VehicleID. INSERT with ORDER BY assigns the identity lclIdx in
			// that sequence, and the loop walks it from 1 to max(lclIdx). On an empty table @limit
			// is NULL, so the loop test is never true and no rows come back. Storing count(*) in
			// the bit @searchResult turns any nonzero count into 1: a vehicle with three activity
			// rows gets VehicleUsed = 1, and one with none gets 0.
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
				END
				 ";

			ExecuteNonQuery(sql, "InstallRoutine");
			// The version is written only after the definition has been sent, using the same
			// numbers Execute passed in.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
