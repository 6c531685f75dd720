/*
 * Installs a stored procedure that finds calls in a date range whose vehicle crew list matches a
 * pattern. It returns one row per matching vehicle and fills in the patient's name where a patient
 * record exists. Execute prepares, fills the routines table and installs version 1.9 only when
 * CheckForUpdate returns false; the change-number overload does nothing. InstallRoutine assembles
 * the text in pieces and picks either decrypting or plain name expressions. When UsesEncryption
 * returns true it also wraps the body in an open and a close of the symmetric key, then runs the
 * text and records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetCallsWithCrewMembers : SqlDbMgmt
	{
		private string entityName = "GetCallsWithCrewMembers";
		private string entityType = "Procedure";
		public spGetCallsWithCrewMembers()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(entityType, entityName, 1, 9))
			{
				InstallRoutine(1, 9);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string sql = GetGenerateMethod(entityType, entityName);
			sql = sql + @" " + entityType + @" [dbo].[" + entityName + @"]
					@fdNum as nvarchar(10),
					@name as nvarchar(800),
					@start as DateTime,
					@end as DateTime,
					@showArchives as int
				as
				begin
				";

			// UsesEncryption is read while the text is built, so the installed procedure keeps the
			// form chosen at install time. This open must stay paired with the close at the end of
			// the body, and both sit under the same test.
			if (UsesEncryption())
			{
				sql = sql + @"
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;
				";
			}

			// @name is trimmed but gets no wildcards, so CrewList matches exactly unless the
			// caller passes them, as in '%Lee%'. Rows are staged in @callIndices, where recIdx
			// numbers them from 1 so the loop can visit each one. PatientName starts as an empty
			// string and stays that way for calls with no patient record. The vehicle joins are
			// inner, so calls with no vehicle row are left out. The ActivityTypes join is outer
			// and leaves ActivityType null when no type matches. The patient lookup uses index1,
			// which is MasterIdx when it is set and otherwise the call's own idx.
			sql = sql + @"
					select @name = LTRIM(RTRIM(@name))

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
						PatientName nvarchar(200),
						CrewList nvarchar(200),
						ActivityAlarmTime datetime,
						ActivityAddress nvarchar(200),
						ActivityReason nvarchar(200),
						fdNum nvarchar(10),
						index1 int,
						ActivityType nvarchar(100),
						LocationName nvarchar(255),
						DispatchLocation int
					)

					if (@showArchives = 0)
					BEGIN
						insert into @callIndices(RunNumber, VehicleName, Alias, PatientName, CrewList, ActivityAlarmTime, ActivityAddress, ActivityReason, fdNum, index1, ActivityType, LocationName, DispatchLocation)
						select 
							a.RunNumber, 
							c.vehicleID, 
							b.alias, 
							'',
							b.CrewList, 
							a.ActivityAlarmTime, 
							a.ActivityAddress, 
							a.ActivityReason, 
							coalesce(masterCatalog, @fdNum), 
							coalesce(masterIdx, a.idx),
							d.abbr,
							a.LocationName,
							a.DispatchLocation
						from 
							(((activity a join activity_vehicle b on a.idx = b.activity) join vehicles c on b.vehicleID = c.idx) left outer join ActivityTypes d on a.ActivityType = d.idx)
						where 
							(b.CrewList like @name) and a.ActivityAlarmTime between @start and @end 
						order by 
							a.activityAlarmTime desc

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

			// Each part of the name is decrypted separately and joined with single spaces. A null
			// middle initial is skipped; if the first or last name is null, + makes the whole name null.
			if (UsesEncryption())
			{
				sql = sql + @"
										@ptName = convert(nvarchar(200), DECRYPTBYKEY(b.FirstName)) + ' ' + coalesce(convert(nvarchar(200), DECRYPTBYKEY(b.MiddleInitial)) + ' ', '') + convert(nvarchar(200), DECRYPTBYKEY(b.LastName))
						";
			}
			else
			{
				// This is the same name expression without DECRYPTBYKEY, for names stored in plain
				// form; with 'Ann', null and 'Lee' it gives 'Ann Lee'.
				sql = sql + @"
										@ptName = convert(nvarchar(200), b.FirstName) + ' ' + coalesce(convert(nvarchar(200), b.MiddleInitial) + ' ', '') + convert(nvarchar(200), b.LastName)
						";
			}

			// The select fragment ends here with its from clause. If several PatientInfo rows
			// share the ActivityIdx, @ptName keeps only one of them, and that trimmed name goes
			// into the row at the current counter.
			sql = sql + @"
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
						insert into @callIndices(RunNumber, VehicleName, Alias, PatientName, CrewList, ActivityAlarmTime, ActivityAddress, ActivityReason, fdNum, index1, ActivityType, LocationName, DispatchLocation)
						select 
							a.RunNumber, 
							c.vehicleID, 
							b.alias, 
							'',
							b.CrewList, 
							a.ActivityAlarmTime, 
							a.ActivityAddress, 
							a.ActivityReason, 
							coalesce(masterCatalog, @fdNum), 
							coalesce(masterIdx, a.idx),
							d.abbr,
							a.LocationName,
							a.DispatchLocation
						from 
							(((HistActivity a join HistActivity_vehicle b on a.idx = b.activity) join vehicles c on b.vehicleID = c.idx) left outer join ActivityTypes d on a.ActivityType = d.idx)
						where 
							(b.CrewList like @name) and a.ActivityAlarmTime between @start and @end 
						order by 
							a.activityAlarmTime desc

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

			// The archive branch repeats the lookup against HistPatientInfo, so this expression
			// must be kept the same as the live one before it.
			if (UsesEncryption())
			{
				sql = sql + @"
										@ptName = convert(nvarchar(200), DECRYPTBYKEY(b.FirstName)) + ' ' + coalesce(convert(nvarchar(200), DECRYPTBYKEY(b.MiddleInitial)) + ' ', '') + convert(nvarchar(200), DECRYPTBYKEY(b.LastName))
						";
			}
			else
			{
				sql = sql + @"
										@ptName = convert(nvarchar(200), b.FirstName) + ' ' + coalesce(convert(nvarchar(200), b.MiddleInitial) + ' ', '') + convert(nvarchar(200), b.LastName)
						";
			}

			// Text columns are trimmed on output, and index1 is returned under the name 'index'.
			sql = sql + @"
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
						LTRIM(RTRIM(PatientName)) as 'PatientName', 
						LTRIM(RTRIM(CrewList)) as 'CrewList', 
						ActivityAlarmTime, 
						LTRIM(RTRIM(ActivityAddress)) as 'ActivityAddress', 
						LTRIM(RTRIM(ActivityReason)) as 'ActivityReason', 
						LTRIM(RTRIM(fdNum)) as 'fdNum', 
						index1 as 'index',
						LTRIM(RTRIM(ActivityType)) as 'ActivityType',
						LocationName,
						DispatchLocation
					from @callIndices
				";

			// The key is closed here only when it was opened, under the same UsesEncryption test
			// as the open.
			if (UsesEncryption())
			{
				sql = sql + @"
					CLOSE SYMMETRIC KEY WelritroSymetricKey;
				";
			}

			sql = sql + @"
				end ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}
}
