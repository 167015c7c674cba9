/*
 * Edits and stores proxy settings under a "ProxySettings" registry subkey, and builds a WebProxy
 * from those settings for other code. The constructor opens the subkey and every read and write
 * goes through it. On load, GetValues copies registry values into fields, which are then pushed
 * into the controls. Save copies the controls back into fields, and SetValues writes them. The
 * static GetProxy reads the same value names from GlobalVariables.RegKey on its own, without a
 * form instance.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace NewProtector
{
    public partial class FrmProxySettings : System.Windows.Forms.Form
    {

        /// <summary>
        /// Host parts and port text of the stored "host:port" values; HttpPort stays unset when the
        /// stored HTTP value has no colon, while FtpPort falls back to "0".
        /// </summary>
        string Http;
        string HttpPort;
        string Ftp;
        string FtpPort = "0";

        string[] HttpAdd;
        string[] FtpAdd;

        string BypassServerList = "";

        bool b_Bypass = false;
        bool b_UseSameProxy = false;
        bool b_UseProxy = false;

        bool b_IsAuthenticationRequired = true;
        /// <summary>
        /// Opened once in the constructor; the properties, GetValues and SetValues all depend on it
        /// being set before they run.
        /// </summary>
        private RegistryKey ProxySettings;

        public bool ProxyAuthenticationOn
        {
            get
            {
                // The value is written from a bool, so it is stored as its text form and parsed
                // back by Convert.ToBoolean; a missing value reads as false.
                return Convert.ToBoolean(this.ProxySettings.GetValue("IsAuthenticationRequired", false));
            }
            set
            {
                this.ProxySettings.SetValue("IsAuthenticationRequired", value);
            }
        }

        public string ProxyUserId
        {
            get
            {
                return this.ProxySettings.GetValue("ProxyUserID", string.Empty).ToString();
            }
            set
            {
                this.ProxySettings.SetValue("ProxyUserID", value);
            }
        }

        public string ProxyPassword
        {
            get
            {
                // The stored text is passed to Decrypt even when it is missing and read as the
                // empty string.
                return Cryptography.Decrypt(this.ProxySettings.GetValue("ProxyPassword", string.Empty).ToString());
            }
            set
            {
                // Empty or null passwords are stored as an empty string without going through
                // Encrypt.
                this.ProxySettings.SetValue("ProxyPassword", !string.IsNullOrEmpty(value) ? Cryptography.Encrypt(value) : "");
            }
        }

        public FrmProxySettings(RegistryKey baseRegistry)
        {
            InitializeComponent();
            // CreateSubKey opens the subkey if it exists and creates it otherwise, so a first run
            // starts with no values and every read falls back to its default.
            ProxySettings = baseRegistry.CreateSubKey("ProxySettings");
        }

        private void FrmProxySettings_Load(object sender, EventArgs e)
        {
            // Fields must be filled before they are copied into the controls below.
            GetValues();
            txtHttp.Text = this.Http;
            nbHttpPort.Text = this.HttpPort;
            txtFtp.Text = this.Ftp;
            nbFtpPort.Text = this.FtpPort;
            chkBypass.Checked = b_Bypass;
            chkSameProxy.Checked = b_UseSameProxy;
            rbUseProxy.Enabled = true;
            // Setting these radio buttons raises their CheckedChanged handlers, which enable or
            // disable the proxy groups.
            rbUseProxy.Checked = b_UseProxy;
            rbAutoDetectSettings.Checked = !b_UseProxy;
            txtBypassServerList.Text = BypassServerList;

            this.chkProxyAuthentication.Checked = this.ProxyAuthenticationOn;
            // The user ID and password boxes follow the authentication checkbox from the start,
            // because its handler only runs when the value changes.
            this.txtUserId.Enabled = (this.txtPassword.Enabled = this.chkProxyAuthentication.Checked);
            this.txtUserId.Text = this.ProxyUserId;
            this.txtPassword.Text = this.ProxyPassword;

            // Repeats the disabling for the auto-detect case, so the groups end up disabled even
            // if no CheckedChanged event fired.
            if (!rbUseProxy.Checked)
            {
                gbServers.Enabled = false;
                gbExceptions.Enabled = false;
                chkBypass.Enabled = false;
                this.gbProxyAuthentication.Enabled = false;
            }
        }

        /// <summary>
        /// btnSave has DialogResult OK, so the dialog closes after this handler has written the
        /// values.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            Http = txtHttp.Text;
            HttpPort = nbHttpPort.Text;
            Ftp = txtFtp.Text;
            FtpPort = nbFtpPort.Text;
            BypassServerList = txtBypassServerList.Text;
            SetValues();
        }
        private void SetValues()
        {
            // Stored as "host:port"; for example, host "proxy" and port "8080" give "proxy:8080",
            // which GetValues splits back apart.
            ProxySettings.SetValue("HTTP", string.Format("{0}:{1}", Http, HttpPort), RegistryValueKind.String);
            ProxySettings.SetValue("FTP", string.Format("{0}:{1}", Ftp, FtpPort), RegistryValueKind.String);
            // Flags are written as DWord 1 or 0, and GetValues and GetProxy read any nonzero value
            // as true.
            ProxySettings.SetValue("UseSameProxy", chkSameProxy.Checked ? 1 : 0, RegistryValueKind.DWord);
            ProxySettings.SetValue("Bypass", chkBypass.Checked ? 1 : 0, RegistryValueKind.DWord);
            ProxySettings.SetValue("UseProxy", rbUseProxy.Checked ? 1 : 0, RegistryValueKind.DWord);
            ProxySettings.SetValue("BypassServerList", BypassServerList, RegistryValueKind.String);

            // Goes through the properties, so the password is encrypted before it is written.
            this.ProxyAuthenticationOn = this.chkProxyAuthentication.Checked;
            this.ProxyUserId = this.txtUserId.Text;
            this.ProxyPassword = this.txtPassword.Text;
        }
        private void GetValues()
        {
            // Splitting "proxy:8080" gives ["proxy", "8080"]; an empty or missing value gives
            // [""], so the host becomes empty and the port field keeps its earlier value.
            HttpAdd = Convert.ToString(ProxySettings.GetValue("HTTP", "")).Split(':');
            Http = HttpAdd[0];
            if (HttpAdd.Length > 1)
            {
                HttpPort = HttpAdd[1];
            }
            FtpAdd = Convert.ToString(ProxySettings.GetValue("FTP", "")).Split(':');
            Ftp = FtpAdd[0];
            if (FtpAdd.Length > 1)
            {
                FtpPort = FtpAdd[1];
            }
            b_UseSameProxy = (Convert.ToInt16(ProxySettings.GetValue("UseSameProxy", 0)) == 0 ? false : true);
            b_Bypass = (Convert.ToInt16(ProxySettings.GetValue("Bypass", 0)) == 0 ? false : true);
            b_UseProxy = (Convert.ToInt16(ProxySettings.GetValue("UseProxy", 0)) == 0 ? false : true);
            BypassServerList = ProxySettings.GetValue("BypassServerList", "").ToString();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void chkSameProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (chkSameProxy.Checked == true)
            {
                txtFtp.Enabled = false;
                nbFtpPort.Enabled = false;
            }
            else
            {
                txtFtp.Enabled = true;
                nbFtpPort.Enabled = true;
            }
        }

        private void chkUseProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (rbUseProxy.Checked == false)
            {
                gbServers.Enabled = false;
                gbExceptions.Enabled = false;
                chkBypass.Enabled = false;
                this.gbProxyAuthentication.Enabled = false;
            }
            else
            {
                gbServers.Enabled = true;
                gbExceptions.Enabled = true;
                chkBypass.Enabled = true;
                this.gbProxyAuthentication.Enabled = true;
            }
        }

        /// <summary>
        /// Returns null when UseProxy is off, or when authentication is required but the user name
        /// or the password is empty; any exception is shown in a message box, and the proxy built
        /// so far is returned.
        /// </summary>
        public static System.Net.WebProxy GetProxy(string protocolType)
        {
            System.Net.WebProxy returnProxy = null;
            RegistryKey ProxySettings = GlobalVariables.RegKey.CreateSubKey("ProxySettings");
            bool useProxy = Convert.ToInt16(ProxySettings.GetValue("UseProxy", 0)) == 0 ? false : true;
            try
            {
                if (useProxy)
                {
                    bool useSameProxy = Convert.ToInt16(ProxySettings.GetValue("UseSameProxy", 0)) == 0 ? false : true;
                    bool bypass = Convert.ToInt16(ProxySettings.GetValue("Bypass", 0)) == 0 ? false : true;
                    bool authenticateProxy = Convert.ToBoolean(ProxySettings.GetValue("IsAuthenticationRequired", false));

                    string[] bypassServerList = ProxySettings.GetValue("BypassServerList", "").ToString().Split(new char[]
				{
					';'
				}, StringSplitOptions.RemoveEmptyEntries);
                    string proxyServerAddress;

                    // The HTTP address is used for every protocol when UseSameProxy is set;
                    // otherwise, any protocol name other than "HTTP" (compared case-insensitively)
                    // gets the FTP address.
                    if (useSameProxy || string.Compare("HTTP", protocolType, true) == 0)
                    {
                        string proxy = ProxySettings.GetValue("HTTP", "").ToString();

                        proxyServerAddress = Uri.UriSchemeHttp + Uri.SchemeDelimiter + proxy;
                        for (int i = 0; i < bypassServerList.Length; i++)
                        {
                            bypassServerList[i] = "http://" + bypassServerList[i];
                        }
                    }
                    else
                    {
                        string proxy = ProxySettings.GetValue("FTP", "").ToString();

                        proxyServerAddress = Uri.UriSchemeFtp + Uri.SchemeDelimiter + proxy;
                        for (int i = 0; i < bypassServerList.Length; i++)
                        {
                            bypassServerList[i] = Uri.UriSchemeFtp + Uri.SchemeDelimiter + bypassServerList[i];
                        }
                    }

                    if (authenticateProxy)
                    {

                        string userName = ProxySettings.GetValue("ProxyUserID", "").ToString();
                        string password = Cryptography.Decrypt(ProxySettings.GetValue("ProxyPassword", "").ToString());
                        string domain = string.Empty;

                        if (!string.IsNullOrEmpty(userName) && userName.IndexOf('\\') > 0)
                        {
                            string[] domainUserID = userName.Split('\\');

                            domain = domainUserID[0];
                            userName = domainUserID[1];
                        }
                        else
                        {
                            domain = ProxySettings.GetValue("ProxyUserDomain", string.Empty).ToString();
                        }

                        if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                        {
                            System.Net.NetworkCredential proxyCredentials = new System.Net.NetworkCredential(userName, password, domain);

                            returnProxy = new System.Net.WebProxy(proxyServerAddress, bypass, bypassServerList, proxyCredentials);
                        }
                    }
                    else
                    {
                        returnProxy = new System.Net.WebProxy(proxyServerAddress, bypass, bypassServerList);
                    }
                }
                if (ProxySettings != null)
                {
                    ProxySettings.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\r\n" + e.StackTrace);
            }
            return returnProxy;
        }

        /// <summary>
        /// Greys out the server, exceptions and authentication groups whenever the manual proxy
        /// option is not selected.
        /// </summary>
        private void rbUseProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (rbUseProxy.Checked == false)
            {
                gbServers.Enabled = false;
                gbExceptions.Enabled = false;
                chkBypass.Enabled = false;
                this.gbProxyAuthentication.Enabled = false;
            }
            else
            {
                gbServers.Enabled = true;
                gbExceptions.Enabled = true;
                chkBypass.Enabled = true;
                this.gbProxyAuthentication.Enabled = true;
            }
        }

        /// <summary>
        /// Keeps the two radio buttons opposite, so selecting auto-detect always clears the manual
        /// proxy option and fires its handler.
        /// </summary>
        private void rbAutoDetectSettings_CheckedChanged(object sender, EventArgs e)
        {
            if (rbAutoDetectSettings.Checked)
            {
                rbUseProxy.Checked = false;
            }
            else
            {
                rbUseProxy.Checked = true;
            }
        }

        /// <summary>
        /// Only the entry boxes are toggled; the checkbox state itself is what SetValues saves as
        /// IsAuthenticationRequired.
        /// </summary>
        private void chkProxyAuthentication_CheckedChanged(object sender, EventArgs e)
        {
            if (chkProxyAuthentication.Checked)
            {
                txtUserId.Enabled = true;
                txtPassword.Enabled = true;
            }
            else
            {
                txtUserId.Enabled = false;
                txtPassword.Enabled = false;
            }
        }
    }
}
