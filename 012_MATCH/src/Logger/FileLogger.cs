/*
 * Appends timestamped log entries to a text file. Each write opens the file, appends and closes it
 * again, so no handle is held between calls and Close and Dispose have nothing to release. Writes
 * on one instance are serialised by locking a per-instance object; separate instances or processes
 * are not coordinated.
 */
using System;
using System.IO;
using System.Data;

namespace MATCH.Logger
{
    public class FileLogger : IDisposable, ILogger
    {
        private string logFilePath;
        private object syncObj;

        /// <summary>
        /// Initializes File Logger
        /// </summary>
        /// <param name="filePath">Complete path to Log File</param>
        public FileLogger(string filePath)
        {
            logFilePath = filePath;
            syncObj = new object();
        }

        /// <summary>
        /// Writes an Information message to the file
        /// </summary>
        public void Write(string message)
        {
            Write(MessageType.Information, message);
        }

        /// <summary>
        /// Writes an exception message and other exception details in the logfile
        /// </summary>
        public void Write(Exception ex)
        {
            // Logged as an Error entry containing the message, the exception type's full name and
            // the stack trace.
            Write(MessageType.Error, string.Format("{0}\r\nException Type:{1}\r\nStack Trace: {2}",ex.Message,ex.GetType().FullName,ex.StackTrace));
        }

        /// <summary>
        /// Writes the message into the log file
        /// </summary>
        public void Write(MessageType msgType, string message)
        {
            lock (syncObj)
            {
                StreamWriter logger = null;

                try
                {
                    // The true argument appends to an existing file or creates a new one; the
                    // timestamp uses DateTime.Now's default format for the current culture.
                    logger = new StreamWriter(logFilePath, true);
                    logger.WriteLine(string.Format("MessageType:{0}\t\tTimeStamp:{1}\r\nMessage:{2}", msgType, DateTime.Now, message));
                }
                finally
                {
                    // Errors while closing are swallowed, so an exception from the write itself is
                    // the one that reaches the caller.
                    try
                    {
                        if (logger != null)
                            logger.Close();
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Writes the supplied message as well as the invalid records and the number of uploaded records to the log file.
        /// </summary>
        public void Write(string msg, int RecordUploaded, DataTable dtErrorRecords)
        {
            lock (syncObj)
            {
                StreamWriter logger = null;
                string Header;
                int i,j;
                
                try
                {
                    // Opened in append mode with FileShare.ReadWrite, so other readers or writers
                    // may keep the file open meanwhile.
                    logger = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    logger.WriteLine(msg);
                    if (dtErrorRecords != null && dtErrorRecords.Rows.Count > 0)
                    {
                        logger.WriteLine("Invalid Records:-");
                        // Each line starts with a tab and joins values with |. TrimEnd then
                        // removes every trailing |, so empty trailing values vanish: A, "", ""
                        // prints as a tab followed by A.
                        Header = "\t";
                        for (i = 0; i < dtErrorRecords.Columns.Count; i++)
                        {
                            Header = Header + dtErrorRecords.Columns[i].Caption.ToString() + "|";
                        }
                        logger.WriteLine(Header.TrimEnd('|'));

                        foreach (DataRow dr in dtErrorRecords.Rows)
                        {
                            Header = "\t";
                            for (j = 0; j < dtErrorRecords.Columns.Count; j++)
                            {
                                Header = Header + dr[j].ToString() + "|";
                            }
                            logger.WriteLine(Header.TrimEnd('|'));
                        }
                        // The uploaded count is written in both branches, and a blank line then
                        // separates this entry from the next.
                        logger.WriteLine(RecordUploaded.ToString() + " records uploaded!!!");
                    }
                    else
                    {
                        logger.WriteLine(RecordUploaded.ToString() + " records uploaded!!!");
                    }
                    logger.WriteLine();
                }
                finally
                {
                    if (logger != null)
                    {
                        logger.Close();
                        logger = null;
                    }
                }
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }
}
