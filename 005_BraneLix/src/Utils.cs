/*
 * Encrypts and decrypts strings through the ZalsaLix library and splits a connection string into
 * server, database, user and password values. Both crypto methods read the SecSettings1 and
 * ApplicationID app settings, fill in defaults when they are missing, and report status as a long
 * (0 on success) while passing text back through ref parameters. The connection string parser uses
 * Common's delimiter and comma-separated token lists. For each of the four keys, GetTokenPositions
 * finds where the value starts, and the parser then cuts the value out up to the next delimiter.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Configuration;
using System.Collections.Generic;

namespace BraneLix
{
    public class Utils
    {

        /// <param name="psInputData">Input string</param>
        /// <param name="psOutputData">Output string</param>
        /// <param name="psErrorMsg">Error message</param>
        /// <returns>Return value 0 function call is successful else unsuccesful. </returns>

        public static long Utils1(string psInputData, ref string psOutputData, ref string psErrorMsg)
        {
            String sSecSettings1;
            string sErrorMsg;

            ZalsaLix.SymmetricAlgoType poSecAlgoType;
            ZalsaLix.CEncryptDecrypt objEncDec;

            // A missing or empty setting falls back to "4", which the switch below maps to
            // RIJNDAEL.
            sSecSettings1 = System.Configuration.ConfigurationManager.AppSettings.Get("SecSettings1");

            if (string.IsNullOrEmpty(sSecSettings1))
                sSecSettings1 = "4";

            string ApplicationID = System.Configuration.ConfigurationManager.AppSettings.Get("ApplicationID");

            if (string.IsNullOrEmpty(ApplicationID))
                ApplicationID = "Match";

            poSecAlgoType = ZalsaLix.SymmetricAlgoType.RIJNDAEL;

            // Only "1" to "4" are accepted. Any other value returns 1 with an error message and
            // never reaches the encryption call, so 1 means a configuration error and 2 means the
            // encryptor failed.
            switch (sSecSettings1)
            {
                case "1": poSecAlgoType = ZalsaLix.SymmetricAlgoType.AES;
                    break;
                case "2": poSecAlgoType = ZalsaLix.SymmetricAlgoType.X3DES;
                    break;
                case "3": poSecAlgoType = ZalsaLix.SymmetricAlgoType.DES;
                    break;
                case "4": poSecAlgoType = ZalsaLix.SymmetricAlgoType.RIJNDAEL;
                    break;
                default: psErrorMsg = "Invalid Sec Settings1"; return 1;
            }

            sErrorMsg = "";
            objEncDec = new ZalsaLix.CEncryptDecrypt(true);
            objEncDec.ApplicationID = ApplicationID;

            // psOutputData is handed straight to EncryptText, so on success it holds whatever that
            // call writes. On failure its error text is copied out and 2 is returned.
            if (objEncDec.EncryptText(poSecAlgoType, psInputData, ref psOutputData, ref sErrorMsg) != 0)
            {
                psErrorMsg = sErrorMsg;
                return 2;
            }
            return 0;
        }


        /// <param name="psInputData">Input string</param>
        /// <param name="psOutputData">Output string</param>
        /// <param name="psErrorMsg">Error message</param>
        /// <returns>Return value 0 function call is successful else unsuccesful. </returns>

        public static long Utils2(string psInputData, ref string psOutputData, ref string psErrorMsg)
        {

            string sSecSettings1;

            sSecSettings1 = System.Configuration.ConfigurationManager.AppSettings.Get("SecSettings1");

            if (string.IsNullOrEmpty(sSecSettings1))
                sSecSettings1 = "4";

            string ApplicationID = System.Configuration.ConfigurationManager.AppSettings.Get("ApplicationID");

            if (string.IsNullOrEmpty(ApplicationID))
                ApplicationID = "Match";
            
            string sDecryptMsg = "";
            string sErrorMsg = "";

            ZalsaLix.CEncryptDecrypt objEncDec = new ZalsaLix.CEncryptDecrypt(true);
            objEncDec.ApplicationID = ApplicationID;

            // The 4000-byte buffer is passed by ref. Whatever array it holds after Decrypt is
            // decoded in full.
            byte[] m_bConvert = new byte[4000];
            if (objEncDec.Decrypt(psInputData, ref m_bConvert, ref sErrorMsg, ref sDecryptMsg) != 0)
            {
                // On failure the caller gets sDecryptMsg, not sErrorMsg, along with status 2.
                psErrorMsg = sDecryptMsg; 
                return 2;
            }
            // Encoding.Unicode is UTF-16 little-endian, so every pair of bytes in the buffer
            // becomes one character, including any trailing zero bytes.
            psOutputData = Encoding.Unicode.GetString(m_bConvert);
            return 0;
        }


        #region GETCONNPARAMSFROMSTRING 
        /// <summary>
        /// The explicit values 1 to 4 only identify the entries in the dictionary that
        /// GetConnParamsFromString fills.
        /// </summary>
        public enum ConnStringParams
        {
            Server = 0x1,
            Database = 0x2,
            UserId = 0x3,
            Password = 0x4
        }

        /// <summary>
        /// Returns true and four entries only when server, user id, password and database tokens
        /// are all found and every value except the password is non-empty. On any other outcome it
        /// returns false with an empty dictionary, because all Add calls come after the checks. A
        /// null input throws inside the try and so also gives false.
        /// </summary>
        public static bool GetConnParamsFromString(string p_vsconnstring, out Dictionary<ConnStringParams, string> objConnParams)
        {
            //connection string could be with semicolon or not. append it if no semicolon
            bool bRet = false;
            string servername, userId, password, database, sVal, sLowerVal;
            int servertokenpos = 0, pwtokenpos = 0, dbtokenpos = 0, usertokenpos = 0, pdelimpos = 0, ddelimpos = 0, sdelimpos = 0, udelimpos = 0;
            int sendpos, uendpos, pendpos, dendpos;
            objConnParams = new Dictionary<ConnStringParams, string>();
            // sVal keeps the string as passed in, without the appended delimiter. Values are cut
            // from sVal, while the closing delimiter is searched in the lower-cased copy that has
            // it. Positions match because the two differ only by that trailing character.
            sVal = p_vsconnstring;
            try
            {
                if (p_vsconnstring.Length > 0)
                {
                    // check for delimeter and append it..
                    if (p_vsconnstring.Substring(p_vsconnstring.Length - 1, 1) != Common.CONNSTRING_DELIM.ToString())
                    {
                        p_vsconnstring += Common.CONNSTRING_DELIM.ToString();
                    }
                }

                sLowerVal = p_vsconnstring.ToLower();
                GetTokenPositions(sVal, Common.VALID_SERVER_TOKENS, out servertokenpos, out sdelimpos);
                if (servertokenpos < 0)
                {
                    return bRet;
                }
                // The appended delimiter guarantees a match for the last value. For example, if
                // the token ends at index 6 and the next delimiter is at 10, the start moves to 7
                // and the value is the three characters at 7 to 9. A negative length throws and
                // the catch returns false.
                sendpos = sLowerVal.IndexOf(Common.CONNSTRING_DELIM, sdelimpos);
                sdelimpos = sdelimpos + 1;
                servername = sVal.Substring(sdelimpos, sendpos - sdelimpos);
                if (servername == null || servername.Equals(""))
                {
                    //Server Name required
                    return bRet;
                }

                GetTokenPositions(sVal, Common.VALID_USER_ID_TOKENS, out usertokenpos, out udelimpos);
                if (usertokenpos < 0)
                {
                    return bRet;
                }
                uendpos = sLowerVal.IndexOf(Common.CONNSTRING_DELIM, udelimpos);
                udelimpos = udelimpos + 1;
                userId = sVal.Substring(udelimpos, uendpos - udelimpos);
                if (userId == null || userId.Equals(""))
                {
                    //UserId required
                    return bRet;
                }

                // The password is the only value allowed to be empty.
                GetTokenPositions(sVal, Common.VALID_PASSWORD_TOKENS, out pwtokenpos, out pdelimpos);
                if (pwtokenpos < 0)
                {
                    return bRet;
                }
                pendpos = sLowerVal.IndexOf(Common.CONNSTRING_DELIM, pdelimpos);
                pdelimpos = pdelimpos + 1;
                password = sVal.Substring(pdelimpos, pendpos - pdelimpos);

                GetTokenPositions(sVal, Common.VALID_DATABASE_TOKENS, out dbtokenpos, out ddelimpos);
                if (dbtokenpos < 0)
                {
                    return bRet;
                }
                dendpos = sLowerVal.IndexOf(Common.CONNSTRING_DELIM, ddelimpos);
                ddelimpos = ddelimpos + 1;
                database = sVal.Substring(ddelimpos, dendpos - ddelimpos);
                if (database == null || database.Equals(""))
                {
                    //Database name required
                    return bRet;
                }

                //enoughh validations...
                objConnParams.Add(ConnStringParams.Server, servername);
                objConnParams.Add(ConnStringParams.Database, database);
                objConnParams.Add(ConnStringParams.UserId, userId);
                objConnParams.Add(ConnStringParams.Password, password);
            }
            catch (Exception)
            {
                return bRet;
            }
            bRet = true;
            return bRet;
        }

        /// <summary>
        /// tokenString is a comma-separated list of alternatives. For each one, its first
        /// occurrence in the lower-cased string is found. The token whose occurrence comes latest
        /// wins: if one is found at 3 and another at 8, tokenPos is 8 and tokenMPos is 8 plus that
        /// token's length. When none match, both stay -1.
        /// </summary>
        private static void GetTokenPositions(string p_vsconnstring, string tokenString, out int tokenPos, out int tokenMPos)
        {
            string[] t_arrToks = tokenString.Split(',');
            int ipos, CurPos;
            string sVal, token;
            ipos = -1;
            CurPos = -1;
            // Only the connection string is lower-cased, not the tokens, so a token matches only
            // where its text as written equals the lower-cased string.
            sVal = p_vsconnstring.ToLower();
            tokenPos = -1;
            tokenMPos = -1;
            foreach (string tok in t_arrToks)
            {
                token = tok;
                ipos = sVal.IndexOf(token);
                if (ipos > CurPos)
                {
                    tokenPos = ipos;
                    tokenMPos = ipos + token.Length;
                    CurPos = ipos;
                }
            }
        }
        #endregion
    }

    #region COMMON
    public static class Common
    {
        #region CONST DEFINITIONS
        /// <summary>
        /// Shared status codes: zero means success and the other values are negative.
        /// </summary>
        public const long ccSucess = 0;
        public const long ccFailureErr = -1;
        public const long ccConcurrencyErr = -97;
        public const long ccConfigErr = -99;
        public const long ccConnStringErr = -98;
        public const long ccInvaliedParamter = -100;
        public const long ccWebURLErr = -101;
        #endregion

        #region CONNETION SETTING RELATED DECLARATIONS
        /// <summary>
        /// Separates the key=value pairs. GetConnParamsFromString appends it when the string does
        /// not already end with it.
        /// </summary>
        public const char CONNSTRING_DELIM = ';';

        private static string m_sWebConnection = null;
        private static string m_sLogPath = null;

        private static string m_sApplicationID = null;
        private static string m_sXMLFilePath = null;

        /// <summary>
        /// Public mutable statics are shared by every caller in the process.
        /// </summary>
        public static string SqlCommnadText = "";
        public static string ConnectionString = "";

        public static string m_sWorkStationId = "";

        /// <summary>
        /// Each resource string is a comma-separated list of accepted key spellings and is split on
        /// commas by GetTokenPositions.
        /// </summary>
        public static readonly string VALID_USER_ID_TOKENS = BraneLix.Properties.Resource1.UserName;
        public static readonly string VALID_PASSWORD_TOKENS = BraneLix.Properties.Resource1.Password;
        public static readonly string VALID_SERVER_TOKENS = BraneLix.Properties.Resource1.Server;
        public static readonly string VALID_DATABASE_TOKENS = BraneLix.Properties.Resource1.Database;
        public static readonly string VALID_WORKSTATION_TOKENS = BraneLix.Properties.Resource1.Workstation;
        public static readonly string VALID_FAILOVERPARTNER_TOKENS = BraneLix.Properties.Resource1.Failoverpartner;
        public static readonly string VALID_APPLICATIONNAME_TOKENS = BraneLix.Properties.Resource1.ApplicationName;
        public static readonly string VALID_CONNECTIONTIMEOUT_TOKENS = BraneLix.Properties.Resource1.ConnectionTimeOut;
        public static int CommandTimeOut = 0;
        public static string m_sDbProvider = "System.Data.SqlClient";
        private static string m_sIsSqlClient = "Yes";
        #endregion
    }
    #endregion
}
