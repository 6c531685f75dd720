namespace WELRITRO.BL.Data
{
    partial class ChooseSingleAddressDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblEnteredAddress = new System.Windows.Forms.Label();
            this.lbNames = new System.Windows.Forms.ListBox();
            this.btnOKSelection = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblEnteredAddress
            // 
            this.lblEnteredAddress.AutoSize = true;
            this.lblEnteredAddress.Location = new System.Drawing.Point(12, 9);
            this.lblEnteredAddress.Name = "lblEnteredAddress";
            this.lblEnteredAddress.Size = new System.Drawing.Size(88, 13);
            this.lblEnteredAddress.TabIndex = 0;
            this.lblEnteredAddress.Text = "Entered Address:";
            // 
            // lbNames
            // 
            this.lbNames.FormattingEnabled = true;
            this.lbNames.Location = new System.Drawing.Point(15, 25);
            this.lbNames.Name = "lbNames";
            this.lbNames.Size = new System.Drawing.Size(464, 134);
            this.lbNames.TabIndex = 1;
            this.lbNames.SelectedIndexChanged += new System.EventHandler(this.lbNames_SelectedIndexChanged);
            this.lbNames.DoubleClick += new System.EventHandler(this.lbNames_DoubleClick);
            // 
            // btnOKSelection
            // 
            this.btnOKSelection.Location = new System.Drawing.Point(323, 165);
            this.btnOKSelection.Name = "btnOKSelection";
            this.btnOKSelection.Size = new System.Drawing.Size(75, 23);
            this.btnOKSelection.TabIndex = 2;
            this.btnOKSelection.Text = "OK";
            this.btnOKSelection.UseVisualStyleBackColor = true;
            this.btnOKSelection.Click += new System.EventHandler(this.btnOKSelection_Click);
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(404, 165);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 3;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // ChooseSingleAddressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(495, 200);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.btnOKSelection);
            this.Controls.Add(this.lbNames);
            this.Controls.Add(this.lblEnteredAddress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ChooseSingleAddressDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Choose a Single Address";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ChooseSingleAddressDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblEnteredAddress;
        private System.Windows.Forms.ListBox lbNames;
        private System.Windows.Forms.Button btnOKSelection;
        private System.Windows.Forms.Button Cancel;
    }
}
