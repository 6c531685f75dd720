/*
 * Installs or upgrades the UpdateVehicleContact stored procedure, which can clear a vehicle's
 * contacts and add one contact. Execute installs it when the recorded version is below 1.2; the
 * changeNumber overload only shows a message.
 */
namespace TalmeVel.SQL_Database_Management
{
    internal class spUpdateVehicleContact : SqlDbMgmt
    {
		private string entityName = "UpdateVehicleContact";
		private string entityType = "Procedure";

		public spUpdateVehicleContact()
            : base()
		{}

		/// <summary>
		/// isPrimary is ignored here.
		/// </summary>
		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
            FillRoutinesTable();
            if (!CheckForUpdate(entityType, entityName, 1, 2))
			{
				InstallRoutine(1, 2);
			}
		}

        // only for primary
		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			WELRITRO.Common.TopMostMessageBox.Show("Must use primary execute method for " + entityName);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// Uses the same CREATE or ALTER choice and the same version recording as the other
			// installers, so FillRoutinesTable must run before this.
			string genMethod = GetGenerateMethod(entityType, entityName);
			string command = @"";
			// When clearAllContacts is 1, the vehicle's rows are deleted before anything else. A
			// row is added only when hasData is 1 and vehicleIdx is not negative. A vehicleIdx of
			// 0 means the vehicle is looked up by VehicleID.
			command = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@vehicleIdx int,
					@vehicleID nvarchar(10),
					@hasData bit,
					@Enabled bit,
					@contactRef nvarchar(100),
					@wantWx bit,
					@wantMap bit,
					@clearAllContacts bit
				as
				BEGIN
					begin transaction
					if (@clearAllContacts = 1)
						delete from VehicleContact where vehicleIdx = @vehicleIdx

					if ((@hasData = 1) and (@vehicleIdx >= 0))
					begin
						if (@vehicleIdx = 0)
							select @vehicleIdx = idx from Vehicles where VehicleID = @VehicleID
						if (@vehicleIdx is not null)
							INSERT INTO VehicleContact (vehicleIdx, Enabled, contactRef, WantWx, WantMap)
								VALUES (@vehicleIdx, @Enabled, @contactRef, @wantWx, @wantMap)
					end
					commit
				END
				 ";

            ExecuteNonQuery(command);

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
