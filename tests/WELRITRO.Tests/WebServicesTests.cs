/*
 * Integration tests for weather lookup, address autocomplete and validation, reverse geocoding and
 * notification map text, run against a local web server and a shared installed database. The
 * fixture starts the server once for the class. Each test's constructor writes four SiteParameters
 * rows that point at the server's port and registers the department in the static
 * SqlDataThread.accessParms list, which Dispose empties again. The tests check what the code
 * derives from the server's canned answers and the rows it leaves in WeatherInfo and
 * PositionRecord.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GMap.NET;
using WELRITRO.BL.Data;
using WELRITRO.BL.Data.Mapping;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.BL.Data.Weather;
using WebServicesStandIn;
using Xunit;

namespace WELRITRO.Tests
{
	/// <summary>The web services stand-in on a free port of this machine.</summary>
	public sealed class WebServicesFixture : IDisposable
	{
		public readonly WebServer Server = new WebServer();

		public WebServicesFixture()
		{
			// Port 0 asks for any free port; the port actually chosen is read back through
			// Server.Port when the addresses are written.
			Server.Start(0);
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}

	/// <summary>
	/// Tests in this collection share the installed database and run one at a time, so their
	/// SiteParameters rows don't clash.
	/// </summary>
	[Collection("Installed database")]
	public class WebServicesTests : IClassFixture<WebServicesFixture>, IDisposable
	{
		private readonly InstalledDatabase db;

		/// <summary>The department's service addresses point at the stand-in, as a site would set them.</summary>
		public WebServicesTests(InstalledDatabase db, WebServicesFixture web)
		{
			this.db = db;
			foreach (string name in new[] { "WeatherServiceUrl", "SmartyStreetsUrl", "HereRevGeocodeUrl", "HerePlacesUrl" })
			{
				// Deleting first leaves exactly one row per name, whatever an earlier test or the
				// install left behind.
				db.Scalar("delete from SiteParameters where ParmName = @p0", name);
				db.Scalar("insert into SiteParameters (ParmName, ParmValue) values (@p0, @p1)", name, "http://127.0.0.1:" + web.Server.Port);
			}
			// accessParms is static, so Dispose must clear it or each test would add the
			// department again.
			SqlDataThread.accessParms.Add(db.Department());
		}

		public void Dispose()
		{
			SqlDataThread.accessParms.Clear();
		}

		[Fact]
		public void WeatherOfACityIsReadFromTheServiceAndCached()
		{
			WxReader.StartUpTrigger();
			IncidentNotificationMessage message = new IncidentNotificationMessage();
			message.DetermineWeather("Hagerstown", "MD");
			Assert.Equal("W WNW 14/22 T44.5 Cloudy", message.weatherText);
			// Only city and state were given, yet the cached row is found with zip 21740, so the
			// stored record carries that zip.
			Assert.Equal("W WNW 14/22 T44.5 Cloudy", db.Scalar("select Weather from WeatherInfo where City = @p0 and State = @p1 and Zip = @p2", "Hagerstown", "MD", "21740"));
		}

		[Fact]
		public void AutocompleteAndValidationAnswerThroughTheMappingEvents()
		{
			List<AutoCompleteHintsEventArgs> hints = new List<AutoCompleteHintsEventArgs>();
			List<AddressValidatedEventArgs> validated = new List<AddressValidatedEventArgs>();
			// The events are raised on other threads, so both the handlers and the polling below
			// lock the lists.
			EventHandler<AutoCompleteHintsEventArgs> onHints = (s, e) => { lock (hints) hints.Add(e); };
			EventHandler<AddressValidatedEventArgs> onValidated = (s, e) => { lock (validated) validated.Add(e); };
			EventDispatcher.SubscribeForAutoCompleteHints(onHints);
			EventDispatcher.SubscribeForAddressValidated(onValidated);
			MappingDataThreadManagement mapping = new MappingDataThreadManagement();
			try
			{
				EventDispatcher.CallAutoComplete(this, new AutoCompleteEventArgs() { Text = "100 N C", Prefer = "MD" });
				// SpinUntil polls for up to 5000 ms and returns false on timeout, so a silent
				// service fails the assertion instead of hanging.
				Assert.True(SpinWait.SpinUntil(() => { lock (hints) return hints.Count > 0; }, 5000));
				Assert.Equal(new[] { "100 N Charles St , Baltimore, MD  21201", "100 N Centre St , Cumberland, MD  21502" }, hints[0].suggestions);
				Assert.Equal("21502", (string)hints[0].serverHints[1]["zipcode"]);

				// The SDK's candidate is geocoded; the street as entered names no address and gets no position.
				EventDispatcher.ValidateAddress(this, new AddressValidateEventArgs() { fullAddress = "100 n charles, Baltimore, MD", street = "100 n charles", city = "Baltimore", state = "MD" });
				// Two events are expected, one for the candidate and one for the street as typed,
				// in that order.
				Assert.True(SpinWait.SpinUntil(() => { lock (validated) return validated.Count >= 2; }, 5000));
				Assert.Equal("100 N Charles St", validated[0].candidate.StreetLine);
				Assert.Equal("Baltimore", validated[0].city);
				Assert.Equal(39.2917, validated[0].googleLatitude);
				Assert.Equal(-76.6155, validated[0].googleLongitude);
				Assert.Equal("100 n charles", validated[1].line1);
				Assert.Equal(0, validated[1].googleLatitude);
			}
			finally
			{
				// Set in finally so the flag is raised even when an assertion throws.
				mapping.AutoCompleteThreadDone = true;
				// EventDispatcher is static; without unsubscribing, these handlers would outlive
				// the test and collect later tests' events.
				EventDispatcher.UnsubscribeForAutoCompleteHints(onHints);
				EventDispatcher.UnsubscribeForAddressValidated(onValidated);
			}
		}

		[Fact]
		public void ReverseGeocodeNamesTheNearestAddress()
		{
			MappingDataThreadManagement mapping = new MappingDataThreadManagement();
			try
			{
				ReverseGeoCodeEventArgs found = mapping.ReverseGeocode(new PointLatLng(39.4143, -77.4105));
				Assert.Equal("100 W Patrick St", found.line1);
				Assert.Equal("Frederick", found.city);
				Assert.Equal("MD", found.state);
				Assert.Equal("21701", found.zip);
				// The returned position belongs to the nearest address, not the query: 39.4143
				// comes back as 39.414.
				Assert.Equal(39.414, found.latitude);
				Assert.Equal(-77.4118, found.longitude);
			}
			finally
			{
				mapping.AutoCompleteThreadDone = true;
			}
		}

		[Fact]
		public void NotificationMapTextIsTheStoredOrTheGeocodedPosition()
		{
			IncidentNotificationMessage message = new IncidentNotificationMessage(false);
			message.DetermineMapText("56 W Main St", "Westminster", "MD", "21157");
			// The negative longitude -76.996 is written as W76.996, and the latitude as N39.5753.
			Assert.Contains("maps.google.com/maps?q=N39.5753+W76.996", message.GetFullBody());
			// The subject keeps the street address.
			message.DetermineSubject("[xxFD]", "E7");
			Assert.Equal("[xxFD]:56 W Main St (E7)", message.subject);
			// The position is stored under the key "street, city state", without the zip.
			Assert.Equal(-76.996, db.Scalar("select Lng from PositionRecord where location = @p0 and Lat = @p1", "56 W Main St, Westminster MD", 39.5753));

			// An address the geocoder doesn't know takes its stored position, and is not stored again.
			db.Scalar("insert into PositionRecord (location, Lat, Lng) values (@p0, 39.3, -76.6)", "7 Cache Test Rd, Baltimore MD");
			message = new IncidentNotificationMessage(false);
			message.DetermineMapText("7 Cache Test Rd", "Baltimore", "MD", "21201");
			Assert.Contains("maps.google.com/maps?q=N39.3+W76.6", message.GetFullBody());
			// A count of 1 shows the stored position was reused without a second insert.
			Assert.Equal(1, db.Scalar("select count(*) from PositionRecord where location = @p0", "7 Cache Test Rd, Baltimore MD"));
		}
	}
}
