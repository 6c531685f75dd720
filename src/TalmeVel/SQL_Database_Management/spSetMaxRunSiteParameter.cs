/*
 * Installs the SetMaxRunSiteParameter stored procedure, which trims a value and writes it into the
 * HighestRunNumberThisYear entry of SiteParameters inside a transaction. Execute does not check
 * isPrimary. Every caller prepares the connection, fills the routines table and installs when
 * CheckForUpdate returns false for version 1.1.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// 
    /// *****************************************************************************************
    /// !!!!!STORED PROCEDURE MANAGER!!!!!
    /// *****************************************************************************************
    /// to edit a stored procedure change:
    /// 1) entityName to the new name of the stored procedure
    /// 2) the minor or major version number
    /// 3) the routine->SQLtext method's sql text
    /// 
    /// </summary>
    class spSetMaxRunSiteParameter : SqlDbMgmt
    {
        private string entityName = "SetMaxRunSiteParameter";
        private string entityType = "Procedure";

        public spSetMaxRunSiteParameter()
        {

        }

        /// <summary>
        /// Runs for primary and non-primary callers alike.
        /// </summary>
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

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMeth = GetGenerateMethod(entityType, entityName);

            // The like pattern has no wildcards, so only the parameter named
            // HighestRunNumberThisYear is changed; if that row is absent, nothing is updated.
            // UnlinkCallEvent reads this value with convert(int, ...), so storing text such as
            // '125' works, while non-numeric text makes that conversion raise an error there.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@value as nvarchar(200)
				as
				begin
					select @value = LTRIM(RTRIM(@value))
					begin transaction
					update SiteParameters set ParmValue = @value where ParmName like 'HighestRunNumberThisYear'
					commit
				end ";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
