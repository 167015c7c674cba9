/*
 * Declares an SMS gateway contract, initialized with username, password and sender name, whose
 * send reports a code, a success flag and a description.
 */
namespace MATCH.SMS
{
    public interface ISMSGateway
    {
        string Username { get; }
        string SenderName { get; set; }
        SMSGatewayResponse SendSMS(string toNumber, string message);
        void Init(string userName, string password, string senderName);
    }

    public struct SMSGatewayResponse
    {
        public int Code;
        public bool Success;
        public string Description;
    }
}
