using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Data.OleDb;
using System.Data ;
using System.Text.RegularExpressions;

using RENBEMEX.Match.Common.Log ;
using RENBEMEX.Match.Common.Db;
using System.Reflection;
using System.Threading;


namespace RENBEMEX.Match.Common.Utils
{
    /// <summary>
    /// A Singleton Classthat houses common matching utility functions 
    /// </summary>
    public class CMatchCommonUtils
    {

        /// <summary>
        /// Cached server date. DateTime.MinValue means it has not been read yet, and ServerDate
        /// treats that as a signal to query again.
        /// </summary>
        private DateTime m_datServerDate;

        #region Events

        /// <summary>
        /// Notification for system date change.
        /// </summary>
        private event OnSystemDateChanged SystemDateChanged;
        /// <summary>
        /// Set once, the first time a handler registers, so only one watcher thread is ever
        /// started.
        /// </summary>
        private bool bSystemDateChangedInitialized = false;
        /// <summary>
        /// The watcher thread waits on this handle until midnight. If the handle is signalled, the
        /// wait ends early and a date change is raised at once.
        /// </summary>
        private EventWaitHandle m_objSignalDateChanged;
        
        #endregion

        #region Singleton implementation
        /// <summary>
        /// Created eagerly by the static initializer, so every caller shares one cache and one
        /// watcher thread.
        /// </summary>
        private static CMatchCommonUtils m_objInstance = new CMatchCommonUtils();

        /// <summary>
        /// Private Constructor
        /// </summary>
        private CMatchCommonUtils()
        {
            this.m_datServerDate = DateTime.MinValue ;
        }

        /// <summary>
        /// Returns a singleton instance of the CMatchCommonUtils class.
        /// </summary>
        public static CMatchCommonUtils Instance
        {
            get
            {
                return m_objInstance;
            }
        }
        #endregion

        /// <summary>
        /// Truncates error string size to 1000 charcters.
        /// </summary>
        public string GetTruncatedErrorMessage(string l_sErrorMessage)
        {
            if (String.IsNullOrEmpty(l_sErrorMessage))
                return l_sErrorMessage;

            // A message longer than 1000 characters comes back as 1003 characters, because "..."
            // is appended after the cut.
            if(l_sErrorMessage.Length > 1000)
                l_sErrorMessage = l_sErrorMessage.Substring(0, 1000) + "...";

            return l_sErrorMessage;
        }

        /// <summary>
        /// Executes command on windows prompt.
        /// </summary>
        /// <param name="CommandName">The executable to run on windows command prompt.</param>
        /// <param name="CommandArguments">Arguments to be supplied while executing the command.</param>
        public long ExecuteOnCommandPrompt(string CommandName, string CommandArguments, ref string ErrorMessage)
        {
            // Returns 0 only when the process exits with code 0. Any other exit code, or a failure
            // to start, ends in CFTILMatchCommonException, and ErrorMessage holds the short text.
            try
            {                
                Process CmdProcess = new Process();
                CmdProcess.EnableRaisingEvents = false;
                CmdProcess.StartInfo.CreateNoWindow = true;
                CmdProcess.StartInfo.FileName = CommandName;
                CmdProcess.StartInfo.Arguments = CommandArguments;
                CmdProcess.StartInfo.UseShellExecute = false;
                CmdProcess.StartInfo.RedirectStandardOutput = true;
                CmdProcess.StartInfo.RedirectStandardError = true;
                CmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                CmdProcess.Start();
                // Standard output and standard error are drained while the process runs and are
                // used only on failure, so the detailed message carries both streams.
                string l_StdErr = "";
                Thread l_ErrReader = new Thread(() => { try { l_StdErr = CmdProcess.StandardError.ReadToEnd(); } catch (Exception ex) { l_StdErr = "Error: " + ex.Message; } });
                l_ErrReader.IsBackground = true;
                l_ErrReader.Start();
                string l_StdOut = CmdProcess.StandardOutput.ReadToEnd();
                CmdProcess.WaitForExit();
                l_ErrReader.Join();
                if (CmdProcess.ExitCode != 0)
                {
                    ErrorMessage = "Process completed with error. View log for more details.";
                    string BCPOutput = "";
                    try
                    {
                        BCPOutput = l_StdOut;
                    }
                    catch (Exception ex)
                    {
                        BCPOutput = "Error: " + ex.Message;
                    }
                    try
                    {
                        BCPOutput = BCPOutput + Environment.NewLine + l_StdErr;
                    }
                    catch (Exception ex)
                    {
                        BCPOutput = BCPOutput + Environment.NewLine + "Error: " + ex.Message;
                    }
                    string DetailedMessage = ErrorMessage + "Command: " + CommandName + ", Arg: " + CommandArguments + ", ExitCode: " + CmdProcess.ExitCode.ToString()
                         + Environment.NewLine + " BCP Output: "+ BCPOutput;
                    throw new CFTILMatchCommonException(ErrorMessage, DetailedMessage);
                }
                return 0;
            }
            catch (System.IO.IOException ex)
            {
                ErrorMessage = "Process failed. View log for more details.";
                string DetailedMessage = ErrorMessage + ", Command: " + CommandName + ", Arg: " + CommandArguments + Environment.NewLine + "IOError: "+ ex.ToString() ;
                throw new CFTILMatchCommonException(ErrorMessage, DetailedMessage, ex);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Process failed. View log for more details.";
                string DetailedMessage = ErrorMessage + ", Command: " + CommandName + ", Arg: " + CommandArguments + Environment.NewLine + "IOError: " + ex.ToString();
                throw new CFTILMatchCommonException(ErrorMessage, DetailedMessage, ex);
            }
        }

