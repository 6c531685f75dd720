using System.Net;
using WELRITRO.BL.Data.Weather;

namespace WELRITRO.BL.Data.Mapping
{
    public static class WelritroWebResults
    {
        /// <summary>
        /// An HTTP GET of url through proxy; the body, or an empty string on any failure.
        /// </summary>
        public static string GetWebResults(string url, WebProxy proxy)
        {
            return WxReader.GetWebPage(url, proxy);
        }
    }
}
