/*
 * Installs GetActivityNotifications at version 1.0, a read-only procedure returning the timestamp
 * and request of at most 100 Activity_Notifications rows, newest first.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spGetActivityNotifications
	class spGetActivityNotifications : SqlDbMgmt
	{
		string entityName = "GetActivityNotifications";
		string entityType = "Procedure";

		public spGetActivityNotifications() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 0))
			{
				InstallRoutine(1, 0);
			}
		}

		/// <summary>
		/// Only prepares the connection and reloads the routines table.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			// No transaction is opened because nothing is modified; fewer than 100 rows are
			// returned when the table holds fewer.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
				as
				begin
					select top 100 timestamp, request from Activity_Notifications order by timestamp desc
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spGetActivityNotifications
}
