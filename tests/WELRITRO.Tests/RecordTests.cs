/*
 * Integration tests for SqlDataThread's record keeping against the installed database: billing
 * extracts, scheduled transports and their alarms, the common-address book, the daily log, crew
 * assignments, user messages, users and logins, stations and run numbers, preplan files, a full
 * table copy and the purge of old incidents. Each test builds its rows the way the application's
 * editors hand them over, writes them through SqlDataThread, and reads them back through the
 * matching query. The constructor adds the department to the static access list before creating
 * the SqlDataThread that all tests in the class use, and Dispose releases that instance before
 * clearing the list. Test data carries distinctive names, prefixes or far-off days, so queries
 * filtered by name or date pick out only this test's rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using WELRITRO.BL.Data;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.BL.Data.SqlData.SQL_Data_Classes;
using Xunit;

namespace WELRITRO.Tests
{
	/// <summary>
	/// Sharing the xUnit collection keeps these tests from running in parallel with the other
	/// database test classes, which change the same static state.
	/// </summary>
	[Collection("Installed database")]
	public class RecordTests : IDisposable
	{
		private readonly InstalledDatabase db;
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own SqlDataThread, and
		/// Dispose releases it.
		/// </summary>
		private readonly SqlDataThread sqlData;

		public RecordTests(InstalledDatabase db)
		{
			this.db = db;
			SqlDataThread.accessParms.Add(db.Department());
			// Created only after the department is in accessParms, and given the same department.
			sqlData = new SqlDataThread(db.Department());
			LoggedInUser.dispatcherLoggedIn = true;
		}

		public void Dispose()
		{
			LoggedInUser.dispatcherLoggedIn = false;
			sqlData.Dispose();
			SqlDataThread.accessParms.Clear();
		}

		/// <summary>
		/// A run created as the run window creates one: call and dispatch times, type and address set, then saved.
		/// </summary>
		private static int CreateRun(DateTime callTime, string runType, string address)
		{
			// Disposing the DispatchRun leaves the saved run in the database; only its event
			// number leaves this method.
			using (DispatchRun run = new DispatchRun(0) { fdNum = 0 })
			{
				run.dpCallTime.UpdateFromApp(callTime);
				run.dpDispatchTime.UpdateFromApp(callTime.AddMinutes(1));
				run.dpRunType.UpdateFromApp(runType);
				run.dpCallAddress.UpdateFromApp(address);
				run.ProcessUpdates();
				// EventNumber is read after ProcessUpdates, the call that saves the four fields
				// set above.
				return run.EventNumber;
			}
		}

		/// <summary>
		/// A vehicle added on the vehicle editor, as it hands its row to UpdateVehicles.
		/// </summary>
		private void AddVehicle(string name, string type)
		{
			// Reading the maintenance list gives a table with the vehicle columns, so the new row
			// has the layout UpdateVehicles is handed.
			DataTable vehicles = sqlData.GetVehicleListForMaint().Tables[0];
			DataRow row = vehicles.NewRow();
			// idx 0 stands for a vehicle not yet stored, the same value RunTests.SaveVehicle uses
			// for a new vehicle.
			row["idx"] = 0;
			row["VehicleID"] = name;
			row["VehicleType"] = type;
			row["active"] = true;
			vehicles.Rows.Add(row);
			// The row is added to its table before it is passed on; the null second argument
			// passes no contacts.
			sqlData.UpdateVehicles(row, null);
		}

		[Fact]
		public void BillingExtractsListTheRunsOfADayWithTheirVehicles()
		{
			// A day far in the past, so the billing query for it returns only the two runs created
			// here.
			DateTime day = new DateTime(1998, 8, 8);
			AddVehicle("BIL81", "Ambulance");
			AddVehicle("BIL82", "Engine");
			int first = CreateRun(day.AddHours(9), "Med", "81 Billing Rd");
			int second = CreateRun(day.AddHours(15), "Fire", "82 Billing Rd");
			// The first run gets both vehicles: BIL81 with times, mileage, hospital, crew and
			// alias, BIL82 with two times and empty strings; DateTime.MinValue is passed for each
			// time not reached.
			sqlData.UpdateActivityVehicle(first, "BIL81", day.AddHours(9.1), day.AddHours(9.2), day.AddHours(9.5), day.AddHours(9.8), DateTime.MinValue, DateTime.MinValue,
				1200.5, 1212, -1, "Memorial Hospital", false, "Smith, Jones", "M81");
			sqlData.UpdateActivityVehicle(first, "BIL82", day.AddHours(9.1), day.AddHours(9.2), DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue,
				0, 0, -1, "", false, "", "");
			sqlData.UpdateActivityVehicle(second, "BIL82", day.AddHours(15.1), day.AddHours(15.2), DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue,
				0, 0, -1, "", false, "", "");

			// The range is one whole day for department 0, and the rows come back in alarm-time
			// order, the morning run before the afternoon one.
			DataTable calls = sqlData.GetBillingCallsForDepartment(day, day.AddDays(1), 0).Tables[0];
			Assert.Equal(new[] { first, second }, calls.AsEnumerable().Select(r => (int)r["idx"]));
			Assert.Equal(new[] { "Med", "Fire" }, calls.AsEnumerable().Select(r => (string)r["abbr"]));
			Assert.Equal(new[] { "81 Billing Rd", "82 Billing Rd" }, calls.AsEnumerable().Select(r => (string)r["ActivityAddress"]));
			Assert.Equal(day.AddHours(9), calls.Rows[0]["ActivityAlarmTime"]);
			Assert.Equal(day.AddHours(9).AddMinutes(1), calls.Rows[0]["DispatchTime"]);
			Assert.All(calls.AsEnumerable(), r => Assert.Equal(0, (int)r["fdNum"]));
			// No patient was added to either run, so PatientName is an empty string, not DBNull.
			Assert.All(calls.AsEnumerable(), r => Assert.Equal("", r["PatientName"]));

			List<BillingMasterVehiclesOnCall> onFirst = sqlData.GetBillingMasterVehiclesOnCall(first);
			Assert.Equal(new[] { "BIL81", "BIL82" }, onFirst.Select(v => v.VehicleID));
			// An alias passed as an empty string reads back as null, while an empty hospital name
			// reads back as an empty string, so code reading these lists must allow both.
			Assert.Equal(new[] { "M81", null }, onFirst.Select(v => v.Alias));
			Assert.Equal(new[] { "Memorial Hospital", "" }, onFirst.Select(v => v.HospitalName));
			// Vehicles are listed per call: BIL82 is on both runs, and the second run's list holds
			// it alone.
			Assert.Equal(new[] { "BIL82" }, sqlData.GetBillingMasterVehiclesOnCall(second).Select(v => v.VehicleID));
		}

		[Fact]
		public void ScheduledTransportIsStoredChangedReturnedAlarmedAndDeleted()
		{
			// As the scheduler window builds them from its fields.
			ScheduledRunData dialysis = new ScheduledRunData(0, "Sched Patient Home", "9 Elm St", "2", "Towson", "MD", "21204", "410-555-0109", "Ring twice",
				"Sched Dialysis", "90 Oak Ave", "", "Towson", "MD", "21286", "", "", new DateTime(2030, 3, 4), new DateTime(2030, 6, 28), "07:30",
				false, false, true, false, true, false, true, false, "Dialysis", "Ann", "", "Sched", "9 Elm St", "Towson", "MD", "21204", "1/2/1950", "", 0, false) { DispatchLocation = 2 };
			// addScheduledRun returns the new schedule's idx; the constructor's first argument, 0,
			// is the idx of a schedule not yet stored. Of the eight booleans, the seven after the
			// first come back below as Sun to Sat, here Monday, Wednesday and Friday.
			int id = sqlData.addScheduledRun(dialysis);
			// The last argument of this one-day schedule comes back as WillCall, checked below.
			int visit = sqlData.addScheduledRun(new ScheduledRunData(0, "Sched Clinic", "1 Main St", "", "Towson", "MD", "21204", "", "", "", "", "", "", "", "", "", "",
				new DateTime(2030, 3, 5), new DateTime(2030, 3, 5), "10:00", true, false, false, true, false, false, false, false, "Visit", "", "", "", "", "", "", "", "", "", 0, true));
			Assert.NotEqual(id, visit);

			DataTable schedules = sqlData.ReadDefinedSchedules(0).Tables[0];
			// The stored row is found by idx and turned back into a ScheduledRunData; the time
			// string "07:30" comes back as a TimeSpan of 7:30, and DispatchLocation, set through
			// the initializer, comes back as 2.
			ScheduledRunData stored = new ScheduledRunData(schedules.AsEnumerable().Single(r => (int)r["idx"] == id));
			Assert.Equal(new object[] { "Sched Patient Home", "9 Elm St", "Sched Dialysis", "90 Oak Ave", new TimeSpan(7, 30, 0), "Dialysis", "Ann", 2 },
				new object[] { stored.LocationOrName, stored.StreetAddress, stored.ToLocationOrName, stored.ToStreetAddress, stored.TimeOfDay, stored.Reason, stored.PatientFirstName, stored.DispatchLocation });
			Assert.Equal(new[] { false, true, false, true, false, true, false }, new[] { stored.Sun, stored.Mon, stored.Tue, stored.Wed, stored.Thu, stored.Fri, stored.Sat });
			Assert.Equal(new DateTime(2030, 6, 28), stored.EndDate);
			Assert.True(new ScheduledRunData(schedules.AsEnumerable().Single(r => (int)r["idx"] == visit)).WillCall);

			// The appointment's alarm, written twice for one time, is one alarm; changing the schedule removes it.
			DateTime appointment = new DateTime(2030, 3, 4, 7, 30, 0);
			// The alarm is written twice for the same schedule and time; the Single below fails if
			// the second call made a second alarm.
			for (int i = 0; i < 2; i++)
				sqlData.ManageAlarmRecord(id, appointment, "Sched Patient Home", "Sched Dialysis", "Dialysis", stored.LocationOrName, stored.StreetAddress, stored.AptSuite, stored.City,
					stored.State, stored.Zip, stored.Phone, stored.PatientFirstName, stored.PatientMI, stored.PatientLastName, stored.PatientAddress, stored.PatientCity, stored.PatientState,
					stored.PatientZip, stored.PatientDOB, stored.PatientPhone, stored.Notation, stored.ToNotation, stored.ToLocationOrName, stored.ToStreetAddress, stored.ToAptSuite,
					stored.ToCity, stored.ToState, stored.ToZip, stored.ToPhone, stored.DispatchLocation);
			// The acronym is passed with spaces around it and comes back trimmed in fdAcronym; the
			// alarm is tied to its schedule through refRecord.
			DataRow alarm = sqlData.GetScheduledAlarms(0, " [xxFD] ", appointment).Tables[0].AsEnumerable().Single(r => (int)r["refRecord"] == id);
			// eAddress holds the drop-off street address, not the pick-up, and closed starts out
			// false.
			Assert.Equal(new object[] { "[xxFD]", appointment, false, "Sched Patient Home", "Sched Dialysis", "Dialysis", "90 Oak Ave", 2 },
				new[] { alarm["fdAcronym"], alarm["alarmtime"], alarm["closed"], alarm["displaySource"], alarm["displayDest"], alarm["displayReason"], alarm["eAddress"], alarm["DispatchLocation"] });
			// Asked for a minute before its time, the query does not return the alarm.
			Assert.DoesNotContain(sqlData.GetScheduledAlarms(0, "[xxFD]", appointment.AddMinutes(-1)).Tables[0].AsEnumerable(), r => (int)r["refRecord"] == id);

			stored.TimeOfDay = new TimeSpan(8, 15, 0);
			stored.Reason = "Dialysis, chair 4";
			// After the schedule's time and reason change, the alarm made for the old time is no
			// longer returned, and the row holds the new values.
			sqlData.modifyScheduledRun(stored);
			Assert.DoesNotContain(sqlData.GetScheduledAlarms(0, "[xxFD]", appointment).Tables[0].AsEnumerable(), r => (int)r["refRecord"] == id);
			DataRow changed = sqlData.ReadDefinedSchedules(0).Tables[0].AsEnumerable().Single(r => (int)r["idx"] == id);
			Assert.Equal("Dialysis, chair 4", changed["Reason"]);
			Assert.Equal(new TimeSpan(8, 15, 0), new ScheduledRunData(changed).TimeOfDay);

			// The return trip goes from the drop-off back to the pick-up, as a new schedule.
			ScheduledRunData back = new ScheduledRunData(changed, true);
			Assert.Equal(0, back.idx);
			Assert.Equal(new[] { "Sched Dialysis", "90 Oak Ave", "Sched Patient Home", "9 Elm St", "Return: Dialysis, chair 4" },
				new[] { back.LocationOrName, back.StreetAddress, back.ToLocationOrName, back.ToStreetAddress, back.Reason });
			int backId = sqlData.addScheduledRun(back);
			Assert.Equal("Return: Dialysis, chair 4", sqlData.ReadDefinedSchedules(0).Tables[0].AsEnumerable().Single(r => (int)r["idx"] == backId)["Reason"]);

			// A schedule that ended yesterday is cleared; one that runs on stays.
			int ended = sqlData.addScheduledRun(new ScheduledRunData(0, "Sched Ended", "1 Main St", "", "Towson", "MD", "21204", "", "", "", "", "", "", "", "", "", "",
				DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1), "10:00", false, false, false, true, false, false, false, false, "Visit", "", "", "", "", "", "", "", "", "", 0, true));
			// Both schedules are passed in, but only the one whose end date is past is removed;
			// the one running on stays.
			sqlData.ClearExpiredSchedule(ended);
			sqlData.ClearExpiredSchedule(id);
			// Filtering to the two ids ignores schedules left by other tests; only the running one
			// is left.
			Assert.Equal(new[] { id }, sqlData.ReadDefinedSchedules(0).Tables[0].AsEnumerable().Select(r => (int)r["idx"]).Where(x => x == id || x == ended));

			// Every schedule this test made, the return trip included, is deleted, so later tests
			// do not see them.
			foreach (int schedule in new[] { id, visit, backId })
				sqlData.deleteScheduledRun(schedule);
			Assert.DoesNotContain(sqlData.ReadDefinedSchedules(0).Tables[0].AsEnumerable(), r => new[] { id, visit, backId }.Contains((int)r["idx"]));
		}

		[Fact]
		public void RecordBooksAddChangeAndRemoveTheirEntries()
		{
			// Common addresses
			sqlData.AddCommonAddress(" Book Senior Center ", "5 Pine Rd", "", "Dundalk", "MD", "21222", "410-555-0105", "Side door");
			// The name was passed with spaces around it and is matched here without them, so the
			// stored name is trimmed.
			int address = (int)sqlData.ReadCommonAddresses().Tables[0].AsEnumerable().Single(r => (string)r["LocationOrName"] == "Book Senior Center")["idx"];
			// The entry is changed by its idx, with every field passed again.
			sqlData.UpdateCommonAddress(address, "Book Senior Center", "7 Pine Rd", "B", "Dundalk", "MD", "21222", "410-555-0107", "Front door");
			DataRow changed = sqlData.ReadCommonAddresses().Tables[0].AsEnumerable().Single(r => (int)r["idx"] == address);
			Assert.Equal(new object[] { "7 Pine Rd", "B", "Front door" }, new[] { changed["StreetAddress"], changed["AptSuite"], changed["Notation"] });
			sqlData.DeleteCommonAddress(address);
			Assert.DoesNotContain(sqlData.ReadCommonAddresses().Tables[0].AsEnumerable(), r => (int)r["idx"] == address);

			// Daily log: found by a word of the entry within its dates, then edited
			DateTime logged = new DateTime(2001, 2, 3, 4, 5, 6);
			// The entry's trailing space is trimmed when stored, as the comparison below shows.
			sqlData.addDailyLogEntry(logged, "booktester", "BOOKPC", "Generator test run at station 2 ");
			sqlData.addDailyLogEntry(logged.AddHours(1), "booktester", "BOOKPC", "Hydrant 12 out of service");
			// The search word is lower case while the entry starts with a capital, so the word
			// filter ignores case; the range covers the one day of both entries.
			DataTable found = sqlData.GetDailyLogEntriesDates(0, logged.Date, logged.Date.AddDays(1), "generator").Tables[0];
			Assert.Equal(new object[] { logged, "booktester", "Generator test run at station 2" }, new[] { found.Rows[0]["timestamp"], found.Rows[0]["UserName"], found.Rows[0]["Issue"] });
			Assert.Single(found.Rows);
			// An empty search word returns every entry in the range, here both.
			Assert.Equal(2, sqlData.GetDailyLogEntriesDates(0, logged.Date, logged.Date.AddDays(1), "").Tables[0].Rows.Count);
			// The entry is edited by its idx, with the user and machine names passed again.
			sqlData.editDailyLogEntry((int)found.Rows[0]["idx"], "booktester", "BOOKPC", "Generator test passed");
			Assert.Equal("Generator test passed", sqlData.GetDailyLogEntriesDates(0, logged.Date, logged.Date.AddDays(1), "passed").Tables[0].Rows[0]["Issue"]);

			// Crew assignments
			sqlData.AddCrewAssignments("Book Adams", " Book Baker ", "", "");
			// There are four crew slots; the first entry above passed empty strings for the last
			// two.
			sqlData.AddCrewAssignments("Book Clark", "Book Davis", "Book Evans", "Book Fox");
			// The "Book " prefix leaves out crews from other tests, and the list keeps insertion
			// order.
			List<DataRow> crews = sqlData.GetCrewAssignmentEntries().Tables[0].AsEnumerable().Where(r => ((string)r["crewMember1"]).StartsWith("Book ")).ToList();
			// Spaces around a name are trimmed, and an empty slot is stored as DBNull, not as an
			// empty string.
			Assert.Equal(new object[] { "Book Adams", "Book Baker", DBNull.Value }, new[] { crews[0]["crewMember1"], crews[0]["crewMember2"], crews[0]["crewMember3"] });
			Assert.Equal("Book Fox", crews[1]["crewMember4"]);
			sqlData.deleteCrewAssignmentEntryByIndex((int)crews[0]["idx"]);
			// The as-string cast and null check are needed because empty slots come back as
			// DBNull.
			Assert.Equal(new[] { "Book Clark" }, sqlData.GetCrewAssignmentEntries().Tables[0].AsEnumerable().Select(r => r["crewMember1"] as string).Where(n => n != null && n.StartsWith("Book ")));

			// User messages
			DateTime expires = DateTime.Now.AddDays(1);
			// The text has spaces at both ends; the expiry a day ahead keeps the message active,
			// and 30 comes back as its Duration.
			sqlData.AddUserMessage(" Book: radio check at 1900 ", true, "booktester", "RED", expires, 30, "");
			DataRow message = sqlData.ReadActiveUserMessages().Tables[0].AsEnumerable().Single(r => (string)r["Recipient"] == "booktester");
			Assert.Equal(new object[] { "Book: radio check at 1900", "RED", 30 }, new[] { message["message"], message["Color"], message["Duration"] });
			// Only the start of the text and the recipient are given, and the message is still
			// removed.
			sqlData.DeleteUserMessage("Book: radio", "booktester");
			Assert.DoesNotContain(sqlData.ReadActiveUserMessages().Tables[0].AsEnumerable(), r => (string)r["Recipient"] == "booktester");
		}

		[Fact]
		public void UserAddedLogsInWithTheRightPasswordOnlyAndKeepsItsSkin()
		{
			// The user list gives a table with the member columns, so the new row has the layout
			// UpdateMember is handed.
			DataTable users = sqlData.GetUserList().Tables[0];
			DataRow user = users.NewRow();
			user["idx"] = 0;
			user["loginName"] = "usertester";
			user["password"] = "s3cret!";
			user["Surname"] = "Tester";
			user["GivenName"] = "Uma";
			user["Initials"] = "UT";
			user["Active"] = 1;
			// The role is stored as the int value of the LOGON_STATE it grants.
			user["Role"] = (int)LoggedInUser.LOGON_STATE.DISPATCHER;
			// Each preference column is given an explicit false instead of being left as DBNull.
			foreach (string flag in new[] { "RoloEdit", "wantSelectiveCalls", "wantAmboData", "wantEMTDrvrReq", "wantMedicReq", "wantOperReq", "disableAllNotifications", "wantFirefighterReq" })
				user[flag] = false;
			users.Rows.Add(user);
			// UpdateMember returns a list of messages; adding a new login returns one that names
			// it.
			Assert.Equal(new[] { "User record added: usertester" }, sqlData.UpdateMember(user, null, null));

			// TestLoggingIn returns a LOGON_STATE as an int: the user's role for the right
			// password, BADPASSWORD for a wrong one on a known login, and NOUSER for an unknown
			// login.
			Assert.Equal((int)LoggedInUser.LOGON_STATE.DISPATCHER, sqlData.TestLoggingIn("usertester", "s3cret!", false));
			Assert.Equal((int)LoggedInUser.LOGON_STATE.BADPASSWORD, sqlData.TestLoggingIn("usertester", "secret", false));
			Assert.Equal((int)LoggedInUser.LOGON_STATE.NOUSER, sqlData.TestLoggingIn("nousertester", "s3cret!", false));

			// The skin is stored as the int value of the SKINS member and read back with the rest
			// of the member info.
			sqlData.SetMemberSkin("usertester", SKINS.NAVY);
			DataRow info = sqlData.GetMemberInfo("usertester").Tables[0].Rows[0];
			Assert.Equal(new object[] { "Tester", "Uma", "UT", (int)SKINS.NAVY }, new[] { info["Surname"], info["GivenName"], info["Initials"], info["Skin"] });
		}

		[Fact]
		public void StationsAreSavedAndRunNumbersChecked()
		{
			// The station editor shows the stations up to the count limit and saves them all; the second and third are renamed, then put back.
			DataSet stations = sqlData.GetStationList(sqlData.GetStationCountLimit());
			List<string> names = stations.Tables[0].AsEnumerable().Select(r => (string)r["Name"]).ToList();
			Assert.Equal(3, names.Count);
			stations.Tables[0].Rows[1]["Name"] = "Station Lookup 2";
			stations.Tables[0].Rows[1]["Coords"] = "39.28 -76.61";
			stations.Tables[0].Rows[2]["Name"] = "Station Lookup 3";
			stations.Tables[0].Rows[2]["Coords"] = "39.30 -76.60";
			// UpdateStations saves the whole DataSet, the unchanged first station included.
			sqlData.UpdateStations(stations);
			DataTable saved = sqlData.GetStationList(sqlData.GetStationCountLimit()).Tables[0];
			Assert.Equal(new[] { names[0], "Station Lookup 2", "Station Lookup 3" }, saved.AsEnumerable().Select(r => (string)r["Name"]));
			Assert.Equal(new[] { "39.28 -76.61", "39.30 -76.60" }, saved.AsEnumerable().Skip(1).Select(r => (string)r["Coords"]));
			// RejectChanges puts the rows back to their values as first read, so the second save
			// restores the installed names, and later tests see the stations as installed.
			stations.RejectChanges();
			sqlData.UpdateStations(stations);
			Assert.Equal(names, sqlData.GetStationList(3).Tables[0].AsEnumerable().Select(r => (string)r["Name"]));

			// Run numbers carry the site's acronym; the seeded "[xxFD]" reads as a LIKE pattern, so a site's own is set for this run.
			db.Scalar("update SiteParameters set ParmValue = @p0 where ParmName like 'FDAcronym'", "NRFD");
			// The finally block puts the seeded acronym back even when an assertion fails, because
			// RunTests expects run numbers that start with it.
			try
			{
				int eventId = CreateRun(DateTime.Now, "Med", "12 Number Ln");
				// The run just made is the newest, so the highest run number is its own, which the
				// Activity row confirms.
				string runNumber = sqlData.GetHighestRunNumber();
				Assert.StartsWith("NRFD", runNumber);
				Assert.Equal(runNumber, db.Scalar("select RunNumber from Activity where idx = @p0", eventId));
				// A number held by a run is not free, and the same number with a suffix is.
				Assert.False(sqlData.CheckRunNumberFree(runNumber));
				Assert.True(sqlData.CheckRunNumberFree(runNumber + "R"));
				// After the change, the old number is free, the new one is taken, and the highest
				// run number is the suffixed one.
				sqlData.ModifyRunNumber(eventId, runNumber + "R");
				Assert.True(sqlData.CheckRunNumberFree(runNumber));
				Assert.False(sqlData.CheckRunNumberFree(runNumber + "R"));
				Assert.Equal(runNumber + "R", sqlData.GetHighestRunNumber());
			}
			finally
			{
				db.Scalar("update SiteParameters set ParmValue = @p0 where ParmName like 'FDAcronym'", "[xxFD]");
			}
		}

		[Fact]
		public void PreplansFoundByAddressSurviveATableCopyAndOldRunsArePurged()
		{
			string plain = Path.GetTempFileName(), withApt = Path.GetTempFileName();
			try
			{
				// Two small files with different contents, so each stored file can be matched to
				// its source.
				File.WriteAllBytes(plain, new byte[] { 37, 80, 68, 70, 0, 1, 2, 255 });
				File.WriteAllBytes(withApt, new byte[] { 37, 80, 68, 70, 9, 8, 7 });
				// The address parts are joined into StreetAddress with spaces, and an apartment
				// goes after a "#", as the lookup of the second plan shows.
				sqlData.StorePreplan("13", "", "Preplan", "Rd", "", "", "Essex", "MD", 21221, plain, "13 Preplan Rd.pdf");
				sqlData.StorePreplan("14", "N", "Preplan", "Rd", "W", "4C", "Essex", "MD", 21221, withApt, "14 Preplan Rd 4C.pdf");

				DataTable found = sqlData.GetAddressesFromPreplanTable("13", "", "Preplan", "Rd", "", "", "Essex", "MD", 21221).Tables[0];
				Assert.Equal(new object[] { "13 Preplan Rd", "13 Preplan Rd.pdf" }, new[] { found.Rows[0]["StreetAddress"], found.Rows[0]["FileName"] });
				Assert.Single(found.Rows);
				found = sqlData.GetAddressesFromPreplanTable("14", "N", "Preplan", "Rd", "W", "4C", "Essex", "MD", 21221).Tables[0];
				Assert.Equal("14 N Preplan Rd W #4C", Assert.Single(found.AsEnumerable())["StreetAddress"]);
				// An empty house number matches both plans on the street.
				Assert.Equal(2, sqlData.GetAddressesFromPreplanTable("", "", "Preplan", "Rd", "", "", "Essex", "MD", 21221).Tables[0].Rows.Count);

				// The archive copy: the table read in, emptied, and written back with its identities.
				DataTable copy = sqlData.ReadInDataTable("PrePlans").Tables[0];
				// The copy is given the database table's name before PopulateTable writes it back.
				copy.TableName = "PrePlans";
				Assert.Equal(File.ReadAllBytes(withApt), copy.AsEnumerable().Single(r => (string)r["FileName"] == "14 Preplan Rd 4C.pdf")["preplanfile"]);
				// EmptyTable removes every row, so the copy has to be read before it.
				sqlData.EmptyTable("PrePlans");
				DataTable emptied = sqlData.ReadInDataTable("PrePlans").Tables[0];
				Assert.Empty(emptied.Rows);
				// Column 1 of each row holds a table name. PopulateTable is handed this list, and
				// the idx values come back unchanged after the copy is written.
				List<string> identityTables = sqlData.GetTablesWithIdentityColumn().Tables[0].AsEnumerable().Select(r => (string)r[1]).ToList();
				Assert.Contains("PrePlans", identityTables);
				sqlData.PopulateTable(copy, emptied, identityTables);
				DataTable restored = sqlData.ReadInDataTable("PrePlans").Tables[0];
				Assert.Equal(copy.AsEnumerable().Select(r => (int)r["idx"]), restored.AsEnumerable().Select(r => (int)r["idx"]));
				Assert.Equal(File.ReadAllBytes(plain), restored.AsEnumerable().Single(r => (string)r["FileName"] == "13 Preplan Rd.pdf")["preplanfile"]);
			}
			finally
			{
				// The temporary files are removed whether or not the assertions pass.
				File.Delete(plain);
				File.Delete(withApt);
			}

			// Runs of a day purged with their vehicles; the next day's run stays.
			DateTime day = new DateTime(1997, 7, 7);
			// The vehicle is put on the run to be purged, so the test can show that its
			// Activity_Vehicle row goes too.
			AddVehicle("PRG13", "Engine");
			int purged = CreateRun(day.AddHours(10), "Fire", "1 Purge St");
			int kept = CreateRun(day.AddDays(1).AddHours(10), "Fire", "2 Purge St");
			sqlData.UpdateActivityVehicle(purged, "PRG13", day.AddHours(10.1), DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue,
				0, 0, -1, "", false, "", "");
			// The end is one second before the next midnight, so only the one day is purged and
			// the run at ten the next morning stays.
			sqlData.DeleteIncidentsBetweenDates(day, day.AddDays(1).AddSeconds(-1));
			Assert.Equal(0, (int)db.Scalar("select count(*) from Activity where idx = @p0", purged));
			Assert.Equal(0, (int)db.Scalar("select count(*) from Activity_Vehicle where Activity = @p0", purged));
			Assert.Equal(1, (int)db.Scalar("select count(*) from Activity where idx = @p0", kept));
		}
	}
}
