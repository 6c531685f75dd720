// Stand-in for GMap.NET (no registry serves it here): only the members this project calls.
// Google's geocoder cannot be reached from this build, so GetPoint always answers that no point
// was found and says why; the callers' own handling of that case runs.
namespace GMap.NET
{
	public enum AccessMode { ServerOnly, ServerAndCache, CacheOnly }

	/// <summary>The outcome of a geocoder request.</summary>
	public enum GeoCoderStatusCode
	{
		/// <summary>No request has answered yet.</summary>
		Unknow,
		/// <summary>A point was found.</summary>
		G_GEO_SUCCESS,
		/// <summary>The geocoding service could not be reached or failed; no point was found.</summary>
		G_GEO_SERVER_ERROR,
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
		/// Geocodes keywords (an address). The service is not reachable from this build, so the
		/// answer is always null with status G_GEO_SERVER_ERROR.
		/// </summary>
		public PointLatLng? GetPoint(string keywords, out GeoCoderStatusCode status)
		{
			status = GeoCoderStatusCode.G_GEO_SERVER_ERROR;
			return null;
		}
	}
}
