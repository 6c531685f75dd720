/*
 * Installs a stored procedure that rewrites each Activity run number of the form
 * prefix-dash-number, so that the part after the first dash is zero-padded or cut to the digit
 * count in the RunNumberDigits site parameter. Execute prepares the connection and loads the
 * routine list. When CheckForUpdate returns false it calls InstallRoutine, which builds the
 * script, runs it and then records the version.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spChangeRunNumberLength : SqlDbMgmt
    {
        #region Internal Usage
        /// <summary>
        /// Together with entityType, this forms the [dbo] object name in the script and keys both
        /// the version check and the version record.
        /// </summary>
        private string entityName = "ChangeRunNumberLength";
        private string entityType = "Procedure";
        #endregion
        #region Public Methods
        public spChangeRunNumberLength()
        {
        }

        /// <summary>
        /// Runs on both primary and non-primary connections, unlike the lookup procedures; the
        /// procedure is reinstalled only when the stored version is not 1.2.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                InstallRoutine(1, 2);
            }
        }
        /// <summary>
        /// Prepares the connection and loads the routine list, but never checks or installs
        /// anything, whatever changeNumber is.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        #endregion
        #region Private Methods
        #region Create/Update routine(s)
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // create the entity
            string generateMethod = GetGenerateMethod(entityType, entityName);
            // The script walks idx from 1 to MAX(idx) inside one transaction, skipping missing idx
            // values and null run numbers, and leaves values with no dash as they are. Example
            // with RunNumberDigits 5: '24-17' splits at position 3 into '24' and '17', is padded
            // to '000000000017' and becomes '24-00017'. A longer tail such as '123456' with 4
            // digits keeps only the rightmost '3456'. An empty Activity table leaves @items null,
            // so the loop body never runs.
            string createRoutine = generateMethod + " " +  entityType + " [dbo].[" + entityName + "]\r\n" +
                    @"				as
				begin
					begin transaction
					declare @runNumberDigits integer
					declare @digits nvarchar(200)

					select @digits = ParmValue from SiteParameters where ParmName like 'RunNumberDigits'
					set @runNumberDigits = convert(integer, @digits)

					declare @items integer
					declare @ctr integer

					select @items = MAX(idx) from Activity
					select @ctr = 0

					while (@ctr < @items)
					begin
						select @ctr = @ctr + 1
						declare @origRun nvarchar(50)
	
						if (exists(select * from Activity where idx = @ctr))
						begin
							select @origRun = runNumber from Activity where idx = @ctr
							if (@origRun is not null)
							begin
								declare @startPos integer
								declare @length integer
								declare @part1 nvarchar(50)
								declare @part2 nvarchar(50)
								declare @runNum integer
			
								set @startPos = CHARINDEX('-', @origRun)
								if (@startPos < 0) set @startPos = 0
								set @length = LEN(@origRun) - @startPos - 1
								if (@length < 0) set @length = 0
								if (@startPos > 0)
								begin
									set @part1 = substring(@origRun, 1, @startPos - 1)
									set @part2 = SUBSTRING(@origRun, @startPos + 1, len(@origRun) - @startPos)
									set @runNum = TRY_CONVERT(integer, @part2)
									-- print '[' + @origRun + ']' + ' becomes [' + @part1 + '] [' + @part2 + '] ' + convert(varchar, @runNum)
				
									set @part2 = '0000000000' + @part2
									update Activity set RunNumber = @part1 + '-' + right(@part2, @runNumberDigits) where idx = @ctr
								end
							end
						end
					end
					commit
				end ";
            // run the creation script to install the entity
            ExecuteNonQuery(createRoutine, "InstallRoutine");
            // update the database to reflect the change
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
        #endregion
    }
}
