/*
 * Provides shared plumbing for the program. It has a Base64 round trip for a dictionary of
 * entities keyed by IACEntities, a queued file logger with one background writer thread, and a
 * pipe-separated exception logger on top of that logger. It also has a result object carrying a
 * return code and error details, and a display/data pair for lists. InterAppComm reports its
 * outcome through MethodExecResult instead of throwing: 0 means success and 1 means a caught
 * exception. Logger formats text and hands it to the shared Logging instance, whose queue callers
 * fill and one worker thread drains into a file whose name carries a date postfix.
 */
namespace RENBEMEX.Match.Common
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    /// <summary>
    /// Turns the entity dictionary into a Base64 string and back so it can travel as plain text;
    /// the outcome of each conversion is read from the returned MethodExecResult.
    /// </summary>
    public class InterAppComm
    {
        /// <summary>
        /// Lets the formatter read only the types that GetXmlStringFromIPCObjects writes: the
        /// dictionary and the entities it carries, and refuses any other type in the string.
        /// </summary>
        private sealed class IPCBinder : SerializationBinder
        {
            /// <summary>
            /// Each entry is matched by exact full name and exact assembly full name, so a type
            /// from a different assembly version is refused. The comparer type and the key/value
            /// pair array are listed because a serialized Dictionary stores its comparer and its
            /// entries. Any value type put into the dictionary must also be listed here, or reading
            /// the string back fails.
            /// </summary>
            private static readonly Type[] types = {
                typeof(Dictionary<IACEntities, object>), typeof(KeyValuePair<IACEntities, object>), typeof(KeyValuePair<IACEntities, object>[]),
                EqualityComparer<IACEntities>.Default.GetType(), typeof(IACEntities),
                typeof(AppUser), typeof(AppSettings), typeof(Product), typeof(Db.DbConnectionParameters) };

            /// <summary>
            /// The formatter calls this for each type named in the stream; throwing here aborts the
            /// whole Deserialize call, which GetIPCObjectsFromXmlString turns into return code 1.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type type in types)
                    if (type.FullName == typeName && type.Assembly.FullName == assemblyName)
                        return type;
                throw new SerializationException("Type not allowed in an IPC string: " + typeName);
            }
        }

        /// <summary>
        /// Serializes the whole dictionary with BinaryFormatter and Base64-encodes the bytes. On
        /// success IPCString is replaced and the code is 0. If serializing throws, IPCString keeps
        /// its previous value and the result carries code 1, the exception message and the
        /// exception.
        /// </summary>
        public MethodExecResult GetXmlStringFromIPCObjects(Dictionary<IACEntities, object> IPCObjects, ref string IPCString)
        {
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                StringBuilder sb = new StringBuilder("");
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    bf.Serialize(ms, IPCObjects);
                    // ToArray copies only up to the stream's length, so unused buffer capacity
                    // never reaches the string.
                    IPCString = Convert.ToBase64String(ms.ToArray());
                }
                return new MethodExecResult((long)0);
            }
            catch (Exception ex)
            {
                return new MethodExecResult((long)1, ex.Message, string.Empty, ex);
            }
        }
        /// <summary>
        /// Reverses GetXmlStringFromIPCObjects: it Base64-decodes the string, then deserializes
        /// with IPCBinder attached. A null or non-Base64 string, a type not in the binder's list,
        /// or a truncated stream each ends in code 1 with IPCObjects unchanged.
        /// </summary>
        public MethodExecResult GetIPCObjectsFromXmlString(string IPCString, ref Dictionary<IACEntities, object> IPCObjects)
        {
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The binder must be attached before Deserialize; without it the formatter would
                // load any type named in the stream.
                bf.Binder = new IPCBinder();
                StringBuilder sb = new StringBuilder("");
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(Convert.FromBase64String(IPCString)))
                {
                    // If the root object is one of the other listed types, such as AppUser, the
                    // cast yields null and the method still returns code 0.
                    IPCObjects = bf.Deserialize(ms) as Dictionary<IACEntities, object>;
                }
                return new MethodExecResult((long)0);
            }
            catch (Exception ex)
            {
                return new MethodExecResult((long)1, ex.Message, string.Empty, ex);
            }
        }
    }
}

