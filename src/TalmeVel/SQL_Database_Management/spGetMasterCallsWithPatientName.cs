/*
 * Installs or updates the GetMasterCallsWithPatientName stored procedure, which returns the call
 * whose idx equals @masterIdx together with the patient's full name. Execute asks CheckForUpdate
 * about the stored version, and when it returns false InstallRoutine builds the procedure text,
 * runs it with ExecuteNonQuery and then records the version with SetVersionInfo. The text is
 * assembled piece by piece. When UsesEncryption is true, the symmetric key is opened first, the
 * name columns are read through DECRYPTBYKEY, and the key is closed before the final end;
 * otherwise the plain columns are read.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMasterCallsWithPatientName : SqlDbMgmt
	{ 
		private string entityName = "GetMasterCallsWithPatientName";
		private string entityType = "Procedure";

		//-----------------------------------------------------------------------------------------------
		// Constructors/Destructors 
		//-----------------------------------------------------------------------------------------------
		public spGetMasterCallsWithPatientName()
		{
		}

		//-----------------------------------------------------------------------------------------------
		// Execute
		//-----------------------------------------------------------------------------------------------
		/// <summary>
		/// Executes this database method
		/// </summary>
		/// <param name="conn">the db connection to operate with</param>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// isPrimary is not consulted, so this routine is checked and installed on whatever
			// connection is passed in, primary or not.
			Prepare(conn, false);
			FillRoutinesTable(true);
			// The stored routine is reinstalled only when CheckForUpdate reports it is not already
			// at version 1.11; raising these numbers is what pushes a changed body out to existing
			// databases.
			if (!CheckForUpdate(entityType, entityName, 1, 11))
			{
				InstallRoutine(1, 11);
			}
		}
		/// <summary>
		/// The change-number overload does nothing for this routine; only the two-argument Execute
		/// can install it.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}


		//-----------------------------------------------------------------------------------------------
		// InstallRoutine
		//-----------------------------------------------------------------------------------------------
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// The header is the prefix from GetGenerateMethod followed by "Procedure
			// [dbo].[GetMasterCallsWithPatientName]" and the five parameters, in the order callers
			// must supply them.
			string sql = GetGenerateMethod(entityType, entityName) +
				" " + entityType + " [dbo].[" + entityName + "]" +
				@"
					@runNumber as nvarchar(20),
					@fdNum as nvarchar(10),
					@index as integer,
					@masterIdx as integer,
					@showArchives as integer
				as
				begin
				";
			// DECRYPTBYKEY returns NULL unless the key is open in the session, so this OPEN and
			// the CLOSE appended near the end must stay under the same UsesEncryption test.
			if (UsesEncryption())
			{
				sql += @"
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert
				";
			}
			// @showArchives = 0 reads Activity and PatientInfo; any other value reads HistActivity
			// and HistPatientInfo. The inner join to ActivityTypes means an activity whose type
			// has no match yields no row, and the procedure returns an empty result. The loop
			// walks recIdx from 1 up to max(recIdx), relying on the identity column starting at 1
			// and rising by 1 for each inserted row.
			sql += @"
					select @runNumber = LTRIM(RTRIM(@runNumber))
					select @fdNum = LTRIM(RTRIM(@fdNum))

					declare @ctr integer
					declare @max integer
					declare @activityIdx integer
					declare @name nvarchar(200)


					declare @callIndices table
					(
						recIdx integer unique identity,
						idx integer,
						RunNumber nvarchar(100),
						PatientName nvarchar(200),
						ActivityAlarmTime datetime,
						ActivityAddress nvarchar(200),
						ActivityReason nvarchar(200),
						MasterCatalog nvarchar(10),
						MasterIdx integer,
						fdNum nvarchar(10),
						index1 integer,
						ActivityType nvarchar(50),
						LocationName nvarchar(255),
						DispatchLocation int
					)

					if (@showArchives = 0)
					BEGIN
						insert into @callIndices (idx, RunNumber, PatientName, ActivityAlarmTime, ActivityAddress, ActivityReason, MasterCatalog, MasterIdx, fdNum, index1, ActivityType, LocationName, DispatchLocation)
						select 
							a.idx, 
							@runNumber,
							'', 
							ActivityAlarmTime, 
							ActivityAddress, 
							ActivityReason, 
							MasterCatalog, 
							MasterIdx,
							@fdNum,
							@index,
							b.abbr,
							LocationName,
							DispatchLocation
						from 
							Activity a join ActivityTypes b on a.ActivityType = b.idx
						where 
							a.idx = @masterIdx

						if (exists(select * from @callIndices))
						begin
							select @ctr = 0
							select @max = max(recIdx) from @callIndices
							while (@ctr < @max)
							begin
								select @ctr = @ctr + 1
								select @activityIdx = idx from @callIndices where recIdx = @ctr
								if (exists(select * from PatientInfo where ActivityIdx = @activityIdx))
								begin
					";
			// Each of the three parts is replaced by an empty string when NULL, so a missing part
			// still leaves a partial name rather than NULL.
			if (UsesEncryption())
			{
				// Example: if FirstName, MiddleInitial and LastName are all NULL, each becomes '',
				// the result is two spaces, and the trim in the update stores ''.
				sql += @"
									select @name = ISNULL(LTRIM(RTRIM(convert(nvarchar(200), DECRYPTBYKEY(b.FirstName)))), '') + ' ' +
												  ISNULL(LTRIM(RTRIM(convert(nvarchar(200), DECRYPTBYKEY(b.MiddleInitial)))), '') + ' ' +
												  ISNULL(LTRIM(RTRIM(convert(nvarchar(200), DECRYPTBYKEY(b.LastName)))), '')
					";
			}
			else
			{
				sql += @"
									select @name = ISNULL(LTRIM(RTRIM(convert(nvarchar(200), b.FirstName))), '') + ' ' +
												  ISNULL(LTRIM(RTRIM(convert(nvarchar(200), b.MiddleInitial))), '') + ' ' +
												  ISNULL(LTRIM(RTRIM(convert(nvarchar(200), b.LastName))), '')
					";
			}
			// If several PatientInfo rows share the ActivityIdx, @name keeps the value from one of
			// them, and which one is not guaranteed.
			sql += @"
										from PatientInfo b where ActivityIdx = @activityIdx
									update @callIndices set PatientName = LTRIM(RTRIM(@name)) where recIdx = @ctr
								end
							end
						end
					END
					ELSE
					BEGIN
						insert into @callIndices (idx, RunNumber, PatientName, ActivityAlarmTime, ActivityAddress, ActivityReason, MasterCatalog, MasterIdx, fdNum, index1, ActivityType, LocationName, DispatchLocation)
						select 
							a.idx, 
							@runNumber,
							'', 
							ActivityAlarmTime, 
							ActivityAddress, 
							ActivityReason, 
							MasterCatalog, 
							MasterIdx,
							@fdNum,
							@index,
							b.abbr,
							LocationName,
							DispatchLocation
						from 
							HistActivity a join ActivityTypes b on a.ActivityType = b.idx
						where 
							a.idx = @masterIdx

						if (exists(select * from @callIndices))
						begin
							select @ctr = 0
							select @max = max(recIdx) from @callIndices
							while (@ctr < @max)
							begin
								select @ctr = @ctr + 1
								select @activityIdx = idx from @callIndices where recIdx = @ctr
								if (exists(select * from HistPatientInfo where ActivityIdx = @activityIdx))
								begin
					";
			// The archive branch repeats the same name expression against HistPatientInfo, so a
			// change to either branch must be copied to the other.
			if (UsesEncryption())
			{
				sql += @"
									select @name = ISNULL(LTRIM(RTRIM(convert(nvarchar(200), DECRYPTBYKEY(b.FirstName)))), '') + ' ' +
												  ISNULL(LTRIM(RTRIM(convert(nvarchar(200), DECRYPTBYKEY(b.MiddleInitial)))), '') + ' ' +
												  ISNULL(LTRIM(RTRIM(convert(nvarchar(200), DECRYPTBYKEY(b.LastName)))), '')
					";
			}
			else
			{
				sql += @"
									select @name = ISNULL(LTRIM(RTRIM(convert(nvarchar(200), b.FirstName))), '') + ' ' +
												  ISNULL(LTRIM(RTRIM(convert(nvarchar(200), b.MiddleInitial))), '') + ' ' +
												  ISNULL(LTRIM(RTRIM(convert(nvarchar(200), b.LastName))), '')
					";
			}
			sql += @"
										from HistPatientInfo b where ActivityIdx = @activityIdx
									update @callIndices set PatientName = LTRIM(RTRIM(@name)) where recIdx = @ctr
								end
							end
						end
					END

					select 
						idx,
						LTRIM(RTRIM(RunNumber)) as 'RunNumber',
						LTRIM(RTRIM(PatientName)) as 'PatientName',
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
				";
			if (UsesEncryption())
			{
				sql += @"
					CLOSE SYMMETRIC KEY WelritroSymetricKey;
				";
			}
			sql += @"
				end ";

			// The whole procedure text is sent as one batch.
			ExecuteNonQuery(sql, "InstallRoutine");

			// SetVersionInfo records majorVersion.minorVersion only after the text has been
			// executed.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}
}
