/*
 * Installs a stored procedure that takes no parameters and returns idx, callGroup, callType and
 * callTypeDescriptionText for every row of callquickentrycodes.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetCallQuickEntryInformation : SqlDbMgmt
	{

		private string entityName = "GetCallQuickEntryInformation";
		private string entityType = "Procedure";
		public spGetCallQuickEntryInformation()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// Only the primary connection checks or installs this routine; with isPrimary false
			// this overload does nothing, not even Prepare.
			if (isPrimary)
			{
				Prepare(conn, false);
				FillRoutinesTable(true);
				if (!CheckForUpdate(entityType, entityName, 1, 0))
				{
					InstallRoutine(1, 0);
				}
			}
		}

		/// <summary>
		/// This overload never installs the routine, whatever the change number is.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string sql = GetGenerateMethod(entityType, entityName);
			sql = sql + @" " + entityType + @" [dbo].[" + entityName + @"]
				as
				begin
				select  idx, callGroup, callType, callTypeDescriptionText
					 from callquickentrycodes
				end
				 ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}
}
