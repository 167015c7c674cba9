/*
 * Performs a single sign-on login from prefixed credential strings and verifies the product
 * license as part of it. Authenticate finds the connection settings in the registry by connection
 * key and stores a new connection and a daily log file in GlobalVariables. It then runs
 * verifyLicense, which needs that connection and logger to be set already. After the license and
 * back-end version checks, it asks Passport to verify the user and loads the user through
 * UsersMaster.DoLogin. The license checks also write flags, the manager name and system parameters
 * into GlobalVariables, and may rebuild the v_Exchange view.
 */
using System;
using System.Linq;
using NewProtector.Masters;
using FTLicensing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Data;
using SydeLio;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using BraneLix;
namespace NewProtector
{   /// <summary>
    /// This class will handle the login using seek.
    /// </summary>
    public class SingleSignOn
    {
        /// <summary>
        /// ApplicationId of Protector in the login DB as for 17-Dec-2010.
        /// This shall be changed if login is implemented seperately for individual applications and seek is going to be required in the same.
        /// </summary>
        public const int PROTECTOR_SSO_APP_ID = 10;

        /// <summary>
        /// These hold the credential values with their first four characters removed. ckey names
        /// both the registry subkey and the connection, and sti must parse as an integer for
        /// Passport.
        /// </summary>
        private string uid;

        private string ckey;
        private string ecp;
        private string lrn;
        private string sti;
        /// <summary>
        /// Whole days until license expiry, rounded up. It stays 0 until Authenticate has run
        /// verifyLicense.
        /// </summary>
        public int dayToExpire;
        public int DayToExpire
        {
            get
            {
                return this.dayToExpire;
            }
        }

        /// <summary>
        /// This shall be the only constructor required for the class. Hardcoded for single sign on.
        /// </summary>
        /// <exception cref="System.Exception">This function shall trigger the exception if any error happens.</exception>
        /// <param name="UID">UserId</param>
        /// <param name="CKY">Connection Key</param>
        /// <param name="ECP">Encrupted Password</param>
        /// <param name="LRN">Login Record Number</param>
        /// <param name="STI">Self Token Indicator</param>
        public SingleSignOn(string UID, string CKY, string ECP, string LRN, string STI)
        {
            // Each argument loses its first four characters, so 'xxxxjohn' becomes 'john'. An
            // argument shorter than four characters throws, and one of exactly four becomes empty.
            uid = UID.Substring(4);
            ckey = CKY.Substring(4);
            ecp = ECP.Substring(4);
            lrn = LRN.Substring(4);
            sti = STI.Substring(4);
        }

