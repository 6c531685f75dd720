/*
 * Installs the SetAgencyRunNumber stored procedure, which stores a trimmed agency run number on
 * one Activity row and logs the change in UpdateInformation within one transaction. Execute
 * ignores isPrimary, unlike the installers guarded by it. Every caller prepares the connection,
 * fills the routines table and installs when CheckForUpdate returns false for version 1.3.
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
    class spSetAgencyRunNumber : SqlDbMgmt
    {
        private string entityName = "SetAgencyRunNumber";
        private string entityType = "Procedure";

        public spSetAgencyRunNumber()
        {

        }

        /// <summary>
        /// isPrimary is not consulted, so any caller can trigger installation.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 3))
            {
                InstallRoutine(1, 3);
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

            // MasterCatalog, MasterIdx and RunNumber are read after the update only to fill the
            // log row. If no Activity row has @idx, they stay NULL and the log row is still
            // inserted, with a NULL description because concatenating NULL yields NULL. The
            // description uses the untrimmed @agencyRunNumber: ' A12 ' is stored as 'A12' but
            // logged with its spaces.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@agencyRunNumber as nvarchar(30),
					@computer nvarchar(255)
				as
				begin
					begin transaction
					update Activity set agencyRunNumber = LTRIM(RTRIM(@agencyRunNumber)) where idx = @idx
					declare @masterCatalog nvarchar(10)
					declare @masterIdx int
					declare @runNumber nvarchar(50)
					select @masterCatalog = MasterCatalog, @masterIdx = MasterIdx, @runNumber = RunNumber from Activity where idx = @idx
					insert into UpdateInformation(EventID, MasterCatalog, MasterIdx, UpdateType, Computer, Description) values (@idx, @masterCatalog, @masterIdx, 6, @computer, 'Set agency run number to ' + @agencyRunNumber + ' on ' + @runNumber)
					commit
				end ";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            // Called after the batch, with the 1.3 pair from Execute.
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
