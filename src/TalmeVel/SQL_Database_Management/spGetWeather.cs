/*
 * Defines and versions the GetWeather stored procedure, which returns WeatherInfo rows for a city
 * and state that are no older than a given time.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spGetWeather : SqlDbMgmt
	{
		private string entityName = "GetWeather";
		private string entityType = "Procedure";
		public spGetWeather()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// Only a primary connection installs the procedure; with isPrimary false the call does
			// nothing.
			if (isPrimary)
			{
				Prepare(conn, false);
				FillRoutinesTable(true);
				if (!CheckForUpdate(entityType, entityName, 1, 0)) InstallRoutine(1, 0);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string createMethod = GetGenerateMethod(entityType, entityName);

			// The parameters sit on the left of LIKE, so the stored City and State values act as
			// the patterns. A stored City of '%' therefore matches any requested city, and rows
			// stamped before @oldestAllowed are dropped.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@oldestAllowed as DateTime,
					@City as nvarchar(100),
					@State as nvarchar(2)
				as
				begin
					select * from WeatherInfo where TimeStamp >= @oldestAllowed and @City like City and @State like State
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
