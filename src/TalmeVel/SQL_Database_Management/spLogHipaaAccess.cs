/*
 * Defines and versions the LogHipaaAccess stored procedure, which writes one HipaaAccess row per
 * call recording when, from which computer and by which user a record was accessed. Execute
 * installs it when CheckForUpdate returns false for version 1.1.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spLogHipaaAccess : SqlDbMgmt
	{
		private string entityName = "LogHipaaAccess";
		private string entityType = "Procedure";
		public spLogHipaaAccess()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 1)) InstallRoutine(1, 1);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string createMethod = GetGenerateMethod(entityType, entityName);

			// All five string parameters are trimmed before the insert, while @recordTime and
			// @eventID pass through unchanged. The user column is bracketed because USER is a
			// reserved word in T-SQL, and the single insert runs inside its own transaction.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@recordTime as DateTime,
					@computer as nvarchar(255),
					@user as nvarchar(255),
					@access as nvarchar(255),
					@recordTitle as nvarchar(255),
					@runNumber as nvarchar(30),
					@eventID as int
				as
				begin
					select @computer = LTRIM(RTRIM(@computer))
					select @user = LTRIM(RTRIM(@user))
					select @access = LTRIM(RTRIM(@access))
					select @recordTitle = LTRIM(RTRIM(@recordTitle))
					select @runNumber = LTRIM(RTRIM(@runNumber))

					begin transaction
					insert into HipaaAccess (RecordTime, computer, [user], access, recordTitle, runNumber, eventID)
								VALUES(@recordTime, @computer, @user, @access, @recordTitle, @runNumber, @eventID)
					commit
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
