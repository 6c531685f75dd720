/*
 * Keeps the GetPatientInfo stored procedure at version 1.21 and builds its script in pieces.
 * UsesEncryption decides whether the name, address, phone and birth columns are read through
 * decryption or as plain values. The procedure copies the PatientInfo rows of one activity into a
 * table variable with those fields trimmed to text, then returns them as one result set. The
 * changeNumber overload does nothing.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetPatientInfo : SqlDbMgmt
	{
		private string entityName = "GetPatientInfo";
		private string entityType = "Procedure";

		public spGetPatientInfo()
		{
		}

		#region Public Methodes

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 21))
			{
				InstallRoutine(1, 21);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Install the new version of our procedure
		/// </summary>
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(entityType, entityName);
			string commandText =
				generateMethod + @" " + entityType + @" [dbo].[" + entityName + @"]
					@eventIdx as int
				as
				begin
				";
			// The key is opened before the insert because DECRYPTBYKEY reads through an open
			// symmetric key. This branch and the closing one below both depend on UsesEncryption
			// giving the same answer each time it is called.
			if (UsesEncryption())
			{
				commandText +=
				@"
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert
				";
			}

			// The insert has no column list, so the select pieces appended below must supply
			// values in exactly the order of the @t1 columns.
			commandText +=
				@"
					declare @t1 table
					(
						idx int,
						FirstName nvarchar(200),
						MiddleInitial nvarchar(1),
						LastName nvarchar(200),
						Address nvarchar(200),
						City nvarchar(200),
						State nvarchar(2),
						Zip nvarchar(10),
						Phone nvarchar(15),
						Birth nvarchar(15),
						Vehicle nvarchar(10),
						needsReview bit,
						diagnosis nvarchar(1024),
						issues nvarchar(1024),
						Acceptance nvarchar(200),
						ptSubType nvarchar(200),
						ptType int,
						recPhysician nvarchar(200),
						recUnit nvarchar(200),
						refFacility nvarchar(200),
						facNum nvarchar(100),
						refPhysician nvarchar(200),
						transportTeam nvarchar(200),
						TransportType int
					)

					insert into @t1
						select
							idx,
				";
			// Both branches convert and trim the same nine columns to the same widths, so the
			// table variable has the same shape whether the data is stored encrypted or not. For
			// example, a State value becomes nvarchar(2) either way.
			if (UsesEncryption())
			{
				commandText +=
				@"
							LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(FirstName)))),
							LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(MiddleInitial)))),
							LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(LastName)))),

							LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(Address)))),
							LTRIM(RTRIM(CONVERT(nvarchar(200), DECRYPTBYKEY(City)))),
							LTRIM(RTRIM(CONVERT(nvarchar(2), DECRYPTBYKEY(State)))),
							LTRIM(RTRIM(CONVERT(nvarchar(10), DECRYPTBYKEY(Zip)))),
							LTRIM(RTRIM(CONVERT(nvarchar(15), DECRYPTBYKEY(Phone)))),
							LTRIM(RTRIM(CONVERT(nvarchar(15), DECRYPTBYKEY(Birth)))),
				";
			}
			else
			{
				commandText +=
				@"
							LTRIM(RTRIM(CONVERT(nvarchar(200), FirstName))),
							LTRIM(RTRIM(CONVERT(nvarchar(200), MiddleInitial))),
							LTRIM(RTRIM(CONVERT(nvarchar(200), LastName))),

							LTRIM(RTRIM(CONVERT(nvarchar(200), Address))),
							LTRIM(RTRIM(CONVERT(nvarchar(200), City))),
							LTRIM(RTRIM(CONVERT(nvarchar(2), State))),
							LTRIM(RTRIM(CONVERT(nvarchar(10), Zip))),
							LTRIM(RTRIM(CONVERT(nvarchar(15), Phone))),
							LTRIM(RTRIM(CONVERT(nvarchar(15), Birth))),
				";
			}
			commandText +=
				@"
							Vehicle, needsReview, diagnosis, issues,
							Acceptance, ptSubType, ptType,
							recPhysician, recUnit, refFacility, facNum, refPhysician,
							transportTeam, TransportType
						from
							PatientInfo where ActivityIdx = @eventIdx order by idx
				";
			// The key is closed after the insert and before the final select, since by then the
			// decrypted text already sits in @t1.
			if (UsesEncryption())
			{
				commandText +=
				@"
				CLOSE SYMMETRIC KEY WelritroSymetricKey
				";
			}
			commandText +=
				@"
				select * from @t1
				end ";
			ExecuteNonQuery(commandText, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		#endregion
	}
}
