/*
 * Provides a process-wide publish/subscribe hub for mapping and address work, with seven private
 * static events. Each event has its own Subscribe, Unsubscribe and raise method. Raising runs the
 * handlers synchronously on the caller's thread, and nothing happens when no handler is attached.
 * Because the class is static, a subscribed handler stays referenced until it is explicitly
 * unsubscribed, and so does the object it belongs to. MappingAutoCompleteHandler raises
 * AutoCompleteFullHints, AutoCompleteHints, AddressValidated and the debug message event.
 */
using System;

namespace WELRITRO.BL.Data.Mapping
{
    public static class EventDispatcher
    {
        /// <summary>
        /// The events are private, so outside code can reach them only through the paired methods
        /// below. Any code can still raise them, because the raise methods are public.
        /// </summary>
        private static event EventHandler<AutoCompleteEventArgs> subscribedForAutoComplete;
        private static event EventHandler<AutoCompleteHintsEventArgs> subscribedForAutoCompleteHints;
        private static event EventHandler<AutoCompleteFullHintsEventArgs> subscribedForAutoCompleteFullHints;
        private static event EventHandler<AddressValidateEventArgs> subscribedForAddressValidate;
        private static event EventHandler<AddressValidatedEventArgs> subscribedForAddressValidated;
        private static event EventHandler<MapCommandsEventArgs> subscribedGeoLocation;
        private static event EventHandler<MappingHintDebugInformationEventArgs> subscribedForMappingHintDebugMessages;
        /// <summary>
        /// The null-conditional Invoke makes this a no-op with zero subscribers. If one handler
        /// throws, the handlers after it are skipped and the exception reaches the caller.
        /// </summary>
        public static void TriggerMappingHintDebugMessage(object sender, MappingHintDebugInformationEventArgs e)
        {
            subscribedForMappingHintDebugMessages?.Invoke(sender, e);
        }
        public static void SubscribeForMappingHintDebugMessages(EventHandler<MappingHintDebugInformationEventArgs> fnDelegate)
        {
            subscribedForMappingHintDebugMessages += fnDelegate;
        }
        /// <summary>
        /// Removal matches by delegate equality. Removing a delegate that was never added changes
        /// nothing. A delegate added twice runs twice and must be removed twice.
        /// </summary>
        public static void UnsubscribeForMappingHintDebugMessages(EventHandler<MappingHintDebugInformationEventArgs> fnDelegate)
        {
            subscribedForMappingHintDebugMessages -= fnDelegate;
        }
        /// <summary>
        /// Only notifies subscribers; the validation work itself lives in
        /// MappingAutoCompleteHandler.ValidateAddress.
        /// </summary>
        public static void ValidateAddress(object sender, AddressValidateEventArgs e)
        {
            subscribedForAddressValidate?.Invoke(sender, e);
        }
        public static void SubscribeForValidateAddress(EventHandler<AddressValidateEventArgs> fnDelegate)
        {
            subscribedForAddressValidate += fnDelegate;
        }
        public static void UnsubscribeForValidateAddress(EventHandler<AddressValidateEventArgs> fnDelegate)
        {
            subscribedForAddressValidate -= fnDelegate;
        }
        /// <summary>
        /// MappingAutoCompleteHandler.FillGoogleGeocode raises this from its finally block, so
        /// subscribers hear about geocoding even when it failed.
        /// </summary>
        public static void AddressValidated(object sender, AddressValidatedEventArgs e)
        {
            subscribedForAddressValidated?.Invoke(sender, e);
        }
        public static void SubscribeForAddressValidated(EventHandler<AddressValidatedEventArgs> fnDelegate)
        {
            subscribedForAddressValidated += fnDelegate;
        }
        public static void UnsubscribeForAddressValidated(EventHandler<AddressValidatedEventArgs> fnDelegate)
        {
            subscribedForAddressValidated -= fnDelegate;
        }

        /// <summary>
        /// Behaves like the other raise methods: it does nothing when no handler is attached.
        /// </summary>
        public static void CallAutoComplete(object sender, AutoCompleteEventArgs e)
        {
            if (subscribedForAutoComplete != null)
            {
                subscribedForAutoComplete(sender, e);
            }
        }
        public static void SubscribeForAutoComplete(EventHandler<AutoCompleteEventArgs> fnDelegate)
        {
            subscribedForAutoComplete += fnDelegate;
        }
        public static void UnsubscribeForAutoComplete(EventHandler<AutoCompleteEventArgs> fnDelegate)
        {
            subscribedForAutoComplete -= fnDelegate;
        }

        /// <summary>
        /// GetAllAutocompleteData raises this only after it has raised AutoCompleteFullHints for
        /// the same response.
        /// </summary>
        public static void AutoCompleteHints(object sender, AutoCompleteHintsEventArgs e)
        {
            if (subscribedForAutoCompleteHints != null)
            {
                subscribedForAutoCompleteHints(sender, e);
            }
        }
        public static void SubscribeForAutoCompleteHints(EventHandler<AutoCompleteHintsEventArgs> fnDelegate)
        {
            subscribedForAutoCompleteHints += fnDelegate;
        }
        public static void UnsubscribeForAutoCompleteHints(EventHandler<AutoCompleteHintsEventArgs> fnDelegate)
        {
            subscribedForAutoCompleteHints -= fnDelegate;
        }

        /// <summary>
        /// The whole parsed response is passed through, so subscribers see every field the service
        /// returned, not only the formatted strings.
        /// </summary>
        public static void AutoCompleteFullHints(object sender, AutoCompleteFullHintsEventArgs e)
        {
            if (subscribedForAutoCompleteFullHints != null)
            {
                subscribedForAutoCompleteFullHints(sender, e);
            }
        }
        public static void SubscribeForAutoCompleteFullHints(EventHandler<AutoCompleteFullHintsEventArgs> fnDelegate)
        {
            subscribedForAutoCompleteFullHints += fnDelegate;
        }
        public static void UnsubscribeForAutoCompleteFullHints(EventHandler<AutoCompleteFullHintsEventArgs> fnDelegate)
        {
            subscribedForAutoCompleteFullHints -= fnDelegate;
        }

        /// <summary>
        /// This channel carries MapCommandsEventArgs and is separate from the address events above.
        /// </summary>
        public static void TriggerGeoLocation(object sender, MapCommandsEventArgs e)
        {
            subscribedGeoLocation?.Invoke(sender, e);
        }
        public static void SubscribeGeoLocation(EventHandler<MapCommandsEventArgs> fnDelegate)
        {
            subscribedGeoLocation += fnDelegate;
        }
        public static void UnSubscribeGeoLocation(EventHandler<MapCommandsEventArgs> fnDelegate)
        {
            subscribedGeoLocation -= fnDelegate;
        }
    }
}
