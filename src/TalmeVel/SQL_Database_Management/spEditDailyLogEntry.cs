/*
 * Installs EditDailyLogEntry at version 1.1 on the primary database only; the procedure overwrites
 * the user name, computer and issue text of one DailyLogs row chosen by idx.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	#region spEditDailyLogEntry
	class spEditDailyLogEntry : SqlDbMgmt
	{
		string entityName = "EditDailyLogEntry";
		string entityType = "Procedure";

		public spEditDailyLogEntry() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn, false);
				FillRoutinesTable(true);
				if (!CheckForUpdate(this.entityType, this.entityName, 1, 1))
				{
					InstallRoutine(1, 1);
				}
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			// Inputs are trimmed before the update, so '  night shift  ' is stored as 'night
			// shift'; values longer than the declared parameter lengths (50, 50, 2048) are
			// truncated to those lengths on entry, and an unknown idx updates no row.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@userName as nvarchar(50),
					@computer as nvarchar(50),
					@entry as nvarchar(2048),
					@idx as int
				as
				begin
					select @userName = LTRIM(RTRIM(@userName))
					select @computer = LTRIM(RTRIM(@computer))
					select @entry = LTRIM(RTRIM(@entry))
					begin transaction
					update DailyLogs set UserName=@userName, Computer=@computer, Issue=@entry where idx=@idx
					commit
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spEditDailyLogEntry
}
