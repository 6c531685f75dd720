// Plain stand-in data for the outside web services (AccuWeather, SmartyStreets, HERE, Google's geocoder):
// the addresses and readings of Addresses.txt, embedded as the resource "Addresses.txt". The one file is
// also linked into stubs/OutsideLibraries, whose SmartyStreets SDK and GMap.NET stand-ins answer from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WebServicesStandIn
{
	/// <summary>An address of the data, with the place found there.</summary>
	internal class Address
	{
		public string House, Street, City, State, Zip, Place, Kind;
		public double Lat, Lng;

		public string Line { get { return House + " " + Street; } }

		/// <summary>Metres from lat, lng to this address.</summary>
		public double Distance(double lat, double lng)
		{
			double r = Math.PI / 180, dLat = (Lat - lat) * r, dLng = (Lng - lng) * r;
			double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat * r) * Math.Cos(Lat * r) * Math.Pow(Math.Sin(dLng / 2), 2);
			return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
		}
	}

	internal static class Addresses
	{
		public static readonly List<Address> All = new List<Address>();
		/// <summary>The current-conditions reading of each ZIP: wind direction, speed, gust, temperature, conditions.</summary>
		public static readonly Dictionary<string, string[]> Readings = new Dictionary<string, string[]>();

		static Addresses()
		{
			using (var reader = new StreamReader(typeof(Addresses).Assembly.GetManifestResourceStream("Addresses.txt")))
			{
				for (string line; (line = reader.ReadLine()) != null; )
				{
					string[] f = line.Split('|');
					if (f[0] == "A")
						All.Add(new Address { House = f[1], Street = f[2], City = f[3], State = f[4], Zip = f[5], Lat = Number(f[6]), Lng = Number(f[7]), Place = f[8], Kind = f[9] });
					else if (f[0] == "W")
						Readings[f[1]] = f.Skip(2).ToArray();
				}
			}
		}

		public static double Number(string text)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>The words of text in lower case, commas taken as spaces, one space between them.</summary>
		public static string Words(string text)
		{
			return string.Join(" ", (text ?? "").ToLowerInvariant().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>The addresses whose "house street, city, state ZIP" begins with the words of text.</summary>
		public static IEnumerable<Address> Matching(string text)
		{
			string words = Words(text);
			return All.Where(a => Words(a.Line + " " + a.City + " " + a.State + " " + a.Zip).StartsWith(words));
		}
	}
}
