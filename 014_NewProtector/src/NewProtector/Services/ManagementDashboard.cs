/*
 * Runs sp_ManagementDashboard once per exchange in mode "I", passing each exchange number. The
 * exchange list comes from calling the same procedure without parameters at construction, and
 * Worker reuses that list and procedure object. Nothing here catches exceptions, so they reach the
 * caller.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace NewProtector.Services
{
    public class ManagementDashboard : ProtectorService
    {
        private ProtectorConnection con;
        private StoredProcedure spManagementDashboard;
        private DataTable dtExchangeList;

        public ManagementDashboard(string connectionKeyName, Form owner, ILogger logger, int interval)
            : base("Management Dashboard", logger, owner)
        {
            this.interval = interval;
            con = new ProtectorConnection(connectionKeyName, true, true, logger);
            spManagementDashboard = new StoredProcedure("sp_ManagementDashboard");
            serviceNo = (int)ProtectorServices.ManagementDashboard;
            currentState = CurrentStateEnum.Stopped;
            // This parameterless call returns the exchange list; @Pn_ExNo is added only
            // afterwards. The list is read once, so exchanges added later are not picked up.
            dtExchangeList = con.GetDataTable(spManagementDashboard);
            spManagementDashboard.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, 0);

        }

        /// <summary>
        /// Exchanges are processed in list order; an exception from one stops the exchanges after
        /// it in this run.
        /// </summary>
        protected override void Worker()
        {
            for (int i = 0; i < dtExchangeList.Rows.Count; i++)
            {
                spManagementDashboard["@Pn_ExNo"] = Convert.ToInt16(dtExchangeList.Rows[i]["ExNo"]);
                // The mode is assigned before every call, so each exchange runs in mode "I".
                spManagementDashboard["@Ps_Mode"] = "I";
                con.ExecuteNonQuery(spManagementDashboard);

            }
        }
        public override void Start()
        {
            statusMessage = "";
            l.Write(MessageType.Information, "Management Dashboard Service Started");
            base.Start();
        }

        public override void Stop()
        {
            l.Write(MessageType.Information, "Management Dashboard Service Stopped");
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
