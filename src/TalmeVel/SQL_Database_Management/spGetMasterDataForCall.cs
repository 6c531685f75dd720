/*
 * Installs or updates the GetMasterDataForCall stored procedure, which returns one row per vehicle
 * assigned to an event, with vehicle, hospital, crew, call details and the patient's name. Execute
 * leaves the decision to CheckForUpdate; InstallRoutine builds the text, executes it and then
 * calls SetVersionInfo. UsesEncryption controls three things: whether the symmetric key is opened
 * at the start, whether name columns are read through DECRYPTBYKEY, and whether the key is closed
 * at the end.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMasterDataForCall : SqlDbMgmt
	{ 
		private string entityName = "GetMasterDataForCall";
		private string entityType = "Procedure";

		//-----------------------------------------------------------------------------------------------
		// Constructors/Destructors 
		//-----------------------------------------------------------------------------------------------
		public spGetMasterDataForCall()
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
			// isPrimary is not consulted, so every connection passed in gets the check.
			Prepare(conn, false);
			FillRoutinesTable(true);
			// Reinstalls only when the stored routine is below version 1.7.
			if (!CheckForUpdate(entityType, entityName, 1, 7))
			{
				InstallRoutine(1, 7);
			}

		}
		/// <summary>
		/// The change-number overload does nothing for this routine.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}


		//-----------------------------------------------------------------------------------------------
		// InstallRoutine
		//-----------------------------------------------------------------------------------------------
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// The prefix from GetGenerateMethod, the entity type and the name form the header,
			// followed by the three parameters @fdNum, @eventNum and @showArchives.
			string sql = GetGenerateMethod(entityType, entityName) +
				" " + entityType + " [dbo].[" + entityName + "]" +
				@"
					@fdNum as nvarchar(10),
					@eventNum as int,
					@showArchives as int
				as
				begin
				";
			// This OPEN must match the CLOSE appended under the same condition near the end;
			// DECRYPTBYKEY needs the key open in the session.
			if (UsesEncryption())
			{
				sql += @"
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;
				";
			}
			// @showArchives = 0 reads activity, activity_vehicle and PatientInfo; any other value
			// reads the Hist tables. activity_vehicle and vehicles are inner joins, so an event
			// with no assigned vehicle returns no rows. VehicleTypes and ActivityTypes are outer
			// joins, so a missing type gives NULL instead of dropping the row. index1 is the
			// master idx when one is set, so the patient is looked up under the master call rather
			// than under @eventNum.
			sql += @"
					declare @ctr integer
					declare @max integer
					declare @activityIdx integer
					declare @ptName nvarchar(200)



					declare @callIndices table
					(
						recIdx integer unique identity,
						RunNumber nvarchar(200),
						VehicleName nvarchar(200),
						Alias nvarchar(200),
						VehicleType nvarchar(200),
						HospitalName nvarchar(200),
						PatientName nvarchar(200),
						CrewList nvarchar(200),
						ActivityAlarmTime datetime,
						ActivityAddress nvarchar(200),
						ActivityReason nvarchar(200),
						fdNum nvarchar(10),
						index1 int,
						ActivityType nvarchar(100),
						DispatchLocation int,
                        DispatchTime datetime
					)

					if (@showArchives = 0)
					BEGIN
						insert into @callIndices(RunNumber, VehicleName, Alias, VehicleType, HospitalName, PatientName, CrewList, ActivityAlarmTime, ActivityAddress, ActivityReason, fdNum, index1, ActivityType, DispatchLocation, DispatchTime)
						select 
							a.RunNumber, 
							c.vehicleID, 
							b.alias, 
							e.VehicleType,
							b.HospitalName,
							'',
							b.CrewList, 
							a.ActivityAlarmTime, 
							a.ActivityAddress, 
							a.ActivityReason, 
							coalesce(masterCatalog, @fdNum), 
							coalesce(masterIdx, a.idx),
							d.abbr,
							a.DispatchLocation,
                            a.DispatchTime
						from 
							((((activity a join activity_vehicle b on a.idx = b.activity) join vehicles c on b.vehicleID = c.idx) left outer join VehicleTypes e on c.vehicleType = e.idx) left outer join ActivityTypes d on a.ActivityType = d.idx)
						where 
							a.idx = @eventNum

						if (exists(select * from @callIndices))
						begin
							select @ctr = 0
							select @max = max(recIdx) from @callIndices
							while (@ctr < @max)
							begin
								select @ctr = @ctr + 1
								select @activityIdx = index1 from @callIndices where recIdx = @ctr
								if (exists(select * from PatientInfo where ActivityIdx = @activityIdx))
								begin
									
									select 
					";
			// Example: 'Ann', 'J', 'Lee' gives 'Ann J Lee', and a NULL middle initial gives 'Ann
			// Lee'. A NULL first or last name makes the whole expression NULL, so PatientName
			// becomes NULL.
			if (UsesEncryption())
			{
				sql += @"
										@ptName = convert(nvarchar(200), DECRYPTBYKEY(b.FirstName)) + ' ' + coalesce(convert(nvarchar(200), DECRYPTBYKEY(b.MiddleInitial)) + ' ', '') + convert(nvarchar(200), DECRYPTBYKEY(b.LastName))
					";
			}
			else
			{
				sql += @"
										@ptName = convert(nvarchar(200), b.FirstName) + ' ' + coalesce(convert(nvarchar(200), b.MiddleInitial) + ' ', '') + convert(nvarchar(200), b.LastName)
					";
			}
			// The lookup repeats for each vehicle row; rows sharing an index1 receive the same
			// name. A row with no matching patient keeps its initial ''.
			sql += @"
									from 
										PatientInfo b where ActivityIdx = @activityIdx

									update @callIndices 
										set PatientName = LTRIM(RTRIM(@ptName)) where recIdx = @ctr
								end
							end
						end
					END
					ELSE
					BEGIN
						insert into @callIndices(RunNumber, VehicleName, Alias, VehicleType, HospitalName, PatientName, CrewList, ActivityAlarmTime, ActivityAddress, ActivityReason, fdNum, index1, ActivityType, DispatchLocation, DispatchTime)
						select 
							a.RunNumber, 
							c.vehicleID, 
							b.alias, 
							e.VehicleType,
							b.HospitalName,
							'',
							b.CrewList, 
							a.ActivityAlarmTime, 
							a.ActivityAddress, 
							a.ActivityReason, 
							coalesce(masterCatalog, @fdNum), 
							coalesce(masterIdx, a.idx),
							d.abbr,
							a.DispatchLocation,
                            a.DispatchTime
						from 
							((((HistActivity a join HistActivity_vehicle b on a.idx = b.activity) join vehicles c on b.vehicleID = c.idx) left outer join VehicleTypes e on c.vehicleType = e.idx) left outer join ActivityTypes d on a.ActivityType = d.idx)
						where 
							a.idx = @eventNum

						if (exists(select * from @callIndices))
						begin
							select @ctr = 0
							select @max = max(recIdx) from @callIndices
							while (@ctr < @max)
							begin
								select @ctr = @ctr + 1
								select @activityIdx = index1 from @callIndices where recIdx = @ctr
								if (exists(select * from HistPatientInfo where ActivityIdx = @activityIdx))
								begin
									select 
					";
			// The archive branch uses the same name expression against HistPatientInfo; keep the
			// two branches identical.
			if (UsesEncryption())
			{
				sql += @"
										@ptName = convert(nvarchar(200), DECRYPTBYKEY(b.FirstName)) + ' ' + coalesce(convert(nvarchar(200), DECRYPTBYKEY(b.MiddleInitial)) + ' ', '') + convert(nvarchar(200), DECRYPTBYKEY(b.LastName))
					";
			}
			else
			{
				sql += @"
										@ptName = convert(nvarchar(200), b.FirstName) + ' ' + coalesce(convert(nvarchar(200), b.MiddleInitial) + ' ', '') + convert(nvarchar(200), b.LastName)
					";
			}
			sql += @"
									from 
										HistPatientInfo b where ActivityIdx = @activityIdx

									update @callIndices 
										set PatientName = LTRIM(RTRIM(@ptName)) where recIdx = @ctr
								end
							end
						end
					END
					select 
						LTRIM(RTRIM(RunNumber)) as 'RunNumber', 
						LTRIM(RTRIM(VehicleName)) as 'Vehicle Name', 
						LTRIM(RTRIM(alias)) as 'Alias', 
						LTRIM(RTRIM(VehicleType)) as 'VehicleType',
						LTRIM(RTRIM(HospitalName)) as 'HospitalName',
						LTRIM(RTRIM(PatientName)) as 'PatientName', 
						LTRIM(RTRIM(CrewList)) as 'CrewList', 
						ActivityAlarmTime, 
						LTRIM(RTRIM(ActivityAddress)) as 'ActivityAddress', 
						LTRIM(RTRIM(ActivityReason)) as 'ActivityReason', 
						LTRIM(RTRIM(fdNum)) as 'fdNum', 
						index1 as 'index',
						LTRIM(RTRIM(ActivityType)) as 'ActivityType',
						DispatchLocation,
                        DispatchTime
					from @callIndices
				";
			// Closes the key opened at the start, after the final select has read the decrypted
			// names.
			if (UsesEncryption())
			{
				sql += @"
					CLOSE SYMMETRIC KEY WelritroSymetricKey;
				";
			}
			sql += @"
				end ";
			ExecuteNonQuery(sql, "InstallRoutine");

			// The version is written only after the procedure text has been executed.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}
}