namespace RENBEMEX.Match.Common.Log
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Threading;
    using RENBEMEX.Match.Common.Utils;
    
    /// <summary>
    /// Buffers text entries in a queue and writes them to a dated file from one background thread,
    /// so callers return without waiting for disk I/O. Instance writes under the base name
    /// \LOG\AppLog; other instances can target their own files.
    /// </summary>
    public class Logging
    {
        private string sLogFileName = string.Empty;
        private string sAppPath = string.Empty;
        private bool bIsAppendDateTime = true;
        private bool bLOGGER_UNDERSCORE = true;
        /// <summary>
        /// DateTime format for the file name postfix; a change only affects the name the next time
        /// LogFileName is set.
        /// </summary>
        private string sLoggerDatePostfix = "yyyyMMdd";
        /// <summary>
        /// Separates the timestamp from the message, and splits the runs of a separator line.
        /// </summary>
        private char cColumnDeliminator = ',';
        /// <summary>
        /// Opened by the worker thread for each batch and closed in its finally block, so it is
        /// null between batches.
        /// </summary>
        private StreamWriter swriterLogfile;
        /// <summary>
        /// Base name without postfix, kept so that a date change can rebuild the file name.
        /// </summary>
        private string sCustomLogFileName = string.Empty;
        
        private Thread thProcessLog;
        /// <summary>
        /// Shared by callers and the worker; each Enqueue and Dequeue takes a lock on this queue.
        /// </summary>
        private Queue<string> queueProcessLog;
        /// <summary>
        /// Set after each enqueue to wake the worker; several sets before it wakes count as one, so
        /// the worker drains the whole queue on each wake.
        /// </summary>
        private AutoResetEvent autoResetEvent;

        /// <summary>
        /// Created on first access, so its file name carries the date of that moment.
        /// </summary>
        public static Logging Instance
        {
            get
            {
                if (objLogger == null)
                {
                    objLogger = new Logging(@"\LOG\AppLog");
                }

                return objLogger;
            }
        }

        public bool LOGGER_UNDERSCORE
        {
            get { return bLOGGER_UNDERSCORE; }
            set { bLOGGER_UNDERSCORE = value; }
        }

        public string LoggerDatePostfix
        {
            get { return sLoggerDatePostfix; }
            set { sLoggerDatePostfix = value; }
        }

        /// <summary>
        /// The setter builds the base name, an optional underscore, the current date in
        /// LoggerDatePostfix format and .txt; with defaults, \LOG\AppLog becomes
        /// \LOG\AppLog_yyyyMMdd.txt with the date filled in. It then creates the directory and
        /// opens and closes the file in append mode so the file exists. A failure goes to
        /// OnErrorOccur if a handler is attached, and the new name stays set either way.
        /// </summary>
        public string LogFileName
        {
            set
            {
                sCustomLogFileName = value;
                StringBuilder strbuilder = new StringBuilder(value);

                // Read when the name is set, so LOGGER_UNDERSCORE and LoggerDatePostfix must be
                // set before LogFileName to take effect.
                if (LOGGER_UNDERSCORE)
                    strbuilder.Append("_");

                strbuilder.Append(DateTime.Now.ToString(LoggerDatePostfix));
                strbuilder.Append(".txt");
                sLogFileName = strbuilder.ToString();

                FileStream fStreamLogFile = null;
                try
                {
                    if (!Directory.Exists(Path.GetDirectoryName(sLogFileName)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(sLogFileName));
                    }
                    fStreamLogFile = new FileStream(sLogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    fStreamLogFile.Close();
                }
                catch (Exception ex)
                {
                    if (OnErrorOccur != null)
                    {
                        OnErrorOccur(ex);
                    }
                }

            }
            get
            {
                return sLogFileName;
            }
        }

        public bool AppendDateTime
        {
            set { bIsAppendDateTime = value; }
            get { return bIsAppendDateTime; }
        }

        public char ColumnDeliminator
        {
            set { cColumnDeliminator = value; }
            get { return cColumnDeliminator; }
        }

        public bool EnableDateChangedLogging
        {
            set
            {
                // Only true registers the handler; setting false does nothing.
                if (value)
                    CMatchCommonUtils.Instance.RegisterForSystemDateChangedNotification(new OnSystemDateChanged(OnSystemDateChanged));
            }
        }

        private void runProcessLogger()
        {
            while (true)
            {
                // Blocks until an enqueue signals, so the file is opened only when there is
                // something to write.
                autoResetEvent.WaitOne();
                try
                {
                    // With the parameterless constructor and no LogFileName set, the name is empty
                    // and every wake ends here.
                    if (sLogFileName == string.Empty)
                    {
                        throw new Exception("Logging File Name is not valid.");
                    }
                    FileStream fStreamLogFile;

                    // FileShare.ReadWrite lets other handles, such as the setter's open-and-close,
                    // reach the file while a batch is written.
                    fStreamLogFile = new FileStream(sLogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    swriterLogfile = new StreamWriter(fStreamLogFile);
                    swriterLogfile.AutoFlush = true;
                    // Drains until empty, so entries queued while the batch is being written go
                    // into the same batch.
                    while (queueProcessLog.Count > 0)
                    {
                        string sLoggingStr = string.Empty;

                        lock (queueProcessLog)
                        {
                            sLoggingStr = queueProcessLog.Dequeue();
                        }
                        // WriteLine adds a line break after each entry. EnqueueWriteLine entries
                        // already end in one, so an empty line follows them, while EnqueueWrite
                        // entries get exactly one break.
                        swriterLogfile.WriteLine(sLoggingStr);
                    }
                }
                catch (Exception ex)
                {
                    // With a handler attached, the handler receives the exception and the worker
                    // thread ends; with none, the loop goes back to waiting for the next signal.
                    if (OnErrorOccur != null)
                    {
                        OnErrorOccur(ex);
                        return;
                    }
                }
                finally
                {
                    // Closing after each batch releases the file, and a name changed by
                    // LogFileName is used from the next batch on.
                    if (swriterLogfile != null)
                    {
                        swriterLogfile.Close();
                        swriterLogfile.Dispose();
                        swriterLogfile = null;
                    }
                }
            }
        }

        /// <summary>
        /// Re-applying the stored base name recomputes the date postfix, so entries after a date
        /// change go to a new file.
        /// </summary>
        private void OnSystemDateChanged(object sender, SystemDateChangedEventArgs e)
        {
            LogFileName = sCustomLogFileName;
        }

        public void Close()
        {
            thProcessLog.Abort();
        }


        private static Logging objLogger = null;
        private event ErrorOccur OnErrorOccur;

        /// <summary>
        /// Sets the file name before the thread is built so that the thread name can include it.
        /// </summary>
        public Logging(string sFileName)
        {
            LogFileName = sFileName;
            queueProcessLog = new Queue<string>();
            autoResetEvent = new AutoResetEvent(false);
            thProcessLog = new Thread(new ThreadStart(runProcessLogger));
            thProcessLog.IsBackground = true;
            thProcessLog.Name = "LoggerThread_" + Path.GetFileName(sLogFileName);
            thProcessLog.Start();
        }
        /// <summary>
        /// Leaves the file name empty; LogFileName must be set before any entry can be written.
        /// </summary>
        public Logging()
        {
            queueProcessLog = new Queue<string>();
            autoResetEvent = new AutoResetEvent(false);
            thProcessLog = new Thread(new ThreadStart(runProcessLogger));
            thProcessLog.IsBackground = true;
            thProcessLog.Name = "LoggerThread";
            thProcessLog.Start();
        }        

        /// <summary>
        /// Prefixes the current time and ColumnDeliminator when AppendDateTime is true, adds a line
        /// break, queues the entry and wakes the worker. It returns before the entry reaches the
        /// file.
        /// </summary>
        public void EnqueueWriteLine(string sMessage)
        {
            StringBuilder sbBuilder = new StringBuilder();
            if (bIsAppendDateTime)
            {
                sbBuilder.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ttt"));
                sbBuilder.Append(cColumnDeliminator);
            }
            sbBuilder.Append(sMessage);
            sbBuilder.Append(Environment.NewLine);
            lock (queueProcessLog)
            {
                queueProcessLog.Enqueue(sbBuilder.ToString());
            }
            autoResetEvent.Set();
        }

        public void WriteLog(string p_vsErrorSource, string p_vsErrorModuleName, string p_vsSeverityLevel, string p_vsErrorNumber, string p_vsErrorDescription, Exception p_vobjException)
        {
            // A null exception leaves the last field empty, so the entry ends with an underscore.
            EnqueueWriteLine(p_vsErrorSource + "_" + p_vsErrorModuleName + "_" + p_vsSeverityLevel + "_" + p_vsErrorNumber + "_" + p_vsErrorDescription + "_" + ((p_vobjException == null) ? string.Empty : p_vobjException.Message));
        }

        /// <summary>
        /// Same as EnqueueWriteLine, but no line break is added to the entry.
        /// </summary>
        public void EnqueueWrite(string sMessage)
        {
            StringBuilder sbBuilder = new StringBuilder();
            if (bIsAppendDateTime)
            {
                sbBuilder.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ttt"));
                sbBuilder.Append(cColumnDeliminator);
            }
            sbBuilder.Append(sMessage);
            lock (queueProcessLog)
            {
                queueProcessLog.Enqueue(sbBuilder.ToString());
            }
            autoResetEvent.Set();
        }

        public void WriteLineSeperator()
        {
            WriteLineSeperator('=');
        }

        /// <summary>
        /// The time is stamped whatever AppendDateTime says. Positions 17 and 45 of the 55 hold the
        /// delimiter and the other 53 hold the separator, giving runs of 17, 27 and 9 characters.
        /// </summary>
        public void WriteLineSeperator(char sLineSeperator)
        {
            StringBuilder sbBuilder = new StringBuilder();
            char lineSeperatar = sLineSeperator; ;
            sbBuilder.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ttt"));
            sbBuilder.Append(cColumnDeliminator);
            for (int i = 0; i < 55; i++)
            {
                if (i == 17 || i == 45)
                {
                    sbBuilder.Append(cColumnDeliminator);
                    continue;
                }
                sbBuilder.Append(lineSeperatar);
            }

            lock (queueProcessLog)
            {
                queueProcessLog.Enqueue(sbBuilder.ToString());
            }
            autoResetEvent.Set();
        }

        /// <summary>Writes a one line log to a default log file</summary>
        /// <param name="sMessage">Message to be logged into the file</param>
        public static void WriteLine(string sMessage)
        {
            Instance.EnqueueWriteLine(sMessage);
        }

        /// <summary>Writes a one line log</summary>
        /// <param name="sMessage">Message to be logged into the file</param>
        public static void Write(string sMessage)
        {
            Instance.EnqueueWrite(sMessage);
        }
    }

    /// <summary>
    /// Formats sender and exception details into one pipe-separated entry and hands it to the
    /// shared Logging instance; the static constructor creates the single instance.
    /// </summary>
    public class Logger
    {
        private static Logger objInstance;

        static Logger()
        {
            objInstance = new Logger();
        }

        private Logger()
        {
        }

        public static Logger Instance
        {
            get
            {
                return objInstance;
            }
        }

        /// <summary>
        /// Starts with the sender's type and assembly name, then appends the type and message of
        /// each exception down the InnerException chain, each pair followed by a pipe. For example,
        /// an exception wrapping one inner exception gives two type|message| pairs.
        /// </summary>
        public void WriteLog(object sender, Exception ex)
        {
            StringBuilder sbTrace = new StringBuilder();
            if (sender != null)
                sbTrace.Append(sender.GetType().FullName + "|" + sender.GetType().Assembly.FullName + "|");

            if (ex != null)
            {
                Exception exTmp = ex;
                while (exTmp != null)
                {
                    sbTrace.Append(exTmp.GetType().FullName + "|" + exTmp.Message + "|");
                    exTmp = exTmp.InnerException;
                }
            }

            this.WriteLog(sbTrace.ToString());
        }
        public void WriteLog(object sender, string LogMessage)
        {
            StringBuilder sbTrace = new StringBuilder();
            if (sender != null)
                sbTrace.Append(sender.GetType().FullName + "|" + sender.GetType().Assembly.FullName + "|");

            sbTrace.Append(LogMessage);
            this.WriteLog(sbTrace.ToString());
        }
        /// <summary>
        /// The message follows the sender prefix directly and is followed by the exception chain
        /// with no pipe between them.
        /// </summary>
        public void WriteLog(object sender, string LogMessage, Exception ex)
        {
            StringBuilder sbTrace = new StringBuilder();
            if (sender != null)
                sbTrace.Append(sender.GetType().FullName + "|" + sender.GetType().Assembly.FullName + "|");
            sbTrace.Append(LogMessage);

            if (ex != null)
            {
                Exception exTmp = ex;
                while (exTmp != null)
                {
                    sbTrace.Append(exTmp.GetType().FullName + "|" + exTmp.Message + "|");
                    exTmp = exTmp.InnerException;
                }
            }

            this.WriteLog(sbTrace.ToString());
        }
        /// <summary>
        /// The exception chain comes first and DetailedErrorMessage last; ReturnCode and
        /// ErrorMessage are not written.
        /// </summary>
        public void WriteLog(object sender, MethodExecResult objMethodExecResult)
        {
            StringBuilder sbTrace = new StringBuilder();
            if (sender != null)
                sbTrace.Append(sender.GetType().FullName + "|" + sender.GetType().Assembly.FullName + "|");

            if (objMethodExecResult.ExceptionObject != null)
            {
                Exception exTmp = objMethodExecResult.ExceptionObject;
                while (exTmp != null)
                {
                    sbTrace.Append(exTmp.GetType().FullName + "|" + exTmp.Message + "|");
                    exTmp = exTmp.InnerException;
                }
            }
            sbTrace.Append(objMethodExecResult.DetailedErrorMessage);
            this.WriteLog(sbTrace.ToString());
        }
        /// <summary>
        /// Uses EnqueueWrite, so the entry gets a timestamp when AppendDateTime is on and only the
        /// line break that the worker adds. Any exception from logging is swallowed, so this method
        /// does not throw into its caller.
        /// </summary>
        private void WriteLog(string LogString)
        {
            try
            {
                Logging.Instance.EnqueueWrite(LogString);
            }
            catch { }
        }
    }
}

namespace RENBEMEX.Match.Common
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    /// <summary>
    /// Outcome of a call: a return code where 0 means success, a short and a detailed message, and
    /// the caught exception if any; the values are fixed at construction.
    /// </summary>
    public class MethodExecResult
    {
        public const long SuccessfulReturnCode = 0;

        private long _ReturnCode;
        private string _ErrorMessage;
        private string _DetailedErrorMessage;
        private Exception _ExceptionObject;

        /// <summary>
        /// Messages become empty strings and the exception null, so with this constructor the
        /// string properties are never null.
        /// </summary>
        public MethodExecResult(long ReturnCode)
        {
            _ReturnCode = ReturnCode;
            _ErrorMessage = string.Empty;
            _DetailedErrorMessage = string.Empty;
            _ExceptionObject = null;
        }
        public MethodExecResult(long ReturnCode, string ErrorMessage, string MethodProcessDetails)
            : this(ReturnCode, ErrorMessage, MethodProcessDetails, null)
        {
        }
        public MethodExecResult(long ReturnCode, string ErrorMessage, string MethodProcessDetails, Exception ExceptionObject)
        {
            _ReturnCode = ReturnCode;
            _ErrorMessage = ErrorMessage;
            _DetailedErrorMessage = MethodProcessDetails;
            _ExceptionObject = ExceptionObject;
        }

        /// <summary>
        /// Puts the code and both messages on one line, then each exception of the InnerException
        /// chain on its own line. Its Data entries follow as key=value pairs with nothing between
        /// the pairs, and a null value prints as empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sbStrng = new StringBuilder("");
            sbStrng.Append("Return Code: " + ReturnCode.ToString() + ", ");
            sbStrng.Append("Error Msg: " + ErrorMessage + ", ");
            sbStrng.Append("Detailed Error Msg: " + DetailedErrorMessage + ", ");
            sbStrng.Append("Exception: ");

            Exception ex = _ExceptionObject;
               
            while(ex != null)
            {
                sbStrng.Append(ex.GetType().ToString() + "=" + ex.Message);
                if (ex.Data != null)
                {
                    if (ex.Data.Count > 0) sbStrng.Append(", Data: ");
                    foreach (System.Collections.DictionaryEntry kp in ex.Data)
                    {
                        sbStrng.Append(kp.Key.ToString() + "=" + (kp.Value == null ? "" : kp.Value.ToString()));
                    }
                }
                sbStrng.Append(Environment.NewLine);
                ex = ex.InnerException;
            }

        
            return sbStrng.ToString();
        }

        #region Properties
        public long ReturnCode
        {
            get { return _ReturnCode; }
        }

        public string ErrorMessage
        {
            get { return _ErrorMessage; }
        }

        public string DetailedErrorMessage
        {
            get { return _DetailedErrorMessage; }
        }

        public Exception ExceptionObject
        {
            get { return _ExceptionObject; }
        }
        #endregion
    }

    /// <summary>
    /// Return codes of a method's outcome, as MethodExecResult takes them.
    /// </summary>
    public static class MethodResult
    {
        public const long Success = MethodExecResult.SuccessfulReturnCode;
        public const long Fail = 1;
    }

    /// <summary>
    /// Return codes of the connection-string checks; None is success.
    /// </summary>
    public static class ExecErrors
    {
        public const long None = MethodExecResult.SuccessfulReturnCode;
        public const long Init_InvalidConnString = 101;
        public const long Init_InvalidConnStringParams = 102;
        public const long Init_ConnStringParseError = 103;
        public const long Init_RequiredParamNotFoundInConString = 104;
        public const long Init_PasswordDecryptionFailed = 105;
    }
}

