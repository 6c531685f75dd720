/*
 * Installs the UpdatePatientInfo stored procedure, which overwrites one PatientInfo row and logs
 * the edit against its activity in UpdateInformation. The procedure text is built in pieces
 * because its shape depends on UsesEncryption. When that is true, the identifying fields are
 * encrypted with a symmetric key opened before the UPDATE and closed after it; otherwise they are
 * stored as plain varbinary. Execute prepares the connection, fills the routines table and
 * installs version 1.7 only when CheckForUpdate returns false, while the change-number overload
 * does nothing.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdatePatientInfo : SqlDbMgmt
    {
        private string entityName = "UpdatePatientInfo";
        private string entityType = "Procedure";

        public spUpdatePatientInfo() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 7))
            {
                InstallRoutine(1, 7);
            }
        }

        /// <summary>
        /// Unlike the other overload, this one skips Prepare and FillRoutinesTable entirely.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMthd = GetGenerateMethod(entityType, entityName);
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@recIdx int,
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
				";
            // UsesEncryption is called separately for the OPEN, the column block and the CLOSE, so
            // all three must agree. A key opened here is closed only by the matching block after
            // the UPDATE.
            if (UsesEncryption())
            {
                sql += @"
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;
				";
            }
            sql += @"
					UPDATE PatientInfo SET
				";
            // Both branches store the nine identifying fields as varbinary, so those columns hold
            // binary either way. Only the encrypted branch depends on the open key to produce a
            // value.
            if (UsesEncryption())
            {
                sql += @"
						firstName = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @firstName),
						MiddleInitial = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @MI),
						lastName = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @lastName),
						address = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @address),
						city = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @city),
						state = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @state),
						zip = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @zip),
						birth = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @birth),
						phone = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @phone),
				";
            }
            else
            {
                // CONVERT to varbinary(2048) keeps the raw nvarchar bytes at two per character, so
                // a 200-character name takes 400 bytes.
                sql += @"
						firstName = CONVERT(varbinary(2048), @firstName),
						MiddleInitial = CONVERT(varbinary(2048), @MI),
						lastName = CONVERT(varbinary(2048), @lastName),
						address = CONVERT(varbinary(2048), @address),
						city = CONVERT(varbinary(2048), @city),
						state = CONVERT(varbinary(2048), @state),
						zip = CONVERT(varbinary(2048), @zip),
						birth = CONVERT(varbinary(2048), @birth),
						phone = CONVERT(varbinary(2048), @phone),
				";
            }
            // Each column block above ends with a comma, and this block relies on that to continue
            // the SET list with the clinical and transport fields.
            sql += @"
						vehicle = @vehicle,
						needsReview = @needsReview,
						diagnosis = @diagnosis,
						issues = @issues,
						Acceptance = @Acceptance,
						ptSubType = @ptSubType,
						ptType = @ptType,
						recPhysician = @recPhysician,
						recUnit = @recUnit,
						refFacility = @refFacility,
						facNum = @facNum,
						refPhysician = @refPhysician,
						transportTeam = @transportTeam,
						TransportType = @TransportType
					WHERE idx = @recIdx

				";
            if (UsesEncryption())
            {
                sql += @"
					CLOSE SYMMETRIC KEY WelritroSymetricKey;
				";
            }
            // The log row takes its EventID from the patient record's ActivityIdx and its
            // description from that activity's run number, with UpdateType 7. If @recIdx matches
            // no row, @eventID stays NULL and the insert still runs.
            sql += @"
					declare @eventID int
					declare @runNumber nvarchar(50)
					select @eventID = ActivityIdx from PatientInfo where idx = @recIdx
					select @runNumber = runNumber from Activity where idx = @eventID
					insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventID, 7, @computer, 'Updated patient data on ' + @runNUmber)
					commit
				end ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
