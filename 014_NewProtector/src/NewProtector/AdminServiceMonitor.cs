using System;
using System.Data;
using System.ComponentModel;

namespace NewProtector
{
    public class AdminServiceMonitor
    {
        private DateTime lastServiceStatusAt;
        private DateTime preLastServiceStatusAt;
        private const int IDLE_INTERVAL = 60; //IN SECOND

        private object syncObject;
        private bool keepMonitoring;
        private BackgroundWorker worker;
        private StoredProcedure spAdminServiceController;
        private ProtectorConnection con;
        private bool? notificationOn;

        #region Public Properties

        public object SyncObject
        {
            get { return syncObject; }
        }

        #endregion

        #region Events

        //event will be raised when the last service status time has changed after a monitor interval
        public event EventHandler Notify;
        public event EventHandler NotificationMonitoringChanged;

        #endregion

        #region Public Properties

        public bool NotificationOn
        {
            get
            {
                // Loaded lazily on first read. The registry value defaults to false when absent,
                // and assigning it through the setter also starts or stops monitoring.
                if (notificationOn == null)
                {
                    //get Monitoring mode from registry (the key is named without a trailing
                    //backslash: Mono's file registry keeps a key opened both ways as two copies,
                    //and the later save of one drops the other's values)
                    Microsoft.Win32.RegistryKey rk = GlobalVariables.RegKey.OpenSubKey("COMPONENTDATABASE\\" + GlobalVariables.Connection.ConnectionKey, true);
                    this.NotificationOn = System.Convert.ToBoolean(rk.GetValue("AdminServiceNotification", false));
                    rk.Close();
                }

                return notificationOn.Value;
            }
            set
            {
                // While the cached value is still null, any assignment counts as a change, so the
                // first set always raises the event, writes the registry and starts or stops the
                // worker.
                if ((notificationOn == null) || ((notificationOn != null) && (notificationOn.Value != value)))
                {
                    notificationOn = value;
                    OnNotficationMonitoringChanged();

                    //set monitoring mode to registry
                    Microsoft.Win32.RegistryKey rk = GlobalVariables.RegKey.OpenSubKey("COMPONENTDATABASE\\" + GlobalVariables.Connection.ConnectionKey, true);
                    rk.SetValue("AdminServiceNotification", notificationOn);
                    rk.Close();

                    if (notificationOn.Value)
                        startMonitoring();
                    else
                        stopMonitoring();
                }
            }
        }

        #endregion

        #region Class Methods

        public AdminServiceMonitor()
        {
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            syncObject = new object();
            keepMonitoring = false;
            con = GlobalVariables.Connection.Clone(false, true); //needs a separate connection to run monitoring w/o interupting core operation
            spAdminServiceController = new StoredProcedure("sp_AdminServiceController");
            spAdminServiceController.AddParameter("@Ps_Cmd", SqlDbType.VarChar, "N"); //get last service status
        }

        private void startMonitoring()
        {
            keepMonitoring = true;
            // RunWorkerAsync throws while the worker is busy; a run in progress is re-armed by
            // the completed handler since keepMonitoring is now set.
            if (!worker.IsBusy)
                worker.RunWorkerAsync();
        }

        /// <summary>Stops the monitor, leaving the saved setting as it is (as on exit).</summary>
        internal void stopMonitoring()
        {
            if (worker.IsBusy)
                worker.CancelAsync();
            keepMonitoring = false;
        }

        public DataTable GetServiceStatus()
        {
            DataTable dtRecords = null;

            StoredProcedure spAdminServiceController = new StoredProcedure("sp_AdminServiceController"); //CALLED TO TAKE FRESH COPY OF DATA
            spAdminServiceController.AddParameter("@Ps_Cmd", SqlDbType.VarChar, "R"); //get last service status
            spAdminServiceController.AddParameter("@Pn_RMS", SqlDbType.Bit, GlobalVariables.Gb_RMS);

            using (ProtectorConnection c = GlobalVariables.Connection.Clone(false, true))
                dtRecords = c.GetDataTable(spAdminServiceController);

            return dtRecords;
        }

        /// <summary>
        /// Raised only while monitoring is on, so a run that finishes after stopMonitoring stays
        /// silent.
        /// </summary>
        protected virtual void OnNotify()
        {
            if ((keepMonitoring) && (Notify != null))
                Notify(this, EventArgs.Empty);
        }

        protected virtual void OnNotficationMonitoringChanged()
        {
            if (NotificationMonitoringChanged != null)
                NotificationMonitoringChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Background Worker Processing

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // preLastServiceStatusAt starts as DateTime.MinValue, so the first non-default reading
            // also notifies.
            if (lastServiceStatusAt != preLastServiceStatusAt)
            {
                this.OnNotify();
            }
            preLastServiceStatusAt = lastServiceStatusAt;

            // Re-arming here keeps a continuous cycle of one query about every 60 seconds until
            // monitoring is stopped.
            if (keepMonitoring)
               worker.RunWorkerAsync();
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {

            // 120 sleeps of 500 ms give the 60 second idle interval, with a cancellation check
            // every half second.
            for (int i = 0; i < (IDLE_INTERVAL * 2); i++)
            {
                System.Threading.Thread.Sleep(500);
                // Returning here skips the query, so lastServiceStatusAt keeps its old value and
                // the completed handler sees no change.
                if ((!keepMonitoring) || (worker.CancellationPending))
                    return;
            }

            //get the last service date time
            lastServiceStatusAt = System.Convert.ToDateTime(con.ExecuteScalar(spAdminServiceController));
        }

        #endregion
    }
}
