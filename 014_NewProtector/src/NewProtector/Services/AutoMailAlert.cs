/*
 * Runs two email-alert services and two RMS services built on ProtectorService. On each Worker
 * call the mail services read one user's alert setup from sp_Alerts, start a foreground MailWorker
 * thread for each alert number they handle, and store the email interval and disclaimer from the
 * same call. Each thread calls sp_Alerts once per exchange configured for its alert and passes the
 * results to EmailAlerts. Alert 21 instead gathers clients across exchanges and then mails each
 * distinct client through sp_MarginBreachedEmailAlerts. The RMS services load their exchange list
 * once in the constructor; per exchange they run sp_AutoRMS in mode C inside a named transaction,
 * export pending trades when the result carries export metadata, call mode U, commit and
 * optionally build emails.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.IO;

using ProtectorBase;
using NewProtector.Alerts;


namespace NewProtector.Services
{
    /// <summary>
    /// Email alert service. Each Worker call starts a MailWorker thread for alert numbers 2, 3, 4,
    /// 6, 8, 11, 12 and 21 found in the setup; any other alert number in the setup starts nothing.
    /// </summary>
    public class AutoMailElerts : ProtectorService
    {
        /// <summary>
        /// General template file, used when no alert-specific template applies; an empty or missing
        /// path leaves the template text empty.
        /// </summary>
        public string HtmlTemplatePath
        {
            get { return sHtmlTemplatePath; }
            set { sHtmlTemplatePath = value; }
        }

        /// <summary>
        /// Read only for alert 4, and only when the constructor's ban-scrip flag is true and the
        /// file exists.
        /// </summary>
        public string BanScripHtmlTemplatePath
        {
            get { return sBanScripHtmlTemplatePath; }
            set { sBanScripHtmlTemplatePath = value; }
        }

        /// <summary>
        /// Read only for alert 21, and only when the file exists; otherwise alert 21 falls back to
        /// the general template.
        /// </summary>
        public string MarginBreachedEmailTemplatePath
        {
            get { return sMarginBreachedEmailTemplatePath; }
            set { sMarginBreachedEmailTemplatePath = value; }
        }
        /// <summary>
        /// Filled from the third result set of sp_Alerts and empty until a pass returns that set.
        /// </summary>
        private string sDisclaimer = string.Empty;
        private string sHtmlTemplatePath = string.Empty;
        private string sBanScripHtmlTemplatePath = string.Empty;
        private string sMarginBreachedEmailTemplatePath = string.Empty;
        /// <summary>
        /// Replaced on every Worker pass; MailWorker copies the reference before locking, so a
        /// later replacement does not change the table a running thread filters.
        /// </summary>
        private DataTable dtExchangeWiseAlert;
        /// <summary>
        /// Collects alert 21 rows across all exchanges during one MailWorker run; null means
        /// nothing has been collected yet.
        /// </summary>
        private DataTable dtAllClients;
        private string connectionKeyName;
        private int userNo;
        private bool blSeparateBanScripTemplate;


        /// <summary>
        /// The interval starts at 60000 ms and is overwritten by n_EmailAlertInterval whenever a
        /// Worker pass finds rows in the third result set. userNo scopes every sp_Alerts call, and
        /// the ban-scrip flag chooses the template and is passed on to EmailAlerts.
        /// </summary>
        public AutoMailElerts(string connectionKeyName, Form owner, ILogger logger, int interval, int userNo, bool blSeparateBanScripTemplate)
            : base("Auto Email Alerts", logger, owner)
        {
            this.interval = 60000;//One Minute
            this.connectionKeyName = connectionKeyName;
            this.serviceNo = 259;
            this.currentState = CurrentStateEnum.Stopped;
            this.userNo = userNo;
            this.blSeparateBanScripTemplate = blSeparateBanScripTemplate;
        }

        /// <summary>
        /// A null alert type asks sp_Alerts for the setup of every alert. Worker returns without
        /// waiting for the threads it starts. Errors are logged and not rethrown, so a failed pass
        /// leaves interval and disclaimer as they were.
        /// </summary>
        protected override void Worker()
        {
            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("sp_Alerts");
                storedProcedure.AddParameter("@Pn_AlertType", SqlDbType.TinyInt, DBNull.Value);
                storedProcedure.AddParameter("@Pb_IsEmailAlert", SqlDbType.Bit, true);
                storedProcedure.AddParameter("@Pn_UserNo", SqlDbType.Int, userNo);

                // The connection is closed right after this single call; each MailWorker thread
                // opens its own connection.
                ProtectorConnection connection = new ProtectorConnection(connectionKeyName, false, true, l);

                DataSet dsAlertsConfig = connection.GetDataSet(storedProcedure);

                connection.Close();

                //If all ok dsAlertsConfig will have atleast 3 result sets
                //1. Alerts set up, 2. Exchange wise Alert recipient mail ids, 3. Email alert interval
                if (dsAlertsConfig != null && dsAlertsConfig.Tables.Count >= 3)
                {
                    DataTable dtAlertsSetUp = dsAlertsConfig.Tables[0];
                    dtExchangeWiseAlert = dsAlertsConfig.Tables[1];

                    // Example: setup rows 2, 7 and 21 start two threads, named Margin Alert and
                    // Margin Breached Email Alert; 7 matches no branch and starts nothing.
                    for (int i = 0; i < dtAlertsSetUp.Rows.Count; i++)
                    {
                        int alertNo = Convert.ToInt16(dtAlertsSetUp.Rows[i]["AlertNo"]);

                        //1	Price Alert
                        //2	Margin Alert
                        //3 Position/DA Limit Alert
                        //4	In Ban Scrip Alert
                        //5	Run Time Pending Trade
                        //6	MTM Alert
                        //7	Auto RMS
                        //8 Dashboard Alert
                        //9 UCC Synchronousation Breaks Alert
                        //10 Liquidation Done By Exchange Alert
                        //11 Broker Margin 
                        //12 Margin/MTM Combined Email Alert

                        if (alertNo == 2)
                        {
                            // ParameterizedThreadStart hands the alert number to MailWorker boxed
                            // as object. IsBackground false keeps the process alive until the
                            // thread returns.
                            Thread mailThreadMarginAlert = new Thread(new ParameterizedThreadStart(MailWorker));
                            mailThreadMarginAlert.Name = "Margin Alert";
                            mailThreadMarginAlert.IsBackground = false;

                            mailThreadMarginAlert.Start(alertNo);
                        }
                        else if (alertNo == 6)
                        {
                            Thread mailThreadMTMAlert = new Thread(new ParameterizedThreadStart(MailWorker));
                            mailThreadMTMAlert.Name = "MTM Alert";
                            mailThreadMTMAlert.IsBackground = false;

                            mailThreadMTMAlert.Start(alertNo);
                        }
                        else if (alertNo == 4)
                        {
                            Thread mailThreadInBanScripAlert = new Thread(new ParameterizedThreadStart(MailWorker));
                            mailThreadInBanScripAlert.Name = "Trade In Ban Scrip Alert";
                            mailThreadInBanScripAlert.IsBackground = false;

                            mailThreadInBanScripAlert.Start(alertNo);
                        }
                        else if (alertNo == 3)
                        {
                            Thread mailThreadPositionLimitAlert = new Thread(new ParameterizedThreadStart(MailWorker));
                            mailThreadPositionLimitAlert.Name = "Position Limit Alert";
                            mailThreadPositionLimitAlert.IsBackground = false;

                            mailThreadPositionLimitAlert.Start(alertNo);
                        }
                        else if (alertNo == 8)
                        {
                            Thread mailThreadDashboardAlert = new Thread(new ParameterizedThreadStart(MailWorker));
                            mailThreadDashboardAlert.Name = "Dashboard Alert";
                            mailThreadDashboardAlert.IsBackground = false;

                            mailThreadDashboardAlert.Start(alertNo);
                        }
                        else if (alertNo == 11)
                        {
                            Thread mailThread = new Thread(new ParameterizedThreadStart(MailWorker));
                            mailThread.Name = "Broker Margin Zone Email Alert";
                            mailThread.IsBackground = false;
                            mailThread.Start(alertNo);
                        }
                        else if (alertNo == 12)
                        {
                            Thread mailThreadMarginMTMCombinedAlert = new Thread(new ParameterizedThreadStart(MailWorker));
                            mailThreadMarginMTMCombinedAlert.Name = "Margin/MTM Combined Email Alert";
                            mailThreadMarginMTMCombinedAlert.IsBackground = false;
                            mailThreadMarginMTMCombinedAlert.Start(alertNo);
                        }
                        else if (alertNo == 21)
                        {
                            Thread mailThread = new Thread(new ParameterizedThreadStart(MailWorker));
                            mailThread.Name = "Margin Breached Email Alert";
                            mailThread.IsBackground = false;
                            mailThread.Start(alertNo);
                        }
                    }

                    // This runs after all threads of the pass were started, so a thread from this
                    // pass may read either the old or the new disclaimer, depending on timing. The
                    // new interval applies from the next pass.
                    if (dsAlertsConfig.Tables[2].Rows.Count > 0)
                    {
                        interval = Convert.ToInt32(dsAlertsConfig.Tables[2].Rows[0]["n_EmailAlertInterval"]);
                        sDisclaimer = dsAlertsConfig.Tables[2].Rows[0]["Disclaimer"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                string sErrorMsg = "Technical Error in Worker";
                // When an inner exception is present, its text replaces the outer message in the
                // log entry; the stack trace logged is always the outer exception's.
                if (string.IsNullOrEmpty(Convert.ToString(ex.InnerException)))
                {
                    sErrorMsg = ex.Message.ToString();
                }
                else
                {
                    sErrorMsg = ex.InnerException.ToString();
                }
                l.Write(MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + sErrorMsg + " ----> " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Send Mail for a particular alert
        /// </summary>
        /// <param name="AlertNo"></param>
        /// <remarks>For e.g. Price alert (1) have to send email for NSE Cash, BSE Cash, NSE F&O, MCX F&O etc</remarks>
        private void MailWorker(object AlertNo)
        {
            try
            {
                // Convert.ToInt16 reads the boxed int passed to Thread.Start; a value outside the
                // Int16 range would throw and be logged by the general catch below.
                int alertNo = Convert.ToInt16(AlertNo);

                // Several alert threads run MailWorker at once on this one DataTable, so each
                // thread selects its own rows while holding a lock on the table.
                DataTable dtExchangeWise = dtExchangeWiseAlert;
                DataRow[] drExchangeWiseAlert;
                lock (dtExchangeWise)
                {
                    // Example: with rows (AlertNo 2, Exchange 1), (2, 3) and (6, 1), alert 2
                    // selects two rows and so queries exchanges 1 and 3.
                    drExchangeWiseAlert = dtExchangeWise.Select(string.Format("AlertNo = {0}", alertNo));
                }

                // Holds the latest alert 21 result table; it is only read inside the alert 21
                // branch.
                DataTable dtAlertsClients = new DataTable();
                // One connection serves every exchange query and every margin-breached call of
                // this thread; it is closed after each exchange query.
                ProtectorConnection connection = new ProtectorConnection(connectionKeyName, false, true, l);
                // If no exchange rows exist for this alert, nothing is queried, mailed or logged.
                if (drExchangeWiseAlert.Length > 0)
                {
                    int[] Exchanges = new int[drExchangeWiseAlert.Length];

                    for (int i = 0; i < Exchanges.Length; i++)
                    {
                        Exchanges[i] = Convert.ToInt16(drExchangeWiseAlert[i]["Exchange"]);
                    }

                    // The same StoredProcedure object is reused for every exchange; only @Pn_ExNo
                    // changes between iterations.
                    StoredProcedure storedProcedure = new StoredProcedure("sp_Alerts");

                    storedProcedure.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, 0);//Set in the loop
                    storedProcedure.AddParameter("@Pn_AlertType", SqlDbType.TinyInt, alertNo);
                    storedProcedure.AddParameter("@Pb_IsEmailAlert", SqlDbType.Bit, true);
                    storedProcedure.AddParameter("@Pn_UserNo", SqlDbType.Int, userNo);

                    string sHtmlTemplate = string.Empty;

                    // The first matching branch wins. Alert 4 with the flag set and an existing
                    // file takes the ban-scrip template, and alert 21 with an existing file takes
                    // the margin-breached template. Anything else takes the general template. A
                    // missing file falls through to the next branch: alert 4 with no ban-scrip
                    // file uses the general template, and with no existing file at all the
                    // template stays empty.
                    if (alertNo == 4 && blSeparateBanScripTemplate && sBanScripHtmlTemplatePath.Length > 0 && System.IO.File.Exists(sBanScripHtmlTemplatePath))
                    {
                        sHtmlTemplate = System.IO.File.ReadAllText(sBanScripHtmlTemplatePath);
                    }
                    else if (alertNo == 21 && sMarginBreachedEmailTemplatePath.Length > 0 && System.IO.File.Exists(sMarginBreachedEmailTemplatePath))
                    {
                        sHtmlTemplate = System.IO.File.ReadAllText(sMarginBreachedEmailTemplatePath);
                    }
                    else if (HtmlTemplatePath.Length > 0 && System.IO.File.Exists(HtmlTemplatePath))
                    {
                        sHtmlTemplate = System.IO.File.ReadAllText(HtmlTemplatePath);
                    }

                    // One EmailAlerts instance is built per thread and receives the result sets of
                    // every exchange of this alert.
                    EmailAlerts alerts = new EmailAlerts(alertNo);
                    alerts.HtmlTemplate = sHtmlTemplate;
                    alerts.SeparateBanScripTemplate = blSeparateBanScripTemplate;
                    alerts.Disclaimer = sDisclaimer;

                    for (int i = 0; i < Exchanges.Length; i++)
                    {
                        storedProcedure["@Pn_ExNo"] = Exchanges[i];//Set Exchange Number

                        DataSet dataSet = connection.GetDataSet(storedProcedure);//Call SP
                        connection.Close();

                        if (dataSet != null && dataSet.Tables.Count > 0)//Result sets will only be returned based on output settings.
                        {
                            //1. -Broker Margin Email Alert
                            if (alertNo == 11)
                            {
                                // Alert 11 passes a fixed heading; every other alert except 21
                                // passes an empty string.
                                alerts.EmailAlertsBody(dataSet, "Broker Margin Email Alert");
                            }
                            //21. - Margin Breached Email Alert
                            else if (alertNo == 21)
                            {
                                if (dataSet != null)
                                {
                                    // Only the first result table is kept for alert 21; its mails
                                    // are sent after all exchanges have been queried.
                                    dtAlertsClients = dataSet.Tables[0];
                                    if (dtAlertsClients != null && dtAlertsClients.Rows.Count > 0)
                                    {
                                        if (dtAllClients == null)
                                        {
                                            // Copy gives the field its own table, so merging later
                                            // results does not alter the first exchange's data
                                            // set.
                                            dtAllClients = dtAlertsClients.Copy();
                                        }
                                        else if (dtAllClients != null)
                                        {
                                            // Merge adds each further exchange's rows, so a client
                                            // breached on two exchanges appears twice until the
                                            // distinct projection below.
                                            dtAllClients.Merge(dtAlertsClients);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                alerts.EmailAlertsBody(dataSet, "");
                            }
                        }
                    }
                    //Margin Breached email alert
                    string[] filterColumns = { "Client No", "ClientName", "Email ID", "Email IDCC", "Email IDBCC" };
                    DataTable dtAllClientsFiltered = new DataTable();
                    if (alertNo == 21 && dtAllClients != null && dtAllClients.Rows.Count > 0)
                    {
                        // ToTable with distinct true keeps one row for each unique combination of
                        // the five columns. For example, two rows for client 101 with the same
                        // name and mail columns from exchanges 1 and 3 collapse to one row, but
                        // the same client with a different CC value stays as two rows.
                        dtAllClientsFiltered = dtAllClients.DefaultView.ToTable(true, filterColumns);
                    }

                    if (dtAllClientsFiltered != null && dtAllClientsFiltered.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtAllClientsFiltered.Rows.Count; i++)
                        {
                            // Client No is the only per-client key sent to
                            // sp_MarginBreachedEmailAlerts; the name and mail columns feed only
                            // the mail body.
                            int clientNo = Convert.ToInt32(dtAllClientsFiltered.Rows[i]["Client No"]);
                            // For every client here, exchange, thread count, exposure, reversal
                            // flag and MTM shortfall are fixed at 0, 0, 0, 'Y' and 0.
                            int exchange = 0;
                            string email = Convert.ToString(dtAllClientsFiltered.Rows[i]["Email ID"]);
                            string emailCc = Convert.ToString(dtAllClientsFiltered.Rows[i]["Email IDCC"]);
                            string emailBcc = Convert.ToString(dtAllClientsFiltered.Rows[i]["Email IDBCC"]);
                            string clientName = Convert.ToString(dtAllClientsFiltered.Rows[i]["ClientName"]);
                            int threadCount = Convert.ToInt32(0);
                            double lastExposureAmount = Convert.ToDouble(0);
                            Char isReversalMail = Convert.ToChar('Y');
                            double mtmMarginShort = Convert.ToDouble(0);

                            StoredProcedure strMarginBreachedEmail = new StoredProcedure("sp_MarginBreachedEmailAlerts");

                            strMarginBreachedEmail.AddParameter("@Pn_ClientNo", SqlDbType.Int, clientNo);
                            strMarginBreachedEmail.AddParameter("@Pb_IsEmailAlert", SqlDbType.Bit, true);
                            strMarginBreachedEmail.AddParameter("@Pn_UserNo", SqlDbType.Int, userNo);

                            // One database call is made per distinct client, so N clients mean N
                            // round trips on this thread's connection.
                            DataSet dataSetCMarginBreachedEmail = connection.GetDataSet(strMarginBreachedEmail);//Call SP

                            if (dataSetCMarginBreachedEmail != null && dataSetCMarginBreachedEmail.Tables.Count > 0)//Result sets will only be returned based on output settings.
                            {
                                alerts.MarginBreachedAlertsEmailBody(dataSetCMarginBreachedEmail, email, clientName, clientNo, threadCount, exchange, lastExposureAmount, isReversalMail, alertNo, mtmMarginShort, emailCc, emailBcc);
                            }
                            else
                            {
                                // A missing result only writes this log line; the loop moves on to
                                // the next client.
                                GenericMethods.Gfn_WriteLog("Margin Breached Alert Details NOT Found for client Name: " + clientName + " Exchange No: " +exchange + ". So auto email alert will not be sent");
                            }

                            // Clearing the field makes the next alert 21 run start a fresh
                            // collection. This loop reads only the filtered copy, so later
                            // iterations are unaffected.
                            dtAllClients = null;
                        }
                    }
                    else
                    {
                        // Runs whenever no distinct client rows were gathered, which includes
                        // every alert other than 21, because the filtered table is filled only for
                        // 21.
                        GenericMethods.Gfn_WriteLog("Clients NOT found to send Margin Breached Email alert. So auto email alert will not be sent.");
                    }
                }

            }
            catch (ThreadAbortException ex)
            {
                // Thread.Abort is logged the same way as other errors; the runtime raises
                // ThreadAbortException again at the end of this catch block.
                string sErrorMsg = "Technical Error in MailWorker - ThreadAbortException";
                if (string.IsNullOrEmpty(Convert.ToString(ex.InnerException)))
                {
                    sErrorMsg = ex.Message.ToString();
                }
                else
                {
                    sErrorMsg = ex.InnerException.ToString();
                }
                l.Write(MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + sErrorMsg + " ----> " + ex.StackTrace.ToString());
            }
            catch (Exception ex)
            {
                string sErrorMsg = "Technical Error in MailWorker";
                if (string.IsNullOrEmpty(Convert.ToString(ex.InnerException)))
                {
                    sErrorMsg = ex.Message.ToString();
                }
                else
                {
                    sErrorMsg = ex.InnerException.ToString();
                }
                l.Write(MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + sErrorMsg + " ----> " + ex.StackTrace.ToString());
            }
        }

        public override DialogResult ShowSettingsDialog()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string SettingString
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override bool ValidateSettings()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void Start()
        {
            this.statusMessage = "";
            l.Write(MessageType.Information, "Auto Mail Alert Service Started");
            base.Start();
        }

        public override void Stop()
        {
            l.Write(MessageType.Information, "Auto Mail Alert Service Stopped");
            base.Stop();
        }
    }
}

namespace NewProtector.Services
{
    /// <summary>
    /// Same pattern as AutoMailElerts, restricted to alert 17. It has its own service number and
    /// interval column (n_EmailAlertIntervalCPTMLink) and no margin-breached handling.
    /// </summary>
    public class AutoMailAlertsCPTMLink : ProtectorService
    {
        public string HtmlTemplatePath
        {
            get { return sHtmlTemplatePath; }
            set { sHtmlTemplatePath = value; }
        }

        public string BanScripHtmlTemplatePath
        {
            get { return sBanScripHtmlTemplatePath; }
            set { sBanScripHtmlTemplatePath = value; }
        }
        private string sDisclaimer = string.Empty;
        private string sHtmlTemplatePath = string.Empty;
        private string sBanScripHtmlTemplatePath = string.Empty;
        /// <summary>
        /// Replaced on every Worker pass; MailWorker filters it through its DefaultView.
        /// </summary>
        private DataTable dtExchangeWiseAlert;
        private string connectionKeyName;
        private int userNo;
        private bool blSeparateBanScripTemplate;


        /// <summary>
        /// Starts like the other mail service: 60000 ms until the database interval is read,
        /// Stopped state, and service number 269.
        /// </summary>
        public AutoMailAlertsCPTMLink(string connectionKeyName, Form owner, ILogger logger, int interval, int userNo, bool blSeparateBanScripTemplate)
            : base("AutoEmailAlerts-CPTM Link", logger, owner)
        {
            this.interval = 60000;//One Minute
            this.connectionKeyName = connectionKeyName;
            this.serviceNo = 269;
            this.currentState = CurrentStateEnum.Stopped;
            this.userNo = userNo;
            this.blSeparateBanScripTemplate = blSeparateBanScripTemplate;
        }

        /// <summary>
        /// This Worker has no try/catch, so a database error here propagates to whatever calls
        /// Worker.
        /// </summary>
        protected override void Worker()
        {
            StoredProcedure storedProcedure = new StoredProcedure("sp_Alerts");
            storedProcedure.AddParameter("@Pn_AlertType", SqlDbType.TinyInt, System.DBNull.Value);
            storedProcedure.AddParameter("@Pb_IsEmailAlert", SqlDbType.Bit, true);
            storedProcedure.AddParameter("@Pn_UserNo", SqlDbType.Int, userNo);

            ProtectorConnection connection = new ProtectorConnection(connectionKeyName, false, true, l);
            DataSet dsAlertsConfig = connection.GetDataSet(storedProcedure);
            connection.Close();
            //If all ok dsAlertsConfig will have atleast 3 result sets
            //1. Alerts set up, 2. Exchange wise Alert recipient mail ids, 3. Email alert interval
            if (dsAlertsConfig != null && dsAlertsConfig.Tables.Count >= 3)
            {
                DataTable dtAlertsSetUp = dsAlertsConfig.Tables[0];
                dtExchangeWiseAlert = dsAlertsConfig.Tables[1];
                // Only alert 17 starts a thread; every other setup row is skipped.
                for (int i = 0; i < dtAlertsSetUp.Rows.Count; i++)
                {
                    int alertNo = Convert.ToInt16(dtAlertsSetUp.Rows[i]["AlertNo"]);

                    //17 - CP-TM Link Alert
                    if (alertNo == 17)
                    {
                        Thread mailThreadMTMAlert = new Thread(new ParameterizedThreadStart(MailWorker));
                        mailThreadMTMAlert.Name = "CP-TM link Alert";
                        mailThreadMTMAlert.IsBackground = false;
                        mailThreadMTMAlert.Start(alertNo);
                    }
                }

                // A thread started above may read the disclaimer either before or after this
                // assignment.
                if (dsAlertsConfig.Tables[2].Rows.Count > 0)
                {
                    interval = Convert.ToInt32(dsAlertsConfig.Tables[2].Rows[0]["n_EmailAlertIntervalCPTMLink"]);
                    sDisclaimer = dsAlertsConfig.Tables[2].Rows[0]["Disclaimer"].ToString();
                }
            }
        }

        /// <summary>
        /// Send Mail for a particular alert
        /// </summary>
        /// <param name="AlertNo"></param>
        /// <remarks>For e.g. Price alert (1) have to send email for NSE Cash, BSE Cash, NSE F&O, MCX F&O etc</remarks>
        private void MailWorker(object AlertNo)
        {
            try
            {
                int alertNo = Convert.ToInt16(AlertNo);
                // Setting RowFilter changes the view that Count and the indexer read, and the
                // filter stays set on the table's DefaultView after this method returns.
                dtExchangeWiseAlert.DefaultView.RowFilter = string.Format("AlertNo = {0}", alertNo);
                if (dtExchangeWiseAlert.DefaultView.Count > 0)
                {
                    // Example: two view rows for alert 17, with exchanges 1 and 2, give an array
                    // of length 2 and two sp_Alerts calls.
                    int[] Exchanges = new int[dtExchangeWiseAlert.DefaultView.Count];
                    for (int i = 0; i < Exchanges.Length; i++)
                    {
                        Exchanges[i] = Convert.ToInt16(dtExchangeWiseAlert.DefaultView[i]["Exchange"]);
                    }
                    StoredProcedure storedProcedure = new StoredProcedure("sp_Alerts");
                    storedProcedure.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, 0);//Set in the loop
                    storedProcedure.AddParameter("@Pn_AlertType", SqlDbType.TinyInt, alertNo);
                    storedProcedure.AddParameter("@Pb_IsEmailAlert", SqlDbType.Bit, true);
                    storedProcedure.AddParameter("@Pn_UserNo", SqlDbType.Int, userNo);
                    string sHtmlTemplate = string.Empty;
                    // Uses the ban-scrip template only for alert 4 with the flag set and the file
                    // present; otherwise the general template, or an empty string when that file
                    // is missing.
                    if (alertNo == 4 && blSeparateBanScripTemplate && sBanScripHtmlTemplatePath.Length > 0 && System.IO.File.Exists(sBanScripHtmlTemplatePath))
                    {
                        sHtmlTemplate = System.IO.File.ReadAllText(sBanScripHtmlTemplatePath);
                    }
                    else if (HtmlTemplatePath.Length > 0 && System.IO.File.Exists(HtmlTemplatePath))
                    {
                        sHtmlTemplate = System.IO.File.ReadAllText(HtmlTemplatePath);
                    }
                    for (int i = 0; i < Exchanges.Length; i++)
                    {
                        storedProcedure["@Pn_ExNo"] = Exchanges[i];//Set Exchange Number
                        // A new connection is created per exchange and closed after its one call.
                        ProtectorConnection connection = new ProtectorConnection(connectionKeyName, false, true, l);
                        DataSet dataSet = connection.GetDataSet(storedProcedure);
                        connection.Close();
                        if (dataSet != null && dataSet.Tables.Count > 0)//Result sets will only be returned based on output settings.
                        {
                            // A fresh EmailAlerts is built for each exchange that returned
                            // results; each gets the same template, flag and disclaimer.
                            EmailAlerts alerts = new EmailAlerts(alertNo);
                            alerts.HtmlTemplate = sHtmlTemplate;
                            alerts.SeparateBanScripTemplate = blSeparateBanScripTemplate;
                            alerts.Disclaimer = sDisclaimer;

                            if (alertNo == 11)
                            {
                                alerts.EmailAlertsBody(dataSet, "Broker Margin Email Alert");
                            }
                            else
                            {
                                alerts.EmailAlertsBody(dataSet, "");
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //We don't bother about this exception raised when Thread.Abort() is called.
            }
            catch (Exception ex)
            {
                l.Write(ex);
            }
        }

        public override DialogResult ShowSettingsDialog()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string SettingString
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override bool ValidateSettings()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void Start()
        {
            this.statusMessage = "";
            l.Write(MessageType.Information, "Auto Mail Alert Service Started");
            base.Start();
        }

        public override void Stop()
        {
            l.Write(MessageType.Information, "Auto Mail Alert Service Stopped");
            base.Stop();
        }
    }
}

namespace NewProtector.Services
{
    /// <summary>
    /// RMS service. For each exchange in the list loaded at construction, it runs sp_AutoRMS inside
    /// a transaction, exports pending trades when export metadata is present, then calls the
    /// procedure again in mode U before committing.
    /// </summary>
    public class AutoRMS : ProtectorService
    {
        /// <summary>
        /// Raised with a message when the export directory is missing, and with an empty string
        /// when it exists.
        /// </summary>
        public event RemarksHandler onExportPathNotFound;
        /// <summary>
        /// Shared by every Worker pass; Worker opens it and closes it again around each exchange.
        /// </summary>
        ProtectorConnection con;
        StoredProcedure spAutoRMS;
        DataTable dtExchangeList;
        DataSet dsRMS;
        /// <summary>
        /// Set just before each exchange's transaction and handed to the exporter.
        /// </summary>
        DateTime startTime;
        private string exportPath;

        public AutoRMS(string connectionKeyName, Form owner, ILogger logger, int interval)
            : base("Auto RMS", logger, owner)
        {
            this.interval = interval;
            this.con = new ProtectorConnection(connectionKeyName, true, true, logger);
            this.spAutoRMS = new StoredProcedure("sp_AutoRMS");
            this.serviceNo = 261;
            this.currentState = CurrentStateEnum.Stopped;
            this.dtExchangeList = con.GetDataTable(spAutoRMS);
            this.spAutoRMS.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, 0);//Set inside Worker()
        }

        protected override void Worker()
        {
            // Each exchange runs in its own transaction. If one throws, the exception leaves
            // Worker and the remaining exchanges are skipped for this pass.
            for (int i = 0; i < dtExchangeList.Rows.Count; i++)
            {
                spAutoRMS["@Pn_ExNo"] = Convert.ToInt16(dtExchangeList.Rows[i]["ExNo"]);
                // Mode is switched to U further down, so it must be reset to C at the start of
                // every iteration.
                spAutoRMS["@Ps_Mode"] = "C";
                startTime = DateTime.Now;
                try
                {
                    con.Open();
                    con.BeginTransaction("Tran_AutoRMS");
                    dsRMS = con.GetDataSet(spAutoRMS);
                    // When the first table is empty, nothing is exported or updated, but the
                    // transaction is still committed and the email step still runs.
                    if (dsRMS != null && dsRMS.Tables.Count > 0 && dsRMS.Tables[0].Rows.Count > 0)
                    {
                        int nIndex = 0;
                        // The export metadata sits in table 17 when system parameter 134 is true
                        // and in table 16 otherwise, when the result has that many tables.
                        if (dsRMS.Tables.Count > (Convert.ToBoolean(GlobalVariables.SystemParam[134]) ? 17 : 16))
                        {
                            if (Convert.ToBoolean(GlobalVariables.SystemParam[134]))
                            {
                                nIndex = 17;
                            }
                            else
                            {
                                nIndex = 16;
                            }
                            // Example: with parameter 134 false and 17 tables, index 16 is the
                            // last table, and its first row supplies ExportPath and Export
                            // BatchNo. With only 16 tables nothing is exported, but mode U still
                            // runs.
                            exportPath = dsRMS.Tables[nIndex].Rows[0]["ExportPath"].ToString();

                            // A missing directory switches this exchange's export to the
                            // application path; the field is read again from the database on the
                            // next iteration.
                            if (!Directory.Exists(exportPath))
                            {
                                k.Invoke(onExportPathNotFound, new object[] { this, "Export Path Not Found.Trades would be exported on application path." });
                                exportPath = GlobalVariables.Connection.ApplicationPath;
                            }
                            else
                            {
                                k.Invoke(onExportPathNotFound, new object[] { this, "" });
                            }
                            // The exporter receives the whole result set, the batch number, the
                            // chosen path, the start time and the exchange number.
                            ProtectorBase.GenericModules.ExportPendingTradesAndLog exportPendingTradesAndLog
                                = new ProtectorBase.GenericModules.ExportPendingTradesAndLog(dsRMS, Convert.ToInt32(dsRMS.Tables[nIndex].Rows[0]["Export BatchNo"]),
                                exportPath, startTime, Convert.ToInt16(dtExchangeList.Rows[i]["ExNo"]));
                            exportPendingTradesAndLog.Export();
                        }
                        // The U call runs inside the same transaction after the export, so a
                        // failure here reaches the catch below, which rolls back this exchange's
                        // transaction.
                        spAutoRMS["@Ps_Mode"] = "U";
                        con.ExecuteNonQuery(spAutoRMS);
                    }
                    con.CommitTransaction("Tran_AutoRMS");
                    //If ONLINE RMS is not in use, send emails to clients here
                    if (GlobalVariables.SystemParam[36].ToString() != "N")
                    {
                        // The mail step runs after the commit, so mails are built only once this
                        // exchange's changes are committed.
                        EmailAlerts alert = new EmailAlerts(0);
                        alert.AutoRMSEmailAlertsBody(dsRMS);
                    }
                }
                catch (Exception e)
                {
                    // Rollback is attempted only while the connection is still open; the exception
                    // is then rethrown.
                    if (con != null && con.SqlConnection.State != ConnectionState.Closed)
                    {
                        con.RollbackTransaction("Tran_AutoRMS");
                    }
                    throw e;
                }
                finally
                {
                    // Closing here leaves the connection closed, ready for the next iteration's
                    // Open call.
                    if (con != null && con.SqlConnection.State != ConnectionState.Closed)
                    {
                        con.Close();
                    }
                }
            }
        }

        public override void Start()
        {
            this.statusMessage = "";
            l.Write(MessageType.Information, "Auto RMS Service Started");
            base.Start();
        }

        public override void Stop()
        {
            l.Write(MessageType.Information, "Auto RMS Service Stopped");
            base.Stop();
        }

        public override DialogResult ShowSettingsDialog()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string SettingString
        {
            get { return string.Empty; }
        }

        public override bool ValidateSettings()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}

namespace NewProtector.Services
{
    public class AutoRMSOnline : ProtectorService
    {
        public event RemarksHandler onExportPathNotFound;
        ProtectorConnection con;
        StoredProcedure spAutoRMS;
        /// <summary>
        /// Holds the selected rows rather than a whole table; an empty array makes every Worker
        /// pass do nothing.
        /// </summary>
        DataRow[] dtExchangeList;
        DataSet dsRMS;
        DateTime startTime;
        private string exportPath;

        public AutoRMSOnline(string connectionKeyName, Form owner, ILogger logger, int interval)
            : base("Auto RMS Online", logger, owner)
        {
            this.interval = interval;
            this.con = new ProtectorConnection(connectionKeyName, true, true, logger);
            this.spAutoRMS = new StoredProcedure("sp_AutoRMS");
            this.serviceNo = 270;
            this.currentState = CurrentStateEnum.Stopped;
            DataTable dt = con.GetDataTable(spAutoRMS);
            // The unfiltered list call runs before @Pn_ExNo is added, as in AutoRMS; only rows
            // with exchange number 2 are kept.
            this.dtExchangeList = dt.Select("ExNo = 2");
            this.spAutoRMS.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, 0);//Set inside Worker()
        }

        protected override void Worker()
        {
            for (int i = 0; i < dtExchangeList.Length; i++)
            {
                spAutoRMS["@Pn_ExNo"] = Convert.ToInt16(dtExchangeList[i]["ExNo"]);
                spAutoRMS["@Ps_Mode"] = "C";
                // CallingFrom is set on every iteration together with the mode, so the U call
                // below also carries ONLINE.
                spAutoRMS["@Ps_CallingFrom"] = "ONLINE";
                startTime = DateTime.Now;
                try
                {
                    con.Open();
                    con.BeginTransaction("Tran_AutoRMS");
                    dsRMS = con.GetDataSet(spAutoRMS);
                    if (dsRMS != null && dsRMS.Tables.Count > 0 && dsRMS.Tables[0].Rows.Count > 0)
                    {
                        int nIndex = 0;
                        // The index choice follows AutoRMS: more than 17 tables with parameter 134
                        // true selects table 17, more than 16 with it false selects table 16.
                        if (dsRMS.Tables.Count > (Convert.ToBoolean(GlobalVariables.SystemParam[134]) ? 17 : 16))
                        {
                            if (Convert.ToBoolean(GlobalVariables.SystemParam[134]))
                            {
                                nIndex = 17;
                            }
                            else
                            {
                                nIndex = 16;
                            }
                            // The path is used as read, without the directory check that AutoRMS
                            // makes.
                            exportPath = dsRMS.Tables[nIndex].Rows[0]["ExportPath"].ToString();
                            ProtectorBase.GenericModules.ExportPendingTradesAndLog exportPendingTradesAndLog
                                = new ProtectorBase.GenericModules.ExportPendingTradesAndLog(dsRMS, Convert.ToInt32(dsRMS.Tables[nIndex].Rows[0]["Export BatchNo"]),
                                exportPath, startTime, Convert.ToInt16(dtExchangeList[i]["ExNo"]));
                            // ExportOnline replaces Export; the rest of the flow matches AutoRMS.
                            exportPendingTradesAndLog.ExportOnline();
                        } 
                        spAutoRMS["@Ps_Mode"] = "U";
                        con.ExecuteNonQuery(spAutoRMS);
                    }
                    // Commits this exchange's C and U calls together before the optional email
                    // step.
                    con.CommitTransaction("Tran_AutoRMS");
                    //If ONLINE RMS is not in use, send emails to clients here
                    if (GlobalVariables.SystemParam[36].ToString() != "N")
                    {
                        EmailAlerts alert = new EmailAlerts(0);
                        alert.AutoRMSEmailAlertsBody(dsRMS);
                    }
                }
                catch (Exception e)
                {
                    // As in AutoRMS, rollback happens only on an open connection, and the rethrow
                    // stops the remaining exchanges for this pass.
                    if (con != null && con.SqlConnection.State != ConnectionState.Closed)
                    {
                        con.RollbackTransaction("Tran_AutoRMS");
                    }
                    throw e;
                }
                finally
                {
                    if (con != null && con.SqlConnection.State != ConnectionState.Closed)
                    {
                        con.Close();
                    }
                }
            }
        }

        public override void Start()
        {
            this.statusMessage = "";
            l.Write(MessageType.Information, "Auto RMS Service Started");
            base.Start();
        }

        public override void Stop()
        {
            l.Write(MessageType.Information, "Auto RMS Service Stopped");
            base.Stop();
        }

        public override DialogResult ShowSettingsDialog()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string SettingString
        {
            get { return string.Empty; }
        }

        public override bool ValidateSettings()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
