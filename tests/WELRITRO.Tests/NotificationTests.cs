/*
 * End-to-end tests against the installed database covering notification mail, log tables and
 * rolodex hints. SmtpListener is a local SMTP server that records each mail, and the department
 * settings are pointed at it through SiteParameters. Settings changed here are put back, the
 * static SqlDataThread.accessParms is cleared, and rows a test adds to ActivityLogs are deleted in
 * finally, because the database is shared with the other tests of the collection. RunTests
 * supplies the helpers that save vehicles and create runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalmeVel;
using WELRITRO.BL.Data;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.Common;
using WELRITROEmergencyReportingConnector;
using WELRITROEmergencyReportingConnector.Models;
using Xunit;

namespace WELRITRO.Tests
{
	[Collection("Installed database")]
	public class NotificationTests
	{
		private readonly InstalledDatabase db;

		public NotificationTests(InstalledDatabase db)
		{
			this.db = db;
		}

		/// <summary>
		/// Sets a department setting and gives back the value it had.
		/// </summary>
		private string SetSiteParameter(string name, string value)
		{
			// The name is matched with LIKE. The old value is returned so the caller can restore
			// it.
			string old = (string)db.Scalar("select ParmValue from SiteParameters where ParmName like @p0", name);
			db.Scalar("update SiteParameters set ParmValue = @p0 where ParmName like @p1", value, name);
			return old;
		}

		private static string[] Lines(string text)
		{
			// Splitting on '\n' and trimming each line drops '\r' and indentation, so bodies
			// compare line by line.
			return text.Split('\n').Select(l => l.Trim()).ToArray();
		}

		[Fact]
		public void VehicleAddedToARunMailsItsContactsReportsTheRunAndDeveloperMailGoesOut()
		{
			DateTime start = DateTime.Now;
			using (SmtpListener smtp = new SmtpListener())
			{
				Dictionary<string, string> settings = new Dictionary<string, string>
				{
					{ "EmailHost", "127.0.0.1" }, { "EmailPort", smtp.Port.ToString() }, { "useSSL", "false" },
					{ "WantWeatherInfo", "false" }, { "EmRepFDCode", "EASTON-FD" }
				};
				// The keys are copied first so the dictionary can be rewritten inside the loop.
				// Afterwards it holds the old values for restoring.
				foreach (string name in settings.Keys.ToList())
					settings[name] = SetSiteParameter(name, settings[name]);
				try
				{
					// Services start only after the settings are redirected, so they read the
					// local SMTP host and port.
					Program.StartServices(new List<SqlUpdaterThreadData> { db.FirstRun });
					LoggedInUser.dispatcherLoggedIn = true;
					// Only the chief's tuple has its third item true, and only the chief's mail
					// carries the map link.
					RunTests.SaveVehicle("M15A", "Ambulance", Tuple.Create("medic15@crew.example", false, false), Tuple.Create("chief15@crew.example", false, true));

					string runNumber;
					using (DispatchRun run = RunTests.NewRun(RunTests.WholeMinute(start), "22 Bay St", "Fall, hip injury"))
					{
						// The run number is kept so the run's reporting entry can be found after
						// the run is disposed.
						runNumber = run.dpRunNumber.Value;
						run.AddVehicleToRun(0, "M15A");
					}

					// Contacts without map or weather get the nature only, map contacts the map link too;
					// support gets both.
					SmtpListener.Mail medic = smtp.WaitFor(m => m.Recipients.Contains("medic15@crew.example"));
					Assert.NotNull(medic);
					Assert.Equal(new[] { "medic15@crew.example", "support@dispatchsupport.example" }, medic.Recipients);
					// The subject is the department acronym, the run address and the vehicle in
					// parentheses.
					Assert.Equal("[xxFD]:22 Bay St (M15A)", medic.Subject);
					Assert.Equal(new[] { "Fall, hip injury" }, Lines(medic.Body));
					SmtpListener.Mail chief = smtp.WaitFor(m => m.Recipients.Contains("chief15@crew.example"));
					Assert.NotNull(chief);
					Assert.Equal(new[] { "chief15@crew.example", "support@dispatchsupport.example" }, chief.Recipients);
					Assert.Equal("[xxFD]:22 Bay St (M15A)", chief.Subject);
					Assert.Equal(new[] { "Fall, hip injury", "maps.google.com/maps?q=22+Bay+St+Easton+MD+21601" }, Lines(chief.Body));

					// Last with the run number picks this run's entry even if the queue already
					// holds entries from earlier runs.
					EmergencyReportingMessageContents report = EmergencyReportingConnector.Queue.Select(q => q.message.data).Last(d => d.IncidentNumber == runNumber);
					Assert.Equal(new object[] { "EASTON-FD", 0, "Fire", "1", "22 Bay St", "Easton", "MD", "21601", false },
						new object[] { report.DepartmentID, report.FdNum, report.CallType, report.PrimaryStation, report.RunInfo.Address, report.RunInfo.City, report.RunInfo.State, report.RunInfo.Zip, report.ReportDispatchTime });
					// The reported dispatch time is one minute after the whole minute the run was
					// created with.
					Assert.Equal(RunTests.WholeMinute(start).AddMinutes(1), report.DispatchTime);

					DeveloperMessage.Create("tester", 0, "Printer queue stalled");
					SmtpListener.Mail developer = smtp.WaitFor(m => m.Subject == "[xxFD]:Message from tester");
					Assert.NotNull(developer);
					Assert.Equal(new[] { "support@vendor.example" }, developer.Recipients);
					Assert.Equal(new[] { "About " + DeveloperMessage.AssemblyTitle, DeveloperMessage.AssemblyProduct, "Version " + DeveloperMessage.AssemblyVersion, "", "Printer queue stalled" },
						Lines(developer.Body));
				}
				finally
				{
					Program.StopServices();
					LoggedInUser.dispatcherLoggedIn = false;
					SqlDataThread.accessParms.Clear();
					foreach (KeyValuePair<string, string> setting in settings)
						SetSiteParameter(setting.Key, setting.Value);
					// Each queued mail and the developer message are logged; those rows are this test's.
					db.Scalar("delete from ActivityLogs where timestamp >= @p0 and (source like @p1 or source like @p2)", start, "Mail queued to send:", "Created message from tester");
				}
			}
		}

		[Fact]
		public void ErrorsUserIssuesStartUpTimesAndRecordAccessAreLoggedAndReadBack()
		{
			// Now is cut to whole seconds so the times read back from the tables compare equal to
			// it.
			DateTime now = DateTime.Now.Date.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute).AddSeconds(DateTime.Now.Second);
			SqlDataThread.accessParms.Add(db.Department());
			try
			{
				new ErrorLogs(0, now, "Log test 16", "Disk nearly full").Store();
				// Without a department the entry goes to every database.
				new ErrorLogs(now.AddSeconds(1), "Log test 16", "Printer offline").Store();
				List<ActivityLogRecord> logs = new ActivityLogRepository().GetLogs(0, -1, now.AddDays(-1)).Where(r => r.source == "Log test 16").ToList();
				// Logs come back newest first, so the entry stored at now+1 is listed first.
				Assert.Equal(new[] { "Printer offline", "Disk nearly full" }, logs.Select(r => r.message.Trim()));
				Assert.Equal(new[] { now.AddSeconds(1), now }, logs.Select(r => r.timeStamp));

				using (SqlDataThread sql = new SqlDataThread(SqlDataThread.accessParms[0]))
				{
					sql.LogUserIssue(now, "WS-16", "tester", "R-0716", "Missing parts of City/State/Zip.");
					// " WS-16 " is stored trimmed and a null user reads back empty, which gives
					// the double space in the expected text. Issues also come back newest first.
					sql.LogUserIssue(now.AddSeconds(1), " WS-16 ", null, "R-0716", "No data describing the nature of the call.");
					DataSet issues = new DataSet();
					sql.GetUserIssueData(issues, -1, now.AddSeconds(-1));
					Assert.Equal(new[] { "WS-16  No data describing the nature of the call.", "WS-16 tester Missing parts of City/State/Zip." },
						issues.Tables["UserIssues"].AsEnumerable().Where(r => (string)r["area"] == "R-0716").Select(r => r["computer"] + " " + r["username"] + " " + r["issue"]));

					string[] steps = { "SoundManager", "TimedTreeData", "QuickUpdateThread", "GeoCoder", "WxReader", "TimedTreeDataTriggerTimer", "RequestDelayedClose", "TriggerFormLoadCompleted", "TotalStartup" };
					// The durations are 100*(i+1): SoundManager at i=0 gets 100, WxReader at i=4
					// gets 500, TotalStartup at i=8 gets 900.
					sql.LogStartUp(now, "WS-16", steps.Select((step, i) => Tuple.Create(step, 100L * (i + 1))).ToList());
					Assert.Equal(new object[] { 100L, 500L, 900L },
						new[] { "SoundManager", "WxReader", "TotalStartup" }.Select(step => db.Scalar("select " + step + " from StartUpInfo where MachineName = @p0 and LastRecord = @p1", "WS-16", now)));
				}

				new HipaaAccess(now, "WS-16", "tester", "Incident Record Viewed", "16 Audit Ln", "R-0716", 716).LogAccess();
				new HipaaAccess(now.AddMinutes(1), "WS-16", "tester", "Incident Record Printed", "16 Audit Ln", "R-0716", 716).LogAccess();
				// The pattern, spaces and all, still finds "16 Audit Ln", and '%' matches the rest
				// of the address.
				DataTable access = HipaaAccess.ReadHipaaAccess(" 16 Audit% ").Tables[0];
				// The rows are sorted by RecordTime because the read order isn't fixed.
				Assert.Equal(new[] { "Incident Record Viewed", "Incident Record Printed" }, access.AsEnumerable().OrderBy(r => (DateTime)r["RecordTime"]).Select(r => (string)r["access"]));
				Assert.All(access.AsEnumerable(), r => Assert.Equal(new object[] { "WS-16", "tester", "R-0716", 716 }, new[] { r["computer"], r["user"], r["runNumber"], r["eventID"] }));
			}
			finally
			{
				SqlDataThread.accessParms.Clear();
				db.Scalar("delete from ActivityLogs where source like @p0", "Log test 16");
			}
		}

		[Fact]
		public void RolodexContactsBecomeHintsAndAreFoundBySelectionAndFacilityType()
		{
			SqlDataThread.accessParms.Add(db.Department());
			// WMI does not run here, so memory reads as 0 MB.
			string minMemory = SetSiteParameter("MinMBMemForFontControl", "0");
			try
			{
				using (SqlDataThread sql = new SqlDataThread(SqlDataThread.accessParms[0]))
				{
					// "hosp lHosp" gives Bayside two facility types. The lookup below uses "HOSP"
					// and still finds both facilities.
					sql.RolodexAddPrimary("Bayside General 17", "F-717", "100 Shore Dr", "Easton", "MD", "21601", "4105550100", "", "4105550199", "", "BSG17", "hosp lHosp", "Helipad on roof", "");
					sql.RolodexAddPrimary("Harbor Urgent Care 17", "F-718", "8 Wharf St", "Easton", "MD", "21601", "4105550200", "12", "", "", "HUC17", "hosp", "", "");
					// masterIdx -1 marks the primary row, so its idx becomes the parent of the
					// department added next.
					int bayside = sql.ReadRolodex("Bayside General 17", ROLODEX_SEARCH_MODE.SEARCH_CONTACTNAME).Single(r => r.masterIdx == -1).idx;
					sql.RolodexAddDepartment(bayside, "Cardiology 17", "4105550150", "3", "", "", "", "doctor", "Ask for the cardiologist on call");
				}

				using (HintManager hintManager = new HintManager("RolodexHints.txt", "Rolodex", true))
				{
					Assert.True(hintManager.SqlHintsLoaded);
					// Each contact gives four hints: the address, "++" and the name, the name
					// alone, and "--", the code, "--" and the name. They are expected in this
					// order.
					string[] mine = { "100 Shore Dr", "++Bayside General 17", "Bayside General 17", "--BSG17--Bayside General 17",
						"8 Wharf St", "++Harbor Urgent Care 17", "Harbor Urgent Care 17", "--HUC17--Harbor Urgent Care 17" };
					Assert.Equal(mine, hintManager.hints.Cast<string>().Where(h => mine.Contains(h)));
					Assert.Contains("Cardiology 17", HintManager.reactReferringPhysicianHints);
					Assert.Contains("Bayside General 17", HintManager.reactCommonReferringFacilityHints);

					// A facility and one of its departments, as the run window's text box joins them.
					bool setComments;
					// '#' joins facility and department. The department's phone, extension and
					// notes replace the facility's, and its name is appended to the address after
					// '#'.
					RolodexRow row = hintManager.GetContactRowFromSelection(ROLODEX_SEARCH_MODE.SEARCH_CONTACTNAME, "Bayside General 17#Cardiology 17", out setComments);
					Assert.True(setComments);
					Assert.Equal(new[] { "Bayside General 17", "100 Shore Dr#Cardiology 17", "Easton", "MD", "21601", "4105550150", "3", "Ask for the cardiologist on call" },
						new[] { row.Name, row.AddressLine1, row.City, row.State, row.Zip, row.Phone, row.PhExt, row.SpecialNotes });

					Assert.Equal(new[] { "Bayside General 17", "Harbor Urgent Care 17" },
						hintManager.GetAllContactsHavingFacilityType("HOSP").Select(r => r.Name.Trim()).Where(n => n.EndsWith(" 17")));

					int count = hintManager.hints.Count;
					// An applied hint moves to the front without being duplicated, so the count
					// stays the same and all of this test's hints remain.
					hintManager.NewHintApplied("Harbor Urgent Care 17");
					Assert.Equal("Harbor Urgent Care 17", hintManager.hints[0]);
					Assert.Equal(count, hintManager.hints.Count);
					Assert.All(mine, h => Assert.Contains(h, hintManager.hints.Cast<string>()));
				}
			}
			finally
			{
				SetSiteParameter("MinMBMemForFontControl", minMemory);
				SqlDataThread.accessParms.Clear();
			}
		}
	}
}
