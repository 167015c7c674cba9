/*
 * Declares a logger contract with close and dispose, writes of plain, typed or exception messages,
 * and upload results with error records.
 */
using System;
using System.Data;

namespace MATCH.Logger
{
    public interface ILogger
    {
        void Close();
        void Dispose();

        void Write (string message);
        void Write(MessageType msgType, string message);
        void Write(Exception ex);
        void Write(string message, int RecordUploaded, DataTable dtErrorRecords);
    }
}
