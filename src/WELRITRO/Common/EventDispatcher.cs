using System;

namespace WELRITRO.Common
{
	/// <summary>
	/// Static hub through which parts of the program raise and receive events without references to
	/// each other. Each event has those of its Subscribe, UnSubscribe and Trigger methods that the
	/// program calls; the events are private, so outside code can only attach, detach or fire through
	/// these methods. Handlers run
	/// synchronously on the thread that triggers, in the order they subscribed, and stay attached
	/// until they are unsubscribed. Triggering with no subscribers does nothing.
	/// </summary>
	public static class EventDispatcher
	{
		private static event EventHandler<SplashScreenUpdaterEventArgs> subscribedForSplashScreenUpdater;
		private static event EventHandler<EventArgsFdSpecificError> subscribedForFdSpecificError;
		private static event EventHandler<EventArgsESOFailed> subscribedForESOFailed;
		private static event EventHandler<EventArgsPingStatusChanged> subscribedForPingStatusChanged;
		private static event EventHandler<EventArgsWeatherRequest> subscribedForWeatherRequests;
		private static event EventHandler<EventArgsWeatherResponse> subscribedForWeatherResponse;
		private static event EventHandler<EventArgsHintFileConnection> subscribedForHintFileConnection;
		private static event EventHandler<AutomaticCommentEventArgs> subscribedForAutomaticComments;
		private static event EventHandler<AutomaticCommentEventArgs> subscribedForRemoveAutomaticComments;
		private static event EventHandler<QuickUpdatesProcessed> subscribedForRunInformationMustRereadData;
		private static event EventHandler<QuickUpdatesProcessed> subscribedForRunSupportMustRereadData;
		private static event EventHandler<CreateCallEventArgs> subscribedForCreateCall;
		private static event EventHandler<IncidentToNotUpdateEventArgs> subscribedForIncidentsToNotUpdate;

		/// <summary>
		/// Progress of the SQL updater, raised from its worker threads; the splash screen subscribes.
		/// </summary>
		public static void TriggerSplashScreenUpdaterEvent(object sender, SplashScreenUpdaterEventArgs e)
		{
			subscribedForSplashScreenUpdater?.Invoke(sender, e);
		}
		public static void SubscribeSplashScreenUpdaterEvent(EventHandler<SplashScreenUpdaterEventArgs> fnDelegate)
		{
			subscribedForSplashScreenUpdater += fnDelegate;
		}
		public static void UnSubscribeSplashScreenUpdaterEvent(EventHandler<SplashScreenUpdaterEventArgs> fnDelegate)
		{
			subscribedForSplashScreenUpdater -= fnDelegate;
		}

		/// <summary>
		/// An error that belongs to one department; ErrorLogEventCatcher stores it in that department's log.
		/// </summary>
		public static void SubscribeFdSpecificError(EventHandler<EventArgsFdSpecificError> fnDelegate)
		{
			subscribedForFdSpecificError += fnDelegate;
		}

		/// <summary>
		/// Sending to ESO failed; DeveloperMessage mails the text to support.
		/// </summary>
		public static void SubscribeESOFailed(EventHandler<EventArgsESOFailed> fnDelegate)
		{
			subscribedForESOFailed += fnDelegate;
		}

		/// <summary>
		/// The network ping status changed; the mail and weather code stop going out while it is not OK.
		/// </summary>
		public static void SubscribePingStatusChanged(EventHandler<EventArgsPingStatusChanged> fnDelegate)
		{
			subscribedForPingStatusChanged += fnDelegate;
		}
		public static void UnSubscribePingStatusChanged(EventHandler<EventArgsPingStatusChanged> fnDelegate)
		{
			subscribedForPingStatusChanged -= fnDelegate;
		}

		/// <summary>
		/// A request for the weather at a city and state; WxReader answers it with a weather response.
		/// </summary>
		public static void TriggerWeatherRequest(object sender, EventArgsWeatherRequest e)
		{
			subscribedForWeatherRequests?.Invoke(sender, e);
		}
		public static void SubscribeForWeatherRequests(EventHandler<EventArgsWeatherRequest> fnDelegate)
		{
			subscribedForWeatherRequests += fnDelegate;
		}

		/// <summary>
		/// The answer to a weather request. It goes to every subscriber, not only the one that asked.
		/// </summary>
		public static void TriggerWeatherResponse(object sender, EventArgsWeatherResponse e)
		{
			subscribedForWeatherResponse?.Invoke(sender, e);
		}
		public static void SubscribeForWeatherResponse(EventHandler<EventArgsWeatherResponse> fnDelegate)
		{
			subscribedForWeatherResponse += fnDelegate;
		}
		public static void UnSubscribeForWeatherResponse(EventHandler<EventArgsWeatherResponse> fnDelegate)
		{
			subscribedForWeatherResponse -= fnDelegate;
		}

		/// <summary>
		/// The hint lists are about to be reloaded (ShouldDisconnect true) or have been reloaded (false).
		/// </summary>
		public static void TriggerHintFileConnection(object sender, EventArgsHintFileConnection e)
		{
			subscribedForHintFileConnection?.Invoke(sender, e);
		}

		/// <summary>
		/// A comment the program adds to a run by itself.
		/// </summary>
		public static void TriggerAutomaticComments(object sender, AutomaticCommentEventArgs e)
		{
			subscribedForAutomaticComments?.Invoke(sender, e);
		}

		/// <summary>
		/// Automatic comments starting with the given text are to be removed.
		/// </summary>
		public static void TriggerRemoveAutomaticComments(object sender, AutomaticCommentEventArgs e)
		{
			subscribedForRemoveAutomaticComments?.Invoke(sender, e);
		}

		/// <summary>
		/// A run was refreshed from the database; the run information shown for it must be read again.
		/// </summary>
		public static void TriggerRunInformationMustRereadDataEvent(object sender, QuickUpdatesProcessed e)
		{
			subscribedForRunInformationMustRereadData?.Invoke(sender, e);
		}

		/// <summary>
		/// A run was refreshed from the database; the run support shown for it must be read again.
		/// </summary>
		public static void TriggerRunSupportMustRereadDataEvent(object sender, QuickUpdatesProcessed e)
		{
			subscribedForRunSupportMustRereadData?.Invoke(sender, e);
		}

		/// <summary>
		/// Creating a run on the database is being tried again.
		/// </summary>
		public static void TriggerCreateCallEvent(object sender, CreateCallEventArgs e)
		{
			subscribedForCreateCall?.Invoke(sender, e);
		}

		/// <summary>
		/// A run that background updates must leave alone.
		/// </summary>
		public static void TriggerIncidentsToNotUpdate(object sender, IncidentToNotUpdateEventArgs e)
		{
			subscribedForIncidentsToNotUpdate?.Invoke(sender, e);
		}
	}
}
