/*
 * Installs DeleteScheduledRun at version 1.1, a procedure that deletes the single ScheduledCalls
 * row whose idx equals its parameter; an unmatched idx deletes nothing.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spDeleteScheduledRun
	class spDeleteScheduledRun : SqlDbMgmt
	{
		string entityName = "DeleteScheduledRun";
		string entityType = "Procedure";

		public spDeleteScheduledRun() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 1))
			{
				InstallRoutine(1, 1);
			}
		}

		/// <summary>
		/// This overload only prepares the connection and reloads the routines table; it never
		/// checks the version or installs the procedure.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@idx as int
				as
				begin
					begin transaction
					delete from ScheduledCalls where idx = @idx
					commit
				end ";

			// SetVersionInfo follows ExecuteNonQuery so the stored version describes the procedure
			// text just sent.
			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spDeleteScheduledRun
}
