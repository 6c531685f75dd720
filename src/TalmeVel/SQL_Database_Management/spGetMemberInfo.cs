/*
 * Keeps the GetMemberInfo stored procedure at version 1.1, installing it through InstallRoutine
 * when CheckForUpdate answers false. The changeNumber overload only prepares and loads the
 * routines table.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMemberInfo : SqlDbMgmt
	{
		private string entityName = "GetMemberInfo";
		private string entityType = "Procedure";

		public spGetMemberInfo()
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
			// The script returns two result sets: the Members rows whose loginName matches the
			// trimmed argument, then a single XmlDoc column. XmlDoc starts as an empty string and
			// is replaced only when a member was found and a MemberXML row exists for it. When no
			// member matches, @mbrIdx stays NULL, the != test is not true and XmlDoc comes back
			// empty.
			string commandText =
				generateMethod + @" " + entityType + @" [dbo].[" + entityName + @"]
					@loginName nvarchar(100)
				as
				begin
					declare @mbrIdx as int
					declare @memberXmlData as varchar(max)

					select @memberXmlData = ''
					select @mbrIdx = idx from Members where loginName like LTRIM(RTRIM(@loginName))
					
					select * from Members where loginName like LTRIM(RTRIM(@loginName))
					if (@mbrIdx != 0)
						if (exists(select * from MemberXML where memberIdx = @mbrIdx))
							select @memberXmlData = xmlData from MemberXML where memberIdx = @mbrIdx
					select @memberXmlData as 'XmlDoc'
				end ";
			ExecuteNonQuery(commandText, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		#endregion
	}
}
