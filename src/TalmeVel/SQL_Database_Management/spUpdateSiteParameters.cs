/*
 * Installs the UpdateSiteParameters stored procedure, which changes the value of SiteParameters
 * entries that already exist. Execute prepares, fills the routines table and installs version 1.2
 * when CheckForUpdate returns false. The change-number overload only prepares.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateSiteParameters : SqlDbMgmt
    {
        private string entityName = "UpdateSiteParameters";
        private string entityType = "Procedure";

        public spUpdateSiteParameters() { }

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
            // Names are trimmed on both sides and compared with LIKE, so ' Timeout ' matches a
            // stored 'Timeout', and wildcards can match several parameters. An unknown name
            // changes nothing, since there is no insert branch, and the stored value is trimmed
            // too.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@ParmName nvarchar(50),
					@ParmValue nvarchar(200)
				as
				begin
					begin transaction
					if (exists (select * from SiteParameters where LTRIM(RTRIM(ParmName)) like LTRIM(RTRIM(@ParmName))))
					begin
						update SiteParameters set ParmValue = LTRIM(RTRIM(@ParmValue)) where LTRIM(RTRIM(ParmName)) like LTRIM(RTRIM(@ParmName))
					end
					commit
				end
				 ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
