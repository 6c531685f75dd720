using System;
using System.Net;

using WELRITRO.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WELRITRO.BL.Data.Weather
{
	/// <summary>
	/// Use accuweather.com
	/// </summary>
	public static class WxReader
	{
		static bool PingStatusOK = true;

		/// <summary>
		/// fire class
		/// </summary>
		static WxReader()
		{
			// Subscribing here means handlers exist only once the type has been touched, which
			// StartUpTrigger does.
			EventDispatcher.SubscribeForWeatherRequests(IncomingWeatherRequest);
			EventDispatcher.SubscribePingStatusChanged(GetChangedPingStatus);
		}

		/// <summary>
		/// receive ping status change response
		/// </summary>
		/// <param name="sender">object sending the message</param>
		/// <param name="e">event arguments</param>
		static void GetChangedPingStatus(object sender, EventArgsPingStatusChanged e)
		{
			PingStatusOK = e.pingStatusOK;
		}

		/// <summary>
		/// trigger to start in emergency reporting when not needed
		/// </summary>
		public static void StartUpTrigger()
		{

		}

		/// <summary>
		/// go get the weather
		/// </summary>
		/// <param name="sender">object sending the message</param>
		/// <param name="e">event arguments</param>
		public static void IncomingWeatherRequest(object sender, EventArgsWeatherRequest e)
		{
			// While the network is reported down, no request is made; a failed response is raised, so
			// the caller waiting for it goes on.
			if (!PingStatusOK)
			{
				EventDispatcher.TriggerWeatherResponse(sender, new EventArgsWeatherResponse(false, "", "", "", ""));
				return;
			}
			var url = "";
			url = SiteParameters.GetSiteParameterValue(0, "WeatherServiceUrl", "http://dataservice.accuweather.com")[0] + "/locations/v1/cities/search?apikey=" + SiteParameters.GetSiteParameterValue(0, "WeatherApiKey", "YOUR_API_KEY")[0] + "&q=!CITY!%2C!ST!&details=false";
			// City and state are inserted without URL encoding, so spaces or symbols pass straight
			// into the query.
			url = url.Replace("!ST!", e.State);
			url = url.Replace("!CITY!", e.City);
			GetWeather(sender, e, url);
		}

		/// <summary>
		/// Get the weather for the given location or post code
		/// </summary>
		/// <param name="sender">object sending the message</param>
		/// <param name="e">Event Args to get data</param>
		/// <param name="url">complete URL to be reference</param>
		public static void GetWeather(object sender, EventArgsWeatherRequest e, string url)
		{
			bool ok = false;
			string city = "";
			string state = "";
			string zip = "";
			string message = "";

			string raw = GetWebPage(url, new WebProxy());

			if (!string.IsNullOrEmpty(raw))
			{
				//parse the search reply as a json array of matches
				try
				{
					// The search reply is a JSON array; the first matching city is used, and an
					// empty result leaves the request failed.
					JArray locations = JArray.Parse(raw);
					dynamic jsonLoc = locations[0];
					string locationKey = jsonLoc.Key;
					zip= jsonLoc.PrimaryPostalCode;
					city = jsonLoc.EnglishName;
					state = jsonLoc.AdministrativeArea.ID;

					if (locationKey != null)
					{
						//go get the weather

						var url2 = SiteParameters.GetSiteParameterValue(0, "WeatherServiceUrl", "http://dataservice.accuweather.com")[0] + "/currentconditions/v1/" + locationKey + "?apikey=" + SiteParameters.GetSiteParameterValue(0, "WeatherApiKey", "YOUR_API_KEY")[0] + "&details=true";
						string raw2 = GetWebPage(url2, new WebProxy());
						if (!string.IsNullOrEmpty(raw2))
						{
							// Current conditions also come back as a one-element array, trimmed
							// the same way before parsing.
							raw2 = raw2.Substring(1, (raw2.Length - 2));
							dynamic jsonWeather = JObject.Parse(raw2);
							//setup the message
							message = String.Format("W {0} {1}/{2} T{3} {4}", jsonWeather.Wind.Direction.English, jsonWeather.Wind.Speed.Imperial.Value, jsonWeather.WindGust.Speed.Imperial.Value, jsonWeather.Temperature.Imperial.Value, jsonWeather.WeatherText);

							ok = true;
						}
					}

				}
				catch (Exception)
				{
					// Any parse or missing-field failure leaves ok false, but the response below
					// is still published, possibly with city, state and zip already filled.
					;
				}

			}
			// A response is raised for every request, so listeners see failures as ok false rather
			// than silence.
			EventDispatcher.TriggerWeatherResponse(sender,new EventArgsWeatherResponse(ok,city,state,zip,message));
		}

		/// <summary>
		/// http utility function for retrieving the page
		/// </summary>
		/// <param name="URL">complete URL path to the HTML/HTTP page</param>
		/// <param name="proxy">proxy if needed</param>
		internal static string GetWebPage(string URL, WebProxy proxy)
		{
			var request = (HttpWebRequest)WebRequest.Create(new Uri(URL));
			request.Method = @"GET";
			request.MaximumAutomaticRedirections = 4;
			request.MaximumResponseHeadersLength = 4;
			request.ContentLength = 0;

			HttpWebResponse response = null;
			string reply = string.Empty;

			request.Proxy = proxy;    //pass the proxy object

			try
			{
				response = (HttpWebResponse)request.GetResponse();
				var objStream = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
				reply = objStream.ReadToEnd();
				response.Close();
				objStream.Close();
			}
			catch (Exception)
			{
				// Any network or HTTP error turns into an empty reply, which GetWeather treats as
				// a failed lookup.
				reply = string.Empty;
			}
			return reply;
		}
	}
}
