using System;
using System.Data;
using System.IO;
using System.Net;
using GatewayChannel;

namespace MATCH.SMS
{
    /// <summary>
    /// Sends text messages for each row of a DataTable, either through an ISMSGateway (one HTTP
    /// request per message) or through the eBuzz message queue of GatewayChannel.
    /// </summary>
    public class SMSSender
    {
        private ISMSGateway gateway;

        /// <summary>
        /// Initializes SMS sender with the default sms gateway.
        /// </summary>
        public SMSSender(string typeName, string assemblyName)
        {
            // Both arguments (the gateway class and assembly names from the SMS settings) are
            // ignored, and the URLSMSGateway is always used.
            gateway = new URLSMSGateway();
        }

        /// <summary>
        /// Initalizes SMS Sender with provided gateway.
        /// </summary>
        public SMSSender(ISMSGateway gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>
        /// Provides access to SMS Gateway Encapsulation Object; call its Init before sending.
        /// </summary>
        public ISMSGateway Gateway
        {
            get { return gateway; }
        }

        /// <summary>
        /// Sends one message per row through the gateway, without a proxy, and writes each
        /// response's Description into the status column (added as a string column when the table
        /// lacks it). Rows whose first column reads "false" in any case are skipped untouched;
        /// rows whose mobile number is empty or "0" get a status without being sent. The template
        /// id only goes into the log line written for each row.
        /// </summary>
        public void SendSMS(DataTable dtSMS, string colMobileNumberName, string colMessageName, string colStatusName, string sLogPath, int templateId)
        {
            SendEachRow(dtSMS, colMobileNumberName, colStatusName, sLogPath, "TemplateId : " + templateId + " | ",
                (row, mobileNo) => Gateway.SendSMS(mobileNo, row[colMessageName].ToString(), sLogPath, null).Description);
        }

        /// <summary>
        /// Writes one message per row to the eBuzz queue through GatewayChannel's
        /// SendSMSeBuzzProtector (SMSType "EBUZZ") and a status text into the status column.
        /// Rows are picked as in SendSMS. The queue settings (path, name, type, encryption flag and
        /// key, label) are read from the first row of dtQueueConfig, or of dtSMSConfig when the
        /// queue table lacks the column. Nothing is thrown for a failed send: the row's status
        /// becomes "Failed." and the exception's message, which is also logged.
        /// </summary>
        public void SendSMSByeBuzz(DataTable dtSMS, string colMobileNumberName, string colStatusName, string colMessageName, DataTable dtQueueConfig, DataTable dtSMSConfig, string sLogPath)
        {
            SendSMSeBuzzProtector eBuzz = new SendSMSeBuzzProtector();
            SendEachRow(dtSMS, colMobileNumberName, colStatusName, sLogPath, "eBuzz | ", (row, mobileNo) =>
            {
                string status;
                try
                {
                    if (dtQueueConfig == null || dtQueueConfig.Rows.Count == 0)
                        throw new ApplicationException("Queue configuration not found.");
                    SMSAPIStructure sms = new SMSAPIStructure();
                    sms.SMSType = "EBUZZ";
                    sms.QWpath = ConfigValue(dtQueueConfig, dtSMSConfig, "QWpath");
                    sms.QWname = ConfigValue(dtQueueConfig, dtSMSConfig, "QWname");
                    sms.QType = ConfigValue(dtQueueConfig, dtSMSConfig, "QType");
                    sms.IsEncrypted = ConfigValue(dtQueueConfig, dtSMSConfig, "IsEncrypted");
                    sms.EncryptionKey = ConfigValue(dtQueueConfig, dtSMSConfig, "EncryptionKey");
                    sms.Label = ConfigValue(dtQueueConfig, dtSMSConfig, "Label");
                    sms.LogPath = sLogPath;
                    sms.Message = row[colMessageName].ToString();
                    sms.MobileNo = mobileNo;
                    sms.SendSMS = "Y";
                    // "N": really send, not only write the message to the log file.
                    eBuzz.SendSMS(sms, "N");
                    status = "SMS Queued Successfully";
                }
                catch (Exception ex)
                {
                    status = "Failed." + ex.Message;
                }
                return status;
            });
        }

        /// <summary>
        /// Sends every selected row with a mobile number (see IsDeselected and IsMobileNumberSet)
        /// and writes its status into the status column, added as a string column when missing.
        /// send returns the row's status, which is also logged after the prefix.
        /// </summary>
        private static void SendEachRow(DataTable dtSMS, string colMobileNumberName, string colStatusName, string sLogPath, string logPrefix, Func<DataRow, string, string> send)
        {
            if (!dtSMS.Columns.Contains(colStatusName))
            {
                dtSMS.Columns.Add(colStatusName, typeof(string));
            }
            foreach (DataRow row in dtSMS.Rows)
            {
                if (IsDeselected(row))
                {
                    continue;
                }
                string mobileNo = row[colMobileNumberName].ToString().Trim();
                if (!IsMobileNumberSet(mobileNo))
                {
                    row[colStatusName] = "Mobile number not set.";
                    continue;
                }
                string status = send(row, mobileNo);
                row[colStatusName] = status;
                SMSLog.Write(sLogPath, string.Format("{0}Mobile : {1} | {2}", logPrefix, mobileNo, status));
            }
        }

        /// <summary>
        /// A row is left out when its first column holds "false" in any case, as a cleared
        /// selection box does.
        /// </summary>
        private static bool IsDeselected(DataRow row)
        {
            return row[0].ToString().ToUpper() == "FALSE";
        }

        /// <summary>
        /// Empty and "0" both mean no number, as in the SMS history the caller writes afterwards.
        /// </summary>
        private static bool IsMobileNumberSet(string mobileNo)
        {
            return mobileNo.Length > 0 && mobileNo != "0";
        }

        /// <summary>
        /// The column's value in the first row of the queue table, else of the SMS settings
        /// table; null when neither has it.
        /// </summary>
        private static string ConfigValue(DataTable dtQueueConfig, DataTable dtSMSConfig, string columnName)
        {
            foreach (DataTable dt in new DataTable[] { dtQueueConfig, dtSMSConfig })
            {
                if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains(columnName))
                {
                    return dt.Rows[0][columnName].ToString().Trim();
                }
            }
            return null;
        }
    }

