/*
 * Fills a drop-down with the connection names returned by NewProtectorConnectionSettings, and on
 * OK builds a ProtectorConnection from the chosen name and opens it. Only a connection that opened
 * is exposed through SelectedConnection, and the dialog result becomes OK at that point. A missing
 * selection or an open error is shown with GenericMethods.FlashMessage and leaves the dialog open
 * for another choice.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NewProtector
{
    /// <summary>
    /// Lets the user choose one of the database connections stored under
    /// HKLM\SOFTWARE\RENBEMEX\Protector\COMPONENTDATABASE. OK opens the chosen connection; when it
    /// cannot be opened the reason is shown and the dialog stays.
    /// </summary>
    public class DatabaseConnectivity : Form
    {
        private readonly ComboBox cboConnections = new ComboBox();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();
        private ProtectorConnection selectedConnection;

        public DatabaseConnectivity()
        {
            Text = "Database Connection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(330, 85);
            Controls.Add(new Label { Text = "Connection", Location = new Point(12, 15), AutoSize = true });
            cboConnections.Name = "cboConnections";
            cboConnections.DropDownStyle = ComboBoxStyle.DropDownList;
            cboConnections.Location = new Point(100, 12);
            cboConnections.Width = 215;
            cboConnections.Items.AddRange(new NewProtectorConnectionSettings().GetConnectionKeys());
            // With no stored connections nothing is selected, which the OK handler reports instead
            // of opening.
            if (cboConnections.Items.Count > 0)
                cboConnections.SelectedIndex = 0;
            btnOK.Text = "OK";
            btnOK.Location = new Point(159, 50);
            btnOK.Click += btnOK_Click;
            btnCancel.Text = "Cancel";
            btnCancel.Location = new Point(240, 50);
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(cboConnections);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            // Enter runs btnOK's click handler and Escape closes the dialog with Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>The opened connection after OK; null before.</summary>
        public ProtectorConnection SelectedConnection
        {
            get { return selectedConnection; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // btnOK has no DialogResult, so returning here keeps the dialog open.
            if (cboConnections.SelectedItem == null)
            {
                GenericMethods.FlashMessage("No database connection is set up.", this, true);
                return;
            }
            try
            {
                // The field is assigned only after Open succeeds, so a failed attempt leaves
                // SelectedConnection unchanged.
                ProtectorConnection connection = new ProtectorConnection(cboConnections.SelectedItem.ToString());
                connection.Open();
                selectedConnection = connection;
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Shows the exception's message; DialogResult stays unset, so the user can pick
                // another connection or cancel.
                GenericMethods.FlashMessage(ex.Message, this, true);
            }
        }
    }
}
