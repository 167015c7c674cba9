/*
 * Handles one incoming data file. It looks up the import template for the file's type and
 * exchange, checks the file name against the template's naming pattern in the watched folder, and
 * runs a FileUploader on it. The outcome comes back as a MethodExecResult. Failures after the
 * template lookup also raise the static FileUploadFailed event, except for a naming mismatch,
 * while errors during the lookup itself propagate to the caller. A private helper writes error
 * rows to the detail log and reads them back by file name and ticks.
 */
using System;
using System.Linq;
using RENBEMEX.Match.Common;
using RENBEMEX.Match.Common.Interfaces;
using System.IO;
using System.Data;
using NewProtector;
using System.Threading;

namespace NewProtector
{
    public delegate void FTAutoFileUploadEventHandler(object sender, EventArgs e);

    public class FTAutoFileUpload : IFileDataProcessor
    {
        /// <summary>
        /// Static, so subscribers hear about failures from every instance; the failing instance is
        /// passed as sender.
        /// </summary>
        public static event FTAutoFileUploadEventHandler FileUploadFailed;

        public void InitializeDBConnectionParamters(MatchProducts pMatchProduct, string ConnectionString)
        {
        }

        public MethodExecResult ProcessData(FileDetails fdp, CallBack ProcessCompleted)
        {
            string sFileType = fdp.FileType;
            int iFileTemplateID = fdp.FileTemplateID;
            int iUserNo = GlobalVariables.iUserNo;
            string sExChangeCode = string.Empty;
            string sSubType = string.Empty;
#region File Import Template

                StoredProcedure spFileType = new StoredProcedure("sp_GetImportFileDesc");
                spFileType["@Ps_FileType"] = sFileType;
                spFileType["@Pn_UserNo"] = iUserNo;
                // The second table of the returned set holds the per-exchange template rows that
                // are filtered below.
                DataSet dstDownloadFileType = GlobalVariables.Connection.GetDataSet(spFileType);
                DataTable dtExchange = new DataTable();
                DataTable dtFile = new DataTable();
                DataView dvExchange = new DataView(dstDownloadFileType.Tables[1]);

                if (sFileType == FileType.TRADE || sFileType == FileType.POSITIONS)
                {
                    // An exchange with a bracketed subtype is split: for NSE(POS) the split gives
                    // NSE and POS), so the code becomes NSE and the subtype becomes POS once the
                    // closing bracket is trimmed.
                    if (fdp.Exchange.Contains("("))
                    {
                        string[] arr = fdp.Exchange.Split('(');
                        sExChangeCode = arr[0].Trim();
                        sSubType = arr[1].TrimEnd(')');
                        // Single quotes are doubled so the values can sit inside the quoted
                        // RowFilter literals; rows with an empty watcher path are excluded.
                        dvExchange.RowFilter = "len(s_FileWatcherPath) > 0 AND " +
                            "s_Code = '" + sExChangeCode.Replace("'", "''") + "' AND " +
                                "s_SubType='" + sSubType.Replace("'", "''") + "'";
                    }
                    else
                    {
                        dvExchange.RowFilter = "len(s_FileWatcherPath) > 0 AND " +
                         "s_Code = '" + fdp.Exchange.Replace("'", "''") + "'";
                    }
                }
                else
                {
                    // Other file types match on the exchange code only, and a null exchange is
                    // treated as empty.
                    dvExchange.RowFilter = "len(s_FileWatcherPath) > 0 AND " +
                            "s_Code = '" + (fdp.Exchange ?? string.Empty).Replace("'", "''") + "'";
                }
                // Only the first row of this table is used below.
                dtFile = dvExchange.ToTable();
                string sFileWatcherPath = string.Empty;
                string sFileNamingConvention = string.Empty;
                string sFileExtention = string.Empty;

                FileUploadSchema fuSchema = new FileUploadSchema();
                FileUploader fu = null;
                try
                {
                    if (dtFile.Rows.Count > 0)
                    {
                        sFileWatcherPath = dtFile.Rows[0]["s_FileWatcherPath"].ToString();
                        sFileNamingConvention = dtFile.Rows[0]["s_NamingConvention"].ToString();
                        sFileExtention = dtFile.Rows[0]["s_Extention"].ToString();

                        // Each pass replaces the first placeholder in angle brackets with a
                        // wildcard, so TRADE_<DATE>_<EX>.csv becomes TRADE_*_<EX>.csv and then
                        // TRADE_*_*.csv.
                        while (sFileNamingConvention.Contains("<"))
                        {
                            int iStart = sFileNamingConvention.IndexOf("<");
                            int iEnd = sFileNamingConvention.IndexOf(">");
                            string sStartStr = sFileNamingConvention.Substring(0, iStart);
                            string sLastStr = sFileNamingConvention.Substring(iEnd + 1);
                            sFileNamingConvention = sStartStr + "*" + sLastStr;
                        }

                        // For NSE or NSECR position files of the POS subtype, an extra trailing
                        // wildcard is added even when the pattern already has one.
                        if (sFileType == FileType.POSITIONS && sSubType==FileType.POS)
                        {
                            if (sExChangeCode == ExchangeType.NSECR || sExChangeCode == ExchangeType.NSE)
                            {
                                sFileNamingConvention += "*";
                            }
                        }

                        // A pattern with no placeholder would match only the exact name, so a
                        // wildcard is appended to allow suffixes.
                        if (!sFileNamingConvention.Contains("*"))
                        {
                            sFileNamingConvention += "*";
                        }

                        // GetFiles returns full paths built on sFileWatcherPath, which is why the
                        // incoming name is combined with that same folder before the lookup.
                        string[] sFiles = Directory.GetFiles(sFileWatcherPath, sFileNamingConvention);
                        // Case-sensitive, so the path must match GetFiles output exactly.
                        if (sFiles.Contains(Path.Combine(sFileWatcherPath, fdp.FileName)))
                        {
                            fuSchema.FileWatcherPath = sFileWatcherPath;
                            // int.Parse throws for a non-numeric n_ExNo or n_ImpExpType, and that
                            // exception lands in the catch below as a failure.
                            fuSchema.ExchangeNo = int.Parse(dtFile.Rows[0]["n_ExNo"].ToString());
                            fuSchema.Exchange = dtFile.Rows[0]["s_Name"].ToString();
                            fuSchema.ProcedureName = dtFile.Rows[0]["s_ProcName"].ToString();
                            fuSchema.FileType = dtFile.Rows[0]["s_FileType"].ToString();
                            fuSchema.ImpExpType = int.Parse(dtFile.Rows[0]["n_ImpExpType"].ToString());
                            fuSchema.SubType = dtFile.Rows[0]["s_SubType"].ToString();

                            // A positive n_StartLine is lowered by one, so 3 becomes 2, while 0
                            // stays 0.
                            int iStartLine = Convert.ToInt32(dtFile.Rows[0]["n_StartLine"].ToString());
                            if (iStartLine > 0)
                                iStartLine--;

                            fuSchema.StartLineNumber = iStartLine;

                            // Uses the constructor without an owner form or watcher, with custom
                            // import off and user number 0.
                            fu = new FileUploader(
                                fdp.FilePath, Convert.ToInt32(fuSchema.ImpExpType),
                                fuSchema.StartLineNumber, false, fuSchema.FileType,
                                fuSchema.ExchangeNo, 0, fuSchema.Exchange, fuSchema.ProcedureName, fuSchema.SubType);

                            fu.UploadFile();

                            // Blocks the calling thread for 80 seconds after the upload returns,
                            // before its error records are checked.
                            Thread.Sleep(80000);
                        }
                        else
                        {
                            // This failure returns without raising FileUploadFailed.
                            return new MethodExecResult(MethodResult.Fail, 
                                "Invalid File Naming Convention.", "", null);
                        }
                    }

                    // When no template row matched, fu is still null here and the file is
                    // reported as failed.
                    if (fu == null || (fu.ErrorRecords != null && fu.ErrorRecords.Rows.Count > 0))
                    {
                        // The null check is needed because a static event with no subscribers is
                        // null.
                        if (FileUploadFailed != null)
                        {
                            FileUploadFailed(this, new EventArgs());
                        }

                        return new MethodExecResult(MethodResult.Fail, "FAIL", "", null);
                    }

                    // Success means an upload ran and left no error rows; a null ErrorRecords
                    // table also counts as success.
                    return new MethodExecResult(MethodResult.Success, "SUCCESS", "", null);
                }
                catch (Exception Exp)
                {
                    if (FileUploadFailed != null)
                    {
                        FileUploadFailed(this, new EventArgs());
                    }

                    // Reports Fail as the method result with "FAIL" text and the exception
                    // attached.
                    return new MethodExecResult(MethodResult.Fail, "FAIL", "", Exp);
                }
#endregion
        }

