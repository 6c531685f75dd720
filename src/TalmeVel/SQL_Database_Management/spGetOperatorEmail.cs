/*
 * Keeps the GetOperatorEmail stored procedure at version 1.2, installing it only when
 * CheckForUpdate answers false. The changeNumber overload does nothing.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetOperatorEmail : SqlDbMgmt
	{
		private string entityName = "GetOperatorEmail";
		private string entityType = "Procedure";

		public spGetOperatorEmail()
		{
		}

		#region Public Methodes

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 2))
			{
				InstallRoutine(1, 2);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Install the new version of our procedure
		/// </summary>
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(entityType, entityName);
			// Returns contactRef, WantWx and WantMap from each MemberContact row whose member is
			// active, has wantOperReq set and has disableAllNotifications cleared. A member with
			// several contact rows yields several rows.
			string commandText =
				generateMethod + @" " + entityType + @" [dbo].[" + entityName + @"]
				as
				begin
					select contactRef, WantWx, WantMap from MemberContact a join Members b on a.memberIdx = b.idx where b.Active = 1 and wantOperReq = 1 and b.disableAllNotifications = 0
				end ";
			ExecuteNonQuery(commandText, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		#endregion
	}
}
