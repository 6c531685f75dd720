/*
 * Defines the GetVehicleTypes stored procedure, which returns all rows and columns of
 * VehicleTypes, and installs it through InstallRoutine when CheckForUpdate returns false for
 * version 1.0.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spGetVehicleTypes : SqlDbMgmt
	{
		private string entityName = "GetVehicleTypes";
		private string entityType = "Procedure";
		public spGetVehicleTypes()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 0)) InstallRoutine(1, 0);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string createMethod = GetGenerateMethod(entityType, entityName);

			// Because it uses select *, the columns returned follow whatever columns VehicleTypes
			// has when the procedure runs.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					select * from VehicleTypes
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
