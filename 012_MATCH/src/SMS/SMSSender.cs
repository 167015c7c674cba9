using System;
using System.Data;

namespace MATCH.SMS
{
    /// <summary>
    /// Sends text messages through an ISMSGateway, either one at a time or for each row of a
    /// DataTable.
    /// </summary>
    public class SMSSender
    {
        private ISMSGateway gateway;

        /// <summary>
        /// Initializes SMS sender with the default sms gateway.
        /// </summary>
        public SMSSender(string typeName, string assemblyName)
        {
            // Both arguments are ignored, and the ATOMSMSGateway is always used.
            gateway = new ATOMSMSGateway();
        }

        /// <summary>
        /// Initalizes SMS Sender with provided gateway.
        /// </summary>
        public SMSSender(ISMSGateway gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>
        /// Provides access to SMS Gateway Encapsulation Object
        /// </summary>
        public ISMSGateway Gateway
        {
            get { return gateway; }
        }

        /// <summary>
        /// Sends an SMS using gateway supplied while initalizing SMSSender.
        /// </summary>
        public SMSGatewayResponse SendSMS(string toNumber, string message)
        {
            return Gateway.SendSMS(toNumber, message);
        }

        /// <summary>
        /// Send SMSs out. Mobile numbers and Messages in the column provided are read and SMS's send out.
        /// </summary>
        public void SendSMS(System.Data.DataTable dtSMS, string colMobileNumberName, string colMessageName, string colStatusName)
        {
            for (int r = 0; r < dtSMS.Rows.Count; ++r)
            {
                string number = dtSMS.Rows[r][colMobileNumberName].ToString();
                if (string.IsNullOrEmpty(number))
                    dtSMS.Rows[r][colStatusName] = "Mobile number not set.";
                else
                {
                    SMSGatewayResponse response = Gateway.SendSMS(number, dtSMS.Rows[r][colMessageName].ToString());
                    dtSMS.Rows[r][colStatusName] = response.Description;
                }
            }
        }
    }
}
