/*
 * FileUploader throws this exception type, which carries a message and optionally an inner
 * exception.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace NewProtector
{
    public class FileUploaderException : Exception
    {

        public FileUploaderException(string sMessage)
            : base(sMessage)
        {
        }

        public FileUploaderException(string sMessage, Exception innerException)
            : base(sMessage,innerException)
        {
        }
    }
}
