// Stand-in for the SmartyStreets .NET SDK (SmartyStreets, SmartyStreets.USAutocompleteApi), which
// no registry serves here: only the members this project calls. The service cannot be reached from
// this build, so Client.Send always throws SmartyException and leaves the lookup without a result.
using System;
using System.Collections.Generic;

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

		/// <summary>Would fill lookup.Result; here it always throws, as the service is not reachable.</summary>
		public void Send(Lookup lookup)
		{
			if (lookup == null) throw new ArgumentNullException("lookup");
			throw new SmartyException("The SmartyStreets US Autocomplete service is not reachable from this build; no suggestions for \"" + lookup.Prefix + "\".");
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
