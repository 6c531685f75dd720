/*
 * Installs the UpdateSoundData stored procedure, which sets the sound and volume of one SoundList
 * row by idx. Execute acts only when isPrimary is true; it then prepares, fills the routines table
 * and installs version 1.2 when CheckForUpdate returns false. The change-number overload only
 * prepares.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateSoundData : SqlDbMgmt
    {
        private string entityName = "UpdateSoundData";
        private string entityType = "Procedure";

        public spUpdateSoundData() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 2))
                {
                    InstallRoutine(1, 2);
                }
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
            // Only an update is issued, so an idx with no SoundList row changes nothing and no row
            // is created.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@sound nvarchar(50),
					@volume int
				as
				begin
					begin transaction
					update SoundList set Sound=@sound, Volume=@volume where idx = @idx
					commit
				end ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
