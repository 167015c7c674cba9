/*
 * Starts the trade upload program. It exits after a message if another process with the same name
 * is running. Otherwise it opens the registry key, asks for a database connection, and runs the
 * import form only when that dialog returns OK.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Online_Trade_Upload
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Process thisProc = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(thisProc.ProcessName))
            {
                // The Id check skips the current process, which GetProcessesByName also returns.
                if (process.ProcessName == thisProc.ProcessName && process.Id != thisProc.Id)
                {

                    MessageBox.Show(" Online Trade Upload has already been loaded. \r\n If you cannot see the program or there is \r\n no response from the program for a long time, \r\n you may have to restart Windows.", "System Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            // CreateSubKey opens the key, or creates it if missing, and needs write access to the
            // local machine hive.
            NewProtector.GlobalVariables.RegKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\RENBEMEX\Protector\");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (NewProtector.DatabaseConnectivity objConnectionForm = new NewProtector.DatabaseConnectivity())
            {
                if (objConnectionForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The connection is stored globally before the form is built, because queries
                    // such as GetFileInfo read GlobalVariables.Connection.
                    NewProtector.GlobalVariables.Connection = objConnectionForm.SelectedConnection;
                    NewProtector.ImportForms.FrmOnlineTradeImport objWindowsService = new NewProtector.ImportForms.FrmOnlineTradeImport();
                    Application.Run(objWindowsService);
                }
            }
        }
    }
}
