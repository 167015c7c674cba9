using System;
using System.Text;
using System.Reflection;

namespace RENBEMEX.Match.Common.Db
{
    /// <summary>
    /// Every setter that feeds the connection string rebuilds it at once, so ConnectionString
    /// always matches the current values. Identifier is not part of the string.
    /// </summary>
    [Serializable]
    public class DbConnectionParameters
    {
        private string _Identifier;
        public string Identifier
        {
            get { return _Identifier; }
            set { _Identifier = value; }
        }

        private string _DataSource;
        public string DataSource
        {
            get { return _DataSource; }
            internal set 
            { 
                _DataSource = value;
                UpdateConnectionStr();
            }
        }

        private string _Database;
        public string Database
        {
            get { return _Database; }
            internal set
            {
                _Database = value;
                UpdateConnectionStr();
            }
        }

        private string _UserId;
        public string UserId
        {
            get { return _UserId; }
            internal set
            {
                _UserId = value;
                UpdateConnectionStr();
            }
        }

        private string _Password;
        public string Password
        {
            get { return _Password; }
            internal set
            {
                _Password = value;
                UpdateConnectionStr();
            }
        }

        /// <summary>
        /// When set, the connection string gets ";Pooling=false" so that each open makes a new
        /// connection.
        /// </summary>
        private bool _WaitForDbConnection;
        public bool WaitForDbConnection
        {
            get { return _WaitForDbConnection; }
            set
            {
                _WaitForDbConnection = value;
                UpdateConnectionStr();
            }
        }

        private string m_sBasicConStr;

        private string m_sConStr;
        public string ConnectionString
        {
            get { return m_sConStr; }
        }

        public DbConnectionParameters()
        {
            _DataSource = "";
            _Database = "";
            _UserId = "";
            _Password = "";
        }

        public DbConnectionParameters(string DataSource, string Database, string UserId, string Password)
            : this()
        {
            _DataSource = DataSource;
            _Database = Database;
            _UserId = UserId;
            _Password = Password;
            // The fields are set directly, so the string is built once here. After the
            // parameterless constructor, ConnectionString stays null until a setter runs.
            UpdateConnectionStr();
        }