        /// <summary>
        /// Inserts each error row with its own call to sp_AutoFileUploadDetailLog, mapping columns
        /// by position from 0 to 13, then reads the rows back in mode R for the same file name and
        /// ticks. Columns 7 and 13 must parse as dates and column 11 as an integer. Any exception
        /// returns null, and rows inserted before the failing one stay written.
        /// </summary>
        private DataTable SaveNGetAutoFileUploadDetailLog(string sFileName, DataTable dt, long lTicks)
        {
            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    StoredProcedure sp = new StoredProcedure("sp_AutoFileUploadDetailLog");
                    sp["@Ps_FileName"] = sFileName;
                    sp["@Ps_ErrorDescription"] = dt.Rows[i][0].ToString();
                    sp["@Pn_TradeNumber"] = dt.Rows[i][1].ToString();
                    sp["@Pn_OrderNumber"] = dt.Rows[i][2].ToString();
                    sp["@Ps_AccountNumber"] = dt.Rows[i][3].ToString();
                    sp["@Ps_OppBrokerId"] = dt.Rows[i][4].ToString();
                    sp["@Ps_ParticipantCode"] = dt.Rows[i][5].ToString();
                    sp["@Ps_Symbol"] = dt.Rows[i][6].ToString();
                    sp["@Pd_ExpiryDate"] = DateTime.Parse(dt.Rows[i][7].ToString());
                    sp["@Pn_StrikePrice"] = dt.Rows[i][8].ToString();
                    sp["@Ps_OptionType"] = dt.Rows[i][9].ToString();
                    sp["@Pn_BuySellIndicator"] = dt.Rows[i][10].ToString();
                    sp["@Pn_TradeQuantity"] = int.Parse(dt.Rows[i][11].ToString());
                    sp["@Pn_Price"] = dt.Rows[i][12].ToString();
                    sp["@Pd_LastModifiedTime"] = DateTime.Parse(dt.Rows[i][13].ToString());
                    sp["@Pn_Ticks"] = lTicks;

                    GlobalVariables.Connection.ExecuteNonQuery(sp);
                }

                StoredProcedure spGet = new StoredProcedure("sp_AutoFileUploadDetailLog");
                spGet["@Ps_FileName"] = sFileName;
                spGet["@Ps_Mode"] = "R";
                spGet["@Pn_Ticks"] = lTicks;

                return  GlobalVariables.Connection.GetDataTable(spGet);
            }
            catch (Exception)
            {
                return null;
            }
        }

        void FU_OnFileUploadError(object sender, FileUploaderEventArge e)
        {

        }

        void fileImport_OnComplete(object sender, FileUploaderEventArge e)
        {
        }
    }
}
