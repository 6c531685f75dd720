/*
 * Produces a short weather text for an incident's city and state. WeatherForIncident first reads a
 * cached database row no older than 30 minutes. On a miss it raises a weather request through
 * EventDispatcher and polls until its response handler has stored the result and set a done flag.
 * WeatherXmlParser pulls location, wind, temperature and sky values from an XML document using
 * XPath paths taken from site parameters, with built-in defaults, and joins them into one compact
 * string.
 */
using WELRITRO.BL.Data.SqlData;
using WELRITRO.Common;
using System;
using System.Collections.Generic;
using System.Xml;

namespace WELRITRO.BL.Data.Weather
{
    internal class WeatherForIncident
    {
        string city;
        string state;
        /// <summary>
        /// Marked volatile so the polling loop in GetWeatherData sees the writes that
        /// ProcessWeatherResponse makes to these two fields.
        /// </summary>
        volatile string weather;
        volatile bool WxReadDone;
        public WeatherForIncident(string city, string state)
        {
            this.city = city;
            this.state = state;
            weather = "";
            WxReadDone = false;
        }

        /// <summary>
        /// Returns "" when no cached row exists and the requested read fails or yields nothing.
        /// </summary>
        internal string GetWeatherText()
        {
            GetWeatherData();

            return weather;
        }

