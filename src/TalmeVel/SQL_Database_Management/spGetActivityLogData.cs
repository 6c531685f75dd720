/*
 * Installs GetActivityLogData at version 1.2, a procedure that first purges ActivityLogs rows
 * older than a cutoff and then returns log rows newest first.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spGetActivityLogData
	class spGetActivityLogData : SqlDbMgmt
	{
		string entityName = "GetActivityLogData";
		string entityType = "Procedure";

		public spGetActivityLogData() { }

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
			// The purge commits before the select runs. With @maxElements 50 the newest 50
			// remaining rows come back, including any stamped exactly at @compareTime; with -1
			// only rows strictly newer than @compareTime are returned, and 0 returns none.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@maxElements int,
					@compareTime DateTime
				as
				begin
					begin transaction
					delete from ActivityLogs where timestamp < @compareTime
					commit
					if (@MaxElements != -1)
						select top(@maxElements) * from ActivityLogs order by timestamp desc
					else
						select * from ActivityLogs where timestamp > @compareTime order by timestamp desc
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spGetActivityLogData
}
