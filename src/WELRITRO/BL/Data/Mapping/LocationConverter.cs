using System.Globalization;
using System.Text.RegularExpressions;
using GMap.NET;

namespace WELRITRO.BL.Data.Mapping
{
    public static class LocationConverter
    {
        private static readonly Regex coordinates = new Regex(@"^\s*([NS])?\s*(-?\d+(?:\.\d+)?)\s*[,\s]\s*([EW])?\s*(-?\d+(?:\.\d+)?)\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Reads a location written as coordinates, either as the subjects show them
        /// ("N41.5 W81.7") or as "41.5, -81.7". Null when the text is not a coordinate pair.
        /// </summary>
        public static PointLatLng? ConvertLocationToLatLong(string location)
        {
            Match m = coordinates.Match(location ?? "");
            if (!m.Success)
                return null;

            double lat = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            double lng = double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
            if (m.Groups[1].Value.ToUpper() == "S")
                lat = -lat;
            if (m.Groups[3].Value.ToUpper() == "W")
                lng = -lng;
            if (lat < -90 || lat > 90 || lng < -180 || lng > 180)
                return null;

            return new PointLatLng(lat, lng);
        }
    }
}
