/*
 * Defines and versions the GetZipInfo stored procedure, which returns the ZipCodes rows for one
 * ZIP code. Only a primary connection installs it, at version 1.0.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spGetZipInfo : SqlDbMgmt
	{
		private string entityName = "GetZipInfo";
		private string entityType = "Procedure";
		public spGetZipInfo()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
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

			// The trimmed @zipCode is used as a LIKE pattern, so a plain code matches exactly,
			// while a value ending in '%' returns every code with that prefix.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@zipCode nvarchar(10)
				as
				begin
					select @zipCode = LTRIM(RTRIM(@zipCode))
					select * from ZipCodes where FullZipCode like @zipCode
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
