/*
 * Installs or upgrades UpdateVehicleContextMenuItem, a procedure that trims and saves the text of
 * one existing menu item by idx. Execute installs it when the recorded version is below 1.1. The
 * changeNumber overload only binds the connection and loads the routine list.
 */
namespace TalmeVel.SQL_Database_Management
{
    internal class spUpdateVehicleContextMenuItem : SqlDbMgmt
    {
		private string entityName = "UpdateVehicleContextMenuItem";
		private string entityType = "Procedure";

		public spUpdateVehicleContextMenuItem()
            : base()
		{}

		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
            FillRoutinesTable();
            if (!CheckForUpdate(entityType, entityName, 1, 1))
			{
				InstallRoutine(1, 1);
			}
		}

		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn);
            FillRoutinesTable();
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genMethod = GetGenerateMethod(entityType, entityName);
			// Both texts are trimmed on both sides before the update. An idx with no row changes
			// nothing, because there is no insert branch.
			string command = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@MenuText nvarchar(50),
					@TextToGenerate nvarchar(100)
				as
				begin
					begin transaction
					select @MenuText = LTRIM(RTRIM(@MenuText))
					select @TextToGenerate = LTRIM(RTRIM(@TextToGenerate))
					update VehicleContextMenuItems set MenuText = @MenuText, TextToGenerate = @TextToGenerate where idx = @idx
					commit
				end ";

			ExecuteNonQuery(command);

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
