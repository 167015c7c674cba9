/*
 * Edits the ODIN connection fields and saves them per database connection key, so each connection
 * keeps its own ODIN settings. ODINConnectionString moves between one connection string and the
 * four text boxes, and OK writes the trimmed fields to the registry.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using NewProtector;

namespace Protector.UI.Win.Forms
{
    /// <summary>
    /// Edits the ODIN database connection that ODINAdapter and CircuitLimitReport read, and on OK
    /// saves it under HKLM\SOFTWARE\RENBEMEX\Protector\ODINCONNECTIONSTRING\&lt;connection key&gt;
    /// (ODINServer, ODINDatabase, ODINUser, and ODINPassword encrypted).
    /// </summary>
    public class FrmODINAdapterSettings : Form
    {
        private readonly TextBox txtServer = new TextBox();
        private readonly TextBox txtDatabase = new TextBox();
        private readonly TextBox txtUser = new TextBox();
        /// <summary>
        /// The password is masked on screen and stored encrypted only when OK saves it.
        /// </summary>
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly Button btnOK = new Button { Text = "OK" };
        /// <summary>
        /// Cancel closes the dialog through its DialogResult; OK has none and closes only once
        /// btnOK_Click sets DialogResult.
        /// </summary>
        private readonly Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public FrmODINAdapterSettings(int userNo)
        {
            UserNo = userNo;
            Text = "ODIN Database Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(330, 170);
            int top = 12;
            // Each label sits 3 px below its box's top so the text lines up; the rows are 30 px
            // apart, from 12 to 102, and top ends at 132 for the buttons.
            foreach (var field in new[] { Tuple.Create("Server", txtServer), Tuple.Create("Database", txtDatabase), Tuple.Create("User", txtUser), Tuple.Create("Password", txtPassword) })
            {
                Controls.Add(new Label { Text = field.Item1, Location = new Point(12, top + 3), AutoSize = true });
                field.Item2.Name = "txt" + field.Item1;
                field.Item2.Location = new Point(100, top);
                field.Item2.Width = 215;
                Controls.Add(field.Item2);
                top += 30;
            }
            btnOK.Location = new Point(159, top + 5);
            btnOK.Click += btnOK_Click;
            btnCancel.Location = new Point(240, top + 5);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        public int UserNo { get; set; }

        /// <summary>
        /// The getter builds the string from the untrimmed box texts and always sets the
        /// application name; the setter reads a string back into the four boxes, and null is parsed
        /// as an empty string, which leaves the boxes empty.
        /// </summary>
        public string ODINConnectionString
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = txtServer.Text;
                builder.InitialCatalog = txtDatabase.Text;
                builder.UserID = txtUser.Text;
                builder.Password = txtPassword.Text;
                builder.ApplicationName = "Protector ODIN Trade Adapter";
                return builder.ConnectionString;
            }
            set
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(value ?? string.Empty);
                txtServer.Text = builder.DataSource;
                txtDatabase.Text = builder.InitialCatalog;
                txtUser.Text = builder.UserID;
                txtPassword.Text = builder.Password;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Server and database must hold more than blanks; user and password may be empty, and
            // nothing is saved when the check fails.
            if (txtServer.Text.Trim().Length == 0 || txtDatabase.Text.Trim().Length == 0)
            {
                GenericMethods.FlashMessage("Server and database are required.", this, true);
                return;
            }
            // CreateSubKey opens the key or creates it, and the using block closes it after the
            // four values are written.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RENBEMEX\Protector\ODINCONNECTIONSTRING\" + GlobalVariables.Connection.ConnectionKey))
            {
                key.SetValue("ODINServer", txtServer.Text.Trim());
                key.SetValue("ODINDatabase", txtDatabase.Text.Trim());
                key.SetValue("ODINUser", txtUser.Text.Trim());
                key.SetValue("ODINPassword", Cryptography.Encrypt(txtPassword.Text));
            }
            // Setting DialogResult closes the modal dialog and returns OK to the caller.
            DialogResult = DialogResult.OK;
        }
    }
}
