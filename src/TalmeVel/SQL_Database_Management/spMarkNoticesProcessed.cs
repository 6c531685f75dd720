/*
 * Installs the MarkNoticesProcessed stored procedure at version 1.1. It sets processed = 1 on
 * DeveloperComms rows, so ReadActiveUserMessages, which selects only rows with processed = 0, no
 * longer returns them.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spMarkNoticesProcessed : SqlDbMgmt
	{
		private string entityName = "MarkNoticesProcessed";
		private string entityType = "Procedure";

		public spMarkNoticesProcessed() : base() { }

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
			// A row matches on recipient or recipient type, and must also match on message. All
			// three comparisons use LIKE after trimming, so % and _ in the inputs act as wildcards
			// rather than literal characters.
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@recipient nvarchar(50),
					@recipientType nvarchar(50),
					@message nvarchar(200)
				as
				begin
					select @recipient = LTRIM(RTRIM(@recipient))
					select @recipientType = LTRIM(RTRIM(@recipientType))
					select @message = LTRIM(RTRIM(@message))
					begin transaction
					update DeveloperComms set processed = 1 where (recipient like @recipient or recipientType like @recipientType ) and message like @message
					commit
				end ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
