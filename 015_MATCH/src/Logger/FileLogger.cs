/*
 * Appends log entries to one file, either as readable text or as hex-encoded text, chosen on each
 * call from the LogEncryption application setting. Each public Write overload ends in one of two
 * kinds of output. One is a single line of timestamp, message type and message. The other is a
 * block with a message, an optional table of rejected records and an upload count. Every write
 * opens the file in append mode, writes, and closes it inside a lock on one shared object, so
 * concurrent calls on the same instance don't interleave. NullLogger accepts the same ILogger
 * calls and discards them all.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;

namespace MATCH.Logger
{
    public class FileLogger : IDisposable, ILogger
    {
        /// <summary>
        /// Guards the file across every write method of this instance. Separate FileLogger
        /// instances on the same path each have their own lock object.
        /// </summary>
        private object syncObj;
        private string logFilePath;
        /// <summary>
        /// Used only by the hex single-line writer; the plain writers put a literal "|" in its
        /// place.
        /// </summary>
        private const string messageSeperator = "|";
        /// <summary>
        /// Only stores the path; the file itself is created by the first append.
        /// </summary>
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
            // Folds the exception's message, full type name and stack trace into one Error entry,
            // separated by "||". Inner exceptions are not written.
            Write(MessageType.Error, string.Format("{0}||Exception Type:{1}||Stack Trace: {2}", ex.Message, ex.GetType().FullName, ex.StackTrace));
        }
        /// <summary>
        /// If the LogEncryption setting is missing, Get returns null and ToUpper throws; the empty
        /// catch then leaves the plain-text path in place. Only the value Y, in any letter case,
        /// selects hex output.
        /// </summary>
        public void Write(MessageType msgType, string message)
        {
            string strEncrypt = "N";
            string msgfinal = string.Empty;
            try
            {
                strEncrypt = ConfigurationManager.AppSettings.Get("LogEncryption").ToUpper();
            }
            catch (Exception)
            {
            }
            if (strEncrypt == "Y")
            {
                WriteInByte(msgType, message);
            }
            else
            {
                lock (syncObj)
                {
                    StreamWriter wr = null;
                    try
                    {
                        // A null or empty path makes this call write nothing instead of failing.
                        if (!string.IsNullOrEmpty(logFilePath))
                        {
                            wr = new StreamWriter(logFilePath, true);
                            // The timestamp is day-month-year with 24-hour time. It is joined to
                            // the message type name and the message with '|'.
                            msgfinal = (DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "|"
                                + msgType + "|" + message);
                            wr.WriteLine(msgfinal);
                        }
                    }
                    finally
                    {
                        // A failure while closing is swallowed, so it cannot replace an exception
                        // raised by the write above.
                        try
                        {
                            if (wr != null)
                            {
                                wr.Close();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a block: the message as given, with no timestamp. If dtErrorRecords has rows,
        /// there follows a timestamped heading, a tab-indented line of captions, one tab-indented
        /// line per row and a timestamped count. Otherwise only the timestamped count is written. A
        /// blank line ends each block. Unlike the single-line overload, this one does not check for
        /// an empty path first.
        /// </summary>
        public void Write(string msg, int RecordUploaded, DataTable dtErrorRecords)
        {
            string strEncrypt = "N";
            try
            {
                strEncrypt = ConfigurationManager.AppSettings.Get("LogEncryption").ToUpper();
            }
            catch (Exception)
            {

            }
            if (strEncrypt == "Y")
            {

                WriteInByte(msg, RecordUploaded, dtErrorRecords);
            }
            else
            {
                lock (syncObj)
                {
                    StreamWriter wr = null;
                    try
                    {
                        // FileShare.ReadWrite lets other processes keep the file open for reading
                        // or writing during this append. The StreamWriter(path, true) used for
                        // single lines allows only readers.
                        wr = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));

                        wr.WriteLine(msg);
                        if (dtErrorRecords != null && dtErrorRecords.Rows.Count > 0)
                        {
                            wr.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "|Info|" + "Invalid Records:-");
                            string str = "\t";
                            for (int j = 0; j < dtErrorRecords.Columns.Count; j++)
                            {
                                str = str + dtErrorRecords.Columns[j].Caption.ToString() + "|";
                            }

                            // TrimEnd drops the '|' after the last column, so captions Id and Code
                            // give a tab then "Id|Code". It removes every trailing '|', so a row
                            // whose cells are 5 and an empty value gives a tab then "5".
                            wr.WriteLine(str.TrimEnd('|'));
                            foreach (DataRow dr in dtErrorRecords.Rows)
                            {
                                str = "\t";
                                for (int j = 0; j < dtErrorRecords.Columns.Count; j++)
                                {
                                    str = str + dr[j].ToString() + "|";
                                }

                                wr.WriteLine(str.TrimEnd('|'));
                            }
                            wr.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "|Info|" + RecordUploaded + " records uploaded");
                        }
                        else
                        {
                            wr.WriteLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "|Info|" + RecordUploaded + " records uploaded!!!");
                        }
                        wr.WriteLine();
                    }
                    finally
                    {
                        if (wr != null)
                        {
                            wr.Close();
                            wr = null;
                        }
                    }
                }

            }


        }

        /// <summary>
        /// Builds the same line as the plain single-line writer, then hex-encodes the whole line,
        /// so the file holds one hex string per entry.
        /// </summary>
        public void WriteInByte(MessageType msgType, string message)
        {
            lock (syncObj)
            {
                StreamWriter wr = null;
                try
                {
                    if (!string.IsNullOrEmpty(logFilePath))
                    {
                        wr = new StreamWriter(logFilePath, true);
                        wr.WriteLine(ToByteArr(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + messageSeperator
                            + msgType + messageSeperator + message));
                    }
                }
                finally
                {
                    try
                    {
                        if (wr != null)
                        {
                            wr.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same block as the plain overload with each line hex-encoded. The timestamps
        /// of the plain block are not written here, and the closing blank line stays empty.
        /// </summary>
        public void WriteInByte(string msg, int RecordUploaded, DataTable dtErrorRecords)
        {

            lock (syncObj)
            {
                StreamWriter wr = null;
                try
                {
                    wr = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    wr.WriteLine(ToByteArr(msg));
                    if (dtErrorRecords != null && dtErrorRecords.Rows.Count > 0)
                    {
                        wr.WriteLine(ToByteArr("Invalid Records:-"));
                        string str = "\t";
                        for (int j = 0; j < dtErrorRecords.Columns.Count; j++)
                        {
                            str = str + dtErrorRecords.Columns[j].Caption.ToString() + "|";
                        }

                        wr.WriteLine(ToByteArr(str.TrimEnd('|')));
                        foreach (DataRow dr in dtErrorRecords.Rows)
                        {
                            str = "\t";
                            for (int j = 0; j < dtErrorRecords.Columns.Count; j++)
                            {
                                str = str + dr[j].ToString() + "|";
                            }

                            wr.WriteLine(ToByteArr(str.TrimEnd('|')));
                        }
                        wr.WriteLine(ToByteArr(RecordUploaded + " records uploaded!!!"));
                    }
                    else
                    {
                        wr.WriteLine(ToByteArr(RecordUploaded + " records uploaded!!!"));
                    }
                    wr.WriteLine();
                }
                finally
                {
                    if (wr != null)
                    {
                        wr.Close();
                        wr = null;
                    }
                }
            }

        }
        /// <summary>
        /// Encodes with ASCII, so each character becomes two hex digits. "Hi" gives bytes 48 and
        /// 69, BitConverter yields "48-69", and removing the dashes gives "4869". Characters
        /// outside ASCII are turned into '?' (3F) by the encoder.
        /// </summary>
        private string ToByteArr(string msg)
        {
            string encodedString = string.Empty;
            byte[] b_str = Encoding.ASCII.GetBytes(msg);
            encodedString = System.BitConverter.ToString(b_str);
            encodedString = encodedString.Replace("-", "");
            return encodedString;
        }

        /// <summary>
        /// Nothing to release, because each write opens and closes the file itself; Dispose only
        /// calls this.
        /// </summary>
        public void Close()
        {
        }
        public void Dispose()
        {
            Close();
        }



    }

    /// <summary>
    /// Discards every call, for places that need an ILogger but want no output.
    /// </summary>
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
