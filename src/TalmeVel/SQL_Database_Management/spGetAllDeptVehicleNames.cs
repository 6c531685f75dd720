/*
 * Installs GetAllDeptVehicleNames at version 1.0, a procedure that returns every VehicleID in
 * Vehicles with surrounding spaces removed, in no guaranteed order.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spGetAllDeptVehicleNames
	class spGetAllDeptVehicleNames : SqlDbMgmt
	{
		string entityName = "GetAllDeptVehicleNames";
		string entityType = "Procedure";

		public spGetAllDeptVehicleNames() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 0))
			{
				InstallRoutine(1, 0);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			// The trimmed column keeps the name VehicleID through its alias, so readers can look
			// it up by that name; a padded value like ' E1 ' comes back as 'E1'.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					as
					begin
						select LTRIM(RTRIM(VehicleID)) as 'VehicleID' from Vehicles
					end
				 ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spGetAllDeptVehicleNames
}
