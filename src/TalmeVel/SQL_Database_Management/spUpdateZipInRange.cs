/*
 * Installs or upgrades UpdateZipInRange, a procedure that sets the InRange flag of one ZipCodes
 * row by idx. Execute installs it only on the primary database, when the recorded version is below
 * 1.1; the changeNumber overload only prepares.
 */
namespace TalmeVel.SQL_Database_Management
{
    internal class spUpdateZipInRange : SqlDbMgmt
    {
		private string entityName = "UpdateZipInRange";
		private string entityType = "Procedure";

		public spUpdateZipInRange()
            : base()
		{}

		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn);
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
			// No row is added when idx is absent; the update simply affects nothing.
			string command = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@idx int,
					@InRangeValue bit
				as
				begin
					begin transaction
					update ZipCodes set InRange = @InRangeValue where idx = @idx
					commit
				end ";

			ExecuteNonQuery(command);

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
