/*
 * Keeps the GetPlaceMarkMatchingLatLng stored procedure at version 1.0, but only when Execute is
 * called with isPrimary true; calls for other connections do nothing.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetPlaceMarkMatchingLatLng : SqlDbMgmt
	{
		#region Public Methodes

		public spGetPlaceMarkMatchingLatLng()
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
			// Returns the Placemark rows whose Lat and Lng equal the float arguments exactly, with
			// no tolerance, so a coordinate that differs in its last digit does not match.
			string commandText =
				generateMethod + @" " + entityType + @" [dbo].[" + entityName + @"]
					@Lat float,
					@Lng float
				as
				begin
					select * from Placemark where Lat = @Lat and Lng = @Lng
				end ";
			ExecuteNonQuery(commandText, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		#endregion

		private string entityName = "GetPlaceMarkMatchingLatLng";
		private string entityType = "Procedure";

	}
}
