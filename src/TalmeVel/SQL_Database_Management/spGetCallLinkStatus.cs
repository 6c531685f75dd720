/*
 * Installs a stored procedure that counts the Activity rows whose MasterCatalog and MasterIdx
 * equal @fdNum and @eventNum, and returns that number as a one-row column named Count. The plain
 * Execute calls Prepare and FillRoutinesTable, then builds and runs the routine at version 1.3
 * only when CheckForUpdate returns false. The overload that takes a change number stops after
 * FillRoutinesTable.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetCallLinkStatus : SqlDbMgmt
	{
		private string entityName = "GetCallLinkStatus";
		private string entityType = "Procedure";
		public spGetCallLinkStatus()
		{
		}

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

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string sql = GetGenerateMethod(entityType, entityName);
			sql = sql + @" " + entityType + @" [dbo].[" + entityName + @"]
					@fdNum as int,
					@eventNum as int
				as
				begin
					select count(*) as 'Count' from Activity where MasterCatalog = @fdNum and MasterIdx = @eventNum
					-- select coalesce(ActivityType, 0) as 'ActivityType' from Activity where MasterCatalog = @fdNum and MasterIdx = @eventNum
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
