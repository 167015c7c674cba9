using System;
using System.Windows.Forms;

namespace NewProtector
{
    static class Program
    {
        /// <summary>
        /// Signs the user in: through single sign-on when the five sign-on arguments (UID, CKY,
        /// ECP, LRN, STI, each with its four-character prefix) are given, otherwise through the
        /// Login screen; then opens the main window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            GlobalVariables.RegKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\RENBEMEX\Protector\");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Masters.UsersMaster user = null;
            if (args.Length == 5)
            {
                try
                {
                    user = new SingleSignOn(args[0], args[1], args[2], args[3], args[4]).Authenticate();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                using (Login login = new Login(false))
                    if (login.ShowDialog() == DialogResult.OK)
                        user = login.LoggedInUser;
            }
            if (user != null)
                Application.Run(new FrmMain(user.UserNo));
        }
    }
}
