/*
 * Reads records from a text data file one field at a time, following a schema, and exposes each
 * record through IDataReader so a caller can loop on Read and then pull values from fieldData.
 * Read either hands off to ReadUsingFileSteamOnly, a byte-level path used for online files whose
 * schema asks for it, or reads characters through a StreamReader. Both paths gather text in
 * dataBuffer, cut it at each field's separator or fixed length, and convert the piece to the
 * field's DataType. Because dataBuffer, startFieldIndex, recordCount, linesReaded and lastPosition
 * are kept between calls, a record that is only partly written can be finished on a later Read. A
 * finished record may go to a ProcessSTP object, to a message queue as a Hashtable, to a daily
 * trade log file, and to the shared logger.
 */
using System;
using System.Data;
using System.IO;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using MATCH.Logger;
using System.Messaging;
using RENBEMEX.Match.Common.Log;
namespace MATCH.ImpExp {
  /// <summary>
  /// Only GetValue, GetValues, GetString, GetName, GetOrdinal, GetFieldType and IsDBNull return
  /// data. Every other typed getter and both indexers throw.
  /// </summary>
  public class DataFileReader : IDataReader {
    /// <summary>
    /// Picks the line layout that the full EnqueueWrite overload builds.
    /// </summary>
    private enum LogType {
      StartLog,
      NormalLog,
      EndLog,
      ErrorLog,
      SpaceCount
    }

    /// <summary>
    /// Many members cast this to DataFileSkeleton, and the constructors do so as well, so a schema
    /// of any other runtime type makes construction fail with InvalidCastException.
    /// </summary>
    private IDataFileSchema dataFileSchema;
    private string dataFilePath;

    /// <summary>
    /// Counts finished records, and is also raised just before a missing-separator exception so the
    /// message shows a 1-based record number. While it is 0, the start-line skipping runs.
    /// </summary>
    private int recordCount;
    /// <summary>
    /// Defaults to true. When true, a field whose separator has not arrived yet makes Read return
    /// false so it can be retried later. When false, the same case throws.
    /// </summary>
    private bool isOnlineFile;
    /// <summary>
    /// A StreamReader over dataFileReader with ASCII decoding. Read uses it, while
    /// ReadUsingFileSteamOnly reads dataFileReader directly.
    /// </summary>
    private StreamReader dataBufferReader;
    private FileStream dataFileReader;
    /// <summary>
    /// A copy of dataBuffer taken just before a field is cut. It is used in log lines and exception
    /// messages, and Read also checks it for "##" and "\r\nTotal".
    /// </summary>
    private string s_ErrorData;

    /// <summary>
    /// Text already read from the file but not yet given to a field. It lives across calls, so
    /// leftover text from one record starts the next one.
    /// </summary>
    private string dataBuffer;
    /// <summary>
    /// Index of the next field to fill. An incomplete record leaves it where it is, so the next
    /// call resumes at that field. It goes back to 0 once a record is finished.
    /// </summary>
    private int startFieldIndex;

    /// <summary>
    /// Counts the lines skipped before the first record, compared against the schema's
    /// StartLineNumber.
    /// </summary>
    private uint linesReaded;
    /// <summary>
    /// Time of the last finished record. It is set in the constructors and after each record on the
    /// stream-only path.
    /// </summary>
    private DateTime lastSuccessfullRead;
    /// <summary>
    /// File offset of the first byte not yet consumed: Position minus dataBuffer.Length, which
    /// works because ASCII gives one byte per char. Example: Position 4096 with 96 chars left in
    /// the buffer gives 4000. It is 0 until the first record is finished.
    /// </summary>
    long lastPosition;

    bool useFileStreamOnly;

    private MessageQueue targetQ;

    object[] fieldData;
    /// <summary>
    /// Number of trailing spaces cut from dataBuffer when a stream-only field was incomplete. The
    /// next stream-only call moves the file position back by this many bytes so those bytes are
    /// read again.
    /// </summary>
    int iSpaceCount;
    /// <summary>
    /// Counts lines handled by the custom-file-type-8 single-value path and by the skeleton 130
    /// first-line skip.
    /// </summary>
    int nLineCount;
    /// <summary>
    /// Only stored here and exposed through BCPFailed.
    /// </summary>
    private bool blBCPFailed;

    /// <summary>
    /// Built from the skeleton id and connection string. It receives finished records only when its
    /// QueueDefinedInConfig is true, WriteToQueue is true and the skeleton id is in the path's
    /// list.
    /// </summary>
    private ProcessSTP objPorcessSTP;

    #region Log Variables
    private string sLogPath = string.Empty;
    /// <summary>
    /// Trade log file chosen by CreateLogWritterFile. It stays empty until that method picks a
    /// name, and Read also writes sbData to it before rejecting a record.
    /// </summary>
    private string sLogFilePathForTrade = string.Empty;
    /// <summary>
    /// Gate for CreateLogWritterFile. While false, no trade log is written.
    /// </summary>
    private bool sRequiredTradeLogs = Convert.ToBoolean(false);
    #endregion
    #region Constructors and Destructor

    /// <summary>
    /// Opens the file read-only with FileShare.ReadWrite, so another process may keep appending to
    /// it while records are read. This constructor never assigns logger, which is fine only because
    /// blWriteLog stays false and every EnqueueWrite returns before using logger.
    /// </summary>
    public DataFileReader(string filepath, IDataFileSchema fileSchema) {
      dataFilePath = filepath;
      dataFileSchema = fileSchema;

      dataFileReader = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 40960);

      dataBufferReader = new StreamReader(dataFileReader, System.Text.Encoding.ASCII);

      recordCount = 0;
      linesReaded = 0;

      isOnlineFile = true;

      dataBuffer = string.Empty;
      startFieldIndex = 0;

      // FieldCount reads dataFileSchema, so the schema has to be assigned before this line.
      fieldData = new object[FieldCount];

      lastSuccessfullRead = DateTime.Now;

      useFileStreamOnly = fileSchema.UseFileStreamOnly;
      blWriteLog = false;
      objPorcessSTP = new ProcessSTP(((DataFileSkeleton)dataFileSchema).SkeletonId, ((DataFileSkeleton)dataFileSchema).Connectionstring);
    }
    #region Authentication Log


    #endregion
    #region Trade Log

    /// <summary>
    /// Same setup as the other constructor, plus it points the object returned by Logging.Instance
    /// at sLogFilePath with '|' columns, a date-time stamp and a date postfix.
    /// </summary>
    public DataFileReader(string filepath, IDataFileSchema fileSchema, string sLogFilePath, bool WriteStackTraceInLog) {

      dataFilePath = filepath;
      dataFileSchema = fileSchema;

      dataFileReader = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 40960);
      dataBufferReader = new StreamReader(dataFileReader, System.Text.Encoding.ASCII);

      recordCount = 0;
      linesReaded = 0;

      isOnlineFile = true;

      dataBuffer = string.Empty;
      startFieldIndex = 0;
      fieldData = new object[FieldCount];
      lastSuccessfullRead = DateTime.Now;
      useFileStreamOnly = fileSchema.UseFileStreamOnly;

