/*
 * Declares the logging contract implemented by FileLogger and NullLogger, plus the severity tags
 * passed to it.
 */
using System;
using System.Data;
namespace MATCH.Logger
{
    public enum MessageType
    {
        /// <summary>
        /// The underlying values are character codes, e.g. 'I' is 73.
        /// </summary>
        Information = 'I',
        Warning = 'W',
        Error = 'E'
    };

    public interface ILogger
    {
        void Write(string message);
        void Write(Exception ex);
        void Write(MessageType msgType, string message);
        void Write(string message, int RecordUploaded, DataTable dtErrorRecords);
        void Close();
        void Dispose();
    }
}