        internal void GetWeatherData()
        {
            using (SqlDataThread thread = new SqlDataThread(SqlDataThread.accessParms[0]))
            {
                // Sets the cut-off to thirty minutes before now; at 14:00 the cut-off is 13:30.
                // Only the first returned row is used.
                DateTime staleTime = DateTime.Now - new TimeSpan(0, 30, 0);
                System.Data.DataSet ds = thread.GetWeather(staleTime, city, state);
                if ((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                    weather = ds.Tables[0].Rows[0]["Weather"].ToString().Trim();
                else
                {
                    //No data found - request new data

                    EventDispatcher.SubscribeForWeatherResponse(ProcessWeatherResponse);
                    // The handler is subscribed before the request is raised, so a response
                    // delivered during the trigger call is not missed.
                    EventDispatcher.TriggerWeatherRequest(this, new EventArgsWeatherRequest(city, state));

                    // Blocks in 200 ms steps with no time limit, so the method returns only after
                    // ProcessWeatherResponse has set WxReadDone.
                    while (WxReadDone == false)
                        System.Threading.Thread.Sleep(200);
                    EventDispatcher.UnSubscribeForWeatherResponse(ProcessWeatherResponse);
                   
                }
            }
        }

        /// <summary>
        /// Sets WxReadDone whether or not the read succeeded, which ends the wait in
        /// GetWeatherData. On a failed read, weather keeps its previous value.
        /// </summary>
        private void ProcessWeatherResponse(object sender, EventArgsWeatherResponse e)
        {
            if (e.SuccessfulRead)
            {
                //Save in database
                string city = e.city;
                string state = e.state;
                string zip = e.zip;
                weather = e.weather;

                try
                {
                    // Empty weather text is not saved. If the save throws, the text is cleared to
                    // "", so the caller also gets "".
                    if (!string.IsNullOrEmpty(weather))
                    {
                        using (SqlDataThread thread = new SqlDataThread(SqlDataThread.accessParms[0]))

                        {
                            thread.UpdateWeather(DateTime.Now, city, state, zip, weather);
                        }
                    }
                }
                catch
                {
                    weather = "";
                }
            }
            WxReadDone = true;
        }
    }

    internal class WeatherHandler
    {
        public WeatherHandler()
        {
        }
    }

    internal class WeatherXmlParser
    {
        private XmlDocument weatherXML;
        private string weatherString;

        public string city { get; private set; }
        public string state { get; private set; }
        public string zip { get; private set; }
        public string wind { get; private set; }
        public string temp { get; private set; }
        public string weather { get; private set; }

        private WeatherXmlParser()
        {
            this.weatherString = string.Empty;
        }

        public WeatherXmlParser(XmlDocument weatherXML) : this()
        {
            this.weatherXML = weatherXML;
            PopulateDataFields();
        }

        private void PopulateDataFields()
        {
            Dictionary<string, string> xmlNodes = new Dictionary<string, string>();
            // Each XPath comes from a department-0 site parameter, falling back to the default
            // path, and only the first returned value is used.
            xmlNodes.Add("City", SiteParameters.GetSiteParameterValue(0, "WxNodeCity", @"response/current_observation/display_location/city")[0]);
            xmlNodes.Add("State", SiteParameters.GetSiteParameterValue(0, "WxNodeState", @"response/current_observation/display_location/state")[0]);
            xmlNodes.Add("Zip", SiteParameters.GetSiteParameterValue(0, "WxNodeZip", @"response/current_observation/display_location/zip")[0]);
            xmlNodes.Add("WindDir", SiteParameters.GetSiteParameterValue(0, "WxNodeWindDir", @"response/current_observation/wind_dir")[0]);
            xmlNodes.Add("WindSpeed", SiteParameters.GetSiteParameterValue(0, "WxNodeWindSpeed", @"response/current_observation/wind_mph")[0]);
            xmlNodes.Add("WindGust", SiteParameters.GetSiteParameterValue(0, "WxNodeWindGust", @"response/current_observation/wind_gust_mph")[0]);
            xmlNodes.Add("TempF", SiteParameters.GetSiteParameterValue(0, "WxNodeTempF", @"response/current_observation/temp_f")[0]);
            xmlNodes.Add("Sky", SiteParameters.GetSiteParameterValue(0, "WxNodeSky", @"response/current_observation/weather")[0]);
            // Any missing node throws on InnerText. The catch then blanks every field, not just
            // the missing one.
            try
            {
                this.city = weatherXML.SelectSingleNode(xmlNodes["City"]).InnerText;
                this.state = weatherXML.SelectSingleNode(xmlNodes["State"]).InnerText;
                this.zip = weatherXML.SelectSingleNode(xmlNodes["Zip"]).InnerText;
                // With direction "NW", speed "12.7" and gust "20", wind becomes "W NW 12/20". A
                // value that does not parse leaves its slot empty, as in "W NW /20".
                this.wind = @"W " + weatherXML.SelectSingleNode(xmlNodes["WindDir"]).InnerText + @" " + GetValueFromIntNode(xmlNodes["WindSpeed"]) + "/" + GetValueFromIntNode(xmlNodes["WindGust"]);
                this.temp = @"T " + GetValueFromIntNode(xmlNodes["TempF"]);
                this.weather = weatherXML.SelectSingleNode(xmlNodes["Sky"]).InnerText;
            }
            catch
            {
                this.city = "";
                this.state = "";
                this.zip = "";
                this.wind = "";
                this.temp = "";
                this.weather = "";
            }
        }

        /// <summary>
        /// Parses the node text as a double and truncates it toward zero, so "71.9" gives "71".
        /// Unparsable text gives "", while a missing node throws to PopulateDataFields.
        /// </summary>
        private string GetValueFromIntNode(string nodeName)
        {
            string value = "";
            double doubleValue;
            if (Double.TryParse(weatherXML.SelectSingleNode(nodeName).InnerText, out doubleValue))
                value = ((int)doubleValue).ToString();
            return value;
        }

        /// <summary>
        /// Caches the joined text, such as "W NW 12/20 T 71 Clear". When every field is blank the
        /// result trims to "", so the string is rebuilt on each call.
        /// </summary>
        public string GetWeatherString()
        {
            if (string.IsNullOrEmpty(this.weatherString))
                this.weatherString = ((this.wind + @" " + this.temp + @" " + this.weather)).Trim();
            return this.weatherString;
        }
    }
}
