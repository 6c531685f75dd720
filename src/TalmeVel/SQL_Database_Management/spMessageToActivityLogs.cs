/*
 * Installs the MessageToActivityLogs stored procedure at version 1.2. It appends a trimmed source
 * and message to ActivityLogs and prunes old entries in the same transaction.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spMessageToActivityLogs : SqlDbMgmt
	{
		private string entityName = "MessageToActivityLogs";
		private string entityType = "Procedure";

		public spMessageToActivityLogs() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 2))
			{
				InstallRoutine(1, 2);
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
			// The cutoff is 30 days before the server's current time, not before @timestamp.
			// Because the delete runs before the insert, a row inserted in this call with an older
			// @timestamp is kept until a later call removes it.
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@timestamp DateTime,
					@source nvarchar(50),
					@message nvarchar(2048)
				as
				begin
					declare @compareTime datetime
					select @compareTime = DateAdd(d, -30, GetDate())
					
					begin transaction
					delete from ActivityLogs where timestamp < @compareTime

					insert into ActivityLogs (timestamp, source, message) values (@timestamp, LTRIM(RTRIM(@source)), LTRIM(RTRIM(@message)))
					commit
				end ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
