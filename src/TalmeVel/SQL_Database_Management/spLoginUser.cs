/*
 * Installs the LoginUser stored procedure, which reports a login result as one selected value. It
 * returns -1 when the login name is unknown or the matched role is not above zero, 0 when the
 * password is checked and does not match, and otherwise the member's role. Execute without a
 * change number installs version 1.4 when the version check fails; the other overload only
 * prepares.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spLoginUser : SqlDbMgmt
	{
		private string entityName = "LoginUser";
		private string entityType = "Procedure";

		public spLoginUser() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 4))
			{
				InstallRoutine(1, 4);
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
			// For example, with @ignorePassword = 1, a known member with role 2 gets 2 whatever
			// password is sent. With @ignorePassword = 0 and a wrong password, the result is 0
			// before any role is read.
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@userName nvarchar(50),
					@password nvarchar(50),
					@ignorePassword bit
				AS

				BEGIN
					if (not exists(select * from members where loginName = @userName))
						select -1
					else if ((@ignorePassword = 0) and (not exists(select * from Members where loginName = @userName and password = @password)))
						select 0
					else if (exists(select * from Members where loginName = @userName and ((password = @password) or (@ignorePassword = 1)) and role > 0))
						select role from Members where loginName = @userName and ((password = @password) or (@ignorePassword = 1))
					else
						select -1
					-- else if (exists(select * from Members where loginName like @userName and ((password = @password) or (@ignorePassword = 1)) and role = 3))
					--  	select 3
					--else
					--begin
					--	declare @dispatchName nvarchar(100)
					--	select @dispatchName = surname + ', ' + givenname from Members where loginName = @userName
					--	if (exists (select * from Dispatchers where Dispatcher = @dispatchName))
					--		select 2
					--	else
					--		select 1
					--end
				END
				 ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