        internal string GetConnectionString()
        {
            string sConParamSeparator = ";";

            // The result never ends with a separator. It tags the connection with the entry
            // assembly name (this library's where a host such as a web server has none) and the
            // machine name.
            return 
                "Data Source=" + _DataSource + sConParamSeparator +
                "Initial Catalog=" + _Database + sConParamSeparator +
                "User Id=" + _UserId + sConParamSeparator +
                "Password=" + _Password + sConParamSeparator +
                "Application Name=" + (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name + sConParamSeparator +
                "Workstation Id=" + System.Environment.MachineName;
        }

        /// <summary>
        /// Create an instance of DbConnectionParameters from given connection string.
        /// This expects the connection string to have all the parameters required for opening a database connection.
        /// Like DataSource, Database and UserId. It will ignore optional parameters.
        /// If required params are not found it will return an error.
        /// It will assume that the password in the string is encrypted and will decrypt it.
        /// </summary>
        /// <param name="ConnString">Connection string having all the required parameters to open a connection.</param>
        /// <param name="DbConnParams">An instance of DbConnectionParameters that will be created from the connection string.</param>
        /// <returns>Success if the instance was created successfully else error.</returns>
        public static MethodExecResult GetInstanceFromConnString(string ConnString, ref DbConnectionParameters DbConnParams)
        {
            // This overload always treats the password in the string as encrypted.
            return GetInstanceFromConnStringInternal(ConnString, false, ref DbConnParams);
        }

        /// <summary>
        /// Create an instance of DbConnectionParameters from given connection string.
        /// This expects the connection string to have all the parameters required for opening a database connection.
        /// Like DataSource, Database and UserId. It will ignore optional parameters.
        /// If required params are not found it will return an error.
        /// Depending on value of PwdInClearText parameter this will attempt to decrypt the password before setting.
        /// </summary>
        /// <param name="ConnString">Connection string having all the required parameters to open a connection.</param>
        /// <param name="PwdInClearText">True => Treat the connection string to have the password in plain text.
        ///                              False => Treat the connection string to have the password encrypted.</param>
        /// <param name="DbConnParams">An instance of DbConnectionParameters that will be created from the connection string.</param>
        /// <returns>Success if the instance was created successfully else error.</returns>
        public static MethodExecResult GetInstanceFromConnString(string ConnString, bool PwdInClearText, ref DbConnectionParameters DbConnParams)
        {
            return GetInstanceFromConnStringInternal(ConnString, PwdInClearText, ref DbConnParams);
        }

        private static MethodExecResult GetInstanceFromConnStringInternal(string ConnString, bool PwdInClearText, ref DbConnectionParameters DbConnParams)
        {
            string sCS = ConnString;

            string[] sConStrParms = sCS.Split(';');

            // A key/value pair without '=' is rejected as an error below, rather than skipped.
            if (sConStrParms.Length == 0) return new MethodExecResult(ExecErrors.Init_InvalidConnString, "Invalid connection string!!!", "Connection string key value pairs not found.");

            string sDataSource = string.Empty, sDatabase = string.Empty, sUserId = string.Empty, sPassword = string.Empty;
            for (int i = 0; i < sConStrParms.Length; i++)
            {
                // Empty and blank segments are skipped, so a trailing ';' or a doubled ';;' is
                // allowed.
                if (string.IsNullOrEmpty(sConStrParms[i])) continue;
                if (sConStrParms[i].Trim().Length == 0) continue;
                if (sConStrParms[i].IndexOf('=') < 0)
                {
                    return new MethodExecResult(ExecErrors.Init_InvalidConnStringParams, "Invalid connection string parameters!!!", "Error processing parameter {" + sConStrParms[i] + "}.");
                }

                string sKey = string.Empty;
                string sVal = string.Empty;
                try
                {
                    // The key is the text before the first '=' and the value is everything after
                    // it, so a value may itself hold '='. For example, "Pwd=a=b" gives key "Pwd"
                    // and value "a=b".
                    sKey = sConStrParms[i].Substring(0, sConStrParms[i].IndexOf('='));
                    sVal = sConStrParms[i].Substring(sConStrParms[i].IndexOf('=') + 1, sConStrParms[i].Length - sConStrParms[i].IndexOf('=') - 1);
                }
                catch (Exception exSplit)
                {
                    return new MethodExecResult(ExecErrors.Init_ConnStringParseError, "Unable to process connection string", "Unable to process connection string. Index: " + (i + 1).ToString() + ", Param: " + sConStrParms[i], exSplit);
                }

                // Keys are matched after trimming and upper-casing, but values are kept untrimmed.
                // Unknown keys are ignored, and if a key repeats, the last one wins.
                switch (sKey.Trim().ToUpper())
                {
                    case "DATA SOURCE":
                    case "SERVER":
                        sDataSource = sVal;
                        break;
                    case "INITIAL CATALOG":
                    case "DATABASE":
                        sDatabase = sVal;
                        break;
                    case "UID":
                    case "USER ID":
                        sUserId = sVal;
                        break;
                    case "PWD":
                    case "PASSWORD":
                        sPassword = sVal;
                        break; 
                    default: break;
                }
            }

            // Only the first missing parameter is reported, checked in the order Server, Database,
            // User Id. An empty password is accepted.
            string sReqParamNotFound = string.Empty;
            if (string.IsNullOrEmpty(sDataSource)) sReqParamNotFound = "Server";
            else if (string.IsNullOrEmpty(sDatabase)) sReqParamNotFound = "Database";
            else if (string.IsNullOrEmpty(sUserId)) sReqParamNotFound = "User Id";

            if (sReqParamNotFound.Length > 0)
            {
                return new MethodExecResult(ExecErrors.Init_RequiredParamNotFoundInConString, "Invalid connection string parameters!!!", "Parameter {" + sReqParamNotFound + "} must be defined.");
            }

            // DbConnParams is assigned only after every check and the decryption succeed. On any
            // error it is left as the caller passed it.
            if (!PwdInClearText)
            {
                ZalsaLix.CEncryptDecrypt Cryptor = new ZalsaLix.CEncryptDecrypt(false);
                Cryptor.ApplicationID = "Match";
                byte[] baClrPwd = new byte[2000];
                string sLocOut = string.Empty, sDescOut = string.Empty;
                if (Cryptor.Decrypt(sPassword, ref baClrPwd, ref sLocOut, ref sDescOut) != ExecErrors.None)
                {
                    return new MethodExecResult(ExecErrors.Init_PasswordDecryptionFailed, "Connection string Password retrieval failed. " + Environment.NewLine + sDescOut, "Password decryption failed. Error: " + sDescOut);
                }
                // The decrypted bytes are read as UTF-16 text.
                sPassword = Encoding.Unicode.GetString(baClrPwd);
            }

            DbConnParams = new DbConnectionParameters(sDataSource, sDatabase, sUserId, sPassword);
            return new MethodExecResult(ExecErrors.None);
        }

        private void UpdateConnectionStr()
        {
            m_sBasicConStr = GetConnectionString();
            // When WaitForDbConnection is true, pooling is turned off. The separator is added here
            // because the basic string never ends in one, e.g. "...;Workstation
            // Id=PC1;Pooling=false".
            m_sConStr = m_sBasicConStr + 
                (WaitForDbConnection ? ";Pooling=false" : string.Empty);
        }
    }
}
