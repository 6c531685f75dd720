/*
 * Installs the AddScheduledRun stored procedure at version 1.4. Execute prepares, refreshes the
 * routines table and, when CheckForUpdate returns false, builds, runs and records the procedure;
 * the change-number overload stops after the refresh. The procedure trims each text parameter,
 * inserts one ScheduledCalls row and hands back an id through @newId.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spAddScheduledRun : SqlDbMgmt
	{
		string entityName = "AddScheduledRun";
		string entityType = "Procedure";

		public spAddScheduledRun()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
			// 1 and 4 are both the version checked here and the one recorded by InstallRoutine.
			if (!CheckForUpdate(entityType, entityName, 1, 4))
				InstallRoutine(1, 4);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string routineType = GetGenerateMethod(entityType, entityName);

			// The parameters cover the pickup place, the destination (to-prefixed), the schedule
			// (start and end dates, time of day, the run-once flag and one bit per weekday),
			// patient details, will-call and dispatch location. Only the nvarchar inputs are
			// trimmed, before the transaction opens, and a NULL stays NULL. The 39 columns and 39
			// values are paired by position, so a new field must go into both lists at the same
			// place. @newId is set from @@identity right after the insert and before commit.
			string cmd = routineType + @" " + entityType + " [dbo].[" + entityName + @"]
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
					@newId as int OUTPUT
				as
				begin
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

					begin transaction
					insert into ScheduledCalls
						(LocationOrName, StreetAddress, AptSuite, City, State, Zip, Phone, Notation,
						ToLocationOrName, ToStreetAddress, ToAptSuite, ToCity, ToState, ToZip, ToPhone, ToNotation,
						StartDate, EndDate, TimeOfDay, RunOnce,
						Sun, Mon, Tue, Wed, Thu, Fri, Sat,
						Reason, PatientFirstName, PatientMI, PatientLastName, PatientAddress, 
						PatientCity, PatientState, PatientZip, PatientDOB, PatientPhone, WillCall, DispatchLocation) values
						(@loc, @address, @apt, @city, @state, @zip, @phone, @notation,
						@toLoc, @toAddress, @toApt, @toCity, @toState, @toZip, @toPhone, @toNotation,
						@startDate, @endDate, @time, @runOnce,
						@Sun, @Mon, @Tue, @Wed, @Thu, @Fri, @Sat,
						@reason, @ptFirstName, @ptMI, @ptLastName, @ptAddress, @ptCity, @ptState, @ptZip,
						@ptDOB, @ptPhone, @WillCall, @DispatchLocation)
					select @newId = @@identity
					commit
					end ";

			ExecuteNonQuery(cmd, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

}
