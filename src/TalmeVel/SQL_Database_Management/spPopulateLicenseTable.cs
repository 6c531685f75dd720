/*
 * Installs the PopulateLicenseTable stored procedure at version 1.1, but only on the primary
 * connection. The procedure stores an authorization text, key, person, organization and count in
 * ESSQualifier.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spPopulateLicenseTable : SqlDbMgmt
	{
		private string entityName = "PopulateLicenseTable";
		private string entityType = "Procedure";

		public spPopulateLicenseTable() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// When isPrimary is false this overload does nothing, not even Prepare.
			if (isPrimary)
			{
				Prepare(conn);
				FillRoutinesTable(true);

				if (!CheckForUpdate(entityType, entityName, 1, 1))
				{
					InstallRoutine(1, 1);
				}
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genMeth = GetGenerateMethod(entityType, entityName);
			// If ESSQualifier holds any row, the update targets idx 1 alone, so a table whose only
			// row has another idx is left unchanged. An empty table gets one inserted row.
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@expDate nvarchar(50),
					@key nvarchar(50),
					@person nvarchar(100),
					@org nvarchar(255),
					@cnt int
				as
				begin
					begin transaction
					if (exists(select * from ESSQualifier))
						update ESSQualifier set [Authorization] = @expDate, [LicenseKey] = @key, Person = @person, Organization = @org, SysCount = @cnt   where idx = 1
					else
						insert into ESSQualifier([Authorization], [LicenseKey], Person, Organization, SysCount) values (@expDate, @key, @person, @org, @cnt)
					commit
				end ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
