/*
 * Pulls trade rows from an ODIN database in sequence-number order and pushes them into the
 * Protector database for processing. Start asks sp_ProcessTrades for the adapter id, builds a data
 * adapter over stp_GetTradeInfoProtector, and builds a bulk copier into tmp_Trades whose column
 * mappings come from a probe query. It then switches the procedure to its "M" mode. Each Worker
 * pass fetches rows from sequenceNo on, bulk copies them only when the batch shows no sequence gap
 * or after repeated waiting, runs sp_ProcessTrades and reports its counts. The ODIN connection
 * string comes from the settings dialog, or from the registry when SettingString is read, and must
 * be present before Start.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Win32;
using MATCH.ELVALIX;

namespace NewProtector.Services
{
    public class ODINAdapter : TradesImport
    {
        /// <summary>
        /// Last n_SequenceNo copied; it is passed to the fetch procedure on each pass and advances
        /// only after a batch is copied and processed. Start resets it to 0.
        /// </summary>
        private int sequenceNo;
        private int frontOfficeSegments;
        /// <summary>
        /// Counts non-empty passes whose batch showed a sequence gap; once it exceeds 5, the next
        /// batch is copied anyway.
        /// </summary>
        private int attempts;
        /// <summary>
        /// Protector-side connection shared by the bulk copier and sp_ProcessTrades; Worker opens
        /// it before copying and closes it after processing or on error.
        /// </summary>
        private ProtectorConnection proCon;
        private SqlConnection odinCon;
        /// <summary>
        /// Built in Start; Worker only changes its sequence parameter.
        /// </summary>
        private SqlDataAdapter da;
        private SqlBulkCopy bcp;
        private StoredProcedure spProcessTrades;
        /// <summary>
        /// Filled by ShowSettingsDialog or, while no ODIN connection exists, by the SettingString
        /// getter from the registry.
        /// </summary>
        private string odinConnectionString;
        private int userNo;

        public ODINAdapter(string protectorConnectionKey, ILogger logger, Form owner, int userNo)
            : base("ODIN Trade Adapter", logger, owner)
        {
            exchange = "All";
            proCon = new ProtectorConnection(protectorConnectionKey, false, true, logger);
            attempts = 0;
            this.userNo = userNo;
            autoValidateStartStop = false;
        }

        protected override void Worker()
        {
            DataTable dt = new DataTable();
            try
            {
                da.SelectCommand.Parameters["@nSequenceNumber"].Value = sequenceNo;
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    // Compute returns DBNull when no row has a value; lastSequenceNumber then
                    // stays at sequenceNo and the gap test below fails.
                    Object obj = dt.Compute("max(n_SequenceNo)", string.Empty);
                    int lastSequenceNumber = sequenceNo;
                    if (obj != null && obj != DBNull.Value)
                        lastSequenceNumber = Convert.ToInt32(obj);
                    // Copies only a gap-free batch. With sequenceNo 100 and rows 101 to 105, 5
                    // rows equal 105 minus 100 and the batch goes through. Rows 101, 102 and 104
                    // give 3 against 4, so the pass only counts an attempt. After six such passes
                    // attempts is 6, and the next non-empty batch is copied regardless.
                    if (dt.Rows.Count == (lastSequenceNumber - sequenceNo) || attempts > 5)
                    {
                        attempts = 0;
                        // A SqlBulkCopy built on an existing connection needs that connection open
                        // before WriteToServer.
                        if (proCon != null && proCon.SqlConnection != null && proCon.SqlConnection.State != ConnectionState.Open)
                            proCon.SqlConnection.Open();
                        //Bulk Copy
                        bcp.WriteToServer(dt);
                        //Process Job
                        DataSet ds = proCon.GetDataSet(spProcessTrades);
                        // The first row of the procedure's first result set carries TradeCount and
                        // ErrorTradeCount; with no rows the counts are not updated.
                        if (ds != null && ds.Tables.Count >= 1 && ds.Tables[0].Rows.Count > 0)
                        {
                            DataRow dr = ds.Tables[0].Rows[0];
                            SetTradeCount(Convert.ToInt32(dr["TradeCount"]), Convert.ToInt32(dr["ErrorTradeCount"]));
                        }
                        if (proCon != null && proCon.SqlConnection != null && proCon.SqlConnection.State != ConnectionState.Closed)
                            proCon.SqlConnection.Close();
                        // Because sequenceNo advances only here, a batch that waited or failed is
                        // requested again from the same point on the next pass.
                        sequenceNo = lastSequenceNumber;
                    }
                    else
                        attempts++;
                }
            }
            catch (Exception ex)
            {
                l.Write(ex.Message);
                // The Protector connection is closed on any failure so the next pass reopens it;
                // sequenceNo and attempts stay as they were.
                if (proCon != null && proCon.SqlConnection != null && proCon.SqlConnection.State != ConnectionState.Closed)
                    proCon.SqlConnection.Close();
            }
            finally
            {
                // The fetched table is disposed on every pass, whether or not it was copied.
                dt.Dispose();
                dt = null;
            }
        }

        public override void Start()
        {
            currentState = CurrentStateEnum.StartPending;
            spProcessTrades = new StoredProcedure("sp_ProcessTrades");
            //Set Mode for process job
            spProcessTrades.AddParameter("@Ps_Mode", SqlDbType.VarChar, "O");
            // The AutoRMS flag is sent as "Y" or "N" from the global setting.
            spProcessTrades.AddParameter("@Ps_AutoRMS", SqlDbType.VarChar, GlobalVariables.Gb_AutoRMS ? "Y" : "N");

            //Get Sequence No to start with
            DataTable dt = proCon.GetDataTable(spProcessTrades);
            // This first call must return at least one row; an empty result throws here, before
            // the adapter is built.
            frontOfficeSegments = Convert.ToInt32(dt.Rows[0]["n_FrontOfficeSegmentId"]);
            schemaId = Convert.ToInt32(dt.Rows[0]["n_ODINAdapterId"]);

            // Built from whatever odinConnectionString holds now, so the settings must have been
            // loaded first.
            odinCon = new SqlConnection(odinConnectionString);
            sequenceNo = 0;
            da = new SqlDataAdapter("stp_GetTradeInfoProtector", odinCon);
            da.SelectCommand.CommandType = CommandType.StoredProcedure;
            // A timeout of 0 lets the fetch run with no time limit.
            da.SelectCommand.CommandTimeout = 0;
            da.SelectCommand.Parameters.Add("@nSequenceNumber", SqlDbType.Int);
            da.SelectCommand.Parameters.Add("@nODINAdapterId", SqlDbType.Int);
            // The probe call below passes a null sequence number; its rows only serve to learn the
            // result columns.
            da.SelectCommand.Parameters["@nSequenceNumber"].Value = DBNull.Value;
            da.SelectCommand.Parameters["@nODINAdapterId"].Value = schemaId;
            
            l.Write("ODIN Adapter started. Adapter id is " + schemaId.ToString());
            
            dt = new DataTable();
            da.Fill(dt);

            // The bulk copier shares proCon's connection, which is why Worker opens that
            // connection first.
            bcp = new SqlBulkCopy(proCon.SqlConnection);
            bcp.DestinationTableName = "tmp_Trades";
            bcp.BulkCopyTimeout = 0;
            bcp.BatchSize = 100000;
            // Each fetched column maps to a tmp_Trades column of the same name, so the two schemas
            // must match by name.
            foreach (DataColumn dc in dt.Columns)
                bcp.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);

            //change sp_ProcessTrades to normal mode
            spProcessTrades["@Ps_Mode"] = "M";
            // The schema id is added only after the probe call, so the "M" calls from Worker carry
            // it and the startup call did not.
            spProcessTrades.AddParameter("@Pn_SchemaId", SqlDbType.Int, schemaId);
            // Everything Worker uses is built before base.Start is reached.
            base.Start();
        }

        public override void Stop()
        {
            currentState = CurrentStateEnum.StopPending;
            base.Stop();
            l.Write("ODIN Adapter stopped. Adapter id is " + schemaId.ToString());
        }

        public override DialogResult ShowSettingsDialog()
        {
            // The dialog is seeded with the current string. Only OK replaces it and builds a fresh
            // ODIN connection; any other result returns Cancel and changes nothing.
            Protector.UI.Win.Forms.FrmODINAdapterSettings frm = new Protector.UI.Win.Forms.FrmODINAdapterSettings(UserNo);
            frm.UserNo = UserNo;
            frm.ODINConnectionString = odinConnectionString;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                odinConnectionString = frm.ODINConnectionString;
                odinCon = new SqlConnection(odinConnectionString);
                return DialogResult.OK;
            }
            else
                return DialogResult.Cancel;
        }

        public override string SettingString
        {
            get
            {
                // Once a connection exists, its server and database are reported as
                // server\database.
                if (odinCon != null)
                    return string.Format("{0}\\{1}", odinCon.DataSource, odinCon.Database);
                else
                {
                    ProtectorConnection con = GlobalVariables.Connection.Clone(false, true);
                    // CreateSubKey opens the subkey for this connection key under LocalMachine and
                    // creates it when absent, which needs write access to that hive.
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RENBEMEX\Protector\ODINCONNECTIONSTRING\" + con.ConnectionKey);
                    // Server and database must both be non-empty; user and password may be blank.
                    if (!string.IsNullOrEmpty(key.GetValue("ODINServer", string.Empty).ToString()) && !string.IsNullOrEmpty(key.GetValue("ODINDatabase", string.Empty).ToString()))
                    {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                        builder.DataSource = key.GetValue("ODINServer", string.Empty).ToString();
                        builder.InitialCatalog = key.GetValue("ODINDatabase", string.Empty).ToString();
                        builder.UserID = key.GetValue("ODINUser", string.Empty).ToString();
                        builder.Password = Cryptography.Decrypt(key.GetValue("ODINPassword", "").ToString());
                        builder.ApplicationName = "Protector ODIN Trade Adapter";
                        // Reading this property loads odinConnectionString as a side effect, and
                        // Start relies on it when the dialog was never shown.
                        odinConnectionString = builder.ConnectionString;
                        return string.Format("{0}\\{1}", key.GetValue("ODINServer", string.Empty).ToString(),
                            key.GetValue("ODINDatabase", string.Empty).ToString());
                    }
                    else
                        return "ODIN Database settings are missing.";
                }
            }
        }

        public override bool ValidateSettings()
        {
            // An open connection is closed first because it is replaced below.
            if (odinCon != null && odinCon.State == ConnectionState.Open)
                odinCon.Close();
            try
            {
                // Opening and closing a fresh connection tests the string. Any failure surfaces as
                // ValidationException, so the method never returns false.
                odinCon = new SqlConnection(odinConnectionString);
                odinCon.Open();
                odinCon.Close();
            }
            catch (Exception ex)
            {
                l.Write(ex);
                throw new ValidationException("Invalid ODIN database connection paramters.");
            }
            return true;
        }
    }
}
