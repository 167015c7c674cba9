/*
 * Implements ILogger with every member doing nothing, for use wherever log output should be
 * discarded.
 */
using System;
using System.Data;

namespace MATCH.Logger
{
    public class NullLogger : ILogger
    {
        public void Close()
        {
        }

        public void Dispose()
        {
        }

        public void Write(string message)
        {
        }

        public void Write(MessageType msgType, string message)
        {
        }

        public void Write(Exception ex)
        {
        }

        public void Write(string message, int RecordUploaded, DataTable dtErrorRecords)
        {
        }
    }
}
