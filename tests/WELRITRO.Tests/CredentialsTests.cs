/*
 * Covers three areas of the program: the encrypted credentials file and how logins are looked up
 * in it; how a SQL error is retried or makes the connection factory be rebuilt; and the skin
 * colours a tool strip is painted in. The credentials test overwrites the file in common
 * application data. It keeps the file's earlier bytes and puts them back in finally. The error
 * test builds real SqlException objects through reflection. The renderer test changes the static
 * selected skin and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using TalmeVel;
using WELRITRO.BL.Data;
using WELRITRO.BL.Data.SqlData;
using Xunit;

namespace WELRITRO.Tests
{
	public class CredentialsTests
	{
		[Fact]
		public void PasswordWrittenToInfoEncryptGoesIntoTheConnectionString()
		{
			string file = Path.Combine(DispatchPaths.GetApplicationPath(PATHTYPES.CommonAppDataPath), "info.encrypt");
			// Null means no file existed before the test, so the cleanup in finally deletes the
			// file instead of rewriting it.
			byte[] previous = File.Exists(file) ? File.ReadAllBytes(file) : null;
			try
			{
				// The credentials table as the program makes it when no file exists yet, with two logins for one database.
				SqlPasswordManager.XmlDataSetTransfers transfers = new SqlPasswordManager.XmlDataSetTransfers();
				// Reading empty text gives the credentials table with no rows. Its columns take
				// values in the order the rows below add them: server, user, password, catalog.
				DataSet credentials = transfers.ReadXmlData(new DataSet() { Namespace = "BRAMEDOR_NIFRS", DataSetName = "Info.Config" }, "");
				credentials.Tables[0].Rows.Add("sql-dispatch01", "cad", "N1ght-Shift", "WELRITRO");
				credentials.Tables[0].Rows.Add("sql-dispatch01", "reports", "R3ports!", "WELRITRO");
				new SqlPasswordManager.EncryptedFileIO(file).WriteEncryptedFile(transfers.WriteXmlData(credentials));
				// The written file must not hold a password as plain ASCII bytes.
				Assert.DoesNotContain("N1ght-Shift", Encoding.ASCII.GetString(File.ReadAllBytes(file)));

				using (SqlPasswordManager passwords = new SqlPasswordManager())
				{
					// Server, catalog and user match here despite differences in case and
					// surrounding spaces.
					Assert.Equal("R3ports!", passwords.GetSchemaPassword(" SQL-Dispatch01", "welritro", "Reports "));
					// With no user given, the lookup answers a user and password pair; here it is
					// the row added first.
					Assert.Equal(new[] { "cad", "N1ght-Shift" }, passwords.GetSchemaPassword("sql-dispatch01", "WELRITRO"));
					// An unknown user gets the placeholder string back, not null or an exception.
					Assert.Equal("DEFAULT_PASSWORD_PLACEHOLDER", passwords.GetSchemaPassword("sql-dispatch01", "WELRITRO", "nobody"));
				}

				// The password argument is empty, so the password in the connection string below
				// can only have come from the credentials file.
				ServerAccess sa = new ServerAccess("sql-dispatch01", "WELRITRO", "reports", "");
				sa.SetUpFactory();
				// Database keeps ConnectionString non-public, so it is read through reflection.
				string connection = (string)typeof(Database).GetProperty("ConnectionString", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sa.sqlDB);
				Assert.Equal("server=sql-dispatch01;Initial Catalog=WELRITRO;Persist Security Info=False;User ID=reports;Password=R3ports!", connection);

				// With no credentials file, each lookup answers the placeholder.
				File.Delete(file);
				using (SqlPasswordManager passwords = new SqlPasswordManager())
					for (int i = 0; i < 2; i++)
						Assert.Equal("DEFAULT_PASSWORD_PLACEHOLDER", passwords.GetSchemaPassword("sql-dispatch01", "WELRITRO", "cad"));

				// A damaged credentials file leaves the database out at the installer's second open,
				// and the program goes on.
				File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4, 5 });
				SQLUpdater.PrepStaticItems(false);
				SqlUpdaterThreadData damaged = new SqlUpdaterThreadData() { serverName = "sql-dispatch01", serverCatalog = "WELRITRO", userID = "cad", workElement = 1 };
				// The 30-second wait makes a hanging updater fail the test instead of blocking the
				// test run.
				Assert.True(Task.Run(() => new SQLUpdater(new List<SqlUpdaterThreadData> { damaged }).ExecuteUpdater()).Wait(TimeSpan.FromSeconds(30)));
				Assert.True(damaged.noDbaseConnection);
			}
			finally
			{
				if (previous == null)
					File.Delete(file);
				else
					File.WriteAllBytes(file, previous);
			}
		}

		/// <summary>
		/// Uses no database: TestRetry only decides between retrying and rebuilding from the error
		/// number.
		/// </summary>
		[Fact]
		public void TransientSqlErrorIsRetriedAndOtherErrorsRebuildTheConnection()
		{
			ServerAccess sa = new ServerAccess("sql-dispatch01", "WELRITRO", "cad", "");
			sa.SetUpFactory();
			SqlDatabase factory = sa.sqlDB;

			// 40613: database not currently available. TestRetry returns, so the command runs again.
			sa.TestRetry(SqlErrorNumbered(40613));
			// The same factory instance shows that nothing was rebuilt for the transient error.
			Assert.Same(factory, sa.sqlDB);

			// 2812: no such procedure. The error goes back to the caller after the connection is set up anew.
			SqlException missing = SqlErrorNumbered(2812);
			// Assert.Same checks that the very exception object is rethrown, not a wrapped one.
			Assert.Same(missing, Assert.Throws<SqlException>(() => sa.TestRetry(missing)));
			Assert.NotSame(factory, sa.sqlDB);
		}

		/// <summary>
		/// A SqlException as SqlClient raises it for a server error of this number.
		/// </summary>
		private static SqlException SqlErrorNumbered(int number)
		{
			// The arguments must fit a non-public SqlError constructor of the SqlClient in use; if
			// they don't, CreateInstance throws MissingMethodException.
			BindingFlags internals = BindingFlags.NonPublic | BindingFlags.Instance;
			SqlError error = (SqlError)Activator.CreateInstance(typeof(SqlError), internals, null,
				new object[] { number, (byte)1, (byte)16, "sql-dispatch01", "error " + number, "", 0, null }, null);
			// The second argument, true, lets CreateInstance use the collection's non-public
			// parameterless constructor.
			SqlErrorCollection errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
			typeof(SqlErrorCollection).GetMethod("Add", internals).Invoke(errors, new object[] { error });
			// CreateException takes the errors and a server version string.
			return (SqlException)typeof(SqlException).GetMethod("CreateException", BindingFlags.NonPublic | BindingFlags.Static, null,
				new[] { typeof(SqlErrorCollection), typeof(string) }, null).Invoke(null, new object[] { errors, "14.0" });
		}

		[Fact]
		public void RendererPaintsAToolStripInTheSelectedSkin()
		{
			// selectedSkin is static and shared, so its earlier value is restored in finally even
			// when an assertion fails.
			SKINS skin = SkinDefs.selectedSkin;
			SkinDefs.selectedSkin = SKINS.CHARCOAL;
			try
			{
				using (MyRenderer renderer = new MyRenderer())
				using (ToolStrip strip = new ToolStrip() { Renderer = renderer, AutoSize = false, Size = new Size(200, 30) })
				using (Bitmap painted = new Bitmap(200, 30))
				{
					strip.Items.Add(new ToolStripButton("Runs") { AutoSize = false, Size = new Size(60, 25) });
					strip.DrawToBitmap(painted, new Rectangle(0, 0, 200, 30));
					// At x = 150 the pixel is right of the 60-pixel button, on the bare strip;
					// CHARCOAL paints it 76, 76, 76.
					Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), painted.GetPixel(150, 15).ToArgb());
					// Two pixels inside the button's left edge the colour is the same, so the
					// renderer paints the button in the skin colour as well.
					Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), painted.GetPixel(strip.Items[0].Bounds.Left + 2, 15).ToArgb());
				}
			}
			finally
			{
				SkinDefs.selectedSkin = skin;
			}
		}
	}
}
