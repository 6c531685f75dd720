/*
 * Installs the UnlinkCallEvent stored procedure, which deletes the Activity row linking an agency
 * to an event and logs the unlink. When the deleted run was the latest, it also steps back the
 * highest run number in SiteParameters. Execute ignores isPrimary and installs when CheckForUpdate
 * returns false for version 1.7. InstallRoutine sends the batch and then records that version.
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
    class spUnlinkCallEvent : SqlDbMgmt
    {
        private string entityName = "UnlinkCallEvent";
        private string entityType = "Procedure";

        public spUnlinkCallEvent()
        {

        }

        /// <summary>
        /// isPrimary is not checked, so every caller runs the version test.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 7))
            {
                InstallRoutine(1, 7);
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

            // If no Activity row matches the pair, only the empty transaction commits; if several
            // match, one row's idx is kept and only that row is deleted. The part after the first
            // dash is converted to int: 'X-0125' gives dash 2, substring '0125', value 125. When
            // 125 equals HighestRunNumberThisYear, that entry becomes '124'. With no dash, or a
            // NULL run number turned into '', the value stays -1 and the step is skipped. A
            // non-numeric tail makes CONVERT raise an error.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@fdNum int,
					@eventNum int,
					@computer nvarchar(255)
				as
				begin
				begin transaction
				if (exists (select * from activity where masterCatalog = @fdNum and MasterIdx = @eventNum))
				begin
					DECLARE @maxRunNum int
					DECLARE @callRunNum nvarchar(50)
					DECLARE @idx integer

					SELECT @idx = idx, @callRunNum = RunNumber from Activity where MasterCatalog = @fdNum and MasterIdx = @eventNum
					delete from Activity where idx = @idx

					if (@callRunNum is NULL)
						SELECT @callRunNum = ''

					declare @dashPos int
					select @dashPos = CHARINDEX('-', @callRunNum)
					declare @numVal int

					select @numVal = -1

					if (@dashPos > 0)
					begin
						declare @numStr nvarchar(50)
						select @numStr = SUBSTRING(@callRunNum, @dashPos + 1, LEN(@callRunNum) - @dashPos + 1)
						select @numVal = CONVERT(int, @numStr)
					end

					if (@numVal > 0)
					begin
						-- set the last call num from the siteparameters
						-- if the numbers match, decrement the num from siteparameters

						SELECT @maxRunNum = convert(int, parmValue) from SiteParameters where parmName like 'HighestRunNumberThisYear'

						if (@numVal = @maxRunNum)
							update SiteParameters set parmValue = CONVERT(nvarchar, @maxRunNum - 1) where parmName like 'HighestRunNumberThisYear'
					end

					insert into UpdateInformation(MasterCatalog, MasterIdx, UpdateType, Computer, Description) values (@fdNum, @eventNum, 3, @computer, 'Unlinked agency on ' + @callRunNum)
				end
				commit
				end
				 ";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            // Stores 1.7, the pair Execute checked, after the batch runs.
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