        /// <summary>
        /// Rounds off or truncates the double value passed depending on the accuracy and round or truncate variables.
        /// </summary>
        /// <param name="i_RoundOrTruncate">RU = round up, RL = round down, TU = truncate in upper side, TL = truncate in lower side</param>
        /// <param name="i_Accuracy">final number of digits after decimal</param>
        /// <param name="i_Multiplier">
        ///     i_Multiplier is borderline for automatic round off. e.g. i_Accuracy = 5, i_Multiplier = 2, 
        ///     then vakye '1.2345' wiill be rounded off to 1.235, but value '1.2346' will remain same i.e. '1.2346'.
        ///     here value 0.005 is the borderline.
        /// </param>
        /// <returns></returns>
        public decimal RoundOrTruncateData(decimal i_OrgValue, string i_RoundOrTruncate, int i_Accuracy, decimal i_Multiplier)
        {
            decimal l_RoundedOrTruncatedValue;
            decimal l_UpperValue;
            decimal l_LowerValue;
            decimal l_TempDecimal;
            decimal l_Divisor;

            decimal l_ReturnValue = i_OrgValue;
            
            if (i_Accuracy < 0)
                i_Accuracy = 0;

            // For example, an accuracy of 2 gives a divisor of 100, so all later arithmetic works
            // in whole hundredths.
            l_Divisor = Convert.ToDecimal(Math.Pow(10, i_Accuracy));

            // A zero or negative step defaults to one unit of the last digit. After scaling it
            // becomes 1, and the result is plain rounding or truncation at i_Accuracy digits.
            if (i_Multiplier <= 0)
                i_Multiplier = 1.00m / l_Divisor;

            // The step is turned into a count of last-digit units, so 0.05 at accuracy 2 becomes
            // 5.
            i_Multiplier = i_Multiplier * l_Divisor;

            l_RoundedOrTruncatedValue = i_OrgValue * l_Divisor;

            // A step finer than the last kept digit is raised to one unit.
            if (i_Multiplier < 1)
                i_Multiplier = 1;

            // Any code other than TL or TU, including null, rounds half away from zero here.
            if (i_RoundOrTruncate == "TL")          // TL = TRUNCATE LOWER
                l_RoundedOrTruncatedValue = Math.Truncate(l_RoundedOrTruncatedValue);

            else if (i_RoundOrTruncate == "TU")     // TU = TRUNCATE UPPER
                l_RoundedOrTruncatedValue = Math.Ceiling(l_RoundedOrTruncatedValue);                

            else                                    // default = ROUND OFF
                l_RoundedOrTruncatedValue = Math.Round(l_RoundedOrTruncatedValue, 0, MidpointRounding.AwayFromZero);       

            // The remainder of the scaled value modulo the step places it between two step
            // multiples. For example, 1.234 at accuracy 2 with a step of 0.05 scales to 123. The
            // remainder is 3, so the lower bound is 120 and the upper bound is 125.
            l_TempDecimal = Math.Truncate(l_RoundedOrTruncatedValue / i_Multiplier);
            l_TempDecimal = l_RoundedOrTruncatedValue - (l_TempDecimal * i_Multiplier);
            
            l_LowerValue = l_RoundedOrTruncatedValue - l_TempDecimal;
            l_UpperValue = l_RoundedOrTruncatedValue + i_Multiplier - l_TempDecimal;
            

            // All three values are scaled back: 1.23, 1.20 and 1.25 in the example.
            l_RoundedOrTruncatedValue = l_RoundedOrTruncatedValue / l_Divisor;
            l_LowerValue = l_LowerValue / l_Divisor;
            l_UpperValue = l_UpperValue / l_Divisor;

            
            // A value that already sits on a step multiple is returned unchanged. With the default
            // step this always happens.
            if ((l_RoundedOrTruncatedValue - l_LowerValue) == 0)                                        // CHECK IF THE VALUE AT ROUNDED UP POINT AND AT ROUNDED DOWN POINT ARE SAME IN THAT CASE RETURN THE ROUNDED DOWN VALUE.
                l_ReturnValue = l_LowerValue;
            else
            {
                if ((l_RoundedOrTruncatedValue - l_UpperValue) == 0)                                    // CHECK IF THE VALUE AT ROUNDED UP POINT AND AT ROUNDED DOWN POINT ARE SAME IN THAT CASE RETURN THE ROUNDED UP VALUE.
                    l_ReturnValue = l_UpperValue;
                else
                {                    
                    if (i_RoundOrTruncate == "TL")                                                      // CHECK IF THE VALUE AT UPPER, LOWER & ROUNDED POINT IS COLSER TO THE LOWER THEN RETURN THE LOWER VALUE.
                    {
                        if ((l_RoundedOrTruncatedValue - i_OrgValue) > 0)
                            l_ReturnValue = l_UpperValue;
                        else
                            l_ReturnValue = l_LowerValue;
                    }                    
                    else
                    {
                        // With RU the nearer bound wins, and a tie goes to the upper bound. In the
                        // example 1.23 is 0.02 from 1.25 and 0.03 from 1.20, so 1.25 is returned.
                        if (i_RoundOrTruncate == "RU")                                                  // CHECK IF THE VALUE AT UPPER, LOWER & ROUNDED POINT IS COLSER TO THE UPPER THEN RETURN THE UPPER VALUE.
                        {
                            if((l_UpperValue - l_RoundedOrTruncatedValue) > (l_RoundedOrTruncatedValue - l_LowerValue))
                                l_ReturnValue = l_LowerValue;
                            else
                                l_ReturnValue = l_UpperValue;
                        }
                        // With RL the nearer bound wins too, and a tie goes to the lower bound.
                        else if (i_RoundOrTruncate == "RL")
                        {
                            if ((l_RoundedOrTruncatedValue - l_LowerValue) > (l_UpperValue - l_RoundedOrTruncatedValue))
                                l_ReturnValue = l_UpperValue;
                            else
                                l_ReturnValue = l_LowerValue;
                        }
                        else                                                                            // DEFAULT SHOULD BE CONSIDERED AS UPPER ROUNDING
                            l_ReturnValue = l_UpperValue;
                    }
                }
            }

            return l_ReturnValue;
        }

