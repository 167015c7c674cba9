/*
 * Implements ILogger with empty bodies, so callers can log unconditionally and every call is
 * discarded.
 */
using System;
using System.Data;

namespace MATCH.Logger
{
    /// <summary>
    /// Dispose exists only as an interface member: the class is not IDisposable, so a using block
    /// will not accept it.
    /// </summary>
    public class NullLogger : ILogger
    {
        #region ILogger Members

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

        #endregion
    }
}
