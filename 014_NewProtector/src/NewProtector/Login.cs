/*
 * Fills a list of database connections from the registry, opens the chosen one and runs a staged
 * licence and environment check before the user can sign in. Choosing an entry in the connection
 * box starts the check: cboConnections_SelectedIndexChanged creates the shared
 * GlobalVariables.Connection and logger, then calls doLicenseCheck. doLicenseCheck reads the
 * licence file, sets the global feature flags, may rebuild the exchange view through CreateView,
 * and loads GlobalVariables.SystemParam. btnLogin_Click then authenticates through
 * UsersMaster.DoLogin, can confirm the user against Windows or the directory, enforces the
 * single-session rule, saves the Remember Me settings, and runs the first-login and
 * password-expiry prompts before captureUserLog records the session. The login path indexes
 * SystemParam directly, so it relies on doLicenseCheck having filled it first.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Threading;
using NewProtector.GenericForms;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using NewProtector.Masters;
using System.Runtime.InteropServices;
using System.Net;


namespace NewProtector
{
    /// <summary>
    /// Borderless login form that sets its DialogResult to OK once an attempt gets past the
    /// credential and session checks. Callers can then read the authenticated user from
    /// LoggedInUser.
    /// </summary>
    public class Login : System.Windows.Forms.Form
    {
        #region Variable
        /// <summary>
        /// Set once by the constructor and passed unchanged to UsersMaster.DoLogin on every
        /// attempt.
        /// </summary>
        private bool allowOnlyCorporateUser = false;
        /// <summary>
        /// Becomes true only after checkNullUserLoginTime has shown the change-password screen for
        /// an expired password (error code 1002). btnLogin_Click then clears the credential boxes
        /// instead of going on to the last-login message.
        /// </summary>
        private bool blPasswordChanged=false;
        /// <summary>
        /// Static, so it is shared by every instance and is never reset in this form. It is set
        /// true only when checkNullUserLoginTime finishes without taking a branch that returns
        /// early. If it is still false after that call, btnLogin_Click treats the password as
        /// changed and exits the application.
        /// </summary>
        public static bool Lb_ChangePassword=false;
        private RENBEMEX.Match.Common.Log.Logger writlog = default(RENBEMEX.Match.Common.Log.Logger);
        /// <summary>
        /// Stays null until UsersMaster.DoLogin returns in btnLogin_Click. IsAlreadyLoggedIn,
        /// captureUserLog, checkNullUserLoginTime and DisplayLastLoginLogoutTime all read UserNo
        /// from it, so they may only run after that call.
        /// </summary>
        private UsersMaster loggedInUser = null;
        #endregion

        #region Controls
        /// <summary>
        /// Owns timer1 and errorProvider1, so that Dispose releases them together.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblLogin;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtLogin;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.PictureBox picProtector;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblProgressText;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label lblLoginMessage;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cboConnections;
        private System.Windows.Forms.Label lblConnectionName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblManagerCode;
        #endregion

        #region Property
        /// <summary>
        /// Read-only view of the user set by the most recent DoLogin call; it is null if no attempt
        /// has reached that call.
        /// </summary>
        public UsersMaster LoggedInUser
        {
            get
            {
                return loggedInUser;
            }
        }
        /// <summary>
        /// Write-only; replaces the banner image that the designer loaded from resources.
        /// </summary>
        public System.Drawing.Image SplashImage
        {
            set
            {
                picProtector.Image = value;
            }
        }
        #endregion

        public Login(bool allowOnlyCorporateUser)
        {
            InitializeComponent();
            this.Text = System.Windows.Forms.Application.ProductName;
            this.allowOnlyCorporateUser = allowOnlyCorporateUser;

            // The version is parsed from Application.ProductVersion, which must be a dotted
            // numeric string for the Version constructor.
            Version appVersion = new Version(System.Windows.Forms.Application.ProductVersion);
            lblVersion.Text = appVersion.Major + "." + appVersion.Minor + "." + appVersion.Build;
            SetControls();
        }

        /// <summary>
        /// Reads the comma-separated connection names from one registry value under
        /// HKEY_LOCAL_MACHINE and loads them into the combo box. Each name also names a subkey that
        /// cboConnections_SelectedIndexChanged opens later.
        /// </summary>
        private void SetControls()
        {
            string xkey = "Software\\RENBEMEX\\Protector\\COMPONENTDATABASE";
            // OpenSubKey returns null when the key is absent. The string then stays empty and the
            // list ends up with no items.
            RegistryKey xrk = Registry.LocalMachine.OpenSubKey(xkey);
            string xs_databaseConnection = string.Empty;
            if (xrk!=null)
            {
                xs_databaseConnection = xrk.GetValue("DATABASECONNECTIONS",string.Empty).ToString();
                xrk.Close();
            }
            // RemoveEmptyEntries drops blanks, so "LIVE,,TEST," gives two entries, "LIVE" and
            // "TEST".
            string[] xDatabaseConnections = xs_databaseConnection.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Clearing first means a second call does not duplicate the entries.
            cboConnections.Items.Clear();
            for (short i = 0; i < xDatabaseConnections.Length; i++)
            {
                if (!string.IsNullOrEmpty(xDatabaseConnections[i]))
                {
                    cboConnections.Items.Add(xDatabaseConnections[i]);
                }
            }
            // Setting SelectedIndex to 0 fires SelectedIndexChanged, which opens the connection
            // and runs the licence check. With no entries nothing is selected, and the Login
            // button keeps the disabled state the designer gave it.
            if (cboConnections.Items.Count > 0)
            {
                cboConnections.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Runs on every change of the selected connection. It restores the remembered user for
        /// that connection's subkey, and unless the stored password needs re-encrypting, it
        /// rebuilds the global connection and logger and reruns the whole licence check.
        /// </summary>
        private void cboConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                lblProgressText.Text = "Connecting Database...";

                string xkey = string.Empty;
                // The subkey path is the shared base path plus the trimmed connection name, so
                // every connection keeps its own Remember Me, Login UserId and Password values.
                xkey = @"Software\RENBEMEX\Protector\COMPONENTDATABASE\" + cboConnections.Text.Trim();
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(xkey);

                // btnLogin_Click writes "Remember Me" with SetValue(bool), which stores the text
                // "True" or "False"; Convert.ToBoolean turns that text back into a flag.
                checkBox1.Checked = Convert.ToBoolean(rk.GetValue("Remember Me", false));

                if (checkBox1.Checked)
                {
                    txtLogin.Text = rk.GetValue("Login UserId", "").ToString();
                }

                // After this line the checkbox only shows whether the login box holds text. Text
                // left over from an earlier selection also counts.
                checkBox1.Checked = txtLogin.Text != "";

                string xc_password = rk.GetValue("Password", string.Empty).ToString();

                rk.Close();

                // When Cryptography.UseRC2 is on and the stored password is exactly 100 characters
                // long, the user is told to update the encryption with a separate utility, and
                // login stays disabled. No connection is opened and no licence check runs on this
                // path.
                if (Cryptography.UseRC2 && xc_password.Length == 100)
                {
                    MessageBox.Show("Password encryption is required to updated. Use ProtectorDBUtility to update password encryption and relogin.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

                    // Disable Login & Remember Me checkbox
                    disableLogin(true);
                }
                else
                {
                    // The inputs stay disabled while the connection opens; doLicenseCheck turns
                    // them back on through disableLogin(false) at its start.
                    txtLogin.Enabled = false;
                    txtPassword.Enabled = false;
                    btnLogin.Enabled = false;

                    //Load connection
                    GlobalVariables.Connection = new ProtectorConnection(cboConnections.Text.Trim());

                    // Closes the logger from a previous selection before a new one replaces it in
                    // the shared global.
                    if (GlobalVariables.logger != null)
                    {
                        GlobalVariables.logger.Close();
                    }
                    
                    // Writes one log file per product per day, named ProductName_ddMMyyyy.txt
                    // under ApplicationLog. TrimEnd removes a trailing backslash, so an
                    // ApplicationPath of "C:\App\" still gives a single separator:
                    // "C:\App\ApplicationLog\...".
                    GlobalVariables.logger = new FileLogger(string.Format("{0}\\ApplicationLog\\{1}_{2}.txt", GlobalVariables.Connection.ApplicationPath.TrimEnd(new char[] { '\\' }), Application.ProductName ,DateTime.Now.ToString("ddMMyyyy")));

                    doLicenseCheck();
                }
            }
            catch (DBException dbEx)
            {
                // A DBException can be raised before the new logger is assigned, for example while
                // the connection is being built, so the logger is checked for null first.
                if (GlobalVariables.logger != null)
                {
                    GlobalVariables.logger.Write(dbEx);
                }
                MessageBox.Show(dbEx.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                // Any other failure is flashed to the user and written to the general log; the
                // form stays open with the inputs still disabled.
                GenericMethods.FlashMessage("Error Occured: " + ex.Message, this, true);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);
            }
        }

        /// <summary>
        /// Builds the list of licensed exchange codes from the digits of s_LicExchangeCode and
        /// makes v_Exchange match it. For each 1-based position p holding digit d, the LicenseParam
        /// rows with n_No = p and n_Value = d are looked up. The third column of a single match is
        /// added to a comma list. If the view exists and already lists the same codes, nothing
        /// changes. Otherwise the view is dropped and recreated, except under the main product
        /// name, where login is disabled instead.
        /// </summary>
        private void CreateView(string s_LicExchangeCode)
        {
            try
            {
                bool b = true;
                int n_CheckViewExists = 0;
                string s = string.Empty;
                string xs_LicExchangeCode = "";

                // The query result is used as a flag: 1 sends the code through the comparison
                // below, 0 goes straight to the rebuild branch.
                n_CheckViewExists = Convert.ToInt16(GlobalVariables.Connection.ExecuteScalar("exec sp_GetInlineQueryData 'ISNOTEXISTS_V_ExchangeThenCreate'"));
                // The whole LicenseParam table is loaded once; RowFilter then narrows it for each
                // position without another database round trip.
                DataView dvExchange = new DataView(GlobalVariables.Connection.GetDataSet("exec sp_GetInlineQueryData 'LicenseParam'").Tables[0]);

                for (int i = 0; i < s_LicExchangeCode.Length; i++)
                {
                    // Each character must be a decimal digit, or Convert.ToInt16 throws and the
                    // catch below logs the error. For "30", position 1 has value 3 and position 2
                    // has value 0.
                    int n_LicExchangeCode = Convert.ToInt16(s_LicExchangeCode.Substring(i, 1));
                    int Ps_No = i + 1;
                    dvExchange.RowFilter = "n_No = " + Ps_No + " AND n_Value = " + n_LicExchangeCode;
                    // Only an exact single match adds a code; a position with zero or several
                    // matching rows adds nothing.
                    if (dvExchange.ToTable().Rows.Count == 1)
                    {
                        DataView Dv_Temp = dvExchange;
                        foreach (DataRow row in Dv_Temp.ToTable().Rows)
                        {
                            // Column index 2 holds the code. If position 1 maps to "A" and
                            // position 3 maps to "C", the list becomes "A,C,".
                            xs_LicExchangeCode = xs_LicExchangeCode + row[2] + ",";
                        }
                    }
                }
                
                
                if (n_CheckViewExists == 1)
                {
                    // Collects column 1 of every row in the current exchange list into a
                    // comma-separated string.
                    SqlDataReader objReader = GlobalVariables.Connection.ExecuteReader("exec sp_GetInlineQueryData 'Exchange'");
                    while (objReader.Read())
                    {
                        s += objReader[1].ToString() + ",";
                    }
                    objReader.Close();

                    // Both lists lose their trailing comma here, so the splits below produce no
                    // empty last element.
                    s = s.TrimEnd(new char[] { ',' });
                    xs_LicExchangeCode = xs_LicExchangeCode.Substring(0, xs_LicExchangeCode.Length - 1);

                    string[] xa_licArray = xs_LicExchangeCode.Split(new char[]{','});
                    string[] xa_existingExchArray = s.Split(new char[]{','});
                    // Both arrays are sorted before SequenceEqual, so only the set of codes and
                    // their counts matter: licensed "B,A" equals existing "A,B". Duplicates must
                    // appear the same number of times on both sides.
                    Array.Sort(xa_licArray);
                    Array.Sort(xa_existingExchArray);
                    xa_licArray = xa_licArray.Where(ex => { return !string.IsNullOrEmpty(ex); }).ToArray();
                    b = xa_existingExchArray.SequenceEqual(xa_licArray);

                    // A mismatch moves the code to the rebuild branch below, using the same flag
                    // as a missing view.
                    if(!b)
                        n_CheckViewExists = 0; //to handle single AND multiple license change transition
                    else
                        n_CheckViewExists = 1; //to handle single AND multiple license change transition
                }

                // Rebuild branch, reached when the view was missing at the start or its codes
                // differ from the licence.
                if (n_CheckViewExists == 0)
                {
                    // The main product never rebuilds the view. It disables login and points the
                    // user to the admin application, and returns before anything is dropped.
                    if (Application.ProductName == "NewProtector")
                    {
                        disableLogin(true);
                        GenericMethods.FlashMessage("Please run ProtectorAdmin to check the segment access. ", this, true);
                        lblProgressText.Text = "Please run ProtectorAdmin to check the segment access...";
                        return;
                    }
                    lblProgressText.Text = "Checking Updating New License Segments...";
                    progressBar1.Value = 90;
                    // The existing view is dropped first, so the CREATE VIEW below does not fail
                    // because the name is already taken.
                    GlobalVariables.Connection.ExecuteScalar("exec sp_GetInlineQueryData 'ISEXISTS_V_ExchangeThenDrop'");

                    if (GlobalVariables.Gs_Manager != "Example Vendor Co.")

                        xs_LicExchangeCode = xs_LicExchangeCode.Substring(0, xs_LicExchangeCode.Length - 1);

                    string[] arr = xs_LicExchangeCode.Split(new char[] { ',' });
                    // Sorting gives the codes a stable order inside the IN list.
                    Array.Sort(arr);

                    xs_LicExchangeCode = "";

                    for (int i = 0; i < arr.Length; i++)
                    {
                        // Each code is wrapped in single quotes with a trailing comma: ["A","C"]
                        // becomes "'A','C',". The Substring at the next statement cuts the last
                        // comma, giving IN ('A','C').
                        xs_LicExchangeCode += "'" + arr[i] + "'" + ",";
                    }

                    string xs_queryString;
                    xs_queryString = "CREATE VIEW v_Exchange WITH ENCRYPTION " +
                        " As " +

                         " SELECT TOP 100  n_ExNo, s_Code, s_Name, s_MemberCode, n_MarginAlertOn " +
                         "  FROM   tb_Exchange WITH(NOLOCK) ";
                    xs_queryString  = xs_queryString + "WHERE s_Code IN ( " + xs_LicExchangeCode.Substring(0, xs_LicExchangeCode.Length - 1) + " )";

                    // SQL Server allows ORDER BY inside a view only together with TOP, which is
                    // why the view selects TOP 100 rows.
                    xs_queryString += " ORDER  BY s_Name ";

                    // ExecuteScalar is used here only to run the DDL statement; its result is
                    // ignored.
                    GlobalVariables.Connection.ExecuteScalar(xs_queryString);
                }

                // b starts true and is cleared only when the comparison above finds a difference.
                if (b)
                {
                    lblProgressText.Text = "No new licensed segments detected...";
                    progressBar1.Value = 90;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not shown to the user; doLicenseCheck carries on with its
                // next stage after this returns.
                GlobalVariables.logger.Write(MessageType.Error, "Protector Exchange View Error.");
                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);
            }
        }

        /// <summary>
        /// Runs the licence and environment checks in stages, moving the progress bar from 20 up to
        /// 100. A stage that fails shows a message, calls disableLogin(true) and returns. Any
        /// unexpected exception closes the form. It also sets the shared feature flags, the manager
        /// name and SystemParam that the login code reads.
        /// </summary>
        private void doLicenseCheck()
        {
            try
            {
             
                ElvoVioing.ElvoVioe.LICInfoStruct licenseInfo = new ElvoVioing.ElvoVioe.LICInfoStruct();
                string licenceFilePath = "";

                // Turns the inputs and the Login button back on before the checks; each failing
                // stage below turns them off again.
                disableLogin(false);

                lblProgressText.Text = "Loading database version...";
                // LoadDBVersion fills GlobalVariables.DBVersion, and the version label is switched
                // from the product version to that value.
                GenericMethods.LoadDBVersion();
                lblVersion.Text = GlobalVariables.DBVersion.ToString();

                lblProgressText.Text = "Verifying license...";
                progressBar1.Value = 20;

                // The folder name is appended without a separator, so ApplicationPath is expected
                // to end in a backslash here.
                licenceFilePath = GlobalVariables.Connection.ApplicationPath + "License\\";

                // The licence structure is filled only when the file exists; the next check stops
                // the login when it does not.
                if (System.IO.File.Exists(licenceFilePath + "FT_LicInfo_1.bmp"))
                {
                    licenseInfo = new ElvoVioing.ElvoVioe(licenceFilePath + "FT_LicInfo_1.bmp").GetlicInfoStruct;
                }

                if (!System.IO.File.Exists(licenceFilePath + "FT_LicInfo_1.bmp"))
                {
                    GenericMethods.FlashMessage("Licence Path has not been set. Please contact System Administrator.", this, true);
                    disableLogin(true);
                    return;
                }

                lblProgressText.Text = "Verifying Product...";
                progressBar1.Value = 30;
                // ProductNo is text, so the enum value is converted to its decimal string before
                // the comparison.
                if (licenseInfo.ProductNo != ((int)Enumerators.License.New_Protector).ToString()) //"11")
                {
                    GenericMethods.FlashMessage("This Product's Licence doesn't Match. Please contact your vendor.", this, true);
                    disableLogin(true);
                    return;
                }
                // The licence's message text becomes the manager name. It is shown under "Licensed
                // To" and is later compared, escaped and sent to the database.
                GlobalVariables.Gs_Manager = licenseInfo.MessageText;
                lblManagerCode.Text = GlobalVariables.Gs_Manager;

                lblProgressText.Text = "Getting Firm Name ....";
                progressBar1.Value = 40;

                lblProgressText.Text = "Checking License Period...";
                progressBar1.Value = 50;
                DateTime Ld_ServerDate;
                DateTime Ld_LicenceEndDate;
                int Ln_DaysRemaining;

                // ParseExact accepts only dd-MM-yyyy with the invariant culture; any other format
                // throws, and the catch then closes the form.
                Ld_LicenceEndDate = DateTime.ParseExact(licenseInfo.ExpiryDate, "dd-MM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);

                lblProgressText.Text = "Checking Period For License Renewal...";
                progressBar1.Value = 60;

                // The remaining days are measured against the database server's date, not the
                // local clock.
                Ld_ServerDate = GenericMethods.GetServerDate();

                // Ceiling rounds partial days up: a gap of 1.25 days gives 2 and 0.5 gives 1. A
                // gap of -0.5 days (half a day past expiry) gives 0 and counts as "expires today",
                // while -1.2 gives -1 and counts as expired.
                Ln_DaysRemaining = Convert.ToInt32(Math.Ceiling((Ld_LicenceEndDate.Subtract(Ld_ServerDate)).TotalDays));

                // Inside the 15-day window the user only gets a warning; login is blocked only
                // when the count is negative.
                if (Ln_DaysRemaining <= 15)
                {
                    if (Ln_DaysRemaining < 0)
                    {
                        GenericMethods.FlashMessage(" Your License Period has Expired.\r\n Please Contact Your Vendor.", this, true);
                        disableLogin(true);
                        return;
                    }
                    else if (Ln_DaysRemaining == 0)
                    {
                        GenericMethods.FlashMessage("Your License Expires today. Please contact Your Vendor for Renewal of License.", this, true);
                    }
                    else
                    {
                        GenericMethods.FlashMessage("Your License is due to Expire in the next " + Ln_DaysRemaining + " days. Please contact Your Vendor for Renewal of License.", this, true);
                    }
                }

                lblProgressText.Text = "Loading FeatureSet...";
                progressBar1.Value = 70;

                string xs_licFeatureSet;

                xs_licFeatureSet = licenseInfo.FeatureSet;

                //It will allow hoot string like '2011572000000000000000000000000000~543241~|8|MGV' 
                if (!string.IsNullOrEmpty(xs_licFeatureSet))
                {
                    // Only the text before the first '|' is kept: "123|8|X" becomes "123". The
                    // digit positions below are counted 0-based in that part.
                    xs_licFeatureSet = xs_licFeatureSet.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0];
                }

                // A '0' at index 6 means the database must pass checkMultiUser, which fails when
                // sp_CheckNoOfLogins returns any row. A string shorter than 7 characters makes
                // Substring throw, and the form closes.
                if (Convert.ToInt16(xs_licFeatureSet.Substring(6, 1)) == 0 && !checkMultiUser())
                {
                    GenericMethods.FlashMessage("You do not have a Multi User License for The Product. Please Contact your System Administrator.", this, true);
                    disableLogin(true);
                    return;
                }

                // Any non-zero digit at index 7 sets Gb_RMS; the digit at index 9 likewise sets
                // Gb_EProtector.
                if (Convert.ToInt16(xs_licFeatureSet.Substring(7, 1)) == 0)
                {
                    GlobalVariables.Gb_RMS = false;
                }
                else
                {
                    GlobalVariables.Gb_RMS = true;
                }

                if (Convert.ToInt16(xs_licFeatureSet.Substring(9, 1)) == 0)
                {
                    GlobalVariables.Gb_EProtector = false;
                }
                else
                {
                    GlobalVariables.Gb_EProtector = true;
                }

                // These flags are reset on every check, so switching connection does not carry
                // over flags from an earlier licence. Gb_NCMSOnline is set true here in every
                // case.
                GlobalVariables.Gb_Greek = false;
                GlobalVariables.Gb_AutoRMS = false;
                GlobalVariables.Gb_NCMSOnline = true;

                // Indexes 11 and 12 are read only for strings longer than 11 characters; shorter
                // ones keep the defaults set just above.
                if(xs_licFeatureSet.Length>11)
                {
                    if (Convert.ToInt16(xs_licFeatureSet.Substring(11, 1)) == 0)
                    {
                        GlobalVariables.Gb_Greek = false;
                    }
                    else
                    {
                        GlobalVariables.Gb_Greek = true;
                    }
                    if (Convert.ToInt16(xs_licFeatureSet.Substring(12, 1)) == 0)
                    {
                        GlobalVariables.Gb_AutoRMS = false;
                    }
                    else
                    {
                        GlobalVariables.Gb_AutoRMS = true;
                    }
                }

                lblProgressText.Text = "Loading Segments...";               
                progressBar1.Value = 80;

                
                // Under the admin product name, the view is rebuilt through CreateView for every
                // manager name except one specific value. For that value the code instead writes
                // the user name, host address, feature string and manager name to the log.
                if (Application.ProductName =="ProtectorAdmin") 
                {
                    if (GlobalVariables.Gs_Manager != "OBTERO BANK Ltd.") 
                    {  
                        CreateView(xs_licFeatureSet);      
                    }
                
                    if (GlobalVariables.Gs_Manager == "OBTERO BANK Ltd.")
                    { 
                        // When the host has more than one address the second one is used,
                        // otherwise the first; captureUserLog and btnLogin_Click pick the address
                        // the same way.
                        IPHostEntry iphostentry = Dns.GetHostEntry(Environment.MachineName);
                        string s_IpAddress = string.Empty;

                        if (iphostentry.AddressList.Length > 1)
                            s_IpAddress = iphostentry.AddressList[1].ToString();
                        else
                            s_IpAddress = iphostentry.AddressList[0].ToString();


                        string s_str = string.Format("UserName : {0} , IPAddress : {1} , Value : {2} ,Name : {3}", txtLogin.Text, s_IpAddress, xs_licFeatureSet, GlobalVariables.Gs_Manager);

                        if (GlobalVariables.logger != null)
                        {
                            GlobalVariables.logger.Write(MessageType.Information, s_str);
                        } 
                    }
                }


                
                if (Application.ProductName == "NewProtector") 
                {
                    // The view-existence flag is read before CreateView runs, so the block below
                    // reacts to the state before any rebuild.
                    short n_CheckViewExists = Convert.ToInt16(GlobalVariables.Connection.ExecuteScalar("exec sp_GetInlineQueryData 'ISNOTEXISTS_V_ExchangeThenCreate'"));

                    if (GlobalVariables.Gs_Manager != "OBTERO BANK Ltd.")
                    {
                        CreateView(xs_licFeatureSet);

                    }


                    // A view that was missing before CreateView blocks login under the main
                    // product, even if CreateView has already shown its own message.
                    if (n_CheckViewExists == 0)
                    {
                        GenericMethods.FlashMessage("Please run ProtectorAdmin to check the segment access. ", this, true);
                        disableLogin(true);
                        lblProgressText.Text = "Please run ProtectorAdmin to check the segment access. ...";
                        return;
                    }
                }


                lblProgressText.Text = "Verfiying Manager name...";
                // When the query returns 1, the manager name is written to the database. Single
                // quotes are doubled to keep the SQL literal intact: A'B becomes A''B.
                if (Convert.ToInt16(GlobalVariables.Connection.ExecuteScalar("exec sp_GetInlineQueryData 'ISElvoVioe'")) == 1)
                {
                    string s_MngQry = "exec sp_GetParametrizedInlineQueryData @Ps_QueryName='Upd_tb_Manager',@Ps_Param3='" + GlobalVariables.Gs_Manager.Replace("'", "''") + "'";
                    GlobalVariables.Connection.ExecuteNonQuery(s_MngQry);
                }

                // The manager name must pass the CheckClientLicense query with a result of exactly
                // 1; anything else blocks login.
                if (Convert.ToInt16(GlobalVariables.Connection.ExecuteScalar("exec sp_GetParametrizedInlineQueryData @Ps_QueryName='CheckClientLicense',@Ps_Param3='" + GlobalVariables.Gs_Manager.ToString().Replace("'", "''") + "'")) != 1)
                {
                    MessageBox.Show(this, "This Client's Licence doesn't Match. Please contact your vendor.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    disableLogin(true);
                    return;
                }

                // SystemParam is filled here. btnLogin_Click, IsLDAPAuthentication, captureUserLog
                // and the password checks index it directly, so a login can only work after this
                // stage has run.
                GenericMethods.FillSysParamDictionery();

                // Key 1000001 is checked with ContainsKey first; the later lookups of keys such as
                // 96, 97 and 131 cast the value directly.
                if (GlobalVariables.SystemParam.ContainsKey(1000001) && Convert.ToBoolean(GlobalVariables.SystemParam[1000001]))
                {
                    MessageBox.Show("Login is restricted. Please use Single Sign on Application to Log On.", "New Protector", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    disableLogin(true);
                    return;
                }

                // Every stage has passed: the progress bar is hidden and the Login button is
                // enabled.
                progressBar1.Value = 100;
                lblProgressText.Text = "Checking Complete...";   
                progressBar1.Visible = false;
                btnLogin.Enabled = true;
                lblProgressText.Text = "";

                // When key 96 is true, the login box is filled with the Windows user name; the
                // same key switches on the LDAP check in IsLDAPAuthentication.
                if ((bool)GlobalVariables.SystemParam[96])
                {
                    txtLogin.Text = Environment.UserName;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the staged checks closes the form after the error is shown and
                // logged.
                GenericMethods.FlashMessage(ex.Message + "\n Please contact System Administrator", this, true);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);

                this.Close();
            }
        }

        /// <summary>
        /// Passing true disables the two text boxes, the Remember Me box and the Login button;
        /// passing false enables all four. Cancel is never touched, so the user can always leave.
        /// </summary>
        private void disableLogin(bool disable)
        {
            txtLogin.Enabled = !disable;
            txtPassword.Enabled = !disable;
            checkBox1.Enabled = !disable;
            btnLogin.Enabled = !disable;
        }

        /// <summary>
        /// ExitThread ends the message loop of this thread; the button's designer DialogResult is
        /// Cancel as well.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Application.ExitThread();
        }

        /// <summary>
        /// Handles one login attempt in this order: version check, blank-field checks, DoLogin, the
        /// optional LDAP check, the single-session rule, saving Remember Me, setting DialogResult
        /// OK, then the first-login and password-age prompts and the session record. Paths that
        /// return early re-enable the inputs themselves; the others fall through to the lines after
        /// the catch blocks.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            Control xFocusControl = txtLogin;

            try
            {
                // A front-end and back-end version mismatch stops the attempt before any input is
                // disabled or any global is written.
                if (!GenericMethods.Gfn_VersionControl())
                {
                    MessageBox.Show("Back-end version doesn't match with Front-end Version", "NewProtector", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }


                // The connection key and the raw credentials are copied into globals before any
                // validation runs.
                GlobalVariables.Gs_MRBConnectionKey = cboConnections.Text;

                GlobalVariables.Gs_MRBLoginUser = txtLogin.Text;
                GlobalVariables.Gs_MRBLoginPwd = txtPassword.Text;

                // The inputs are disabled while the attempt runs. The lines after the catch blocks
                // turn them back on, and so does each early return below.
                btnLogin.Enabled = false;
                txtLogin.Enabled = false;
                txtPassword.Enabled = false;

                lblProgressText.Visible = true;
                lblProgressText.ForeColor = System.Drawing.Color.Blue;
                lblProgressText.Text = "Authenticating user...";
                errorProvider1.Clear();

                //Check for login user name
                if (string.IsNullOrEmpty(txtLogin.Text))
                {
                    // A blank login id stops the attempt; the message goes both to the error icon
                    // and to the status label.
                    errorProvider1.SetError(txtLogin, "Login ID cannot be blank.");
                    xFocusControl = txtLogin;
                    lblProgressText.Text = errorProvider1.GetError(txtLogin);
                }
                //Check for password
                else if (string.IsNullOrEmpty(txtPassword.Text) && !(bool)GlobalVariables.SystemParam[131])
                {
                    // A blank password is allowed when SystemParam key 131 is true. The same key
                    // lets IsValidateCredentials accept an empty password through the directory
                    // lookup.
                    errorProvider1.SetError(txtPassword, "Password cannot be blank.");
                    xFocusControl = txtPassword;
                    lblProgressText.Text = errorProvider1.GetError(txtPassword);
                }
                else
                {
                    DataTable dt = new DataTable();
                    // GetAuthenticationType returns an empty string for "sa", for unknown users
                    // and on error; DoLogin then gets "P". A DBValidation raised by this call is
                    // handled by the first catch block.
                    string s_AuthenticationType = GetAuthenticationType();
                    loggedInUser = UsersMaster.DoLogin(
                        txtLogin.Text, txtPassword.Text.ToString(), allowOnlyCorporateUser,
                        !string.IsNullOrEmpty(s_AuthenticationType) ? s_AuthenticationType : "P", ref dt
                        );
                    #region Ldap Logon

                    // The LDAP check runs only when key 96 is on for a non-"sa" user and the
                    // stored type is "L". TrimEnd lets a padded value such as "L  " match.
                    if (IsLDAPAuthentication() && s_AuthenticationType.TrimEnd() == "L")
                    {
                        string UserName = GetloggedinUserName();
                        string DomainName = GetloggedinDomainName();

                        // The domain stored on the user record takes priority; when it is empty,
                        // the domain of the machine is used.
                        if (!IsValidateCredentials(txtLogin.Text.Trim(), txtPassword.Text.Trim(), !string.IsNullOrEmpty(loggedInUser.DomainName) ? loggedInUser.DomainName : DomainName))
                        {
                            errorProvider1.SetError(txtPassword, "LDAP Authentication Failed. Please Try Again..");
                            xFocusControl = txtPassword;
                            lblProgressText.Text = errorProvider1.GetError(txtPassword);
                            // On failure the password is cleared and the inputs are re-enabled
                            // here, because the return skips the common tail after the catch
                            // blocks.
                            lblProgressText.ForeColor = System.Drawing.Color.Red;
                            txtPassword.Text = "";
                            txtLogin.Enabled = true;
                            txtPassword.Enabled = true;
                            btnLogin.Enabled = true;

                            return;
                        }
                    }
                    #endregion Ldap Logon

                    //single login code
                    if ((bool)GlobalVariables.SystemParam[97])
                    {
                        string s_Usersessionqry = string.Empty;
                        string s_HostName = string.Empty;
                        string s_LoginIPAddress = string.Empty;
                        string s_CurrentHostName;
                        s_CurrentHostName = string.Empty;

                        // The host lookup runs whenever key 97 is on, but its address is used only
                        // when a live session is found.
                        IPHostEntry iphostentry = Dns.GetHostEntry(Environment.MachineName);
                        string s_IpAddress = string.Empty;

                        // IsAlreadyLoggedIn fills the three host values from the first row of any
                        // live session. It returns false on error, so a lookup failure lets the
                        // login continue.
                        if (IsAlreadyLoggedIn(ref s_HostName, ref s_LoginIPAddress, ref s_CurrentHostName))
                        {
                            if (iphostentry.AddressList.Length > 1)
                                s_IpAddress = iphostentry.AddressList[1].ToString();
                            else
                                s_IpAddress = iphostentry.AddressList[0].ToString();


                            // A live session on the same host can be ended by the user; a session
                            // on a different host always blocks the attempt.
                            if (s_HostName.Trim() == s_CurrentHostName.Trim())
                            {
                                if (MessageBox.Show("You are already Logged-In. Do you want to forcefully LogOut? \r\nClick YES to kill previous session.", "Single Login", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                {
                                    // "A" marks the admin product and "N" any other;
                                    // IsAlreadyLoggedIn, captureUserLog and
                                    // DisplayLastLoginLogoutTime use the same mapping.
                                    string s_Application = Application.ProductName == "ProtectorAdmin" ? "A" : "N";
                                    s_Usersessionqry = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'KillUserSessionOnLogOut', @Pn_Param1 = {0},@Ps_Param3 = {1}", loggedInUser.UserNo, s_Application);
                                    // The session is ended through a cloned connection that is
                                    // opened and closed just for this one statement.
                                    ProtectorConnection pConnKillSess = GlobalVariables.Connection.Clone(false, true);
                                    pConnKillSess.Open();
                                    int result = pConnKillSess.ExecuteNonQuery(s_Usersessionqry);
                                    pConnKillSess.Close();
                                    // If no row was affected a message is shown, but the login
                                    // still continues.
                                    if (result == 0)
                                        GenericMethods.FlashMessage("Error While Killing Previous Session.", this, true);
                                }
                                else
                                {
                                    lblProgressText.Text = "User is already logged in.";
                                    txtLogin.Enabled = true;
                                    txtPassword.Enabled = true;
                                    btnLogin.Enabled = true;

                                    xFocusControl.Focus();
                                    return;
                                }
                            }
                            else
                            {
                                // The "sa" account and other users differ only in the message
                                // text; both clear the password, re-enable the inputs and Cancel,
                                // and stop.
                                if (txtLogin.Text.ToLower().Trim() == "sa")
                                {
                                    GenericMethods.FlashMessage(string.Format("You are already logged in from {0} - {1}.", s_LoginIPAddress, s_HostName), this, true);
                                    lblProgressText.Text = "You are already logged in.";
                                    txtPassword.Text = "";
                                    txtLogin.Enabled = true;
                                    txtPassword.Enabled = true;
                                    btnLogin.Enabled = true;
                                    btnCancel.Enabled = true;
                                    return;
                                }
                                else
                                {
                                    GenericMethods.FlashMessage(string.Format("User already logged in from {0} - {1}. Please contact your administrator to release logged-In.", s_LoginIPAddress, s_HostName), this, true);
                                    lblProgressText.Text = "User is already logged in.";
                                    txtPassword.Text = "";
                                    txtLogin.Enabled = true;
                                    txtPassword.Enabled = true;
                                    btnLogin.Enabled = true;
                                    btnCancel.Enabled = true;
                                    return;
                                }
                            }
                        }
                    }

                    // The password box is cleared once the session checks have passed, before the
                    // user settings are saved.
                    txtPassword.Text = string.Empty;

                    //Load exchanges into dictionary
                    GenericMethods.FillExchangeDictionery(loggedInUser.UserNo);
                    //Store user preferences

                    RegistryKey lobjKey = GlobalVariables.RegKey.CreateSubKey(@"COMPONENTDATABASE\" + GlobalVariables.Connection.ConnectionKey);
                    // "Remember Me" is written as a bool, which the registry stores as "True" or
                    // "False" text; cboConnections_SelectedIndexChanged reads it back with
                    // Convert.ToBoolean.
                    lobjKey.SetValue("Remember Me", checkBox1.Checked);

                    if (checkBox1.Checked)
                    {
                        lblProgressText.Text = "Saving user details...";
                        lobjKey.SetValue("Login UserId", txtLogin.Text);
                    }
                    else
                    {
                        // With Remember Me off, both values are removed; passing false means no
                        // exception is thrown when a value is already missing.
                        lobjKey.DeleteValue("Login UserId", false);
                        lobjKey.DeleteValue("Remember Me", false);
                    }
                    lobjKey.Close();

                    //Create period application log folder if not found
                    if (!Directory.Exists(GlobalVariables.Connection.ApplicationPath + @"ApplicationLog"))
                    {
                        // Makes sure the ApplicationLog folder exists under the connection's
                        // application path.
                        Directory.CreateDirectory(GlobalVariables.Connection.ApplicationPath + @"ApplicationLog");
                    }
                    lblProgressText.Text = "Starting application...";
                    // DoEvents lets the status label repaint before the blocking prompts and
                    // database calls that follow.
                    Application.DoEvents();
                    // DialogResult is set before the follow-up prompts. A modal form then closes
                    // once this handler returns, even when the steps below only show messages.
                    this.DialogResult = DialogResult.OK;

                    // "sa" skips the first-login and password-age checks and goes straight to the
                    // last-login message and the session record.
                    if (txtLogin.Text.ToLower() != "sa")
                    {
                        // When key 27 is on and column 1 of the first row from DoLogin is "1", the
                        // session is recorded first, then the change-password screen opens with
                        // s_CalledFrom set to "LoginPage", and the handler returns.
                        if ((bool)GlobalVariables.SystemParam[27] && dt.Rows[0][1].ToString() == "1")
                        {
                            captureUserLog();


                            MessageBox.Show("This is your first login attempt .\r\nClick OK to change your password in the screen that follows.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            //Change Password Screen 
                            NewProtector.GenericForms.ChangePassword m_objChildForm = new NewProtector.GenericForms.ChangePassword(txtLogin.Text)
                            {
                                s_CalledFrom = "LoginPage"
                            };
                            m_objChildForm.ShowDialog();
                            return;
                        }
                        else
                        {
                            // checkNullUserLoginTime sets either blPasswordChanged or
                            // Lb_ChangePassword, depending on which prompt it showed; the branch
                            // below reads both.
                            checkNullUserLoginTime();
                            // After the expired-password screen, the credential boxes are cleared
                            // and the session is still recorded.
                            if (blPasswordChanged)
                            {
                                txtLogin.Text = "";
                                txtPassword.Text = "";
                                btnLogin.Enabled = true;
                                btnCancel.Enabled = true;
                                captureUserLog();
                            }
                            else
                            {
                                // A false Lb_ChangePassword means checkNullUserLoginTime returned
                                // early from a prompt or failed; the user is told to log in again
                                // and the application exits.
                                if (!Lb_ChangePassword)
                                {
                                    lblLoginMessage.Text = "Password has been changed. Please login again.";
                                    GenericMethods.FlashMessage("Password has been changed. Please login again.", this, true);
                                    Application.Exit();
                                }
                                else
                                {
                                    DisplayLastLoginLogoutTime();
                                    captureUserLog();
                                }
                            }
                        }
                    }
                    else
                    {
                        DisplayLastLoginLogoutTime();
                        captureUserLog();
                    }
                }
            }
            catch (DBValidation vldEx)
            {
                // Only these DBValidation error numbers are shown, next to the password box. Any
                // other number leaves no message, and control falls through to the re-enabling
                // lines.
                if (vldEx.ErrorNo == 50000 || vldEx.ErrorNo == 50001 || vldEx.ErrorNo == 50002 || vldEx.ErrorNo == 50003 || vldEx.ErrorNo == 50011 || vldEx.ErrorNo == 50020) 
                {
                    xFocusControl = txtPassword;
                    errorProvider1.SetError(txtPassword, vldEx.Message);
                    lblProgressText.ForeColor = System.Drawing.Color.Red;
                    lblProgressText.Text = vldEx.Message;
                    txtPassword.Text = "";
                }
            }
            catch (Exception ex)
            {
                // Any other exception is flashed and logged, and the form is closed.
                GenericMethods.FlashMessage("Following Error Occured in btnLogin_Click: " + ex.Message, this, true);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);

                this.Close();
            }
            // Runs after every path that does not return early, success included: restores Accept
            // and Cancel, re-enables the inputs and refocuses the field chosen above.
            this.AcceptButton = btnLogin;
            this.CancelButton = btnCancel;
            txtLogin.Enabled = true;
            txtPassword.Enabled = true;
            btnLogin.Enabled = true;
            xFocusControl.Focus();
        }

        // Checks whether LDAP authentication is on or not.
        private bool IsLDAPAuthentication()
        {
            // True only when the login is not "sa" and SystemParam key 96 is true. A missing key
            // or a failed cast ends in the catch, which returns false.
            bool b_Active = false;
            DataSet ds = new DataSet();
            try
            {
                // txtLogin forces upper case, so a typed "SA" is lowered before it is compared
                // with "sa".
                if (txtLogin.Text.ToLower() != "sa")
                {
                    if ((bool)GlobalVariables.SystemParam[96])
                    {
                        b_Active = true;
                        ds.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                GenericMethods.FlashMessage("Following Error Occured In Fn_IsLDAPAuthentication : " + ex.Message, this, true);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);

                return false;
            }
            return b_Active;
        }

        // Checks whether the user already has a live session.
        private bool IsAlreadyLoggedIn(ref string s_LastHostName, ref string s_LastLoginIPAddress, ref string s_CurrentHostName)
        {
            // Any row from sp_CheckIsAlreadySessionAlive means a live session exists for this user
            // and application type. The first row's host, IP and current-host columns are copied
            // into the ref parameters, which stay unchanged when there is no row.
            bool b_isAlreadyLoggedIn = false;
            DataSet ds = new DataSet();
            string s_Qry = "";
            try
            {
                string s_Application = Application.ProductName == "ProtectorAdmin" ? "A" : "N";
                s_Qry = string.Format("exec sp_CheckIsAlreadySessionAlive {0},'{1}' ", loggedInUser.UserNo, s_Application);

                ds = GlobalVariables.Connection.GetDataSet(s_Qry);
                // With no result table, or an empty one, the user counts as not logged in.
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        b_isAlreadyLoggedIn = true;
                        s_LastHostName = ds.Tables[0].Rows[0]["s_HostName"].ToString();
                        s_LastLoginIPAddress = ds.Tables[0].Rows[0]["s_IP"].ToString();
                        s_CurrentHostName = ds.Tables[0].Rows[0]["s_CurrentHostName"].ToString();
                    }
                }
                ds.Clear();
            }
            catch (Exception ex)
            {
                GenericMethods.FlashMessage("Following Error Occured In Fn_isAlreadyLoggedIn : " + ex.Message, this, true);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);

                return false;
            }
            return b_isAlreadyLoggedIn;
        }

        /// <summary>
        /// Stores the login history of the user
        /// </summary>
        private void captureUserLog()
        {
            // Records the login through sp_CaptureUserLog and then updates the last login time.
            // When key 97 is absent or false the session flag is left out; otherwise
            // @Ps_IsSessionAlive = 'Y' is added, which IsAlreadyLoggedIn can later detect.
            DataSet ds = new DataSet();
            try
            {
                string s_Qry = "";
                string s_Application = Application.ProductName == "ProtectorAdmin" ? "A" : "N";

                IPHostEntry iphostentry = Dns.GetHostEntry(Environment.MachineName);
                // ContainsKey guards key 97 here, while btnLogin_Click casts the same key without
                // checking it.
                if (!GlobalVariables.SystemParam.ContainsKey(97) || !(bool)GlobalVariables.SystemParam[97])
                {
                    if (iphostentry.AddressList.Length > 1)
                        s_Qry = string.Format("EXEC sp_CaptureUserLog @Pn_UserNo = {0},@Ps_IP = '{1}',@Ps_LoginType='{4}',@Ps_NTId = '{2}\\{3}'", loggedInUser.UserNo, iphostentry.AddressList[1].ToString(), Environment.UserDomainName, Environment.UserName, s_Application);
                    else
                        s_Qry = string.Format("EXEC sp_CaptureUserLog @Pn_UserNo = {0},@Ps_IP = '{1}',@Ps_LoginType='{4}',@Ps_NTId = '{2}\\{3}'", loggedInUser.UserNo, iphostentry.AddressList[0].ToString(), Environment.UserDomainName, Environment.UserName, s_Application);
                }
                else
                {
                    if (iphostentry.AddressList.Length > 1)
                        s_Qry = string.Format("EXEC sp_CaptureUserLog @Pn_UserNo = {0},@Ps_IP = '{1}',@Ps_LoginType='{4}',@Ps_NTId = '{2}\\{3}',@Ps_IsSessionAlive = 'Y'", loggedInUser.UserNo, iphostentry.AddressList[1].ToString(), Environment.UserDomainName, Environment.UserName, s_Application);
                    else
                        s_Qry = string.Format("EXEC sp_CaptureUserLog @Pn_UserNo = {0},@Ps_IP = '{1}',@Ps_LoginType='{4}',@Ps_NTId = '{2}\\{3}',@Ps_IsSessionAlive = 'Y'", loggedInUser.UserNo, iphostentry.AddressList[0].ToString(), Environment.UserDomainName, Environment.UserName, s_Application);
                }

                ds = GlobalVariables.Connection.GetDataSet(s_Qry);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Each returned row overwrites SessionID, so the last row's value is kept.
                    loggedInUser.SessionID = Convert.ToInt64(dr["SessionID"].ToString());
                }

                ds.Clear();

                s_Qry = string.Format("EXEC sp_UpdateUserLastLoginTime @nUserNo = {0}", loggedInUser.UserNo);

                // Zero affected rows shows an error only for a non-zero UserNo; for UserNo 0 it
                // passes silently.
                if (GlobalVariables.Connection.ExecuteNonQuery(s_Qry) == 0 && loggedInUser.UserNo != 0)
                {
                    GenericMethods.FlashMessage("Error While Storing User Log.", this, true);
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the login that called this has already been
                // accepted.
                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);
            }
        }

        /// <summary>
        /// Passes the database name to sp_CheckNoOfLogins; any returned row means false. An error
        /// also returns false, and because doLicenseCheck only calls this when digit 6 is '0', a
        /// failure there blocks login.
        /// </summary>
        private bool checkMultiUser()
        {
            try
            {
                DataSet objDataSet = new DataSet();
                string s_Qry = string.Format("Exec sp_CheckNoOfLogins '{0}'", GlobalVariables.Connection.Database);
                objDataSet = GlobalVariables.Connection.GetDataSet(s_Qry);

                // Only the row count of the first table matters; the row contents are not read.
                if (objDataSet.Tables[0].Rows.Count > 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                GenericMethods.FlashMessage("Following Error Occured In Fn_CheckMultiUser : " + ex.Message, this, true);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);

                return false;
            }
        }
        /// <summary>
        /// Decides which password prompt, if any, follows a login. The last login time equal to a
        /// fixed sentinel string means the first login after a reset. Otherwise sp_ChkPwdExpiry
        /// returns an error code and the days left. Lb_ChangePassword is set only when no branch
        /// returns early.
        /// </summary>
        private void checkNullUserLoginTime()
        {
            DataSet ds;
            string s_Qry = "";
            string s_LasLoginTime = "";

            ds = new DataSet();
            short n_ErrorCode = 0;
            short n_DaysLeft = 0;
            try
            {
                // Each returned row overwrites s_LasLoginTime, so the last row wins; with no rows
                // the value stays empty and the expiry branch runs.
                s_Qry = string.Format("exec sp_GetParametrizedInlineQueryData 'GetLastLoginTime',{0}", loggedInUser.UserNo);
                ds = GlobalVariables.Connection.GetDataSet(s_Qry);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    s_LasLoginTime = dr["LastLoginTime"].ToString();
                }

                ds.Clear();
                if (s_LasLoginTime.Equals("01/01/1980 12:00:00 AM"))
                {
                    // With key 27 off, the sentinel case shows no prompt and falls through to
                    // setting Lb_ChangePassword.
                    if ((bool)GlobalVariables.SystemParam[27])
                    {
                        //To Change Password For FirstTime Login
                        MessageBox.Show("This is your first login attempt after a password reset. \r\nClick OK to change your password in the screen that follows.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        //Change Password Screen 
                        NewProtector.GenericForms.ChangePassword m_objChildForm = new NewProtector.GenericForms.ChangePassword(txtLogin.Text);
                        m_objChildForm.ShowDialog();
                        return;
                    }
                }
                else
                {
                    // Like the row loop above, the last row's ErrorCode and DaysLeft are the ones
                    // kept.
                    s_Qry = string.Format("Exec sp_ChkPwdExpiry @Pn_UserNo = {0}", loggedInUser.UserNo);
                    ds = GlobalVariables.Connection.GetDataSet(s_Qry);
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        n_ErrorCode = Convert.ToInt16(dr["ErrorCode"].ToString());
                        n_DaysLeft = Convert.ToInt16(dr["DaysLeft"].ToString());
                    }

                    // Code 1002 opens the change-password screen and sets blPasswordChanged, so
                    // btnLogin_Click takes the clear-and-record branch.
                    if (n_ErrorCode == 1002)
                    {
                        //Password expired
                        MessageBox.Show("Your Current Password Has Been Expired. \r\nPlease Enter New Password In The Following Screen .", "Login", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        //Change Password Screen 
                        NewProtector.GenericForms.ChangePassword m_objChildForm = new NewProtector.GenericForms.ChangePassword(txtLogin.Text)
                        {
                            s_CalledFrom = "LoginPage"
                        };
                        m_objChildForm.ShowDialog();
                        blPasswordChanged = true;
                        return;
                    }
                    else if (n_ErrorCode != 1000)
                    {
                        //Password Expiry
                        if (Convert.ToInt16(GlobalVariables.SystemParam[26]) != 0 && n_DaysLeft <= Convert.ToInt16(GlobalVariables.SystemParam[26]) && n_DaysLeft == 0)
                        {
                            // Reached when key 26 is non-zero and DaysLeft is 0. The
                            // change-password screen is mandatory here and Lb_ChangePassword stays
                            // false.
                            MessageBox.Show("Your Current Password Will Expire Today. \r\nPlease Enter New Password In The Following Screen .", "Login", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            //Change Password Screen 
                            NewProtector.GenericForms.ChangePassword m_objChildForm = new NewProtector.GenericForms.ChangePassword(txtLogin.Text)
                            {
                                s_CalledFrom = "LoginPage"
                            };
                            m_objChildForm.ShowDialog();
                            return;
                        }
                        else if (Convert.ToInt16(GlobalVariables.SystemParam[26]) != 0 && n_DaysLeft <= Convert.ToInt16(GlobalVariables.SystemParam[26]))
                        {
                            // Reached when DaysLeft is non-zero and at most key 26. With a window
                            // of 7, DaysLeft 3 gives this prompt and DaysLeft 10 gives none.
                            // Answering No falls through to setting Lb_ChangePassword.
                            DialogResult dlgRes = MessageBox.Show("Your Password Will Expire In " + n_DaysLeft + " Day(s). \r\nTo Change It Now Click On YES, To Proceed With Login Click NO.", "Login", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                            // The result is compared through its enum name, "Yes".
                            if (dlgRes.ToString() == "Yes")
                            {
                                //Change Password Screen 
                                NewProtector.GenericForms.ChangePassword m_objChildForm = new NewProtector.GenericForms.ChangePassword(txtLogin.Text)
                                {
                                    s_CalledFrom = "LoginPage"
                                };
                                m_objChildForm.ShowDialog();
                                return;
                            }
                        }
                    }
                }
                // Reached only when no branch above returned, which lets btnLogin_Click go on to
                // the last-login message.
                Lb_ChangePassword = true;
            }
            catch (Exception ex)
            {
                // On error Lb_ChangePassword keeps its previous value, which decides whether
                // btnLogin_Click exits the application.
                MessageBox.Show("Following Error Occured in Fn_CheckNullUserLoginTime: " + ex.Message, "Login", MessageBoxButtons.OK, MessageBoxIcon.Error);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);
            }
        }
        /// <summary>
        /// Selects the whole entry when the box gets focus, so typing replaces it.
        /// </summary>
        private void txtLogin_Enter(object sender, EventArgs e)
        {
            txtLogin.SelectionStart = 0;
            txtLogin.SelectionLength = txtLogin.Text.Length;
        }

        /// <summary>
        /// Same select-all behaviour as the login box.
        /// </summary>
        private void txtPassword_Enter(object sender, EventArgs e)
        {
            txtPassword.SelectionStart = 0;
            txtPassword.SelectionLength = txtPassword.Text.Length;
        }

        /// <summary>
        /// Shows the last login and logout times when SystemParam key 34 is true.
        /// </summary>
        private void DisplayLastLoginLogoutTime()
        {
            try
            {
                string strQuery = "";
                string SQry = "";
                string s_Application = Application.ProductName == "ProtectorAdmin" ? "A" : "N";
                // Key 34 is cast directly, so a missing key ends in the catch, which only writes
                // the log.
                if ((bool)GlobalVariables.SystemParam[34])
                {
                    strQuery = String.Format("exec sp_GetParametrizedInlineQueryData 'GetLastLoginLogoutTime',{0},0,0,NULL,'{1}'", LoggedInUser.UserNo, s_Application);
                    DataSet ds = new DataSet();
                    ds = GlobalVariables.Connection.GetDataSet(strQuery);
                    // No row, or an empty first column, counts as a first-ever login.
                    if (ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0][0].ToString() != "")
                    {
                        // Slashes become hyphens in both values: "a/b/c" is shown as "a-b-c".
                        SQry = "Last Login Time : " + ds.Tables[0].Rows[0][0].ToString().Replace("/", "-") + "\r\nLast Logout Time : " + ds.Tables[0].Rows[0][1].ToString().Replace("/", "-");
                    }
                    else
                    {
                        SQry = "You Have Logged In For The First Time";
                    }

                    MessageBox.Show(SQry, "NewProtector", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);
            }
        }

        #region Ldap Logon
        /// <summary>
        /// Win32 LogonUser from advapi32; returns true when Windows accepts the user name, domain
        /// and password.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern bool LogonUser(string userName, string domainName, string password, int LogonType, int LogonProvider, ref IntPtr phToken);
        /// <summary>
        /// Gets the domain name of the machine.
        /// </summary>
        /// <returns></returns>
        private string GetloggedinDomainName()
        {
            // The domain is taken from the machine's IP configuration; btnLogin_Click falls back
            // to it when the user record has no domain.
            return IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }
        private string GetloggedinUserName()
        {
            // Returns the name of the Windows account this process runs under.
            return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Checks a password with LogonUser when one is given. With an empty password and
        /// SystemParam key 131 on, it instead looks the user up in the directory and accepts only
        /// if the entry's SID is the current Windows user's. In every other case, and on any error,
        /// it returns false.
        /// </summary>
        private bool IsValidateCredentials(string userName, string password, string domainName)
        {
            bool b_Active = false;
            try
            {
                if (!string.IsNullOrEmpty(password))
                {
                    IntPtr token = IntPtr.Zero;
                    // The handle returned in token is not used further in this method.
                    b_Active = LogonUser(userName, domainName, password, 2, 0, ref token);
                }
                else if ((bool)GlobalVariables.SystemParam[131])
                {
                    // The domain name is passed as the searcher's search root.
                    DirectorySearcher mySearcher = new DirectorySearcher(domainName);
                    // The user name is escaped for the LDAP filter. Backslash is replaced first,
                    // so the backslashes added by the later replacements are not escaped again:
                    // "a*b" becomes "a\2ab".
                    string s_SafeUserName = userName.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
                    mySearcher.Filter = "(sAMAccountName=" + s_SafeUserName + ")";
                    mySearcher.PropertiesToLoad.Add("objectSid");
                    SearchResult res = mySearcher.FindOne();
                    // No match, or a match belonging to another account, leaves the result false.
                    if (res != null && IsCurrentWindowsAccount(res))
                    {
                        b_Active = true;
                    }
                }

            }
            catch (Exception ex)
            {
                GenericMethods.FlashMessage("Following Error Occured In IsValidateCredentials : " + ex.Message, this, true);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);

                return b_Active;
            }
            return b_Active;
        }

        // Checks whether the directory entry is the account of the current Windows session.
        private bool IsCurrentWindowsAccount(SearchResult res)
        {
            // An entry without an objectSid value, or whose first value is not a byte array, is
            // rejected.
            if (res.Properties["objectSid"] == null || res.Properties["objectSid"].Count == 0)
            {
                return false;
            }
            byte[] sidBytes = res.Properties["objectSid"][0] as byte[];
            if (sidBytes == null)
            {
                return false;
            }
            System.Security.Principal.SecurityIdentifier entrySid = new System.Security.Principal.SecurityIdentifier(sidBytes, 0);
            System.Security.Principal.SecurityIdentifier currentSid = System.Security.Principal.WindowsIdentity.GetCurrent().User;
            // The directory entry's SID must equal the user SID of the current Windows identity; a
            // null current SID returns false.
            return currentSid != null && currentSid.Equals(entrySid);
        }

        // Gets the authentication type configured for the user.
        private string GetAuthenticationType()
        {
            // Returns the user's stored authentication type, or an empty string for "sa", for a
            // user with no row, or on error; btnLogin_Click then uses "P".
            string s_activeDir = string.Empty;
            DataSet ds = new DataSet();
            string s_Qry = string.Empty;

            try
            {
                if (txtLogin.Text.ToLower() != "sa")
                {
                    // Single quotes in the login text are doubled so the id stays inside its SQL
                    // literal.
                    s_Qry = string.Format("exec sp_GetParametrizedInlineQueryData 'AuthenticationType',0,0,'{0}'", txtLogin.Text.Replace("'", "''"));
                    ds = GlobalVariables.Connection.GetDataSet(s_Qry);
                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            s_activeDir = ds.Tables[0].Rows[0]["s_AuthenticationType"].ToString();
                        }
                    }
                    ds.Clear();

                }
            }
            catch (Exception ex)
            {
                GenericMethods.FlashMessage("Following Error Occured In Fn_checkAuthenticationType : " + ex.Message, this, true);

                GenericMethods.Gfn_WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message.ToString() + " StackTrace: " + ex.StackTrace.ToString() + Environment.NewLine);

                return s_activeDir;
            }
            return s_activeDir;
        }
        #endregion Ldap Logon

        #region Designer
        /// <summary>
        /// Releases the designer components before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It wires the event handlers, starts the Login button disabled, forces
        /// the login box to upper case with at most 20 characters, masks the password box with a
        /// 100-character limit, and sets the Accept and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Login));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lblProgressText = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnLogin = new System.Windows.Forms.Button();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtLogin = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblLogin = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label5 = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblManagerCode = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cboConnections = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblConnectionName = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblLoginMessage = new System.Windows.Forms.Label();
            this.picProtector = new System.Windows.Forms.PictureBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picProtector)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblProgressText
            // 
            this.lblProgressText.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lblProgressText.BackColor = System.Drawing.Color.Transparent;
            this.lblProgressText.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProgressText.ForeColor = System.Drawing.Color.Navy;
            this.lblProgressText.Location = new System.Drawing.Point(293, 316);
            this.lblProgressText.Name = "lblProgressText";
            this.lblProgressText.Size = new System.Drawing.Size(267, 17);
            this.lblProgressText.TabIndex = 8;
            this.lblProgressText.Text = "Testing ....";
            this.lblProgressText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new System.Drawing.Point(472, 115);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnLogin
            // 
            this.btnLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLogin.BackColor = System.Drawing.Color.White;
            this.btnLogin.Enabled = false;
            this.btnLogin.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLogin.Location = new System.Drawing.Point(391, 115);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(75, 23);
            this.btnLogin.TabIndex = 7;
            this.btnLogin.Text = "&Login";
            this.btnLogin.UseVisualStyleBackColor = false;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // txtPassword
            // 
            this.txtPassword.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword.Location = new System.Drawing.Point(391, 65);
            this.txtPassword.MaxLength = 100;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(138, 20);
            this.txtPassword.TabIndex = 5;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.Enter += new System.EventHandler(this.txtPassword_Enter);
            // 
            // txtLogin
            // 
            this.txtLogin.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtLogin.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLogin.Location = new System.Drawing.Point(391, 43);
            this.txtLogin.MaxLength = 20;
            this.txtLogin.Name = "txtLogin";
            this.txtLogin.Size = new System.Drawing.Size(138, 20);
            this.txtLogin.TabIndex = 3;
            this.txtLogin.Enter += new System.EventHandler(this.txtLogin_Enter);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassword.ForeColor = System.Drawing.Color.Navy;
            this.lblPassword.Location = new System.Drawing.Point(312, 68);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(53, 13);
            this.lblPassword.TabIndex = 4;
            this.lblPassword.Text = "&Password";
            // 
            // lblLogin
            // 
            this.lblLogin.AutoSize = true;
            this.lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLogin.ForeColor = System.Drawing.Color.Navy;
            this.lblLogin.Location = new System.Drawing.Point(312, 46);
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Size = new System.Drawing.Size(43, 13);
            this.lblLogin.TabIndex = 2;
            this.lblLogin.Text = "&User ID";
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.progressBar1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.progressBar1.Location = new System.Drawing.Point(397, 316);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(163, 16);
            this.progressBar1.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = System.Drawing.Color.Navy;
            this.label5.Location = new System.Drawing.Point(14, 88);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(66, 13);
            this.label5.TabIndex = 11;
            this.label5.Text = "Licensed To";
            // 
            // lblVersion
            // 
            this.lblVersion.BackColor = System.Drawing.Color.Transparent;
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.ForeColor = System.Drawing.Color.Navy;
            this.lblVersion.Location = new System.Drawing.Point(86, 68);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(153, 15);
            this.lblVersion.TabIndex = 10;
            this.lblVersion.Text = " <version>";
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.lblProgressText);
            this.panel2.Controls.Add(this.progressBar1);
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Controls.Add(this.picProtector);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(564, 337);
            this.panel2.TabIndex = 0;
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.label6.AutoSize = true;
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.Navy;
            this.label6.Image = global::ProtectorBase.Properties.Resources._belnoZa_Status;
            this.label6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label6.Location = new System.Drawing.Point(3, 315);
            this.label6.Name = "label6";
            this.label6.Padding = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.label6.Size = new System.Drawing.Size(287, 16);
            this.label6.TabIndex = 8;
            this.label6.Text = "        Example Vendor Co. All rights reserved.";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblManagerCode);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cboConnections);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.lblVersion);
            this.groupBox1.Controls.Add(this.lblConnectionName);
            this.groupBox1.Controls.Add(this.checkBox1);
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Controls.Add(this.lblLoginMessage);
            this.groupBox1.Controls.Add(this.btnCancel);
            this.groupBox1.Controls.Add(this.btnLogin);
            this.groupBox1.Controls.Add(this.txtPassword);
            this.groupBox1.Controls.Add(this.txtLogin);
            this.groupBox1.Controls.Add(this.lblPassword);
            this.groupBox1.Controls.Add(this.lblLogin);
            this.groupBox1.Location = new System.Drawing.Point(4, 165);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(554, 147);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // lblManagerCode
            // 
            this.lblManagerCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblManagerCode.BackColor = System.Drawing.Color.Transparent;
            this.lblManagerCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblManagerCode.ForeColor = System.Drawing.Color.Navy;
            this.lblManagerCode.Location = new System.Drawing.Point(86, 88);
            this.lblManagerCode.Name = "lblManagerCode";
            this.lblManagerCode.Size = new System.Drawing.Size(153, 37);
            this.lblManagerCode.TabIndex = 12;
            this.lblManagerCode.Text = "Example Vendor Co.";
            // 
            // label1
            // 
            this.label1.AutoEllipsis = true;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(14, 68);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Version";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboConnections
            // 
            this.cboConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboConnections.Location = new System.Drawing.Point(89, 42);
            this.cboConnections.Name = "cboConnections";
            this.cboConnections.Size = new System.Drawing.Size(150, 21);
            this.cboConnections.TabIndex = 1;
            this.cboConnections.SelectedIndexChanged += new System.EventHandler(this.cboConnections_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Location = new System.Drawing.Point(246, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(2, 100);
            this.label2.TabIndex = 13;
            // 
            // lblConnectionName
            // 
            this.lblConnectionName.AutoEllipsis = true;
            this.lblConnectionName.AutoSize = true;
            this.lblConnectionName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConnectionName.ForeColor = System.Drawing.Color.Navy;
            this.lblConnectionName.Location = new System.Drawing.Point(14, 46);
            this.lblConnectionName.Name = "lblConnectionName";
            this.lblConnectionName.Size = new System.Drawing.Size(61, 13);
            this.lblConnectionName.TabIndex = 0;
            this.lblConnectionName.Text = "&Connection";
            this.lblConnectionName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBox1
            // 
            this.checkBox1.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBox1.ForeColor = System.Drawing.Color.Navy;
            this.checkBox1.Location = new System.Drawing.Point(311, 87);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(95, 17);
            this.checkBox1.TabIndex = 6;
            this.checkBox1.Text = "&Remember me";
            this.checkBox1.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.ErrorImage = null;
            this.pictureBox1.Image = global::ProtectorBase.Properties.Resources.user;
            this.pictureBox1.Location = new System.Drawing.Point(260, 53);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            // 
            // lblLoginMessage
            // 
            this.lblLoginMessage.AutoSize = true;
            this.lblLoginMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLoginMessage.ForeColor = System.Drawing.Color.Navy;
            this.lblLoginMessage.Location = new System.Drawing.Point(312, 25);
            this.lblLoginMessage.Name = "lblLoginMessage";
            this.lblLoginMessage.Size = new System.Drawing.Size(179, 13);
            this.lblLoginMessage.TabIndex = 14;
            this.lblLoginMessage.Text = "Enter Protector user credentials here";
            // 
            // picProtector
            // 
            this.picProtector.Dock = System.Windows.Forms.DockStyle.Top;
            this.picProtector.ErrorImage = null;
            this.picProtector.Image = global::ProtectorBase.Properties.Resources.Protector;
            this.picProtector.Location = new System.Drawing.Point(0, 0);
            this.picProtector.Name = "picProtector";
            this.picProtector.Size = new System.Drawing.Size(562, 162);
            this.picProtector.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picProtector.TabIndex = 5;
            this.picProtector.TabStop = false;
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // Login
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(564, 337);
            this.ControlBox = false;
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Login";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Login";
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picProtector)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
