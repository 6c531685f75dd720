using System;
using System.Collections.Generic;

namespace WELRITRO.Common
{
	/// <summary>
	/// Progress of the SQL updater for the splash screen. Each constructor is one kind of report,
	/// told apart by which fields are set:
	/// start (items is not null): the databases being updated and the number of steps each runs;
	/// a database finished (items and text are null): itemNumber;
	/// a step's progress text (text is not null): itemNumber, workElement and text.
	/// </summary>
	public class SplashScreenUpdaterEventArgs : EventArgs
	{
		public List<TalmeVel.SqlUpdaterThreadData> items;
		public int workItemCount;
		public int itemNumber;
		public int workElement;
		public string text;

		public SplashScreenUpdaterEventArgs(List<TalmeVel.SqlUpdaterThreadData> items, int workItemCount)
		{
			this.items = items;
			this.workItemCount = workItemCount;
		}

		public SplashScreenUpdaterEventArgs(int itemNumber)
		{
			this.itemNumber = itemNumber;
		}

		public SplashScreenUpdaterEventArgs(int itemNumber, int workElement, string text)
		{
			this.itemNumber = itemNumber;
			this.workElement = workElement;
			this.text = text;
		}
	}

	public class EventArgsFdSpecificError : EventArgs
	{
		public int FdNum;
		public DateTime MessageTime;
		public string TriggerSource;
		public string MessageText;

		public EventArgsFdSpecificError(int fdNum, DateTime messageTime, string triggerSource, string messageText)
		{
			FdNum = fdNum;
			MessageTime = messageTime;
			TriggerSource = triggerSource;
			MessageText = messageText;
		}
	}

	public class EventArgsESOFailed : EventArgs
	{
		public string mailText;

		public EventArgsESOFailed(string mailText)
		{
			this.mailText = mailText;
		}
	}

	public class EventArgsPingStatusChanged : EventArgs
	{
		public bool pingStatusOK;

		public EventArgsPingStatusChanged(bool pingStatusOK)
		{
			this.pingStatusOK = pingStatusOK;
		}
	}

	public class EventArgsWeatherRequest : EventArgs
	{
		public string City;
		public string State;

		public EventArgsWeatherRequest(string city, string state)
		{
			City = city;
			State = state;
		}
	}

	/// <summary>
	/// The answer to an EventArgsWeatherRequest. When SuccessfulRead is false the other fields
	/// may be empty or only partly filled.
	/// </summary>
	public class EventArgsWeatherResponse : EventArgs
	{
		public bool SuccessfulRead;
		public string city;
		public string state;
		public string zip;
		public string weather;

		public EventArgsWeatherResponse(bool successfulRead, string city, string state, string zip, string weather)
		{
			SuccessfulRead = successfulRead;
			this.city = city;
			this.state = state;
			this.zip = zip;
			this.weather = weather;
		}
	}

	/// <summary>
	/// Listeners that hold the hint collections let go of them while ShouldDisconnect is true and
	/// take them up again when it is false.
	/// </summary>
	public class EventArgsHintFileConnection : EventArgs
	{
		public bool ShouldDisconnect;

		public EventArgsHintFileConnection()
		{
		}

		public EventArgsHintFileConnection(bool shouldDisconnect)
		{
			ShouldDisconnect = shouldDisconnect;
		}
	}

	/// <summary>
	/// A comment the program adds to a run by itself, or, for the remove event, the start of the
	/// automatic comments to take away (for example "Wx: ").
	/// </summary>
	public class AutomaticCommentEventArgs : EventArgs
	{
		public string comment;
		public DateTime time;

		public AutomaticCommentEventArgs(string comment, DateTime time, string userInitials)
		{
			this.comment = comment;
			this.time = time;
		}
	}

	/// <summary>
	/// A run's data was read again from the database; windows showing that run reread it.
	/// </summary>
	public class QuickUpdatesProcessed : EventArgs
	{
		public int fdNum;
		public int eventNumber;

		public QuickUpdatesProcessed(int fdNum, int eventNumber)
		{
			this.fdNum = fdNum;
			this.eventNumber = eventNumber;
		}
	}

	/// <summary>
	/// Creating a run on the database is being retried; tries counts the attempts so far.
	/// </summary>
	public class CreateCallEventArgs : EventArgs
	{
		public int tries;

		public CreateCallEventArgs(int tries)
		{
			this.tries = tries;
		}
	}

	/// <summary>
	/// A run that background updates must leave alone.
	/// </summary>
	public class IncidentToNotUpdateEventArgs : EventArgs
	{
		public int fdNum;
		public int eventNumber;

		public IncidentToNotUpdateEventArgs(int fdNum, int eventNumber)
		{
			this.fdNum = fdNum;
			this.eventNumber = eventNumber;
		}
	}

	/// <summary>
	/// Support agencies, utilities, police and helicopter names and times entered for a run.
	/// The number 1 fields are the 10-8 times and the number 2 fields the 10-23 times.
	/// </summary>
	public class RunSupportAgenciesUpdatedEventArgs : EventArgs
	{
		public string mabasAlarmNo;
		public string mabasBox;
		public string radioOperator;
		public DateTime fireOut;

		public string mutualAidTo;
		public string mutualAid1;
		public string mutualAid2;
		public string mutualAid3;
		public string mutualAid4;
		public string mutualAid5;
		public string mutualAid6;

		public string police;
		public DateTime police1;
		public DateTime police2;
		public string county;
		public DateTime county1;
		public DateTime county2;
		public string state;
		public DateTime state1;
		public DateTime state2;

		public string elec;
		public DateTime elec1;
		public DateTime elec2;
		public string gas;
		public DateTime gas1;
		public DateTime gas2;
		public string water;
		public DateTime water1;
		public DateTime water2;
		public string other;
		public DateTime other1;
		public DateTime other2;

		public string chaplain;
		public DateTime chaplain1;
		public DateTime chaplain2;

		public string helo1;
		public DateTime helo11;
		public DateTime helo12;
		public string helo2;
		public DateTime helo21;
		public DateTime helo22;
	}
}
