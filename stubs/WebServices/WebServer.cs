// Plain stand-in for the outside web services the project calls, not those services: AccuWeather's city
// search and current conditions, SmartyStreets' US autocomplete, HERE's reverse geocoding and places
// search, all on one HTTP port of 127.0.0.1, each answer computed from the addresses of Addresses.txt.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WebServicesStandIn
{
	public class WebServer
	{
		HttpListener listener;

		public int Port { get; private set; }

		/// <summary>Listens on 127.0.0.1:port; port 0 picks a free port (see Port).</summary>
		public void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Port = port;
			new Thread(Serve) { IsBackground = true, Name = "Web services" }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; } // stopped
				JToken answer = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString);
				byte[] body = Encoding.UTF8.GetBytes(answer == null ? "" : answer.ToString());
				context.Response.StatusCode = answer == null ? 404 : 200;
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		/// <summary>The answer to a GET of path with query, with only the fields the project reads; null for a path no service has.</summary>
		static JToken Answer(string path, NameValueCollection query)
		{
			if (path == "/locations/v1/cities/search") // AccuWeather: q is "city,state"; a city's location key is its ZIP
				return new JArray(Addresses.All.Where(a => Addresses.Words(a.City + " " + a.State).StartsWith(Addresses.Words(query["q"])))
					.GroupBy(a => a.Zip).Select(g => g.First())
					.Select(a => new JObject { { "Key", a.Zip }, { "PrimaryPostalCode", a.Zip }, { "EnglishName", a.City }, { "AdministrativeArea", new JObject { { "ID", a.State } } } }));
			if (path.StartsWith("/currentconditions/v1/")) // AccuWeather: the reading of the ZIP
			{
				string[] w;
				if (!Addresses.Readings.TryGetValue(path.Substring("/currentconditions/v1/".Length), out w)) return new JArray();
				return new JArray(new JObject {
					{ "WeatherText", w[4] },
					{ "Wind", new JObject { { "Direction", new JObject { { "English", w[0] } } }, { "Speed", Imperial(w[1]) } } },
					{ "WindGust", new JObject { { "Speed", Imperial(w[2]) } } },
					{ "Temperature", Imperial(w[3]) } });
			}
			if (path == "/lookup") // SmartyStreets: the addresses beginning with the search text
				return new JObject { { "suggestions", new JArray(Addresses.Matching(query["search"]).Take(int.Parse(query["max_results"] ?? "10"))
					.Select(a => new JObject { { "street_line", a.Line }, { "secondary", "" }, { "city", a.City }, { "state", a.State }, { "zipcode", a.Zip } })) } };
			string[] at = (query["at"] ?? "0,0").Split(',');
			double lat = Addresses.Number(at[0]), lng = Addresses.Number(at[1]);
			if (path == "/v1/revgeocode") // HERE: the nearest address
				return new JObject { { "items", new JArray(Addresses.All.OrderBy(a => a.Distance(lat, lng)).Take(1).Select(a => new JObject {
					{ "resultType", "houseNumber" },
					{ "address", new JObject { { "label", a.Line + ", " + a.City + ", " + a.State + " " + a.Zip }, { "houseNumber", a.House }, { "street", a.Street }, { "city", a.City }, { "state", a.State }, { "postalCode", a.Zip } } },
					{ "position", new JObject { { "lat", a.Lat }, { "lng", a.Lng } } } })) } };
			if (path == "/places/v1/discover/search") // HERE: the places within 10 km whose name or kind holds q, nearest first
				return new JObject { { "results", new JObject { { "items", new JArray(Addresses.All
					.Where(a => a.Distance(lat, lng) < 10000 && (a.Place + " " + a.Kind).IndexOf(query["q"] ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
					.OrderBy(a => a.Distance(lat, lng)).Select(a => new JObject {
						{ "title", a.Place }, { "category", new JObject { { "title", a.Kind } } }, { "vicinity", a.Line + ", " + a.City + ", " + a.State + " " + a.Zip },
						{ "position", new JArray(a.Lat, a.Lng) }, { "distance", (int)a.Distance(lat, lng) } })) } } } };
			return null;
		}

		static JObject Imperial(string value)
		{
			return new JObject { { "Imperial", new JObject { { "Value", Addresses.Number(value) } } } };
		}
	}
}
