// Stand-in for GMap.NET (no registry serves it here): only the members this project calls.
// Google's geocoder cannot be reached from this build, so GetPoint answers from the addresses of
// stubs/WebServices/Addresses.txt (linked in as a resource), a plain stand-in for the geocoder.
using System.Linq;
using System.Text.RegularExpressions;
using WebServicesStandIn;

namespace GMap.NET
{
	public enum AccessMode { ServerAndCache }

	/// <summary>The outcome of a geocoder request.</summary>
	public enum GeoCoderStatusCode
	{
		/// <summary>No request has answered yet.</summary>
		Unknow,
		/// <summary>A point was found.</summary>
		G_GEO_SUCCESS,
		/// <summary>No point matches the address.</summary>
		G_GEO_UNKNOWN_ADDRESS,
	}

	/// <summary>A position in degrees of latitude and longitude.</summary>
	public struct PointLatLng
	{
		public PointLatLng(double lat, double lng) : this()
		{
			Lat = lat;
			Lng = lng;
		}

		public double Lat { get; set; }
		public double Lng { get; set; }

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{Lat={0}, Lng={1}}}", Lat, Lng);
		}
	}
}

namespace GMap.NET.MapProviders
{
	public static class GMapProviders
	{
		public static readonly GoogleMapProvider GoogleMap = new GoogleMapProvider();
	}

	public class GoogleMapProvider
	{
		internal GoogleMapProvider()
		{
		}

		/// <summary>
		/// Geocodes keywords (an address such as "100 N Charles St, Baltimore MD"): the position of
		/// the first address of the data whose house number, street and city begin the keywords, with
		/// G_GEO_SUCCESS; null with G_GEO_UNKNOWN_ADDRESS when none does. A '#' unit up to the next
		/// comma is left out, so an apartment gives its building.
		/// </summary>
		public PointLatLng? GetPoint(string keywords, out GeoCoderStatusCode status)
		{
			string words = Addresses.Words(Regex.Replace(keywords ?? "", "#[^,]*", " ")) + " ";
			Address found = Addresses.All.FirstOrDefault(a => words.StartsWith(Addresses.Words(a.Line + " " + a.City) + " "));
			status = found == null ? GeoCoderStatusCode.G_GEO_UNKNOWN_ADDRESS : GeoCoderStatusCode.G_GEO_SUCCESS;
			return found == null ? (PointLatLng?)null : new PointLatLng(found.Lat, found.Lng);
		}
	}
}
