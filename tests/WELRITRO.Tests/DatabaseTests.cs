/*
 * Integration tests run against the database installed by the shared InstalledDatabase fixture of
 * the "Installed database" collection. db.Scalar runs SQL with arguments bound as @p0, @p1 and so
 * on, and FirstRun holds the result of the fixture's installer run. SqlDataThread.accessParms is a
 * static list of registered departments. Every test that adds a department clears the list in
 * finally, so tests don't see each other's entries.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalmeVel;
using WELRITRO.BL.Data;
using WELRITRO.BL.Data.Reports;
using WELRITRO.BL.Data.SqlData;
using Xunit;
using Xunit.Abstractions;

namespace WELRITRO.Tests
{
	[Collection("Installed database")]
	public class DatabaseTests
	{
		/// <summary>
		/// One installed database is shared by every test in the collection, so tests restore
		/// whatever settings they change.
		/// </summary>
		private readonly InstalledDatabase db;
		private readonly ITestOutputHelper output;

		public DatabaseTests(InstalledDatabase db, ITestOutputHelper output)
		{
			this.db = db;
			this.output = output;
		}

		[Fact]
		public void InstallerBuildsTheSchemaAndASecondRunChangesNothing()
		{
			// Every failed statement of a step is logged to ActivityLogs by the step itself.
			int failed = (int)db.Scalar("select count(*) from ActivityLogs");
			// The count is written to the test output so it shows up when the assertion below
			// fails.
			output.WriteLine("installer statements that failed: " + failed);
			Assert.Equal(0, failed);

			// At least, rather than exactly, 61 tables, so extra tables don't fail the check.
			Assert.True((int)db.Scalar("select count(*) from INFORMATION_SCHEMA.TABLES") >= 61);
			// 214 procedure and 2 function installers; GetReactInfoForEvent's only records its version.
			Assert.Equal(215, (int)db.Scalar("select count(*) from INFORMATION_SCHEMA.ROUTINES"));
			// Descending order with top 1 picks the latest minorVersion recorded for the
			// SiteParameters table.
			Assert.Equal(66, (int)db.Scalar("select top 1 minorVersion from ESSDispatchUpdates where EntityType like 'Table' and EntityName like 'SiteParameters' order by minorVersion desc"));
			Assert.Equal(56, (int)db.Scalar("select count(*) from InData_StatesTerritories"));
			// The installer records the program's own version in LatestSoftwareVersion.
			Assert.Equal(db.Version, db.Scalar("select ParmValue from SiteParameters where ParmName like 'LatestSoftwareVersion'"));
			Assert.StartsWith("WELRITRO Dispatch update", db.FirstRun.updatePerformed);

			// A second installer run on the finished database must report no update, must not flag
			// old software and must add no version rows.
			int versionRows = (int)db.Scalar("select count(*) from ESSDispatchUpdates");
			SqlUpdaterThreadData second = db.RunInstaller();
			Assert.Equal("", second.updatePerformed);
			Assert.False(second.runningOldSoftware);
			Assert.Equal(versionRows, (int)db.Scalar("select count(*) from ESSDispatchUpdates"));

			// A database a newer program has updated is left as it is, and this program is marked as older.
			db.Scalar("update SiteParameters set ParmValue = @p0 where ParmName like 'LatestSoftwareVersion'", "99.0.0");
			try
			{
				SqlUpdaterThreadData newer = db.RunInstaller();
				Assert.True(newer.runningOldSoftware);
				Assert.Equal("", newer.updatePerformed);
				Assert.Equal(versionRows, (int)db.Scalar("select count(*) from ESSDispatchUpdates"));
			}
			finally
			{
				// The version is set back so later tests and installer runs see the current
				// program again.
				db.Scalar("update SiteParameters set ParmValue = @p0 where ParmName like 'LatestSoftwareVersion'", db.Version);
			}
		}

		[Fact]
		public void GetStatesAnswersFromTheRowsTheInstallerLoaded()
		{
			using (SqlDataThread sqlData = new SqlDataThread(db.Department()))
			{
				DataTable states = sqlData.GetStates().Tables[0];
				Assert.Equal(56, states.Rows.Count);
				// Code is trimmed before it is compared, so padding in the stored value doesn't
				// matter.
				Assert.Contains(states.AsEnumerable(), r => r["Code"].ToString().Trim() == "MD" && (string)r["Description"] == "Maryland");
			}
		}

		[Fact]
		public void StartAfterTheUpdaterConnectsEachDepartmentAndReadsItsSettings()
		{
			try
			{
				// StartServices registers one department for each updater result given, so one run
				// leaves exactly one entry.
				Program.StartServices(new List<SqlUpdaterThreadData> { db.FirstRun });

				Assert.Single(SqlDataThread.accessParms);
				// Mail host, port and SMTP response are the values the services read from the
				// installed department settings.
				Assert.Equal("smtp.gmail.com", Emailer.EmailHost);
				Assert.Equal(587, Emailer.EmailPort);
				Assert.Equal(EmailerReturnReasons.EXCEPTION_UNRECOVERABLE, Emailer.ResponseSMTP1);
				Assert.Equal("[xxFD]", SiteParameters.GetFDAcronym(0));
				// An unknown parameter gives back an array holding only the fallback.
				Assert.Equal(new[] { "fallback" }, SiteParameters.GetSiteParameterValue(0, "NoSuchParameter", "fallback"));
			}
			finally
			{
				Program.StopServices();
				// StopServices does not empty the static department list, so it is cleared here as
				// well.
				SqlDataThread.accessParms.Clear();
			}
		}

		[Fact]
		public void NotificationMapLinkFallsBackToCoordinatesWrittenAsTheCallAddress()
		{
			// DetermineMapText looks the department up in accessParms, so one is registered first.
			SqlDataThread.accessParms.Add(db.Department());
			try
			{
				// No position is stored for it and the geocoder finds none, so the address itself is read as coordinates.
				IncidentNotificationMessage message = new IncidentNotificationMessage(false);
				message.DetermineMapText("N39.2946 W76.6252", "Baltimore", "MD", "21201");
				// Spaces in the coordinates become '+' in the map query.
				Assert.Contains("maps.google.com/maps?q=N39.2946+W76.6252", message.GetFullBody());
			}
			finally
			{
				SqlDataThread.accessParms.Clear();
			}
		}

		[Fact]
		public void ReportLoadsItsColumnsFromTheDepartmentByPosition()
		{
			SqlDataThread.accessParms.Add(db.Department());
			try
			{
				AmbulanceTransportDetails report = new AmbulanceTransportDetails();
				report.fdNum = 0;
				report.SetDateInfo(new System.DateTime(2024, 1, 1), new System.DateTime(2024, 12, 31));
				report.LoadData();
				// The columns and their captions come from the database even though there are no
				// rows in the date range.
				Assert.Equal("Run Number", report.reportDataTable.Columns["RunNumber"].Caption);
				Assert.Empty(report.reportDataTable.Rows);
			}
			finally
			{
				SqlDataThread.accessParms.Clear();
			}
		}

		[Fact]
		public void TraumaAndReactReportsKeepTheirSavedFiltersApart()
		{
			SqlDataThread.accessParms.Add(db.Department());
			try
			{
				CallsHavingTraumaData trauma = new CallsHavingTraumaData();
				CallsHavingReactData react = new CallsHavingReactData();
				using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[0]))
				{
					// Both filters use the name "Saved" with six slots, the first being the
					// patient-acceptance pattern. Only each report's formFilterName keeps them
					// apart.
					sqlData.UpdateSearchFilters(0, trauma.formFilterName, "Saved", new List<string> { "Accepted", "", "", "", "", "" }, "tester");
					sqlData.UpdateSearchFilters(0, react.formFilterName, "Saved", new List<string> { "Declined%", "", "", "", "", "" }, "tester");
				}

				trauma.selectedFormFilter = react.selectedFormFilter = "Saved";
				trauma.SetDateInfo(new System.DateTime(2024, 1, 1), new System.DateTime(2024, 1, 2));
				react.SetDateInfo(new System.DateTime(2024, 1, 1), new System.DateTime(2024, 1, 2));
				trauma.LoadData();
				react.LoadData();
				// Each report reads back only its own filter, and the '%' wildcard in the react
				// filter is kept as saved.
				Assert.Equal(new[] { "Accepted" }, trauma.likePatientAcceptance);
				Assert.Equal(new[] { "Declined%" }, react.likePatientAcceptance);
			}
			finally
			{
				SqlDataThread.accessParms.Clear();
			}
		}
	}
}
