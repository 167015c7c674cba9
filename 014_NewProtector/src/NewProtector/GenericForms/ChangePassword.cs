/*
 * Collects the old password and the new one twice, checks that both new entries match, and passes
 * all three to UsersMaster.ChangePassword. The dialog closes with OK only when that call returns
 * without an exception.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NewProtector.Masters;

namespace NewProtector.GenericForms
{
    /// <summary>
    /// Changes the user's password through UsersMaster.ChangePassword: the old password once, the
    /// new one twice. A refused change shows the reason and keeps the dialog open.
    /// </summary>
    public class ChangePassword : Form
    {
        /// <summary>
        /// The user whose password is changed; it is also shown in the title.
        /// </summary>
        private readonly string userCode;
        private readonly TextBox txtOldPassword = new TextBox();
        private readonly TextBox txtNewPassword = new TextBox();
        private readonly TextBox txtConfirmPassword = new TextBox();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();

        /// <summary>Which screen opened the dialog, such as "LoginPage".</summary>
        public string s_CalledFrom;

        public ChangePassword(string userCode)
        {
            this.userCode = userCode;
            Text = "Change Password - " + userCode;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(330, 150);
            int top = 12;
            foreach (var field in new[] { Tuple.Create("Old Password", txtOldPassword), Tuple.Create("New Password", txtNewPassword), Tuple.Create("Confirm Password", txtConfirmPassword) })
            {
                Controls.Add(new Label { Text = field.Item1, Location = new Point(12, top + 3), AutoSize = true });
                // Box names drop the spaces from the label, as txtOldPassword.
                field.Item2.Name = "txt" + field.Item1.Replace(" ", "");
                field.Item2.UseSystemPasswordChar = true;
                field.Item2.Location = new Point(130, top);
                field.Item2.Width = 185;
                Controls.Add(field.Item2);
                top += 30;
            }
            btnOK.Text = "OK";
            btnOK.Location = new Point(159, top + 8);
            btnOK.Click += btnOK_Click;
            btnCancel.Text = "Cancel";
            btnCancel.Location = new Point(240, top + 8);
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// The match test is exact and case-sensitive; two empty new passwords match and are passed
        /// on, so any rule on the new password rests with UsersMaster.ChangePassword.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (txtNewPassword.Text != txtConfirmPassword.Text)
            {
                GenericMethods.FlashMessage("New Password and Confirm Password do not match.", this, true);
                return;
            }
            try
            {
                UsersMaster.ChangePassword(userCode, txtOldPassword.Text, txtNewPassword.Text);
                GenericMethods.FlashMessage("Password changed successfully.", this, false);
                // Only this line closes the dialog with OK, after the success message has been
                // acknowledged.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                GenericMethods.FlashMessage(ex.Message, this, true);
            }
        }
    }
}
