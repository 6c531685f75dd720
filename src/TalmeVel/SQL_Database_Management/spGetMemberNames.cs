/*
 * Keeps the GetMemberNames stored procedure at version 1.0, installing it only when CheckForUpdate
 * answers false. The changeNumber overload only prepares and loads the routines table.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMemberNames : SqlDbMgmt
	{
		private string entityName = "GetMemberNames";
		private string entityType = "Procedure";

		public spGetMemberNames()
		{
		}

		#region Public Methodes

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 0))
			{
				InstallRoutine(1, 0);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Install the new version of our procedure
		/// </summary>
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(entityType, entityName);
			// Each row is Surname, a comma and a space, then GivenName, sorted by surname and then
			// given name. Under default SQL Server settings, a NULL in either part makes that
			// MemberName NULL.
			string commandText =
				generateMethod + @" " + entityType + @" [dbo].[" + entityName + @"]
				as
				begin
					select Surname + ', ' + GivenName as 'MemberName' from Members order by Surname, GivenName
				end ";
			ExecuteNonQuery(commandText, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		#endregion
	}
}
