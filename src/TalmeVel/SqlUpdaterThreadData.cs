using System.Data.SqlClient;

namespace TalmeVel
{
	/// <summary>
	/// The state of the SQL updater for one database. The program fills in the server, catalog,
	/// user, version and item number before the updater starts; the updater thread for that
	/// database fills in the rest as it walks through the steps.
	/// </summary>
	public class SqlUpdaterThreadData
	{
		public SqlConnection conn;
		/// <summary>
		/// The position of this database in the updater's list, as reported to the splash screen.
		/// </summary>
		public int itemNumber;
		/// <summary>
		/// The index of the step being run.
		/// </summary>
		public int workElement;
		public string textBoxPrefix = "";

		public string serverName = "";
		public string serverCatalog = "";
		/// <summary>
		/// "group" (any case) takes the login from the password manager, or integrated security.
		/// </summary>
		public string userID = "";
		public bool isPrimary;

		public bool Finished;
		public bool noDbaseConnection;
		/// <summary>
		/// Set when a step threw, so the version is not written and the next start runs the steps again.
		/// </summary>
		public bool stepFailed;
		public bool runningOldSoftware;
		/// <summary>
		/// The LatestSoftwareVersion read from the database's SiteParameters.
		/// </summary>
		public string mostRecentVersionUpdate = "";
		/// <summary>
		/// The version of this program, such as "5.2.0", with its major and minor numbers.
		/// </summary>
		public string thisVersion = "";
		public int majV;
		public int minV;
		/// <summary>
		/// A description of the version update made, or "" when none was made.
		/// </summary>
		public string updatePerformed = "";
	}
}
