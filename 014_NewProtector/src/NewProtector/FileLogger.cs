/*
 * Appends log lines to one text file, either as readable pipe-separated text or, when the
 * LogEncryption app setting is "Y", as each line's ASCII bytes written in hex. Each public Write
 * overload reads that setting on every call and, if it is set, passes the same arguments to the
 * matching WriteInByte overload, which follows the same line layout through ToByteArr. Every write
 * takes the instance lock, opens the file in append mode, writes and then closes it. No handle is
 * held between calls, so Close and Dispose have nothing to release. The DataTable overloads add a
 * header of column captions, one line per row, and the upload counts.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Configuration;

namespace NewProtector
{
    /// <summary>
    /// Holds no open file; the path is opened again by each write, so the file can be read or moved
    /// between calls.
    /// </summary>
    public class FileLogger : IDisposable, ILogger
    {
        /// <summary>
        /// Lock shared by every write of this instance, so lines from concurrent threads do not
        /// interleave; it does not order writes made by other instances or processes to the same
        /// file.
        /// </summary>
        private object syncObj;
        private string logFilePath;
        /// <summary>
        /// Separates the timestamp, message type and message fields; the DataTable overloads write
        /// the same character as a literal between cells.
        /// </summary>
        private const string messageSeperator = "|";

        /// <summary>
        /// The path is not checked here; a bad or unwritable path fails only on the first write,
        /// which also creates the file if it is missing.
        /// </summary>
        public FileLogger(string filePath)
        {
            logFilePath = filePath;
            syncObj = new object();
        }

        #region ILogger Members

        public void Write(string message)
        {
            // Plain messages are logged with type Information.
            Write(MessageType.Information, message);
        }
        public void Write(Exception ex)
        {
            string strMessage = string.Empty;
            // SQL Server errors get three more fields, so the failing procedure, its line and the
            // error number reach the log.
            if (ex is SqlException)
            {
                SqlException sqlEx = (SqlException)ex;
                strMessage = ex.Message + messageSeperator + ex.GetType().FullName + messageSeperator + ex.StackTrace 
                    + messageSeperator + sqlEx.Procedure + messageSeperator + sqlEx.LineNumber + messageSeperator
                    + sqlEx.Number;
                Write(MessageType.Error, strMessage);
            }
            else
            {
                // Other exceptions log only the message, full type name and stack trace; inner
                // exceptions are not included.
                strMessage = ex.Message + messageSeperator + ex.GetType().FullName + messageSeperator + ex.StackTrace;
                Write(MessageType.Error, strMessage);
            }
        }
        public void Write(MessageType msgType, string message)
        {
            string strLogEncryption = "N"; string message1 = string.Empty;
            try
            {
                // A missing key makes Get return null and ToUpper throw; the empty catch then
                // keeps the default "N", so plain text is the fallback. Any casing of "y" turns
                // hex mode on.
                strLogEncryption = ConfigurationManager.AppSettings.Get("LogEncryption").ToUpper();
            }
            catch { }
            if (strLogEncryption == "Y")
            { WriteInByte(msgType, message); return; }

            lock (syncObj)
            {
                StreamWriter writer = null;
                try
                {
                    // This constructor appends and creates the file if needed, but it opens with
                    // default sharing, unlike the FileShare.ReadWrite streams the DataTable
                    // overloads use.
                    writer = new StreamWriter(logFilePath, true);
                    // Produces one line such as "dd-MM-yyyy HH:mm:ss|Error|text"; the enum value
                    // prints as its name and the time is local.
                    message1 = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator + msgType + messageSeperator + message;
                    writer.WriteLine(message1);


                }
                finally
                {
                    // Errors while closing are swallowed so they cannot replace an exception from
                    // the write; errors from the write itself still reach the caller.
                    try
                    {
                        if (writer != null)
                        {
                            writer.Close();
                        }
                    }
                    catch { } //Exception if any thrown while closing
                }
            }
        }
        public void Write(string msg, int RecordUploaded, DataTable dtErrorRecords)
        {
            string strLogEncryption = "N";
            try
            {
                strLogEncryption = ConfigurationManager.AppSettings.Get("LogEncryption").ToUpper();
            }
            catch { }
            if (strLogEncryption == "Y")
            { WriteInByte(msg, RecordUploaded, dtErrorRecords); return; }

            lock (syncObj)
            {
                StreamWriter writer = null;
                try
                {
                    // Append mode creates the file if it is absent, and FileShare.ReadWrite lets
                    // other readers and writers keep it open meanwhile.
                    writer = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    writer.WriteLine(msg);

                    // A null or empty table skips the listing and writes only the count line.
                    if (dtErrorRecords != null && dtErrorRecords.Rows.Count > 0)
                    {
                        writer.WriteLine("Invalid Records:-");
                        // Each listed line starts with a tab, so table lines stand apart from the
                        // message above them.
                        string strData = "\t";
                        for (int i = 0; i < dtErrorRecords.Columns.Count; i++)
                        {
                            // Captions, not column names, form the header.
                            strData = strData + dtErrorRecords.Columns[i].Caption.ToString() + "|";
                        }
                        // TrimEnd drops the final separator, and it strips every trailing pipe, so
                        // empty trailing cells lose theirs too. Example: captions Id and Name give
                        // a tab followed by "Id|Name".
                        writer.WriteLine(strData.TrimEnd(new char[] { '|' }));

                        ///record data
                        foreach (DataRow dr in dtErrorRecords.Rows)
                        {
                            strData = "\t";
                            for (int j = 0; j < dtErrorRecords.Columns.Count; j++)
                            {
                                // Cells go through ToString, so a DBNull value becomes an empty
                                // field.
                                strData = strData + dr[j].ToString() + "|";
                            }
                            writer.WriteLine(strData.TrimEnd(new char[] { '|' }));
                        }

                        // Both branches end with the same count line, so the count appears whether
                        // or not rows were listed.
                        writer.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator + "Info" + messageSeperator + RecordUploaded.ToString() + " records uploaded!!!");
                    }
                    else
                    {
                        writer.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator + "Info" + messageSeperator + RecordUploaded.ToString() + " records uploaded!!!");
                    }
                    // A blank line separates this batch from the next entry.
                    writer.WriteLine();

                }
                finally
                {
                    if (writer != null)
                    {
                        // Unlike the single-message overloads, a failure while closing is not
                        // caught here and reaches the caller.
                        writer.Close();
                        writer = null;
                    }
                }
            }

        }
        /// <summary>
        /// Differs from the three-argument overload in two ways: there is no "Invalid Records"
        /// heading, and when rows exist it writes three count lines for successes, failures and the
        /// RecordUploaded total.
        /// </summary>
        public void Write(string msg, int RecordUploaded, DataTable dtRecords, int iSuccesRecCount, int iFailRecCount)
        {
            string strLogEncryption = "N";
            try
            {
                strLogEncryption = ConfigurationManager.AppSettings.Get("LogEncryption").ToUpper();
            }
            catch { }
            if (strLogEncryption == "Y")
            { WriteInByte(msg, RecordUploaded, dtRecords, iSuccesRecCount, iFailRecCount); return; }

            lock (syncObj)
            {
                StreamWriter writer = null;
                try
                {
                    writer = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    writer.WriteLine(msg);

                    if (dtRecords != null && dtRecords.Rows.Count > 0)
                    {
                        string strData = "\t";
                        for (int i = 0; i < dtRecords.Columns.Count; i++)
                        {
                            strData = strData + dtRecords.Columns[i].Caption.ToString() + "|";
                        }
                        writer.WriteLine(strData.TrimEnd(new char[] { '|' }));

                        ///record data
                        foreach (DataRow dr in dtRecords.Rows)
                        {
                            strData = "\t";
                            for (int j = 0; j < dtRecords.Columns.Count; j++)
                            {
                                strData = strData + dr[j].ToString() + "|";
                            }
                            writer.WriteLine(strData.TrimEnd(new char[] { '|' }));
                        }

                        writer.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator + "Info" + messageSeperator + "Records uploaded successfully - " + iSuccesRecCount.ToString());
                        writer.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator + "Info" + messageSeperator + "Error Records - " + iFailRecCount.ToString());
                        writer.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator + "Info" + messageSeperator + "Total records uploaded - " + RecordUploaded.ToString());
                    }
                    else
                    {
                        // Without rows only the total is written; the success and failure counts
                        // do not appear.
                        writer.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator + "Info" + messageSeperator + RecordUploaded.ToString() + " records uploaded!!!");
                    }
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
        /// <summary>
        /// Writes the same line as the plain Write(MessageType, string), hex-encoded as a whole
        /// with the timestamp and type included.
        /// </summary>
        public void WriteInByte(MessageType msgType, string message)
        {
            lock (syncObj)
            {
                StreamWriter writer = null;
                try
                {
                    writer = new StreamWriter(logFilePath, true);
                    writer.WriteLine(ToByteArr(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator + msgType + messageSeperator + message));


                }
                finally
                {
                    try
                    {
                        if (writer != null)
                        {
                            writer.Close();
                        }
                    }
                    catch { } //Exception if any thrown while closing
                }
            }

        }
        /// <summary>
        /// Hex counterpart of the five-argument Write; unlike that overload, the count lines below
        /// carry no timestamp or type prefix.
        /// </summary>
        private void WriteInByte(string msg, int RecordUploaded, DataTable dtRecords, int iSuccesRecCount, int iFailRecCount)
        {
            lock (syncObj)
            {
                StreamWriter writer = null;
                try
                {
                    writer = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    // Each text line is encoded separately, so the file still holds one hex line
                    // per text line.
                    writer.WriteLine(ToByteArr(msg));

                    if (dtRecords != null && dtRecords.Rows.Count > 0)
                    {
                        string strData = "\t";
                        for (int i = 0; i < dtRecords.Columns.Count; i++)
                        {
                            strData = strData + dtRecords.Columns[i].Caption.ToString() + "|";
                        }
                        writer.WriteLine(ToByteArr(strData.TrimEnd(new char[] { '|' })));
                        ///record data
                        foreach (DataRow dr in dtRecords.Rows)
                        {
                            strData = "\t";
                            for (int j = 0; j < dtRecords.Columns.Count; j++)
                            {
                                strData = strData + dr[j].ToString() + "|";
                            }
                            writer.WriteLine(ToByteArr(strData.TrimEnd(new char[] { '|' })));
                        }

                        writer.WriteLine(ToByteArr("Records uploaded successfully - " + iSuccesRecCount.ToString()));
                        writer.WriteLine(ToByteArr("Error Records - " + iFailRecCount.ToString()));
                        writer.WriteLine(ToByteArr("Total records uploaded - " + RecordUploaded.ToString()));
                    }
                    else
                    {
                        writer.WriteLine(ToByteArr(RecordUploaded.ToString() + " records uploaded!!!"));
                    }
                    // The separating blank line is written unencoded.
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
        /// <summary>
        /// Hex counterpart of the three-argument Write; the heading and count lines are encoded
        /// without a timestamp or type prefix.
        /// </summary>
        public void WriteInByte(string msg, int RecordUploaded, DataTable dtErrorRecords)
        {
            lock (syncObj)
            {
                StreamWriter writer = null;
                try
                {
                    writer = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    writer.WriteLine(ToByteArr(msg));

                    if (dtErrorRecords != null && dtErrorRecords.Rows.Count > 0)
                    {
                        writer.WriteLine(ToByteArr("Invalid Records:-"));

                        string strData = "\t";
                        for (int i = 0; i < dtErrorRecords.Columns.Count; i++)
                        {
                            strData = strData + dtErrorRecords.Columns[i].Caption.ToString() + "|";
                        }
                        writer.WriteLine(ToByteArr(strData.TrimEnd(new char[] { '|' })));

                        ///record data
                        foreach (DataRow dr in dtErrorRecords.Rows)
                        {
                            strData = "\t";
                            for (int j = 0; j < dtErrorRecords.Columns.Count; j++)
                            {
                                strData = strData + dr[j].ToString() + "|";
                            }
                            writer.WriteLine(ToByteArr(strData.TrimEnd(new char[] { '|' })));
                        }

                        writer.WriteLine(ToByteArr(RecordUploaded.ToString() + " records uploaded!!!"));
                    }
                    else
                    {
                        writer.WriteLine(ToByteArr(RecordUploaded.ToString() + " records uploaded!!!"));
                    }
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
        /// <summary>
        /// Converts the text to its ASCII bytes as uppercase hex pairs with the dashes removed. For
        /// example, "AB" gives bytes 0x41 0x42, BitConverter yields "41-42", and the result is
        /// "4142". Characters outside ASCII become '?' before encoding.
        /// </summary>
        private string ToByteArr(string msg)
        {
            string str = string.Empty;
            str = BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(msg)).Replace("-", "");
            return str;
        }       
        /// <summary>
        /// Nothing to release, because each write closes its own stream.
        /// </summary>
        public void Close()
        {
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposal only delegates to Close, so the logger keeps working after Dispose.
            Close();
        }

        #endregion
    }
}
