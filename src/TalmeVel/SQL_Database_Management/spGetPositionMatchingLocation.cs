/*
 * Keeps the GetPositionMatchingLocation stored procedure at version 1.0, installing it only on
 * calls with isPrimary true and only when CheckForUpdate answers false.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetPositionMatchingLocation : SqlDbMgmt
	{
		#region Public Methodes

		public spGetPositionMatchingLocation()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn, false);
				FillRoutinesTable(true);

				if (!CheckForUpdate(entityType, entityName, 1, 0))
				{
					InstallRoutine(1, 0);
				}
			}
		}

		/// <summary>
		/// changeNumber is not used; this overload only prepares the connection and loads the
		/// routines table.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

		}


		#endregion

		#region Private Methods

		/// <summary>
		/// Install the new version of our procedure
		/// </summary>
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(entityType, entityName);
			// Returns PositionRecord rows whose location matches the argument by like. The caller
			// controls matching with % and _, and an argument with no wildcards must match the
			// whole location.
			string commandText =
				generateMethod + @" " + entityType + @" [dbo].[" + entityName + @"]
					@location nvarchar(512)
				as
				begin
					select * from PositionRecord where location like @location
				end ";
			ExecuteNonQuery(commandText, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		#endregion

		private string entityName = "GetPositionMatchingLocation";
		private string entityType = "Procedure";

	}
}
