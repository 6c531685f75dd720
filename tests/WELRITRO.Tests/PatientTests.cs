/*
 * Integration tests that run against the shared installed database. They create an IFT run through
 * DispatchRun and attach a patient built from the patient table's own row layout. They check that
 * the patient can be read back, updated and deleted, and that the run and patient appear in the
 * IFT calls report. The constructor registers the department in the static SqlDataThread access
 * list and sets the dispatcher flag before any DispatchRun exists, and Dispose resets both for the
 * next test.
 */
using System;
using System.Data;
using System.Linq;
using WELRITRO.BL.Data;
using WELRITRO.BL.Data.Reports;
using WELRITRO.BL.Data.SqlData;
using Xunit;

namespace WELRITRO.Tests
{
	/// <summary>
	/// Every class in this xUnit collection shares the installed-database fixture, and xUnit runs
	/// them one after another rather than in parallel, so the static access list and login flag set
	/// below are not changed under a running test.
	/// </summary>
	[Collection("Installed database")]
	public class PatientTests : IDisposable
	{
		private readonly InstalledDatabase db;

		public PatientTests(InstalledDatabase db)
		{
			this.db = db;
			// The static list is shared by all test classes, and RunTests reads its element 0, so
			// it must hold just this department; Dispose clears it.
			SqlDataThread.accessParms.Add(db.Department());
			LoggedInUser.dispatcherLoggedIn = true;
		}

		public void Dispose()
		{
			LoggedInUser.dispatcherLoggedIn = false;
			SqlDataThread.accessParms.Clear();
		}

		/// <summary>
		/// An IFT run created as the run window creates it, with one patient added to it.
		/// </summary>
		private DispatchRun RunWithPatient(DateTime callTime, string first, string last, string birth)
		{
			DispatchRun run = new DispatchRun(0);
			run.fdNum = 0;
			run.dpRunType.UpdateFromApp("IFT");
			run.dpCallAddress.UpdateFromApp("40 Harbor Way");
			run.dpCallTime.UpdateFromApp(callTime);
			run.dpDispatchTime.UpdateFromApp(callTime.AddMinutes(2));
			// ProcessUpdates saves the fields set above, and the assertion checks that the save
			// gave the run an event number, because the patient rows below are fetched by that
			// number.
			run.ProcessUpdates();
			Assert.True(run.EventNumber > 0);

			// A blank patient as GetPatientInfo describes one, then filled in.
			PatientInfo patient = new PatientInfo(DispatchRun.GetPatientInfoDataSet(0, run.EventNumber).Tables[0].NewRow());
			patient.FirstName = first;
			patient.MiddleInitial = "Q";
			patient.LastName = last;
			patient.Birth = birth;
			patient.diagnosis = "Sepsis";
			run.AddPatient(patient);
			return run;
		}

		[Fact]
		public void PatientAddedToARunIsReadBackUpdatedAndDeleted()
		{
			using (DispatchRun run = RunWithPatient(new DateTime(2019, 3, 14, 10, 20, 0), "Ada", "Lovelace", "12/10/1815"))
			{
				// AddPatient leaves the cached set as it was before the insert.
				run.LoadPatients();
				Assert.Equal(1, run.GetPatientCount());
				PatientInfo read = run.GetPatientInfoObject(0);
				Assert.Equal(new[] { "Ada", "Q", "Lovelace", "12/10/1815", "Sepsis" },
					new[] { read.FirstName, read.MiddleInitial, read.LastName, read.Birth, read.diagnosis });

				// UpdatePatient and DeletePatient take the stored row's idx, not the position used
				// by GetPatientInfoObject, so the idx is read fresh from the database.
				int recIdx = (int)DispatchRun.GetPatientInfoDataSet(0, run.EventNumber).Tables[0].Rows[0]["idx"];
				read.FirstName = "Augusta";
				read.LastName = "King";
				read.Birth = "12/10/1816";
				run.UpdatePatient(recIdx, read);
				run.LoadPatients();
				PatientInfo updated = run.GetPatientInfoObject(0);
				Assert.Equal(new[] { "Augusta", "Q", "King", "12/10/1816" },
					new[] { updated.FirstName, updated.MiddleInitial, updated.LastName, updated.Birth });

				run.DeletePatient(recIdx);
				run.LoadPatients();
				Assert.Equal(0, run.GetPatientCount());
				// Asking for a position past the last patient gives null rather than an exception.
				Assert.Null(run.GetPatientInfoObject(0));
			}
		}

		[Fact]
		public void IftReportListsARunWithItsPatientsName()
		{
			DateTime callTime = new DateTime(2019, 3, 21, 8, 5, 0);
			using (DispatchRun run = RunWithPatient(callTime, "Grace", "Hopper", "12/09/1906"))
			using (CallsHavingIFTData report = new CallsHavingIFTData())
			{
				report.fdNum = 0;
				report.SetDateInfo(callTime.Date, callTime.Date);
				report.LoadData();

				// The single match on the run number picks this run out of a day that may hold
				// other tests' runs; the Name cell is "Last, First" followed by a carriage return,
				// so only its start is compared.
				DataRow row = Assert.Single(report.reportDataTable.Rows.Cast<DataRow>(), r => (string)r["RunNumber"] == run.dpRunNumber.Value);
				Assert.StartsWith("Hopper, Grace\r", (string)row["Name"]);
				Assert.Equal("Sepsis", row["diagnosis"]);
			}
		}
	}
}
