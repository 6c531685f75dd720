using System.Data.SqlClient;
using System.Linq;
using System.Diagnostics;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Installs or refreshes the GetTraumaCallMasterInfo procedure when its stored version is below
	/// 1.5.
	/// </summary>
	class spGetTraumaCallMasterInfo : SqlDbMgmt
	{
		#region Entity Info

		private string entityName = "GetTraumaCallMasterInfo";
		private string entityType = "Procedure";

		#endregion Entity Info

		public spGetTraumaCallMasterInfo() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			// Fill the t_Routines table with the list of known routines installed on a ESS Server
			FillRoutinesTable(true);

			// With major/minor version numbers and the name and routine type, check for an update
			if (!CheckForUpdate(entityType, entityName, 1, 5))
			{
				// Must carry the same numbers as the check above so the recorded version stops
				// further reinstalls.
				InstallRoutine(1, 5);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			// Nothing to change since the initial change.
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string p = GetGenerateMethod(entityType, entityName);
			// Returns the single call whose idx equals @activityIdx, from Activity when
			// @showArchives is 0 and from HistActivity for any other value; an unknown idx yields
			// an empty result.
			string sql1 = p + " " + entityType + " [dbo].[" + entityName + "]"+ @"
					@activityIdx as int,
					@showArchives as int
				as
				begin
					if (@showArchives = 0)
						select RunNumber, ActivityAddress, ActivityCity, ActivityState, ActivityZip, DispatchLocation, DispatchTime from Activity where idx = @activityIdx
					else
						select RunNumber, ActivityAddress, ActivityCity, ActivityState, ActivityZip, DispatchLocation, DispatchTime from HistActivity where idx = @activityIdx
				end";

			ExecuteNonQuery(sql1, "InstallRoutine");

			// Written only after the install call has returned.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
