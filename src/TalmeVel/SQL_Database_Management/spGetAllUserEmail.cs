/*
 * Installs GetAllUserEmail at version 1.3, which lists contact references, weather and map
 * preferences and names for active members who have not disabled all notifications.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spGetAllUserEmail
	class spGetAllUserEmail : SqlDbMgmt
	{
		string entityName = "GetAllUserEmail";
		string entityType = "Procedure";

		public spGetAllUserEmail() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 3))
			{
				InstallRoutine(1, 3);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			// The inner join yields one row per MemberContact entry, so a member with two contacts
			// appears twice and a member with none does not appear.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
				as
				begin
					select contactRef, WantWx, WantMap, Surname, GivenName from MemberContact a join Members b on a.memberIdx = b.idx where b.Active = 1 and b.disableAllNotifications = 0
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spGetAllUserEmail
}
