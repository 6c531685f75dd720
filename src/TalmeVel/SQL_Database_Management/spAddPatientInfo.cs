/*
 * Installs the AddPatientInfo stored procedure at version 1.8 and picks one of two bodies by
 * calling UsesEncryption at install time. Execute prepares, refreshes the routines table and, when
 * CheckForUpdate returns false, builds, runs and records the procedure. Both bodies insert one
 * PatientInfo row for an Activity and log an UpdateInformation entry of type 7 in the same
 * transaction. They differ only in how nine identifying fields are turned into binary values.
 */
using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spAddPatientInfo : SqlDbMgmt
	{
		string entityName = "AddPatientInfo";
		string entityType = "Procedure";

		public spAddPatientInfo()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
			// 1 and 8 are both the version checked here and the one recorded after installing.
			if (!CheckForUpdate(entityType, entityName, 1, 8))
				InstallRoutine(1, 8);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string routineType = GetGenerateMethod(entityType, entityName);

			string cmd = String.Empty;
			// The choice is fixed into the procedure text, so a database keeps whichever body was
			// installed until the procedure is generated again.
			if (UsesEncryption())
			{
				// Opens the symmetric key through its certificate inside the transaction. It then
				// encrypts first name, middle initial, last name, address, city, state, zip, birth
				// and phone with ENCRYPTBYKEY; vehicle and the clinical and referral fields go in
				// as given. The key is closed before the run number lookup and the audit insert.
				cmd = routineType + @" " + entityType + " [dbo].[" + entityName + @"]
							@eventIdx int,
							@firstName nvarchar(200),
							@MI nvarchar(1),
							@lastName nvarchar(200),
							@address nvarchar(200),
							@city nvarchar(200),
							@state nvarchar(2),
							@zip nvarchar(10),
							@birth nvarchar(15),
							@phone nvarchar(15),
							@vehicle nvarchar(10),
							@needsReview bit,
							@diagnosis nvarchar(1024),
							@issues nvarchar(1024),
							@Acceptance nvarchar(200),
							@ptSubType nvarchar(200),
							@ptType int,
							@recPhysician nvarchar(200),
							@recUnit nvarchar(200),
							@refFacility nvarchar(200),
							@facNum nvarchar(100),
							@refPhysician nvarchar(200),
							@transportTeam nvarchar(200),
							@TransportType int,
							@computer nvarchar(255)
						as
						begin
							begin transaction
							OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;

							insert into PatientInfo
								(ActivityIdx, firstName, MiddleInitial, lastName, address, city, state, zip, birth, phone, vehicle,
									needsReview, diagnosis, issues, Acceptance, ptSubType,
									ptType, recPhysician, recUnit, refFacility, facNum, refPhysician,
									transportTeam, TransportType)
							values
								(@eventIdx, 
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @firstName),
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @MI),
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @lastName),
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @address),
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @city),
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @state),
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @zip),
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @birth),
								ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @phone),
								@vehicle,
								@needsReview, @diagnosis, @issues, @Acceptance, @ptSubType,
								@ptType, @recPhysician, @recUnit, @refFacility, @facNum, @refPhysician,
								@transportTeam, @TransportType )

							CLOSE SYMMETRIC KEY WelritroSymetricKey;
							declare @runNumber nvarchar(50)
							select @runNumber = RunNumber from Activity where idx = @eventIdx
							insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventIdx, 7, @computer, 'Add patient to ' + @runNumber)
							commit
						end ";
			}
			else
			{
				// Takes the same parameters and writes the same columns, but the nine identifying
				// fields are only converted to varbinary(2048). That stores the UTF-16 bytes of
				// the nvarchar text unencrypted, so the same binary columns serve both modes.
				cmd = routineType + @" " + entityType + " [dbo].[" + entityName + @"]
							@eventIdx int,
							@firstName nvarchar(200),
							@MI nvarchar(1),
							@lastName nvarchar(200),
							@address nvarchar(200),
							@city nvarchar(200),
							@state nvarchar(2),
							@zip nvarchar(10),
							@birth nvarchar(15),
							@phone nvarchar(15),
							@vehicle nvarchar(10),
							@needsReview bit,
							@diagnosis nvarchar(1024),
							@issues nvarchar(1024),
							@Acceptance nvarchar(200),
							@ptSubType nvarchar(200),
							@ptType int,
							@recPhysician nvarchar(200),
							@recUnit nvarchar(200),
							@refFacility nvarchar(200),
							@facNum nvarchar(100),
							@refPhysician nvarchar(200),
							@transportTeam nvarchar(200),
							@TransportType int,
							@computer nvarchar(255)
						as
						begin
							begin transaction
							insert into PatientInfo
								(ActivityIdx, firstName, MiddleInitial, lastName, address, city, state, zip, birth, phone, vehicle,
									needsReview, diagnosis, issues, Acceptance, ptSubType,
									ptType, recPhysician, recUnit, refFacility, facNum, refPhysician,
									transportTeam, TransportType)
							values
								(@eventIdx, 
								CONVERT(varbinary(2048), @firstName),
								CONVERT(varbinary(2048), @MI),
								CONVERT(varbinary(2048), @lastName),
								CONVERT(varbinary(2048), @address),
								CONVERT(varbinary(2048), @city),
								CONVERT(varbinary(2048), @state),
								CONVERT(varbinary(2048), @zip),
								CONVERT(varbinary(2048), @birth),
								CONVERT(varbinary(2048), @phone),
								@vehicle,
								@needsReview, @diagnosis, @issues, @Acceptance, @ptSubType,
								@ptType, @recPhysician, @recUnit, @refFacility, @facNum, @refPhysician,
								@transportTeam, @TransportType )

							declare @runNumber nvarchar(50)
							select @runNumber = RunNumber from Activity where idx = @eventIdx
							insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventIdx, 7, @computer, 'Add patient to ' + @runNumber)
							commit
						end ";
			}

			// SetVersionInfo follows the run and records 1.8 for whichever body was installed.
			ExecuteNonQuery(cmd, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

}
