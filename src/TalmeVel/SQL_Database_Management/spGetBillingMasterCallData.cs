/*
 * Installs or alters a stored procedure that returns the single Activity row given by @callIndex,
 * with its activity-type abbreviation and joined patient names. Execute calls InstallRoutine only
 * when CheckForUpdate reports that version 1.11 is not current. InstallRoutine concatenates the
 * script, switching to DECRYPTBYKEY reads and adding the key open and close when UsesEncryption is
 * true. It then executes the script and records the version.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace TalmeVel.SQL_Database_Management
{
	internal class spGetBillingMasterCallData : SqlDbMgmt
	{
		string entityName = "GetBillingMasterCallData";
		string entityType = "Procedure";

		public spGetBillingMasterCallData()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			this.Prepare(conn, false);

			FillRoutinesTable(true);

			// The 1.11 pair is the installed-version check; it must change together with the SQL
			// body for an alteration to be applied.
			if (!CheckForUpdate(entityType, entityName, 1, 11))
				this.InstallRoutine(1, 11);
		}

		/// <summary>
		/// The change-number overload does nothing; installation runs only from the two-argument
		/// Execute.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}


		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = this.GetGenerateMethod(entityType, entityName);

			// In this procedure the key is opened right after begin, before the working table is
			// declared, and it is closed after the final select.
			string nonquery = generateMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@fdNum as int,
					@callIndex as int
				as
				begin
				";
			if (UsesEncryption())
			{
				nonquery += @"

					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert
				";
			}

			// The join to ActivityTypes is inner, so a call whose ActivityType has no matching idx
			// produces no row and the procedure returns an empty result. abbr comes straight from
			// that join; PatientName, VehicleID, alias and HospitalName start empty, and @fdNum is
			// only copied onto the row. A later loop trims the text columns.
			nonquery += @"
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
                        DispatchTime datetime
					)
					insert into @callIndices 
								(fdNum, idx, MasterCatalog, MasterIdx, RunNumber, VehicleID, alias, ActivityAlarmTime, ActivityAddress, ActivityReason, PatientName, ActivityType, abbr, HospitalName, DispatchTime) 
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
								'', 
								ActivityType,
								b.Abbr, 
								'',
                                a.DispatchTime
							from 
								Activity a join ActivityTypes b on a.ActivityType = b.idx where a.idx = @callIndex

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
					";
			// Each PatientInfo row becomes 'First Middle Last', and a missing part such as a null
			// MiddleInitial leaves only a char(13) for that patient. Example: two patients take
			// idx 1 and 2, @limit1 is 2, and @ptName becomes the first name plus char(13) plus the
			// second name plus char(13) before the trim.
			if (UsesEncryption())
				nonquery += @"
								insert into @ptNames (ptName) select convert(nvarchar(200), DECRYPTBYKEY(b.FirstName)) + ' ' + convert(nvarchar(200), DECRYPTBYKEY(b.MiddleInitial)) + ' ' + convert(nvarchar(200), DECRYPTBYKEY(b.LastName))
					";
			else
				nonquery += @"
								insert into @ptNames (ptName) select convert(nvarchar(200), b.FirstName) + ' ' + convert(nvarchar(200), b.MiddleInitial) + ' ' + convert(nvarchar(200), b.LastName)
					";

			// Unlike the department procedure, @ptNames is not cleared here and @idx1 starts at 0,
			// so this relies on there being only one call row. A null name is treated as empty
			// so that it cannot make @ptName null.
			nonquery += @"
								from 
									PatientInfo b where ActivityIdx = @activityIdx

								declare @ptName nvarchar(max)
								select @ptName = ''
								declare @idx1 integer
								declare @limit1 integer
								select @idx1 = 0
								select @limit1 = max(idx) from @ptNames
								while (@idx1 < @limit1)
								begin
									select @idx1 = @idx1 + 1
									select @ptName = @ptName + isnull(ptName, '') + char(13) from @ptNames where idx = @idx1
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
			// SetVersionInfo runs only after the script has executed, so the recorded pair matches
			// the body just installed.
			ExecuteNonQuery(nonquery, "InstallRoutine");
			this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
