/*
 * Installs version 1.9 of a procedure that adds a top-level Rolodex entry with address, contact
 * and pre-plan file details. Execute works only on the primary connection and installs only when
 * CheckForUpdate returns false.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spRoloAddPrimary : SqlDbMgmt
    {
        private string entityName = "RoloAddPrimary";
        private string entityType = "Procedure";

        public spRoloAddPrimary() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 9))
                {
                    InstallRoutine(1, 9);
                }
            }
        }

        /// <summary>
        /// Has an empty body, so a change-number pass neither prepares nor touches this procedure.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMethod = GetGenerateMethod(entityType, entityName);

            // The fourteen parameters map one-to-one onto the listed columns, and Department is
            // left out of the insert. masterIdx is always written as -1, which is how
            // spRoloDataRead tells primaries from departments, since it treats null or -1 as a
            // primary.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@name nvarchar(100),
					@facNum nvarchar(100),
					@address1 nvarchar(100),
					@city nvarchar(50),
					@state nvarchar(2),
					@zip nvarchar(10),
					@phone nvarchar(30),
					@phoneExt nvarchar(10),
					@fax nvarchar(30),
					@faxExt nvarchar(10),
					@speedCode nvarchar(20),
					@facilityType nvarchar(50),
					@specialNotes nvarchar(250),
					@prePlanFile nvarchar(255)
				as
				begin
					begin transaction
					insert into Rolodex (Name, FacilityNumber, AddressLine1, City, State, Zip, Phone, PhExt, Fax, FaxExt, masterIdx, speedCode, facilityType, specialNotes, PrePlanFile)
					values (@name, @facNum, @address1, @city, @state, @zip, @phone, @phoneExt, @fax, @faxExt, -1, @speedCode, @facilityType, @specialNotes, @prePlanFile)
					commit
				end
				 ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
