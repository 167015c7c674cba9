/*
 * Collects a connection key, user code and password and hands them to one engine Application that
 * the caller keeps using afterwards. The constructor fills the list from the engine's Derivatives
 * connection keys. Ok calls Connect and then Login on that Application, and closes with OK only
 * when neither call throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI
{
    /// <summary>
    /// Login screen: a connection from the registry's COMPONENTDATABASE keys, a user code and a
    /// password. Ok connects and logs in through the engine and closes with OK; the engine's
    /// refusal (licence, password) is shown and the screen stays.
    /// </summary>
    public class FrmLogin : Form
    {
        private ComboBox cboConnection;
        private TextBox txtUserCode;
        private TextBox txtPassword;
        private Button btnOk;
        private Button btnCancel;
        private MATCH.ReportBuilder.Engine.Application app;

        private void InitializeComponent()
        {
            this.cboConnection = new ComboBox();
            this.txtUserCode = new TextBox();
            this.txtPassword = new TextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.cboConnection.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboConnection.Location = new Point(100, 12);
            this.cboConnection.Size = new Size(160, 21);
            this.txtUserCode.Location = new Point(100, 39);
            this.txtUserCode.Size = new Size(160, 20);
            this.txtPassword.Location = new Point(100, 65);
            this.txtPassword.Size = new Size(160, 20);
            this.txtPassword.UseSystemPasswordChar = true;
            this.btnOk.Location = new Point(104, 96);
            this.btnOk.Text = "Ok";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(185, 96);
            this.btnCancel.Text = "&Cancel";
            this.Controls.AddRange(new Control[] {
                new Label { Text = "Connection", Location = new Point(12, 15), AutoSize = true },
                new Label { Text = "User", Location = new Point(12, 42), AutoSize = true },
                new Label { Text = "Password", Location = new Point(12, 68), AutoSize = true },
                cboConnection, txtUserCode, txtPassword, btnOk, btnCancel });
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(272, 131);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmLogin";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MATCH Report Builder - Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FrmLogin(MATCH.ReportBuilder.Engine.Application App)
        {
            InitializeComponent();
            app = App;
            foreach (string key in app.GetConnectionKeys(Products.Derivatives))
                cboConnection.Items.Add(key);
            // With no keys the list stays empty and unselected, and Ok then shows a message
            // instead of connecting.
            if (cboConnection.Items.Count > 0) cboConnection.SelectedIndex = 0;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // SelectedItem is null only when the list is empty, since a DropDownList cannot hold
            // free text.
            if (cboConnection.SelectedItem == null)
            {
                MessageBox.Show("No database connection is set.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                UseWaitCursor = true;
                app.Connect(cboConnection.SelectedItem.ToString(), Products.Derivatives);
                app.Login(txtUserCode.Text, txtPassword.Text);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Reset in finally so the wait cursor also clears when Connect or Login throws.
                UseWaitCursor = false;
            }
        }
    }
}
