/*
 * Installs GetActivityTypes at version 1.2, a procedure returning ActivityTypes rows ordered by
 * idx, either all of them or only those flagged usable.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spGetActivityTypes
	class spGetActivityTypes : SqlDbMgmt
	{
		string entityName = "GetActivityTypes";
		string entityType = "Procedure";

		public spGetActivityTypes() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 2))
			{
				InstallRoutine(1, 2);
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
			// Passing 1 returns every type; 0 returns rows with canUse = 1, and a NULL flag also
			// takes that branch because NULL = 1 is not true.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@wantAllTypes as bit
				as
				begin
					if (@wantAllTypes = 1)
						select * from ActivityTypes order by idx
					else
						select * from ActivityTypes where canUse = 1 order by idx
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spGetActivityTypes
}
