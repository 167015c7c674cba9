/*
 * Runs a periodic margin computation for one exchange and, alongside it, polls for new SPAN files
 * to download and import. The constructor loads the exchange's settings through sp_DoComputation
 * in mode "I", and Start builds the mode "C" command that the base service's Worker runs on each
 * tick. When enough minutes have passed since the last check, Worker expands date patterns in the
 * configured file names, downloads each file that differs from the last recorded one, unzips it,
 * passes it to an importer chosen by exchange number, and records its name. The importers'
 * completion and error handlers delete the temporary file and raise AutoSPANUploadActivity, and
 * the completion handler also advances the last imported name.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using MATCH;
using MATCH.Network;
using MATCH.Compression;
using System.Windows.Forms;

namespace NewProtector.Services
{
    /// <summary>
    /// Provides SPAN margin computation service.
    /// </summary>
    public class ComputationService : ProtectorService
    {
        /// <summary>
        /// Name of the file most recently handed to an importer; the import handlers read it to
        /// report the file and, on success, copy it into lastSpanFileName.
        /// </summary>
        private string newSpanFileName;
        /// <summary>
        /// Temporary path of the current download, or of its decompressed content; the import
        /// handlers use it to delete the file afterwards.
        /// </summary>
        private string dowloadedfilePath;
        /// <summary>
        /// Exchange number
        /// </summary>
        private int exchangeNo;
        /// <summary>
        /// Connection object
        /// </summary>
        private ProtectorConnection con;
        /// <summary>
        /// Stored procedure for SPAN computation
        /// </summary>
        private StoredProcedure 
            sp_DoComputation;

        /// <summary>
        /// Whether to do position limit computation with this computation
        /// </summary>
        private bool doPositionLimitComp;
        /// <summary>
        /// Import file type used when decompressing and importing SPAN files
        /// </summary>
        private string importFileType = "SPANFILES";
        /// <summary>
        /// Created the object
        /// </summary>
        /// <param name="exchangeNo">Exchange number for which span computation is to be done</param>
        /// <param name="connectionKeyName">Connection name</param>
        /// <param name="owner">Owner form</param>
        /// <param name="logger">Logger object</param>
        /// <param name="interval">Interval</param>
        public ComputationService(int exchangeNo,string connectionKeyName, Form owner, ILogger logger ,int interval)
            : base("SPAN Computation", logger, owner)
        {
            // A failure while loading settings is only logged, so description, service number,
            // host name and state keep their defaults.
            try
            {
                // The interval is counted in minutes. With the check time set to now, the first
                // download check happens on the first Worker tick at least one minute after
                // construction.
                autoDownloadInterval = 1;
                lastDownFileCheckedAt = DateTime.Now;
                this.interval = interval;

                l = logger;
                this.exchangeNo = exchangeNo;
                k = owner;

                // This connection is kept for the life of the service; Worker, the importers and
                // the file-name update all go through it.
                con = new ProtectorConnection(connectionKeyName,false, true, logger);

                // Mode "I" returns the exchange's settings row. The command is disposed at once
                // because this is its only use.
                StoredProcedure sp = new StoredProcedure("sp_DoComputation");
                sp.AddParameter("@Ps_Mode", SqlDbType.Char, "I");
                sp.AddParameter("@Pn_ExchangeNo", SqlDbType.TinyInt, this.exchangeNo);
                DataTable X=con.GetDataTable(sp);
                sp.Dispose();
                sp = null;

                // Only exactly one row is accepted; zero or several rows leave the settings fields
                // unset.
                if(X.Rows.Count==1){
                    description=X.Rows[0]["s_Title"].ToString();
                    doPositionLimitComp = Convert.ToBoolean(X.Rows[0]["b_CompPositionLimit"]);

                    lastSpanFileName = X.Rows[0]["s_LastSPANFile"].ToString(); 
                    if (! string.IsNullOrEmpty(lastSpanFileName))
                    {
                        // Only the bare file name is kept, so later case-insensitive comparisons
                        // with downloaded names, which are also bare names, match like with like.
                        lastSpanFileName = Path.GetFileName(lastSpanFileName);
                    }

                    lastSpanFileUploadedAt = X.Rows[0]["d_LastSPANFileUploadedAt"].ToString();

                    // Convert.ToInt32 throws on a DBNull value, which ends loading in the catch
                    // below.
                    serviceNo = Convert.ToInt32(X.Rows[0]["n_MarginCompServiceNo"]);
                    HostName = X.Rows[0]["s_HostName"].ToString();
                }

                // Reached only when loading raised no exception.
                currentState = CurrentStateEnum.Stopped;
            }
            catch (Exception ex)
            {
                l.Write(ex);
            }
        }

        #region --Start--

        /// <summary>
        /// Start the span computation
        /// </summary>
        public override void Start()
        {
            // The command is built once here and reused by every Worker tick, so Start must run
            // before Worker. The position limit flag is fixed as 1 or 0 at this point.
            sp_DoComputation = new StoredProcedure("sp_DoComputation");
            sp_DoComputation.AddParameter("@Ps_Mode", SqlDbType.Char, "C");
            sp_DoComputation.AddParameter("@Pn_ExchangeNo", SqlDbType.TinyInt, exchangeNo);
            sp_DoComputation.AddParameter("@Pb_CompPositionLimit", SqlDbType.Bit, doPositionLimitComp ? 1 : 0);

            statusMessage = "";
            l.Write(MessageType.Information, "Margin computation started for exchange #" + exchangeNo.ToString());
            
            base.Start();
        }

        #endregion

        #region --AutoSPANUploadActivity event--
        /// <summary>
        /// Raised through onAutoSPANUploadActivity after each import completes or fails, with the
        /// file name, a message and a success flag.
        /// </summary>
        public event AutoSPANUploadActivityHandler AutoSPANUploadActivity;        
        #endregion

        /// <summary>
        /// Passed to every WebDownload that Worker creates; it stays null until set.
        /// </summary>
        WebProxy proxy;
        /// <summary>
        /// HTTP proxy
        /// </summary>
        public WebProxy Proxy
        {
            get { return this.proxy; }
            set { this.proxy = value; }
        }
        /// <summary>
        /// This method will be executed continously as per the interval given.
        /// It performns various actions related to SPAN margin computation.
        /// </summary>
        protected override void Worker()
        {
            try
            {
                // One call both runs the computation and returns the tables used below. Table 0
                // holds the last file and the download URL, table 1 holds one file-name pattern
                // per row, and table 2 holds the FTP login used for exchange 6.
                DataSet dsSPANManager = this.con.GetDataSet(this.sp_DoComputation);

                //-- Auto SPAN File Downloading and Uploading...
                TimeSpan timeDiff = DateTime.Now.Subtract(this.lastDownFileCheckedAt);
                // The download check runs only when the interval has elapsed, at least two tables
                // came back, and table 0 has a row.
                if (timeDiff.TotalMinutes >= this.autoDownloadInterval && dsSPANManager != null && dsSPANManager.Tables.Count >= 2
                    && dsSPANManager.Tables[0].Rows.Count > 0)
                {
                    // The check time is reset before any download, so a failing download is not
                    // retried until the next interval.
                    this.lastDownFileCheckedAt = System.DateTime.Now;

                    string sLastSpanFile = dsSPANManager.Tables[0].Rows[0]["s_LastSpanFile"].ToString();
                    if (string.IsNullOrEmpty(sLastSpanFile) && string.Compare(this.lastSpanFileName, sLastSpanFile, true) == 0)
                    {
                        this.onAutoSPANUploadActivity(sLastSpanFile, "", true);
                    }

                    //-- Last Download URL Path and File Name 
                    string domain = dsSPANManager.Tables[0].Rows[0]["s_DownloadUrl"].ToString();
                    string sLastFileDownloaded = dsSPANManager.Tables[0].Rows[0]["s_LastAutoDownloadedFileName"].ToString();

                    //-- DownLoad URL Code
                    domain = domain.Replace('\\', '/');
                    int i = domain.LastIndexOf('/');
                    if (i > 0) domain = domain.Substring(0, i + 1);
                    domain = domain.TrimEnd(new char[] { '/', '\\' });

                    //--Object Builiding
                    WebDownload downloader = new WebDownload(string.Empty, string.Empty, string.Empty, this.proxy);

                    for (int iFileCount = 0; iFileCount < dsSPANManager.Tables[1].Rows.Count; iFileCount++)
                    {
                        // Any literal "yyyyMMdd" in the pattern becomes today's date in that form.
                        string sFileNameWithDateExpr = dsSPANManager.Tables[1].Rows[iFileCount]["s_DownloadFileName"].ToString();

                        //--Make the DownLoad File Name by replacing Datetime Variables: "yyyyMMdd" and "<date format>"
                        string sDwonloadTargetFile = sFileNameWithDateExpr.Replace("yyyyMMdd", System.DateTime.Today.Date.ToString("yyyyMMdd"));

                        //--If Local Downloaded File is different from the file to be download only
                        if (string.Compare(sLastFileDownloaded, sDwonloadTargetFile, true) != 0)
                        {
                            // The name checked above has only "yyyyMMdd" replaced, while the name
                            // stored after the download is the last part of the fully expanded
                            // address.
                            sDwonloadTargetFile = domain + "/" + sDwonloadTargetFile;
                            // Each "<...>" segment is expanded in turn until no '<' remains.
                            while (sDwonloadTargetFile.IndexOf('<') >= 0)
                            {
                                if (this.exchangeNo != 6)
                                {
                                    // The length works out to IndexOf(">") - IndexOf("<") - 1,
                                    // which is the text between the brackets. For
                                    // "a/f_<ddMMyy>.zip", '<' is at 4 and '>' at 11, giving length
                                    // 6 and "ddMMyy".
                                    string sDateVal = sDwonloadTargetFile.Substring(sDwonloadTargetFile.IndexOf("<") + 1, sDwonloadTargetFile.Length - (sDwonloadTargetFile.IndexOf("<") + (sDwonloadTargetFile.Length - sDwonloadTargetFile.IndexOf(">")) + 1));
                                    // The bracketed text is used as a DateTime format string, so
                                    // it yields today's date in that layout.
                                    sDateVal = System.DateTime.Today.ToString(sDateVal);
                                    // The "<...>" segment, brackets included, is replaced by the
                                    // formatted date.
                                    sDwonloadTargetFile = sDwonloadTargetFile.Substring(0, sDwonloadTargetFile.IndexOf("<")) + sDateVal + sDwonloadTargetFile.Substring(sDwonloadTargetFile.IndexOf(">") + 1);
                                }
                                else
                                {
                                    // For exchange 6, the downloader's credentials come from table
                                    // 2, and a stored password is decrypted only when it is not
                                    // empty.
                                    string sFTPHost = dsSPANManager.Tables[2].Rows[0]["s_FTPHost"].ToString();
                                    string sFTPPassWord = string.IsNullOrEmpty(dsSPANManager.Tables[2].Rows[0]["s_FTPPassword"].ToString()) ? "" : Cryptography.Decrypt(dsSPANManager.Tables[2].Rows[0]["s_FTPPassword"].ToString());
                                    string sFTPUserId = string.IsNullOrEmpty(dsSPANManager.Tables[2].Rows[0]["s_FTPUserId"].ToString()) ? "" : dsSPANManager.Tables[2].Rows[0]["s_FTPUserId"].ToString();
                                    downloader.UserCredential.UserName = sFTPUserId;
                                    downloader.UserCredential.Password = sFTPPassWord;
                                    // This extraction of the bracketed text is replaced below when
                                    // a third table exists.
                                    string sModifiedDiff = sDwonloadTargetFile.Substring(sDwonloadTargetFile.IndexOf("<") + 1, sDwonloadTargetFile.Length - (sDwonloadTargetFile.IndexOf("<") + (sDwonloadTargetFile.Length - sDwonloadTargetFile.IndexOf(">")) + 1));
                                    if (dsSPANManager.Tables.Count > 2)
                                    {
                                        sModifiedDiff = string.Format("ftp://{0}/", dsSPANManager.Tables[2].Rows[0]["s_FTPHost"].ToString());
                                        sDwonloadTargetFile = sDwonloadTargetFile.Substring(0, sDwonloadTargetFile.IndexOf("<")) + sModifiedDiff + sDwonloadTargetFile.Substring(sDwonloadTargetFile.IndexOf(">") + 1);
                                    }                                    
                                }
                            }

                            //--Check atleast any file exists for download then start the download
                            if (downloader.Exists(sDwonloadTargetFile))
                            {
                                // The file is saved in the temp directory under the same name as
                                // on the server.
                                dowloadedfilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(sDwonloadTargetFile));
                                DataSet dsEx = null;
                                // The exchange lookup uses a separately cloned connection, which
                                // is closed right after the single read.
                                ProtectorConnection Con = GlobalVariables.Connection.Clone();
                                StoredProcedure sptemp = new StoredProcedure("sp_ExchangeMaster");
                                sptemp["@Pn_ExNo"] = exchangeNo;
                                sptemp["@Ps_Query"] = "R";
                                sptemp["@Pn_UserNo"] = this.UserNo;
                                dsEx = Con.GetDataSet(sptemp);
                                Con.Close();
                                // This check only writes a log entry; the download below goes
                                // ahead either way.
                                if (dsEx.Tables.Count > 0 && dsEx.Tables[0].Rows.Count > 0
                                   && Convert.ToString(dsEx.Tables[0].Rows[0]["Normal SPAN File"]) == "1"
                                   && string.Compare(Path.GetExtension(dowloadedfilePath), ".spn", true) == 0)
                                {
                                    l.Write(MessageType.Information, "Invalid SPAN File Type : " + newSpanFileName + ".Please Select Normal SPAN File Type ");
                                }
                                //--File Download...
                                downloader.Download(sDwonloadTargetFile, dowloadedfilePath);

                                //--File Extention will be Zip then Unzip the file and Upload that file for Zip 
                                if (string.Compare(Path.GetExtension(dowloadedfilePath), ".zip", true) == 0 && new FileInfo(dowloadedfilePath).Length > 0)
                                {
                                    // A non-empty zip is replaced by the single decompressed file,
                                    // the archive is deleted, and later steps work on the
                                    // extracted path.
                                    string sDecompressedFilePath = Zip.DecompressSingleFile(dowloadedfilePath, false, exchangeNo,importFileType, "19");
                                    File.Delete(dowloadedfilePath);
                                    dowloadedfilePath = sDecompressedFilePath;
                                }
                                #region Begin Step2 - Upload or Process Downloaded Automatic File

                                // Bare name of the file about to be imported, read later by the
                                // handlers.
                                newSpanFileName = Path.GetFileName(dowloadedfilePath);

                                // A case-insensitive string comparison: only names that sort after
                                // the last imported name are imported. Other names are skipped
                                // here but still recorded below.
                                if (string.Compare(newSpanFileName, lastSpanFileName, true) > 0)
                                {
                                    // For exchange 6, the importer is chosen by the name
                                    // containing "BMS_RA" or "BMS_RPF". Exchange-6 files with
                                    // neither marker are not imported.
                                    if (exchangeNo == 6 && newSpanFileName.Contains("BMS_RA") && dowloadedfilePath != null && File.Exists(dowloadedfilePath))
                                    {
                                        NCDEXRAFileImport ncdex_spanFileImport = new NCDEXRAFileImport(dowloadedfilePath, exchangeNo, k, string.Empty, string.Empty, exchangeNo.ToString(), l, con, this.UserNo,importFileType);
                                        ncdex_spanFileImport.OnError += new OnErrorEventHandler(spanFileImport_OnError);
                                        ncdex_spanFileImport.OnComplete += new OnCompleteEventHandler(spanFileImport_OnComplete);
                                        l.Write(MessageType.Information, " NCDEXspanFileImport downloaded");
                                        ncdex_spanFileImport.Upload();
                                        l.Write(MessageType.Information, "SPAN File uploaded: " + newSpanFileName);
                                    }
                                    /* To import RPF File for SPAN Risk Parameter File and Reject RPF File for Upload in NCDEX */
                                    if (exchangeNo == 6 && newSpanFileName.Contains("BMS_RPF") && dowloadedfilePath != null && File.Exists(dowloadedfilePath))
                                    {
                                        // Uses the same handlers as the other importers, so
                                        // completion and failure are reported the same way.
                                        NCDEXRPFFileImport ncdex_RpfFileImport = new NCDEXRPFFileImport(dowloadedfilePath, exchangeNo, k, string.Empty, string.Empty, exchangeNo.ToString(), l, con, this.UserNo,importFileType);
                                        ncdex_RpfFileImport.OnError += new OnErrorEventHandler(spanFileImport_OnError);
                                        ncdex_RpfFileImport.OnComplete += new OnCompleteEventHandler(spanFileImport_OnComplete);
                                        l.Write(MessageType.Information, " NCDEXspanFileImport downloaded");
                                        ncdex_RpfFileImport.Upload();
                                        l.Write(MessageType.Information, "SPAN File uploaded: " + newSpanFileName);
                                    }
                                    // Every exchange other than 6 goes through the general
                                    // SpanFileImport.
                                    if (this.exchangeNo != 6)
                                    {
                                        l.Write(MessageType.Information, "SPAN File downloaded: " + newSpanFileName);
                                        SpanFileImport spanFileImport = new SpanFileImport(dowloadedfilePath, exchangeNo, k, string.Empty, string.Empty, exchangeNo.ToString(), l, con, this.UserNo,importFileType);
                                        spanFileImport.OnError += new OnErrorEventHandler(spanFileImport_OnError);
                                        spanFileImport.OnComplete += new OnCompleteEventHandler(spanFileImport_OnComplete);
                                        l.Write(MessageType.Information, "spanFileImport upload: ");
                                        spanFileImport.Upload();
                                        l.Write(MessageType.Information, "SPAN File uploaded: " + newSpanFileName);
                                    }
                                }
                                

                                //-- Write to the Database so the same file is not downloaded again
                                StoredProcedure spFileUploadUpdate = new StoredProcedure("sp_SPANFileUpload");
                                // Mode "A" records the name even when the import was skipped or
                                // failed, so the same file is not downloaded again.
                                spFileUploadUpdate.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, exchangeNo);
                                spFileUploadUpdate.AddParameter("@Ps_Mode", SqlDbType.VarChar, "A");
                                spFileUploadUpdate.AddParameter("@Ps_FileName", SqlDbType.VarChar, Path.GetFileName(sDwonloadTargetFile));
                                con.ExecuteNonQuery(spFileUploadUpdate);
                                #endregion End Step2 - Upload Downloaded Automatic File
                            }
                        }
                    }
                }
            }
            catch (DBException ex)
            {
                // Error Number: 1205 for Deadlock, skip it
                if (ex.ErrorNo != 1205)
                {
                    // Deadlock errors (1205) are dropped without logging; the next tick runs the
                    // same command again.
                    l.Write(ex);
                }
            }
            catch (Exception ex)
            {
                // Exceptions whose message mentions "central directory" are not logged; every
                // other exception is.
                if (!ex.Message.ToLower().Contains("central directory"))
                {
                    l.Write(ex);
                }
            }
        }

        /// <summary>
        /// Error Delegate method
        /// </summary>
        /// <param name="Message">Message to display</param>
        /// <param name="ex">Exception</param>
        private void spanFileImport_OnError(string Message, Exception ex)
        {
            // The import failed, so the temporary file is removed and lastSpanFileName keeps its
            // old value, letting a later file with the same name still pass the sort-order check.
            l.Write(ex);

            // --Delete the file which is downloaded
            if (File.Exists(dowloadedfilePath))
                File.Delete(dowloadedfilePath);

            // The importer's own message is passed on to subscribers together with a failure flag.
            this.onAutoSPANUploadActivity(newSpanFileName, Message, false);
        }

        /// <summary>
        /// Complete event delegator
        /// </summary>
        /// <param name="sender">SPAN import sender object</param>
        private void spanFileImport_OnComplete(IImportExport sender)
        {
            l.Write(MessageType.Information, "SPAN File uploaded successfully");
            // The last imported name advances only on success, and it becomes the lower bound for
            // the next sort-order check in Worker.
            this.lastSpanFileName = newSpanFileName;

            // --Delete the file which is downloaded
            if (File.Exists(dowloadedfilePath))
                File.Delete(dowloadedfilePath);
            
            this.onAutoSPANUploadActivity(newSpanFileName, "Span file downloaded", true);
        }

        /// <summary>
        /// Bare name of the last imported SPAN file. It is loaded in the constructor and updated
        /// only by the completion handler.
        /// </summary>
        private string lastSpanFileName;
        /// <summary>
        /// Kept as the text read from the settings row; it is not updated after construction.
        /// </summary>
        private string lastSpanFileUploadedAt;
        /// <summary>
        /// Time of the last download check, compared with autoDownloadInterval on each tick.
        /// </summary>
        private DateTime lastDownFileCheckedAt;
        private int autoDownloadInterval;


        /// <summary>
        /// Stop the span computation
        /// </summary>
        public override void Stop()
        {
            // Only logs and defers to the base service; the prepared command and the connection
            // are left as they are.
            l.Write(MessageType.Information, "Margin computation stopped for exchange #" + exchangeNo.ToString());
            base.Stop();
        }

        /// <summary>
        /// Raises the event through Invoke with this service, the file name, the message and the
        /// success flag; nothing is raised when there are no subscribers.
        /// </summary>
        private void onAutoSPANUploadActivity(string fileName, string message, bool success)
        {
            if (this.AutoSPANUploadActivity != null) 
                this.k.Invoke(this.AutoSPANUploadActivity, new object[] { this, fileName, message, success });
        }

        //--If we need to show anyform for downloading then we can use this. otherwise no need of it.
        public override DialogResult ShowSettingsDialog()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string SettingString
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override bool ValidateSettings()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Returns the s_Title value loaded in the constructor.
        /// </summary>
        public string Title 
        { 
            get 
            { 
                return this.description; 
            } 
        }
        /// <summary>
        /// Returns the bare name of the last imported file, which changes after each successful
        /// import.
        /// </summary>
        public string LastSpanFileName 
        { 
            get 
            { 
                return this.lastSpanFileName;  
            } 
        }
        
        /// <summary>
        /// Returns the upload time text loaded in the constructor.
        /// </summary>
        public string LastSpanFileUploadedAt 
        { 
            get 
            { 
                return this.lastSpanFileUploadedAt; 
            } 
        }}
}
