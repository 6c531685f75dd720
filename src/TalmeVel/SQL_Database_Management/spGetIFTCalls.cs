/*
 * Installs the GetIFTCalls stored procedure when the recorded version check says it is needed, and
 * records version 1.3 after installing it. The procedure lists activities of the type whose
 * abbreviation matches 'IFT' and whose alarm time falls within a range. When @showArchives is 0 it
 * reads PatientInfo and Activity; any other value makes it read HistPatientInfo and HistActivity.
 * Each branch first collects activities that have patient rows, then adds the remaining activities
 * with a placeholder issue. When encryption is enabled, the symmetric key is opened before the
 * name-decrypting insert and closed right after it.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    class spGetIFTCalls : SqlDbMgmt
    {
        /// <summary>
        /// Serves both as the procedure name inside [dbo].[...] and as the key passed to the
        /// version-tracking calls, so renaming it installs a separate routine.
        /// </summary>
        private string entityName = "GetIFTCalls";
        private string entityType = "Procedure";
        public spGetIFTCalls()
        {
        }
        /// <summary>
        /// Runs whether or not isPrimary is set, so every connection gets the procedure.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
		{
            Prepare(conn, false);
            FillRoutinesTable(true);
            // The 1, 3 pair here must match the pair passed to InstallRoutine, or the version that
            // gets recorded will differ from the one checked.
            if (!CheckForUpdate(entityType, entityName, 1, 3))
            {
                InstallRoutine(1, 3);
            }
        }
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
        }
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // The header is built from GetGenerateMethod's result, then " Procedure
            // [dbo].[GetIFTCalls]", then the parameter list that follows.
            string command = GetGenerateMethod(entityType, entityName);
            command += " " + entityType + " [dbo].[" + entityName + "]";
            command += @"
					@fdNum as nvarchar(10),
					@wantOnlyReviewCalls as bit,
					@start as DateTime,
					@end as DateTime,
					@showArchives as int
				as
				begin
				";
            // Opened once before the branch so DECRYPTBYKEY in the first insert of either branch
            // can read the names; each branch closes the key itself.
            if (UsesEncryption())
            {
                command += @"
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert
				";
            }
            // If no ActivityTypes row matches 'IFT', @reactActivityType stays NULL, every
            // activityType filter fails, and the result is empty. Columns left out by the second
            // insert take their defaults: '' for the text fields, and NULL for LocationName.
            // ActivityType is never filled, so it is always returned as NULL. In timeAddr, style 1
            // gives mm/dd/yy and style 24 gives hh:mi:ss, which LEFT trims to five characters
            // (14:05:33 becomes 14:05). Carriage returns then put the receiving unit and physician
            // on their own lines. fdNum takes masterCatalog, or @fdNum when that is NULL.
            command += @"
					declare @reactActivityType int
					-- declare @traumaActivityType int
					select @reactActivityType = idx from ActivityTypes where abbr like 'IFT'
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
            // Builds the Name column as "Last, First", a carriage return, then the patient-type
            // lines added below; this branch decrypts the stored names with the open key.
            if (UsesEncryption())
            {
                command += @"
								LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(a.LastName)))) + ', ' + 
										LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(a.FirstName)))) + char(13) +
					";
            }
            else
            {
                command += @"
								LTRIM(RTRIM(CONVERT(nvarchar(200), a.LastName))) + ', ' + 
										LTRIM(RTRIM(CONVERT(nvarchar(200), a.FirstName))) + char(13) +
					";
            }
            // ptType values 1 to 4 map to labels and any other value gives ''. TransportType has
            // no ELSE, so a value outside 0 to 4 yields NULL, and under default null concatenation
            // the whole transport text becomes NULL. The BETWEEN range includes both @start and
            // @end.
            command += @"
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
            // Closed right after the insert that decrypts names, because the following insert
            // reads no encrypted columns.
            if (UsesEncryption())
            {
                command += @"
						CLOSE SYMMETRIC KEY WelritroSymetricKey
					";
            }
            // Adds every in-range activity whose RunNumber is not already in @t1, such as one with
            // no PatientInfo row. These rows get needsReview 1 and the issue 'No Patient Data
            // Provided', so they survive the review-only filter.
            command += @"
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
            // The archive branch mirrors the live one column for column, so any change to one
            // insert must be made in both branches.
            if (UsesEncryption())
            {
                command += @"
								LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(a.LastName)))) + ', ' + 
										LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(a.FirstName)))) + char(13) +
					";
            }
            else
            {
                command += @"
								LTRIM(RTRIM(CONVERT(nvarchar(200), a.LastName))) + ', ' + 
										LTRIM(RTRIM(CONVERT(nvarchar(200), a.FirstName))) + char(13) +
					";
            }
            // Same labels and joins as the live branch, but reading HistPatientInfo and
            // HistActivity.
            command += @"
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
            if (UsesEncryption())
            {
                command += @"
						CLOSE SYMMETRIC KEY WelritroSymetricKey
					";
            }
            // With @wantOnlyReviewCalls = 1, only rows whose needsReview is 0 are deleted, so rows
            // with a NULL flag remain. The rows are returned oldest alarm first.
            command += @"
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
            // The whole script is sent as one command, and the version is recorded only after it
            // runs.
            ExecuteNonQuery(command, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
