using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRITRO.Common
{
	/// <summary>
	/// A message box that stays above every other window. It is also called from worker threads,
	/// so it builds its own hidden, top-most owner form on the calling thread and shows the box
	/// modally there; the call returns when the user closes the box.
	/// </summary>
	public static class TopMostMessageBox
	{
		public static DialogResult Show(string text)
		{
			return Show(text, string.Empty);
		}

		public static DialogResult Show(string text, string caption)
		{
			using (Form owner = new Form())
			{
				// The owner is a 1x1 borderless form placed off the visible desktop; it only
				// exists to carry the TopMost flag over to the message box.
				owner.FormBorderStyle = FormBorderStyle.None;
				owner.ShowInTaskbar = false;
				owner.StartPosition = FormStartPosition.Manual;
				owner.Size = new Size(1, 1);
				Rectangle desktop = SystemInformation.VirtualScreen;
				owner.Location = new Point(desktop.Left - 100, desktop.Top - 100);
				owner.TopMost = true;
				owner.Show();
				owner.BringToFront();
				owner.Focus();

				return MessageBox.Show(owner, text, caption);
			}
		}
	}
}
