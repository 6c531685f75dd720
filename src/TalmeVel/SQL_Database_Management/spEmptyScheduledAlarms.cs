/*
 * Installs EmptyScheduledAlarms at version 1.1, a parameterless procedure that deletes every row
 * of ScheduledRunAlarms in one transaction.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spEmptyScheduledAlarms
	class spEmptyScheduledAlarms : SqlDbMgmt
	{
		string entityName = "EmptyScheduledAlarms";
		string entityType = "Procedure";

		public spEmptyScheduledAlarms() { }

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
		/// Only prepares the connection and reloads the routines table; nothing is installed.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			// There is no WHERE clause, so every call clears the whole table; callers that need to
			// keep any alarm must not use this procedure.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
				as
				begin
					begin transaction
					delete from ScheduledRunAlarms
					commit
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spEmptyScheduledAlarms
}
