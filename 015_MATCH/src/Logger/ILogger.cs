/*
 * Defines a logger contract for plain, typed and exception messages, and for upload summaries with
 * error rows; MessageType values are character codes.
 */
using System;
using System.Data;

namespace MATCH.Logger
{
    public enum MessageType
    {
        Information = 'I',
        Warning = 'W',
        Error = 'E'
    }

    public interface ILogger
    {
        void Close();
        void Dispose();
        void Write(string message);
        void Write(MessageType msgType, string message);
        void Write(Exception ex);
        void Write(string message, int RecordUploaded, DataTable dtErrorRecords);
    }
}
