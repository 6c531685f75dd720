/*
 * Installs the AddVehicleContextMenuItem stored procedure at version 1.1, in the same order of
 * prepare, refresh, version check and install as the other procedure classes. The change-number
 * overload only refreshes the routines table.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spAddVehicleContextMenuItem : SqlDbMgmt
	{
		string entityName = "AddVehicleContextMenuItem";
		string entityType = "Procedure";

		public spAddVehicleContextMenuItem()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 1))
				InstallRoutine(1, 1);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// GetGenerateMethod's result is the verb placed in front of 'Procedure
			// [dbo].[AddVehicleContextMenuItem]'.
			string routineType = GetGenerateMethod(entityType, entityName);
			// Leading and trailing spaces are removed from both texts before the single insert, so
			// items that differ only by outer spaces are stored alike.
			string cmd = routineType + @" " + entityType + " [dbo].[" + entityName + @"]
					@MenuText nvarchar(50),
					@TextToGenerate nvarchar(100)
				as
				begin
					select @MenuText = LTRIM(RTRIM(@MenuText))
					select @TextToGenerate = LTRIM(RTRIM(@TextToGenerate))
					begin transaction
					insert into VehicleContextMenuItems (MenuText, TextToGenerate) values (@MenuText, @TextToGenerate)
					commit
				end ";

            ExecuteNonQuery(cmd, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
