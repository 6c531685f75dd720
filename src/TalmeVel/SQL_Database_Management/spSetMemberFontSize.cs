/*
 * Installs the SetMemberFontSize stored procedure, which writes a float font size to the Members
 * rows whose login name matches, inside a transaction. Execute runs for any caller regardless of
 * isPrimary and installs when CheckForUpdate returns false for version 1.1. InstallRoutine then
 * sends the batch and records that version.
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
    class spSetMemberFontSize : SqlDbMgmt
    {
        private string entityName = "SetMemberFontSize";
        private string entityType = "Procedure";

        public spSetMemberFontSize()
        {

        }

        /// <summary>
        /// isPrimary is not read here, so every caller can install.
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

            // loginName is matched with like and no added wildcards, so a plain name acts as an
            // equality test. A % or _ inside the argument acts as a wildcard and can update
            // several members at once. An unmatched name updates nothing.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@loginName nvarchar(100),
					@fontSize float
				as
				begin
					begin transaction
					update Members set fontSize = @fontSize where loginName like @loginName
					commit
				end
				";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
