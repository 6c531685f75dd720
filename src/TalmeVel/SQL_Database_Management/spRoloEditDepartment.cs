/*
 * Installs or replaces the RoloEditDepartment stored procedure, which overwrites the
 * department-level contact columns of one Rolodex row chosen by idx inside a transaction. On a
 * primary call, Execute prepares the connection, fills the routines table and asks CheckForUpdate
 * about version 1.4. Only when that returns false does it call InstallRoutine, which sends the SQL
 * batch and then records the same version through SetVersionInfo.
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
    class spRoloEditDepartment : SqlDbMgmt
    {
        private string entityName = "RoloEditDepartment";
        private string entityType = "Procedure";

        public spRoloEditDepartment()
        {

        }

        /// <summary>
        /// A non-primary call returns at once, so nothing is prepared or installed from that side.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                // The pair 1, 4 is passed unchanged to InstallRoutine, which stores it through
                // SetVersionInfo, so change both numbers together.
                if (!CheckForUpdate(entityType, entityName, 1, 4))
                {
                    InstallRoutine(1, 4);
                }
            }
        }
        /// <summary>
        /// Only prepares and fills the routines table; it reads neither isPrimary nor changeNumber
        /// and never installs.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // The returned string is placed in front of the entity type, so the batch begins with
            // that string followed by Procedure [dbo].[RoloEditDepartment] and the parameter list.
            string genMeth = GetGenerateMethod(entityType, entityName);

            // Every listed column is overwritten, so a NULL argument clears the stored value. An
            // idx with no matching row updates nothing and raises no error.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@idx int,
					@name nvarchar(100),
					@phone nvarchar(30),
					@phoneExt nvarchar(10),
					@fax nvarchar(30),
					@faxExt nvarchar(10),
					@speedCode nvarchar(20),
					@facilityType nvarchar(50),
					@specialNotes nvarchar(250)
				as
				begin
					begin transaction
					update Rolodex
					set
						Department = @name,
						Phone = @phone,
						PhExt = @phoneExt,
						Fax = @fax,
						FaxExt = @faxExt,
						speedCode = @speedCode,
						facilityType = @facilityType,
						specialNotes = @specialNotes
					where
						idx = @idx
					commit
				end
				";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            // Runs after ExecuteNonQuery, with the version pair Execute checked.
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
