/*
 * Keeps the GetMemberFontSize stored procedure at version 1.1, and Execute installs it only when
 * CheckForUpdate answers false. The changeNumber overload only prepares the connection and loads
 * the routines table.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMemberFontSize : SqlDbMgmt
	{
		private string entityName = "GetMemberFontSize";
		private string entityType = "Procedure";

		public spGetMemberFontSize()
		{
		}

		#region Public Methodes

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 1))
			{
				InstallRoutine(1, 1);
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
			// The procedure returns the FontSize column of Members rows matched by like, so % or _
			// in @loginName act as wildcards and can return more than one row.
			string commandText =
				generateMethod + @" " + entityType + @" [dbo].[" + entityName + @"]
					@loginName nvarchar(100)
				as
				begin
					select FontSize from Members where loginName like @loginName
				end
				 ";
			ExecuteNonQuery(commandText, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		#endregion
	}
}
