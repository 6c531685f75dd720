/*
 * Installs DeleteVehicleContextMenuItem at version 1.1, a procedure that deletes the
 * VehicleContextMenuItems row with the given idx inside a transaction.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spDeleteVehicleContextMenuItem
	class spDeleteVehicleContextMenuItem : SqlDbMgmt
	{
		string entityName = "DeleteVehicleContextMenuItem";
		string entityType = "Procedure";

		public spDeleteVehicleContextMenuItem() { }

		/// <summary>
		/// Unlike the daily-log installers, this one ignores isPrimary, so the check and install
		/// run on every connection passed in.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 1))
			{
				InstallRoutine(1, 1);
			}
		}

		/// <summary>
		/// Only prepares the connection and reloads the routines table; the procedure is neither
		/// checked nor installed here.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@idx as int
				as
				begin
					begin transaction
					delete from VehicleContextMenuItems where idx = @idx
					commit
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spDeleteVehicleContextMenuItem
}
