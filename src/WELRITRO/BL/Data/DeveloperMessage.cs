using System;
using System.Collections.Generic;

namespace WELRITRO.BL.Data
{
	public class DeveloperMessage
	{
		public static string AssemblyTitle
		{
			get;
			private set;
		}

		public static string AssemblyProduct
		{
			get;
			private set;
		}

		public static string AssemblyVersion
		{
			get;
			private set;
		}

		/// <summary>
		/// This sets the values of the properties contained in DeveloperMessage. It is what gives us
		/// access to the information.
		/// </summary>
		/// <param name="title"></param>
		/// <param name="product"></param>
		/// <param name="version"></param>
		public static void SetProgramInfo(string title, string product, string version)
		{
			AssemblyTitle = title;
			AssemblyProduct = product;
			AssemblyVersion = version;

			// subscribe to the event that we need
			Common.EventDispatcher.SubscribeESOFailed(new EventHandler<Common.EventArgsESOFailed>(esoFailed));
		}

		/// <summary>
		/// Creates a message and logs it
		/// </summary>
		/// <param name="from"></param>
		/// <param name="msg"></param>
        public static void Create(string from, int fdNum, string msg)
        {
            string subj = "Message from " + from;

            string body = "About " + AssemblyTitle + "\n";
            body += AssemblyProduct + "\n";
            body += "Version " + AssemblyVersion + "\n";
            body += "\n" + msg;

            // get the recipient of this message
            List<string> Toaddr = SiteParameters.GetSiteParameterValue(0, "DeveloperMail", "support@dispatch-support.example");
            // The default address is used when the site parameter DeveloperMail is not set. Site 0
            // is used for the lookup whatever fdNum is.
            EmailThreadManagement.CreateMessage(fdNum, SiteParameters.GetFDAcronym(fdNum) + ":" + subj, body, Toaddr, false, null);

            SqlData.ErrorLogs entry = new SqlData.ErrorLogs(fdNum, DateTime.Now, "Created message from " + from, msg);
            entry.Store();
        }

		/// <summary>
		/// Creates a message pertaining to development and logs it
		/// </summary>
		/// <param name="from"></param>
		/// <param name="fdNum"></param>
		/// <param name="msg"></param>
		public static void CreateDevMsg(string from, int fdNum, string msg)
		{
			string subj = "Message to developers from " + from;

			string body = "About " + AssemblyTitle + "\n";
			body += AssemblyProduct + "\n";
			body += "Version " + AssemblyVersion + "\n";
			body += "\n" + msg;

			// get the recipient of this message
			List<string> Toaddr = SiteParameters.GetSiteParameterValue(0, "DeveloperMail", "support@dispatch-support.example");
			EmailThreadManagement.CreateMessage(fdNum, SiteParameters.GetFDAcronym(fdNum) + ":" + subj, body, Toaddr, false, null);

			SqlData.ErrorLogs entry = new SqlData.ErrorLogs(fdNum, DateTime.Now, "Created dev. message from " + from, msg);
			entry.Store();
		}

		/// <summary>
		/// Event Handler that occurs when Event dispatcher determines something failed for a ESO Action
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public static void esoFailed(object sender, Common.EventArgsESOFailed e)
		{
			// Gathered at the time of failure so that the mail shows the machine's state.
			string memoryInfo = MemoryRequirements.GetMemoryInformation();

			string mailbody = Environment.MachineName + "\n"
				+ memoryInfo + "\n"
				+ e.mailText;

			// Write the failure text to the trace output
			System.Diagnostics.Trace.WriteLine(e.mailText);

			// Sent with fdNum 0, so the subject carries the acronym for site 0.
			DeveloperMessage.Create("Message from " + Environment.MachineName, 0, mailbody);
		}
	}
}
