/*
 * Installs or refreshes the GetReactCalls stored procedure (tracked as version 1.30) through the
 * SqlDbMgmt base class. Execute calls Prepare, then FillRoutinesTable, then CheckForUpdate, and
 * calls InstallRoutine only when that check returns false. InstallRoutine builds the T-SQL text by
 * appending fixed fragments, choosing the decrypting or plain name fragments according to
 * UsesEncryption. It then runs the text with ExecuteNonQuery and records the version with
 * SetVersionInfo. The procedure returns the activities of one activity type within a date range,
 * taken from the current or the history tables. Each row carries formatted patient, referral and
 * transport text.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Every database action here goes through inherited SqlDbMgmt members; this class only
    /// supplies the procedure name, its version numbers and its body.
    /// </summary>
    class spGetReactCalls : SqlDbMgmt
    {
        /// <summary>
        /// entityName is used both as the version-tracking key and as the object name inside
        /// [dbo].[...] in the generated script, so changing it changes which procedure is created
        /// and which version record is checked.
        /// </summary>
        private string entityName = "GetReactCalls";
        private string entityType = "Procedure";

        #region Constructor

        public spGetReactCalls()
        {
        }
        #endregion

        #region Execute
        /// <summary>
        /// isPrimary is not read, so the version check and install run for every connection passed
        /// in.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {

            Prepare(conn, false);
            FillRoutinesTable(true);

            // The same 1 and 30 go to both the check and InstallRoutine. A body change needs both
            // raised together, or the recorded version will not match what the check asks for.
            if (!CheckForUpdate(entityType, entityName, 1, 30))
            {
                InstallRoutine(1, 30);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }
        #endregion

        #region Private Method to Install Routine
        /// <summary>
        /// SetVersionInfo runs only after ExecuteNonQuery returns, so if executing the script
        /// throws, no new version is recorded.
        /// </summary>
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string stGen = GetGenerateMethod(entityType, entityName);
            // The script begins with the prefix returned by GetGenerateMethod, then entityType and
            // the bracketed name. @start and @end bound ActivityAlarmTime inclusively through
            // BETWEEN. @showArchives = 0 reads Activity and PatientInfo, and any other value reads
            // HistActivity and HistPatientInfo.
            string stProc = stGen + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
                                @"					@fdNum as nvarchar(10),
													@wantOnlyReviewCalls as bit,
													@start as DateTime,
													@end as DateTime,
													@showArchives as int
												as
												begin
												";


            // The key is opened once, before the IF, and closed inside whichever branch runs,
            // right after that branch's patient insert. Every DECRYPTBYKEY fragment must fall
            // between the open and the close.
            if (UsesEncryption())
            {
                stProc += @"
													OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert
												";
            }

            // @reactActivityType is taken from the ActivityTypes row whose abbr is 'MD REACT'. If
            // no row matches, it stays NULL, no activityType comparison is true and @t1 stays
            // empty. In the first insert, timeAddr is the alarm date in style 1 (mm/dd/yy), a
            // space and the first five characters of style 24, so 14:05:33 becomes 14:05. The
            // receiving unit and the receiving physician follow, each after a char(13). fdNum
            // takes MasterCatalog, or @fdNum when that is NULL.
            stProc += @"
													declare @reactActivityType int
													-- declare @traumaActivityType int
													select @reactActivityType = idx from ActivityTypes where abbr like 'MD REACT'
													-- select @traumaActivityType = idx from ActivityTypes where abbr like 'TRAUMA'
													declare @t1 table
													(
														ctr int identity,
														fdNum nvarchar(50),
														RunNumber nvarchar(50),
														timeAddr nvarchar(1000),
														ActivityType nvarchar(30),
														ActivityAddress nvarchar(200),
														ActivityAlarmTime DateTime,
														ActivityIdx integer,
														MasterCatalog nvarchar(255),
														MasterIdx int,
														needsReview bit default(0),
														issues nvarchar(1024) default (''),
														diagnosis nvarchar(1024) default (''),
														patientAcceptance nvarchar(200) default(''),
														Name nvarchar(400) default(''),
														referred nvarchar(400) default (''),
														received nvarchar(400) default (''),
														transport nvarchar(100) default (''),
														LocationName nvarchar(255),
														facNum nvarchar(100) default (''),
														DispatchLocation int,
                                                        DispatchTime DateTime
													)

													if (@showArchives = 0)
													BEGIN
														insert into @t1 
															(RunNumber, timeAddr, MasterCatalog, MasterIdx, fdNum, 
																needsReview, diagnosis, issues, patientAcceptance, Name, referred, 
																transport, ActivityAddress, ActivityAlarmTime, ActivityIdx, LocationName, facNum, DispatchLocation, DispatchTime)
															select
																b.RunNumber,
																convert(nvarchar(8), b.ActivityAlarmTime, 1) + ' ' + LEFT(convert(nvarchar(10), b.ActivityAlarmTime, 24), 5) + char(13) + 
																		LTRIM(RTRIM(a.recUnit)) + char(13) + LTRIM(RTRIM(a.recPhysician)), 
																b.MasterCatalog,
																b.MasterIdx,
																coalesce(masterCatalog, @fdNum),
																-- coalesce(b.masterIdx, b.idx),
																a.needsReview,
																LTRIM(RTRIM(a.diagnosis)),
																LTRIM(RTRIM(a.issues)),
																a.Acceptance,
													";
            // Name is built as 'Last, First', a char(13), the ptType label, another char(13) and
            // the trimmed subtype. The encrypted variant decrypts both name columns with the key
            // opened above. The plain variant only converts them to nvarchar(200).
            if (UsesEncryption())
            {
                stProc += @"
																LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(a.LastName)))) + ', ' + 
																		LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(a.FirstName)))) + char(13) +
													";
            }
            else
            {
                stProc += @"
																LTRIM(RTRIM(CONVERT(nvarchar(200), a.LastName))) + ', ' + 
																		LTRIM(RTRIM(CONVERT(nvarchar(200), a.FirstName))) + char(13) +
													";
            }
            // ptType 2 gives 'Adult', and an unlisted value gives an empty label. The transport
            // CASE has no ELSE, so a TransportType outside 0 to 4 yields NULL. Under the default
            // null-concatenation setting, that makes the whole transport value NULL. The inner
            // join keeps only activities that have a patient row.
            stProc += @"
																	CASE a.ptType
																		WHEN 1 then 'Pediatric'
																		WHEN 2 then 'Adult'
																		WHEN 3 then 'NICU'
																		WHEN 4 then 'MFM'
																		ELSE ''
																	END 
																	+ char(13) + LTRIM(RTRIM(a.ptSubType)), 
																LTRIM(RTRIM(a.refFacility)) + char(13) + LTRIM(RTRIM(a.refPhysician)),
																case TransportType
																	when 0 then ''
																	when 1 then 'No Transport'
																	when 2 then 'REACT'
																	when 3 then 'RHS'
																	when 4 then 'Referrer'
																	end
																	+ char(13) + LTRIM(RTRIM(a.transportTeam)), 
																b.ActivityAddress,
																b.ActivityAlarmTime,
																b.idx,
																b.LocationName,
																a.facNum,
																b.DispatchLocation,
                                                                b.DispatchTime
															from PatientInfo a join Activity b on a.ActivityIdx = b.idx 
															where (b.activityAlarmTime between @start and @end) and ((b.activityType = @reactActivityType)) -- or (b.activityType = @traumaActivityType))
													";
            // Closing here is enough because the next insert reads only Activity columns and
            // decrypts nothing.
            if (UsesEncryption())
            {
                stProc += @"
														CLOSE SYMMETRIC KEY WelritroSymetricKey
													";
            }

            // This second pass adds in-range activities of the same type whose RunNumber is not
            // yet in @t1, that is, those without a patient row. They are marked needsReview = 1
            // with a fixed issues text, and their timeAddr holds only the date and time. If any
            // RunNumber already in @t1 is NULL, NOT IN matches nothing and this insert adds no
            // rows.
            stProc += @"
														insert into @t1
															(RunNumber, timeAddr, MasterCatalog, MasterIdx, fdNum, 
																needsReview, ActivityAddress, ActivityAlarmTime, ActivityIdx ,issues, DispatchLocation, DispatchTime)
															select
																RunNumber,
																convert(nvarchar(8), ActivityAlarmTime, 1) + ' ' + LEFT(convert(nvarchar(10), ActivityAlarmTime, 24), 5), 
																MasterCatalog,
																MasterIdx,
																coalesce(masterCatalog, @fdNum),
																1,
																ActivityAddress,
																ActivityAlarmTime,
																idx,
																'No Patient Data Provided',
																DispatchLocation,
                                                                DispatchTime
															from Activity
																where (activityAlarmTime between @start and @end) and 
																(activityType = @reactActivityType) -- or (activityType = @traumaActivityType))
																and
																RunNumber not in (select runNumber from @t1)
													END
													ELSE
													BEGIN
														insert into @t1 
															(RunNumber, timeAddr, MasterCatalog, MasterIdx, fdNum, 
																needsReview, diagnosis, issues, patientAcceptance, Name, referred, 
																transport, ActivityAddress, ActivityAlarmTime, ActivityIdx, LocationName, facNum, DispatchLocation, DispatchTime)
															select
																b.RunNumber,
																convert(nvarchar(8), b.ActivityAlarmTime, 1) + ' ' + LEFT(convert(nvarchar(10), b.ActivityAlarmTime, 24), 5) + char(13) + 
																		LTRIM(RTRIM(a.recUnit)) + char(13) + LTRIM(RTRIM(a.recPhysician)), 
																b.MasterCatalog,
																b.MasterIdx,
																coalesce(masterCatalog, @fdNum),
																-- coalesce(b.masterIdx, b.idx),
																a.needsReview,
																LTRIM(RTRIM(a.diagnosis)),
																LTRIM(RTRIM(a.issues)),
																a.Acceptance,
													";
            // The archive branch repeats the current-table fragments one for one against
            // HistPatientInfo and HistActivity. Any change to columns or formatting in one branch
            // must be copied to the other, or the result differs by source.
            if (UsesEncryption())
            {
                stProc += @"
																LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(a.LastName)))) + ', ' + 
																		LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(a.FirstName)))) + char(13) +
													";
            }
            else
            {
                stProc += @"
																LTRIM(RTRIM(CONVERT(nvarchar(200), a.LastName))) + ', ' + 
																		LTRIM(RTRIM(CONVERT(nvarchar(200), a.FirstName))) + char(13) +
													";
            }
            stProc += @"
																	CASE a.ptType
																		WHEN 1 then 'Pediatric'
																		WHEN 2 then 'Adult'
																		WHEN 3 then 'NICU'
																		WHEN 4 then 'MFM'
																		ELSE ''
																	END 
																	+ char(13) + LTRIM(RTRIM(a.ptSubType)), 
																LTRIM(RTRIM(a.refFacility)) + char(13) + LTRIM(RTRIM(a.refPhysician)),
																case TransportType
																	when 0 then ''
																	when 1 then 'No Transport'
																	when 2 then 'REACT'
																	when 3 then 'RHS'
																	when 4 then 'Referrer'
																	end
																	+ char(13) + LTRIM(RTRIM(a.transportTeam)), 
																b.ActivityAddress,
																b.ActivityAlarmTime,
																b.idx,
																b.LocationName,
																a.facNum,
																b.DispatchLocation,
                                                                b.DispatchTime
															from HistPatientInfo a join HistActivity b on a.ActivityIdx = b.idx 
															where (b.activityAlarmTime between @start and @end) and ((b.activityType = @reactActivityType)) -- or (b.activityType = @traumaActivityType))
													";
            // Only one of the two branches runs per call, so the key is closed exactly once.
            if (UsesEncryption())
            {
                stProc += @"
														CLOSE SYMMETRIC KEY WelritroSymetricKey
													";
            }

            // After either branch, @wantOnlyReviewCalls = 1 deletes rows whose needsReview is 0. A
            // patient row with a NULL needsReview is not matched by that delete and stays. The
            // final result is ordered by ActivityAlarmTime.
            stProc += @"
														insert into @t1
															(RunNumber, timeAddr, MasterCatalog, MasterIdx, fdNum, 
																needsReview, ActivityAddress, ActivityAlarmTime, ActivityIdx ,issues, DispatchLocation, DispatchTime)
															select
																RunNumber,
																convert(nvarchar(8), ActivityAlarmTime, 1) + ' ' + LEFT(convert(nvarchar(10), ActivityAlarmTime, 24), 5), 
																MasterCatalog,
																MasterIdx,
																coalesce(masterCatalog, @fdNum),
																1,
																ActivityAddress,
																ActivityAlarmTime,
																idx,
																'No Patient Data Provided',
																DispatchLocation,
                                                                DispatchTime
															from HistActivity
																where (activityAlarmTime between @start and @end) and 
																(activityType = @reactActivityType) -- or (activityType = @traumaActivityType))
																and
																RunNumber not in (select runNumber from @t1)
													END

	
													if (@wantOnlyReviewCalls = 1)
													delete from @t1 where needsReview = 0

													select RunNumber, needsReview, timeAddr, issues, diagnosis, patientAcceptance, Name,
														referred, transport, MasterCatalog, MasterIdx, fdNum, ActivityType,
														ActivityAddress, ActivityAlarmTime, ActivityIdx, LocationName, facNum, DispatchLocation, DispatchTime
													from @t1 
													order by ActivityAlarmTime
												end";
            ExecuteNonQuery(stProc, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
    }
}