    /// <summary>
    /// HTTP gateway: fills the provider URL template set by Init and requests it with one GET per
    /// message. The template's placeholders are &lt;#UserName#&gt;, &lt;#Password#&gt;,
    /// &lt;#SenderName#&gt;, &lt;#MobileNumber#&gt; and &lt;#Message#&gt;; only the message is
    /// URL-encoded, and only when the UrlEncoding setting is not "N".
    /// </summary>
    public class URLSMSGateway : ISMSGateway
    {
        private string ms_username;
        private string ms_password;
        private string ms_sendername;
        private string ms_Provider;
        private bool mb_UrlEncode = true;

        /// <summary>
        /// UrlEncoding "N" (any case, spaces ignored) puts the message into the URL as it is; any
        /// other value, including an empty one, URL-encodes it, as the older gateway always did.
        /// </summary>
        public void Init(string userName, string password, string senderName, string provider, string UrlEncoding)
        {
            ms_username = userName;
            ms_password = password;
            ms_sendername = senderName;
            ms_Provider = provider;
            mb_UrlEncode = !string.Equals((UrlEncoding ?? string.Empty).Trim(), "N", StringComparison.OrdinalIgnoreCase);
        }

        public string Username
        {
            get { return ms_username; }
        }

        public string SenderName
        {
            get { return ms_sendername; }
            set { ms_sendername = value; }
        }

        /// <summary>
        /// Never throws: any failure becomes Success false, Code 50000 and "Failed." followed by
        /// the exception's message. Success means only that the request got a response, not what
        /// the body said; the body is logged whole. A null proxy leaves the default proxy.
        /// </summary>
        public SMSGatewayResponse SendSMS(string toNumber, string message, string sLogPath, IWebProxy proxy)
        {
            try
            {
                string smsUrl = ms_Provider ?? string.Empty;
                smsUrl = smsUrl.Replace("<#UserName#>", ms_username);
                smsUrl = smsUrl.Replace("<#SenderName#>", ms_sendername);
                smsUrl = smsUrl.Replace("<#Password#>", ms_password);
                smsUrl = smsUrl.Replace("<#Message#>", mb_UrlEncode ? WebUtility.UrlEncode(message) : message);
                smsUrl = smsUrl.Replace("<#MobileNumber#>", toNumber);

                WebRequest smsRequest = WebRequest.Create(smsUrl);
                if (proxy != null)
                {
                    smsRequest.Proxy = proxy;
                }
                string readSREnd;
                using (WebResponse smsResponse = smsRequest.GetResponse())
                using (StreamReader smsReader = new StreamReader(smsResponse.GetResponseStream()))
                {
                    readSREnd = smsReader.ReadToEnd();
                }
                SMSLog.Write(sLogPath, "Response : " + readSREnd);
                return new SMSGatewayResponse()
                {
                    Description = "SMS Sent Successfully",
                    Success = true,
                    Code = 0
                };
            }
            catch (Exception exp)
            {
                SMSLog.Write(sLogPath, " Exception Message : " + exp.Message);
                return new SMSGatewayResponse()
                {
                    Description = string.Format("Failed.{0}", exp.Message),
                    Success = false,
                    Code = 50000
                };
            }
        }
    }

    /// <summary>
    /// Log lines go through MATCH.Logger.FileLogger; a log that cannot be written (no path, missing
    /// folder) is skipped, so logging never turns a send into a failure.
    /// </summary>
    internal static class SMSLog
    {
        internal static void Write(string sLogPath, string message)
        {
            try
            {
                new MATCH.Logger.FileLogger(sLogPath).Write(message);
            }
            catch (Exception)
            {
            }
        }
    }
}
