/*
 * Installs or updates the GetMatchingZip stored procedure, which looks up city and state for a
 * five-character zip code, and does so only on the primary database.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMatchingZip : SqlDbMgmt
	{ 
		private string entityName = "GetMatchingZip";
		private string entityType = "Procedure";

		//-----------------------------------------------------------------------------------------------
		// Constructors/Destructors 
		//-----------------------------------------------------------------------------------------------
		public spGetMatchingZip()
		{
		}

		//-----------------------------------------------------------------------------------------------
		// Execute
		//-----------------------------------------------------------------------------------------------
		/// <summary>
		/// Executes this database method
		/// </summary>
		/// <param name="conn">the db connection to operate with</param>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
            if (isPrimary) // Update only at primary
            {
                // Inside the isPrimary test, so a non-primary connection skips even Prepare and
                // the version check.
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 2))
                {
                    InstallRoutine(1, 2);
                }
            }
        }
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			// This overload prepares and fills the routines table whatever isPrimary says, but
			// never installs the procedure.
			Prepare(conn, false);
			FillRoutinesTable(true);

		}


		//-----------------------------------------------------------------------------------------------
		// InstallRoutine
		//-----------------------------------------------------------------------------------------------
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// @allCodes defaults to 0, which limits results to rows with InRange = 1; passing 1
			// drops that limit. The LIKE 'primary' pattern has no wildcard, so it matches only
			// 'primary', with case handled by the column's collation.
			string sql = GetGenerateMethod(entityType, entityName) +
				" " + entityType + " [dbo].[" + entityName + "]" +
				@"
					@zipCode nvarchar(5),
					@allCodes integer = 0
				as
				begin
					select FullZipCode, City, State from zipcodes where (InRange = 1 or @allCodes=1) and fullzipcode = @zipCode and locationtype like 'primary'
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");

			// Records version 1.2 after the procedure text has been run.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}
}
