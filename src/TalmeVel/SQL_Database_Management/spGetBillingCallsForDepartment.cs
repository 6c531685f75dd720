/*
 * Installs or alters a stored procedure that lists every Activity call whose alarm time falls in a
 * date range, with patient names and activity-type abbreviations filled in. Execute prepares the
 * connection, loads the routines table and asks CheckForUpdate about version 1.15. It calls
 * InstallRoutine only when that check fails. InstallRoutine builds the whole script as one string,
 * adding the key open, decrypting name reads and key close only when UsesEncryption is true. It
 * then runs the script and records the version with SetVersionInfo.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace TalmeVel.SQL_Database_Management
{
	internal class spGetBillingCallsForDepartment : SqlDbMgmt
	{
		/// <summary>
		/// entityName and entityType are spliced into the script header and also passed to
		/// GetGenerateMethod, CheckForUpdate and SetVersionInfo, so changing either changes which
		/// routine is created and version-tracked.
		/// </summary>
		string entityName = "GetBillingCallsForDepartment";
		string entityType = "Procedure";

		public spGetBillingCallsForDepartment()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			this.Prepare(conn, false);

			FillRoutinesTable(true);

			// The procedure is only regenerated when CheckForUpdate reports the stored version is
			// not current; raise the 1.15 pair here and in the call together whenever the SQL body
			// changes.
			if (!CheckForUpdate(entityType, entityName, 1, 15))
				this.InstallRoutine(1, 15);
		}

		/// <summary>
		/// The change-number overload does no work here; the procedure is installed only through
		/// the two-argument Execute.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = this.GetGenerateMethod(entityType, entityName);

			// The script opens with the keyword GetGenerateMethod returns, then 'Procedure
			// [dbo].[name]'. recIdx starts at 1 in each run, so rows are numbered 1..N in insert
			// order and every while loop below walks them by recIdx.
			string nonquery = generateMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@start as DateTime,
					@end as DateTime,
					@fdNum as int
				as
				begin
					declare @callIndices as table
					(
						recIdx integer unique identity,
						fdNum integer,
						idx integer,
						MasterCatalog integer,
						MasterIdx integer,
						RunNumber nvarchar (200),
						VehicleID nvarchar(200),
						alias nvarchar(200),
						ActivityAlarmTime DateTime,
						ActivityAddress nvarchar(200),
						ActivityReason nvarchar(200),
						PatientName nvarchar(max),
						ActivityType int,
						abbr nvarchar(200),
						HospitalName nvarchar(200),
						Disposition nvarchar(255),
						LocationName nvarchar(255),
						DispatchLocation int,
                        DispatchTime datetime
					)
					";

            if (UsesEncryption())
                nonquery += @"
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;
							";

            // Rows whose ActivityAlarmTime lies between @start and @end, both ends inclusive, are
            // copied in idx order; @fdNum is only stamped onto each row, not used as a filter.
            // @ptNames is declared inside the loop but lives for the whole batch, so its identity
            // keeps rising across calls, and the delete only clears the previous call's names.
            nonquery += @"
					insert into @callIndices 
								(fdNum, idx, MasterCatalog, MasterIdx, RunNumber, VehicleID, alias, ActivityAlarmTime, ActivityAddress, ActivityReason, ActivityType, abbr, HospitalName, PatientName, Disposition, LocationName, DispatchLocation, DispatchTime) 
							select 
								@fdNum,
								a.idx, 
								MasterCatalog, 
								MasterIdx, 
								RunNumber, 
								'', 
								'', 
								ActivityAlarmTime, 
								ActivityAddress, 
								ActivityReason,
								ActivityType,
								'', 
								'',
								'',
								Disposition,
								LocationName,
								DispatchLocation,
                                a.DispatchTime
							from 
								Activity a where ActivityAlarmTime between @start and @end order by idx


					declare @ctr integer
					declare @max integer
					declare @activityIdx integer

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
								declare @ptNames table
								(
									idx integer unique identity,
									ptName nvarchar(200)
								)
								delete from @ptNames
						";
			// If any name part is null the concatenated name is null, and that patient is then
			// skipped by the != '' test below.
			if (UsesEncryption())
				nonquery += @"
								insert into @ptNames (ptName) select convert(nvarchar(200), DECRYPTBYKEY(b.FirstName)) + ' ' + convert(nvarchar(200), DECRYPTBYKEY(b.MiddleInitial)) + ' ' + convert(nvarchar(200), DECRYPTBYKEY(b.LastName))
							";
			else
				nonquery += @"
								insert into @ptNames (ptName) select convert(nvarchar(200), b.FirstName) + ' ' + convert(nvarchar(200), b.MiddleInitial) + ' ' + convert(nvarchar(200), b.LastName)
							";

			// Since a delete does not reset the identity, the walk starts at MIN(idx) - 1.
			// Example: the first call's two patients take idx 1 and 2; the next call's single
			// patient gets idx 3, so @idx1 starts at 2 and the loop runs once. The later loops
			// copy each row's ActivityTypes abbr and trim the text columns.
			nonquery += @"
								from 
									PatientInfo b where ActivityIdx = @activityIdx

								declare @ptName nvarchar(max)
								select @ptName = ''
								declare @idx1 integer
								declare @limit1 integer
								select @idx1 = MIN(idx) - 1 from @ptNames
								select @limit1 = max(idx) from @ptNames
								while (@idx1 < @limit1)
								begin
									select @idx1 = @idx1 + 1
									declare @testName nvarchar(max)
									select @testName = LTRIM(RTRIM(ptName)) from @ptNames where idx = @idx1
									if (@testName != '')
										select @ptName = @ptName + @testName + char(13)
								end
								update @callIndices 
									set PatientName = LTRIM(RTRIM(@ptName)) where recIdx = @ctr
							end
						end

						select @max = MAX(recIdx) from @callIndices
						select @ctr = 0;
						while (@ctr < @max)
						begin
							select @ctr = @ctr + 1
							declare @activityType int
							select @activityType = ActivityType from @callIndices where recIdx = @ctr
							if (@activityType is not null)
							begin
								declare @abbr nvarchar (200)
								set @abbr = (select abbr from ActivityTypes where idx = @activityType)
								update @callIndices set abbr = @abbr where recIdx = @ctr
							end
						end
		
						select @ctr = 0;
						while (@ctr < @max)
						begin
							select @ctr = @ctr + 1
							update @callIndices
							set
								RunNumber = LTRIM(RTRIM(RunNumber)),
								ActivityAddress = LTRIM(RTRIM(ActivityAddress)),
								ActivityReason = LTRIM(RTRIM(ActivityReason)),
								PatientName = LTRIM(RTRIM(PatientName)),
								abbr = LTRIM(RTRIM(abbr))
							where
								recIdx = @ctr
						end
					end
					select 
						fdNum,
						idx, 
						MasterCatalog, 
						MasterIdx, 
						ActivityType, 
						ActivityAlarmTime, 
						RunNumber, 
						abbr, 
						ActivityAddress, 
						ActivityReason, 
						PatientName, 
						VehicleID, 
						alias, 
						HospitalName,
						Disposition,
						LocationName,
						DispatchLocation,
                        DispatchTime
						from @callIndices
				";
			if (UsesEncryption())
				nonquery += @"
					CLOSE SYMMETRIC KEY WelritroSymetricKey;
				";
			nonquery += @"
				end
				 ";
			// The version is set only after the script has been run.
			ExecuteNonQuery(nonquery, "InstallRoutine");
			this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
