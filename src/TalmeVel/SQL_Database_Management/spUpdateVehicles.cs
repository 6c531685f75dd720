/*
 * Installs or upgrades the UpdateVehicles procedure, which updates, deletes or adds a vehicle and
 * logs the action to UpdateInformation. Execute installs it when the recorded version is below
 * 1.6, ignoring isPrimary; the changeNumber overload does nothing.
 */
namespace TalmeVel.SQL_Database_Management
{
    internal class spUpdateVehicles : SqlDbMgmt
    {
		private string entityName = "UpdateVehicles";
		private string entityType = "Procedure";

		public spUpdateVehicles()
            : base()
		{}

		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
            FillRoutinesTable();
            if (!CheckForUpdate(entityType, entityName, 1, 6))
			{
				InstallRoutine(1, 6);
			}
		}

		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			// non-primary database instances don't/can't update
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genMethod = GetGenerateMethod(entityType, entityName);
			// The type name is turned into a VehicleTypes idx, which stays null if no type
			// matches. An existing idx updates the vehicle, and a negative idx deletes vehicle
			// -idx (-7 removes 7). Otherwise a vehicle is inserted only when the name is free.
			// @work starts as 'Created ' and only the update and delete branches change it. The
			// UpdateInformation row is written in every case, and @Active defaults to 1.
			string command = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@Name as nvarchar(10),
					@Type as nvarchar(50),
					@Active as Bit = 1,
					@computer nvarchar(255)
				as
				BEGIN
					begin transaction
					declare @deletedIdx int
					select @deletedIdx = convert(int, @idx) * -1

					declare @work nvarchar(20)
					select @work = 'Created '
	
					declare @vehicleType int
	
					select @vehicleType = idx from VehicleTypes where VehicleType = @Type
	
					if (exists(select * from Vehicles where idx = @idx))
					BEGIN
						update Vehicles
							set VehicleID = @Name,
								VehicleType = @vehicleType,
								Active = @Active
							where
								idx = @idx
						select @work = 'Updated '
					END
					else if @deletedIdx > 0
					begin
						delete from Vehicles where idx = @deletedIdx
						select @work = 'Deleted '
					end
					else if (not exists (select * from Vehicles where VehicleID = @Name))
					BEGIN
						insert into Vehicles
							(VehicleID, VehicleType, Active)
							values (@Name, @vehicleType, @Active)
		
					END
					insert into UpdateInformation(UpdateType, Computer, Description) values (4, @computer, @work + 'vehicle data for ' + @Name)
					commit
				END
				 ";

			ExecuteNonQuery(command);

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
