/*
 * Installs the MessageToActivityNotifications stored procedure at version 1.1 when Execute's
 * version check fails; the change-number overload only prepares the connection.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spMessageToActivityNotifications : SqlDbMgmt
	{
		private string entityName = "MessageToActivityNotifications";
		private string entityType = "Procedure";

		public spMessageToActivityNotifications() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 1))
			{
				InstallRoutine(1, 1);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genMeth = GetGenerateMethod(entityType, entityName);
			// The single text parameter is trimmed and stored in the request column of
			// Activity_Notifications beside the caller's timestamp. Unlike MessageToActivityLogs,
			// nothing is pruned.
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@timestamp DateTime,
					@source nvarchar(200)
				as
				begin
					begin transaction
					insert into Activity_Notifications (timestamp, request) values (@timestamp, LTRIM(RTRIM(@source)))
					commit
				end ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
