/*
 * Installs the DeleteDailyLogEntry stored procedure, which removes one DailyLogs row by idx, but
 * only when Execute is called for the primary database and CheckForUpdate reports that version 1.1
 * is not in place.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spDeleteDailyLogEntry
	class spDeleteDailyLogEntry : SqlDbMgmt
	{
		string entityName = "DeleteDailyLogEntry";
		string entityType = "Procedure";

		public spDeleteDailyLogEntry() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// Non-primary connections skip preparation and installation entirely, so on them this
			// procedure is never created or upgraded.
			if (isPrimary)
			{
				Prepare(conn, false);
				FillRoutinesTable(true);
				if (!CheckForUpdate(this.entityType, this.entityName, 1, 1))
				{
					InstallRoutine(1, 1);
				}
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
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@recordIdx as int
				as
				begin
					begin transaction
					delete from DailyLogs where idx = @recordIdx
					commit
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spDeleteDailyLogEntry
}
