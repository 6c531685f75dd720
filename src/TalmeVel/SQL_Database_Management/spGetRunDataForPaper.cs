/*
 * Installs version 1.6 of GetRunDataForPaper, calling InstallRoutine only when CheckForUpdate
 * returns false after Prepare and FillRoutinesTable. The procedure copies qualifying Activity rows
 * into a table variable. It then walks that table one row at a time, rewriting each address so a
 * leading house number becomes a block number rounded down to the hundred, and returns every row.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetRunDataForPaper : SqlDbMgmt
    {
        private string entityName = "GetRunDataForPaper";
        private string entityType = "Procedure";

        #region Constructor

        public spGetRunDataForPaper()
        {
        }
        #endregion

        #region Execute
        public override void Execute(SqlConnection conn, bool isPrimary)
        {

            Prepare(conn, false);
            FillRoutinesTable(true);

            // The 1 and 6 here must match those given to InstallRoutine, or the recorded version
            // will differ from the one checked.
            if (!CheckForUpdate(entityType, entityName, 1, 6))
            {
                InstallRoutine(1, 6);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        #endregion

        #region Private Method to Install Routine
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string stGen = GetGenerateMethod(entityType, entityName);
            // A row qualifies when ActivityAlarmTime lies inclusively between @startDate and
            // @endDate. It must also have ActivityType equal to @actType, or a NULL ActivityType
            // with MasterIdx set, plus an address or a MasterIdx. Identity idx numbers rows 1..n
            // in alarm-time order, which lets the loop visit them with @row from 1 to MAX(idx).
            // When nothing qualifies, @rows is NULL and the loop never runs.
            string stProc = stGen + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
                                @"					@actType as integer,
													@startDate as datetime,
													@endDate as datetime
												as
												BEGIN
													declare @t1 nvarchar(200)
													declare @t2 nvarchar(200)
													declare @c1 nvarchar(1)
													declare @i1 integer
													declare @d1 datetime
				
													declare @row integer
													declare @rows integer
													declare @res nvarchar(200)
													declare @resSet table
													(
														idx integer unique identity,
														callAddr nvarchar(200),
														convertedCallAddr nvarchar(200),
														ActivityReason nvarchar(200),
														NewsPaperReason nvarchar(50),
														callTime datetime,
														MasterCatalog nvarchar(255),
														MasterIdx int,
														ActivityType int
													)

													insert into @resSet(callAddr, ActivityReason, NewsPaperReason, callTime, MasterCatalog, MasterIdx, ActivityType) 
														select activityaddress, ActivityReason, newsPaperDesc, ActivityAlarmTime, MasterCatalog, MasterIdx, ActivityType from Activity
														where (((ActivityType is null) and (MasterIdx is not null)) or (ActivityType = @actType ))
															and (ActivityAlarmTime between @startDate and @endDate)
															and ((activityaddress is not NULL) or (MasterIdx is not null))
														order by ActivityAlarmTime
						
													select @rows = MAX(idx) from @resSet
													select @row = 0

													while (@row < @rows)
													begin
														select @row = @row + 1
														select @t1 = callAddr from @resSet where idx = @row
														if (@t1 is not null)
														begin
															select @t1 = LTRIM(RTRIM(@t1))
															select @t2 = ''
															select @c1 = LEFT(@t1, 1)
															while (@c1 >= '0' and @c1 <= '9')
															begin
																select @t1 = RIGHT(@t1, len(@t1) - 1)
																select @t2 = @t2 + @c1
																select @c1 = LEFT(@t1, 1)
															end
															if (LEN(@t2) > 0) and (LEN(@t1) > 0)
															begin
																select @i1 = CONVERT(integer, @t2)
																select @i1 = (@i1 / 100) * 100
																update @resSet set convertedCallAddr = convert(nvarchar, @i1) + ' blk ' + @t1 where idx = @row
															end
															else if (LEN(@t2) > 0)
																update @resSet set convertedCallAddr = @t2 where idx = @row
															else
																update @resSet set convertedCallAddr = @t1 where idx = @row
														end
													end

													select * from @resSet
												END
												 ";
            // Leading digits are peeled one at a time into @t2. For example, 1234 followed by a
            // space and a street name gives @t2 = '1234' and 1234 / 100 * 100 = 1200, producing
            // '1200 blk ' followed by the remaining space and name. A number under 100 gives 0
            // blk. An all-digit address keeps just the digits, one with no leading digit keeps its
            // trimmed text, and a NULL address leaves convertedCallAddr NULL.
            ExecuteNonQuery(stProc, "InstallRoutine");
            // The version is written only after the script has executed.
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
    }
}
