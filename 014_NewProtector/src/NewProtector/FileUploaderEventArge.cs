/*
 * Event data holding a file name and a message, both stored in private fields set by the
 * constructor.
 */
using System;

namespace NewProtector
{
    public class FileUploaderEventArge : EventArgs
    {
        private string sFileName = string.Empty;
        private string sMessage = string.Empty;
        public FileUploaderEventArge(string sFileName,string sMessage)
        {
            this.sFileName = sFileName;
            this.sMessage = sMessage;
        }
    }
}
