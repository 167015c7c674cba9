/*
 * Defines the error-callback delegate, message severity codes and the logger contract that
 * implementations use to record text, exceptions and upload result tables.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace NewProtector
{
    public delegate void OnErrorEventHandler(String Message, Exception ex);

    #region Logger related Types

    public enum MessageType
    {
        /// <summary>
        /// Each member's value is its letter's character code, so casting a member to char yields
        /// 'I', 'W' or 'E'.
        /// </summary>
        Information = 'I',
        Warning = 'W',
        Error = 'E'
    }

    public interface ILogger
    {
        void Close();
        void Dispose();
        void Write(String message);
        void Write(MessageType msgType, String message);
        void Write(Exception ex);
        void Write(String message, int RecordUploaded, DataTable dtErrorRecords);
        void Write(String message, int RecordUploaded, DataTable dtRecords, int iSuccesRecCount, int iFailRecCount);
    }

    #endregion

}