        /// <summary>
        /// Validates string by RegEx expression.
        /// </summary>
        /// <param name="RegExprType">Type of the RegEx Expression</param>
        /// <param name="StringToValidate">String that is to be validated.</param>
        /// <returns>True if String is valid, false otherwise.</returns>
        public bool ValidateStringUsingRegExpr(RegExType RegExprType, string StringToValidate)
        {
            // An unlisted RegExType leaves the pattern empty, and an empty pattern matches every
            // string.
            string ValidationExpression = string.Empty ;
            bool ValidateByPosition=true;

            switch (RegExprType)
            {
                case RegExType.PANNo:
                    ValidationExpression = "^[A-Za-z]{5}[0-9]{4}[A-Z]";
                    break;
                case RegExType.EMAIL_SINGLE:
                    ValidationExpression = "^[A-Za-z0-9._\\-]{1,1000}[A-Za-z0-9]{1,1000}@[A-Za-z0-9]{1,1000}[A-Za-z0-9.\\-_]{1,1000}.[A-Za-z]{2,9}$";
                    // The address is rejected before the regex runs when '@' comes after the last
                    // '.', so the domain must contain a dot.
                    if (StringToValidate.IndexOf('@') > StringToValidate.LastIndexOf('.'))
                        ValidateByPosition = false;
                    break;
                case RegExType.EMAIL_MULTIPLE:
                    ValidationExpression = @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*([,;]\s*\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*)*";
                    break;
            }

            if(!ValidateByPosition)
                return false;

            // A new Regex is built on every call, and StringToValidate must not be null.
            Regex r = new Regex(ValidationExpression);
            return r.IsMatch(StringToValidate);
        }

