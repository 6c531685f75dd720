/*
 * Empties transient tables on each run of the two-argument Execute: the primary database loses its
 * WeatherInfo and Activity_Notifications rows, the secondary loses only Activity_Notifications,
 * and the versioned Execute does nothing.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblCleaning : SqlDbMgmt
	{
		public tblCleaning() : base()
		{

		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			DoCleaning(isPrimary);
		}

		public override void Execute(SqlConnection connection, bool isPrimaryDB, int changeNumber)
		{
		}

		public void DoCleaning(bool isPrimary)
		{
			// The Placemark and PositionRecord lines are SQL comments and do not run.
			string script = "\r\n\t\t\t\tTRUNCATE TABLE WeatherInfo\r\n\t\t\t\t-- TRUNCATE TABLE Placemark\r\n\t\t\t\t-- TRUNCATE TABLE PositionRecord\r\n\t\t\t\tTRUNCATE TABLE Activity_Notifications\r\n\t\t\t\t";

			if (!isPrimary)
			{
				script = "TRUNCATE TABLE Activity_Notifications";
			}

			ExecuteNonQuery(script, "DoCleaning");
		}
	}
}
