/*
 * Copies circuit-limit rows from an external trade database into the local one. Start builds a
 * SqlDataAdapter on stp_DPRInfo over odinCon, plus a SqlBulkCopy into tmp_CircuitLimit that maps
 * the adapter's result columns by name. Each Worker run refills from the adapter, bulk-writes the
 * rows and then runs stp_CircuitLimit twice. odinCon is created only by ShowSettingsDialog or
 * ValidateSettings, so one of them must run before Start; SettingString can rebuild the connection
 * string from saved registry values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using MATCH.ELVALIX;

namespace NewProtector.Services
{
    class CircuitLimitReport : TradesImport
    {
        private int sequenceNo = 0;
        private int frontOfficeSegments;
        private int attempts;
        private ProtectorConnection proCon;
        private SqlConnection odinCon;
        private SqlDataAdapter da;
        private SqlBulkCopy bcp;
       
        /// <summary>
        /// Serialises Worker bodies, so two runs never share the adapter and the bulk copy at the
        /// same time.
        /// </summary>
        private object objLock = new object();
        private StoredProcedure spCircuitLimit;
        private string odinConnectionString;
        int userNo;
        public CircuitLimitReport(string protectorConnectionKey, ILogger logger, System.Windows.Forms.Form owner,int userNo)
            : base("Circuit Limit Report", logger, owner)
        {
            exchange = "All";
            proCon= new ProtectorConnection(protectorConnectionKey, false, true, logger);
            attempts = 0;
            this.userNo = userNo;
            autoValidateStartStop = false;
        }

        protected  override void Worker()
        {
                DataTable dtCircuitLimit;
                // A new procedure object is made on each run, so the parameters added below start
                // from none every time.
                spCircuitLimit = new StoredProcedure("stp_CircuitLimit");
                lock (objLock)
                {
                    dtCircuitLimit = new DataTable();
                    // Uses the fixed parameter values set in Start; SqlDataAdapter opens and
                    // closes odinCon itself when it is closed.
                    da.Fill(dtCircuitLimit);
                    // A SqlBulkCopy built on an existing SqlConnection needs that connection open
                    // before WriteToServer.
                    if (proCon != null && proCon.SqlConnection != null)
                    {
                        if (proCon.SqlConnection.State != ConnectionState.Open)
                            proCon.SqlConnection.Open();
                    }
                    bcp.WriteToServer(dtCircuitLimit);
                    // The first call passes only @nConnectionId; the next line adds @sMode D to
                    // the same object, so the second call passes both.
                    spCircuitLimit.AddParameter("@nConnectionId", SqlDbType.Int, proCon.ConnectionId);
                    proCon.ExecuteNonQuery(spCircuitLimit);
                    spCircuitLimit.AddParameter("@sMode", SqlDbType.VarChar, "D");
                    proCon.ExecuteNonQuery(spCircuitLimit);
                    // Closed again after the two calls, so each run opens it only for its own
                    // work.
                    if(proCon!=null && proCon.SqlConnection!=null)
                    {           
                    if (proCon.SqlConnection.State.Equals(ConnectionState.Open))
                    proCon.SqlConnection.Close();
                    }
                }   
        }

        public override void Start()
        {
            statusMessage = "";
            // odinCon must already be set by ShowSettingsDialog or ValidateSettings.
            da = new SqlDataAdapter("stp_DPRInfo", odinCon);
            da.SelectCommand.CommandType = CommandType.StoredProcedure;
            // A timeout of 0 means the command may run without a time limit; the bulk copy below
            // is set the same way.
            da.SelectCommand.CommandTimeout = 0;
            da.SelectCommand.Parameters.Add("@nMarketSegmentId", SqlDbType.Int);
            da.SelectCommand.Parameters.Add("@nDate", SqlDbType.VarChar);
            da.SelectCommand.Parameters["@nMarketSegmentId"].Value = 0;
            da.SelectCommand.Parameters["@nDate"].Value = "0";
            DataTable dt = new DataTable();
            // This first fill only discovers the result columns used for the mappings below; its
            // rows are discarded.
            da.Fill(dt);

            bcp = new SqlBulkCopy(proCon.SqlConnection);
            bcp.DestinationTableName = "tmp_CircuitLimit";
            bcp.BulkCopyTimeout = 0;
            bcp.BatchSize = 100000;
            // Each source column maps to a destination column of the same name, so
            // tmp_CircuitLimit must have every column stp_DPRInfo returns.
            foreach (DataColumn dc in dt.Columns)
                bcp.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
            l.Write(MessageType.Information, "Circuit Limit Report Service Started");

            base.Start();
        }

        public override void Stop()
        {
            currentState = CurrentStateEnum.StopPending;
            // The bulk copy is closed here; the next Start builds a new one.
            bcp.Close();
            base.Stop();
            l.Write("Circuit Limit Report Service stopped.");
        }

        public override DialogResult ShowSettingsDialog()
        {
            Protector.UI.Win.Forms.FrmODINAdapterSettings frmSettings = new Protector.UI.Win.Forms.FrmODINAdapterSettings(UserNo);
            frmSettings.UserNo = UserNo;
            // The current string is handed to the dialog; it is replaced, and a new odinCon
            // created, only when the user confirms with OK.
            frmSettings.ODINConnectionString = odinConnectionString;
            if (frmSettings.ShowDialog() == DialogResult.OK)
            {
                odinConnectionString = frmSettings.ODINConnectionString;
                odinCon = new SqlConnection(odinConnectionString);
                return DialogResult.OK;
            }
            return DialogResult.Cancel;
        }

        public override string SettingString
        {
            get
            {
                // Once odinCon exists its server and database are shown; otherwise the saved
                // registry values are read.
                if (odinCon != null)
                {
                    return string.Format("{0}\\{1}", odinCon.DataSource, odinCon.Database);
                }
                else
                {
                    ProtectorConnection con = GlobalVariables.Connection.Clone(false, true);
                    // CreateSubKey opens the key, or creates it under the local machine hive when
                    // it is missing; the key path ends with the current connection key.
                    Microsoft.Win32.RegistryKey rKeyOdin = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RENBEMEX\Protector\ODINCONNECTIONSTRING\" + con.ConnectionKey);
                    // Both server and database must be present; the stored password is decrypted
                    // before it goes into the builder.
                    if (rKeyOdin.GetValue("ODINServer", string.Empty).ToString() != string.Empty && rKeyOdin.GetValue("ODINDatabase", string.Empty).ToString() != string.Empty)
                    {
                        SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
                        csb.DataSource = rKeyOdin.GetValue("ODINServer", string.Empty).ToString();
                        csb.InitialCatalog = rKeyOdin.GetValue("ODINDatabase", string.Empty).ToString();
                        csb.UserID = rKeyOdin.GetValue("ODINUser", string.Empty).ToString();
                        csb.Password = Cryptography.Decrypt(rKeyOdin.GetValue("ODINPassword", "").ToString());
                        csb.ApplicationName = @"Protector ODIN Trade Adapter";
                        // Only the string is set here; odinCon stays null until ValidateSettings
                        // or the dialog creates it.
                        odinConnectionString = csb.ConnectionString;
                        return string.Format("{0}\\{1}", rKeyOdin.GetValue("ODINServer", string.Empty).ToString(), rKeyOdin.GetValue("ODINDatabase", string.Empty).ToString());
                    }
                    else
                        return "ODIN Database settings are missing.";
                }
            }
        }

        public override bool ValidateSettings()
        {
            // Any earlier connection is closed before a new one is built from
            // odinConnectionString.
            if (odinCon != null && odinCon.State == ConnectionState.Open)
                odinCon.Close();
            try
            {
                // Opening and closing at once tests the settings and leaves odinCon closed and
                // ready for Start.
                odinCon = new SqlConnection(odinConnectionString);
                odinCon.Open();
                odinCon.Close();
            }
            catch (Exception ex)
            {
                l.Write(ex);
                // The real cause is logged first, then turned into a ValidationException with a
                // fixed text.
                throw new ValidationException("Invalid ODIN database connection paramters.");
            }
            return true;
        }
    }
}
