/*
 * Starts the program: each configured connection string becomes one department database entry, the
 * SQL updater brings those databases current behind a splash window, and the services that need
 * them start only afterwards. Main keeps a fixed order: read settings, show the splash, update,
 * start services, run the splash as the main window, then stop services. StartServices fills
 * static state on other classes, namely the ServerAccess list and the Emailer settings, and keeps
 * the two thread objects in this class's fields for StopServices.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Forms;
using TalmeVel;
using WELRITRO.BL.Data;
using WELRITRO.BL.Data.Mapping;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.BL.Data.Weather;

namespace WELRITRO
{
	public static class Program
	{
		private static EmailThreadManagement emailThread;
		private static MappingDataThreadManagement mappingThread;

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			DispatchPaths.DeterminePathType();

			List<SqlUpdaterThreadData> databases = ReadDepartmentDatabases();
			using (SplashScreen splash = new SplashScreen())
			{
				// The licence check ends the program with Application.Exit(), which raises this window's
				// FormClosing (Mono raises no FormClosed then).
				bool programEnded = false;
				// Attached before the updater runs, so an exit raised anywhere during the update
				// sets the flag.
				splash.FormClosing += (sender, e) => programEnded = true;
				splash.Show();
				SQLUpdater.PrepStaticItems(false);
				new SQLUpdater(databases).ExecuteUpdater();
				// Returning inside the using block disposes the splash; no service has started
				// yet.
				if (programEnded)
					return;

				StartServices(databases);
				splash.ShowOutcome(databases);
				// Returns only when the splash window closes; the services run for that whole
				// time.
				Application.Run(splash);
				StopServices();
			}
		}

		/// <summary>
		/// The department databases from the program's settings, one connection string each; the
		/// first is the primary.
		/// </summary>
		private static List<SqlUpdaterThreadData> ReadDepartmentDatabases()
		{
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			List<SqlUpdaterThreadData> databases = new List<SqlUpdaterThreadData>();

			// Settings order decides the numbering, and only the server, catalog and user ID are
			// taken from each string; SqlConnectionStringBuilder throws ArgumentException on a
			// malformed string before the splash exists.
			foreach (ConnectionStringSettings setting in ConfigurationManager.ConnectionStrings)
			{
				SqlConnectionStringBuilder department = new SqlConnectionStringBuilder(setting.ConnectionString);
				databases.Add(new SqlUpdaterThreadData()
				{
					itemNumber = databases.Count,
					isPrimary = databases.Count == 0,
					serverName = department.DataSource,
					serverCatalog = department.InitialCatalog,
					userID = department.UserID,
					thisVersion = version.ToString(3),
					majV = version.Major,
					minV = version.Minor
				});
			}
			return databases;
		}

		/// <summary>
		/// What runs once the databases are current: one ServerAccess per department (its index is
		/// the department number), error logging, weather, the program's details for developer
		/// mail, the mail settings from the primary's site parameters, and the mail and address
		/// threads.
		/// </summary>
		public static void StartServices(List<SqlUpdaterThreadData> databases)
		{
			// Added in list order, so accessParms index n matches itemNumber n as long as the list
			// was empty before.
			foreach (SqlUpdaterThreadData db in databases)
			{
				ServerAccess sa = new ServerAccess(db.serverName, db.serverCatalog, db.userID, "");
				sa.SetUpFactory();
				SqlDataThread.accessParms.Add(sa);
			}

			ErrorLogEventCatcher.KickStart();
			WxReader.StartUpTrigger();

			Assembly program = Assembly.GetExecutingAssembly();
			DeveloperMessage.SetProgramInfo(program.GetCustomAttribute<AssemblyTitleAttribute>()?.Title,
				program.GetCustomAttribute<AssemblyProductAttribute>()?.Product, program.GetName().Version.ToString());

			// Each value comes from department 0 with the given default; int.Parse and bool.Parse
			// throw FormatException on text they cannot read, such as "yes", though bool.Parse
			// takes "True" or "false" in any case.
			Emailer.EmailHost = Parameter("EmailHost", "");
			Emailer.EmailPort = int.Parse(Parameter("EmailPort", "587"));
			Emailer.UseSSL = bool.Parse(Parameter("useSSL", "true"));
			Emailer.EmailSender = Parameter("EmailSender", "");
			Emailer.EmailUsername = Parameter("EmailUsername", "");
			Emailer.EmailPassword = Parameter("EmailPassword", "");
			Emailer.EmailDomain = Parameter("EmailDomain", "");
			Emailer.UseCreds = bool.Parse(Parameter("UseCreds", "true"));
			Emailer.UseDefaultCredentials = bool.Parse(Parameter("UseDefaultCredentials", "false"));
			Emailer.MaximumAttempts = int.Parse(Parameter("MaxRetries", "5"));
			// Inverted: SendMessages "false" gives DontSendMail true.
			Emailer.DontSendMail = !bool.Parse(Parameter("SendMessages", "true"));
			// Enum.Parse is case-sensitive here and throws ArgumentException for a name that
			// matches no EmailerReturnReasons member.
			Emailer.ResponseArgumentOutOfRange = Response("ResponseArgumentOutOfRange");
			Emailer.ResponseArgumentNull = Response("ResponseArgumentNull");
			Emailer.ResponseObjectDisposed = Response("ResponseObjectDisposed");
			Emailer.ResponseInvalidOperation = Response("ResponseInvalidOperation");
			Emailer.ResponseInvalidCredential = Response("ResponseInvalidCredential");
			Emailer.ResponseAuthentication = Response("ResponseAuthentication");
			Emailer.ResponseSMTP1 = Response("ResponseSMTP1");
			Emailer.ResponseSMTP2 = Response("ResponseSMTP2");
			Emailer.ResponseSMTP3 = Response("ResponseSMTP3");
			Emailer.ResponseGeneral = Response("ResponseGeneral");

			emailThread = new EmailThreadManagement();
			mappingThread = new MappingDataThreadManagement();
		}

		/// <summary>
		/// Needs StartServices first, since only it assigns both fields; otherwise Stop meets a
		/// null emailThread. The mapping thread is only flagged done, not waited for.
		/// </summary>
		public static void StopServices()
		{
			emailThread.Stop();
			mappingThread.AutoCompleteThreadDone = true;
		}

		private static string Parameter(string name, string defaultValue)
		{
			// Uses the first element of the value found for department 0.
			return SiteParameters.GetSiteParameterValue(0, name, defaultValue)[0];
		}

		private static EmailerReturnReasons Response(string name)
		{
			return (EmailerReturnReasons)Enum.Parse(typeof(EmailerReturnReasons), Parameter(name, "EXCEPTION_UNRECOVERABLE"));
		}
	}
}
