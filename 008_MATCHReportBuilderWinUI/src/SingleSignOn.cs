/*
 * Parses single sign-on values from command-line arguments into static state and uses them to
 * verify the user through a Passport object. SetSSOParams must run first: it fills the fields that
 * VerifyPassport later reads. VerifyPassport turns the product type back into a numeric id, builds
 * a connection string from registry values under the connection key, and passes these together
 * with the current process id to Passport.VerifyUser.
 */
using System;
using SydeLio;
using System.Diagnostics;

namespace MATCH.ReportBuilder.Win.UI
{
    class SingleSignOn
    {
        static SingleSignOn()
        {
            IsSingleSignOn = false;
        }

        private static string m_sTerminalId = null;
        private static string m_sUID = null;
        private static string m_sCKY = null;
        private static string m_sECP = null;
        private static string m_sLRN = null;
        private static string m_sSTI = null;
        private static string m_ProductNo = null;

        public static bool IsSingleSignOn { get; set; }

        public static string DBConnectionKey { get { return m_sCKY; } }

        public static MATCH.ReportBuilder.Engine.Products ProductType { get; set; }

        public static string UserID { get { return m_sUID; } }

        /// <summary>
        /// Expects at least seven arguments in a fixed order, each with a four-character prefix
        /// that Substring(4) strips, so "XXX=abc" yields "abc"; a shorter array or argument throws.
        /// </summary>
        public static void SetSSOParams(string[] args)
        {
            m_sUID = args[0].Substring(4);
            m_sCKY = args[1].Substring(4);
            m_sECP = args[2].Substring(4);
            m_sLRN = args[3].Substring(4);
            m_sSTI = args[4].Substring(4);
            m_sTerminalId = args[5].Substring(4);
            m_ProductNo = args[6].Substring(4);

            // Only ids 16, 7 and 18 set ProductType; any other number leaves it as it was, and a
            // non-numeric value makes Convert.ToInt32 throw.
            int iProductId = Convert.ToInt32(m_ProductNo);

            if (iProductId == 16) ProductType = MATCH.ReportBuilder.Engine.Products.StrategicPricing;
            if (iProductId == 7) ProductType = MATCH.ReportBuilder.Engine.Products.StoreWorks;
            if (iProductId == 18) ProductType = MATCH.ReportBuilder.Engine.Products.RepriceRPM;

            // The flag depends only on a non-empty user id, so a run with an empty user id after
            // the prefix stays in non-sign-on mode.
            if (m_sUID.Length > 0) IsSingleSignOn = true;
        }

        public static long VerifyPassport(ref string sMsg)
        {
            // Stays 0 for Promax and for any product type not listed in the switch.
            byte bPID = 0;

            switch (ProductType)
            {              
                case MATCH.ReportBuilder.Engine.Products.StrategicPricing:
                    {
                        bPID = 16;
                        break;
                    }
                case MATCH.ReportBuilder.Engine.Products.StoreWorks:
                    {
                        bPID = 7;
                        break;
                    }
                case MATCH.ReportBuilder.Engine.Products.RepriceRPM:
                    {
                        bPID = 18;
                        break;
                    }
                case MATCH.ReportBuilder.Engine.Products.Promax:
                    {
                        break;
                    }
            }

            string sConnectionString = GetConnectionString();
            string sProcessId = Process.GetCurrentProcess().Id.ToString();
            // Convert.ToInt32 turns a null value into 0, which happens if SetSSOParams was never
            // called.
            int sti = Convert.ToInt32(m_sSTI);

            Passport objPassport = new Passport();
            long lRetVal = objPassport.VerifyUser(bPID, sti, m_sUID, m_sECP,
                                                  m_sTerminalId, sProcessId, sConnectionString, ref sMsg);

            return lRetVal;
        }

        /// <summary>
        /// Returns null when no connection key was supplied; otherwise it reads server, database,
        /// user and password from the registry key named after it.
        /// </summary>
        private static string GetConnectionString()
        {
            string sConnectionString = null;
            if (!string.IsNullOrEmpty(DBConnectionKey))//Windows Single Sign On
            {
                MATCH.ReportBuilder.Engine.IRegistry objRegistry = new Registry();

                objRegistry = objRegistry.OpenKey("COMPONENTDATABASE\\" + DBConnectionKey);
                string sysServerName = objRegistry.GetValue("SERVERNAME", "");
                string sysDatabaseName = objRegistry.GetValue("DATABASENAME", "");
                string sysUserId = objRegistry.GetValue("USERID", "");
                string sysPassword = objRegistry.GetValue("PASSWORD", "");
                string sApplicationPath = objRegistry.GetValue("APPLICATIONPATH", "");

                bool bRegAES = false;
                // A password of exactly 100 characters is decrypted with Cryptography.Decrypt; any
                // other length, including empty, goes to ZalsaLixDecrypt.
                if (!string.IsNullOrEmpty(sysPassword) && sysPassword.Length == 100) bRegAES = true;            

                if (!bRegAES) sysPassword = MATCH.ReportBuilder.Engine.Utility.ZalsaLixDecrypt(sysPassword);
                else if (bRegAES) sysPassword = MATCH.ELVALIX.Cryptography.Decrypt(sysPassword);

                // Missing registry values default to empty strings, so the connection string is
                // still built, with empty fields.
                sConnectionString = string.Format
                                    ("Application Name=MATCH.ReportBuilder;" +
                                     "Data Source={0};" +
                                     "Initial Catalog={1};" +
                                     "User Id={2};" +
                                     "Password={3}",
                                     sysServerName, sysDatabaseName, sysUserId, sysPassword
                                     );
            }
            return sConnectionString;
        }
    }
}
