/*
 * Connects the app to the Smarty address service in two ways, and reports results mostly through
 * EventDispatcher. CallAutoComplete builds a lookup URL from the credentials in
 * MappingDataThreadManagement and the SmartyStreetsUrl site parameter. It then fetches JSON and
 * raises the full response, followed by formatted hint strings. ValidateAddress queries the SDK's
 * US autocomplete client and returns the first suggestion as AddressValidatedEventArgs, or null.
 * FillGoogleGeocode adds coordinates to that result through GMap.NET's Google provider, then
 * raises AddressValidated.
 */
using Newtonsoft.Json.Linq;
using SmartyStreets;
using SmartyStreets.USAutocompleteApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using GMap.NET;
using GMap.NET.MapProviders;
using System.IO;

namespace WELRITRO.BL.Data.Mapping
{
    /// <summary>
    /// Private setters mean only the constructors assign values, so other code cannot change an
    /// instance after it is built.
    /// </summary>
    public class WelritroPlaceMark
    {
        public string Address { get; private set; }
        public double Lat { get; private set; }
        public double Lng { get; private set; }
        // Needed for Newtonsoft
        private WelritroPlaceMark()
        {
        }
        public WelritroPlaceMark(string Address, double Lat, double Lng)
        {
            this.Address = Address;
            this.Lat = Lat;
            this.Lng = Lng;
        }
    }

    /// <summary>
    /// ValidateAddress uses street as the lookup prefix. It uses city and state as filters only
    /// when state is non-blank. fullAddress is copied through as the result's input.
    /// </summary>
    public class AddressValidateEventArgs : System.EventArgs
    {
        public string fullAddress { get; set; }
        public string street { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public AddressValidateEventArgs()
        {

        }
        /// <summary>
        /// For fullAddress "1 Main St, Springfield, IL", street "1 Main St", city "Springfield" and
        /// state "IL", this gives three lines: "1 Main St, Springfield, IL", "1 Main St" and
        /// "Springfield, IL". Null parts print as empty.
        /// </summary>
        public override string ToString()
        {
            return $"{fullAddress}\n{street}\n{city}, {state}";
        }
    }

