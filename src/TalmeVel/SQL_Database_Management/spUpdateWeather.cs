/*
 * Installs or upgrades UpdateWeather, a procedure that stores a reading per city and state.
 * Execute works only on the primary database and installs the procedure when the recorded version
 * is below 1.1. The changeNumber overload only binds the connection and loads the routine list.
 */
namespace TalmeVel.SQL_Database_Management
{
    internal class spUpdateWeather : SqlDbMgmt
    {
		private string entityName = "UpdateWeather";
		private string entityType = "Procedure";

		public spUpdateWeather()
            : base()
		{}

		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				// false is the default, so the shared table flag is kept as it is.
				Prepare(conn, false);
				FillRoutinesTable();
				if (!CheckForUpdate(entityType, entityName, 1, 1))
				{
					InstallRoutine(1, 1);
				}
			}
		}

		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn);
			FillRoutinesTable();
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genMethod = GetGenerateMethod(entityType, entityName);
			// Every row whose City and State match by LIKE is updated; only when none match is a
			// row inserted. A new reading for a known place therefore overwrites the old one
			// rather than adding a row.
			string command = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@timeOfReading as DateTime,
					@City as nvarchar(100),
					@State as nvarchar(2),
					@Zip as nvarchar(10),
					@Weather as nvarchar(250)
				as
				begin
					begin transaction
					if (exists(select * from WeatherInfo where City like @City and State like @State))
						update WeatherInfo set TimeStamp = @timeOfReading, Zip = @Zip, Weather = @Weather where City like @City and State like @State
					else
						insert into WeatherInfo (TimeStamp, City, State, Zip, Weather) values (@timeOfReading, @City, @State, @Zip, @Weather)
					commit
				end ";

			ExecuteNonQuery(command);

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
