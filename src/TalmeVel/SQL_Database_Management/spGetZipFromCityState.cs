/*
 * Defines and versions the GetZipFromCityState stored procedure, which finds primary ZIP code rows
 * in one state whose city sounds like or starts with a given name. Only a primary connection
 * installs it, at version 1.3, and the change-number overload does nothing.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spGetZipFromCityState : SqlDbMgmt
	{
		private string entityName = "GetZipFromCityState";
		private string entityType = "Procedure";
		public spGetZipFromCityState()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn, false);
				FillRoutinesTable(true);
				if (!CheckForUpdate(entityType, entityName, 1, 3)) InstallRoutine(1, 3);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string createMethod = GetGenerateMethod(entityType, entityName);

			// Both parameters are trimmed first. The state must then equal State exactly, while
			// the city is matched first by SOUNDEX and then by prefix, with the second insert
			// skipping any idx already in @t1 so no row repeats. InRange = 1 is required unless
			// @allCodes is 1, and select * fills @t1 by column position.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@city nvarchar(255),
					@state nvarchar(255),
					@allCodes integer = 0
				as
				begin
					declare @t1 table
					(
						idx integer,
						ZipCode integer,
						FullZipCode nvarchar(5),
						ZipCodeType nvarchar(255),
						City nvarchar(255),
						State nvarchar(255),
						LocationType nvarchar(255),
						Lat float,
						Long float,
						InRange bit
					)
					select @city = LTRIM(RTRIM(@city))
					select @state = LTRIM(RTRIM(@state))
					insert into @t1
						select * from ZipCodes where (InRange=1 or @allCodes=1) and SOUNDEX(@city) = SOUNDEX(City)  and State = @state  and locationtype like 'primary'
						
					insert into @t1
						select * from ZipCodes 
						where (InRange = 1 or @allCodes=1) and City like @city + '%' and State = @state  and LocationType like 'primary' and 
						idx not in (select idx from @t1)
					select * from @t1 order by City, State
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
