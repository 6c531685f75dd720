/*
 * Runs a background worker thread that serves autocomplete and address-validation requests
 * arriving as dispatcher events, and offers synchronous reverse-geocoding and points-of-interest
 * lookups. The event handlers only place a request into a single-slot field and raise a flag. The
 * worker loop consumes these requests, pausing 250 ms between passes, until AutoCompleteThreadDone
 * is set. The lookup methods build URLs from site parameters, fetch the response, publish it as
 * indented JSON through a debug event, and return either parsed fields or the raw text.
 */
using WELRITRO.BL.Data;
using GMap.NET;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Threading;

namespace WELRITRO.BL.Data.Mapping
{
    public class MappingDataThreadManagement
    {
        private Thread AutoCompleteThread;
        /// <summary>
        /// Setting this to true ends the worker loop after its current pass. The worker then
        /// unsubscribes both handlers from the dispatcher.
        /// </summary>
        public bool AutoCompleteThreadDone = false;

        /// <summary>
        /// Holds the single pending autocomplete request. A null value means the slot is free to
        /// accept a new event.
        /// </summary>
        private AutoCompleteEventArgs inputHints;
        private bool mustValidateAddress;
        private AddressValidateEventArgs addressToValidate;

        private bool mustCallAutoComplete;
        private MappingAutoCompleteHandler acHandler;

        /// <summary>
        /// Each read queries site parameter 0 again and takes the first value returned. The third
        /// argument is the value used when the parameter is not configured.
        /// </summary>
        public static string HereAppId { get { return SiteParameters.GetSiteParameterValue(0, "HereAppId", "YOUR_HERE_APP_ID")[0]; } }
        public static string HereAppCode { get { return SiteParameters.GetSiteParameterValue(0, "HereAppCode", "YOUR_HERE_APP_CODE")[0]; } }
        public static string HereApiKey { get { return SiteParameters.GetSiteParameterValue(0, "HereApiKey", "YOUR_HERE_API_KEY")[0]; } }

        public static string SmartyStreetsAuthId { get { return SiteParameters.GetSiteParameterValue(0, "SmartyStreetsAuthId", "YOUR_SMARTYSTREETS_AUTH_ID")[0]; } }
        public static string SmartyStreetsAuthToken { get { return SiteParameters.GetSiteParameterValue(0, "SmartyStreetsAuthToken", "YOUR_SMARTYSTREETS_AUTH_TOKEN")[0]; } }

        public MappingDataThreadManagement()
        {
            // The worker creates acHandler itself at startup, so the handler is built and used
            // only on this thread.
            AutoCompleteThread = new Thread(manageAutoCompleteThread);
            AutoCompleteThread.Name = "AutoComplete Thread";
            // As a background thread, it does not keep the process alive on shutdown.
            AutoCompleteThread.IsBackground = true;
            AutoCompleteThread.Start();
            EventDispatcher.SubscribeForValidateAddress(ValidateAddress);
            EventDispatcher.SubscribeForAutoComplete(CallAutoComplete);
        }

        private void manageAutoCompleteThread()
        {
            acHandler = new MappingAutoCompleteHandler();

            while (!AutoCompleteThreadDone)
            {
                if (mustCallAutoComplete)
                {
                    // The flag is cleared before the call but the slot only after it. Events
                    // arriving during the call therefore find inputHints non-null and are ignored.
                    mustCallAutoComplete = false;
                    acHandler.CallAutoComplete(inputHints);
                    inputHints = null;
                }
                if (mustValidateAddress)
                {
                    mustValidateAddress = false;
                    {
                        // Validation runs twice per request: first through acHandler, then, after
                        // a 100 ms pause, through AddressValidationHandler. Each answer is passed
                        // to FillGoogleGeocode.
                        AddressValidatedEventArgs answer = acHandler.ValidateAddress(addressToValidate);
                        acHandler.FillGoogleGeocode(answer);
                        System.Threading.Thread.Sleep(100);
                    }
                    {
                        AddressValidatedEventArgs answer = new AddressValidationHandler().ValidateAddress(addressToValidate);
                        acHandler.FillGoogleGeocode(answer);
                    }
                    addressToValidate = null;
                }
                System.Threading.Thread.Sleep(250);
            }
            // Unsubscribing happens on the worker thread, only after the loop has exited.
            EventDispatcher.UnsubscribeForValidateAddress(ValidateAddress);
            EventDispatcher.UnsubscribeForAutoComplete(CallAutoComplete);

        }

        private void CallAutoComplete(object sender, AutoCompleteEventArgs e)
        {
            // A request is accepted only when no earlier one is pending. Otherwise the event is
            // dropped, not queued.
            if (inputHints == null)
            {
                inputHints = e;
                mustCallAutoComplete = true;
            }
        }

        private void ValidateAddress(object sender, AddressValidateEventArgs e)
        {
            if (addressToValidate == null)
            {
                addressToValidate = e;
                mustValidateAddress = true;
            }
        }

