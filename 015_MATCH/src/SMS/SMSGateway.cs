/*
 * Defines the contract for an SMS gateway, configured through Init, and the struct result its
 * SendSMS call returns.
 */
namespace MATCH.SMS
{
    public struct SMSGatewayResponse
    {
        public int Code;
        public bool Success;
        public string Description;
    }

    public interface ISMSGateway
    {
        string Username { get; }
        /// <summary>
        /// Unlike the read-only Username, the sender name has a setter, so callers can change it
        /// after Init.
        /// </summary>
        string SenderName { get; set; }
        SMSGatewayResponse SendSMS(string toNumber, string message, string sLogPath, System.Net.IWebProxy proxy);
        void Init(string userName, string password, string senderName, string provider, string UrlEncoding);
    }

}
