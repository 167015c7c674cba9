/*
 * Appends formatted log entries to one text file. The file is opened and closed on every write,
 * under a per-instance lock, so calls through the same instance do not interleave. The message and
 * exception overloads route through the typed overload. The batch overload writes a summary line,
 * an optional pipe-separated table of rejected rows and an upload count. Close and Dispose hold
 * nothing to release.
 */
using System;
using System.IO;
using System.Data;

namespace MATCH.Logger
{
	public class FileLogger : IDisposable, ILogger
	{
		private object syncObj;
		#region private member variables
		private string logFilePath;
		#endregion
		public FileLogger(string filePath)
		{
			logFilePath = filePath;
			syncObj = new object();
		}

		public void Write(string message)
		{
			Write(MessageType.Information, message);
		}
		public void Write(Exception ex)
		{
			// A null ex throws here. The entry carries the message, the full type name and the
			// stack trace, which is empty for an exception that was never thrown.
			Write(MessageType.Error, string.Format("{0}\r\nException Type:{1}\r\nStack Trace: {2}", ex.Message, ex.GetType().FullName, ex.StackTrace));
		}
		public void Write(MessageType msgType, string message)
		{
			// The lock is per instance only. Two FileLogger objects on the same path, such as the
			// one ATOMSMSGateway creates for each send, are not serialized against each other.
			lock (syncObj)
			{
				StreamWriter writer = null;
				try
				{
					writer = new StreamWriter(logFilePath, true);
					// msgType prints as its enum name, e.g. "Information", not as the character
					// 'I'.
					writer.WriteLine(string.Format("MessageType:{0}\t\tTimeStamp:{1}\r\nMessage:{2}", msgType, DateTime.Now, message));
				}
				finally
				{
					// Errors from Close are swallowed, so a failure while closing cannot replace
					// an exception raised by the write itself.
					try
					{
						if (writer != null)
						{
							writer.Close();
						}
					}
					catch { }
				}
			}
		}

        public void Write(string msg, int RecordUploaded, DataTable dtErrorRecords)
        {
            lock (syncObj)
            {
                StreamWriter writer = null;
                try
                {
                    // FileShare.ReadWrite lets other handles keep reading or writing the file
                    // during this append, unlike the StreamWriter(path, true) used by the typed
                    // overload.
                    FileStream fs = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    writer = new StreamWriter(fs);
                    writer.WriteLine(msg);
                    string header;
                    if (dtErrorRecords != null && dtErrorRecords.Rows.Count > 0)
                    {
                        writer.WriteLine("Invalid Records:-");
                        header = "\t";
                        // Example: columns Id and Reason with a row 7, "bad" give "\tId|Reason"
                        // and "\t7|bad". TrimEnd strips every trailing pipe, so a row whose last
                        // values are empty loses those separators too.
                        for (int i = 0; i <= dtErrorRecords.Columns.Count - 1; i++)
                        {
                            header = header + dtErrorRecords.Columns[i].Caption.ToString() + "|";
                        }
                        writer.WriteLine(header.TrimEnd(new char[] { '|' }));
                        foreach (DataRow dr in dtErrorRecords.Rows)
                        {
                            header = "\t";
                            for (int i = 0; i <= dtErrorRecords.Columns.Count - 1; i++)
                            {
                                header = header + dr[i].ToString() + "|";
                            }
                            writer.WriteLine(header.TrimEnd(new char[] { '|' }));
                        }
                        writer.WriteLine((RecordUploaded).ToString() + " records uploaded!!!");
                    }
                    else
                    {
                        writer.WriteLine((RecordUploaded).ToString() + " records uploaded!!!");
                    }
                    // A blank line separates one batch entry from the next.
                    writer.WriteLine();
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                        writer = null;
                    }
                }
            }
        }

		#region IDisposable Members and others
		public void Close()
		{
		}
		public void Dispose()
		{
			Close();
		}
		#endregion
	}
}
