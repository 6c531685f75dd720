/*
 * Installs the AddCommentEntry stored procedure at version 1.1. Execute prepares the base class
 * and refreshes the routines table. When CheckForUpdate returns false, it builds the procedure
 * text behind the verb from GetGenerateMethod, runs it and records the version. The change-number
 * overload stops after the refresh.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spAddCommentEntry : SqlDbMgmt
	{
		string entityName = "AddCommentEntry";
		string entityType = "Procedure";

		public spAddCommentEntry()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
			// The same 1 and 1 are checked and then passed on, so the version recorded after
			// installing is the one checked here.
			if (!CheckForUpdate(entityType, entityName, 1, 1))
				InstallRoutine(1, 1);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string routineType = GetGenerateMethod(entityType, entityName);
			// One transaction stores the trimmed comment and an UpdateInformation row of type 1.
			// If no Activity row has idx @eventID, @runNumber stays NULL, and with the default
			// null concatenation setting so does Description.
			string cmd = routineType + @" " + entityType + " [dbo].[" + entityName + @"]
					@eventID int,
					@comment nvarchar(max),
					@computer as nvarchar(255)
				as
				begin
					begin transaction
					insert into Activity_DispatcherComments (ActivityID, Comment) values (@eventID, LTRIM(RTRIM(@comment)))
					declare @runNumber nvarchar(50)
					select @runNumber = RunNumber from Activity where idx = @eventID
					insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventID, 1, @computer, 'Added comment to ' + @runNumber)
					commit
				end ";

			ExecuteNonQuery(cmd, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
