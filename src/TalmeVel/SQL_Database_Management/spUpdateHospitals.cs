/*
 * Installs or refreshes the UpdateHospitals stored procedure, which edits HospitalNames through
 * one entry point. A matching idx updates the row, a negative idx deletes a row, and anything else
 * inserts a new name. Execute prepares the connection, fills the routines table, and calls
 * InstallRoutine only when CheckForUpdate returns false for version 1.3. The change-number
 * overload does the same preparation but never installs.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateHospitals : SqlDbMgmt
    {
        private string entityName = "UpdateHospitals";
        private string entityType = "Procedure";

        public spUpdateHospitals() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            // The 1, 3 pair must match the pair given to InstallRoutine, because that is what
            // SetVersionInfo records.
            if (!CheckForUpdate(entityType, entityName, 1, 3))
            {
                InstallRoutine(1, 3);
            }
        }
        
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        
        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMthd = GetGenerateMethod(entityType, entityName);
            // The existing-row test runs first, so idx -5 updates row -5 if one exists; otherwise
            // @deletedIdx is 5 and row 5 is deleted. An unknown idx of 0 or more inserts, but only
            // when no row already has that HospitalName.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@HospitalName as nvarchar(50),
					@Contact as nvarchar(100)
				as
				BEGIN
					begin transaction
					declare @deletedIdx int
					select @deletedIdx = convert(int, @idx) * -1
	
					if (exists(select * from HospitalNames where idx = @idx))
					BEGIN
						update HospitalNames
							set HospitalName = @HospitalName, Contact = @Contact
							where
								idx = @idx
					END
					else if @deletedIdx > 0
					begin
						delete from HospitalNames where idx = @deletedIdx
					end
					else if (not exists (select * from HospitalNames where HospitalName = @HospitalName))
					BEGIN
						insert into HospitalNames
							(HospitalName, Contact)
							values (@HospitalName, @Contact)
		
					END
					commit
				END
				 ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
