/*
 * Installs or updates the GetMemberContactDataFromDisplayName stored procedure, which returns
 * every enabled contact row for members whose "Surname, GivenName" text matches a LIKE pattern.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMemberContactDataFromDisplayName : SqlDbMgmt
	{ 
		private string entityName = "GetMemberContactDataFromDisplayName";
		private string entityType = "Procedure";

		//-----------------------------------------------------------------------------------------------
		// Constructors/Destructors 
		//-----------------------------------------------------------------------------------------------
		public spGetMemberContactDataFromDisplayName()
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
			// Version 1.0 is the target, and isPrimary is not consulted.
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 0))
			{
				InstallRoutine(1, 0);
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
			// @displayName is used as a LIKE pattern against Surname + ', ' + GivenName, so a
			// caller can pass a value ending in '%' to match every given name starting with the
			// text before it. With the default NULL handling, a NULL surname or given name makes
			// the concatenation NULL, and that member never matches.
			string sql = GetGenerateMethod(entityType, entityName) +
				" " + entityType + " [dbo].[" + entityName + "]" +
				@"
					@displayName nvarchar(200)
				as
				begin
					select a.* from memberContact a join members b on b.idx = a.memberIdx 
						where b.Surname + ', ' + b.GivenName like @displayName and a.Enabled = 1
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}
}
