/*
 * Installs the ModifyScheduledRun stored procedure, which rewrites every editable column of one
 * ScheduledCalls row identified by @idx. Those columns cover pickup and destination addresses,
 * start and end dates, time of day, run-once and weekday flags, reason, patient details, the
 * will-call flag and dispatch location. Execute without a change number installs version 1.3 when
 * the version check fails, and InstallRoutine records that version only after sending the
 * statement. The change-number overload only prepares.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spModifyScheduledRun : SqlDbMgmt
	{
		private string entityName = "ModifyScheduledRun";
		private string entityType = "Procedure";

		public spModifyScheduledRun() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
			FillRoutinesTable(true);

			// The pair checked here is the one InstallRoutine records, so both must be changed
			// together.
			if (!CheckForUpdate(entityType, entityName, 1, 3))
			{
				InstallRoutine(1, 3);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genMeth = GetGenerateMethod(entityType, entityName);
			// All text parameters are trimmed inside the transaction before the update; dates, bit
			// flags, @DispatchLocation and @idx are used as sent. Every column is overwritten, so
			// a caller that changes one field must still pass the current values of all the
			// others, or they are replaced. For example, sending @phone with surrounding spaces
			// and every other field unchanged stores the trimmed phone and rewrites the rest with
			// the same values. When no row has the given @idx, the update touches zero rows and
			// the transaction still commits.
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@loc as nvarchar(255),
					@address as nvarchar(255),
					@apt as nvarchar(30), 
					@city as nvarchar(50), 
					@state as nvarchar(2), 
					@zip as nvarchar(10), 
					@phone as nvarchar(50), 
					@notation as nvarchar(255), 
					@toLoc as nvarchar(255), 
					@toAddress as nvarchar(255), 
					@toApt as nvarchar(30), 
					@toCity as nvarchar(50), 
					@toState as nvarchar(2), 
					@toZip as nvarchar(10), 
					@toPhone as nvarchar(50), 
					@toNotation as nvarchar(255), 
					@startDate as DateTime,
					@endDate as DateTime,
					@time as nvarchar(5), 
					@runOnce as bit,
					@Sun as bit,
					@Mon as bit,
					@Tue as bit,
					@Wed as bit,
					@Thu as bit,
					@Fri as bit,
					@Sat as bit,
					@reason as nvarchar(255), 
					@ptFirstName as nvarchar(200),
					@ptMI as nvarchar(200),
					@ptLastName as nvarchar(200),
					@ptAddress as nvarchar(200),
					@ptCity as nvarchar(200),
					@ptState as nvarchar(200),
					@ptZip as nvarchar(200),
					@ptDOB as nvarchar(200),
					@ptPhone as nvarchar(200),
					@WillCall as bit,
					@DispatchLocation as int,
					@idx as int
				as
				begin
					begin transaction
					select @loc = LTRIM(RTRIM(@loc))
					select @address = LTRIM(RTRIM(@address))
					select @apt = LTRIM(RTRIM(@apt))
					select @city = LTRIM(RTRIM(@city)) 
					select @state = LTRIM(RTRIM(@state))
					select @zip = LTRIM(RTRIM(@zip))
					select @phone = LTRIM(RTRIM(@phone))
					select @notation = LTRIM(RTRIM(@notation))
					select @toLoc = LTRIM(RTRIM(@toLoc))
					select @toAddress = LTRIM(RTRIM(@toAddress))
					select @toApt = LTRIM(RTRIM(@toApt))
					select @toCity = LTRIM(RTRIM(@toCity))
					select @toState = LTRIM(RTRIM(@toState))
					select @toZip = LTRIM(RTRIM(@toZip))
					select @toPhone = LTRIM(RTRIM(@toPhone))
					select @toNotation = LTRIM(RTRIM(@toNotation))
					select @time = LTRIM(RTRIM(@time))
					select @reason = LTRIM(RTRIM(@reason))
					select @ptFirstName = LTRIM(RTRIM(@ptFirstName))
					select @ptMI = LTRIM(RTRIM(@ptMI))
					select @ptLastName = LTRIM(RTRIM(@ptLastName))
					select @ptAddress = LTRIM(RTRIM(@ptAddress))
					select @ptCity = LTRIM(RTRIM(@ptCity))
					select @ptState = LTRIM(RTRIM(@ptState))
					select @ptZip = LTRIM(RTRIM(@ptZip))
					select @ptDOB = LTRIM(RTRIM(@ptDOB))
					select @ptPhone = LTRIM(RTRIM(@ptPhone))

					update ScheduledCalls set 
						LocationOrname = @loc,
						StreetAddress = @address,
						AptSuite = @apt,
						City = @city,
						State = @state,
						Zip = @zip,
						Phone = @phone,
						Notation = @notation,
						ToLocationOrName = @toLoc,
						ToStreetAddress = @toAddress,
						ToAptSuite = @toApt,
						ToCity = @toCity,
						ToState = @toState,
						ToZip = @toZip,
						ToPhone = @toPhone,
						ToNotation = @toNotation,
						StartDate = @startDate,
						EndDate = @endDate,
						TimeOfDay = @time,
						RunOnce = @runOnce,
						Sun = @Sun,
						Mon = @Mon,
						Tue = @Tue,
						Wed = @Wed,
						Thu = @Thu,
						Fri = @Fri,
						Sat = @Sat,
						Reason = @reason,
						PatientFirstName = @ptFirstName,
						PatientMI = @ptMI,
						PatientLastName = @ptLastName,
						PatientAddress = @ptAddress,
						PatientCity = @ptCity,
						PatientState = @ptState,
						PatientZip = @ptZip,
						PatientDOB = @ptDOB,
						PatientPhone = @ptPhone,
						WillCall = @WillCall,
						DispatchLocation = @DispatchLocation
					where idx = @idx
					commit
				end ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
