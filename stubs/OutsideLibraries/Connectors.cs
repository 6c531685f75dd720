// Stand-in for the maker's connector assemblies that deliver notifications to outside services
// (ESSSsnpp, WelritroAzureConnector, WELRITROEmergencyReportingConnector, WelritroESOConnector),
// which no registry serves here: only the members this project calls. The services cannot be
// reached from this build, so nothing is sent: each connector keeps the messages handed to it in
// its public Queue, where they can be read back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ESSSsnpp
{
	/// <summary>One pager message (SNPP) for a list of pager numbers.</summary>
	public class snppMessageBlock
	{
		public snppMessageBlock(List<string> recipients, string subject, string body)
		{
			Recipients = recipients;
			Subject = subject;
			Body = body;
		}

		public List<string> Recipients { get; private set; }
		public string Subject { get; private set; }
		public string Body { get; private set; }
	}

	public static class SnppConnector
	{
		/// <summary>Every message handed over, in order. Nothing takes them off: nothing is sent.</summary>
		public static readonly ConcurrentQueue<snppMessageBlock> Queue = new ConcurrentQueue<snppMessageBlock>();

		public static void AddSnppMessageToQueue(snppMessageBlock message)
		{
			if (message == null) throw new ArgumentNullException("message");
			Queue.Enqueue(message);
		}
	}
}

namespace WelritroAzureConnector
{
	using WelritroAzureConnector.Models;

	public static class AzureConnector
	{
		/// <summary>Every message handed over, in order. Nothing takes them off: nothing is sent.</summary>
		public static readonly ConcurrentQueue<NotificationHubWrapper> Queue = new ConcurrentQueue<NotificationHubWrapper>();

		/// <summary>
		/// The notification tags of a run: the agency's own tag (its id) and, when a run type is given,
		/// "agencyId_runType", in the agencyId_name form of the vehicle and crew tags the caller adds.
		/// </summary>
		public static List<string> CreateTagList(string agencyId, string runType)
		{
			List<string> tags = new List<string>();
			if (string.IsNullOrWhiteSpace(agencyId)) return tags;
			tags.Add(agencyId.Trim());
			if (!string.IsNullOrWhiteSpace(runType))
			{
				tags.Add(string.Format("{0}_{1}", agencyId.Trim(), runType.Trim().Replace(' ', '_')));
			}
			return tags;
		}

		public static void AddApiMessageToQueue(NotificationHubWrapper message)
		{
			if (message == null) throw new ArgumentNullException("message");
			Queue.Enqueue(message);
		}
	}
}

namespace WelritroAzureConnector.Models
{
	public enum NotificationType
	{
		AidMessage,
	}

	public class LatLng
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class IncidentBasics
	{
		public string Address { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }
		public string AgencyName { get; set; }
		public string CallDescription { get; set; }
		public string CallStatus { get; set; }
		public string CallType { get; set; }
		public string IncidentNumber { get; set; }
		public DateTime TimeOfCall { get; set; }
		public string WeatherInfo { get; set; }
		public LatLng Coordinates { get; set; }
		public bool CallClosed { get; set; }
	}

	public class NotificationHubMessageContents
	{
		public List<string> Tags { get; set; }
		public NotificationType MessageType { get; set; }
		public string DepartmentID { get; set; }
		public string IncidentNumber { get; set; }
		public IncidentBasics RunInfo { get; set; }
	}

	public class NotificationHubMessage
	{
		public NotificationHubMessageContents data { get; set; }
	}

	public class NotificationHubWrapper
	{
		public List<string> Tags { get; set; }
		public NotificationHubMessage message { get; set; }
	}
}

namespace WELRITROEmergencyReportingConnector
{
	using WELRITROEmergencyReportingConnector.Models;

	public static class EmergencyReportingConnector
	{
		/// <summary>Every message handed over, in order. Nothing takes them off: nothing is sent.</summary>
		public static readonly ConcurrentQueue<EmergencyReportingWrapper> Queue = new ConcurrentQueue<EmergencyReportingWrapper>();

		public static void AddApiMessageToQueue(EmergencyReportingWrapper message)
		{
			if (message == null) throw new ArgumentNullException("message");
			Queue.Enqueue(message);
		}
	}
}

namespace WELRITROEmergencyReportingConnector.Models
{
	public enum NotificationType
	{
		AidMessage,
	}

	public class IncidentBasics
	{
		public string Address { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }
	}

	public class EmergencyReportingMessageContents
	{
		public int FdNum { get; set; }
		public string DepartmentID { get; set; }
		public string IncidentNumber { get; set; }
		public string PrimaryStation { get; set; }
		public string CallType { get; set; }
		public DateTime TimeOfCall { get; set; }
		public DateTime DispatchTime { get; set; }
		public bool ReportDispatchTime { get; set; }
		public NotificationType MessageType { get; set; }
		public IncidentBasics RunInfo { get; set; }
	}

	public class EmergencyReportingMessage
	{
		public EmergencyReportingMessageContents data { get; set; }
	}

	public class EmergencyReportingWrapper
	{
		public EmergencyReportingMessage message { get; set; }
	}
}

namespace WelritroESOConnector
{
	public class EsoAgencyInfo
	{
		public string agencyId { get; set; }
		public Guid agencyGuid { get; set; }
		public bool testMode { get; set; }
	}

	public class EsoCallInfo
	{
		public string IncidentNumber { get; set; }
		public DateTime IncidentTime { get; set; }
		public DateTime DispatchTime { get; set; }
		public string Address { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }
		public int TypeOfServiceRequested { get; set; }
	}
}
