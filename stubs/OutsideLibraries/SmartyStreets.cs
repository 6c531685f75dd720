// Stand-in for the SmartyStreets .NET SDK (SmartyStreets, SmartyStreets.USAutocompleteApi), which
// no registry serves here: only the members this project calls. The service cannot be reached from
// this build, so Client.Send answers from the addresses of stubs/WebServices/Addresses.txt (linked in
// as a resource), a plain stand-in for the service.
using System;
using System.Collections.Generic;
using System.Linq;
using WebServicesStandIn;

namespace SmartyStreets
{
	public class SmartyException : Exception
	{
		public SmartyException(string message) : base(message)
		{
		}
	}

	public class ClientBuilder
	{
		/// <summary>The credentials are not used: nothing is sent from this build.</summary>
		public ClientBuilder(string authId, string authToken)
		{
		}

		public USAutocompleteApi.Client BuildUsAutocompleteApiClient()
		{
			return new USAutocompleteApi.Client();
		}
	}
}

namespace SmartyStreets.USAutocompleteApi
{
	public class Client
	{
		internal Client()
		{
		}

		/// <summary>
		/// Fills lookup.Result with the addresses of the data that begin with Prefix and lie in the
		/// filters' cities and states (blank filters pass every address).
		/// </summary>
		public void Send(Lookup lookup)
		{
			if (lookup == null) throw new ArgumentNullException("lookup");
			if (string.IsNullOrWhiteSpace(lookup.Prefix)) throw new SmartyException("Send: Prefix must be passed and must be at least one character long.");
			lookup.Result = Addresses.Matching(lookup.Prefix).Where(a => Allows(lookup.CityFilter, a.City) && Allows(lookup.StateFilter, a.State))
				.Select(a => new Suggestion { Text = a.Line + ", " + a.City + ", " + a.State, StreetLine = a.Line, City = a.City, State = a.State }).ToArray();
		}

		static bool Allows(List<string> filter, string value)
		{
			return filter.All(string.IsNullOrWhiteSpace) || filter.Any(f => string.Equals(f.Trim(), value, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>An autocomplete request (Prefix and filters) and its answer (Result).</summary>
	public class Lookup
	{
		public Lookup()
		{
			CityFilter = new List<string>();
			StateFilter = new List<string>();
			Prefer = new List<string>();
		}

		public string Prefix { get; set; }
		public Suggestion[] Result { get; set; }
		public List<string> CityFilter { get; private set; }
		public List<string> StateFilter { get; private set; }
		public List<string> Prefer { get; private set; }

		public void AddCityFilter(string city)
		{
			CityFilter.Add(city);
		}

		public void AddStateFilter(string state)
		{
			StateFilter.Add(state);
		}

		public void AddPrefer(string cityOrState)
		{
			Prefer.Add(cityOrState);
		}
	}

	public class Suggestion
	{
		public string Text { get; set; }
		public string StreetLine { get; set; }
		public string City { get; set; }
		public string State { get; set; }
	}
}