        /// <summary>
        /// Returns server date for the server to which the current Session is connected to.
        /// </summary>
        public DateTime ServerDate
        {
            get
            {
                // The value is read again when it was never read, or when the local calendar day
                // has changed since the last read. Within one day the cached value is returned.
                if (this.m_datServerDate == DateTime.MinValue || this.m_datServerDate.Date != DateTime.Now.Date)
                {
                    // Local time is stored first, so a failed database call still leaves a usable
                    // date for the rest of the day.
                    this.m_datServerDate = DateTime.Now;
                    DbWorkItem lDbWorkItem = new DbWorkItem("stp_GetDatabaseServerDate");
                    lDbWorkItem.ResultType = QueryType.Scalar;
                    lDbWorkItem.AddParameter("@pn_UserNo", SqlDbType.Int, 0);
                    DbManager.Instance.ExecuteDbTask(lDbWorkItem);
                    if (lDbWorkItem.ExecutionStatus.ReturnCode == 0)
                    {
                        object returnObject = lDbWorkItem.Result;
                        if (returnObject != null)
                        {
                            // A failed parse sets the cache to DateTime.MinValue through the out
                            // parameter, so the next call queries the database again.
                            if (!DateTime.TryParse(returnObject.ToString(), out m_datServerDate))
                                Logger.Instance.WriteLog(this, "Retrieval of server date failed. Parsing result object failed. Value: " + returnObject.ToString());
                        }
                        else
                        {
                            Logger.Instance.WriteLog(this, "Retrieval of server date failed. Database returned null value.");
                        }
                    }
                    else
                    {
                        Logger.Instance.WriteLog(this, lDbWorkItem.ExecutionStatus);
                    }
                }
                return this.m_datServerDate;
            }
        }

        /// <summary>
        /// Returns all the system installed OLEDB Providers.
        /// </summary>
        public List<OLEDBProvider> GetInstalledOLEDBProviders()
        {
            List<OLEDBProvider> oledbProviders = new List<OLEDBProvider>();

            // Any exception while reading the rows is logged, and the providers built up to that
            // point are returned. The list may be empty but is never null.
            try
            {
                //Instantiate the Enumerator.
                OleDbEnumerator enumerator = new OleDbEnumerator();

                //Get the List of installed OLEDB Providers.
                DataTable table = enumerator.GetElements();

                //Loop the resulting list, to build the providers 
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    OLEDBProvider provider = new OLEDBProvider();
                    provider.SOURCES_NAME = table.Rows[i]["SOURCES_NAME"].ToString();
                    provider.SOURCES_DESCRIPTION = table.Rows[i]["SOURCES_DESCRIPTION"].ToString();
                    // The numeric SOURCES_TYPE text is parsed into OLEDBSourceType by value, so a
                    // type outside 0 to 3 still parses as an unnamed value.
                    provider.SOURCES_TYPE = (OLEDBSourceType)Enum.Parse(typeof(OLEDBSourceType), table.Rows[i]["SOURCES_TYPE"].ToString());
                    provider.SOURCES_ISPARENT = table.Rows[i]["SOURCES_ISPARENT"].ToString();
                    provider.SOURCES_CLSID = table.Rows[i]["SOURCES_CLSID"].ToString();
                    oledbProviders.Add(provider);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(this, ex);
            }

            return oledbProviders;
        }

