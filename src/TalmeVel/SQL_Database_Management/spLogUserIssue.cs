/*
 * Installs the LogUserIssue stored procedure, which trims the machine, user, area and issue texts
 * and inserts one row into UserIssues with the caller's timestamp. Execute without a change number
 * prepares the connection, loads the routines table, and installs version 1.1 only when the
 * version check fails. The change-number overload only does the two preparation steps.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spLogUserIssue : SqlDbMgmt
	{
		private string entityName = "LogUserIssue";
		private string entityType = "Procedure";

		public spLogUserIssue() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
			FillRoutinesTable(true);

			// The 1, 1 checked here must match the pair passed to InstallRoutine, because that
			// pair is what SetVersionInfo records after the statement has been sent.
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
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@timestamp as DateTime,
					@machineName as nvarchar(50),
					@userName as nvarchar(50),
					@area as nvarchar(50),
					@issue as nvarchar(2048)
				as
				begin
					select @machineName = LTRIM(RTRIM(@machineName))
					select @userName = LTRIM(RTRIM(@userName))
					select @area = LTRIM(RTRIM(@area))
					select @issue = LTRIM(RTRIM(@issue))
					begin transaction
					insert into UserIssues (timestamp, computer, userName, area, issue) values (@timestamp, @machineName, @userName, @area, @issue)
					commit
				end ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
