/*
 * Reads delimited or fixed-length ASCII records from a stream or file and serves them through
 * IDataReader, converting each field's text to the type its schema gives. Read skips the header
 * lines up to StartLineNumber before the first record. For each field it then tops up dataBuffer
 * from the source, cuts out the field's text, trims it and parses it into fieldData. dataBuffer,
 * startFieldIndex, recordCount and linesReaded persist between calls, so on an online file an
 * incomplete record makes Read return false and the next call resumes at the same field. When the
 * source is an online file and the schema sets UseFileStreamOnly, Read hands off to
 * ReadUsingFileSteamOnly, which reads raw byte chunks and can rewind to lastPosition, the end of
 * the last complete record.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using RENBEMEX.Match.Common.Log;
using System.Globalization;

namespace RENBEMEX.Match.Common.Db.FileReader
{
    public class DataFileReader : System.Data.IDataReader
    {
        #region Constructor
        /// <summary>
        /// Wraps a caller's stream and treats it as finished data (isOnlineFile false), so a field
        /// whose end cannot be found throws instead of waiting for more data. dataFileReader stays
        /// null, so IsClosed is true from the start.
        /// </summary>
        public DataFileReader(Stream stream, IDataFileSchema fileSchema)
        {
            dataFileSchema = fileSchema;
            dataBufferReader = new StreamReader(stream, Encoding.ASCII);
            recordCount = 0;
            linesReaded = 0;
            isOnlineFile = false;
            dataBuffer = string.Empty;
            startFieldIndex = 0;
            // fieldData is sized through FieldCount, which reads dataFileSchema, so the schema
            // must be assigned before this line.
            fieldData = new object[FieldCount];
            lastSuccessfullRead = System.DateTime.Now;
            useFileStreamOnly = fileSchema.UseFileStreamOnly;
            blWriteLog = false;
        }

        /// <summary>
        /// Opens the file read-only with FileShare.ReadWrite, so the file can stay open for writing
        /// elsewhere, and uses a 40960-byte buffer. isOnlineFile true means that a field not yet
        /// complete makes Read return false rather than throw.
        /// </summary>
        public DataFileReader(string filepath, IDataFileSchema fileSchema)
        {
            dataFilePath = filepath;
            dataFileSchema = fileSchema;
            dataFileReader = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 40960);
            dataBufferReader = new StreamReader(dataFileReader, Encoding.ASCII);
            recordCount = 0;
            linesReaded = 0;
            isOnlineFile = true;
            dataBuffer = string.Empty;
            startFieldIndex = 0;
            fieldData = new object[FieldCount];
            lastSuccessfullRead = System.DateTime.Now;
            useFileStreamOnly = fileSchema.UseFileStreamOnly;
            blWriteLog = false;
        }

        #endregion Constructor

        #region Variables
        private IDataFileSchema dataFileSchema;
        private string dataFilePath = null;
        /// <summary>
        /// Count of completed records, not counting header lines; the error paths raise it once
        /// before throwing, so the message shows the 1-based number of the failing record.
        /// </summary>
        private int recordCount;
        private bool isOnlineFile;

        private System.IO.StreamReader dataBufferReader;
        private System.IO.FileStream dataFileReader;

        /// <summary>
        /// Copy of dataBuffer taken before each field is cut out; it goes into error messages and
        /// log entries.
        /// </summary>
        private string s_ErrorData;

        /// <summary>
        /// Trailing spaces dropped from dataBuffer after an incomplete field in the byte-stream
        /// path. The next call moves the stream back by this many bytes so they are read again; for
        /// example, a buffer "AB  " with no separator sets it to 2.
        /// </summary>
        private int iSpaceCount = 0;
        #endregion Variables
        #region properties
        public IDataFileSchema Schema
        {
            get { return dataFileSchema; }
        }

        public string DataFilePath
        {
            get { return dataFilePath; }
        }

        public int RecordCount
        {
            get { return recordCount; }
        }

        /// <summary>
        /// Changing this between calls switches later Read calls between waiting for data and
        /// throwing, and it decides whether ReadUsingFileSteamOnly can be chosen.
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

        bool blBCPFailed = false;
        public bool BCPFailed
        {
            get
            {
                return blBCPFailed;
            }
            set
            {
                blBCPFailed = value;
            }
        }

        string sLogPath = string.Empty;
        public string LogPath
        {
            get
            {
                return sLogPath;
            }
            set
            {
                sLogPath = value;
            }
        }
        #endregion properties

        #region IDataReader Members
       
        public string TargetQueuePath
        {
            get { return string.Empty; }
            set
            {
                string zzzz = value;
            }
        }
        /// <summary>
        /// Closes the text reader and then the file stream and nulls both, which makes IsClosed
        /// true; any exception from closing is swallowed, and a second call finds both null and
        /// does nothing.
        /// </summary>
        public void Close()
        {
            try
            {
                if (dataBufferReader != null)
                    dataBufferReader.Close();
                if (dataFileReader != null)
                    dataFileReader.Close();
                dataBufferReader = null;
                dataFileReader = null;
            }
            catch { }           
        }

        public int Depth
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public System.Data.DataTable GetSchemaTable()
        {
            return null;
        }

        /// <summary>
        /// Looks only at the file stream, so a reader built from a Stream reports closed even while
        /// Read can still return records.
        /// </summary>
        public bool IsClosed
        {
            get { return dataFileReader == null; }
        }

        public bool NextResult() { return false; }

        /// <summary>
        /// Characters read from the source but not yet consumed by a field; the surplus carries
        /// over to later fields and records.
        /// </summary>
        private string dataBuffer;
        /// <summary>
        /// Index of the next field to parse; it stays mid-record when an online file runs short, so
        /// the next call continues from that field.
        /// </summary>
        private int startFieldIndex;
        /// <summary>
        /// Header lines skipped so far; kept across calls so the skip can be finished later.
        /// </summary>
        private uint linesReaded;
        DateTime lastSuccessfullRead;
        /// <summary>
        /// Byte offset where the next unparsed record starts; the zero-byte rewind in
        /// ReadUsingFileSteamOnly seeks back to it.
        /// </summary>
        long lastPosition;
        /// <summary>
        /// Copied from the schema when the reader is built; together with isOnlineFile it decides
        /// which read path Read uses.
        /// </summary>
        private bool useFileStreamOnly = false;

        /// <summary>
        /// Byte-level read path for growing files. It reads 4096-byte chunks straight from the
        /// FileStream and can reopen the file and seek back to lastPosition, which Read's
        /// StreamReader path cannot do. It returns true with fieldData filled, or false when the
        /// data is not complete yet, and the caller may call again later.
        /// </summary>
        public bool ReadUsingFileSteamOnly()
        {

            string FiledName = string.Empty;
            try
            {

                // Goes on while bytes remain past the current position or text from an earlier
                // chunk is still buffered.
                if ((dataFileReader.Length > dataFileReader.Position) || !string.IsNullOrEmpty(dataBuffer))
                {
                    // read the data file
                    if (recordCount == 0 && dataFileSchema.StartLineNumber > linesReaded)
                    {
                        // Reads one byte at a time. After a "\r" or "\n" the next byte is consumed
                        // if it is "\n", and otherwise the position steps back one. For example,
                        // with StartLineNumber 2 and "H1\r\nH2\nD…", the loop stops with the
                        // stream at "D". Under this rule "\n\n" also counts as one line end.
                        int i = 0;
                        do
                        {
                            i = dataFileReader.ReadByte();
                            if (i == (int)'\r' || i == (int)'\n')
                            {
                                linesReaded++;
                                i = dataFileReader.ReadByte();
                                if (i != (int)'\n' && i != -1)
                                    dataFileReader.Position -= 1;
                            }
                            else if (i == -1)
                            {
                                break;
                            }
                        } while (dataFileSchema.StartLineNumber > linesReaded);
                        // Too few header lines so far; linesReaded keeps its count, so a later
                        // call carries on skipping.
                        if (dataFileSchema.StartLineNumber > linesReaded)
                            return false;
                    }

                    // Replays the trailing spaces removed on the previous call by moving the
                    // stream back, so they come back into the buffer with the next chunk.
                    if (iSpaceCount > 0)
                    {
                        EnqueueWrite(recordCount.ToString(), Schema.TargetTable, string.Empty, iSpaceCount.ToString(), LogType.SpaceCount);
                        dataFileReader.Position = dataFileReader.Position - iSpaceCount;
                        iSpaceCount = 0;
                    }

                    bool isAllFieldRead = true;
                    // Starts from startFieldIndex rather than 0, so a record left incomplete by an
                    // earlier call is finished, not restarted.
                    for (; startFieldIndex < FieldCount; startFieldIndex++)
                    {
                        DataField df = dataFileSchema.Fields[startFieldIndex];
                        FiledName = df.Name;

                        // File and dummy fields consume text from the buffer; constant fields take
                        // NullOrConstantValue without reading, and fields of any other type leave
                        // fieldData unchanged.
                        if (df.FieldType == FieldTypeEnum.FileField || df.FieldType == FieldTypeEnum.DummyField)
                        {
                            // Characters still missing for this field plus its separator. For
                            // example, Length 10 with separator "|" and 4 buffered characters
                            // gives 7, which triggers one chunk read of up to 4096 bytes.
                            int remainLength = df.Length + df.Seprator.Length - dataBuffer.Length;
                            if (remainLength > 0)
                            {
                                //Read the required length from data file
                                byte[] charBuffer = new byte[4096];
                                // Only one chunk is read per field; if that still is not enough,
                                // the field is handled as incomplete below, and the next call
                                // reads again.
                                int length = dataFileReader.Read(charBuffer, 0, charBuffer.Length);
                                if (length > 0)
                                {
                                    // A zero as the last byte of the chunk abandons the record in
                                    // progress. The file is reopened at lastPosition, the buffer
                                    // and field index are reset and false is returned, so the next
                                    // call parses the record again from its start.
                                    if (charBuffer[length - 1] == 0)
                                    {
                                        isAllFieldRead = false;
                                        dataFileReader.Close();
                                        dataFileReader = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 40960);
                                        dataFileReader.Seek(lastPosition, SeekOrigin.Begin);
                                        // Before the first record the stream is back at the file's
                                        // start, so the header lines are skipped again.
                                        if (recordCount == 0)
                                            linesReaded = 0;
                                        dataBuffer = string.Empty;
                                        startFieldIndex = 0;
                                        return false;
                                    }
                                    // ASCII gives one character per byte, which keeps Position
                                    // minus dataBuffer.Length a valid byte offset for
                                    // lastPosition.
                                    string lastBuffer = System.Text.Encoding.ASCII.GetString(charBuffer, 0, length);
                                    dataBuffer += lastBuffer;
                                }
                            }

                            // The snapshot is taken before the field is cut out, so an error
                            // report shows the text as it stood when this field began.
                            s_ErrorData = dataBuffer;
                            // For fixed-length layouts the field ends at df.Length, and -1 means
                            // that many characters are not buffered yet. For delimited layouts the
                            // first separator ends it, and -1 means no separator is buffered yet.
                            int sepIndex = Schema.IsFixedLength ? (dataBuffer.Length >= df.Length ? df.Length : -1) : dataBuffer.IndexOf(df.Seprator);
                            if (sepIndex >= 0)
                            {
                                //Get the data for this field
                                string data = dataBuffer.Substring(0, sepIndex);
                                // Trimming removes padding, so a fixed-width "  42 " parses as 42
                                // and a field of only spaces counts as empty.
                                data = data.Trim();

                                //Remove the data from data buffer
                                if (dataBuffer.Length >= sepIndex + df.Seprator.Length)
                                    dataBuffer = dataBuffer.Substring(sepIndex + df.Seprator.Length);

                                // Empty text is not parsed; the schema's NullOrConstantValue is
                                // stored instead.
                                if (string.IsNullOrEmpty(data))
                                    fieldData[startFieldIndex] = df.NullOrConstantValue;
                                else
                                {
                                    // DateTime uses InputFormat exactly with the invariant
                                    // culture, while the numeric Parse calls use the current
                                    // culture. A parse failure throws and is caught below, where
                                    // it is logged and wrapped. Types not listed keep the trimmed
                                    // string.
                                    if (df.DataType == typeof(string))
                                        fieldData[startFieldIndex] = data;
                                    else if (df.DataType == typeof(DateTime))
                                    {
                                        fieldData[startFieldIndex] = DateTime.ParseExact(data, df.InputFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                    }
                                    else if (df.DataType == typeof(Int32))
                                        fieldData[startFieldIndex] = Int32.Parse(data);
                                    else if (df.DataType == typeof(double))
                                        fieldData[startFieldIndex] = Double.Parse(data);
                                    else if (df.DataType == typeof(decimal))
                                        fieldData[startFieldIndex] = Decimal.Parse(data);
                                    else if (df.DataType == typeof(short))
                                        fieldData[startFieldIndex] = Int16.Parse(data);
                                    else if (df.DataType == typeof(int))
                                        fieldData[startFieldIndex] = Int32.Parse(data);
                                    else if (df.DataType == typeof(long))
                                        fieldData[startFieldIndex] = Int64.Parse(data);
                                    else if (df.DataType == typeof(float))
                                        fieldData[startFieldIndex] = float.Parse(data);
                                    else
                                        fieldData[startFieldIndex] = data;
                                }
                            }
                            else
                            {
                                // For an online file the missing field end is treated as data
                                // still to come. The loop breaks with startFieldIndex and
                                // dataBuffer kept, and the method returns false.
                                if (isOnlineFile)
                                {
                                    string sBuffer = string.Empty;

                                    // fieldData[0] is reported as the record key.
                                    if (!string.IsNullOrEmpty(Convert.ToString(fieldData[0])))
                                        sBuffer = Convert.ToString(fieldData[0]);
                                    else
                                        sBuffer = "No Data";

                                    EnqueueWrite(recordCount.ToString(), Schema.TargetTable, df.Name.ToString(), df.Length.ToString(), df.Seprator, s_ErrorData, dataBuffer, dataBuffer.Length.ToString(), sBuffer, LogType.NormalLog);

                                    // Strips trailing spaces and counts them into iSpaceCount; the
                                    // next call moves the stream back by that count before
                                    // reading.
                                    while (dataBuffer.EndsWith(" "))
                                    {
                                        iSpaceCount++;
                                        dataBuffer = dataBuffer.Substring(0, dataBuffer.Length - 1);
                                    }

                                    EnqueueWrite(recordCount.ToString(), Schema.TargetTable, df.Name.ToString(), df.Length.ToString(), df.Seprator, s_ErrorData, dataBuffer, dataBuffer.Length.ToString(), sBuffer, LogType.NormalLog);
                                    isAllFieldRead = false;
                                    break;
                                }

                                // On a finished source the same condition is an error, so it
                                // throws with the record number and the buffered text.
                                isAllFieldRead = false;
                                recordCount++;
                                throw new ApplicationException("\nError at:\nLine Number: " + recordCount.ToString() + "\nWith Data: " + s_ErrorData);
                            }
                        }
                        else if (df.FieldType == FieldTypeEnum.ConstantField)
                        {
                            // Constant fields are refilled on every record, including a record
                            // resumed part way.
                            fieldData[startFieldIndex] = df.NullOrConstantValue;
                        }
                    }

                    // startFieldIndex is left where the loop stopped, so the next call resumes at
                    // that field.
                    if (!isAllFieldRead)
                    {
                        return false;
                    }
                    lastSuccessfullRead = System.DateTime.Now;
                    // For example, Position 4096 with 30 characters still buffered gives 4066, the
                    // byte where the next record starts.
                    lastPosition = dataFileReader.Position - dataBuffer.Length;
                    startFieldIndex = 0;
                    // recordCount only rises once the record is complete, so the header skip and
                    // the rewind test (recordCount == 0) stay in force until the first record is
                    // complete.
                    recordCount++;
                    EnqueueWrite(recordCount.ToString(), Schema.TargetTable, Convert.ToString(fieldData[0]), string.Empty, LogType.EndLog);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Every failure, including parse errors and the throw above, is logged here with
                // the field name, buffer snapshot and fieldData[0] as the record key, then wrapped
                // in ApplicationException.
                string S_PKey = string.Empty;

                if (!string.IsNullOrEmpty(Convert.ToString(fieldData[0])))
                    S_PKey = Convert.ToString(fieldData[0]);
                else
                    S_PKey = "No Data";

                EnqueueWrite(recordCount.ToString(), Schema.TargetTable, FiledName, s_ErrorData, dataBuffer, S_PKey, ex.Message, ex.StackTrace, LogType.ErrorLog);

                throw new ApplicationException("Invalid data file. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Logs a start entry, then uses the byte path for online files whose schema asks for it
        /// and a StreamReader path otherwise. It returns true with fieldData holding one record,
        /// and false at end of data or when an online file's record is incomplete.
        /// </summary>
        public bool Read()
        {
            string FiledName = string.Empty;

            EnqueueWrite(Schema.TargetTable, LogType.StartLog);
            if (isOnlineFile && useFileStreamOnly)
                return ReadUsingFileSteamOnly();
            try
            {
                // Reading goes on while the reader has characters left or the buffer still holds
                // text, so records already buffered are parsed after the stream ends.
                if (!dataBufferReader.EndOfStream || !string.IsNullOrEmpty(dataBuffer))
                {
                    // read the data file
                    if (recordCount == 0)
                    {
                        // Discards header lines with ReadLine before the first record; if the
                        // stream ends first, the method returns false and the count carries over.
                        while (!dataBufferReader.EndOfStream && dataFileSchema.StartLineNumber > linesReaded)
                        {
                            string discard = dataBufferReader.ReadLine();
                            linesReaded++;
                        }
                        if (dataFileSchema.StartLineNumber > linesReaded)
                            return false;
                    }

                    bool isAllFieldRead = true;

                    for (; startFieldIndex < FieldCount; startFieldIndex++)
                    {
                        DataField df = dataFileSchema.Fields[startFieldIndex];
                        FiledName = df.Name;

                        if (df.FieldType == FieldTypeEnum.FileField || df.FieldType == FieldTypeEnum.DummyField)
                        {
                            // Requests exactly the missing characters, though Read may return
                            // fewer. For example, Length 5 with separator "," and buffer "ab" asks
                            // for 4. No read is made once the stream is at its end.
                            int remainLength = df.Length + df.Seprator.Length - dataBuffer.Length;
                            if (remainLength > 0 && !dataBufferReader.EndOfStream)
                            {
                                //Read the required length from data file
                                char[] charBuffer = new char[remainLength];
                                int length = dataBufferReader.Read(charBuffer, 0, charBuffer.Length);
                                dataBuffer += new String(charBuffer, 0, length);
                            }

                            s_ErrorData = dataBuffer;
                            // A delimited field shorter than Length finds its separator early, and
                            // the characters read past it stay buffered for the next field.
                            int sepIndex = Schema.IsFixedLength ? (dataBuffer.Length >= df.Length ? df.Length : -1) : dataBuffer.IndexOf(df.Seprator);
                            if (sepIndex >= 0)
                            {
                                //Get the data for this field
                                string data = dataBuffer.Substring(0, sepIndex);
                                // In fixed-length mode the last field of a finished file may not
                                // be followed by a full separator; the buffer is then cleared at
                                // end of stream, so the outer test stops the loop.
                                data = data.Trim();

                                //Remove the data from data buffer
                                if (dataBuffer.Length >= sepIndex + df.Seprator.Length)
                                    dataBuffer = dataBuffer.Substring(sepIndex + df.Seprator.Length);
                                else if (!isOnlineFile && dataBufferReader.EndOfStream)
                                    dataBuffer = string.Empty;

                                if (string.IsNullOrEmpty(data))
                                    fieldData[startFieldIndex] = df.NullOrConstantValue;
                                else
                                {
                                    if (df.DataType == typeof(string))
                                        fieldData[startFieldIndex] = data;
                                    else if (df.DataType == typeof(DateTime))
                                    {
                                        fieldData[startFieldIndex] = DateTime.ParseExact(data, df.InputFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                    }
                                    else if (df.DataType == typeof(Int32))
                                        fieldData[startFieldIndex] = Int32.Parse(data);
                                    else if (df.DataType == typeof(double))
                                        fieldData[startFieldIndex] = Double.Parse(data);
                                    else if (df.DataType == typeof(decimal))
                                        fieldData[startFieldIndex] = Decimal.Parse(data);
                                    else if (df.DataType == typeof(short))
                                        fieldData[startFieldIndex] = Int16.Parse(data);
                                    else if (df.DataType == typeof(int))
                                        fieldData[startFieldIndex] = Int32.Parse(data);
                                    else if (df.DataType == typeof(long))
                                        fieldData[startFieldIndex] = Int64.Parse(data);
                                    else if (df.DataType == typeof(float))
                                        fieldData[startFieldIndex] = float.Parse(data);
                                    else
                                        fieldData[startFieldIndex] = data;
                                }
                            }
                            else
                            {
                                // Same waiting behaviour as the byte path, but without
                                // trailing-space handling, because a StreamReader cannot be moved
                                // back.
                                if (isOnlineFile)
                                {
                                    string sBuffer = string.Empty;

                                    if (!string.IsNullOrEmpty(Convert.ToString(fieldData[0])))
                                        sBuffer = Convert.ToString(fieldData[0]);
                                    else
                                        sBuffer = "No Data";

                                    EnqueueWrite(recordCount.ToString(), Schema.TargetTable, df.Name.ToString(), df.Length.ToString(), df.Seprator, s_ErrorData, dataBuffer, dataBuffer.Length.ToString(), sBuffer, LogType.NormalLog);
                                    isAllFieldRead = false;
                                    break;
                                }

                                // Raised before throwing, so the message carries the failing
                                // record's 1-based number, counted after the header lines.
                                isAllFieldRead = false;
                                recordCount++;
                                throw new ApplicationException("\nError at:\nLine Number: " + recordCount.ToString() + " sepindex: " + sepIndex + "\nWith Data: " + s_ErrorData);
                            }
                        }
                        else if (df.FieldType == FieldTypeEnum.ConstantField)
                        {
                            fieldData[startFieldIndex] = df.NullOrConstantValue;
                        }
                    }

                    if (!isAllFieldRead)
                    {
                        return false;
                    }
                    // The index resets only after a full record, so the next call starts a new
                    // record at field 0.
                    startFieldIndex = 0;
                    recordCount++;
                    EnqueueWrite(recordCount.ToString(), Schema.TargetTable, Convert.ToString(fieldData[0]), string.Empty, LogType.EndLog);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                string S_PKey = string.Empty;

                if (!string.IsNullOrEmpty(Convert.ToString(fieldData[0])))
                    S_PKey = Convert.ToString(fieldData[0]);
                else
                    S_PKey = "No Data";

                EnqueueWrite(recordCount.ToString(), Schema.TargetTable, FiledName, s_ErrorData, dataBuffer, S_PKey, ex.Message, ex.StackTrace, LogType.ErrorLog);

                throw new System.ApplicationException("Invalid data file. " + ex.Message + " Stack Trace : " + ex.StackTrace + " source : " + ex.Source, ex);
            }
        }

        /// <summary>
        /// Selects the line layout that the 14-argument EnqueueWrite builds.
        /// </summary>
        enum LogType
        {
            StartLog,
            NormalLog,
            EndLog,
            ErrorLog,
            SpaceCount,
        }

        /// <summary>
        /// Each shorter overload fills the slots it does not use with empty strings and forwards to
        /// the 14-argument form; every overload returns at once while blWriteLog is false.
        /// </summary>
        private void EnqueueWrite(string SchemaTable, LogType ltLogType)
        {
            if (!blWriteLog)
                return;

            EnqueueWrite(string.Empty, SchemaTable, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, ltLogType);
        }

        private void EnqueueWrite(string RecordCount, string SchemaTable, string TradeNo, string SpaceCount, LogType ltLogType)
        {
            if (!blWriteLog)
                return;

            EnqueueWrite(RecordCount, SchemaTable, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, TradeNo, SpaceCount, string.Empty, string.Empty, string.Empty, ltLogType);
        }

        /// <summary>
        /// Computes the buffer length itself from DataBuffer before forwarding, so DataBuffer must
        /// not be null.
        /// </summary>
        private void EnqueueWrite(string RecordCount, string SchemaTable, string FieldName, string ErrorData, string DataBuffer, string ErrorLineData, string ErrorMessage, string StackTrace, LogType ltLogType)
        {
            if (!blWriteLog)
                return;

            EnqueueWrite(RecordCount, SchemaTable, FieldName, string.Empty, string.Empty, ErrorData, DataBuffer, DataBuffer.Length.ToString(), string.Empty, string.Empty, ErrorLineData, ErrorMessage, StackTrace, ltLogType);
        }

        private void EnqueueWrite(string RecordCount, string SchemaTable, string FieldName, string FieldLength, string FieldSeparator, string ErrorData, string DataBuffer, string DataBufferLength, string TradeNo, LogType ltLogType)
        {
            if (!blWriteLog)
                return;

            EnqueueWrite(RecordCount, SchemaTable, FieldName, FieldLength, FieldSeparator, ErrorData, DataBuffer, DataBufferLength, TradeNo, string.Empty, string.Empty, string.Empty, string.Empty, ltLogType);
        }

        /// <summary>
        /// Pads the record number to 16 digits, so "42" becomes "0000000000000042", and then builds
        /// the layout for the log type. The stack trace is appended only when
        /// blWriteStackTraceInLog is set. A type with no case queues an empty string.
        /// </summary>
        private void EnqueueWrite(string RecordCount, string SchemaTable, string FieldName, string FieldLength, string FieldSeparator, string ErrorData, string DataBuffer, string DataBufferLength, string TradeNo, string SpaceCount, string ErrorLineData, string ErrorMessage, string StackTrace, LogType ltLogType)
        {
            if (!blWriteLog)
                return;

            string s_Log = string.Empty;

            RecordCount = RecordCount.PadLeft(16, '0');

            switch (ltLogType)
            {
                case LogType.NormalLog:
                    s_Log = "LN: " + RecordCount + "|ST: " + SchemaTable + "|FN: " + FieldName + "|FL: " + FieldLength + "|FS: " + FieldSeparator + "|ED: '" + ErrorData + "'|DB: '" + DataBuffer + "'|DBL: " + DataBufferLength + "|TN: " + TradeNo;
                    break;
                case LogType.StartLog:
                    s_Log = "Read Start|ST: " + SchemaTable;
                    break;
                case LogType.ErrorLog:
                    s_Log = "EXLN: " + RecordCount + "|ST: " + SchemaTable + "|FN:" + FieldName + "|ED: '" + ErrorData + "'|DB: '" + DataBuffer + "'|EXLD:" + ErrorLineData + "|EM:" + ErrorMessage;
                    if (blWriteStackTraceInLog)
                        s_Log = s_Log + "|STTR:" + StackTrace;
                    break;
                case LogType.EndLog:
                    s_Log = "RC: " + RecordCount + "|ST: " + SchemaTable + "|TN: " + TradeNo;
                    break;
                case LogType.SpaceCount:
                    s_Log = "LN: " + RecordCount + "|ST: " + SchemaTable + "|SC: " + SpaceCount;
                    break;
                default:
                    break;
            }

            logger.EnqueueWrite(s_Log);
        }

        /// <summary>
        /// Pairs each schema field name with the current record's value; Hashtable.Add throws
        /// ArgumentException if two fields share a name.
        /// </summary>
        private void postTradeMessage()
        {
            System.Collections.Hashtable messageHash = new System.Collections.Hashtable();
            for (int i = 0; i < dataFileSchema.FieldCount; i++)
            {
                messageHash.Add(dataFileSchema.Fields[i].Name, fieldData[i]);
            }

            messageHash = null;
        }
        #endregion IDataReader Members


        #region IDataRecord Members

        /// <summary>
        /// blWriteLog decides whether any log line is built; blWriteStackTraceInLog adds the stack
        /// trace to error entries.
        /// </summary>
        bool blWriteLog = false;
        bool blWriteStackTraceInLog = false;

        /// <summary>
        /// Receives each finished log line through its EnqueueWrite.
        /// </summary>
        Logging logger;

        /// <summary>
        /// -1 follows the IDataReader convention for a reader that does not change any rows.
        /// </summary>
        public int RecordsAffected
        {
            get { return -1; }
        }

        #endregion IDataRecord Members

        #region IDisposable Members

        /// <summary>
        /// Clears the path and values, disposes the schema and then closes the streams; after this,
        /// FieldCount and any member that reads the schema or fieldData cannot be used.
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

        #endregion IDisposable Members

        #region IDataRecord Members

        /// <summary>
        /// Counts every schema field, including constant and dummy fields, so fieldData and
        /// GetValues cover them all.
        /// </summary>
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

        public System.Data.IDataReader GetData(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetDataTypeName(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public System.DateTime GetDateTime(int i)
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

        /// <summary>
        /// Reads the type from the schema's indexer, not from the value stored for the current
        /// record.
        /// </summary>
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

        /// <summary>
        /// The result for an unknown name is whatever IndexOfField returns for it.
        /// </summary>
        public int GetOrdinal(string name)
        {
            return dataFileSchema.IndexOfField(name);
        }

        /// <summary>
        /// Converts the stored value with ToString; DBNull.Value gives an empty string.
        /// </summary>
        public string GetString(int i)
        {
            return fieldData[i].ToString();
        }

        public object GetValue(int i)
        {
            return fieldData[i];
        }

        /// <summary>
        /// Copies as many values as both sides allow; for example, 8 fields into a 5-slot array
        /// copies 5 and returns 5.
        /// </summary>
        public int GetValues(object[] values)
        {
            int length = Math.Min(FieldCount, values.Length);
            for (int i = 0; i < length; i++)
                values[i] = fieldData[i];
            return length;
        }

        /// <summary>
        /// True only when the stored object is DBNull.Value itself, which comes from
        /// NullOrConstantValue; a null reference gives false.
        /// </summary>
        public bool IsDBNull(int i)
        {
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

        /// <summary>
        /// Values of the current record by schema index. After an incomplete online read, the
        /// fields already parsed hold new values and the rest still hold the previous record's
        /// values.
        /// </summary>
        private object[] fieldData;

        #endregion IDataRecord Members
    }
}
