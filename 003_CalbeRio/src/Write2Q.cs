using System;
using System.Messaging;
using System.Security.Cryptography;
using System.Text;

namespace CalbeRio {
    /// <summary>
    /// Writes text messages to one queue. A QType of "PRIVATE" names a private queue, any other
    /// a public one; on the server the queue is reached directly by machine name (qPath).
    /// When IsMsgEncrpted is 1 the body is TripleDES-encrypted with the given key and sent as
    /// Base64.
    /// </summary>
    public class Write2Q {
        public enum QLocation {
            Local,
            Server
        }

        private MessageQueue m_Queue;

        public string Key { get; set; }

        public int IsMsgEncrpted { get; set; }

        public Write2Q(string qPath, string qName, string qType, QLocation location) {
            string sMachine = location == QLocation.Server ? "FormatName:DIRECT=OS:" + qPath : ".";
            bool bPrivate = string.Equals(qType, "PRIVATE", StringComparison.OrdinalIgnoreCase);
            m_Queue = new MessageQueue(sMachine + "\\" + (bPrivate ? "private$\\" : "") + qName);
        }

        public void SendMessageTripple(string sMessage, string sKey, string sLabel) {
            string sBody = IsMsgEncrpted == 1 ? EncryptTripleDES(sMessage, sKey) : sMessage;
            m_Queue.Send(sBody, sLabel ?? string.Empty);
        }

        public void QDispose() {
            m_Queue.Dispose();
        }

        private static string EncryptTripleDES(string sMessage, string sKey) {
            using (MD5 md5 = MD5.Create())
            using (TripleDES des = TripleDES.Create()) {
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(sKey ?? string.Empty));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                byte[] baPlain = Encoding.UTF8.GetBytes(sMessage ?? string.Empty);
                using (ICryptoTransform enc = des.CreateEncryptor())
                    return Convert.ToBase64String(enc.TransformFinalBlock(baPlain, 0, baPlain.Length));
            }
        }
    }
}