    public class MappingAutoCompleteHandler
    {
        public MappingAutoCompleteHandler()
        {
        }
        /// <summary>
        /// A null or blank Text returns before any request. A null e throws here, because that
        /// check sits outside the try. Any later exception is swallowed, including network, parse
        /// and subscriber exceptions, so the caller simply gets no hints.
        /// </summary>
        public void CallAutoComplete(AutoCompleteEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Text)) return;
            try
            {
                var key_Id = MappingDataThreadManagement.SmartyStreetsAuthId;
                var token_Id = MappingDataThreadManagement.SmartyStreetsAuthToken;
                // Only the first value of the site parameter is used. With the default, the URL
                // starts with the default host, then "/lookup?auth-id=", the id, "&auth-token="
                // and the token.
                string api_Address = SiteParameters.GetSiteParameterValue(0, "SmartyStreetsUrl", "https://us-autocomplete-pro.api.smarty.com")[0] + $"/lookup?auth-id={key_Id}&auth-token={token_Id}";

                // Feed the search text.
                api_Address += "&search=" + WebUtility.UrlEncode(e.Text.Trim());
                // The ';' to ',' rewrite runs after the value has been appended. It changes only
                // e.Prefer for the caller, not this request. max_results=10 is added only when a
                // preference is given.
                if (!string.IsNullOrWhiteSpace(e.Prefer))
                {
                    api_Address += "&prefer_states=" + WebUtility.UrlEncode(e.Prefer.Trim());
                    e.Prefer = e.Prefer.Replace(';', ',');
                    api_Address += "&max_results=10";
                }

                // The untrimmed original text is passed on as the hint that subscribers receive.
                GetAllAutocompleteData(e.Text, api_Address);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Calls the server side suggestions api call.
        /// </summary>
        /// <param name="lastInputHint"></param>
        /// <param name="url"></param>
        
        private void GetAllAutocompleteData(string lastInputHint, string url)
        {
            WebProxy webProxy = new System.Net.WebProxy();
            string json = WelritroWebResults.GetWebResults(url, webProxy); 

            // A null or empty body raises no events.
            if (!string.IsNullOrEmpty(json))
            {
                // Malformed JSON or a missing "suggestions" key throws here, and CallAutoComplete
                // swallows it. Each suggestion is formatted by joining its fields. For example,
                // street_line "12 Oak St", empty secondary, "Springfield", "IL" and "62701" become
                // "12 Oak St , Springfield, IL  62701".
                JObject autocomplete_full_response = JObject.Parse(json);

                // "Smarty Streets" AutoComplete data processing:
                // Create list of autocomplete items for statebox
                List<string> suggestions = autocomplete_full_response["suggestions"]
                    .Select(t =>
                            (string)t["street_line"] + " " +
                            (string)t["secondary"] + ", " +
                            (string)t["city"] + ", " +
                            (string)t["state"] + "  " +
                            (string)t["zipcode"])
                    .ToList();

                // An empty list raises nothing. Otherwise the full response goes out first, then
                // the strings together with the raw suggestions array.
                if (suggestions.Count > 0)
                {
                    // Update server side JSON
                    EventDispatcher.AutoCompleteFullHints(this, new AutoCompleteFullHintsEventArgs(autocomplete_full_response));

                    var server_hints = (JArray)autocomplete_full_response["suggestions"];
                    EventDispatcher.AutoCompleteHints(this, new AutoCompleteHintsEventArgs(lastInputHint, suggestions, server_hints));
                }
            }
        }

        /// <summary>
        /// Validates given untrusted address.
        /// Returns the first candidate if any, otherwise null.
        /// </summary>
        /// <param name="e"></param>
        public AddressValidatedEventArgs ValidateAddress(AddressValidateEventArgs e)
        {
            // A new client is built on every call; nothing is cached between validations.
            var key_Id = MappingDataThreadManagement.SmartyStreetsAuthId;
            var token_Id = MappingDataThreadManagement.SmartyStreetsAuthToken;

            Client client = new ClientBuilder(key_Id, token_Id).BuildUsAutocompleteApiClient();
            Lookup lookup = new Lookup();

            // IMPORTANT: the Prefix field is REQUIRED.
            lookup.Prefix = e.street;

            // When the following fields (e.state != null) are populated
            // only valid results will be returned by the API call.
            if (!string.IsNullOrWhiteSpace(e.state))
            {
                // The city filter and prefer value use e.city even if it is blank. For
                // "Springfield" and "IL" the prefer value is "Springfield, IL". When state is
                // blank, city is ignored entirely.
                lookup.AddCityFilter(e.city);
                lookup.AddStateFilter(e.state);
                lookup.AddPrefer($"{e.city}, {e.state}");
            }
            // These three exception types are printed and swallowed, and the Result check below
            // then decides the outcome. Other exception types reach the caller.
            try
            {
                client.Send(lookup);
            }
            catch (SmartyStreets.SmartyException ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            catch (IOException ex2)
            {
                Console.WriteLine(ex2.StackTrace);
            }
            catch (WebException ex1)
            {
                Console.WriteLine(ex1.Message);
                Console.WriteLine(ex1.StackTrace);
            }

            Suggestion[] suggestions = lookup.Result;
            // No suggestion means null is returned and no debug message is raised.
            if (suggestions == null || suggestions.Length == 0) return null;

            // Only the first suggestion is used; its Text goes to the debug message subscribers.
            Suggestion suggestion = suggestions[0];
            EventDispatcher.TriggerMappingHintDebugMessage(this, new MappingHintDebugInformationEventArgs(suggestion.Text));
            Console.WriteLine("Address is valid. (There is at least one candidate)\n");

            // The Google coordinates are left unset here; FillGoogleGeocode fills them in
            // afterwards.
            AddressValidatedEventArgs data = new AddressValidatedEventArgs()
            {
                input = e.fullAddress,
                line1 = suggestion.StreetLine,
                city = suggestion.City,
                state = suggestion.State,
                candidate = suggestion
            };

            return data;
        }

        internal void FillGoogleGeocode(AddressValidatedEventArgs newArgs)
        {
            // A null argument or an input of exactly "" returns without raising AddressValidated.
            if (newArgs == null || newArgs.input == "") return;
            try
            {
                // For line1 " 12 Oak St ", city "Springfield" and state "IL", target becomes "12
                // Oak St,Springfield,IL". When line1 is null, the raw input is geocoded instead.
                string target = newArgs.line1 == null ? newArgs.input : (newArgs.line1.Trim() + "," + newArgs.city + "," + newArgs.state);
                PointLatLng? coord = null;
                GeoCoderStatusCode code = GeoCoderStatusCode.Unknow;
                coord = GMapProviders.GoogleMap.GetPoint(target, out code);

                // Coordinates are written only when the provider reports success; any other status
                // leaves them at their previous values.
                if (code == GeoCoderStatusCode.G_GEO_SUCCESS)
                {
                    newArgs.googleLatitude = coord.Value.Lat;
                    newArgs.googleLongitude = coord.Value.Lng;
                }
            }
            finally
            {
                // Because this sits in finally, subscribers are notified even when geocoding
                // throws. The exception still propagates after they run.
                EventDispatcher.AddressValidated(this, newArgs);
            }
        }
    }
}
