/*
 * Runs a run, its vehicles, linked aid calls, support agencies and comments through the business
 * layer, against one department database shared by the "Installed database" collection. For each
 * test, xUnit creates a new instance. The constructor puts the database's access into the static
 * SqlDataThread.accessParms and marks a dispatcher as logged in, and Dispose undoes both. So every
 * test finds exactly one access entry at index 0. The database is not reset between tests. Each
 * test therefore works on its own addresses and vehicle names, and the one setting it changes is
 * put back at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WELRITRO.BL.Data;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.Common;
using Xunit;

namespace WELRITRO.Tests
{
	/// <summary>
	/// The collection fixture is built once for every class in the collection, so the installer
	/// runs a single time.
	/// </summary>
	[Collection("Installed database")]
	public class RunTests : IDisposable
	{
		private readonly InstalledDatabase db;
		/// <summary>
		/// Each run a test creates takes this time for its call time and later times from it.
		/// Truncating it means the times compared on reading back carry no seconds or fractions.
		/// </summary>
		private readonly DateTime callTime = WholeMinute(DateTime.Now);

		public RunTests(InstalledDatabase db)
		{
			this.db = db;
			// accessParms is static; without the Clear in Dispose, every later test would add one
			// more entry.
			SqlDataThread.accessParms.Add(db.Department());
			LoggedInUser.dispatcherLoggedIn = true;
		}

		public void Dispose()
		{
			LoggedInUser.dispatcherLoggedIn = false;
			SqlDataThread.accessParms.Clear();
		}

		internal static DateTime WholeMinute(DateTime time)
		{
			// For example, 14:37:52.3 gives 14:37:00 on the same day.
			return time.Date.AddHours(time.Hour).AddMinutes(time.Minute);
		}

		/// <summary>
		/// A run of department 0 as the run window fills it in and saves it: call and dispatch
		/// times, type, place and nature.
		/// </summary>
		internal static DispatchRun NewRun(DateTime callTime, string address, string nature)
		{
			DispatchRun run = new DispatchRun(1);
			run.fdNum = 0;
			run.dpCallTime.UpdateFromApp(callTime);
			run.dpDispatchTime.UpdateFromApp(callTime.AddMinutes(1));
			run.dpRunType.UpdateFromApp("Fire");
			run.dpLocationName.UpdateFromApp("Mill Pond Park");
			run.dpCallAddress.UpdateFromApp(address);
			run.dpCity.UpdateFromApp("Easton");
			run.dpState.UpdateFromApp("MD");
			run.dpZip.UpdateFromApp("21601");
			run.dpNature.UpdateFromApp(nature);
			// ProcessUpdates saves the values set through UpdateFromApp. The callers then read the
			// EventNumber and run number the save gave the run.
			run.ProcessUpdates();
			return run;
		}

		/// <summary>
		/// A vehicle as the vehicle maintenance form saves it, with its contacts:
		/// (address, wants weather, wants map).
		/// </summary>
		internal static void SaveVehicle(string name, string type, params Tuple<string, bool, bool>[] contactRefs)
		{
			// Needs the access entry the constructor added at index 0.
			using (SqlDataThread sql = new SqlDataThread(SqlDataThread.accessParms[0]))
			{
				// NewRow only takes the maintenance list's schema; the row is not added to that
				// table but handed straight to UpdateVehicles.
				DataRow vehicle = sql.GetVehicleListForMaint().Tables[0].NewRow();
				vehicle["idx"] = 0;
				vehicle["VehicleID"] = name;
				vehicle["VehicleType"] = type;
				vehicle["Active"] = true;
				// For a name not saved before, this gives the contacts table to add the new rows
				// to.
				DataSet contacts = sql.GetVehicleContacts(name);
				foreach (Tuple<string, bool, bool> contact in contactRefs)
				{
					DataRow row = contacts.Tables[0].NewRow();
					row["contactRef"] = contact.Item1;
					row["Enabled"] = true;
					row["WantWx"] = contact.Item2;
					row["WantMap"] = contact.Item3;
					contacts.Tables[0].Rows.Add(row);
				}
				sql.UpdateVehicles(vehicle, contacts);
			}
			// Rebuilds the vehicle lists so that they hold the vehicle just saved.
			new Vehicles().RebuildVehicleList();
		}

		[Fact]
		public void RunIsCreatedLoadedSavedSeenByAnotherWindowClosedAndReopened()
		{
			int eventId;
			string runNumber;
			using (DispatchRun created = NewRun(callTime, "14 Mill Pond Rd", "Brush fire"))
			{
				eventId = created.EventNumber;
				runNumber = created.dpRunNumber.Value;
			}
			Assert.True(eventId > 0);
			// A run number is "[xxFD]", the year's last digits, a hyphen and five digits.
			Assert.Matches(@"^\[xxFD\]" + (DateTime.Now.Year % 100) + @"-\d{5}$", runNumber);

			// Mail on closing is the notification test's; this department turns it off.
			db.Scalar("update SiteParameters set ParmValue = @p0 where ParmName like @p1", "false", "DevMsgForIncidentClosed");
			try
			{
				// Two separate instances loaded from one event stand for two open windows on the
				// same run.
				using (DispatchRun run = new DispatchRun(1, eventId, 0))
				using (DispatchRun other = new DispatchRun(1, eventId, 0))
				{
					Assert.Equal(eventId, run.EventNumber);
					Assert.Equal(runNumber, run.dpRunNumber.Value);
					Assert.Equal(new[] { "Mill Pond Park", "14 Mill Pond Rd", "Easton", "MD", "21601", "Fire", "Brush fire" },
						new[] { run.dpLocationName.Value, run.dpCallAddress.Value, run.dpCity.Value, run.dpState.Value, run.dpZip.Value, run.dpRunType.Value, run.dpNature.Value });
					Assert.Equal(callTime, run.dpCallTime.Value);
					Assert.Equal(callTime.AddMinutes(1), run.dpDispatchTime.Value);
					Assert.False(run.dpIncidentClosed.Value);

					run.dpNature.UpdateFromApp("Brush fire, spreading to a shed");
					run.ProcessUpdates();
					// other reads changes that another instance saved; its own field values were
					// not touched.
					other.ReceivedTimedCallUpdates();
					Assert.Equal("Brush fire, spreading to a shed", other.dpNature.Value);

					run.MarkIncidentClosed(true, "Extinguished");
					using (DispatchRun closed = new DispatchRun(1, eventId, 0))
					{
						Assert.True(closed.dpIncidentClosed.Value);
						Assert.Equal("Extinguished", closed.dpDisposition.Value);
						Assert.Equal("Brush fire, spreading to a shed", closed.dpNature.Value);
					}

					run.MarkIncidentClosed(false, "");
					using (DispatchRun reopened = new DispatchRun(1, eventId, 0))
					{
						Assert.False(reopened.dpIncidentClosed.Value);
						Assert.Equal("", reopened.dpDisposition.Value);
					}

					// A ZIP+4 is saved as its five-digit part, with the rest of the change.
					run.dpZip.UpdateFromApp("21601-1234");
					run.dpNature.UpdateFromApp("Shed fire");
					run.ProcessUpdates();
					using (DispatchRun saved = new DispatchRun(1, eventId, 0))
						Assert.Equal(new[] { "Shed fire", "21601" }, new[] { saved.dpNature.Value, saved.dpZip.Value });

					// Saving a run of last year leaves this year's highest run number, a newer run's, as it was.
					using (NewRun(callTime, "16 Mill Pond Rd", "Smoke")) { }
					object highest = db.Scalar("select ParmValue from SiteParameters where ParmName like @p0", "HighestRunNumberThisYear");
					// Moves this event's alarm time back one year and gives it last year's prefix
					// with number 00007, directly in the Activity table.
					db.Scalar("update Activity set ActivityAlarmTime = @p0, RunNumber = @p1 where idx = @p2", callTime.AddYears(-1), "[xxFD]" + (callTime.Year - 1) % 100 + "-00007", eventId);
					using (DispatchRun lastYear = new DispatchRun(1, eventId, 0))
					{
						lastYear.dpNature.UpdateFromApp("Shed fire, last year");
						lastYear.ProcessUpdates();
					}
					Assert.Equal(highest, db.Scalar("select ParmValue from SiteParameters where ParmName like @p0", "HighestRunNumberThisYear"));
				}
			}
			finally
			{
				db.Scalar("update SiteParameters set ParmValue = @p0 where ParmName like @p1", "true", "DevMsgForIncidentClosed");
			}
		}

		[Fact]
		public void VehiclesAreRosteredGivenStatusAndCrewAndTimedOnARun()
		{
			// Names end in "14A" so the roster filter below leaves out vehicles that other tests
			// saved.
			SaveVehicle("E14A", "Engine");
			SaveVehicle("M14A", "Ambulance");
			Vehicles vehicles = new Vehicles();
			List<Vehicle> roster = vehicles.Sort(vehicles.GetAgencyVehicleList(0).Where(v => v.VehicleName.EndsWith("14A")).ToList(), 0);
			// After Sort the ambulance comes before the engine, whatever the order of saving.
			Assert.Equal(new[] { "M14A Ambulance", "E14A Engine" }, roster.Select(v => v.VehicleName + " " + v.VehicleType));
			Assert.All(roster, v => Assert.True(v.Active));

			// Status and crew are kept per department and vehicle name, and the asserts below show
			// they outlast RebuildVehicleList.
			Vehicles.SetVehicleColorStatus(0, "E14A", 2);
			Vehicles.SetVehicleCrewList(0, "E14A", "Smith, John; Lee Ann");
			// A window's list from before the rebuild keeps its vehicles.
			List<Vehicle> held = vehicles.GetAgencyVehicleList(0);
			vehicles.RebuildVehicleList();
			Assert.Contains(held, v => v.VehicleName == "E14A");
			Assert.Equal(2, Vehicles.GetVehicleColorStatus(0, "E14A"));
			Assert.Equal("Smith, John; Lee Ann", Vehicles.GetVehicleCrewList(0, "E14A"));
			// A vehicle given no status reads 0.
			Assert.Equal(0, Vehicles.GetVehicleColorStatus(0, "M14A"));

			using (DispatchRun run = NewRun(callTime, "7 Quarry Ln", "Chimney fire"))
			using (SqlDataThread sql = new SqlDataThread(SqlDataThread.accessParms[0]))
			{
				run.AddVehicleToRun(0, "E14A");
				run.AddVehicleToRun(0, "M14A");
				Assert.Equal(new[] { "E14A", "M14A" }, run.GetListOfVehiclesOnRun().Select(v => v.vehicleName));

				DateTime enroute = callTime.AddMinutes(2), onScene = callTime.AddMinutes(9);
				// Times left at DateTime.MinValue are unset. The 1206.5 is read back as ENDMILES,
				// and the crew comes from the list set above.
				sql.UpdateActivityVehicle(run.EventNumber, "E14A", enroute, onScene, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue,
					1200, 1206.5, 0, "", false, Vehicles.GetVehicleCrewList(0, "E14A"), "");
				// The true here is read back as MOVEUP, and "Medic 14" is read back as the alias.
				sql.UpdateActivityVehicle(run.EventNumber, "M14A", enroute.AddMinutes(1), DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue,
					0, 0, 0, "", true, "", "Medic 14");
				// Reloads the run's vehicle data, so the getters below see what sql wrote straight
				// to the database.
				run.PrepVehiclesToRunWindow();
				Assert.Equal(enroute, run.GetDateTimeVehicleColumnData(VehicleColumn.ENROUTE, "E14A"));
				Assert.Equal(onScene, run.GetDateTimeVehicleColumnData(VehicleColumn.ONSCENE, "E14A"));
				Assert.Equal(DateTime.MinValue, run.GetDateTimeVehicleColumnData(VehicleColumn.INQUARTERS, "E14A"));
				Assert.Equal(1206.5, run.GetIntVehicleColumnData(VehicleColumn.ENDMILES, "E14A"));
				Assert.Equal("Smith, John; Lee Ann", run.GetCrew(0, "E14A"));
				Assert.Equal(enroute.AddMinutes(1), run.GetDateTimeVehicleColumnData(VehicleColumn.ENROUTE, "M14A"));
				Assert.True(run.GetBoolVehicleColumnData(VehicleColumn.MOVEUP, "M14A"));
				Assert.Equal("Medic 14", run.GetAlias(0, "M14A"));

				run.RemoveVehicleFromRun("M14A");
				// Removal must happen both in the run and in the database: after the reload below,
				// only E14A is left.
				sql.RemoveVehicleFromCall(run.EventNumber, "M14A");
				Assert.Equal(new[] { "E14A" }, run.GetListOfVehiclesOnRun().Select(v => v.vehicleName));
				run.PrepVehiclesToRunWindow();
				Assert.Equal(new[] { "E14A" }, run.GetListOfVehiclesOnRun().Select(v => v.vehicleName));
			}
		}

		[Fact]
		public void AidCallLinkedFromAnotherDepartmentGetsItsOwnRunNumberUntilUnlinked()
		{
			// Department 1 asks this department for aid on its event 90014, after a run of this year here.
			const int masterFd = 1, masterEvent = 90014;
			using (DispatchRun run = NewRun(callTime, "30 Ferry Pt", "Dock fire"))
			using (SqlDataThread sql = new SqlDataThread(SqlDataThread.accessParms[0]))
			{
				// The highest number before linking. The linked run takes the next one and gives
				// it back when unlinked.
				string highest = SiteParameters.GetSiteParameterValue(0, "HighestRunNumberThisYear", "")[0];
				Assert.False(sql.GetCallLinkStatus(masterFd, masterEvent));
				Assert.Equal("", sql.GetDuplicatedRunNumber(masterFd, masterEvent));

				sql.LinkCallEvent(masterFd, masterEvent, callTime, "Fire", callTime.AddMinutes(3));
				Assert.True(sql.GetCallLinkStatus(masterFd, masterEvent));
				string linkedRunNumber = sql.GetDuplicatedRunNumber(masterFd, masterEvent);
				// This takes the run's number up to and including its hyphen, then highest + 1
				// padded to five digits. For example, with highest "00041" the linked run ends in
				// "-00042".
				Assert.Equal(run.dpRunNumber.Value.Substring(0, run.dpRunNumber.Value.IndexOf('-') + 1) + (int.Parse(highest) + 1).ToString("00000"), linkedRunNumber);
				// Linking the same event again keeps the one linked run.
				sql.LinkCallEvent(masterFd, masterEvent, callTime, "Fire", callTime.AddMinutes(4));
				Assert.Equal(linkedRunNumber, sql.GetDuplicatedRunNumber(masterFd, masterEvent));

				sql.UnlinkCallEvent(masterFd, masterEvent);
				// Once unlinked, the event reads as not linked and has no duplicated run number.
				Assert.False(sql.GetCallLinkStatus(masterFd, masterEvent));
				Assert.Equal("", sql.GetDuplicatedRunNumber(masterFd, masterEvent));
				// The number the linked run took is given back.
				Assert.Equal(highest, SiteParameters.GetSiteParameterValue(0, "HighestRunNumberThisYear", "")[0]);
			}
		}

		[Fact]
		public void SupportAgenciesAreSavedWithTheRunAndCommentsAddedChangedAndRemoved()
		{
			using (DispatchRun run = NewRun(callTime, "3 Quarry Ln", "Structure fire"))
			{
				// Empty names and unset times stand for agencies that were not called.
				run.UpdateRunSupportAgencyFromEvent(new RunSupportAgenciesUpdatedEventArgs
				{
					mabasAlarmNo = "2", mabasBox = "14-3", radioOperator = "Kim", fireOut = callTime.AddMinutes(50),
					mutualAidTo = "", mutualAid1 = "Station 9", mutualAid2 = "Station 12", mutualAid3 = "", mutualAid4 = "", mutualAid5 = "", mutualAid6 = "",
					police = "County PD", police1 = callTime.AddMinutes(5), police2 = callTime.AddMinutes(11),
					county = "", state = "", elec = "Delmarva Power", elec1 = callTime.AddMinutes(20), elec2 = callTime.AddMinutes(35),
					gas = "", water = "", other = "", chaplain = "",
					helo1 = "Trooper 4", helo11 = callTime.AddMinutes(15), helo12 = callTime.AddMinutes(25), helo2 = ""
				});
				run.ProcessUpdates();
				using (DispatchRun loaded = new DispatchRun(1, run.EventNumber, 0))
				{
					// Read back from the database by a fresh instance, not from run.
					Assert.Equal(new[] { "2", "14-3", "Kim", "Station 9", "Station 12", "", "County PD", "Delmarva Power", "Trooper 4", "" },
						new[] { loaded.dpMabasAlarmNo.Value, loaded.dpMabasBox.Value, loaded.dpRadioOperator.Value, loaded.dpMutualAidRecvd1.Value, loaded.dpMutualAidRecvd2.Value,
							loaded.dpMutualAidRecvd3.Value, loaded.dpPoliceName.Value, loaded.dpElectricCompanyName.Value, loaded.dpHelo1Name.Value, loaded.dpGasCompanyName.Value });
					// The gas company was never called, so its time reads back as
					// DateTime.MinValue.
					Assert.Equal(new[] { callTime.AddMinutes(50), callTime.AddMinutes(5), callTime.AddMinutes(11), callTime.AddMinutes(20), callTime.AddMinutes(35), callTime.AddMinutes(15), callTime.AddMinutes(25), DateTime.MinValue },
						new[] { loaded.dpFire10_74.Value, loaded.dpPolice10_8.Value, loaded.dpPolice10_23.Value, loaded.dpElectricCompany10_8.Value, loaded.dpElectricCompany10_23.Value,
							loaded.dpHelo110_8.Value, loaded.dpHelo110_23.Value, loaded.dpGasCompany10_8.Value });
				}

				using (SqlDataThread sql = new SqlDataThread(SqlDataThread.accessParms[0]))
				{
					// The surrounding spaces are dropped on saving: the exact-text match on
					// "Comment" below finds "Hydrant at the corner".
					sql.AddCommentEntry(run.EventNumber, " Hydrant at the corner ");
					sql.AddCommentEntry(run.EventNumber, "Second alarm struck");
					sql.AddCommentEntry(run.EventNumber, "Utility on scene late");
					// ReadComments joins the comments with '\n', in the order they were added.
					Assert.Equal(new[] { "Hydrant at the corner", "Second alarm struck", "Utility on scene late" }, run.ReadComments().Split('\n').Select(c => c.Trim()));

					DataTable comments = sql.ReadComments(run.EventNumber).Tables[0];
					// The idx of each comment is looked up by its text, so the update and the
					// removal below target the right rows.
					int hydrant = comments.AsEnumerable().Where(c => (string)c["Comment"] == "Hydrant at the corner").Select(c => (int)c["idx"]).Single();
					int alarm = comments.AsEnumerable().Where(c => (string)c["Comment"] == "Second alarm struck").Select(c => (int)c["idx"]).Single();
					sql.UpdateCommentEntry(run.EventNumber, hydrant, "Hydrant at the corner is dry");
					sql.RemoveCommentEntry(run.EventNumber, alarm);
					// The string overload removes by text; here it removes "Utility on scene
					// late".
					sql.RemoveCommentEntry(run.EventNumber, "late");
					// With one comment left, ReadComments returns it with no separator.
					Assert.Equal("Hydrant at the corner is dry", run.ReadComments());
				}
			}
		}
	}
}
