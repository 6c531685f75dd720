/*
 * Installs the ReadActiveUserMessages stored procedure at version 1.0 when the version check in
 * Execute fails; the change-number overload only prepares the connection.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spReadActiveUserMessages : SqlDbMgmt
	{
		private string entityName = "ReadActiveUserMessages";
		private string entityType = "Procedure";

		public spReadActiveUserMessages() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 0))
			{
				InstallRoutine(1, 0);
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
			// The procedure takes no parameters and returns every column of each DeveloperComms
			// row still marked processed = 0. MarkNoticesProcessed is what sets rows to 1.
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
				as
				begin
					select * from DeveloperComms where (processed = 0)
				end ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
