/*
 * Installs DeleteUserMessage at version 1.1, a procedure that removes DeveloperComms rows whose
 * message and recipient start with the given text.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spDeleteUserMessage
	class spDeleteUserMessage : SqlDbMgmt
	{
		string entityName = "DeleteUserMessage";
		string entityType = "Procedure";

		public spDeleteUserMessage() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 1))
			{
				InstallRoutine(1, 1);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			// Both inputs are trimmed and get a trailing %, making each a prefix match: message
			// 'Server' and recipient 'op' delete 'Server restarted' sent to 'operator'. An empty
			// string becomes '%' and matches every non-null value, and a message already 200
			// characters long loses the added % when assigned back to its nvarchar(200) variable.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@message nvarchar(200),
					@recipient nvarchar(50)
				as
				begin
					select @message = LTRIM(RTRIM(@message)) + '%'
					select @recipient = LTRIM(RTRIM(@recipient)) + '%'
					begin transaction
					delete from DeveloperComms where message like @message and recipient like @recipient
					commit
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spDeleteUserMessage
}