        public ReverseGeoCodeEventArgs ReverseGeocode(PointLatLng p)
        {
            string apikey = HereApiKey;
            // The point is formatted as "lat,lng", e.g. 40.5 and -74.25 give "40.5,-74.25", and
            // URL-encoded below.
            string at = string.Format("{0},{1}", p.Lat, p.Lng);

            // The base URL comes from a site parameter with a default, and the request path and
            // query are appended to it.
            string ARCHUrl = string.Format(SiteParameters.GetSiteParameterValue(0, "HereRevGeocodeUrl", "https://revgeocode.search.hereapi.com")[0] + "/v1/revgeocode?at={0}&lang=en-US&apiKey={1}",
                                          WebUtility.UrlEncode(at), WebUtility.UrlEncode(apikey));
            string webResults = WelritroWebResults.GetWebResults(ARCHUrl, new WebProxy());

            if (!string.IsNullOrEmpty(webResults))
            {
                try
                {
                    JObject jsonResults = JObject.Parse(webResults);
                    // Re-serializing the parsed object yields an indented copy of the response,
                    // used only for the debug event.
                    string jsonFormatted = JToken.Parse(JsonConvert.SerializeObject(jsonResults)).ToString(Formatting.Indented);
                    EventDispatcher.TriggerMappingHintDebugMessage(this, new MappingHintDebugInformationEventArgs(jsonFormatted));
                    // All fields come from the first item of the response. If the response has no
                    // items, the double casts of missing position tokens throw, and the catch
                    // below leads to a null return.
                    ReverseGeoCodeEventArgs answer = new ReverseGeoCodeEventArgs()
                    {
                        input = p,
                        line1 = (string)jsonResults.SelectToken("items[0].address.label"),
                        city = (string)jsonResults.SelectToken("items[0].address.city"),
                        state = (string)jsonResults.SelectToken("items[0].address.state"),
                        zip = (string)jsonResults.SelectToken("items[0].address.postalCode"),
                        county = (string)jsonResults.SelectToken("items[0].address.county"),
                        latitude = (double)jsonResults.SelectToken("items[0].position.lat"),
                        longitude = (double)jsonResults.SelectToken("items[0].position.lng"),
                        googleLatitude = (double)jsonResults.SelectToken("items[0].position.lat"),
                        googleLongitude = (double)jsonResults.SelectToken("items[0].position.lng"),
                        RelevanceLevel = (string)jsonResults.SelectToken("items[0].resultType")
                    };

                    if (answer.zip != null)
                    {
                        // Keeps only the part before a hyphen, e.g. "12345-6789" becomes "12345".
                        answer.zip = answer.zip.Split('-')[0];
                    }

                    String housenumber = (string)jsonResults.SelectToken("items[0].address.houseNumber");
                    String street = (string)jsonResults.SelectToken("items[0].address.street");

                    // The label set above is overwritten here. For example, house number "12" and
                    // street "Main St" give "12 Main St". Without a house number, the street alone
                    // is used, which may be null.
                    if (!string.IsNullOrEmpty(housenumber))
                    {
                        answer.line1 = housenumber + " " + street;
                    }
                    else
                    {
                        answer.line1 = street;
                    }

                    return answer;


                }
                catch (Exception)
                {
                }               
            }

            // Reached when the response is empty or when parsing or conversion failed.
            return null;

        }

        /// <summary>
        /// Authenticates with the app id and app code pair rather than the API key used by
        /// ReverseGeocode.
        /// </summary>
        internal string GetPointsOfInterest(PointLatLng p, string text)
        {
            string app_id = HereAppId;
            string app_code = HereAppCode;
            string at = string.Format("{0},{1}", p.Lat, p.Lng);
            string q = string.Format("{0}", text);

            string POIUrl = string.Format(SiteParameters.GetSiteParameterValue(0, "HerePlacesUrl", "https://places.api.here.com")[0] + "/places/v1/discover/search?app_id={0}&app_code={1}&at={2}&q={3}",
                                          WebUtility.UrlEncode(app_id), WebUtility.UrlEncode(app_code), WebUtility.UrlEncode(at), WebUtility.UrlEncode(q));
            string webResults = WelritroWebResults.GetWebResults(POIUrl, new WebProxy());

            if (!string.IsNullOrEmpty(webResults))
            {
                // There is no try block here, so a response that is not a JSON object makes
                // JObject.Parse throw to the caller.
                JObject jsonResults = JObject.Parse(webResults);
                string jsonFormatted = JToken.Parse(JsonConvert.SerializeObject(jsonResults)).ToString(Formatting.Indented);
                EventDispatcher.TriggerMappingHintDebugMessage(this, new MappingHintDebugInformationEventArgs(jsonFormatted));

                return jsonFormatted;
            }

            // An empty string signals that no response was received.
            return "";
        }
    }
}
