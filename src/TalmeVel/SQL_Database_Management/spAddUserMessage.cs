/*
 * Installs the AddUserMessage stored procedure at version 1.2. Execute prepares, refreshes the
 * routines table and, when CheckForUpdate returns false, builds, runs and records it; the
 * change-number overload only refreshes. The procedure inserts one DeveloperComms row per call.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spAddUserMessage : SqlDbMgmt
    {
        string entityName = "AddUserMessage";
        string entityType = "Procedure";

        public spAddUserMessage()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
			Prepare(conn, false);

			FillRoutinesTable(true);
			// The version pair 1 and 2 is checked here and recorded after the install.
			if (!CheckForUpdate(entityType, entityName, 1, 2))
				InstallRoutine(1, 2);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string routineType = GetGenerateMethod(entityType, entityName);
			// Message, recipient and colour are trimmed, but the hyperlink is stored as given. The
			// timestamp comes from the server's getdate() rather than from the caller, and
			// expiration and duration pass through unchanged.
			string cmd = routineType + @" " + entityType + " [dbo].[" + entityName + @"]
					@message nvarchar(200),
					@canProcess bit,
					@recipient nvarchar(50),
					@color nvarchar(50),
					@expiration datetime,
					@duration int,
					@hyperlink nvarchar(300)
				as
				begin
					select @message = LTRIM(RTRIM(@message))
					select @recipient = LTRIM(RTRIM(@recipient))
					select @color = LTRIM(RTRIM(@color))
					begin transaction
					insert into DeveloperComms (timestamp, message, CanProcess, Recipient, Color, Expiration, Duration, HyperLink)
						VALUES (getdate(), @message, @canProcess, @recipient, @color, @expiration, @duration, @hyperlink)
					commit
				end ";

            ExecuteNonQuery(cmd, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
