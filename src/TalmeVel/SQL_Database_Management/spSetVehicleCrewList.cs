/*
 * Installs the SetVehicleCrewList stored procedure, which stores a trimmed crew list on one
 * vehicle and logs the assignment with the vehicle's ID in UpdateInformation, inside one
 * transaction. Execute ignores isPrimary and installs when CheckForUpdate returns false for
 * version 1.3. InstallRoutine sends the batch and records that version.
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
    class spSetVehicleCrewList : SqlDbMgmt
    {
        private string entityName = "SetVehicleCrewList";
        private string entityType = "Procedure";

        public spSetVehicleCrewList()
        {

        }

        /// <summary>
        /// Any caller can trigger installation, since isPrimary is not checked.
        /// </summary>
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
            string genMeth = GetGenerateMethod(entityType, entityName);

            // The crew list is trimmed before storing, so ' A, B ' is saved as 'A, B'. If
            // @vehicleIdx matches no vehicle, nothing is updated and @vName remains NULL. The log
            // row is inserted anyway, with a NULL description, since concatenating NULL gives
            // NULL.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@vehicleIdx int,
					@crewList nvarchar(800),
					@computer nvarchar(255)
				as
				BEGIN
					begin transaction
					update Vehicles set crewList = LTRIM(RTRIM(@crewList)) where idx = @vehicleIdx
					declare @vName nvarchar(50)
					select @vName = vehicleID from Vehicles where idx = @vehicleIdx

					insert into UpdateInformation(UpdateType, Computer, Description) values (10, @computer, 'Assigned crew list to ' + @vName)
					commit
				END
				 ";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            // Records 1.3 once ExecuteNonQuery has returned.
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
