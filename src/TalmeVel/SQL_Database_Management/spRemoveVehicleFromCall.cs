/*
 * Installs version 1.3 of a procedure that detaches a vehicle, looked up by name, from an activity
 * and logs the change in UpdateInformation. Execute prepares, fills the routines table and
 * installs only when CheckForUpdate returns false. InstallRoutine then records the version.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spRemoveVehicleFromCall : SqlDbMgmt
    {
        private string entityName = "RemoveVehicleFromCall";
        private string entityType = "Procedure";

        public spRemoveVehicleFromCall() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 3))
            {
                InstallRoutine(1, 3);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMethod = GetGenerateMethod(entityType, entityName);

            // Both names are trimmed before the LIKE match. If no vehicle matches, @vehID stays
            // null and nothing is deleted or logged, yet the transaction commits; if several
            // match, @vehID takes one of their idx values. The log row uses UpdateType 4, and its
            // description reads like 'Removed Unit 7 from ' plus the run number. Under the default
            // null concatenation setting, a null RunNumber makes the whole description null.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@EventID int,
					@VehicleName nvarchar(50),
					@computer nvarchar(255)
				as
				begin
					begin transaction
					declare @vehID int

					select @vehID = idx from Vehicles where ltrim(rtrim(VehicleID)) like ltrim(rtrim(@VehicleName))

					if (@vehID is not null)
					begin
						delete from Activity_Vehicle where Activity = @EventID and VehicleID = @vehID

						declare @masterCatalog nvarchar(10)
						declare @masterIdx int
						select @masterCatalog = MasterCatalog, @masterIdx = MasterIdx from Activity where idx = @EventID
						declare @runNumber nvarchar(50)
						select @runNumber = RunNumber from Activity where idx = @EventID
						insert into UpdateInformation(EventID, MasterCatalog, MasterIdx, UpdateType, Computer, Description) values (@eventID, @masterCatalog, @masterIdx, 4, @computer, 'Removed ' + @vehicleName + ' from ' + @runNumber)
					end
					commit
				end
				 ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
