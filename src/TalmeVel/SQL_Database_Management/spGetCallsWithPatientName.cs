/*
 * Installs or refreshes a stored procedure that lists calls whose patient first and last names
 * start with given text, within an alarm-time window, from either the live or the archive tables.
 * Execute prepares the connection, loads the routines table and asks CheckForUpdate about version
 * 1.14. When that returns false, InstallRoutine builds the procedure text, runs it and records the
 * version. The text is assembled in pieces because, when UsesEncryption is true, the name columns
 * must be decrypted with a symmetric key that is opened before the queries and closed after them.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;

namespace TalmeVel.SQL_Database_Management
{
    class spGetCallsWithPatientName : SqlDbMgmt
    {
        /// <summary>
        /// Name of the procedure the generated text creates, and, together with entityType, the key
        /// under which its installed version is checked and recorded.
        /// </summary>
        string entityName = "GetCallsWithPatientName";
        string entityType = "Procedure";

        public spGetCallsWithPatientName()
        {
            
        }

        /// <summary>
        /// Unlike the handlers that check isPrimary, this one installs on every database it is
        /// given.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);

            // The procedure text is run only when CheckForUpdate returns false for version 1.14;
            // the same pair goes to InstallRoutine so SetVersionInfo records it.
            if (!CheckForUpdate(entityType, entityName, 1, 14))
            {
                InstallRoutine(1,14);
            }
        }

        //------------------------------
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            // This overload only prepares the connection and reloads the routines table; it
            // neither checks versions nor installs anything.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // The result is placed before the entity type and name, so it supplies the statement's
            // leading verb for this procedure.
            string method = GetGenerateMethod(entityType, entityName);

            // The header names the procedure and declares its six parameters; the body text
            // appended below must follow it in order.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
                @"					@fdNum as nvarchar(10),
					@firstName as nvarchar(200),
					@lastName as nvarchar(200),
					@start as DateTime,
					@end as DateTime,
					@showArchives as int
				as
				begin
				";

            // The key has to be open before any DECRYPTBYKEY call in the body, because SQL Server
            // returns NULL from DECRYPTBYKEY when the key is not open.
            if (UsesEncryption())
            {
                sql +=
                    @"
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;
				";
            }

            // Each name parameter is trimmed and given a trailing % so the final LIKE becomes a
            // prefix match: '  Jo ' becomes 'Jo%' and matches 'John' and 'Joan', while an empty
            // name becomes '%' and matches any name that is not null.
            sql +=
            @"
					select @firstName = LTRIM(RTRIM(@firstName)) + '%'
					select @lastName = LTRIM(RTRIM(@lastName)) + '%'

					declare @callIndices table
					(
						recIdx integer unique identity,
						idx int,
						RunNumber nvarchar(200),
						PatientFirstName nvarchar(200),
						PatientMI nvarchar(10),
						PatientLastName nvarchar(200),
						ActivityAlarmTime DateTime,
						ActivityAddress nvarchar(200),
						ActivityReason nvarchar(200),
						MasterCatalog nvarchar(10),
						MasterIdx int,
						fdNum nvarchar(10),
						index1 int,
						ActivityType nvarchar(20),
						LocationName nvarchar(255),
						DispatchLocation int
					)

					if (@showArchives = 0)
					BEGIN
						insert into @callIndices(idx, RunNumber, PatientFirstName, PatientMI, PatientLastName, ActivityAlarmTime, ActivityAddress, ActivityReason, MasterCatalog, MasterIdx, fdNum, index1, ActivityType, LocationName, DispatchLocation)
						select 
							a.idx, 
							RunNumber, 
						";

            // These three expressions fill PatientFirstName, PatientMI and PatientLastName in that
            // order, so their order must match the insert column list.
            if (UsesEncryption())
            {
                sql +=
                    @"
							convert(nvarchar(200), DECRYPTBYKEY(c.FirstName)),
							convert(nvarchar(200), DECRYPTBYKEY(c.MiddleInitial)),
							convert(nvarchar(200), DECRYPTBYKEY(c.LastName)),
						";
            }
            else
            {
                sql +=
                    @"
							convert(nvarchar(200), c.FirstName),
							convert(nvarchar(200), c.MiddleInitial),
							convert(nvarchar(200), c.LastName),
						";
            }

            // Because the where clause keeps only rows whose MasterCatalog is null, fdNum always
            // takes @fdNum and index1 always takes the call's own idx. The inner join to
            // PatientInfo drops calls that have no patient row.
            sql +=
                @"
							ActivityAlarmTime, 
							ActivityAddress, 
							ActivityReason, 
							MasterCatalog, 
							MasterIdx, 
							coalesce(masterCatalog, @fdNum), 
							coalesce(masterIdx, a.idx), 
							RTRIM(LTRIM(b.abbr)),
							a.LocationName,
							a.DispatchLocation
						from 
							((Activity a join ActivityTypes b on a.ActivityType = b.idx) join PatientInfo c on a.idx = c.ActivityIdx)
						where 
							ActivityAlarmTime between @start and @end and MasterCatalog is null 
						order by 
							ActivityAlarmTime desc
					END
					ELSE
					BEGIN
						insert into @callIndices(idx, RunNumber, PatientFirstName, PatientMI, PatientLastName, ActivityAlarmTime, ActivityAddress, ActivityReason, MasterCatalog, MasterIdx, fdNum, index1, ActivityType, LocationName, DispatchLocation)
						select 
							a.idx, 
							RunNumber, 
						";

            // The archive branch makes the same decryption choice, so both branches fill the table
            // variable with the same column shapes.
            if (UsesEncryption())
            {
                sql +=
                    @"
							convert(nvarchar(200), DECRYPTBYKEY(c.FirstName)),
							convert(nvarchar(200), DECRYPTBYKEY(c.MiddleInitial)),
							convert(nvarchar(200), DECRYPTBYKEY(c.LastName)),
						";
            }
            else
            {
                sql +=
                    @"
							convert(nvarchar(200), c.FirstName),
							convert(nvarchar(200), c.MiddleInitial),
							convert(nvarchar(200), c.LastName),
						";
            }

            // The final select builds PatientName from the parts. ISNULL drops a null middle
            // initial, so 'Ann', null, 'Lee' gives 'Ann Lee', and 'Ann', 'B', 'Lee' gives 'Ann B
            // Lee'. Name filtering happens only here, after the names have been decrypted into the
            // table variable.
            sql +=
                @"
							ActivityAlarmTime, 
							ActivityAddress, 
							ActivityReason, 
							MasterCatalog, 
							MasterIdx, 
							coalesce(masterCatalog, @fdNum), 
							coalesce(masterIdx, a.idx), 
							RTRIM(LTRIM(b.abbr)),
							a.LocationName,
							a.DispatchLocation
						from 
							((HistActivity a join ActivityTypes b on a.ActivityType = b.idx) join HistPatientInfo c on a.idx = c.ActivityIdx)
						where 
							ActivityAlarmTime between @start and @end and MasterCatalog is null 
						order by 
							ActivityAlarmTime desc
					END


					select
						idx,
						LTRIM(RTRIM(RunNumber)) as 'RunNumber',
						LTRIM(RTRIM(PatientFirstName)) + ' ' + ISNULL(LTRIM(RTRIM(PatientMI)) + ' ', '') + LTRIM(RTRIM(PatientLastName)) as 'PatientName',
						ActivityAlarmTime,
						LTRIM(RTRIM(ActivityAddress)) as 'ActivityAddress',
						LTRIM(RTRIM(ActivityReason)) as 'ActivityReason',
						LTRIM(RTRIM(MasterCatalog)) as 'MasterCatalog',
						MasterIdx,
						LTRIM(RTRIM(fdNum)) as 'fdNum',
						index1 as 'index',
						LTRIM(RTRIM(ActivityType)) as 'ActivityType',
						LocationName,
						DispatchLocation
					from @callIndices
					where 
						LTRIM(RTRIM(PatientFirstName)) like @firstName and LTRIM(RTRIM(PatientLastName)) like @lastName
				";

            // Closes the key opened at the start, after the last decrypting query.
            if (UsesEncryption())
            {
                sql +=
                    @"
					CLOSE SYMMETRIC KEY WelritroSymetricKey;
				";
            }

            sql +=
            @"
				end ";

            // The version is recorded only after the procedure text has been run.
            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
