/*
 * Base for the background services. Each service runs its Worker on its own thread, in a loop that
 * lasts while the state is Running and sleeps interval milliseconds after each completed pass.
 * Start creates the thread and sets the state to Running before starting it. Stop sets
 * StopPending, waits up to five seconds for the current pass, then aborts the thread. Every state
 * assignment records the status through sp_AdminServiceController and, on a real change, raises
 * TaskStateChanged on the owner form's thread. Static helpers wrap that procedure and
 * sp_GetServiceStatus.
 */
#region Using
using System;
using System.Threading;
using System.Configuration;
using System.Windows.Forms;
using System.Data;
#endregion
namespace NewProtector.Services
{
    public abstract class ProtectorService : IService
    {
        #region Members
        protected object tag;
        protected string statusMessage;
        protected Form owner;

        /// <summary>The owner form, under the name the services use.</summary>
        protected Form k
        {
            get { return owner; }
            set { owner = value; }
        }
        protected ILogger l;
        protected Thread thrdWorker;
        /// <summary>
        /// Milliseconds between passes: the interval app setting or 1000, and subclasses may
        /// overwrite it.
        /// </summary>
        protected int interval;
        /// <summary>
        /// When true, Start and Stop register with sp_AdminServiceController through ValidateStart
        /// and ValidateStop.
        /// </summary>
        protected bool autoValidateStartStop;
        protected string description;
        private string sHostName;
        private int nUserNo;
        #endregion

        public event TaskStateChangedHandler TaskStateChanged;

        /// <summary>
        /// Backing state, read by the worker loop on another thread without locking.
        /// </summary>
        CurrentStateEnum m_state;

        /// <summary>
        /// Write-only; CurrentState reads the value back.
        /// </summary>
        protected CurrentStateEnum currentState
        {
            set
            {
                // Runs on every assignment, even when the state does not change; a "Stopped"
                // message is sent as blank.
                UpdateStatus(serviceNo, statusMessage == "Stopped" ? "" : statusMessage, System.Environment.MachineName);
                if (m_state != value)
                {
                    m_state = value;
                    if (TaskStateChanged != null)
                    {
                        // Invoke marshals to the owner's UI thread and waits for the handlers, so
                        // owner must be set and its handle created. A worker thread that changes
                        // state blocks until the UI responds.
                        owner.Invoke(TaskStateChanged, this, statusMessage);
                    }
                }
            }
        }

        public object Tag
        {
            set
            {
                tag = value;
            }
            get
            {
                return tag;
            }
        }

        public string Description
        {
            get { return description; }
        }

        public string HostName
        {
            get { return sHostName; }
            set { sHostName = value; }
        }

        public int UserNo
        {
            get { return nUserNo; }
            set { nUserNo = value; }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
        }

        public CurrentStateEnum CurrentState
        {
            get { return m_state; }
        }

        protected int serviceNo;

        public int ServiceNo
        {
            get { return serviceNo; }
        }

        public ProtectorService(string description, ILogger logger, Form owner)
        {
            serviceNo = 0;
            this.description = description;
            this.l = logger;
            this.owner = owner;
            // A non-numeric setting makes the constructor throw.
            this.interval = ConfigurationManager.AppSettings["interval"] == null
                ? 1000 : Convert.ToInt32(ConfigurationManager.AppSettings["interval"]);
            autoValidateStartStop = true;
        }

        public virtual void Start()
        {
            try
            {
                // ValidateStart can refuse the start with ValidationException, which is caught
                // below.
                if (autoValidateStartStop)
                    ValidateStart(serviceNo, Environment.MachineName);

                // Each Start creates a new thread; an earlier one is not reused.
                thrdWorker = new Thread(this.worker);
                thrdWorker.Name = string.Format("Thread {0}", description);
                // Message and state are set before the thread starts, because the loop exits at
                // once unless the state is already Running.
                statusMessage = "Running";
                currentState = CurrentStateEnum.Running;
                HostName = Environment.MachineName;
                thrdWorker.Start();
            }
            catch (ValidationException ex)
            {
                // A refused start leaves a blank message and the Stopped state, then rethrows to
                // the caller.
                statusMessage = "";
                currentState = CurrentStateEnum.Stopped;
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure is recorded in the message and logged but not rethrown, so
                // callers see it only through state and message.
                statusMessage = "Failed to start. " + ex.Message;
                currentState = CurrentStateEnum.Stopped;
                l.Write(ex);
            }
        }