        /// <summary>
        /// Register for Event Notification for system date change. 
        /// </summary>
        /// <param name="targetMethod">Method pointer to this module</param>
        public void RegisterForSystemDateChangedNotification(OnSystemDateChanged targetMethod)
        {
            // Handlers accumulate, and registering the same method twice makes it get called twice
            // per date change.
            this.SystemDateChanged += new OnSystemDateChanged(targetMethod);
            if (!bSystemDateChangedInitialized)
                InitializeSystemDateChangedNotification();
        }
        
        /// <summary>
        /// Initialize for event notification of mid night date change.
        /// </summary>
        private void InitializeSystemDateChangedNotification()
        {
            if (bSystemDateChangedInitialized)
                return;

            bSystemDateChangedInitialized = true;
            // The handle doubles as a guard: if it already exists, no second thread is started.
            if (m_objSignalDateChanged != null) return;

            m_objSignalDateChanged = new AutoResetEvent(false);
            Thread objThreadDateChanged = new Thread(this.NotifyOnSystemDateChanged);
            // A background thread, so it does not keep the process alive at shutdown.
            objThreadDateChanged.IsBackground = true ;
            objThreadDateChanged.Name = "NotifyOnSysDateChanged";
            objThreadDateChanged.Start();                    
        }
        
        /// <summary>
        /// Notifies clients on date change at mid night.
        /// </summary>
        private void NotifyOnSystemDateChanged()
        {
            while (true)
            {
                DateTime datCurrentDate = DateTime.Now.Date;
                datCurrentDate = datCurrentDate.AddDays(1);
                // The timeout is the time left until the next local midnight, recomputed on every
                // pass.
                TimeSpan tspTimes = datCurrentDate.Subtract(DateTime.Now);

                m_objSignalDateChanged.WaitOne(tspTimes, false);
                // Raised from the watcher thread, so handlers run on that thread and not on the
                // caller's.
                this.SystemDateChanged(this, new SystemDateChangedEventArgs(DateTime.Now.AddDays(-1), DateTime.Now));
            }           
        }
    }
    /// <summary>
    /// Event args for system date changed event.
    /// </summary>
    public class SystemDateChangedEventArgs : EventArgs
    {
        private DateTime m_datOldDate;
        private DateTime m_datNewDate;

        public SystemDateChangedEventArgs(DateTime oldDate, DateTime newDate)
        {
            this.m_datOldDate = oldDate;
            this.m_datNewDate = newDate;
        }

        public DateTime OldDate
        {
            get
            {
                return this.m_datOldDate;
            }
        }

        public DateTime NewDate
        {
            get
            {
                return this.m_datNewDate;
            }
        }
    }

    /// <summary>
    /// One row of the OleDbEnumerator table. The field names match the column names read in
    /// GetInstalledOLEDBProviders.
    /// </summary>
    public struct OLEDBProvider
    {
        public string SOURCES_NAME;
        public string SOURCES_DESCRIPTION;
        public OLEDBSourceType SOURCES_TYPE;
        public string SOURCES_ISPARENT;
        public string SOURCES_CLSID;
    }

    /// <summary>
    /// The numbers must match the SOURCES_TYPE values, because the text is parsed into this enum.
    /// </summary>
    public enum OLEDBSourceType
    {
        Binder = 0,
        DataSource_MDP = 1,
        DataSource_TDP = 2,
        Enumerator = 3,
    }

    public delegate void OnSystemDateChanged(object sender, SystemDateChangedEventArgs e);
}
