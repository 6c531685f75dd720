/*
 * Installs the ManageAlarmRecord stored procedure, which keeps one ScheduledRunAlarms row per
 * referenced record and alarm time. That row holds display texts, start and end addresses, patient
 * details and a dispatch location. Execute without a change number prepares the connection and
 * installs version 2.7 when the version check fails; the change-number overload only prepares. The
 * install builds the full statement text, runs it, then records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spManageAlarmRecord : SqlDbMgmt
	{
		private string entityName = "ManageAlarmRecord";
		private string entityType = "Procedure";

		public spManageAlarmRecord() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
			FillRoutinesTable(true);

			// Version 2.7 here and in the call below must stay equal, since the installed routine
			// is recorded under the pair passed to InstallRoutine.
			if (!CheckForUpdate(entityType, entityName, 2, 7))
			{
				InstallRoutine(2, 7);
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
			// For a given @recordIdx and @apptTime the procedure takes one of three paths. If a
			// closed row (closed = 1) exists, it changes nothing. Else, if an open row exists, it
			// overwrites every stored field on that row and keeps closed at 0. Otherwise it
			// inserts a new open row. Example: record 5 at 09:00 with no row inserts; a second
			// call with new addresses updates that row; once closed is 1, further calls for 5 at
			// 09:00 do nothing. Text parameters are stored as given, with no trimming.
			string execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
						@recordIdx as int,
						@apptTime as datetime,
						@pickUp as nvarchar(255),
						@dropOff as nvarchar(255),
						@reason as nvarchar(255),
						@loc as nvarchar(255),
						@address as nvarchar(255),
						@apt as nvarchar(50),
						@city as nvarchar(50),
						@state as nvarchar(2),
						@zip as nvarchar(10),
						@phone as nvarchar(30),
						@ptFirstName as nvarchar(200),
						@ptMI as nvarchar(200),
						@ptLastName as nvarchar(200),
						@ptAddress as nvarchar(200),
						@ptCity as nvarchar(200),
						@ptState as nvarchar(200),
						@ptZip as nvarchar(200),
						@ptDOB as nvarchar(200),
						@ptPhone as nvarchar(200),
						@notation as nvarchar(255),
						@toNotation as nvarchar(255),
						@eLoc as nvarchar(255),
						@eAddress as nvarchar(255),
						@eApt as nvarchar(50),
						@eCity as nvarchar(50),
						@eState as nvarchar(2),
						@eZip as nvarchar(10),
						@ePhone as nvarchar(30),
						@DispatchLocation as int
					as
					begin
						begin transaction
						if (not exists(select * from [dbo].[ScheduledRunAlarms] where refRecord = @recordIdx and closed = 1 and alarmTime = @apptTime))
						BEGIN
							if (exists(select * from [dbo].[ScheduledRunAlarms] where refRecord = @recordIdx and closed = 0 and alarmTime = @apptTime))
							BEGIN
								declare @rec int;
								select @rec = idx from [dbo].[ScheduledRunAlarms] where refRecord = @recordIdx and closed = 0 and alarmTime = @apptTime;
								UPDATE ScheduledRunAlarms
									set displaySource = @pickUp, displayDest = @dropOff, displayReason = @reason,
										sLoc = @loc, sAddress = @address, sApt = @apt,
										sCity = @city, sState = @state, sZip = @zip, sPhone = @phone, 
										closed = 0, 
										PatientFirstName = @ptFirstName,
										PatientMI = @ptMI,
										PatientLastName = @ptLastName,
										PatientAddress = @ptAddress,
										PatientCity = @ptCity,
										PatientState = @ptState,
										PatientZip = @ptZip,
										PatientDOB = @ptDOB,
										PatientPhone = @ptPhone,
										notation = @notation, toNotation = @toNotation,
										eLoc = @eLoc, eAddress = @eAddress, eApt = @eApt,
										eCity = @eCity, eState = @eState, eZip = @eZip, ePhone = @ePhone,
										DispatchLocation = @DispatchLocation
									where
										idx = @rec;
							END
							ELSE
							BEGIN
								insert into ScheduledRunAlarms
										(refRecord, alarmTime, displaySource, displayDest, displayReason,
											sLoc, sAddress, sApt, sCity, sState, sZip, sPhone, closed, 
											PatientFirstName, PatientMI, PatientLastName, PatientAddress, PatientCity,
											PatientState, PatientZip, PatientDOB, PatientPhone,
											notation, toNotation,
											eLoc, eAddress, eApt, eCity, eState, eZip, ePhone, DispatchLocation)
									values
										(@recordIdx, @apptTime, @pickUp, @dropOff, @reason, 
											@loc, @address, @apt, @city, @state, @zip, @phone, 0, 
											@ptFirstName, @ptMI, @ptLastName, @ptAddress, @ptCity, @ptState, @ptZip, @ptDOB, @ptPhone,
											@notation, @toNotation,
											@eLoc, @eAddress, @eApt, @eCity, @eState, @eZip, @ePhone, @DispatchLocation);
							END
						END
						commit
					end
				 ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
