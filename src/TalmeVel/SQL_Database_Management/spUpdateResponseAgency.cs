/*
 * Installs the UpdateResponseAgency stored procedure, which updates, deletes or inserts a
 * ResponseAgencies row depending on whether idx exists and on its sign. Execute prepares, fills
 * the routines table and installs version 1.1 when CheckForUpdate returns false. The change-number
 * overload only prepares.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateResponseAgency : SqlDbMgmt
    {
        private string entityName = "UpdateResponseAgency";
        private string entityType = "Procedure";

        public spUpdateResponseAgency() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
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
        
        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMthd = GetGenerateMethod(entityType, entityName);
            // An existing idx updates that row; otherwise idx -3 gives @deletedIdx 3 and deletes
            // row 3. Any other idx that is 0 or more and not present inserts a new agency. Unlike
            // the hospital and station procedures, there is no duplicate-name check, so repeated
            // calls add repeated rows.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@agencyType as int,
					@agencyName as nvarchar(50),
					@agencyPhone as nvarchar(50)
				as
				BEGIN
					begin transaction
					declare @deletedIdx int
					select @deletedIdx = convert(int, @idx) * -1
	
					if (exists(select * from ResponseAgencies where idx = @idx))
					BEGIN
						update ResponseAgencies
							set agencyType = @agencyType,
								agencyName = @agencyName,
								agencyPhone = @agencyPhone
							where
								idx = @idx
					END
					else if @deletedIdx > 0
					begin
						delete from ResponseAgencies where idx = @deletedIdx
					end
					else
					BEGIN
						insert into responseAgencies
							(agencyType, agencyName, agencyPhone)
							values (@agencyType, @agencyName, @agencyPhone)
		
					END
					commit
				END
				 ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
