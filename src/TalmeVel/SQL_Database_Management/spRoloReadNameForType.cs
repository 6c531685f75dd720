/*
 * Installs the RoloReadNameForType stored procedure, which returns the Rolodex names whose
 * facilityType contains the given text, sorted by Name. On a primary call, Execute prepares the
 * connection, loads the routines table and calls InstallRoutine when CheckForUpdate returns false
 * for version 1.1. The change-number overload only prepares and loads.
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
    class spRoloReadNameForType : SqlDbMgmt
    {
        private string entityName = "RoloReadNameForType";
        private string entityType = "Procedure";

        public spRoloReadNameForType()
        {

        }

        /// <summary>
        /// A non-primary call skips installation entirely.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 1))
                {
                    InstallRoutine(1, 1);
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
            // Its result is joined in front of Procedure [dbo].[RoloReadNameForType] to open the
            // batch.
            string genMeth = GetGenerateMethod(entityType, entityName);

            // The text is wrapped in %, so 'Hosp' becomes '%Hosp%' and matches 'Hospital' anywhere
            // in facilityType. A NULL argument makes the pattern NULL and returns no rows. Because
            // the wrapped value goes back into the nvarchar(50) parameter, input longer than 48
            // characters loses the trailing %.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@typeToSearch nvarchar(50)
				as
				begin
					select @typeToSearch = '%' + @typeToSearch + '%'
					select Name from Rolodex where facilityType like @typeToSearch order by Name
				end
				";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            // Records version 1.1 once the batch has been sent.
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
