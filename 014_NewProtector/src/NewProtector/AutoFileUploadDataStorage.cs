/*
 * Caches auto file upload logs in static state that every caller shares: a summary table from
 * sp_AutoFileUploadLog, per-file detail tables in a hashtable keyed by file name, and a failure
 * flag. Each detail log is fetched from sp_AutoFileUploadDetailLog once per file name and then
 * served from the cache. The failure check compares the newest logged file name with the name seen
 * on the previous check.
 */
using System.Collections.Generic;
using TelriVo;
using System.Data;
using RENBEMEX.Match.Common;
using System.Collections;

namespace NewProtector
{
    public class AutoFileUploadDataStorage
    {
        /// <summary>
        /// Keyed by file name; an entry is added once and never replaced.
        /// </summary>
        private static Hashtable htLog = new Hashtable();
        private static DataTable dtSummary = new DataTable();
        public static Dictionary<string, FTFileWatcher> dicFileWatchers = new Dictionary<string, FTFileWatcher>();
        private static bool blAutoFileUploadFailureExists = false;
        private static string sOldFailFileName = string.Empty;
        /// <summary>
        /// Each read resets the flag and queries again, so the result is true only when the newest
        /// row's file name differs from the last one remembered; if the newest row keeps one name,
        /// only the first read that sees it returns true.
        /// </summary>
        public static bool IsFileUploadFailureExists
        {
            get
            {
                blAutoFileUploadFailureExists = false;
                GetAutoFileUploadSummaryLog(true);
                return blAutoFileUploadFailureExists;
            }
        }
        /// <summary>
        /// Asks the procedure for its top row only and keeps the result in a local table, leaving
        /// the static summary table unchanged.
        /// </summary>
        private static void GetAutoFileUploadSummaryLog(bool blTopOne)
        {
            StoredProcedure sp = new StoredProcedure("sp_AutoFileUploadLog");
            sp["@Pb_SelectTopOne"] = 1;
            DataTable dtSummary = GlobalVariables.Connection.GetDataTable(sp);
            if (dtSummary != null && dtSummary.Rows.Count > 0)
            {
                string sFileName = string.Empty;
                sFileName = dtSummary.Rows[0]["File Name"].ToString();
                // Remembering the name makes each failed file count once: when the previous check
                // already saw this name, the flag stays false.
                if (sOldFailFileName != sFileName)
                {
                    sOldFailFileName = sFileName;
                    blAutoFileUploadFailureExists = true;
                }
            }
        }
        #region Auto File Upload Log
        public static DataTable SummaryLog
        {
            get
            {
                GetAutoFileUploadSummaryLog();
                return dtSummary;
            }
        }

        public AutoFileUploadDataStorage()
        {
            GetAutoFileUploadSummaryLog();
        }
        private static void GetAutoFileUploadSummaryLog()
        {
            StoredProcedure sp = new StoredProcedure("sp_AutoFileUploadLog");
            dtSummary = GlobalVariables.Connection.GetDataTable(sp);
        }
        /// <summary>
        /// A call for a name that is already cached is ignored, so the first table stored for a
        /// file wins.
        /// </summary>
        public static void SetAutoFileUploadDetailLog(string sFileName, DataTable dtLog)
        {
            if (!htLog.ContainsKey(sFileName))
            {
                htLog.Add(sFileName, dtLog);
            }
        }
        /// <summary>
        /// Mode R with the ticks value reads the rows back, but the cache key is the file name
        /// alone, so a later call for the same file with different ticks returns the table cached
        /// first.
        /// </summary>
        public static DataTable GetAutoFileUploadDetailLog(string sFileName, long lTicks)
        {
            DataTable dtLog = new DataTable();
            if (htLog.ContainsKey(sFileName))
            {
                dtLog = (DataTable)htLog[sFileName];
            }
            else
            {
                StoredProcedure sp = new StoredProcedure("sp_AutoFileUploadDetailLog");
                sp["@Ps_FileName"] = sFileName;
                sp["@Ps_Mode"] = "R";
                sp["@Pn_Ticks"] = lTicks;
                dtLog = GlobalVariables.Connection.GetDataTable(sp);
                SetAutoFileUploadDetailLog(sFileName, dtLog);
            }
            return dtLog;
        }
        #endregion
    }
}
