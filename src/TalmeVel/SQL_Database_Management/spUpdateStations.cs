/*
 * Installs the UpdateStations stored procedure, which maintains StationList names and coordinates
 * through one entry point. Execute prepares, fills the routines table and installs version 1.2
 * when CheckForUpdate returns false. The change-number overload only prepares.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateStations : SqlDbMgmt
    {
        private string entityName = "UpdateStations";
        private string entityType = "Procedure";

        public spUpdateStations() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                InstallRoutine(1, 2);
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
            // An existing idx updates Name and Coords; otherwise idx -4 yields @deletedIdx 4 and
            // deletes row 4. An unknown idx of 0 or more inserts, but only when no station already
            // has that Name, so a duplicate name is ignored without an error.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@Name as nvarchar(50),
					@Coords as nvarchar(50)
				as
				BEGIN
					begin transaction
					declare @deletedIdx int
					select @deletedIdx = convert(int, @idx) * -1
	
					if (exists(select * from StationList where idx = @idx))
					BEGIN
						update StationList
							set Name = @Name,
							Coords = @Coords
							where
								idx = @idx
					END
					else if @deletedIdx > 0
					begin
						delete from StationList where idx = @deletedIdx
					end
					else if (not exists (select * from StationList where Name = @Name))
					BEGIN
						insert into StationList
							(Name, Coords)
							values (@Name, @Coords)
		
					END
					commit
				END
				 ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
