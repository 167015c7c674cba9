/*
 * Sends one SMS described by an SMSAPIStructure, choosing the queue route or the HTTP gateway
 * route from SMSType. On both routes the actual send happens only when SendSMS is "Y" and
 * strWriteInFile is not "Y". In every other case the message is still appended to LogPath with a
 * timestamp, so the log records attempts, not deliveries. An SMSType other than EBUZZ or URL does
 * nothing at all.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using GatewayChannel;
using System.IO;
using CalbeRio;
using MATCH.Logger;

namespace GatewayChannel
{
    /// <summary>
    /// This class send SMS
    /// </summary>    
    public class SendSMSeBuzzProtector
    {
        SMSAPIStructure _aPIStructure = new SMSAPIStructure();

        public void SendSMS(SMSAPIStructure _aPIStructure, string strWriteInFile)
        {
            // A null SMSType throws NullReferenceException here.
            if (_aPIStructure.SMSType.ToUpper() == SMSAPIStructure.eSMSStructureType.EBUZZ.ToString())
            {
                eBuzzSendSMS(_aPIStructure, strWriteInFile);
            }
            else
            {
                if (_aPIStructure.SMSType.ToUpper() == SMSAPIStructure.eSMSStructureType.URL.ToString())
                {
                    URLSendSMS(_aPIStructure, strWriteInFile);
                }
            }
        }
        public void eBuzzSendSMS(SMSAPIStructure _aPIStructure, string strWriteInFile)
        {
            Write2Q w2q = new Write2Q(_aPIStructure.QWpath, _aPIStructure.QWname, _aPIStructure.QType, Write2Q.QLocation.Server);
            w2q.Key = _aPIStructure.EncryptionKey;
            w2q.IsMsgEncrpted = ((_aPIStructure.IsEncrypted == "Y") ? 1 : 0);
            if ((_aPIStructure.SendSMS == "Y") && (strWriteInFile != "Y"))
            {
                w2q.SendMessageTripple(_aPIStructure.Message, _aPIStructure.EncryptionKey, _aPIStructure.Label);
            }
            // The log line is written after the send whether or not a send happened. An exception
            // from the queue write skips this line and QDispose.
            using (StreamWriter sw = new StreamWriter(_aPIStructure.LogPath, true))
            {
                sw.WriteLine(DateTime.Now.ToString() + "|" + _aPIStructure.Message);
                sw.Close();
            }
            w2q.QDispose();
        }

        public void URLSendSMS(SMSAPIStructure _aPIStructure, string strWriteInFile)
        {
            SMSSender smsSender = new SMSSender(_aPIStructure.ProtectorGatewayClassName, _aPIStructure.ProtectorGatewayAssemblyName);
            // Init must run before SendSMS, because the gateway builds its URL from the values
            // stored here.
            smsSender.Gateway.Init(_aPIStructure.ProtectorUserId, _aPIStructure.ProtectorPassword, _aPIStructure.ProtectorGatewaySender, _aPIStructure.ProtectorProvider);
            if ((_aPIStructure.SendSMS == "Y") && (strWriteInFile != "Y"))
            {
                // The returned SMSGatewayResponse is dropped. The gateway catches its own errors
                // and logs them to the same LogPath, so failures show only in that file.
                smsSender.SendSMS(_aPIStructure.MobileNo, _aPIStructure.Message, _aPIStructure.LogPath, _aPIStructure.CompleteURL);
            }
            using (StreamWriter sw = new StreamWriter(_aPIStructure.LogPath, true))
            {
                sw.WriteLine(DateTime.Now.ToString() + "|" + _aPIStructure.Message);
                sw.Close();
            }
        }

    }
}
