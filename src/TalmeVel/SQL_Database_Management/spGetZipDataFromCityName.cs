/*
 * Defines and versions the GetZipDataFromCityName stored procedure, which finds primary ZIP code
 * rows whose city sounds like or starts with a given name. Only a primary connection installs it,
 * at version 1.3, and the change-number overload does nothing.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spGetZipDataFromCityName : SqlDbMgmt
	{
		private string entityName = "GetZipDataFromCityName";
		private string entityType = "Procedure";
		public spGetZipDataFromCityName()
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

			// After trimming @city, the first insert takes SOUNDEX matches. The second adds prefix
			// matches whose idx is not yet in @t1, so no row appears twice; 'Spring', for example,
			// also picks up 'Springfield' through the prefix test. Rows need InRange = 1 unless
			// @allCodes is 1. Both inserts use select * by position, so ZipCodes must keep these
			// ten columns in this order.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@city nvarchar(255),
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
					insert into @t1
						select * from ZipCodes where (InRange=1 or @allCodes=1) and SOUNDEX(@city) = SOUNDEX(City)  and locationtype like 'primary'
						
					insert into @t1
						select * from ZipCodes 
						where (InRange = 1 or @allCodes=1) and City like @city + '%' and LocationType like 'primary' and 
						idx not in (select idx from @t1)
					select * from @t1 order by City, State
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
