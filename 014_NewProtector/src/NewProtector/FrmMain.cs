/*
 * Builds the main window and every service the licence and configuration allow, then keeps one
 * list row per service in step with it. Each service is made by a factory inside a try, so one
 * that fails to build is logged and left out while the rest still load. Rows find their service
 * through the item's Tag, and every start, stop, settings change or state event rewrites that row
 * through ShowState. The notification check box and the admin monitor mirror each other, and
 * closing the window stops every running service before the monitor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NewProtector.Services;
using ProtectorBase.GenericForms;

namespace NewProtector
{
    /// <summary>
    /// NewProtector's main window: it hosts the background services the licence allows, lists
    /// each with its state and status as the service reports them, starts and stops them (all are
    /// stopped on exit), opens the settings of the services that have settings, and shows what the
    /// services and the admin service monitor report.
    /// </summary>
    public class FrmMain : Form
    {
        /// <summary>
        /// Each row's Tag holds its ProtectorService; the State and Status columns are filled only
        /// by ShowState.
        /// </summary>
        private readonly ListView lvServices = new ListView();
        private readonly Button btnStart = new Button { Text = "&Start" };
        private readonly Button btnStop = new Button { Text = "S&top" };
        private readonly Button btnSettings = new Button { Text = "S&ettings" };
        private readonly CheckBox chkNotification = new CheckBox { Text = "Service &notifications", AutoSize = true };
        private readonly StatusStrip statusStrip = new StatusStrip();
        private readonly ToolStripStatusLabel lblStatus = new ToolStripStatusLabel();
        /// <summary>
        /// Services in creation order; closing the window walks this list to stop the running ones.
        /// </summary>
        private readonly List<ProtectorService> services = new List<ProtectorService>();
        private readonly AdminServiceMonitor monitor;

        public FrmMain(int userNo)
        {
            Text = Application.ProductName + " - " + GlobalVariables.Connection.ConnectionKey;
            ClientSize = new Size(760, 420);
            lvServices.Name = "lvServices";
            lvServices.View = View.Details;
            lvServices.FullRowSelect = true;
            lvServices.MultiSelect = false;
            lvServices.Location = new Point(8, 8);
            lvServices.Size = new Size(744, 340);
            lvServices.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvServices.Columns.Add("Service", 220);
            lvServices.Columns.Add("State", 100);
            lvServices.Columns.Add("Status", 420);
            // With nothing selected, Selected is null and HasSettings returns false, so the button
            // is disabled.
            lvServices.SelectedIndexChanged += (s, e) => btnSettings.Enabled = HasSettings(Selected);
            // The buttons sit 85 px apart at x = 8, 93 and 178; after the loop left is 263, where
            // the check box goes.
            int left = 8;
            foreach (Button button in new[] { btnStart, btnStop, btnSettings })
            {
                button.Location = new Point(left, 356);
                button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                Controls.Add(button);
                left += 85;
            }
            btnStart.Click += btnStart_Click;
            btnStop.Click += btnStop_Click;
            btnSettings.Click += btnSettings_Click;
            btnSettings.Enabled = false;
            chkNotification.Location = new Point(left, 360);
            chkNotification.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(chkNotification);
            statusStrip.Items.Add(lblStatus);
            Controls.Add(lvServices);
            Controls.Add(statusStrip);
            FormClosing += FrmMain_FormClosing;

            // The window handle must exist before the services report through Invoke.
            CreateHandle();
            // Services are built before the monitor, so their rows are in the list before any
            // monitor notice arrives.
            CreateServices(userNo);
            monitor = new AdminServiceMonitor();
            // BeginInvoke posts the label update to the window's thread and does not wait for it.
            monitor.Notify += (s, e) => BeginInvoke(new Action(() => lblStatus.Text = "A service's status has changed at " + DateTime.Now.ToLongTimeString()));
            // The saved setting switches the monitor on; the check box switches it as the user
            // chooses.
            monitor.NotificationMonitoringChanged += (s, e) => chkNotification.Checked = monitor.NotificationOn;
            // The box is set before CheckedChanged is wired, so this first value is not written
            // back to the monitor.
            chkNotification.Checked = monitor.NotificationOn;
            chkNotification.CheckedChanged += (s, e) => monitor.NotificationOn = chkNotification.Checked;
        }

        /// <summary>
        /// The list allows one selection, so this is the selected row's service, or null when no
        /// row is selected.
        /// </summary>
        private ProtectorService Selected
        {
            get { return lvServices.SelectedItems.Count == 0 ? null : (ProtectorService)lvServices.SelectedItems[0].Tag; }
        }

        /// <summary>
        /// Only these two service types have a settings dialog and a settings check; for null the
        /// is tests are false, so it returns false.
        /// </summary>
        private static bool HasSettings(ProtectorService service)
        {
            return service is ODINAdapter || service is CircuitLimitReport;
        }

        private void CreateServices(int userNo)
        {
            string key = GlobalVariables.Connection.ConnectionKey;
            ILogger logger = GlobalVariables.logger;
            // Poll interval from the appSettings key interval, 1000 when it is missing; a
            // non-numeric value throws here, before any service is built.
            int interval = Convert.ToInt32(ConfigurationManager.AppSettings["interval"] ?? "1000");
            // Factories, not instances, so each constructor runs inside the try of the loop below
            // and a failing service is skipped alone.
            var creators = new List<Func<ProtectorService>>
            {
                () => new AngelDashboardDataCache(key, this, logger, interval),
                () => new ManagementDashboard(key, this, logger, interval),
                () => new SecurityCollateralValuation(key, this, logger, interval),
                () => new AutoMailElerts(key, this, logger, interval, userNo, false),
                () => new AutoMailAlertsCPTMLink(key, this, logger, interval, userNo, false),
                () => new AutoSMS(key, this, logger, interval, userNo),
                () => new PositionComputaion(key, this, logger, interval, userNo),
                () => new ODINAdapter(key, logger, this, userNo),
                () => new CircuitLimitReport(key, logger, this, userNo),
                () => new ClientLimitUpdate(key, this, logger, interval, ConfigurationManager.AppSettings["MSMQIP"],
                    ConfigurationManager.AppSettings["MSMQRequestQueue"], ConfigurationManager.AppSettings["MSMQReplyQueue"]),
            };
            // One ComputationService per exchange the user may use, as loaded into
            // GlobalVariables.Exchanges.
            foreach (int exchangeNo in GlobalVariables.Exchanges.Keys)
            {
                // Each closure captures its own copy of the exchange number.
                int exNo = exchangeNo;
                creators.Add(() =>
                {
                    ComputationService computation = new ComputationService(exNo, key, this, logger, interval);
                    computation.UserNo = userNo;
                    computation.Proxy = FrmProxySettings.GetProxy("HTTP");
                    computation.AutoSPANUploadActivity += (s, file, message, success) => lblStatus.Text = s.Description + ": " + file + " " + message;
                    return computation;
                });
            }
            // The Greek and AutoRMS services are added only when their licence flags are set.
            if (GlobalVariables.Gb_Greek)
                creators.Add(() => new GreekNeutralizer(key, this, logger, interval));
            if (GlobalVariables.Gb_AutoRMS)
            {
                creators.Add(() => { AutoRMS rms = new AutoRMS(key, this, logger, interval); rms.onExportPathNotFound += ExportPathNotFound; return rms; });
                creators.Add(() => { AutoRMSOnline rms = new AutoRMSOnline(key, this, logger, interval); rms.onExportPathNotFound += ExportPathNotFound; return rms; });
            }
            foreach (Func<ProtectorService> create in creators)
            {
                try
                {
                    ProtectorService service = create();
                    // UserNo is set on every service, including those whose constructor already
                    // took it.
                    service.UserNo = userNo;
                    // The handler is wired before the row exists; a state change raised before
                    // Items.Add finds no row and ShowState ignores it.
                    service.TaskStateChanged += (s, message) => ShowState((ProtectorService)s);
                    services.Add(service);
                    ListViewItem item = new ListViewItem(new[] { service.Description, "", "" }) { Tag = service };
                    lvServices.Items.Add(item);
                    ShowState(service);
                }
                catch (Exception ex)
                {
                    // With no logger, a service that fails to build is dropped without any
                    // message.
                    if (logger != null)
                        logger.Write(ex);
                }
            }
        }

        private void ShowState(ProtectorService service)
        {
            // The row is matched by reference to the service in its Tag.
            ListViewItem item = lvServices.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Tag == service);
            if (item == null) return;
            item.SubItems[1].Text = service.CurrentState.ToString();
            // A service with settings shows its settings text while it is not running and its
            // status message once it runs; other services always show the status message.
            item.SubItems[2].Text = HasSettings(service) && service.CurrentState != CurrentStateEnum.Running
                ? service.SettingString : service.StatusMessage;
        }

        /// <summary>
        /// An empty message only clears the status label; any other message also opens the
        /// export-path dialog modally over this window.
        /// </summary>
        private void ExportPathNotFound(IService sender, string message)
        {
            lblStatus.Text = message;
            if (message.Length > 0)
                using (FrmRMSExportPath exportPath = new FrmRMSExportPath())
                    exportPath.ShowDialog(this);
        }

        /// <summary>
        /// Does nothing with no selection or when the service already runs. A ValidationException
        /// from the settings check or from Start is shown and the service stays stopped; other
        /// exceptions are not caught here. The row is refreshed either way.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            ProtectorService service = Selected;
            if (service == null || service.CurrentState == CurrentStateEnum.Running) return;
            try
            {
                if (HasSettings(service))
                    service.ValidateSettings();
                service.Start();
            }
            catch (ValidationException ex)
            {
                GenericMethods.FlashMessage(ex.Message, this, true);
            }
            ShowState(service);
        }

        /// <summary>
        /// Only a running service is stopped.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            ProtectorService service = Selected;
            if (service == null || service.CurrentState != CurrentStateEnum.Running) return;
            service.Stop();
            ShowState(service);
        }

        /// <summary>
        /// The row is refreshed only when the dialog returns OK; with no selection nothing happens.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            ProtectorService service = Selected;
            if (HasSettings(service) && service.ShowSettingsDialog() == DialogResult.OK)
                ShowState(service);
        }

        /// <summary>
        /// Closing is never cancelled; each running service is stopped in list order, then the
        /// monitor.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            foreach (ProtectorService service in services.Where(s => s.CurrentState == CurrentStateEnum.Running))
                service.Stop();
            monitor.stopMonitoring();
        }
    }
}
