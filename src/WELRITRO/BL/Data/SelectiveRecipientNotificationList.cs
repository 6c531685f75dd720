/*
 * Builds the recipient dialog in code. The first table of the given contacts is copied, an int
 * Select column is added and ticked from the filter, and the grid is bound to that copy, so each
 * tick lands straight in displayContacts and stays there after the form closes. The caller's
 * DataSet is never changed.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace WELRITRO.BL.Data
{
	/// <summary>
	/// Lets the dispatcher pick who gets a selective notification. The contacts are shown with a
	/// tick each ("Select", 1 or 0) in displayContacts; the rows that match preSelectFilter (a
	/// DataView row filter), or all rows when it is empty, start ticked.
	/// </summary>
	public class SelectiveRecipientNotificationList : Form
	{
		public DataTable displayContacts;

		public SelectiveRecipientNotificationList(DataSet contacts, string preSelectFilter, string alternateHelpText)
		{
			displayContacts = contacts.Tables[0].Copy();
			displayContacts.Columns.Add("Select", typeof(int));
			// An empty filter selects every row; a filter the DataTable cannot parse or evaluate
			// makes Select throw.
			DataRow[] preSelected = string.IsNullOrEmpty(preSelectFilter) ? displayContacts.Select() : displayContacts.Select(preSelectFilter);
			// Rows are matched to the selection by reference, with Array.IndexOf.
			foreach (DataRow row in displayContacts.Rows)
				row["Select"] = Array.IndexOf(preSelected, row) >= 0 ? 1 : 0;

			Text = "Notification Recipients";
			ClientSize = new Size(480, 360);
			StartPosition = FormStartPosition.CenterScreen;
			TopMost = true;

			Label help = new Label()
			{
				Dock = DockStyle.Top,
				Height = 40,
				Text = string.IsNullOrEmpty(alternateHelpText) ? "Tick the contacts that should get this notification." : alternateHelpText
			};
			DataGridView grid = new DataGridView()
			{
				Dock = DockStyle.Fill,
				AutoGenerateColumns = false,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false
			};
			grid.Columns.Add(new DataGridViewCheckBoxColumn() { DataPropertyName = "Select", HeaderText = "Send", TrueValue = 1, FalseValue = 0, Width = 50 });
			// Only the first contacts column is shown, read-only, beside the tick box.
			grid.Columns.Add(new DataGridViewTextBoxColumn() { DataPropertyName = displayContacts.Columns[0].ColumnName, HeaderText = "Contact", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
			grid.DataSource = displayContacts;

			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
			Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			AcceptButton = ok;
			CancelButton = cancel;

			// Add order matters for docking: the grid, added first, fills whatever space the later
			// label and button bar leave.
			Controls.Add(grid);
			Controls.Add(help);
			Controls.Add(buttons);
			// EndEdit commits a tick that is still being edited, so a box clicked just before OK
			// reaches displayContacts.
			FormClosing += (sender, e) => grid.EndEdit();
		}
	}
}
