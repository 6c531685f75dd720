/*
 * Lets the user pick one name for an entered address and returns that choice. The constructor
 * builds the name list from the records. Load binds the list to the list box with nothing
 * selected. OK, or a double-click on an item, stores the choice in selectedName and closes with
 * DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WELRITRO.Common;

namespace WELRITRO.BL.Data
{
    public partial class ChooseSingleAddressDialog : Form
    {
        List<String> names;
        public String selectedName;
        public String address;

        private ChooseSingleAddressDialog()
        {
            InitializeComponent();
        }

        public ChooseSingleAddressDialog(String address, List<RolodexRecord> rows) : this()
        {
            names = new List<string>();
            this.address = address;

            selectedName = "";

            foreach (RolodexRecord rr in rows)
            {
                // A record with masterIdx -1 adds its trimmed Name. Any other value adds its
                // trimmed Department.
                if (rr.masterIdx == -1)
                    names.Add(rr.Name.Trim());
                else
                {
                    names.Add(rr.Department.Trim());
                }
            }
        }   // ChooseSingleAddressDialog

        private void lbNames_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOKSelection.Enabled = (lbNames.SelectedIndex > -1);
        }

        private void btnOKSelection_Click(object sender, EventArgs e)
        {
            // selectedName stays empty unless this runs, so callers should read it only after an
            // OK result.
            selectedName = (String)lbNames.SelectedItem;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }   // btnOKSelection_Click

        private void Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void ChooseSingleAddressDialog_Load(object sender, EventArgs e)
        {
            lbNames.DataSource = names;
            // Binding a DataSource selects the first item, so this clears the selection and makes
            // the user choose.
            lbNames.SelectedIndex = -1;

            lblEnteredAddress.Text = String.Concat("Entered Address: ", address);
        }

        private void lbNames_DoubleClick(object sender, EventArgs e)
        {
            if (lbNames.SelectedIndex > -1)
            {
                btnOKSelection_Click(sender, e);
            }
        }
    }   // public partial class ChooseSingleAddressDialog
}   // namespace WELRITRO.BL.Data
