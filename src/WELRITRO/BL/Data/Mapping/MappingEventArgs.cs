using System;
using System.Collections.Generic;
using GMap.NET;
using Newtonsoft.Json.Linq;
using SmartyStreets.USAutocompleteApi;

namespace WELRITRO.BL.Data.Mapping
{
    /// <summary>
    /// Text typed into an address box, with the states to prefer, for the autocomplete worker.
    /// </summary>
    public class AutoCompleteEventArgs : EventArgs
    {
        public string Text { get; set; }
        public string Prefer { get; set; }
    }

    /// <summary>
    /// The formatted suggestions for the last text sent, with the server's own suggestion array in
    /// the same order.
    /// </summary>
    public class AutoCompleteHintsEventArgs : EventArgs
    {
        public string lastInputHint { get; set; }
        public List<string> suggestions { get; set; }
        public JArray serverHints { get; set; }

        public AutoCompleteHintsEventArgs(string lastInputHint, List<string> suggestions, JArray serverHints)
        {
            this.lastInputHint = lastInputHint;
            this.suggestions = suggestions;
            this.serverHints = serverHints;
        }
    }

    public class AutoCompleteFullHintsEventArgs : EventArgs
    {
        public JObject fullResponse { get; set; }

        public AutoCompleteFullHintsEventArgs(JObject fullResponse)
        {
            this.fullResponse = fullResponse;
        }
    }

    /// <summary>
    /// A validated address: the input, the candidate found for it and, when geocoding succeeded,
    /// its coordinates.
    /// </summary>
    public class AddressValidatedEventArgs : EventArgs
    {
        public string input { get; set; }
        public string line1 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public Suggestion candidate { get; set; }
        public double googleLatitude { get; set; }
        public double googleLongitude { get; set; }
    }

    public class MapCommandsEventArgs : EventArgs
    {
    }

    public class MappingHintDebugInformationEventArgs : EventArgs
    {
        public string message { get; set; }

        public MappingHintDebugInformationEventArgs(string message)
        {
            this.message = message;
        }
    }

    public class ReverseGeoCodeEventArgs : EventArgs
    {
        public PointLatLng input { get; set; }
        public string line1 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string county { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public double googleLatitude { get; set; }
        public double googleLongitude { get; set; }
        public string RelevanceLevel { get; set; }
    }
}
