/*
 * A plain holder of string settings for one SMS send, filled by the caller and read by
 * SendSMSeBuzzProtector and SMSSender. SMSType picks the route: "EBUZZ" writes the message to a
 * queue through Write2Q using the queue fields, and "URL" sends it through an HTTP gateway using
 * the Protector fields and CompleteURL. Flags are strings compared with "Y", so any other value,
 * including null, counts as off. Nothing is validated or defaulted, so every field starts as null.
 */
using CalbeRio;
using MATCH.Logger;

namespace GatewayChannel
{
    public class SMSAPIStructure
    {
        /// <summary>
        /// SendSMS compares the upper-cased SMSType with the member names ("EBUZZ", "URL"), not
        /// with the numbers. PROTECTOR has no branch there, so that value sends and logs nothing.
        /// </summary>
        public enum eSMSStructureType
        {
            EBUZZ = 1,
            URL = 2,
            PROTECTOR = 3,
            
        }

        /// <summary>
        /// Read only on the URL route: the class and assembly names go to the SMSSender
        /// constructor, and user id, password, sender and provider go to ISMSGateway.Init. The
        /// provider is the URL template whose placeholders ATOMSMSGateway fills.
        /// </summary>
        string ls_ProtectorUserId;
        string ls_ProtectorPassword;
        string ls_ProtectorProvider;
        string ls_ProtectorMessage;
        string ls_ProtectorGatewayClassName;
        string ls_ProtectorGatewayAssemblyName;
        string ls_ProtectorGatewaySender;

        public string ProtectorUserId {get { return ls_ProtectorUserId; }set { ls_ProtectorUserId = value; }}
        public string ProtectorPassword { get { return ls_ProtectorPassword; } set { ls_ProtectorPassword = value; } }
        public string ProtectorProvider { get { return ls_ProtectorProvider; } set { ls_ProtectorProvider = value; } }
        public string ProtectorMessage { get { return ls_ProtectorMessage; } set { ls_ProtectorMessage = value; } }
        public string ProtectorGatewayClassName { get { return ls_ProtectorGatewayClassName; } set { ls_ProtectorGatewayClassName = value; } }
        public string ProtectorGatewayAssemblyName { get { return ls_ProtectorGatewayAssemblyName; } set { ls_ProtectorGatewayAssemblyName = value; } }
        public string ProtectorGatewaySender { get { return ls_ProtectorGatewaySender; } set { ls_ProtectorGatewaySender = value; } }

        string ls_MobileNo;
        string ls_ChannelId;
        string ls_MsgCatCode;
        string ls_UserCategoryId;
        string ls_UserDetails;
        string ls_UserStatusId;
        string ls_Subject;
        string ls_SenderName;
        string ls_SMSVender;
        string ls_Gateway;
        string ls_ChannelFormatTemplate;
        string ls_OnlineOption;
        /// <summary>
        /// QWpath, QWname and QType are passed in that order to the Write2Q constructor on the
        /// EBUZZ route.
        /// </summary>
        string ls_QWpath;
        string ls_QWname;
        string ls_QType;
        /// <summary>
        /// Only an exact, case-sensitive "Y" sets Write2Q.IsMsgEncrpted to 1. "y", null or anything
        /// else gives 0.
        /// </summary>
        string ls_IsEncrypted;
        string ls_QAccess;
        string ls_IsPersistence;
        /// <summary>
        /// Given to Write2Q twice: once as its Key property and again as an argument to
        /// SendMessageTripple.
        /// </summary>
        string ls_EncryptionKey;

        public string MobileNo
        {
            get { return ls_MobileNo; }
            set { ls_MobileNo = value; }
        }

        public string ChannelId
        {
            get { return ls_ChannelId; }
            set { ls_ChannelId = value; }
        }
        public string MsgCatCode
        {
            get { return ls_MsgCatCode; }
            set { ls_MsgCatCode = value; }
        }
        public string UserCategoryId
        {
            get { return ls_UserCategoryId; }
            set { ls_UserCategoryId = value; }
        }

