/*
 * Runs as a background service that refreshes a client dashboard data cache. Each run of Worker
 * executes sp_AngelClientDashboard_Datacache with user number 0 on its own connection. The
 * settings members are not supported: the dialog and validation throw, and the setting string is
 * empty.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace NewProtector.Services
{
    public class AngelDashboardDataCache : ProtectorService
    {
        ProtectorConnection con;
        StoredProcedure spAngelClientDashboard;

        public AngelDashboardDataCache(string connectionKeyName, Form owner, ILogger logger, int interval)
            : base("Client Dashboard Data Caching", logger, owner)
        {
            this.interval = interval;
            con = new ProtectorConnection(connectionKeyName, false, true, logger);
            spAngelClientDashboard = new StoredProcedure("sp_AngelClientDashboard_Datacache");
            spAngelClientDashboard.AddParameter("@Pn_UserNo", SqlDbType.Int, 0);
            // Stores the given interval, registers as service number 258 and starts in the Stopped
            // state.
            serviceNo = 258;
            currentState = CurrentStateEnum.Stopped;
        }

        protected override void Worker()
        {
            // The procedure and its parameter are built once in the constructor and reused on
            // every run.
            con.ExecuteNonQuery(spAngelClientDashboard);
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