        public virtual void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Passing false keeps the current status message, such as an earlier error.
        /// </summary>
        public virtual void Stop(bool updateStatusMessage)
        {
            try
            {
                // StopPending ends the worker loop after its current pass.
                currentState = CurrentStateEnum.StopPending;
                // Skipped when called from the worker itself, which cannot join its own thread,
                // and for a thread never started, where Join would throw.
                if (thrdWorker != null && thrdWorker != Thread.CurrentThread &&
                    thrdWorker.ThreadState != ThreadState.Unstarted)
                {
                    // Waits up to 5000 ms, then aborts a pass that has not finished.
                    if (!thrdWorker.Join(5000))
                        thrdWorker.Abort();
                }

                if (updateStatusMessage)
                    statusMessage = "Stopped";
                currentState = CurrentStateEnum.Stopped;
                // ValidateStop sends the final message with command "A".
                if (autoValidateStartStop)
                    ValidateStop(serviceNo, statusMessage, System.Environment.MachineName);
            }
            catch (Exception ex)
            {
                // On failure the state still ends as Stopped.
                if (updateStatusMessage)
                    statusMessage = "Failed to stop. " + ex.Message;
                currentState = CurrentStateEnum.Stopped;
                l.Write(ex);
            }
        }

        protected abstract void Worker();

        private void worker()
        {
            // Checked before each pass, so a state change takes effect only between passes.
            while (m_state == CurrentStateEnum.Running)
            {
                try
                {
                    this.Worker();
                    // The sleep follows only a pass that completed; a pass that throws is logged
                    // and the next pass starts at once.
                    Thread.Sleep(this.interval);
                }
                catch (ThreadAbortException)
                {
                    // Leaves the loop when Stop aborts the thread.
                    break;
                }
                catch (Exception ex)
                {
                    l.Write(ex);
                }
            }
        }

        public override string ToString()
        {
            return description;
        }

    

        /// <summary>
        /// Converts a DBValidation from the procedure into ValidationException; other errors
        /// propagate unchanged.
        /// </summary>
        public static void ValidateStart(int serviceNo, string hostName)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("sp_AdminServiceController");
                sp.AddParameter("@Ps_Cmd", SqlDbType.VarChar, "S");
                sp.AddParameter("@Pn_ServiceNo", SqlDbType.Int, serviceNo);
                sp.AddParameter("@Ps_Hostname", SqlDbType.VarChar, hostName);

                GlobalVariables.Connection.Clone(false, true).ExecuteNonQuery(sp);
            }
            catch (DBValidation ex)
            {
                throw new ValidationException(ex.Message);
            }
        }
        /// <summary>
        /// A service number of 0 is left out of the call.
        /// </summary>
        public static void ValidateStop(int serviceNo, string message, string hostname)
        {
            StoredProcedure sp = new StoredProcedure("sp_AdminServiceController");
            sp.AddParameter("@Ps_Cmd", SqlDbType.VarChar, "A");
            if (serviceNo != 0)
                sp.AddParameter("@Pn_ServiceNo", SqlDbType.Int, serviceNo);
            sp.AddParameter("@Ps_Message", SqlDbType.VarChar, message);
            sp.AddParameter("@Ps_Hostname", SqlDbType.VarChar, hostname);

            GlobalVariables.Connection.Clone(false, true).ExecuteNonQuery(sp);
        }

        /// <summary>
        /// Called by the currentState setter on every assignment.
        /// </summary>
        public static void UpdateStatus(int serviceNo, string message, string hostname)
        {
            StoredProcedure sp = new StoredProcedure("sp_AdminServiceController");
            sp.AddParameter("@Ps_Cmd", SqlDbType.VarChar, "U");
            sp.AddParameter("@Pn_ServiceNo", SqlDbType.Int, serviceNo);
            sp.AddParameter("@Ps_Message", SqlDbType.VarChar, message);
            sp.AddParameter("@Ps_Hostname", SqlDbType.VarChar, hostname);

            GlobalVariables.Connection.Clone(false, true).ExecuteNonQuery(sp);
        }

        public static DataTable GetServiceStatus(int serviceNo)
        {
            StoredProcedure sp = new StoredProcedure("sp_GetServiceStatus");
            sp.AddParameter("@Pn_ServiceNo", SqlDbType.Int, serviceNo);
            return GlobalVariables.Connection.Clone(false, true).GetDataTable(sp);
        }

        /// <summary>
        /// Each service supplies its own settings dialog, summary text and settings check.
        /// </summary>
        public abstract DialogResult ShowSettingsDialog();
        public abstract string SettingString { get; }
        public abstract bool ValidateSettings();
    }
}
