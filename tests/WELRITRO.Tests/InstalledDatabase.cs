using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SqlServerStandIn;
using TalmeVel;
using WELRITRO.BL.Data.SqlData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELRITRO.Tests
{
	/// <summary>
	/// The SQL Server stand-in on a free port of this machine, with one department database that
	/// the program's installer has brought up to date.
	/// </summary>
	public sealed class InstalledDatabase : IDisposable
	{
		public const string Catalog = "WELRITRO";
		public const string User = "dispatch";
		public readonly string DataSource;
		public readonly string Version = typeof(Program).Assembly.GetName().Version.ToString(3);
		public readonly SqlUpdaterThreadData FirstRun;
		private readonly TdsServer server = new TdsServer(new SqlEngine());

		public InstalledDatabase()
		{
			server.Start(0);
			DataSource = "127.0.0.1," + server.Port;
			FirstRun = RunInstaller();
		}

		public string ConnectionString
		{
			get { return "Data Source=" + DataSource + ";Initial Catalog=" + Catalog + ";User ID=" + User + ";Password=x"; }
		}

		/// <summary>
		/// Runs the installer's steps from "Compare Version" on: the steps before it open the
		/// database and check the licence, which this database does not hold.
		/// </summary>
		public SqlUpdaterThreadData RunInstaller()
		{
			SQLUpdater.PrepStaticItems(false);
			SqlUpdaterThreadData db = new SqlUpdaterThreadData()
			{
				serverName = DataSource,
				serverCatalog = Catalog,
				userID = User,
				isPrimary = true,
				thisVersion = Version,
				majV = typeof(Program).Assembly.GetName().Version.Major,
				minV = typeof(Program).Assembly.GetName().Version.Minor,
				conn = new SqlConnection(ConnectionString),
				workElement = 3
			};
			db.conn.Open();
			new SQLUpdater(new List<SqlUpdaterThreadData> { db }).ExecuteUpdater();
			return db;
		}

		/// <summary>
		/// The database's access for the business layer, set up as the program's start does it.
		/// </summary>
		public ServerAccess Department()
		{
			ServerAccess sa = new ServerAccess(DataSource, Catalog, User, "");
			sa.SetUpFactory();
			return sa;
		}

		/// <summary>
		/// The first value sql returns; values are bound to @p0, @p1 and so on.
		/// </summary>
		public object Scalar(string sql, params object[] values)
		{
			using (SqlConnection conn = new SqlConnection(ConnectionString))
			using (SqlCommand cmd = new SqlCommand(sql, conn))
			{
				for (int i = 0; i < values.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, values[i]);
				conn.Open();
				return cmd.ExecuteScalar();
			}
		}

		public void Dispose()
		{
			server.Stop();
		}
	}

	[CollectionDefinition("Installed database")]
	public class InstalledDatabaseCollection : ICollectionFixture<InstalledDatabase>
	{
	}
}
