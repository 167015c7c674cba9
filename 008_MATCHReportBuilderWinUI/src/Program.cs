using System;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI
{
    static class Program
    {
        /// <summary>
        /// Connects and logs in through the engine: with the seven single-sign-on arguments (each
        /// with its four-character prefix) through SingleSignOn's passport and connection key,
        /// otherwise through the login screen. Then opens the main window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            MATCH.ReportBuilder.Engine.Application app = new MATCH.ReportBuilder.Engine.Application();
            try
            {
                if (args.Length >= 7) SingleSignOn.SetSSOParams(args);
                if (SingleSignOn.IsSingleSignOn)
                {
                    string message = string.Empty;
                    if (SingleSignOn.VerifyPassport(ref message) != 0)
                        throw new Exception(message);
                    app.Connect(SingleSignOn.DBConnectionKey, SingleSignOn.ProductType);
                    app.Login(SingleSignOn.UserID, string.Empty);
                }
                else
                {
                    using (FrmLogin login = new FrmLogin(app))
                        if (login.ShowDialog() != DialogResult.OK) return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            System.Windows.Forms.Application.Run(new FrmMDIMain(app));
        }
    }
}
