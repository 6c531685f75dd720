/*
 * Installs or replaces the RoloEditPrimary stored procedure, which rewrites the name, facility
 * number, address, contact and pre-plan file columns of one Rolodex row selected by idx. On a
 * primary call, Execute prepares the connection, fills the routines table and calls InstallRoutine
 * only when CheckForUpdate returns false for version 1.9. InstallRoutine sends the batch and then
 * stores that version with SetVersionInfo.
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
    class spRoloEditPrimary : SqlDbMgmt
    {
        private string entityName = "RoloEditPrimary";
        private string entityType = "Procedure";

        public spRoloEditPrimary()
        {

        }

        /// <summary>
        /// Only the primary side installs; a non-primary call returns without touching the
        /// database.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                // The pair 1, 9 is handed to InstallRoutine unchanged, so the checked and recorded
                // versions stay equal; update both together.
                if (!CheckForUpdate(entityType, entityName, 1, 9))
                {
                    InstallRoutine(1, 9);
                }
            }
        }
        /// <summary>
        /// Has an empty body, so a call carrying a change number neither prepares nor installs
        /// anything.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // The returned string leads the batch, ahead of Procedure [dbo].[RoloEditPrimary].
            string genMeth = GetGenerateMethod(entityType, entityName);

            // The single update overwrites all fourteen listed columns, so NULL arguments clear
            // stored values. @state is declared nvarchar(2), so longer state text is cut to two
            // characters inside the procedure.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@idx int,
					@name nvarchar(100),
					@facNum nvarchar(100),
					@address1 nvarchar(100),
					@city nvarchar(50),
					@state nvarchar(2),
					@zip nvarchar(10),
					@phone nvarchar(30),
					@phoneExt nvarchar(10),
					@fax nvarchar(30),
					@faxExt nvarchar(10),
					@speedCode nvarchar(20),
					@facilityType nvarchar(50),
					@specialNotes nvarchar(250), 
					@prePlanFile nvarchar(255)
				as
				begin
					begin transaction
					update Rolodex
					set
						Name = @name,
						FacilityNumber = @facNum,
						AddressLine1 = @address1,
						City = @city,
						State = @state,
						Zip = @zip,
						Phone = @phone,
						PhExt = @phoneExt,
						Fax = @fax,
						FaxExt = @faxExt,
						SpeedCode = @speedCode,
						facilityType = @facilityType,
						SpecialNotes = @specialNotes,
						PrePlanFile = @prePlanFile
					where
						idx = @idx
					commit
				end
				";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
