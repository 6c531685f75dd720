/*
 * Installs or updates the GetMedicalEmail stored procedure, which returns contact references and
 * map and weather preferences for active members who asked for medic requests and have not
 * disabled notifications.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMedicalEmail : SqlDbMgmt
	{ 
		private string entityName = "GetMedicalEmail";
		private string entityType = "Procedure";

		//-----------------------------------------------------------------------------------------------
		// Constructors/Destructors 
		//-----------------------------------------------------------------------------------------------
		public spGetMedicalEmail()
		{
		}

		//-----------------------------------------------------------------------------------------------
		// Execute
		//-----------------------------------------------------------------------------------------------
		/// <summary>
		/// Executes this database method
		/// </summary>
		/// <param name="conn">the db connection to operate with</param>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// isPrimary is not consulted, so the routine is installed on whatever connection is
			// passed in.
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 2))
			{
				InstallRoutine(1, 2);
			}
		}
		/// <summary>
		/// The change-number overload does nothing for this routine.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}


		//-----------------------------------------------------------------------------------------------
		// InstallRoutine
		//-----------------------------------------------------------------------------------------------
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// The procedure takes no parameters. The join returns one row per MemberContact row,
			// so a member with several contacts appears several times. Only the member's Active,
			// wantMedicReq and disableAllNotifications flags filter the result.
			string sql = GetGenerateMethod(entityType, entityName) +
				" " + entityType + " [dbo].[" + entityName + "]" +
				@"
				as
				begin
					select contactRef, WantWx, WantMap from MemberContact a join Members b on a.memberIdx = b.idx where b.Active = 1 and b.wantMedicReq = 1 and b.disableAllNotifications = 0
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}
}
