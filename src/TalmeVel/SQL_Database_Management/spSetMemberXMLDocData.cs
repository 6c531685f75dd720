/*
 * Installs SetMemberXMLDocData, a procedure that stores one XML text value per member, found by
 * login name. It updates the member's MemberXML row when one exists and otherwise inserts one.
 * Execute installs version 1.0 when CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    class spSetMemberXMLDocData : SqlDbMgmt
    {
        private string entityName = "SetMemberXMLDocData";
        private string entityType = "Procedure";
        public spSetMemberXMLDocData()
        {
        }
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
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string command = GetGenerateMethod(entityType, entityName);
            command += " " + entityType + " [dbo].[" + entityName + "]";
            // The login is trimmed and matched with LIKE, so wildcard characters in it act as
            // patterns. When no member matches, @mbrIdx stays NULL, the != 0 test is not true, and
            // nothing is written. When several members match, the assignment keeps one of their
            // idx values.
            command += @"
					@loginName varchar(100),
					@xmlData varchar(max)
				as
				begin
					declare @mbrIdx as int
					select @mbrIdx = idx from Members where loginName like LTRIM(RTRIM(@loginName))
					
					if (@mbrIdx != 0)
					begin
						if (exists(select * from MemberXML where memberIdx = @mbrIdx))
							Update MemberXML set xmlData = @xmlData where memberIdx = @mbrIdx
						else
							Insert into MemberXML (memberIdx, xmlData) values (@mbrIdx, @xmlData)
					end
				end ";
            ExecuteNonQuery(command, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
