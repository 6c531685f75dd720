using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TalmeVel;
using WELRITRO.Common;

namespace WELRITRO
{
	/// <summary>
	/// Shows each database's progress through the installer, then what came of it. The updater
	/// raises its events from its own threads, so every change is handed to this window's thread.
	/// </summary>
	public class SplashScreen : Form
	{
		private readonly ListBox lbProgress = new ListBox();

		public SplashScreen()
		{
			Text = "WELRITRO Dispatch";
			ClientSize = new Size(640, 320);
			StartPosition = FormStartPosition.CenterScreen;
			lbProgress.Dock = DockStyle.Fill;
			lbProgress.HorizontalScrollbar = true;
			Controls.Add(lbProgress);
			EventDispatcher.SubscribeSplashScreenUpdaterEvent(SplashScreenUpdater);
		}

		protected override void Dispose(bool disposing)
		{
			EventDispatcher.UnSubscribeSplashScreenUpdaterEvent(SplashScreenUpdater);
			base.Dispose(disposing);
		}

		private void SplashScreenUpdater(object sender, SplashScreenUpdaterEventArgs e)
		{
			if (e.items != null)
				AddLine(string.Format("Updating {0} database(s), {1} steps each", e.items.Count, e.workItemCount));
			else if (e.text != null)
				AddLine(e.text);
		}

		/// <summary>
		/// One line for each database: the update made, or why none was.
		/// </summary>
		public void ShowOutcome(List<SqlUpdaterThreadData> databases)
		{
			foreach (SqlUpdaterThreadData db in databases)
			{
				string outcome;
				if (db.noDbaseConnection)
					outcome = "no database connection";
				else if (db.runningOldSoftware)
					outcome = "this program is older than the database (" + db.mostRecentVersionUpdate + ")";
				else if (!string.IsNullOrEmpty(db.updatePerformed))
					outcome = db.updatePerformed;
				else
					outcome = "up to date at " + db.thisVersion;
				AddLine(db.textBoxPrefix + outcome);
			}
		}

		/// <summary>
		/// Every line goes through this window's message queue, so lines show in the order they
		/// were raised, whichever thread raised them.
		/// </summary>
		private void AddLine(string line)
		{
			try
			{
				BeginInvoke(new Action(() =>
				{
					lbProgress.Items.Add(line);
					lbProgress.TopIndex = lbProgress.Items.Count - 1;
				}));
			}
			catch (InvalidOperationException)
			{
				// The window was closed meanwhile.
			}
		}
	}
}
