/*
 * Installs version 1.4 of a procedure that adds a department row to Rolodex under an existing
 * primary entry. Execute acts only when isPrimary is true and installs only when CheckForUpdate
 * returns false; the change-number overload just prepares.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spRoloAddDepartment : SqlDbMgmt
    {
        private string entityName = "RoloAddDepartment";
        private string entityType = "Procedure";

        public spRoloAddDepartment() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 4))
                {
                    InstallRoutine(1, 4);
                }
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMethod = GetGenerateMethod(entityType, entityName);

            // The department name goes into the Department column while Name is stored as an empty
            // string. @masterIdx links the row to its primary's idx: spRoloDataRead finds
            // departments by that link, and spRoloDeletePrimary removes them with it.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@masterIdx int,
					@name nvarchar(100),
					@phone nvarchar(30),
					@phoneExt nvarchar(10),
					@fax nvarchar(30),
					@faxExt nvarchar(10),
					@speedCode nvarchar(20),
					@facilityType nvarchar(50),
					@specialNotes nvarchar(250)
				as
				begin
					begin transaction
					insert into Rolodex (Name, Department, Phone, PhExt, Fax, FaxExt, masterIdx, speedCode, facilityType, specialNotes)
					values ('', @name, @phone, @phoneExt, @fax, @faxExt, @masterIdx, @speedCode, @facilityType, @specialNotes)
					commit
				end
				 ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
