using System;
using System.Linq;
using System.Data;
using System.Diagnostics;
using MATCH.SMS;
using BraneLix;
using MATCH.ELVALIX;
using System.Configuration;
namespace NewProtector.Services
{
    /// <summary>
    /// The template list, the sender and the connection are all built in the constructor and kept
    /// for the life of the instance, so templates added to the database later are seen only by a
    /// new AutoSMS.
    /// </summary>
    public class AutoSMS : ProtectorService
    {

        #region private declarations

        /// <summary>
        /// Shared by the constructor, Worker, SMSHistory and GetQueueConfigDetail; Worker and
        /// SMSHistory open and close it around each call.
        /// </summary>
        ProtectorConnection con;
        StoredProcedure spSMSTemplate;
        /// <summary>
        /// Filled only in the constructor; every row must carry n_TemplateId, which Worker reads
        /// both as text (to find template 9) and as an int.
        /// </summary>
        DataTable dtSMSTemplateList;
        /// <summary>
        /// Rebuilt for every template in Worker, so the date part of the file name follows the day
        /// of the run rather than the day of construction.
        /// </summary>
        string sSMSLogPath = string.Empty;
        /// <summary>
        /// Stays null when reading or initialising the gateway settings fails, because that catch
        /// only logs the exception.
        /// </summary>
        MATCH.SMS.SMSSender smsSender;
        int iUserNo;
        
        #endregion