      sLogPath = sLogFilePath;
      logger = Logging.Instance;
      logger.LogFileName = sLogPath;
      logger.ColumnDeliminator = '|';
      logger.AppendDateTime = true;
      logger.LOGGER_UNDERSCORE = true;
      logger.LoggerDatePostfix = RENBEMEX.Match.Common.Constants.Formatting.Instance.SHORT_DATE_UNIVERSAL_FORMAT_PLAIN;
      // Logging is still off here, so the logger settings above have no effect on EnqueueWrite
      // until blWriteLog becomes true.
      blWriteLog = false;
      blWriteStackTraceInLog = WriteStackTraceInLog;
      objPorcessSTP = new ProcessSTP(((DataFileSkeleton)dataFileSchema).SkeletonId, ((DataFileSkeleton)dataFileSchema).Connectionstring);


    }
    #endregion
    #endregion

    #region Queue Declaration
    /// <summary>
    /// Returns an empty string when no queue is set.
    /// </summary>
    public string TargetQueuePath {
      get {
        if (targetQ != null)
          return targetQ.Path;
        else
          return string.Empty;
      }
      // A null or empty value leaves any current queue as it is. Any other value must contain a
      // backslash.
      set {
        string qPath = value;
        if (string.IsNullOrEmpty(qPath)) {
          return;
        }
        if (qPath.Contains("\\") == false) {
          throw new Exception("Invalid Target Queue path. E.g. .\\private$\\TradesQueue");
        }
        targetQ = new MessageQueue();
        try {
          System.Net.IPAddress ip;
          if (System.Net.IPAddress.TryParse(qPath.Substring(0, qPath.IndexOf("\\")), out ip)) {
            targetQ.Path = "FormatName:DIRECT=TCP:" + qPath;
          } else {
            targetQ.Path = "FormatName:DIRECT=OS:" + qPath;
          }
        } catch {
          targetQ.Path = "FormatName:DIRECT=TCP:" + qPath;
        }

        // A queue that cannot be written to is closed and dropped before the exception, so
        // TargetQueuePath goes back to empty.
        if (targetQ.CanWrite == false) {
          if (targetQ != null) {
            targetQ.Close();
            targetQ = null;
          }
          throw new Exception("Cannot write to " + qPath + ". Insufficient permissions or queue does not exists.");
        }
        // Binary formatting is what postTradeMessage's Hashtable body is sent with.
        targetQ.Formatter = new BinaryMessageFormatter();
      }
    }

    #endregion

    #region IDataReader Members

    /// <summary>
    /// Closes both readers and the queue and swallows any exception. Afterwards IsClosed is true
    /// because dataFileReader is null.
    /// </summary>
    public void Close() {
      try {
        if (dataBufferReader != null) {
          dataBufferReader.Close();
        }
        if (dataFileReader != null) {
          dataFileReader.Close();
        }
        if (targetQ != null) {
          targetQ.Close();
          targetQ = null;
        }
        dataBufferReader = null;
        dataFileReader = null;
      } catch { }
    }

    public int Depth {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    /// <summary>
    /// No schema table is built, so callers get null.
    /// </summary>
    public DataTable GetSchemaTable() {
      return null;
    }

    public bool IsClosed {
      get {
        return (dataFileReader == null);
      }
    }

    /// <summary>
    /// Only one result set exists.
    /// </summary>
    public bool NextResult() {
      return false;
    }
    /// <summary>
    /// Returns true when a whole record has been parsed into fieldData. It returns false when the
    /// file has nothing new or the record is still incomplete, and in that case the buffer and
    /// field index are kept for the next call. Any failure comes out as DataFileImpExpException.
    /// </summary>
    public bool ReadUsingFileSteamOnly() {
      string fieldName = string.Empty;
      bool fullDataInBuffer;
      int nbyte;
      try {
        // Goes on only if bytes remain past Position or text is left in the buffer from earlier.
        if (dataFileReader.Length > dataFileReader.Position || (string.IsNullOrEmpty(dataBuffer) == false)) {
          #region Starting Line Number Processing
          // Skips StartLineNumber lines one byte at a time before the first record. After a CR or
          // LF it reads one more byte and keeps it only if it is LF; otherwise Position steps back
          // one so that byte is read again.
          if ((recordCount == 0) && (dataFileSchema.StartLineNumber > linesReaded)) {
            nbyte = 0;
            do {
              nbyte = dataFileReader.ReadByte();
              if (nbyte == 13 || nbyte == 10) {
                linesReaded++;
                nbyte = dataFileReader.ReadByte();
                if (nbyte != 10 && nbyte != -1) {
                  dataFileReader.Position--;
                }
              } else if (nbyte == -1) {
                break;
              }
            } while (dataFileSchema.StartLineNumber > linesReaded);
            // The file ended before enough lines were found. linesReaded is kept, so the next call
            // continues skipping from here.
            if (dataFileSchema.StartLineNumber > linesReaded) {
              return false;
            }
          }
          #endregion
          // Moves back over the spaces trimmed last time so they come into the buffer again, in
          // file order.
          if (iSpaceCount > 0) {
            EnqueueWrite(recordCount.ToString(), Schema.TargetTable, string.Empty, iSpaceCount.ToString(), LogType.SpaceCount);
            dataFileReader.Position -= iSpaceCount;

            iSpaceCount = 0;
          }
          fullDataInBuffer = true;
          // Walks the fields from startFieldIndex, so a call that resumes a partial record does
          // not fill earlier fields again.
          while (startFieldIndex < FieldCount) {
            DataField dataField = dataFileSchema.Fields[startFieldIndex];
            fieldName = dataField.Name;
            //If Field's Datatype is constant or ignorefield then just read the constant field without parsing it
            if ((dataField.FieldType == FieldTypeEnum.FileField) || (dataField.FieldType == FieldTypeEnum.DummyField)) {
              #region File Fields
              //Reading data from stream to buffer in chucks       
              if ((dataField.Length + dataField.Seprator.Length - dataBuffer.Length) > 0) {
                // At most one 4096-byte block is read per field per call, and only when the buffer
                // is shorter than field length plus separator length. Example: Length 10,
                // separator "," and 4 buffered chars gives 7 > 0, so a block is read.
                byte[] block1 = new byte[4096];
                var charsRead = dataFileReader.Read(block1, 0, block1.Length);
                if (charsRead > 0) {
                  // A zero last byte is taken as a sign the writer has not finished. The stream is
                  // reopened at lastPosition, the buffer and field index are reset, and the whole
                  // record is read again on a later call. With no record yet lastPosition is 0, so
                  // the start lines are skipped again too.
                  if (block1[charsRead - 1] == 0) {
                    #region Data partially written handling
                    fullDataInBuffer = false;
                    dataFileReader.Close();
                    dataFileReader = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 40960);
                    dataFileReader.Seek(lastPosition, SeekOrigin.Begin);
                    if (recordCount == 0) {
                      linesReaded = 0;
                    }
                    dataBuffer = string.Empty;
                    startFieldIndex = 0;
                    return false;
                    #endregion
                  } else {
                    #region Chuck data received
                    // ASCII decoding turns any byte above 127 into '?'.
                    string b_Line = ASCIIEncoding.ASCII.GetString(block1, 0, charsRead);
                    dataBuffer += b_Line;
                    // Until the first record is finished, each new block also logs the schema name
                    // and file path ahead of the buffer dump.
                    if (lastPosition == 0) {
                      CreateLogWritterFile(((DataFileSkeleton)dataFileSchema).Name.ToString() + "; FilePath : " + DataFilePath, ((DataFileSkeleton)dataFileSchema).SkeletonId);
                    }
                    CreateLogWritterFile(dataBuffer, ((DataFileSkeleton)dataFileSchema).SkeletonId);
                    #endregion
                  }
                }
              }
              //Reading data from stream to buffer in chucks
              s_ErrorData = dataBuffer;
              // For a fixed-length file the field takes dataField.Length characters, and -1 means
              // they have not all arrived yet. For a delimited file it ends at the first separator,
              // and -1 means the separator has not arrived yet.
              int sepIndex = (Schema.IsFixedLength ? (dataBuffer.Length >= dataField.Length ? dataField.Length : -1) : dataBuffer.IndexOf(dataField.Seprator));
              // Trim removes whitespace at both ends of the field text. In fixed-length mode
              // sepIndex equals Length, and Seprator.Length extra characters are also skipped. The
              // buffer is only cut when it also holds the whole separator.
              if (sepIndex >= 0) {
                #region field Seprator Found
                string data = dataBuffer.Substring(0, sepIndex);
                data = data.Trim(); // Remove spaces let the left of the line be there
                if (dataBuffer.Length >= (sepIndex + dataField.Seprator.Length)) {
                  dataBuffer = dataBuffer.Substring(sepIndex + dataField.Seprator.Length);
                }

                // Empty text takes the field's NullOrConstantValue. DateTime uses ParseExact with
                // InputFormat and the invariant culture, while the numeric Parse calls use the
                // current culture. Bad or overflowing text throws, and the catch below turns that
                // into DataFileImpExpException.
                if (string.IsNullOrEmpty(data)) {
                  fieldData[startFieldIndex] = dataField.NullOrConstantValue;
                } else if (dataField.DataType == typeof(string)) {
                  fieldData[startFieldIndex] = data;
                } else if (dataField.DataType == typeof(DateTime)) {
                  fieldData[startFieldIndex] = DateTime.ParseExact(data, dataField.InputFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                } else if (dataField.DataType == typeof(int)) {
                  fieldData[startFieldIndex] = int.Parse(data);
                } else if (dataField.DataType == typeof(Double)) {
                  fieldData[startFieldIndex] = double.Parse(data);
                } else if (dataField.DataType == typeof(decimal)) {
                  fieldData[startFieldIndex] = decimal.Parse(data);
                } else if (dataField.DataType == typeof(short)) {
                  fieldData[startFieldIndex] = short.Parse(data);
                } else if (dataField.DataType == typeof(int)) {
                  fieldData[startFieldIndex] = int.Parse(data);
                } else if (dataField.DataType == typeof(long)) {
                  fieldData[startFieldIndex] = long.Parse(data);
                } else if (dataField.DataType == typeof(float)) {
                  fieldData[startFieldIndex] = float.Parse(data);
                } else {
                  fieldData[startFieldIndex] = data;
                }
              
                  #endregion
                
              } else {
                #region field separator not found
                // The field is incomplete, so the buffer is logged, trailing spaces are cut and
                // counted, and the method returns false with startFieldIndex unchanged. Example:
                // buffer "ABC  " becomes "ABC" with iSpaceCount 2.
                if (isOnlineFile) {
                  #region Log the Invalid Field
                  string errorData = string.Empty;
                  // The first field's value labels the record in the log, or "No Data" when it has
                  // none.
                  if (fieldData[0] != null && !string.IsNullOrEmpty(fieldData[0].ToString()))
                    errorData = fieldData[0].ToString();
                  else
                    errorData = "No Data";

                  EnqueueWrite(recordCount.ToString(), Schema.TargetTable, fieldName, dataField.Length.ToString(),
                      dataField.Seprator, s_ErrorData, dataBuffer, dataBuffer.Length.ToString(), errorData, LogType.NormalLog);

                  while (dataBuffer.EndsWith(" ")) {
                    iSpaceCount++;
                    dataBuffer = dataBuffer.Substring(0, (dataBuffer.Length - 1));
                  }

                  EnqueueWrite(recordCount.ToString(), Schema.TargetTable, fieldName, dataField.Length.ToString(),
                      dataField.Seprator, s_ErrorData, dataBuffer, dataBuffer.Length.ToString(), errorData, LogType.NormalLog);
                  #endregion
                  fullDataInBuffer = false;
                  break;
                } else {
                  // The exception thrown here is caught by this method's own catch and wrapped
                  // once more, behind "Invalid data file.".
                  fullDataInBuffer = false;
                  recordCount++;
                  #region Throw an Error Message
                  throw new DataFileImpExpException("\nError at:\nLine Number: " + recordCount.ToString() + "\nWith Data: " + s_ErrorData);
                  #endregion
                }
                #endregion

              }
              #endregion
            } else if (dataField.FieldType == FieldTypeEnum.ConstantField) {
              // Constant fields take their value without using any file text. A field of any other
              // type keeps whatever fieldData already held.
              fieldData[startFieldIndex] = dataField.NullOrConstantValue;
            }
            startFieldIndex++;
          }
          //NOW Save the data
          if (fullDataInBuffer == false) {
            // Leaves the buffer and field index as they are for the next call.
            return false;
          }
          // Hands the record to ProcessSTP only for the skeleton ids listed below, and only when
          // both queue flags are on.
          int SkeltonFileType = ((DataFileSkeleton)dataFileSchema).SkeletonId;
          if (objPorcessSTP.QueueDefinedInConfig && blWriteToQueue) {

            if (((SkeltonFileType == 14) || (SkeltonFileType == 51) || (SkeltonFileType == 90) || ((SkeltonFileType == 115)) || SkeltonFileType == 17 || SkeltonFileType == 18 || SkeltonFileType == 52 || SkeltonFileType == 29
            || SkeltonFileType == 23 || SkeltonFileType == 55 || SkeltonFileType == 164 || SkeltonFileType == 165 || SkeltonFileType == 168 || SkeltonFileType == 166 || SkeltonFileType == 163)) {
              objPorcessSTP.Write(fieldData);
            }
          }

          lastSuccessfullRead = DateTime.Now;
          // Marks where the next record starts, so a later partial-write reopen can seek back to
          // it.
          lastPosition = (dataFileReader.Position - dataBuffer.Length);
          startFieldIndex = 0;
          #region Put Trade Messages in the Queue
          if (targetQ != null) {
            // Posts the record only when TargetQueuePath has set a queue.
            postTradeMessage();
          }
          #endregion
          recordCount++;
          // fieldData[0] must not be null here. If it is, ToString throws and the catch reports
          // the record as invalid.
          EnqueueWrite(recordCount.ToString(), Schema.TargetTable, fieldData[0].ToString(), string.Empty, LogType.EndLog);
          return true;
        }
        // Nothing new in the file and nothing buffered.
        return false;
      } catch (Exception ex) {
        // Logs the field name, the buffer snapshot and the first field's value, then rethrows
        // wrapped with the original as inner exception.
        string errorData = string.Empty;
        if (fieldData[0] != null && !string.IsNullOrEmpty(fieldData[0].ToString()))
          errorData = fieldData[0].ToString();
        else
          errorData = "No Data";

        EnqueueWrite(recordCount.ToString(), Schema.TargetTable
                            , fieldName, s_ErrorData, dataBuffer, errorData, ex.Message, ex.StackTrace, LogType.ErrorLog);
        throw new DataFileImpExpException("Invalid data file. " + ex.Message, ex);
      }
    }
    /// <summary>
    /// Logs a StartLog entry on every call. Online files whose schema sets UseFileStreamOnly go to
    /// the byte-level path; everything else reads through the StreamReader.
    /// </summary>
    public bool Read() {
      StringBuilder sbData = new StringBuilder();
      string fieldName = string.Empty;
      EnqueueWrite(Schema.TargetTable, LogType.StartLog);
      if (isOnlineFile && useFileStreamOnly) {
        return ReadUsingFileSteamOnly();
      }
      bool fullDataInBuffer;
      try {
        // Goes on while the StreamReader has text or the buffer holds leftovers.
        if ((!dataBufferReader.EndOfStream) || (string.IsNullOrEmpty(dataBuffer) == false)) {
          #region Starting Line Number Processing
          // Before the first record, whole lines are discarded with ReadLine until StartLineNumber
          // is reached. While recordCount is 0, every call also logs the schema-name and path
          // line.
          if ((recordCount == 0)) {
            while ((!dataBufferReader.EndOfStream) && (dataFileSchema.StartLineNumber > linesReaded)) {
              dataBufferReader.ReadLine();
              linesReaded++;
            }
            if (dataFileSchema.StartLineNumber > linesReaded) {
              return false;
            }
            CreateLogWritterFile(((DataFileSkeleton)dataFileSchema).Name.ToString() + "; FilePath : " + DataFilePath, ((DataFileSkeleton)dataFileSchema).SkeletonId);
          }
          #endregion
          // After the first record, these skeleton-specific checks end the read: 155 when the last
          // snapshot holds "\r\nTotal", and 184 when the buffer has no comma. Each clears the
          // buffer and returns false.
          if (recordCount > 0) {
            if (s_ErrorData != null && s_ErrorData.Contains("\r\nTotal") && ((DataFileSkeleton)dataFileSchema).SkeletonId == 155) {
              dataBuffer = string.Empty;
              return false;
            }

            if (((DataFileSkeleton)dataFileSchema).SkeletonId == 184 && !dataBuffer.Contains(",")) {
              dataBuffer = string.Empty;
              return false;
            }
          }
          fullDataInBuffer = true;
          // Resumes at startFieldIndex, the same way as the stream-only loop.
          while (startFieldIndex < FieldCount) {
            DataField dataField = dataFileSchema.Fields[startFieldIndex];
            fieldName = dataField.Name;
            //If Field's Datatype is constant or ignorefield then just read the constant field without parsing it
            if ((dataField.FieldType == FieldTypeEnum.FileField) || (dataField.FieldType == FieldTypeEnum.DummyField)) {
              #region File Fields
              //Reading data from stream to buffer in chucks
              int charsToRead = dataField.Length + dataField.Seprator.Length - dataBuffer.Length;
              // Reads just enough chars to cover field length plus separator beyond what is
              // buffered. Example: Length 10, "\r\n" and 5 buffered chars asks for 7. Read may
              // return fewer, and any extra text stays buffered for later fields.
              if ((charsToRead > 0) && (!dataBufferReader.EndOfStream)) {
                char[] charBuffer = new char[charsToRead];
                int readCount = dataBufferReader.Read(charBuffer, 0, charBuffer.Length);
                dataBuffer += new String(charBuffer, 0, readCount);
              }
              //Reading data from stream to buffer in chucks
              if (s_ErrorData != null && s_ErrorData.Contains("##") && ((DataFileSkeleton)dataFileSchema).SkeletonId == 83) {
                dataBuffer = string.Empty;
                fullDataInBuffer = false;
                break;
              }
              s_ErrorData = dataBuffer;
              // Also for skeleton 83, a buffer that has "##" but no CRLF is dropped the same way.
              if (dataBuffer.Contains("##") && !dataBuffer.Contains("\r\n") && ((DataFileSkeleton)dataFileSchema).SkeletonId == 83) {
                dataBuffer = string.Empty;
                fullDataInBuffer = false;
                break;
              }
              int sepIndex;

              // For skeleton 184, a field whose name contains "n_LowPrice" gets sepIndex 0 when no
              // LF is buffered. The field then gets NullOrConstantValue, and Seprator.Length chars
              // are cut from the front of the buffer.
              if (((dataField.Name.Contains("n_LowPrice") == true) && (dataBuffer.Contains("\n") == false)) && (((DataFileSkeleton)dataFileSchema).SkeletonId == 184)) {
                sepIndex = 0;
              }
              else {
                sepIndex = (Schema.IsFixedLength ? (dataBuffer.Length >= dataField.Length ? dataField.Length : -1) : dataBuffer.IndexOf(dataField.Seprator));
              }

              // For custom file type 8, once nLineCount is above 0 a missing separator returns
              // false and consumes nothing.
              if (sepIndex == -1 && ((DataFileSkeleton)dataFileSchema).iCustomeFileType == 8 && nLineCount != 0) {
                return false;
              }
              // Skipping continues through the first LF, or through the rest of the line by
              // ReadLine when no LF is buffered. Setting recordCount to 1 stops the start-line
              // logic from running again, and this call reports no record.
              if (sepIndex == -1 && ((DataFileSkeleton)dataFileSchema).SkeletonId == 130 && nLineCount == 0) { //skip first line in file (which does not contain customer code). 
                int eol = dataBuffer.IndexOf('\n');
                if (eol >= 0) {
                  dataBuffer = dataBuffer.Substring(eol + 1);
                } else {
                  dataBuffer = string.Empty;
                  dataBufferReader.ReadLine();
                }
                nLineCount++;
                recordCount = 1;
                return false;
              }
              if (sepIndex >= 0) {
                #region field Seprator Found
                string data = dataBuffer.Substring(0, sepIndex);
                data = data.Trim(); // Remove spaces let the left of the line be there
                // For skeletons 23 and 55, every field except a CRLF-terminated one is added, with
                // its separator, to sbData. sbData is local, so it only holds fields parsed during
                // this call.
                if (((DataFileSkeleton)dataFileSchema).SkeletonId == 23 || ((DataFileSkeleton)dataFileSchema).SkeletonId == 55) {
                  if (dataField.Seprator != "\r\n")
                    sbData.Append(data + dataField.Seprator);
                }
                // Type-8 files normalise the text before conversion. A date is parsed loosely and
                // written back in InputFormat so ParseExact accepts it, and an unreadable date
                // becomes "" and so NullOrConstantValue. "007" as int becomes "7", and an
                // unreadable decimal or double becomes "0".
                if (((DataFileSkeleton)dataFileSchema).iCustomeFileType == 8) {
                  if (dataField.DataType == typeof(DateTime)) {
                    DateTime dt;
                    if (DateTime.TryParse(data, out dt))
                      data = dt.ToString(dataField.InputFormat, DateTimeFormatInfo.InvariantInfo);
                    else
                      data = "";
                  } else if (dataField.DataType == typeof(int)) {
                    int i = 0;
                    if (int.TryParse(data, out i))
                      data = i.ToString();

                  } else if (dataField.DataType == typeof(decimal)) {
                    decimal d;
                    if (decimal.TryParse(data, out d))
                      data = d.ToString();
                    else
                      data = "0";
                  } else if (dataField.DataType == typeof(Double)) {
                    double d;
                    if (double.TryParse(data, out d))
                      data = d.ToString();
                    else
                      data = "0";
                  }
                }
                // When the offline file is at its end and the buffer is too short to hold the
                // separator, the buffer is simply cleared.
                if (dataBuffer.Length >= (sepIndex + dataField.Seprator.Length)) {
                  dataBuffer = dataBuffer.Substring(sepIndex + dataField.Seprator.Length);
                } else if (!isOnlineFile && dataBufferReader.EndOfStream) {
                  dataBuffer = string.Empty;
                }

                if (string.IsNullOrEmpty(data)) {
                  fieldData[startFieldIndex] = dataField.NullOrConstantValue;
                }
                else {
                  // Conversion errors are caught right here. The current record is logged as
                  // "Exception Trade", the field keeps its previous value, and the record still
                  // goes on to be finished.
                  try {
                    if (dataField.DataType == typeof(string)) {
                      fieldData[startFieldIndex] = data;
                    } else if (dataField.DataType == typeof(DateTime)) {
                      fieldData[startFieldIndex] = DateTime.ParseExact(data, dataField.InputFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                    } else if (dataField.DataType == typeof(int)) {
                      fieldData[startFieldIndex] = int.Parse(data);
                    } else if (dataField.DataType == typeof(Double)) {
                      fieldData[startFieldIndex] = double.Parse(data);
                    } else if (dataField.DataType == typeof(decimal)) {
                      fieldData[startFieldIndex] = decimal.Parse(data);
                    } else if (dataField.DataType == typeof(short)) {
                      fieldData[startFieldIndex] = short.Parse(data);
                    } else if (dataField.DataType == typeof(int)) {
                      fieldData[startFieldIndex] = int.Parse(data);
                    } else if (dataField.DataType == typeof(long)) {
                      fieldData[startFieldIndex] = long.Parse(data);
                    } else if (dataField.DataType == typeof(float)) {
                      fieldData[startFieldIndex] = float.Parse(data);
                    } else {
                      fieldData[startFieldIndex] = data;
                    }
                   
                    // A CRLF separator marks the last field, so sbData is emptied once that field
                    // has converted.
                    if (dataField.Seprator == "\r\n") {
                      sbData.Clear();
                      sbData.Capacity = 0;
                    }
                  }
                  catch (Exception) {
                    if (fieldData.Length > 0) {
                      StringBuilder sbTradeData1 = new StringBuilder();
                      sbTradeData1.Append("Exception Trade : ");
                      for (int i = 0; i <= fieldData.Length - 1; i++) {
                        sbTradeData1.Append(fieldData[i] + ",");
                      }
                      CreateLogWritterFile(sbTradeData1.ToString(), ((DataFileSkeleton)dataFileSchema).SkeletonId);
                    }
                  }
                }
                #endregion
              } else if (sepIndex == -1 && (!isOnlineFile || ((DataFileSkeleton)dataFileSchema).iCustomeFileType == 8)) {
                // Type 8 with no separator only gets here while nLineCount is 0. The whole buffer
                // becomes this field's value, normalised and converted as above, and nLineCount is
                // raised so later misses return false at the earlier check.
                if (((DataFileSkeleton)dataFileSchema).iCustomeFileType == 8) {
                  //if there is only one sepIndex in a line 
                  string data = dataBuffer.Substring(0, (dataBuffer.Length));
                  data = data.Trim(); // Remove spaces let the left of the line be there

                  if (dataField.DataType == typeof(DateTime)) {
                    DateTime dt;
                    if (DateTime.TryParse(data, out dt))
                      data = dt.ToString(dataField.InputFormat, DateTimeFormatInfo.InvariantInfo);
                    else
                      data = "";
                  } else if (dataField.DataType == typeof(int)) {
                    int i = 0;
                    if (int.TryParse(data, out i))
                      data = i.ToString();

                  } else if (dataField.DataType == typeof(decimal)) {
                    decimal d;
                    if (decimal.TryParse(data, out d))
                      data = d.ToString();
                    else
                      data = "0";
                  } else if (dataField.DataType == typeof(Double)) {
                    double d;
                    if (double.TryParse(data, out d))
                      data = d.ToString();
                    else
                      data = "0";
                  }
                  // With sepIndex at -1 the cut starts at Seprator.Length - 1, so a one-character
                  // separator leaves the buffer whole.
                  if (dataBuffer.Length >= (sepIndex + dataField.Seprator.Length)) {
                    dataBuffer = dataBuffer.Substring(sepIndex + dataField.Seprator.Length);
                  }

                  if (string.IsNullOrEmpty(data)) {
                    fieldData[startFieldIndex] = dataField.NullOrConstantValue;
                  }
                  else if (dataField.DataType == typeof(string)) {
                    fieldData[startFieldIndex] = data;
                  } else if (dataField.DataType == typeof(DateTime)) {
                    fieldData[startFieldIndex] = DateTime.ParseExact(data, dataField.InputFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                  } else if (dataField.DataType == typeof(int)) {
                    fieldData[startFieldIndex] = int.Parse(data);
                  } else if (dataField.DataType == typeof(Double)) {
                    fieldData[startFieldIndex] = double.Parse(data);
                  } else if (dataField.DataType == typeof(decimal)) {
                    fieldData[startFieldIndex] = decimal.Parse(data);
                  } else if (dataField.DataType == typeof(short)) {
                    fieldData[startFieldIndex] = short.Parse(data);
                  } else if (dataField.DataType == typeof(int)) {
                    fieldData[startFieldIndex] = int.Parse(data);
                  } else if (dataField.DataType == typeof(long)) {
                    fieldData[startFieldIndex] = long.Parse(data);
                  } else if (dataField.DataType == typeof(float)) {
                    fieldData[startFieldIndex] = float.Parse(data);
                  } else {
                    fieldData[startFieldIndex] = data;
                  }
                  nLineCount++;
                }
                else {
                  // Offline and not type 8: whatever sbData holds is written to the current trade
                  // log path, and the record is then always rejected. The throw is caught by this
                  // method's catch and wrapped again.
                  ILogger lgr = new FileLogger(sLogFilePathForTrade);
                  lgr.Write(sbData.ToString());
                  sbData.Length = 0; sbData.Capacity = 0;
                  if (((DataFileSkeleton)dataFileSchema).iCustomeFileType != 8) {
                    fullDataInBuffer = false;
                    recordCount++;
                    throw new DataFileImpExpException
                        ("\nError at:\nLine Number: " + recordCount.ToString() + " sepindex: " + sepIndex + "\nWith Data: " + s_ErrorData);
                  }
                }
              }

              else {
                // Online file and no separator: the buffer is logged and false is returned with
                // the buffer and field index kept. The next call reads more chars and tries this
                // field again, and unlike the stream-only path no spaces are trimmed.
                if (isOnlineFile) {
                  #region Log the Invalid Field
                  string errorData = string.Empty;
                  if (fieldData[0] != null && !string.IsNullOrEmpty(fieldData[0].ToString()))
                    errorData = fieldData[0].ToString();
                  else
                    errorData = "No Data";

                  EnqueueWrite(recordCount.ToString(), Schema.TargetTable, fieldName, dataField.Length.ToString(),
                      dataField.Seprator, s_ErrorData, dataBuffer, dataBuffer.Length.ToString(), errorData, LogType.NormalLog);
                  #endregion
                  fullDataInBuffer = false;
                  break;
                }
                else if(sepIndex == -1 && ((DataFileSkeleton)dataFileSchema).iCustomeFileType == 8) {

                  int skeletonId = ((DataFileSkeleton)dataFileSchema).SkeletonId;
                  if (objPorcessSTP.QueueDefinedInConfig && blWriteToQueue) {

                    if ((skeletonId == 14) || (skeletonId == 51) || (skeletonId == 90) || ((skeletonId == 115)) || (skeletonId == 17 || skeletonId == 18 || skeletonId == 52 || skeletonId == 29 || skeletonId == 112 || skeletonId == 164 || skeletonId == 165 || skeletonId == 168 || skeletonId == 166 || skeletonId == 163)) {
                      objPorcessSTP.Write(fieldData);
                    }
                  }

                  startFieldIndex = 0;
                  #region Put Trade Messages in the Queue
                  if (targetQ != null) {
                    postTradeMessage();
                  }
                  #endregion
                  recordCount++;
                  EnqueueWrite(recordCount.ToString(), Schema.TargetTable, fieldData[0].ToString(), string.Empty, LogType.EndLog);
                  return true;                  
                } else {
                  fullDataInBuffer = false;
                  recordCount++;
                  #region Throw an Error Message
                  throw new DataFileImpExpException
                    ("\nError at:\nLine Number: " + recordCount.ToString() + " sepindex: " + sepIndex + "\nWith Data: " + s_ErrorData);
                  #endregion
                }
              }
              #endregion
            } else if (dataField.FieldType == FieldTypeEnum.ConstantField) {
              // Constant fields take their value without touching the buffer.
              fieldData[startFieldIndex] = dataField.NullOrConstantValue;
            }
            startFieldIndex++;
          }
          //NOW Save the data
          if (fullDataInBuffer == false) {
            // Keeps state so the record can be finished on a later call.
            return false;
          }
          // This list also contains 112, which the stream-only path's list does not.
          int SkeltonFileType = ((DataFileSkeleton)dataFileSchema).SkeletonId;
          if (objPorcessSTP.QueueDefinedInConfig && blWriteToQueue) {

            if ((SkeltonFileType == 14) || (SkeltonFileType == 51) || (SkeltonFileType == 90) || ((SkeltonFileType == 115)) || (SkeltonFileType == 17 || SkeltonFileType == 18 || SkeltonFileType == 52 || SkeltonFileType == 29 || SkeltonFileType == 112 || SkeltonFileType == 23 || SkeltonFileType == 55
                || SkeltonFileType == 164 || SkeltonFileType == 165 || SkeltonFileType == 168 || SkeltonFileType == 166 || SkeltonFileType == 163)) {
              objPorcessSTP.Write(fieldData);
            }
          }


          // Writes the record as comma-joined values with a trailing comma, e.g. "T1", 5 gives
          // "T1,5,". Nothing is written unless trade logs are on and a path has been chosen.
          if (fieldData.Length > 0) {
            StringBuilder sbTradeData = new StringBuilder();
            for (int i = 0; i <= fieldData.Length - 1; i++) {
              sbTradeData.Append(fieldData[i] + ",");
            }
            CreateLogWritterFile(sbTradeData.ToString(), ((DataFileSkeleton)dataFileSchema).SkeletonId);
          }
          // Resets the field index before posting so the next call starts a fresh record.
          // fieldData itself is overwritten field by field.
          startFieldIndex = 0;
          #region Put Trade Messages in the Queue
          if (targetQ != null) {
            postTradeMessage();
          }
          #endregion
          recordCount++;
          // A null first field makes ToString throw here, and the catch then reports it.
          EnqueueWrite(recordCount.ToString(), Schema.TargetTable, fieldData[0].ToString(), string.Empty, LogType.EndLog);
          return true;
        }
        return false;
      } catch (Exception ex) {
        // The record is logged as "Exception Trade" only when the first field has text. The
        // rethrown message carries the stack trace and source.
        string errorData = string.Empty;
        // Record values are logged only when the first field has text. A null first field counts
        // as having no text.
        if  (fieldData[0] != null && !string.IsNullOrEmpty(fieldData[0].ToString())) {
          errorData = fieldData[0].ToString();
          if (fieldData.Length > 0) {
            StringBuilder sbTradeData = new StringBuilder();
            sbTradeData.Append("Exception Trade : ");
            for (int i = 0; i <= fieldData.Length - 1; i++) {
              sbTradeData.Append(fieldData[i] + ",");
            }
            CreateLogWritterFile(sbTradeData.ToString(), ((DataFileSkeleton)dataFileSchema).SkeletonId);
          }
        } else
          errorData = "No Data";

        EnqueueWrite(recordCount.ToString(), Schema.TargetTable
              , fieldName, s_ErrorData, dataBuffer, errorData, ex.Message, ex.StackTrace, LogType.ErrorLog);
        throw new DataFileImpExpException("Invalid data file. " + ex.Message + " Stack Trace : " + ex.StackTrace + " source : " + ex.Source, ex);
      }
    }
    #endregion

    #region Create Trade Log 
    /// <summary>
    /// Does nothing unless RequiredTradeLogs is true. It creates TradeLog under the start-up folder
    /// if needed, picks a day-stamped file from the schema id and the time, and writes the message
    /// to it.
    /// </summary>
    private void CreateLogWritterFile(string strMessage, int nSchemaID) {
      try {

        if (RequiredTradeLogs == true) {
          if (!System.IO.Directory.Exists(Application.StartupPath + "\\TradeLog")) {
            System.IO.Directory.CreateDirectory(Application.StartupPath + "\\TradeLog");
          }

          // The time is read once, so every window test compares against the same moment.
          TimeSpan CompareTime = DateTime.Now.TimeOfDay;

          TimeSpan FirstFilseStartTime = new TimeSpan(9, 0, 0);
          TimeSpan FirstFileEndTime = new TimeSpan(11, 0, 0);
          TimeSpan SecondFilseStartTime = new TimeSpan(11, 0, 0);
          TimeSpan SecondFileEndTime = new TimeSpan(13, 0, 0);

          #region For NSE
          if (nSchemaID == 14) {
            // Ids 14, 23, 51 and 115 split the day into three files. 09:00–11:00 goes to _1, with
            // exactly 11:00 going to _1 because this test comes first. Later times up to 13:00 go
            // to _2, e.g. 12:30. Any other time, such as 08:59 or 13:01, goes to _3.
            if (FirstFilseStartTime <= CompareTime && FirstFileEndTime >= CompareTime) {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Neat_TradeLogs_1.txt";
            } else if (SecondFilseStartTime <= CompareTime && SecondFileEndTime >= CompareTime) {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Neat_TradeLogs_2.txt";
            }
            else {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Neat_TradeLogs_3.txt";
            }
          } else if (nSchemaID == 23) {
            if (FirstFilseStartTime <= CompareTime && FirstFileEndTime >= CompareTime) {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Giveup_TradeLogs_1.txt";
            } else if (SecondFilseStartTime <= CompareTime && SecondFileEndTime >= CompareTime) {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Giveup_TradeLogs_2.txt";
            }
            else {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Giveup_TradeLogs_3.txt";
            }
          } else if (nSchemaID == 51) {
            if (FirstFilseStartTime <= CompareTime && FirstFileEndTime >= CompareTime) {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Notis_CTCL_TradeLogs_1.txt";
            } else if (SecondFilseStartTime <= CompareTime && SecondFileEndTime >= CompareTime) {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Notis_CTCL_TradeLogs_2.txt";
            }
            else {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Notis_CTCL_TradeLogs_3.txt";
            }
          } else if (nSchemaID == 115) {
            if (FirstFilseStartTime <= CompareTime && FirstFileEndTime >= CompareTime) {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Notis_Without_CTCL_TradeLogs_1.txt";
            } else if (SecondFilseStartTime <= CompareTime && SecondFileEndTime >= CompareTime) {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Notis_Without_CTCL_TradeLogs_2.txt";
            }
            else {
              sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSE_Notis_Without_CTCL_TradeLogs_3.txt";
            }
          } else if (nSchemaID == 52) {
            // Ids 52, 55 and 29 use one file per day. Any other id leaves sLogFilePathForTrade at
            // its earlier value, which may be empty.
            sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSECR_Notis_CTCL_TradeLogs.txt";
          } else if (nSchemaID == 55) {
            sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSECR_Giveup_TradeLogs.txt";
          } else if (nSchemaID == 29) {
            sLogFilePathForTrade = Application.StartupPath + "\\TradeLog\\" + DateTime.Now.ToString("yyyyMMdd") + "_NSECR_Normal_TradeLogs.txt";
          }
          #endregion
          // The logger object is built even for an empty path, but nothing is written to it in
          // that case.
          ILogger FileLogInstance = new FileLogger(sLogFilePathForTrade);
          if (string.IsNullOrEmpty(sLogFilePathForTrade) == false) {
            FileLogInstance.Write(strMessage);
          }
        }
      } catch (Exception ex) {
        // Rethrows as a plain Exception carrying only the message, so callers see neither the
        // original type nor its stack trace.
        throw new Exception(ex.Message);
      }
    }
    #endregion
    #region Log Methods
    /// <summary>
    /// Each short overload returns early when logging is off; otherwise it fills the unused columns
    /// with empty strings and calls the full overload.
    /// </summary>
    private void EnqueueWrite(string SchemaTable, LogType ltLogType) {
      if (blWriteLog == false) {
        return;
      }
      EnqueueWrite(string.Empty, SchemaTable, string.Empty, string.Empty, string.Empty, string.Empty
                    , string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty
                    , string.Empty, ltLogType);
    }
    /// <summary>
    /// Used for EndLog (trade number) and SpaceCount entries.
    /// </summary>
    private void EnqueueWrite(string RecordCount, string SchemaTable, string TradeNo, string SpaceCount, LogType ltLogType) {
      if (blWriteLog == false) {
        return;
      }
      EnqueueWrite(RecordCount, SchemaTable, string.Empty, string.Empty, string.Empty, string.Empty
                    , string.Empty, string.Empty, TradeNo, SpaceCount, string.Empty, string.Empty
                    , string.Empty, ltLogType);
    }
    /// <summary>
    /// Used for ErrorLog entries. DataBuffer must not be null, because its Length is read here.
    /// </summary>
    private void EnqueueWrite(string RecordCount, string SchemaTable, string FieldName
                                  , string ErrorData, string DataBuffer, string ErrorLineData
                                  , string ErrorMessage, string StackTrace, LogType ltLogType) {
      if (blWriteLog == false) {
        return;
      }
      EnqueueWrite(RecordCount, SchemaTable, FieldName, string.Empty, string.Empty, ErrorData, DataBuffer, DataBuffer.Length.ToString(), string.Empty, string.Empty, ErrorLineData, ErrorMessage, StackTrace, ltLogType);
    }
    /// <summary>
    /// Used for NormalLog entries about an incomplete field.
    /// </summary>
    private void EnqueueWrite(string RecordCount, string SchemaTable, string FieldName
                                  , string FieldLength, string FieldSeparator, string ErrorData
                                  , string DataBuffer, string DataBufferLength, string TradeNo
                                  , LogType ltLogType) {
      if (blWriteLog == false) {
        return;
      }
      EnqueueWrite(RecordCount, SchemaTable, FieldName, FieldLength, FieldSeparator, ErrorData, DataBuffer, DataBufferLength, TradeNo, string.Empty, string.Empty, string.Empty, string.Empty, ltLogType);
    }
    /// <summary>
    /// Builds one '|'-separated line for the log type. RecordCount is padded to 16 zeros, e.g. "42"
    /// becomes "0000000000000042", so it must not be null. An unknown type enqueues an empty
    /// string.
    /// </summary>
    private void EnqueueWrite(string RecordCount, string SchemaTable, string FieldName
                                  , string FieldLength, string FieldSeparator, string ErrorData
                                  , string DataBuffer, string DataBufferLength, string TradeNo, string SpaceCount
                                  , string ErrorLineData, string ErrorMessage, string StackTrace, LogType ltLogType) {
      if (blWriteLog == false) {
        return;
      }
      string s = string.Empty;
      RecordCount = RecordCount.PadLeft(16, '0');
      switch (ltLogType) {
        case LogType.NormalLog:
          s = "LN: " + RecordCount + @"|ST: " + SchemaTable + @"|FN: " + FieldName + @"|FL: " + FieldLength + @"|FS: " + FieldSeparator + @"|ED: '" + ErrorData + @"'|DB: '" + DataBuffer + @"'|DBL: " + DataBufferLength + @"|TN: " + TradeNo;
          break;
        case LogType.StartLog:
          s = @"Read Start|ST: " + SchemaTable;
          break;
        case LogType.ErrorLog:
          s = "EXLN: " + RecordCount + @"|ST: " + SchemaTable + @"|FN:" + FieldName + @"|ED: '" + ErrorData + @"'|DB: '" + DataBuffer + @"'|EXLD:" + ErrorData + @"|EM:" + ErrorMessage;
          // The stack trace is added only when the four-argument constructor was given true.
          if (blWriteStackTraceInLog) {
            s += "|STTR:" + StackTrace;
          }
          break;
        case LogType.EndLog:
          s = "RC: " + RecordCount + @"|ST: " + SchemaTable + @"|TN: " + TradeNo;
          break;
        case LogType.SpaceCount:
          s = "LN: " + RecordCount + @"|ST: " + SchemaTable + @"|SC: " + SpaceCount;
          break;
        default:
          break;
      }
      // logger is only assigned by the four-argument constructor.
      logger.EnqueueWrite(s);
    }
    #endregion
    #region Post Trade Messages
    /// <summary>
    /// This method put trades message in the queue
    /// </summary>
    private void postTradeMessage() {
      // Keys each value by field name. Two fields with the same name make Hashtable.Add throw
      // ArgumentException, and then nothing is sent.
      System.Collections.Hashtable htFields = new System.Collections.Hashtable();
      for (int i = 0; i < dataFileSchema.FieldCount; i++) {
        htFields.Add(dataFileSchema.Fields[i].Name, fieldData[i]);
      }
      // The message label is "Trades". The body goes through the BinaryMessageFormatter set by
      // TargetQueuePath.
      targetQ.Send(htFields, "Trades");
     
      htFields = null;
    }
    #endregion
    /// <summary>
    /// Always -1, because the reader never changes rows.
    /// </summary>
    public int RecordsAffected {
      get { return -1; }
    }

    #region IDisposable Members

    /// <summary>
    /// Disposes the schema and then closes the streams. After this, FieldCount, GetName and the
    /// other schema-backed members throw NullReferenceException.
    /// </summary>
    public void Dispose() {
      dataFilePath = null;
      fieldData = null;

      if (dataFileSchema != null) dataFileSchema.Dispose();
      dataFileSchema = null;

      Close();
    }

    #endregion

    #region IDataRecord Members

    /// <summary>
    /// Comes from the schema. It sizes fieldData and limits both read loops.
    /// </summary>
    public int FieldCount {
      get { return dataFileSchema.FieldCount; }
    }

    /// <summary>
    /// These typed getters are not supported, so callers read values with GetValue or GetValues and
    /// cast them themselves.
    /// </summary>
    public bool GetBoolean(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public byte GetByte(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) {
      throw new Exception("The method or operation is not implemented.");
    }

    public char GetChar(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) {
      throw new Exception("The method or operation is not implemented.");
    }

    public System.Data.IDataReader GetData(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public string GetDataTypeName(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public DateTime GetDateTime(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public decimal GetDecimal(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public double GetDouble(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Takes the type from the schema's indexer, not from the stored value, so it also works before
    /// any Read.
    /// </summary>
    public Type GetFieldType(int i) {
      return dataFileSchema[i].DataType;
    }

    public float GetFloat(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public Guid GetGuid(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public short GetInt16(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public int GetInt32(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public long GetInt64(int i) {
      throw new Exception("The method or operation is not implemented.");
    }

    public string GetName(int i) {
      return dataFileSchema.Fields[i].Name;
    }

    /// <summary>
    /// Lookup is left to the schema's IndexOfField.
    /// </summary>
    public int GetOrdinal(string name) {
      return dataFileSchema.IndexOfField(name);
    }

    /// <summary>
    /// Throws NullReferenceException when the field has not been filled or holds null.
    /// </summary>
    public string GetString(int i) {
      return fieldData[i].ToString();
    }

    public object GetValue(int i) {
      return fieldData[i];
    }

    /// <summary>
    /// Copies the smaller of FieldCount and the array length. Example: 5 fields and a 3-slot array
    /// copies and returns 3.
    /// </summary>
    public int GetValues(object[] values) {
      int valuesLen = Math.Min(FieldCount, values.Length);
      for (int i = 0; i < valuesLen; i++) {
        values[i] = fieldData[i];
      }
      return valuesLen;
    }

    /// <summary>
    /// True only when the stored value is DBNull.Value. A field never filled holds null and gives
    /// false.
    /// </summary>
    public bool IsDBNull(int i) {
      return (fieldData[i] == DBNull.Value);
    }

    public object this[string name] {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    public object this[int i] {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    #endregion

    #region Log Varialbles
    /// <summary>
    /// Stays null when the two-argument constructor is used.
    /// </summary>
    private RENBEMEX.Match.Common.Log.Logging logger;
    /// <summary>
    /// To Write STP Log or File Data to Log
    /// </summary>
    private Boolean blWriteLog;
    /// <summary>
    /// To Write Rreason or Exception in Log
    /// </summary>
    private Boolean blWriteStackTraceInLog;
    #endregion
    #region Property
    public IDataFileSchema Schema {
      get {
        return dataFileSchema;
      }
    }
    public string DataFilePath {
      get {
        return dataFilePath;
      }
    }
    /// <summary>
    /// Includes the increments made just before a missing-separator exception.
    /// </summary>
    public int RecordCount {
      get {
        return recordCount;
      }
    }
    /// <summary>
    /// Set it to false before reading to make missing separators throw. False also turns off the
    /// stream-only path in Read.
    /// </summary>
    public bool IsOnlineFile {
      get {
        return isOnlineFile;
      }
      set {
        isOnlineFile = value;
      }
    }
    /// <summary>
    /// Only stores the flag; nothing in this class reads it.
    /// </summary>
    public bool BCPFailed {
      get {
        return blBCPFailed;
      }
      set {
        blBCPFailed = value;
      }
    }

    /// <summary>
    /// Returns the live array, which the next Read overwrites, so callers that keep values must
    /// copy them.
    /// </summary>
    public object[] FieldData {
      get { return fieldData; }
    }

    public String LogPath {
      get { return sLogPath; }
      // Changing this after construction does not change the logger's LogFileName.
      set { sLogPath = value; }
    }
    /// <summary>
    /// When false, CreateLogWritterFile does nothing, so no trade log file is created or written.
    /// </summary>
    public bool RequiredTradeLogs {
      get { return sRequiredTradeLogs; }
      set { sRequiredTradeLogs = value; }
    }
    /// <summary>
    /// Starts false, so ProcessSTP gets no records until WriteToQueue is set.
    /// </summary>
    private Boolean blWriteToQueue = false;
    /// <summary>
    /// True to post messages in the queue, False to avoid queue posting entirly
    /// </summary>
    public Boolean WriteToQueue {
      get { return blWriteToQueue; }
      set { blWriteToQueue = value; }
    }    
    #endregion

  }
}
