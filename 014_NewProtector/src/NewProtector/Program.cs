using System;
using System.Windows.Forms;

namespace NewProtector
{
    static class Program
    {
        /// <summary>
        /// Signs the user in: through single sign-on when the five sign-on arguments (UID, CKY,
        /// ECP, LRN, STI, each with its four-character prefix) are given, otherwise through the
        /// Login screen.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            GlobalVariables.RegKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\RENBEMEX\Protector\");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 5)
            {
                try
                {
                    new SingleSignOn(args[0], args[1], args[2], args[3], args[4]).Authenticate();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }
            using (Login login = new Login(false))
                login.ShowDialog();
        }
    }
}