        /// <summary>
        /// This method gets the login using seek.
        /// </summary>
        /// <returns>UsersMaster Object</returns>
        /// <exception cref="NewProtector.SSOLoginException"/>
        public UsersMaster Authenticate()
        {
            string sign = string.Empty;
            try
            {
                RegistryKey rec = null;
                // A missing subkey for the connection key stops the login before any connection is
                // made.
                rec = Registry.LocalMachine.OpenSubKey(@"Software\RENBEMEX\Protector\COMPONENTDATABASE\" + ckey);
                if (rec == null)
                {
                    throw new SSOLoginException(string.Format("Protector connection key '{0}' not found.", ckey));
                }
                // A missing PASSWORD value reads as empty, so it fails the length check too.
                if (rec.GetValue("PASSWORD", string.Empty).ToString().Length <= 100)//Update database settings and passwords using ProtectorDBUtility application
                {
                    throw new SSOLoginException("Update database settings and passwords using ProtectorDBUtility application");
                }
                // The connection and logger must be set here, before verifyLicense, which queries
                // through the connection and writes to the logger.
                GlobalVariables.Connection = new ProtectorConnection(ckey);
                string s_ClientPath = GlobalVariables.Connection.ApplicationPath.TrimEnd('\\');
                GlobalVariables.logger = new FileLogger(s_ClientPath + "\\ApplicationLog\\" + Application.ProductName + '_' + DateTime.Now.ToString("ddMMyyyy") + ".txt");
                verifyLicense();
                GenericMethods.LoadDBVersion();
                if (!GenericMethods.Gfn_VersionControl())
                {
                    throw new SSOLoginException("Back-end version doesn't match with Front-end Version");
                }
                // The flag is set before Passport verification, so it stays true even if that
                // verification or DoLogin then fails.
                GlobalVariables.Gb_SingleSignOn = true;
                Process prs = Process.GetCurrentProcess();
                // Passport receives the application id as a byte, the numeric sti, the user, the
                // encrypted password, the machine name, the process id and the connection string.
                // Any nonzero status fails the login with the text written into sign.
                long lSSOUserStatus = new Passport().VerifyUser((byte)SingleSignOn.PROTECTOR_SSO_APP_ID, Convert.ToInt32(this.sti), this.uid, this.ecp, Environment.MachineName, prs.Id.ToString(), GlobalVariables.Connection.ConnectionString, ref sign);
                if (lSSOUserStatus != 0L)
                {
                    throw new SSOLoginException(sign);
                }
                DataTable LoginTable = new DataTable(); //return login information
                // The user is loaded with an empty password argument, and a null result means the
                // login failed.
                UsersMaster udm_SSOUserDetails = UsersMaster.DoLogin(this.uid, "", false, "P", ref LoginTable);
                if (udm_SSOUserDetails == null)
                {
                    throw new SSOLoginException(string.Format("SSO Login Failed due to following reason:\r\n{0}", "Login failed"));
                }
                return udm_SSOUserDetails;
            }
            catch (SSOLoginException t)
            {
                // Login errors that are already specific are rethrown here, so the general handler
                // below does not wrap them a second time.
                throw t;
            }
            catch (Exception ex)
            {
                // Any other error, such as a non-numeric sti or a malformed expiry date, is
                // wrapped with its message and kept as the inner exception.
                throw new SSOLoginException(string.Format("SSO Login Failed due to following reason:\r\n{0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// This method verifies the licence
        /// </summary>
        private void verifyLicense()
        {
            string tempFixed;
            DateTime dtServerDate;
            int prodNo = 11;
            //Load License 
            string licPath;
            licPath = Path.Combine(GlobalVariables.Connection.ApplicationPath, "License\\");
            if (!File.Exists(licPath + "FT_LicInfo_1.bmp"))
            {
                throw new SSOLoginException("License Path not found");
            }
            FTLicense licInfo = new FTLicense(licPath + "FT_LicInfo_1.bmp");
            FTLicense.LICInfoStruct licenseInfo = licInfo.GetlicInfoStruct;

            // The product number from the license is compared as text with prodNo.
            if (licenseInfo.ProductNo != prodNo.ToString())
            {
                throw new SSOLoginException("This Product's Licence doesn't Match. Please contact your vendor.");
            }
            GlobalVariables.Gs_Manager = licenseInfo.MessageText;
            // The expiry text must be exactly dd-MM-yyyy, parsed independently of culture. Any
            // other form throws, and Authenticate wraps it.
            DateTime dat_lic_expiry = DateTime.ParseExact(licenseInfo.ExpiryDate, "dd-MM-yyyy", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
            dtServerDate = GenericMethods.GetServerDate();
            TimeSpan tsCheckExpiry = dat_lic_expiry.Subtract(dtServerDate);
            // Rounding up lets the expiry day itself pass. Twelve hours past the expiry instant
            // gives -0.5 days, which rounds to 0, while a full day past gives -1 and fails.
            dayToExpire = Convert.ToInt32(Math.Ceiling(tsCheckExpiry.TotalDays));
            if (this.dayToExpire < 0)
            {
                throw new SSOLoginException(" Your License Period has Expired.\r\n Please Contact Your Vendor.");
            }
            tempFixed = licenseInfo.FeatureSet;

            if (!string.IsNullOrEmpty(tempFixed))
            {
                // Only the text before the first '|' is used as the feature digit string.
                tempFixed = tempFixed.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
            // Each feature is one digit at a fixed zero-based index, and indexes 6, 7 and 9 are
            // always read, so the string needs at least ten characters. A 0 at index 6 makes the
            // login depend on checkMultiUser.
            if ((Convert.ToInt16(tempFixed.Substring(6, 1))) == 0)
            {
                if (checkMultiUser() == false)
                {
                    throw new SSOLoginException("You do not have a Multi User License for The Product. Please Contact your System Administrator.");
                }
            }
            GlobalVariables.Gb_RMS = (Convert.ToInt16(tempFixed.Substring(7, 1))) != 0;
            GlobalVariables.Gb_EProtector = (Convert.ToInt16(tempFixed.Substring(9, 1))) != 0;
            // Both optional flags are reset to false first, because their digits at indexes 11 and
            // 12 are read only when the string is longer than eleven characters.
            GlobalVariables.Gb_Greek = false;
            GlobalVariables.Gb_AutoRMS = false;
            if (tempFixed.Length > 11)
            {
                if ((Convert.ToInt16(tempFixed.Substring(11, 1))) == 0)
                {
                    GlobalVariables.Gb_Greek = false;
                }
                else
                {
                    GlobalVariables.Gb_Greek = true;
                }
                if ((Convert.ToInt16(tempFixed.Substring(12, 1))) == 0)
                {
                    GlobalVariables.Gb_AutoRMS = false;
                }
                else
                {
                    GlobalVariables.Gb_AutoRMS = true;
                }
            }
            string strEx = string.Empty;
            string company = "";
            // The second column of each Exchange row is collected into a comma-separated code
            // list.
            IDataReader dr = GlobalVariables.Connection.ExecuteReader("exec sp_GetInlineQueryData @Ps_Filter='Exchange'");
            while (dr.Read())
            {
                strEx = strEx + dr[1].ToString() + ",";
            }
            dr.Close();
            strEx = strEx.TrimEnd(',');
            DataView licEx = new DataView(GlobalVariables.Connection.GetDataSet("exec sp_GetInlineQueryData @Ps_Filter='LicenseParam'").Tables[0]);
            // Each digit is matched with LicenseParam rows by 1-based position and value, so for
            // '10' the filters are 'n_No = 1 AND n_Value = 1' and 'n_No = 2 AND n_Value = 0'. A
            // filter that matches exactly one row adds that row's third column to the licensed
            // list. A non-digit character makes the conversion throw.
            for (int cnt = 0; cnt < tempFixed.Length; cnt++)
            {
                int featVal = Convert.ToInt16(tempFixed.Substring(cnt, 1));
                int s_Count = cnt + 1;
                licEx.RowFilter = "n_No = " + s_Count + " AND n_Value = " + featVal;
                if (licEx.ToTable().Rows.Count == 1)
                {
                    foreach (DataRow var in licEx.ToTable().Rows)
                    {
                        company = company + (var[2]) + ",";
                    }
                }
            }
            // At least one filter must have matched; otherwise the list is empty and removing its
            // trailing comma throws.
            company = company.Substring(0, company.Length - 1);
            string[] strCompany = company.Split(',');
            string[] stringExchange = strEx.Split(',');
            // Sorting makes the comparison ignore order: licensed 'B,A' and database 'A,B' both
            // become 'A,B' and count as equal. Any difference in count or codes marks a mismatch.
            Array.Sort(strCompany);
            Array.Sort(stringExchange);
            bool correct = true;
            if (strCompany.Length == stringExchange.Length)
            {
                for (int i = 0; i < stringExchange.Length; i++)
                {
                    if (stringExchange[i] != strCompany[i])
                    {
                        correct = false;
                        break;
                    }
                }
            }
            else
            {
                correct = false;
            }

            // On a mismatch, unless the license names one particular holder, v_Exchange is dropped
            // and recreated to list only the licensed exchange codes. The event is then logged
            // with user, address, feature string and holder name.
            if ((correct == false) && (GlobalVariables.Gs_Manager != "OBTERO BANK Ltd."))
            {
                string s_Sql = "IF EXISTS ( SELECT 1 FROM sysobjects WHERE name = 'v_Exchange' AND type = 'V' ) DROP VIEW v_Exchange";
                GlobalVariables.Connection.ExecuteScalar(s_Sql);

                string str_ExCode = "";
                for (int cnt = 0; cnt < strCompany.Length; cnt++)
                {
                    // Quotes inside each code are doubled before it goes into the IN list, and the
                    // final trailing comma is removed when the view text is built.
                    str_ExCode = str_ExCode + "'" + strCompany[cnt].ToString().Replace("'", "''") + "',";
                }
                s_Sql = "CREATE VIEW v_Exchange WITH ENCRYPTION " +
                                    " As " +
                                    " SELECT TOP 100" +
                                    "  n_ExNo, s_Code, s_Name, s_MemberCode, n_MarginAlertOn " +
                                    "  FROM   tb_Exchange WITH(NOLOCK) ";
                s_Sql = s_Sql + "WHERE s_Code IN ( " + (str_ExCode.Substring(0, str_ExCode.Length - 1) + " )");
                s_Sql = s_Sql + " ORDER  BY s_Name ";
                GlobalVariables.Connection.ExecuteScalar(s_Sql);
                IPHostEntry host = Dns.GetHostEntry(Environment.MachineName);
                string ip = string.Empty;
                // The second resolved address is logged when there is more than one; otherwise the
                // first is used.
                if (host.AddressList.Length > 1)
                {
                    ip = host.AddressList[1].ToString();
                }
                else
                {
                    ip = host.AddressList[0].ToString();
                }
                string message = string.Format("UserID : {0} , IPAddress : {1} , LicenseValue : {2} ,LicenseName : {3}", this.uid, ip, tempFixed, GlobalVariables.Gs_Manager);
                if (GlobalVariables.logger != null)
                {
                    GlobalVariables.logger.Write(MessageType.Error, message);
                }
            }
            // When ISFTLicense returns 1, the manager name in tb_Manager is overwritten with the
            // license's message text.
            if (Convert.ToInt16(GlobalVariables.Connection.ExecuteScalar("exec sp_GetInlineQueryData @Ps_Filter='ISFTLicense'")) == 1)
            {
                string s_Sql = "UPDATE tb_Manager SET s_Name ='" + GlobalVariables.Gs_Manager.Replace("'", "''") + "'";
                GlobalVariables.Connection.ExecuteNonQuery(s_Sql);
            }

            // The client check must return exactly 1 for the license holder name; otherwise the
            // login fails.
            if (Convert.ToInt16(GlobalVariables.Connection.ExecuteScalar("exec sp_GetParametrizedInlineQueryData @Ps_QueryName='CheckClientLicense',@Ps_Param3='" + GlobalVariables.Gs_Manager.ToString().Replace("'", "''") + "'")) != 1)
            {
                throw new SSOLoginException("This Client's Licence doesn't Match. Please contact your vendor.");
            }

            // System parameters are loaded only after every license check has passed.
            GenericMethods.FillSysParamDictionery();
        }
        /// <summary>
        /// This function fetches the login recordnumber associated with an user
        /// </summary>
        /// <param name="UserId">UserID</param>
        /// <returns>Login Record Number</returns>
        private static int FetchSingleSingOnRecNo(string UserId)
        {
            StoredProcedure sp = new StoredProcedure("sp_CheckSingleSigonLogOut");
            sp["@Pn_CallingType"] = 0;
            sp["@Ps_UserID"] = UserId;
            ProtectorConnection con = GlobalVariables.Connection.Clone();
            object objLoginRecordNumber = new object();
            objLoginRecordNumber = con.ExecuteScalar(sp);
            if (objLoginRecordNumber != null && objLoginRecordNumber != DBNull.Value)
            {
                return Convert.ToInt32(objLoginRecordNumber);
            }
            return 0;
        }
        /// <summary>
        /// Returns false when sp_CheckNoOfLogins returns any row for the current database and true
        /// when it returns none. It is called only when the multi-user digit is 0.
        /// </summary>
        private bool checkMultiUser()
        {
            DataSet ds = new DataSet();
            string sqlQuery = "Exec sp_CheckNoOfLogins '" + GlobalVariables.Connection.Database.Replace("'", "''") + "'";
            ds = GlobalVariables.Connection.GetDataSet(sqlQuery);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Small class inherited from Exception class to facilitate customized SSO Login exceptions
    /// </summary>
    public class SSOLoginException : Exception
    {
        /// <summary>
        /// The message-only overload serves checks that fail directly. The second overload keeps
        /// the underlying error as InnerException, as Authenticate does for unexpected exceptions.
        /// </summary>
        public SSOLoginException(string message)
            : base(message)
        {
        }
        public SSOLoginException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
