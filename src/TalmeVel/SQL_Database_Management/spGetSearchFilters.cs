/*
 * Keeps the GetSearchFilters stored procedure at version 1.0. The procedure returns the
 * ReportSearchFilters rows for a form, ordered by Name. Execute does its work only when isPrimary
 * is true, so a secondary connection gets no version check or install from it. The changeNumber
 * overload prepares the connection and refills the routines table on any connection.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetSearchFilters : SqlDbMgmt
    {
        private string entityName = "GetSearchFilters";
        private string entityType = "Procedure";

        public spGetSearchFilters() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);

                /* check version */
                if (!CheckForUpdate(entityType, entityName, 1, 0)) { InstallRoutine(1, 0); }
            }
        }

        /*
         * This should only be called for Secondary databases that
         * may be getting updated after the primary has been upgraded. 
         */
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            /* don't want a DROP generated here */
            string sql = GetGenerateMethod(this.entityType, this.entityName);

            // Form is matched with LIKE, so a @formName that contains % or _ can match several
            // forms.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@formName nvarchar (200)
				as
				begin
					select * from ReportSearchFilters where Form like @formName order by Name
				end
				 ";

            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