        /// <summary>
        /// Runs in a fixed order: log folder, gateway settings, then template list. The template
        /// read sits outside the try, so a failure there escapes the constructor, while a settings
        /// failure only leaves smsSender null.
        /// </summary>
        public AutoSMS(string connectionKeyName, System.Windows.Forms.Form owner, ILogger logger, int interval, int iUserNo)
            : base("Auto SMS", logger, owner)
        {
            this.interval = interval;
            con = new ProtectorConnection(connectionKeyName, true, true, logger);
            spSMSTemplate = new StoredProcedure("sp_SendSMS");
            this.iUserNo = iUserNo;
            serviceNo = MATCH.ELVALIX.Service.AutoSMS;
            currentState = CurrentStateEnum.Stopped;
            // The folder is created next if it is missing, so that later writes to this path have
            // somewhere to go.
            sSMSLogPath = System.Windows.Forms.Application.StartupPath + "\\SMSLog\\NewProtectorSMS" +
                       System.DateTime.Now.ToString("yyyyMMdd") + ".txt";

            if (!System.IO.Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\SMSLog"))
            {
                System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\SMSLog");
            }

            try
            {
                spSMSTemplate["@Ps_Mode"] = "I";
                DataTable dtTempSMSSettings = con.GetDataTable(spSMSTemplate);
                string sSMSGatewayClassName = dtTempSMSSettings.Rows[0]["s_SMSGatewayClassName"].ToString();
                string sSMSGatewayClassAssembly = dtTempSMSSettings.Rows[0]["s_SMSGatewayClassAssembly"].ToString();
                string sSMSGatewayUser = dtTempSMSSettings.Rows[0]["s_SMSGatewayUser"].ToString();
                string sSMSGatewayPwd = dtTempSMSSettings.Rows[0]["s_SMSGatewayPwd"].ToString();
                // A stored password exactly 100 characters long is treated as encrypted and
                // decrypted; any other length is passed to the gateway as it is.
                if (dtTempSMSSettings.Rows[0]["s_SMSGatewayPwd"].ToString().Length == 100)
                {
                    sSMSGatewayPwd = Cryptography.Decrypt(dtTempSMSSettings.Rows[0]["s_SMSGatewayPwd"].ToString());
                }
                string sSMSSenderName = dtTempSMSSettings.Rows[0]["s_SMSSenderName"].ToString();
                string sSMSProvider = dtTempSMSSettings.Rows[0]["s_SMSProvider"].ToString();
                string sUrlEncoding = dtTempSMSSettings.Rows[0]["s_UrlEncoding"].ToString();

                //create object of the class for SMS
                smsSender = new MATCH.SMS.SMSSender(sSMSGatewayClassName, sSMSGatewayClassAssembly);
                // The five settings read above go to the gateway in this order: user, password,
                // sender name, provider, URL encoding.
                smsSender.Gateway.Init(sSMSGatewayUser, sSMSGatewayPwd, sSMSSenderName, sSMSProvider,sUrlEncoding);
            }
            catch (Exception ex)
            {
                // l is the logger held by the base class.
                l.Write(ex);
            }

            // The instance is replaced, so the parameters set for sp_SendSMS above are not carried
            // over to sp_SMSTemplate.
            spSMSTemplate = new StoredProcedure("sp_SMSTemplate");
            // Mode R with template id 0 is what the cached list is read with; the rows that come
            // back drive every Worker run.
            spSMSTemplate.AddParameter("@Ps_Mode", SqlDbType.VarChar, "R");
            spSMSTemplate.AddParameter("@Pn_TemplateId", SqlDbType.Int, 0);
            dtSMSTemplateList = con.GetDataTable(spSMSTemplate);
            
        }

        /// <summary>
        /// The whole body is one try, so an exception in any template ends the rest of this run; it
        /// is logged as an error and the next run starts over from the first template.
        /// </summary>
        protected override void Worker()
        {
            try
            {
                // A missing setting converts to 0, so the check below stops every run. Example:
                // limit 500 with count 500 stops; count 499 goes on to the templates.
                int MAXNOOFMSGFORAUTO = Convert.ToInt32(ConfigurationManager.AppSettings["MaxNoOfMessageForAuto"]);
                int nSMSCount;
                StoredProcedure spSMSCount = new StoredProcedure("sp_GetInlineQueryData");
                spSMSCount["@Ps_Filter"] = "GetSMSHistory";

                con.Open();
                // Only the first table of the result is used; its row 0 must hold a column named
                // count.
                DataTable dtSMSCount = con.GetDataSet(spSMSCount).Tables[0];
                con.Close();

                // No row means nothing counted yet, so the count is taken as 0.
                if (dtSMSCount.Rows.Count == 0)
                {
                    nSMSCount = 0;
                }
                else
                {
                    // The direct cast needs the count column to come back as an int; any other
                    // type throws and is caught at the end of Worker.
                    nSMSCount = (int)dtSMSCount.Rows[0]["count"];
                }
                if (MAXNOOFMSGFORAUTO <= nSMSCount)
                {
                    l.Write(MessageType.Information, "SMS|Limit|Your Daily SMS Quota has been Completed.");
                    return;
                }
                // Declared outside the loop, so once one template sets it to Y it stays Y for
                // every later template in the same run; it starts again at N on the next run.
                string strSendSMSByeBuzz = "N";
                // Stays 0 until template 9 is met in the list. The value is also passed to SendSMS
                // for the other templates, so templates after 9 in the same run receive 9 here.
                int nConsMsgTId = 0;
                
                for (int i = 0; i < dtSMSTemplateList.Rows.Count; i++)
                {

                    //Consolidated Messages 
                    if (dtSMSTemplateList.Rows[i]["n_TemplateId"].ToString() == "9")
                    {
                        // Template 9 is the consolidated message; it alone goes through the
                        // history wait and the start and end time checks below.
                        nConsMsgTId = (int)dtSMSTemplateList.Rows[i]["n_TemplateId"];

                        StoredProcedure spPref = new StoredProcedure("sp_GetInlineQueryData");
                        spPref["@Ps_Filter"] = "GetPreferenceData";

                        con.Open();
                        // Row 0 must hold n_SMSInterval, CurrentTime, d_StartTime and d_EndTime;
                        // an empty preference result throws and ends the run.
                        DataTable dtPref = con.GetDataSet(spPref).Tables[0];
                        con.Close();

                        StoredProcedure spHistory = new StoredProcedure("sp_GetInlineQueryData");
                        spHistory["@Ps_Filter"] = "GetSMSHistoryDummy";

                        con.Open();
                        // Row 0 of this result gives the time of the last history entry through
                        // its date column.
                        DataTable dtHistory = con.GetDataSet(spHistory).Tables[0];
                        con.Close();

                        // With no history row there is no wait, and the template goes straight to
                        // the start and end time check.
                        if (dtHistory.Rows.Count > 0)
                        {
                            // The wait is the preference interval plus the
                            // WaitTimeForConsolidatedSMS setting. Example: last history 10:00,
                            // interval 15, wait 5 gives 10:20; a CurrentTime of 10:10 skips the
                            // template, 10:25 goes on.
                            int config_Time = Convert.ToInt32(dtPref.Rows[0]["n_SMSInterval"]);
                            int WaitTimeForConsolidatedSMS = Convert.ToInt32(ConfigurationManager.AppSettings["WaitTimeForConsolidatedSMS"]);
                            DateTime last_history_time = Convert.ToDateTime(dtHistory.Rows[0]["date"]);
                            last_history_time = last_history_time.AddMinutes(config_Time);
                            last_history_time = last_history_time.AddMinutes(WaitTimeForConsolidatedSMS);

                            // CurrentTime comes from the preference query, not from the local
                            // clock, so both sides of the comparison use the database's time.
                            if (Convert.ToDateTime(dtPref.Rows[0]["CurrentTime"]) < last_history_time)
                            {
                                l.Write(MessageType.Information, "System|Time|System current time is less than SMS History Wait time. Hence SMS will not be sent. Current Time " + Convert.ToDateTime(dtPref.Rows[0]["CurrentTime"]).ToString("dd-MM-yyyy HH:mm:ss") + " and SMS History Wait Time " + last_history_time);
                                // Only this template is skipped until the wait has passed; the
                                // remaining templates in the list are still processed.
                                continue;
                            }
                        }

                        // Consolidated sends log to their own _CT_ daily file; the else branch
                        // below puts the path back to the normal file for the other templates.
                        sSMSLogPath = System.Windows.Forms.Application.StartupPath + "\\SMSLog\\NewProtectorSMS_CT_" +
                       System.DateTime.Now.ToString("yyyyMMdd") + ".txt";

                        if (!System.IO.Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\SMSLog"))
                        {
                            System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\SMSLog");
                        }

                        // Both comparisons are strict, so a CurrentTime exactly at d_StartTime or
                        // exactly at d_EndTime falls into the else branch and nothing is sent.
                        if (Convert.ToDateTime(dtPref.Rows[0]["CurrentTime"]) > Convert.ToDateTime(dtPref.Rows[0]["d_StartTime"]) && Convert.ToDateTime(dtPref.Rows[0]["CurrentTime"]) < Convert.ToDateTime(dtPref.Rows[0]["d_EndTime"]))
                        {
                            l.Write(MessageType.Information, "SMS|EXEC|Calling for " + nConsMsgTId);
                            StoredProcedure spSendCTSMS = new StoredProcedure("sp_SendSMS");
                            // The template id is passed as its raw cell value; with @Pb_AutoSMS
                            // true the procedure returns the rows to send in table 0.
                            spSendCTSMS["@Pn_MessageType"] = dtSMSTemplateList.Rows[i]["n_TemplateId"];
                            spSendCTSMS["@Pn_UserNo"] = iUserNo;
                            spSendCTSMS["@Pb_AutoSMS"] = true;

                            con.Open();
                            DataSet dsSendCTSMS = con.GetDataSet(spSendCTSMS);
                            DataTable dt = dsSendCTSMS.Tables[0];
                            con.Close();

                            if (dt != null)
                            {
                                // The view has no filter or sort, so ToTable below returns a copy
                                // of every row and column of dt.
                                DataView dv = new DataView(dt);

                                if (dt.Rows.Count > 0)
                                {
                                    // Send mode is Y only when the system parameter exists and is
                                    // true; a missing key leaves the current value unchanged.
                                    if (GlobalVariables.SystemParam.ContainsKey(SystemParameters.SendSMSByeBuzz))
                                    {
                                        if ((bool)GlobalVariables.SystemParam[SystemParameters.SendSMSByeBuzz])
                                        {
                                            strSendSMSByeBuzz = "Y";
                                        }
                                    }
                                    l.Write(MessageType.Information, "SMS|Param|SendSMSByeBuzz is sysparam value is " + strSendSMSByeBuzz);
                                    if (strSendSMSByeBuzz == "Y")
                                    {

                                        string
                                        strMobileNoColName = "Mobile Number";
                                        string strStatusColName = "Status";
                                        string strMessageColName = "Message";
                                        string sSMSLogPath1 = sSMSLogPath;
                                        DataTable dtQCD_new = new DataTable();
                                        DataTable dtSCD_new = new System.Data.DataTable();

                                        // Queue settings come from GetQueueConfigDetail, and the
                                        // second result set of the send call is also needed, so
                                        // sp_SendSMS must return at least two tables on this path.
                                        dtQCD_new = GetQueueConfigDetail(1001);
                                        dtSCD_new = dsSendCTSMS.Tables[1];

                                        smsSender.SendSMSByeBuzz(dt, strMobileNoColName, strStatusColName, strMessageColName, dtQCD_new, dtSCD_new, sSMSLogPath1);
                                        // History is written for every row with a usable mobile
                                        // number, whatever status the send reports for that row.
                                        SMSHistory(int.Parse(dtSMSTemplateList.Rows[i]["n_TemplateId"].ToString()), dt);

                                    }
                                    else
                                    {
                                        // Only rows copied into this table are sent; the log line
                                        // counts them first.
                                        DataTable dtByDistinctSelectedMessage = dv.ToTable();
                                        if (dtByDistinctSelectedMessage.Rows.Count > 0)
                                        {
                                            l.Write(MessageType.Information, "SMS|Count|Total No. of SMS to be sent are " + dtByDistinctSelectedMessage.Rows.Count.ToString());
                                            smsSender.SendSMS(dtByDistinctSelectedMessage, "Mobile Number", "Message", "Status", sSMSLogPath, nConsMsgTId);
                                        }
                                        // Called even when the copy is empty; SMSHistory then
                                        // loops over no rows.
                                        SMSHistory(int.Parse(dtSMSTemplateList.Rows[i]["n_TemplateId"].ToString()), dtByDistinctSelectedMessage);
                                    }
                                }
                                else
                                {
                                    // An empty send result is only logged; no history is written
                                    // for it.
                                    l.Write(MessageType.Information, "SMS|NotFound|SMS Records not found to send");
                                }
                            }

                        }
                        else
                        {
                            // Reached whenever CurrentTime is not strictly between d_StartTime and
                            // d_EndTime.
                            l.Write(MessageType.Information, "SMS|Time|Current Time is less than SMS Service Start Time defined in Preference Settings. Current Time " + Convert.ToDateTime(dtPref.Rows[0]["CurrentTime"]).ToString() + " SMS Service Start Time " + Convert.ToDateTime(dtPref.Rows[0]["d_StartTime"]).ToString() + " SMS Service End Time " + Convert.ToDateTime(dtPref.Rows[0]["d_EndTime"]).ToString());
                        }

                    }
                    else
                    {
                        //Capital Available Messages
                        sSMSLogPath = System.Windows.Forms.Application.StartupPath + "\\SMSLog\\NewProtectorSMS" +
                        System.DateTime.Now.ToString("yyyyMMdd") + ".txt";

                        // Templates other than 9 have no time window or history wait, so they are
                        // requested on every run that passes the count limit.
                        if (!System.IO.Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\SMSLog"))
                        {
                            System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\SMSLog");
                        }

                        // Built new for each template so that parameters from earlier templates
                        // are not carried over.
                        StoredProcedure spSendSMS = new StoredProcedure("sp_SendSMS");
                        spSendSMS["@Pn_MessageType"] = dtSMSTemplateList.Rows[i]["n_TemplateId"];
                        spSendSMS["@Pn_UserNo"] = iUserNo;
                        spSendSMS["@Pb_AutoSMS"] = true;

                        con.Open();
                        DataSet dsSendSMS = con.GetDataSet(spSendSMS);
                        DataTable dt1 = dsSendSMS.Tables[0];
                        con.Close();

                        // Handling here matches the template 9 branch, but an empty result is not
                        // logged.
                        if (dt1 != null)
                        {
                            DataView dv = new DataView(dt1);

                            if (dt1.Rows.Count > 0)
                            {
                                if (GlobalVariables.SystemParam.ContainsKey(SystemParameters.SendSMSByeBuzz))
                                {
                                    if ((bool)GlobalVariables.SystemParam[SystemParameters.SendSMSByeBuzz])
                                    {
                                        strSendSMSByeBuzz = "Y";
                                    }
                                }
                                l.Write(MessageType.Information, "SMS|Param|SendSMSByeBuzz is sysparam value is " + strSendSMSByeBuzz);
                                if (strSendSMSByeBuzz == "Y")
                                {
                                    string
                                    strMobileNoColName = "Mobile Number";
                                    string strStatusColName = "Status";
                                    string strMessageColName = "Message";
                                    string sSMSLogPath1 = sSMSLogPath;
                                    DataTable dtQCD_new = new DataTable();
                                    DataTable dtSCD_new = new System.Data.DataTable();

                                    dtQCD_new = GetQueueConfigDetail(1001);
                                    // Same rule as the consolidated path: the send call must
                                    // return a second table for SendSMSByeBuzz.
                                    dtSCD_new = dsSendSMS.Tables[1];

                                    smsSender.SendSMSByeBuzz(dt1, strMobileNoColName, strStatusColName, strMessageColName, dtQCD_new, dtSCD_new, sSMSLogPath1);
                                    SMSHistory(int.Parse(dtSMSTemplateList.Rows[i]["n_TemplateId"].ToString()), dt1);

                                }
                                else
                                {
                                    DataTable dtByDistinctSelectedMessage = dv.ToTable();
                                    if (dtByDistinctSelectedMessage.Rows.Count > 0)
                                    {
                                        // Passes nConsMsgTId, which is 0 unless template 9 came
                                        // earlier in the list during this run.
                                        smsSender.SendSMS(dtByDistinctSelectedMessage, "Mobile Number", "Message", "Status", sSMSLogPath, nConsMsgTId);
                                    }
                                    SMSHistory(int.Parse(dtSMSTemplateList.Rows[i]["n_TemplateId"].ToString()), dtByDistinctSelectedMessage);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Message and stack trace are written as one line, joined by the pipe character.
                l.Write(MessageType.Error, "System|Error|" + ex.Message.ToString() + "|" + ex.StackTrace.ToString());
            }


        }

        /// <summary>
        /// Rows must carry Client Code, Mobile Number, Message and s_Exchange columns; the four
        /// compare columns are optional. An exception stops the remaining rows and is only logged,
        /// so rows after it get no history.
        /// </summary>
        public void SMSHistory(int nTemplateID, DataTable dt)
        {
            try
            {
                for (int k = 0; k < dt.Rows.Count; k++)
                {
                    #region " SMSHistory"


                    // Empty or "0" mobile numbers are skipped; a DBNull cell turns into an empty
                    // string and is skipped too.
                    if (!string.IsNullOrEmpty(dt.Rows[k]["Mobile Number"].ToString()) && !(dt.Rows[k]["Mobile Number"].ToString() == "0"))
                    {
                        // The connection is opened and closed again for each row that is written.
                        con.Open();
                        StoredProcedure spSmsHistory = new StoredProcedure("sp_SMSHistory");
                        spSmsHistory["@Pn_MessageType"] = nTemplateID;
                        spSmsHistory["@Ps_ClientCode"] = dt.Rows[k]["Client Code"].ToString();
                        spSmsHistory["@Ps_Mobile"] = dt.Rows[k]["Mobile Number"].ToString();
                        spSmsHistory["@Ps_Message"] = dt.Rows[k]["Message"].ToString();
                        spSmsHistory["@Ps_Exchange"] = dt.Rows[k]["s_Exchange"].ToString();

                        // Each optional parameter is set only when its column exists, so one
                        // procedure call serves templates whose results have different columns.
                        if (dt.Columns.Contains("n_ValueToCompare1"))
                        {
                            spSmsHistory["@Pn_ValueToCompare1"] = dt.Rows[k]["n_ValueToCompare1"].ToString();
                        }
                        if (dt.Columns.Contains("n_ValueToCompare2"))
                        {
                            spSmsHistory["@Pn_ValueToCompare2"] = dt.Rows[k]["n_ValueToCompare2"].ToString();
                        }
                        if (dt.Columns.Contains("s_ValueToCompare1"))
                        {
                            spSmsHistory["@Ps_ValueToCompare1"] = dt.Rows[k]["s_ValueToCompare1"].ToString();
                        }
                        if (dt.Columns.Contains("s_ValueToCompare2"))
                        {
                            spSmsHistory["@Ps_ValueToCompare2"] = dt.Rows[k]["s_ValueToCompare2"].ToString();
                        }

                        con.ExecuteNonQuery(spSmsHistory);
                        con.Close();


                    }
                    #endregion
                }
            }
            catch (System.Exception exp)
            {
                l.Write(MessageType.Error, "System|Error|AutoSMS.cs : SMSHistory() " + exp.Message.ToString());
            }

        }


        public override void Start()
        {
            // The status text is cleared before the base class starts the service.
            statusMessage = "";
            l.Write(MessageType.Information, "SMS|Start|Auto SMS Service Started");
            base.Start();
        }

        public override void Stop()
        {
            l.Write(MessageType.Information, "SMS|Stop|Auto SMS Service Stopped");
            base.Stop();
        }
        public override System.Windows.Forms.DialogResult ShowSettingsDialog()
        {

            // Calling this always throws, because this service has no settings dialog.
            throw new System.Exception("The method or operation is not implemented.");
        }

        public override string SettingString
        {
            // The service exposes no setting text, so an empty string is returned.
            get { return string.Empty; }
        }

        public override bool ValidateSettings()
        {
            // Calling this always throws in the same way as ShowSettingsDialog.
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Get the Details of ODIN MSMQ Messages
        /// </summary>
        internal DataTable GetQueueConfigDetail(int n_QFor)
        {
            // Returned only on success; any failure is rethrown below, so callers never get this
            // empty table back.
            DataTable dtQCD = new DataTable();
            try
            {
                StoredProcedure spQueCongDetail = new StoredProcedure("sp_QueueConfigDetail");
                // The queue kind is picked by the caller; Worker passes 1001 on both
                // SendSMSByeBuzz paths.
                spQueCongDetail["@Pn_QFor"] = n_QFor;
                con.Open();
                dtQCD = con.GetDataTable(spQueCongDetail);


            }
            catch (System.Exception ex)
            {
                // Only the message is carried into the new exception; in Worker it lands in the
                // outer catch and ends that run.
                throw new System.Exception(ex.Message);
            }
            return dtQCD;


        }

    }

}
