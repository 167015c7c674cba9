/*
 * Exposes a delimited or fixed-length ASCII text file, described by an IDataFileSchema, as a
 * forward-only IDataReader. Each Read fills fieldData with one record's parsed values. When a
 * target queue is set, each record is also sent to MSMQ as a Hashtable. Read either uses a
 * StreamReader, or, for online files whose schema asks for it, hands off to
 * ReadUsingFileSteamOnly. That path reads raw blocks and can rewind to the last complete record.
 * Both paths share dataBuffer, startFieldIndex and recordCount, so a partial online record resumes
 * on the next call. Only the name, ordinal, type and untyped value accessors work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;

using System.Collections;
using System.Messaging;
using System.Globalization;
using System.Net;

namespace MATCH.ImpExp
{
    public class DataFileReader : IDataReader
    {
        private IDataFileSchema dataFileSchema;
        private string dataFilePath;
        private int recordCount;
        private bool isOnlineFile;

        private StreamReader dataBufferReader;
        private FileStream dataFileReader;

        /// <summary>
        /// Copy of the buffer at the last field attempt; it is quoted in the error raised for an
        /// incomplete offline record.
        /// </summary>
        private string s_ErrorData;
        /// <summary>
        /// Text read from the file but not yet consumed by a field. It carries over between Read
        /// calls and may already hold the start of the next record.
        /// </summary>
        private string dataBuffer;
        /// <summary>
        /// Index of the next field to parse. It stays non-zero after an online Read returns false
        /// partway through a record, so the next call continues at that field.
        /// </summary>
        private int startFieldIndex;
        /// <summary>
        /// Counts lines skipped before the first record and is compared with the schema's
        /// StartLineNumber.
        /// </summary>
        private uint linesReaded;
        private DateTime lastSuccessfullRead;
        /// <summary>
        /// Byte offset in the file where the first unconsumed record starts; ReadUsingFileSteamOnly
        /// seeks back to it when it abandons a partial record.
        /// </summary>
        private long lastPosition;

        private bool useFileStreamOnly;
        private MessageQueue targetQ;

        /// <summary>
        /// Values of the current record, indexed like the schema's fields. Each Read overwrites the
        /// array in place.
        /// </summary>
        private object[] fieldData;

        /// <summary>
        /// File Schema used when processing current file.
        /// </summary>
        public IDataFileSchema Schema
        {
            get { return dataFileSchema; }
        }

        /// <summary>
        /// Complete path to current data file
        /// </summary>
        public string DataFilePath
        {
            get { return dataFilePath; }
        }

        /// <summary>
        /// Number of records read by the reader
        /// </summary>
        public int RecordCount
        {
            get { return recordCount; }
        }

        /// <summary>
        /// Set this property to true if reading data from an online file
        /// </summary>
        public bool IsOnlineFile
        {
            get
            {
                return isOnlineFile;
            }
            set
            {
                isOnlineFile = value;
            }
        }

        /// <summary>
        /// Initializes the reader with the complete filepath and the schema describing the file
        /// </summary>
        public DataFileReader(string filepath, IDataFileSchema fileSchema)
        {
            dataFilePath = filepath;
            dataFileSchema = fileSchema;
            // FileShare.ReadWrite lets the file stay open while another process keeps writing to
            // it; 40960 is the stream's buffer size in bytes.
            dataFileReader = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 40960);
            dataBufferReader = new StreamReader(dataFileReader, System.Text.Encoding.ASCII);
            recordCount = 0;
            linesReaded = 0;
            isOnlineFile = true;
            dataBuffer = string.Empty;
            startFieldIndex = 0;
            // FieldCount reads the schema, so dataFileSchema must be assigned before this line.
            fieldData = new object[this.FieldCount];
            lastSuccessfullRead = DateTime.Now;
            // Reads default to online mode; the raw-stream path is used only if the schema also
            // sets UseFileStreamOnly.
            useFileStreamOnly = fileSchema.UseFileStreamOnly;
        }

        /// <summary>
        /// Gets or sets the taget private queue for posting the file data.
        /// </summary>
        public string TargetQueuePath
        {
            // Returns the stored format name, such as FormatName:DIRECT=OS:..., not the text that
            // was assigned.
            get
            {
                if (targetQ != null)
                    return targetQ.Path;
                else
                    return string.Empty;
            }
            set
            {
                string queuePath = value;
                // Assigning null or an empty string leaves any existing queue in place.
                if (!string.IsNullOrEmpty(queuePath))
                {
                    string hostName;
                    if (!queuePath.Contains(@"\"))
                        throw new Exception("Invalid Target Queue path. E.g. .\\private$\\TradesQueue");

                    targetQ = new MessageQueue();
                    try
                    {
                        hostName = queuePath.Substring(0, queuePath.IndexOf(@"\"));
                        IPAddress tempIPAddress;
                        if (IPAddress.TryParse(hostName, out tempIPAddress))
                        {
                            targetQ.Path = "FormatName:DIRECT=TCP:" + queuePath;
                        }
                        else
                        {
                            targetQ.Path = "FormatName:DIRECT=OS:" + queuePath;
                        }
                    }
                    catch
                    {
                        targetQ.Path = "FormatName:DIRECT=TCP:" + queuePath;
                    }

                    // An unwritable queue is closed and dropped before the exception, so the
                    // reader is left with no target queue.
                    if (targetQ.CanWrite == false)
                    {
                        if (targetQ != null)
                        {
                            targetQ.Close();
                            targetQ = null;
                        }
                        throw new Exception("Cannot write to " + queuePath + ". Insufficient permissions or queue does not exists.");
                    }
                    targetQ.Formatter = new BinaryMessageFormatter();   //Fastest formatter when the message types are known.
                }
            }
        }

        #region IDataReader Members

        /// <summary>
        /// Closes the opened file stream.
        /// </summary>
        public void Close()
        {
            // Errors while closing are swallowed. Because each handle is null-checked, Close can
            // be called again, and IsClosed turns true once the file stream reference is cleared.
            try
            {
                if (dataBufferReader != null)
                    dataBufferReader.Close();

                if (dataFileReader != null)
                    dataFileReader.Close();

                if (targetQ != null)
                {
                    targetQ.Close();
                    targetQ = null;
                }

                dataBufferReader = null;
                dataFileReader = null;
            }
            catch
            {
            }
        }

        public int Depth
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public DataTable GetSchemaTable()
        {
            // Returns null; no schema table is built, so callers must use the schema's fields.
            return null;
        }

        public bool IsClosed
        {
            get { return dataFileReader == null; }
        }

        public bool NextResult()
        {
            // The file is a single result set, so there is never a next one.
            return false;
        }

        public bool ReadUsingFileSteamOnly()
        {
            try
            {
                // Continues while unread bytes remain in the file or parsed-but-unconsumed text is
                // still buffered.
                if (dataFileReader.Length > dataFileReader.Position || dataBuffer != string.Empty)
                {
                    if (recordCount == 0)
                    {
                        // Header lines are skipped one byte at a time, once and before the first
                        // record. A line-break byte counts one line, and an LF directly after it
                        // is absorbed into the same break. Any other following byte is pushed back
                        // by stepping Position back one. With StartLineNumber 2 and input
                        // H1\r\nH2\nD, reading stops with the stream at D.
                        if (dataFileSchema.StartLineNumber > linesReaded)
                        {
                            int tmp = 0;
                            do
                            {
                                tmp = dataFileReader.ReadByte();
                                if (tmp == '\r' || tmp == '\n')
                                {
                                    linesReaded++;
                                    tmp = dataFileReader.ReadByte();
                                    if (tmp != '\n' && tmp != -1)
                                    {
                                        dataFileReader.Position = dataFileReader.Position - 1;
                                    }
                                }
                                else if (tmp == -1)
                                {
                                    break;
                                }
                            }
                            while (dataFileSchema.StartLineNumber > linesReaded);

                            // The file ended before enough header lines were seen. linesReaded is
                            // kept, so a later call continues skipping where this one stopped.
                            if (dataFileSchema.StartLineNumber > linesReaded)
                                return false;

                            // The first record starts here; this is the first rewind point.
                            lastPosition = dataFileReader.Position;
                        }
                    }

                    bool ret = true;
                    while (startFieldIndex < FieldCount)
                    {
                        DataField f = dataFileSchema.Fields[startFieldIndex];

                        if (f.FieldType == FieldTypeEnum.FileField || f.FieldType == FieldTypeEnum.DummyField)
                        {
                            // Characters the current field still needs, including its separator. A
                            // 10-character field with a one-character separator and 4 buffered
                            // characters gives 7, so another block is read.
                            int lengthDiff = f.Length + f.Seprator.Length - dataBuffer.Length;

                            //If the number of characters expected in the buffer is greater than the length available in the databuffer
                            //try reading the next block from the underlying file stream and append it to read
                            //buffer.
                            if (lengthDiff > 0)
                            {
                                // One whole block of up to 4096 bytes is read, not just the
                                // shortfall, so a single read can buffer several records.
                                byte[] buffer = new byte[4096];
                                int charactersRead = dataFileReader.Read(buffer, 0, buffer.Length);

                                if (charactersRead > 0)
                                {
                                    // A block ending in a zero byte makes the reader discard
                                    // everything after the last completed record. The stream is
                                    // reopened and positioned at lastPosition, the buffer is
                                    // cleared and parsing restarts at field 0. The whole record is
                                    // then read again on a later call.
                                    if (buffer[charactersRead - 1] == 0)
                                    {
                                        ret = false;
                                        dataFileReader.Close();
                                        dataFileReader = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 40960);
                                        dataFileReader.Seek(lastPosition, SeekOrigin.Begin);
                                        dataBuffer = string.Empty;
                                        startFieldIndex = 0;
                                        return false;
                                    }
                                    else
                                    {
                                        string strContent = Encoding.ASCII.GetString(buffer, 0, charactersRead);
                                        dataBuffer += strContent;
                                    }
                                }
                            }

                            s_ErrorData = dataBuffer;

                            // In fixed-length files the field width is used only when that many
                            // characters are buffered. Otherwise the record is treated as
                            // incomplete.
                            int l = this.Schema.IsFixedLength ? (dataBuffer.Length >= f.Length ? f.Length : -1) : dataBuffer.IndexOf(f.Seprator);

                            // l is the number of characters that make up the field. In delimited
                            // mode it is the separator's position, or -1 when no separator is
                            // buffered yet.
                            if (l >= 0)
                            {
                                string d = dataBuffer.Substring(0, l);
                                d = d.Trim();

                                // The field and its separator are consumed from the front of the
                                // buffer, leaving any following text for the next field.
                                if (dataBuffer.Length >= l + f.Seprator.Length)
                                {
                                    dataBuffer = dataBuffer.Substring(l + f.Seprator.Length);
                                }

                                // Blank or all-whitespace text takes NullOrConstantValue instead
                                // of being parsed. Numeric types are parsed with the current
                                // culture, and a parse failure is wrapped by the outer catch.
                                if (string.IsNullOrEmpty(d))
                                {
                                    fieldData[startFieldIndex] = f.NullOrConstantValue;
                                }
                                else if (f.DataType == typeof(string))
                                {
                                    fieldData[startFieldIndex] = d;
                                }
                                else if (f.DataType == typeof(DateTime))
                                {
                                    fieldData[startFieldIndex] = DateTime.ParseExact(d, f.InputFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                }
                                else if (f.DataType == typeof(int))
                                {
                                    fieldData[startFieldIndex] = int.Parse(d);
                                }
                                else if (f.DataType == typeof(double))
                                {
                                    fieldData[startFieldIndex] = double.Parse(d);
                                }
                                else if (f.DataType == typeof(decimal))
                                {
                                    fieldData[startFieldIndex] = decimal.Parse(d);
                                }
                                else if (f.DataType == typeof(short))
                                {
                                    fieldData[startFieldIndex] = short.Parse(d);
                                }
                                else if (f.DataType == typeof(long))
                                {
                                    fieldData[startFieldIndex] = long.Parse(d);
                                }
                                else if (f.DataType == typeof(float))
                                {
                                    fieldData[startFieldIndex] = float.Parse(d);
                                }
                                else
                                {
                                    fieldData[startFieldIndex] = d;
                                }
                            }
                            else
                            {
                                // The field is incomplete. In online mode the buffer and
                                // startFieldIndex are kept, so the next Read resumes at this field
                                // once more data arrives. Offline, the record is counted so the
                                // message gives its 1-based number. The outer catch then wraps
                                // this exception again with the Invalid data file prefix.
                                if (this.isOnlineFile)
                                {
                                    ret = false;
                                    break;
                                }
                                else
                                {
                                    ret = false;
                                    this.recordCount++;
                                    throw new DataFileImpExpException("\nError at:\nLine Number: " + (this.recordCount).ToString() + "\nWith Data: " + this.s_ErrorData);
                                }
                            }
                        }
                        else if (f.FieldType == FieldTypeEnum.ConstantField)
                        {
                            // Constant fields consume no input; other field kinds consume nothing
                            // and leave the previous value in fieldData.
                            fieldData[startFieldIndex] = f.NullOrConstantValue;
                        }

                        startFieldIndex++;
                    }

                    if (!ret)
                    {
                        return ret;
                    }
                    lastSuccessfullRead = DateTime.Now;
                    // The next record begins at the stream position minus the characters still
                    // buffered. This holds because ASCII uses one byte per character: with
                    // position 8192 and 300 buffered characters, the rewind point is 7892.
                    lastPosition = dataFileReader.Position - dataBuffer.Length;
                    startFieldIndex = 0;
                    // The queue message is sent before recordCount is incremented, and only for
                    // fully parsed records.
                    if (targetQ != null)
                        postTradeMessage();
                    recordCount++;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including parse errors and the incomplete-record exception above,
                // is rethrown as DataFileImpExpException with the original as its inner exception.
                throw new DataFileImpExpException("Invalid data file. " + ex.Message, ex);
            }
        }

        public bool Read()
        {
            // The raw-stream path applies only to online files; offline files always use the
            // StreamReader path.
            if (isOnlineFile && useFileStreamOnly)
                return ReadUsingFileSteamOnly();

            try
            {
                if (!dataBufferReader.EndOfStream || dataBuffer != string.Empty)
                {
                    if (recordCount == 0)
                    {
                        // Header lines are skipped with ReadLine only before the first record; a
                        // file with fewer lines than StartLineNumber yields no records.
                        while (!dataBufferReader.EndOfStream && dataFileSchema.StartLineNumber > linesReaded)
                        {
                            dataBufferReader.ReadLine();
                            linesReaded += 1;
                        }

                        if (dataFileSchema.StartLineNumber > linesReaded)
                            return false;
                    }
                    bool ret = true;
                    while (startFieldIndex < FieldCount)
                    {
                        DataField f = dataFileSchema.Fields[startFieldIndex];

                        if (f.FieldType == FieldTypeEnum.FileField || f.FieldType == FieldTypeEnum.DummyField)
                        {
                            // Only the shortfall for this field plus its separator is read, so the
                            // buffer grows just enough for the current field.
                            int lengthDiff = f.Length + f.Seprator.Length - dataBuffer.Length;
                            
                            //If the number of characters expected in the buffer is greater than the length available in the databuffer
                            //try reading the required number of characters from the underlying file stream and append it to read
                            //buffer.
                            if (lengthDiff > 0 && !dataBufferReader.EndOfStream)
                            {
                                char[] buffer = new char[lengthDiff];
                                int charactersRead = dataBufferReader.Read(buffer, 0, buffer.Length);
                                dataBuffer += new string(buffer, 0, charactersRead);
                            }

                            s_ErrorData = dataBuffer;

                            int l = this.Schema.IsFixedLength ? (dataBuffer.Length >= f.Length ? f.Length : -1) : dataBuffer.IndexOf(f.Seprator);

                            if (l >= 0)
                            {
                                string d = dataBuffer.Substring(0, l);

                                d = d.Trim();

                                // In delimited mode a found separator always fits in the buffer.
                                // The else branch can therefore be reached only in fixed-length
                                // mode, for example when the file's last field has no trailing
                                // separator. Offline at end of stream, the leftover is then
                                // cleared so the outer check ends the file.
                                if (dataBuffer.Length >= l + f.Seprator.Length)
                                {
                                    dataBuffer = dataBuffer.Substring(l + f.Seprator.Length);
                                }
                                else if (!this.isOnlineFile && dataBufferReader.EndOfStream)
                                {
                                    dataBuffer = string.Empty;
                                }

                                if (string.IsNullOrEmpty(d))
                                {
                                    fieldData[startFieldIndex] = f.NullOrConstantValue;
                                }
                                else if (f.DataType == typeof(string))
                                {
                                    fieldData[startFieldIndex] = d;
                                }
                                else if (f.DataType == typeof(DateTime))
                                {
                                    fieldData[startFieldIndex] = DateTime.ParseExact(d, f.InputFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                }
                                else if (f.DataType == typeof(int))
                                {
                                    fieldData[startFieldIndex] = int.Parse(d);
                                }
                                else if (f.DataType == typeof(double))
                                {
                                    fieldData[startFieldIndex] = double.Parse(d);
                                }
                                else if (f.DataType == typeof(decimal))
                                {
                                    fieldData[startFieldIndex] = decimal.Parse(d);
                                }
                                else if (f.DataType == typeof(short))
                                {
                                    fieldData[startFieldIndex] = short.Parse(d);
                                }
                                else if (f.DataType == typeof(long))
                                {
                                    fieldData[startFieldIndex] = long.Parse(d);
                                }
                                else if (f.DataType == typeof(float))
                                {
                                    fieldData[startFieldIndex] = float.Parse(d);
                                }
                                else
                                {
                                    fieldData[startFieldIndex] = d;
                                }
                            }
                            else
                            {
                                if (this.isOnlineFile)
                                {
                                    ret = false;
                                    break;
                                }
                                else
                                {
                                    ret = false;
                                    this.recordCount++;
                                    throw new DataFileImpExpException("\nError at:\nLine Number: " + (this.recordCount).ToString() + "\nWith Data: " + this.s_ErrorData);
                                }
                            }
                        }
                        else if (f.FieldType == FieldTypeEnum.ConstantField)
                        {
                            fieldData[startFieldIndex] = f.NullOrConstantValue;
                        }

                        startFieldIndex++;
                    }

                    if (false == ret)
                    {
                        return ret;
                    }
                    // This path keeps no rewind position; unlike the raw-stream path, it only
                    // resets the field index for the next record.
                    startFieldIndex = 0;
                    if (targetQ != null)
                        postTradeMessage();
                    recordCount++;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new DataFileImpExpException("Invalid data file. " + ex.Message, ex);
            }
        }
        #region postTradeMessage
        /// <summary>
        /// Sends the current record as a Hashtable keyed by field name, labelled Trades, using the
        /// queue's binary formatter. Duplicate field names make Hashtable.Add throw.
        /// </summary>
        private void postTradeMessage()
        {
            Hashtable tradesMsg = new Hashtable();
            for (int i = 0; i < dataFileSchema.FieldCount; ++i)
                tradesMsg.Add(dataFileSchema.Fields[i].Name, fieldData[i]);
            targetQ.Send(tradesMsg, "Trades");
            tradesMsg = null;
        } 
        #endregion

        #endregion

        #region IDataRecord Members

        public int RecordsAffected
        {
            // Returns -1, the value IDataReader uses when no rows are changed.
            get { return -1; }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the schema as well, so the schema passed to the constructor must not be used
        /// after the reader is disposed.
        /// </summary>
        public void Dispose()
        {
            dataFilePath = null;
            fieldData = null;
            if (dataFileSchema != null)
                dataFileSchema.Dispose();
            dataFileSchema = null;

            Close();
        }

        #endregion

        public int FieldCount
        {
            get { return dataFileSchema.FieldCount; }
        }

        public bool GetBoolean(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public byte GetByte(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public char GetChar(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IDataReader GetData(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetDataTypeName(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public DateTime GetDateTime(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public decimal GetDecimal(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public double GetDouble(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Type GetFieldType(int i)
        {
            return dataFileSchema[i].DataType;
        }

        public float GetFloat(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Guid GetGuid(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public short GetInt16(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int GetInt32(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public long GetInt64(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetName(int i)
        {
            return dataFileSchema.Fields[i].Name;
        }

        public int GetOrdinal(string name)
        {
            // The lookup is delegated entirely to the schema's IndexOfField.
            return dataFileSchema.IndexOfField(name);
        }

        public string GetString(int i)
        {
            // Calls ToString on the stored value, so the value must not be null; a blank field
            // whose NullOrConstantValue is null fails here.
            return fieldData[i].ToString();
        }

        public object GetValue(int i)
        {
            return fieldData[i];
        }

        public int GetValues(object[] values)
        {
            // Copies at most the smaller of FieldCount and the array's length, and returns that
            // count.
            int minNumItems = Math.Min(this.FieldCount, values.Length);
            for (int i = 0; i < minNumItems; ++i)
                values[i] = fieldData[i];
            return minNumItems;
        }

        public bool IsDBNull(int i)
        {
            // True only when the stored value is DBNull.Value, such as a blank field whose
            // substitute is DBNull.Value; a null reference returns false.
            return fieldData[i] == DBNull.Value;
        }

        public object this[string name]
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public object this[int i]
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion
    }
}
