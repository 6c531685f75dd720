/*
 * Installs the SetVehicleColorStatus stored procedure, which sets the ColorStatus of one vehicle
 * and logs the change with the vehicle's ID in UpdateInformation, inside one transaction. Execute
 * ignores isPrimary and installs whenever CheckForUpdate returns false for version 1.5.
 * InstallRoutine runs the batch and then records that version.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// 
    /// *****************************************************************************************
    /// !!!!!STORED PROCEDURE MANAGER!!!!!
    /// *****************************************************************************************
    /// to edit a stored procedure change:
    /// 1) entityName to the new name of the stored procedure
    /// 2) the minor or major version number
    /// 3) the routine->SQLtext method's sql text
    /// 
    /// </summary>
    class spSetVehicleColorStatus : SqlDbMgmt
    {
        private string entityName = "SetVehicleColorStatus";
        private string entityType = "Procedure";

        public spSetVehicleColorStatus()
        {

        }

        /// <summary>
        /// The version check runs for every caller, primary or not.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 5))
            {
                InstallRoutine(1, 5);
            }
        }
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMeth = GetGenerateMethod(entityType, entityName);

            // vehicleID is read after the update only to build the log description. If no vehicle
            // has @vehicleIdx, the update changes nothing and @vName stays NULL. The log row is
            // still inserted, with a NULL description, because adding NULL to a string yields
            // NULL.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@vehicleIdx int,
					@colorStatus int,
					@computer nvarchar(255)
				as
				BEGIN
					begin transaction
					update Vehicles set ColorStatus = @colorStatus where idx = @vehicleIdx
					declare @vName nvarchar(50)
					select @vName = vehicleID from Vehicles where idx = @vehicleIdx
					insert into UpdateInformation(UpdateType, Computer, Description) values (4, @computer, 'Set vehicle availability status for ' + @vName)
					commit
				END
				 ";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            // Records the 1.5 pair that Execute passed in.
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
