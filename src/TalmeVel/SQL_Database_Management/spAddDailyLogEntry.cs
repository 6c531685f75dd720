/*
 * Installs the AddDailyLogEntry stored procedure at version 1.1, but only when Execute runs with
 * isPrimary true; otherwise the first overload does nothing. The procedure trims the user,
 * computer and entry text, then inserts one DailyLogs row inside a transaction.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spAddDailyLogEntry : SqlDbMgmt
	{
		string entityName = "AddDailyLogEntry";
		string entityType = "Procedure";

		public spAddDailyLogEntry()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn, false);

				FillRoutinesTable(true);
				if (!CheckForUpdate(entityType, entityName, 1, 1))
					InstallRoutine(1, 1);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string routineType = GetGenerateMethod(entityType, entityName);
			// The timestamp column takes the caller's @logTime, not the server clock. Trimming is
			// done before the transaction opens, so the transaction covers only the insert.
			string cmd = routineType + @" " + entityType + " [dbo].[" + entityName + @"]
					@logTime as DateTime,
					@userName as nvarchar(50),
					@computer as nvarchar(50),
					@entry as nvarchar(2048)
				as
				begin
					select @userName = LTRIM(RTRIM(@userName))
					select @computer = LTRIM(RTRIM(@computer))
					select @entry = LTRIM(RTRIM(@entry))
					begin transaction
					insert into DailyLogs (timestamp, UserName, Computer, Issue) values (@logTime, @userName, @computer, @entry)
					commit
				end ";

			ExecuteNonQuery(cmd, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

}
