/*
 * Drives the login path of the protector application against answer files. The constructor writes
 * the procedure answers every test reads. Each test then builds a Login form, a ChangePassword
 * form or the process entry point, and checks the messages they raise, the controls they enable
 * and the procedure calls logged by the TdsServer. Forms run inside Dialogs.Run, which closes
 * modal boxes and returns their text, and private members are reached by reflection through
 * Dialogs.Field and Dialogs.Call. Globals and registry keys a test changes are put back in finally
 * blocks, since the WinForms collection shares them.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using NewProtector;
using NewProtector.GenericForms;
using NewProtector.Masters;
using Xunit;

namespace MATCH.Tests.NewProtector
{
    /// <summary>
    /// Joins the WinForms collection, so these tests share one ProtectorFixture and never run
    /// alongside the other form tests.
    /// </summary>
    [Collection("WinForms")]
    public class LoginTests
    {
        private readonly ProtectorFixture fixture;

        public LoginTests(ProtectorFixture fixture)
        {
            this.fixture = fixture;
            // User number 7 with n_FirstLogin 0 is what DoLogin turns into the user with UserNo 7
            // in the second test.
            fixture.Answer("sp_Login.admin", "Login|n_UserNo:int,n_FirstLogin:int|7,0");
            // The Error table carries number 50001 and its text; DoLogin surfaces it as a
            // DBValidation with that ErrorNo.
            fixture.Answer("sp_Login.intruder", "Error|Number:int,Message|50001,Invalid User ID or Password.");
            // The user record and its rights tables: the Exchanges rows 1 and 2 become the user's
            // ExchangeRights, and tables such as Client have columns but no rows.
            fixture.Answer("sp_UserMaster",
                "User|n_AuthoUserNo:int,n_UserNo:int,s_Code,s_Name,s_Password,s_Lock,n_UserStatus:int,d_StatusLastChangedOn,Group:int,Category:int,Web Access,Domain Name,Authentication Type,s_Freezed|7,7,admin,Administrator,,N,1,2026-01-01,1,1,N,,P,N",
                "Branches|n_BranchNo:int|3", "Families|n_FamilyNo:int", "Exchanges|n_ExNo:int|1|2", "Regions|n_RegionNo:int", "Menus|n_MenuNo:int|10", "Client|s_Code");
            // Lets the password change in the fourth test succeed.
            fixture.Answer("sp_UserMaster.C", "Done|n_Result:int");
        }

        [Fact]
        public void LoginListsConnectionsAndRefusesWithoutAValidLicence()
        {
            Login login = null;
            // The constructor shows message boxes itself, so it runs inside Dialogs.Run; login is
            // assigned in the lambda so the form can be used afterwards.
            var said = Dialogs.Run(() => login = new Login(false));
            using (login)
            {
                ComboBox connections = Dialogs.Field<ComboBox>(login, "cboConnections");
                // The two names come from the DATABASECONNECTIONS value the fixture writes to the
                // registry, in that order.
                Assert.Equal(new[] { "TEST", "BACKUP" }, connections.Items.Cast<string>());
                Assert.Equal(new[] { "Licence Path has not been set. Please contact System Administrator." }, said);
                Assert.False(Dialogs.Field<Button>(login, "btnLogin").Enabled);

                // An empty FT_LicInfo_1.bmp in the application path's License folder gets past the
                // missing-path message but cannot match, which yields the second message.
                string licence = Path.Combine(fixture.AppPath, "License");
                Directory.CreateDirectory(licence);
                File.WriteAllText(Path.Combine(licence, "FT_LicInfo_1.bmp"), "");
                try
                {
                    // Choosing BACKUP reruns the licence check for that connection; the folder is
                    // deleted in finally so no later test finds a licence file.
                    said = Dialogs.Run(() => connections.SelectedIndex = 1);
                }
                finally
                {
                    Directory.Delete(licence, true);
                }
                Assert.Equal(new[] { "This Product's Licence doesn't Match. Please contact your vendor." }, said);
                Assert.False(Dialogs.Field<TextBox>(login, "txtPassword").Enabled);
            }
        }

        [Fact]
        public void DoLoginReturnsTheUserOrTheProceduresValidationError()
        {
            DataTable dt = null;
            // ExchangeRights {1, 2} is read from the Exchanges table of the sp_UserMaster answer.
            UsersMaster user = UsersMaster.DoLogin("admin", "Secret#1", false, "P", ref dt);
            Assert.Equal(7, user.UserNo);
            Assert.Equal(new[] { 1, 2 }, user.ExchangeRights);

            DBValidation refused = Assert.Throws<DBValidation>(() => UsersMaster.DoLogin("intruder", "guess", false, "P", ref dt));
            Assert.Equal(50001, refused.ErrorNo);
            Assert.StartsWith("Invalid User ID or Password.", refused.Message);
        }

        [Fact]
        public void ExpiredPasswordOpensChangePassword()
        {
            // Answers for the last login time and the expiry check; error code 1002 with 0 days
            // left is the case that opens ChangePassword.
            fixture.Answer("sp_GetParametrizedInlineQueryData.GetLastLoginTime", "Last|LastLoginTime|12/12/2026 09:00:00 AM");
            fixture.Answer("sp_ChkPwdExpiry", "Expiry|ErrorCode:int,DaysLeft:int|1002,0");
            Login login = null;
            Dialogs.Run(() => login = new Login(false));
            using (login)
            {
                DataTable dt = null;
                // checkNullUserLoginTime reads the private loggedInUser, so the test sets it by
                // reflection to the user DoLogin returns instead of clicking Login.
                login.GetType().GetField("loggedInUser", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(login, UsersMaster.DoLogin("admin", "Secret#1", false, "P", ref dt));
                Dialogs.Field<TextBox>(login, "txtLogin").Text = "admin";

                // The first recorded text is the message box's; the second is the title of the
                // ChangePassword form, which Dialogs.Run then closes.
                var said = Dialogs.Run(() => Dialogs.Call(login, "checkNullUserLoginTime"));

                Assert.StartsWith("Your Current Password Has Been Expired.", said[0]);
                Assert.Equal("Change Password - admin", said[1]);
                Assert.True(Dialogs.Field<bool>(login, "blPasswordChanged"));
            }
        }

        [Fact]
        public void ChangePasswordSendsBothPasswordsEncryptedOrShowsWhyNot()
        {
            // log() returns only the calls made after this point.
            Func<string> log = fixture.LogFromNow();
            using (ChangePassword form = new ChangePassword("admin"))
            {
                // Shown so the handlers run on a live form; btnOK_Click is called directly through
                // reflection.
                form.Show();
                Dialogs.Field<TextBox>(form, "txtOldPassword").Text = "Secret#1";
                Dialogs.Field<TextBox>(form, "txtNewPassword").Text = "Secret#1";
                Dialogs.Field<TextBox>(form, "txtConfirmPassword").Text = "Secret#1";
                // Identical old and new passwords are refused before the confirmation is compared.
                Assert.Equal(new[] { "Old And New Password Can't Be Same." }, Dialogs.Run(() => Dialogs.Call(form, "btnOK_Click", this, EventArgs.Empty)));

                Dialogs.Field<TextBox>(form, "txtNewPassword").Text = "Better#2";
                Assert.Equal(new[] { "New Password and Confirm Password do not match." }, Dialogs.Run(() => Dialogs.Call(form, "btnOK_Click", this, EventArgs.Empty)));

                Dialogs.Field<TextBox>(form, "txtConfirmPassword").Text = "Better#2";
                Assert.Equal(new[] { "Password changed successfully." }, Dialogs.Run(() => Dialogs.Call(form, "btnOK_Click", this, EventArgs.Empty)));
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // The new password goes in @Ps_Password and the old one in @Ps_OldPassword, each
                // passed through MATCH.ELVALIX.Cryptography.Encrypt.
                Assert.Contains("RPC sp_UserMaster @Ps_Query='C', @Ps_Code='admin', @Ps_Password='" + MATCH.ELVALIX.Cryptography.Encrypt("Better#2")
                    + "', @Ps_OldPassword='" + MATCH.ELVALIX.Cryptography.Encrypt("Secret#1") + "'", log());
            }
        }

        [Fact]
        public void FiveArgumentStartReadsTheLongCipherPasswordAndStopsAtTheLicence()
        {
            // An SSO connection key on the same server as TEST, with the password stored encrypted
            // by the two-argument Encrypt.
            RegistryKey sso = Registry.LocalMachine.CreateSubKey(@"Software\RENBEMEX\Protector\COMPONENTDATABASE\SSO");
            sso.SetValue("APPLICATIONPATH", fixture.AppPath);
            sso.SetValue("SERVERNAME", GlobalVariables.Connection.DataSource);
            sso.SetValue("USERID", "sa");
            sso.SetValue("PASSWORD", Cryptography.Encrypt("pw", true));
            sso.SetValue("DATABASENAME", "PROTECTOR");
            // Main replaces these globals, so they are saved here and put back in finally.
            ProtectorConnection connection = GlobalVariables.Connection;
            ILogger logger = GlobalVariables.logger;
            Func<string> log = fixture.LogFromNow();
            try
            {
                // Program.Main is private, so it is invoked by reflection with five prefixed
                // arguments.
                MethodInfo main = typeof(Login).Assembly.GetType("NewProtector.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                var said = Dialogs.Run(() => main.Invoke(null, new object[] { new[] { "UID:admin", "CKY:SSO", "ECP:secret", "LRN:1", "STI:1" } }));

                // The start reads the SSO key and puts the decrypted password into the connection
                // string. It then stops at the licence check without logging any procedure call.
                Assert.Equal(new[] { "License Path not found" }, said);
                Assert.Equal("SSO", GlobalVariables.Connection.ConnectionKey);
                Assert.Contains(";Password=pw;", GlobalVariables.Connection.ConnectionString);
                Assert.Equal("", log());
            }
            finally
            {
                GlobalVariables.Connection = connection;
                GlobalVariables.logger = logger;
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\RENBEMEX\Protector\COMPONENTDATABASE\SSO");
            }
        }
    }
}