        public string UserDetails
        {
            get { return ls_UserDetails; }
            set { ls_UserDetails = value; }
        }

        public string UserStatusId
        {
            get { return ls_UserStatusId; }
            set { ls_UserStatusId = value; }
        }
        public string Subject
        {
            get { return ls_Subject; }
            set { ls_Subject = value; }
        }
        public string SenderName
        {
            get { return ls_SenderName; }
            set { ls_SenderName = value; }
        }
        public string SMSVender
        {
            get { return ls_SMSVender; }
            set { ls_SMSVender = value; }
        }
        public string Gateway
        {
            get { return ls_Gateway; }
            set { ls_Gateway = value; }
        }
        public string ChannelFormatTemplate
        {
            get { return ls_ChannelFormatTemplate; }
            set { ls_ChannelFormatTemplate = value; }
        }

        public string OnlineOption
        {
            get { return ls_OnlineOption; }
            set { ls_OnlineOption = value; }
        }
        public string QWpath
        {
            get
            {
                return ls_QWpath;
            }
            set
            {
                ls_QWpath = value;
            }
        }
        public string QWname
        {
            get
            {
                return ls_QWname;
            }
            set
            {
                ls_QWname = value;
            }
        }
        public string QType
        {
            get
            {
                return ls_QType;
            }
            set
            {
                ls_QType = value;
            }
        }
        public string IsEncrypted
        {
            get
            {
                return ls_IsEncrypted;
            }
            set
            {
                ls_IsEncrypted = value;
            }
        }
        public string QAccess
        {
            get
            {
                return ls_QAccess;
            }
            set
            {
                ls_QAccess = value;
            }
        }
        public string IsPersistence
        {
            get
            {
                return ls_IsPersistence;
            }
            set
            {
                ls_IsPersistence = value;
            }
        }
        public string EncryptionKey
        {
            get
            {
                return ls_EncryptionKey;
            }
            set
            {
                ls_EncryptionKey = value;
            }
        }
        /// <summary>
        /// Both send routes append a "timestamp|message" line to this file, and ATOMSMSGateway's
        /// FileLogger writes to it as well. A null or unwritable path makes the StreamWriter throw.
        /// </summary>
        string ls_LogPath;
        public string LogPath
        {
            get
            {
                return ls_LogPath;
            }
            set
            {
                ls_LogPath = value;
            }
        }
        /// <summary>
        /// Must be non-null, because SendSMS calls ToUpper on it. Upper-casing makes "ebuzz" and
        /// "EBUZZ" equivalent.
        /// </summary>
        private string ls_SMSType;
        public string SMSType
        {
            get { return ls_SMSType; }
            set { ls_SMSType = value; }
        }
        private string ls_Message;
        public string Message
        {
            get { return ls_Message; }
            set { ls_Message = value; }
        }
        private string ls_MessageWrite;
        public string MessageWrite
        {
            get { return ls_MessageWrite; }
            set { ls_MessageWrite = value; }
        }
        /// <summary>
        /// Passed with Message to Write2Q.SendMessageTripple on the EBUZZ route.
        /// </summary>
        private string ls_Label;
        public string Label
        {
            get { return ls_Label; }
            set { ls_Label = value; }
        }
        /// <summary>
        /// Only an exact "Y" sends, and the caller's strWriteInFile must not also be "Y". Otherwise
        /// the message is only written to LogPath.
        /// </summary>
        private string ls_SendSMS;
        public string SendSMS
        {
            get { return ls_SendSMS; }
            set { ls_SendSMS = value; }
        }
        /// <summary>
        /// When non-empty, ATOMSMSGateway requests this URL unchanged and skips the
        /// ProtectorProvider template, including credential and message substitution.
        /// </summary>
        string ls_CompleteURL;
        public string CompleteURL { get { return ls_CompleteURL; } set { ls_CompleteURL = value; } }

        /// <summary>
        /// All fields stay null until the caller sets them.
        /// </summary>
        public SMSAPIStructure()
        {
        }

    }
}