namespace RENBEMEX.Match.Common.Utils
{
    using System;
    using System.Text;

    /// <summary>
    /// Pairs a display text with a data value, an extra string and an arbitrary object. ToString
    /// returns DisplayValue, so anything that shows an item through ToString shows its display
    /// text.
    /// </summary>
    public class CListItem
    {
        #region member variables

        private string mstrDisplayValue;
        private string mstrDataValue;
        private string mstrCustomValue1;
        private System.Object mobjUserData;

        #endregion

        #region Constructor and Destructors

        /// <summary>
        /// All strings start as empty rather than null, and UserData starts as null.
        /// </summary>
        public CListItem()
        {
            mstrDisplayValue = "";
            mstrDataValue = "";
            mstrCustomValue1 = "";
            mobjUserData = null;
        }
        public CListItem(string p_vstrDisplayValue, string p_vstrDataValue)
        {
            mstrDisplayValue = p_vstrDisplayValue;
            mstrDataValue = p_vstrDataValue;
            mstrCustomValue1 = "";
            mobjUserData = null;
        }

        public CListItem(string p_vstrDisplayValue, string p_vstrDataValue, string p_vstrCustomValue1)
        {
            mstrDisplayValue = p_vstrDisplayValue;
            mstrDataValue = p_vstrDataValue;
            mstrCustomValue1 = p_vstrCustomValue1;
            mobjUserData = null;
        }

        public override string ToString()
        {
            return DisplayValue;
        }
        #endregion

        #region public properties

        public string DisplayValue
        {
            get { return mstrDisplayValue; }
            set { mstrDisplayValue = value; }
        }

        public string DataValue
        {
            get { return mstrDataValue; }
            set { mstrDataValue = value; }
        }

        public string CustomValue1
        {
            get { return mstrCustomValue1; }
            set { mstrCustomValue1 = value; }
        }

        public System.Object UserData
        {
            get { return mobjUserData; }
            set { mobjUserData = value; }
        }
        #endregion

    }
}
