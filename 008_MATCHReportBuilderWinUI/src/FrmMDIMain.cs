/*
 * Drives report viewing around one engine Application that it also passes to its dialogs.
 * LoadReports rebuilds the Reports menu with one submenu per category and files each report under
 * its category; clicking a report goes to OpenReport, which puts a ReportViewer in a maximized MDI
 * child and fills it through loadReport. The Report menu handlers act on the viewer in the active
 * child and do nothing when there is none. Menu items are found again by the keys "category"+id
 * and "report"+id, so the add, delete and rename methods must build keys with the same prefixes.
 * Closing the window calls the engine's Exit.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;
using MATCH.ReportBuilder.Engine.Export;
using MATCH.ReportBuilder.Win.UI.Forms;

namespace MATCH.ReportBuilder.Win.UI
{
    /// <summary>
    /// The report builder's main window: an MDI container whose Reports menu lists the reports by
    /// category and opens each in a report viewer as a child window; Report holds the active
    /// report's new custom column and preferences, and saves, exports and prints it; Tools opens
    /// the reports manager and the global preferences. The status bar shows the state, the last
    /// query's time and its row count.
    /// </summary>
    public class FrmMDIMain : Form, IFrmMDIMain
    {
        private MenuStrip menuStrip;
        private ToolStripMenuItem mnuReports;
        private ToolStripMenuItem mnuReport;
        private ToolStripMenuItem mnuTools;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel lblStatus;
        private ToolStripStatusLabel lblQueryTime;
        private ToolStripStatusLabel lblRowCount;
        /// <summary>
        /// The engine session. Menus, report opening and shutdown all go through it, and the
        /// constructor reads its CurrentUser for the title.
        /// </summary>
        private MATCH.ReportBuilder.Engine.Application app;

        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.mnuReports = new ToolStripMenuItem("&Reports");
            this.mnuReport = new ToolStripMenuItem("Re&port");
            this.mnuTools = new ToolStripMenuItem("&Tools");
            this.statusStrip = new StatusStrip();
            this.lblStatus = new ToolStripStatusLabel("Idle") { Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            this.lblQueryTime = new ToolStripStatusLabel();
            this.lblRowCount = new ToolStripStatusLabel();
            this.mnuReport.DropDownItems.Add("New &Column...", null, new EventHandler(this.newColumn_Click));
            this.mnuReport.DropDownItems.Add("&Preferences...", null, new EventHandler(this.reportPreferences_Click));
            this.mnuReport.DropDownItems.Add("&Save", null, new EventHandler(this.save_Click));
            this.mnuReport.DropDownItems.Add("&Export...", null, new EventHandler(this.export_Click));
            this.mnuReport.DropDownItems.Add("P&rint...", null, new EventHandler(this.print_Click));
            this.mnuTools.DropDownItems.Add("&Manage Reports", null, new EventHandler(this.manageReports_Click));
            this.mnuTools.DropDownItems.Add("&Preferences...", null, new EventHandler(this.preferences_Click));
            this.menuStrip.Items.AddRange(new ToolStripItem[] { mnuReports, mnuReport, mnuTools });
            this.statusStrip.Items.AddRange(new ToolStripItem[] { lblStatus, lblQueryTime, lblRowCount });
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip;
            this.Name = "FrmMDIMain";
            this.Size = new System.Drawing.Size(1024, 700);
            this.Text = "MATCH Report Builder";
            this.WindowState = FormWindowState.Maximized;
        }

        public FrmMDIMain(MATCH.ReportBuilder.Engine.Application App)
        {
            InitializeComponent();
            app = App;
            Text += " - " + app.CurrentUser.Name;
            // Runs after app is assigned, because LoadReports reads categories and reports from
            // it.
            LoadReports();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Exit is called after the base method has raised FormClosed, so handlers of that
            // event still see a live engine.
            app.Exit();
        }

        #region IFrmMDIMain Members

        public void LoadReports()
        {
            LoadReports(app.GetReports());
        }

        public void LoadReports(ReportInfo[] reports)
        {
            // Clearing first lets the menu be rebuilt without duplicating items.
            mnuReports.DropDownItems.Clear();
            // Categories are added first so that AddReportMenuItem can find their submenus by key.
            foreach (ReportCategory category in app.ReportCategories)
                mnuReports.DropDownItems.Add(new ToolStripMenuItem(category.Name) { Name = "category" + category.Id });
            foreach (ReportInfo rptInfo in reports)
                AddReportMenuItem(rptInfo);
        }

        public void OpenReport(int ReportId)
        {
            try
            {
                SetStatusBarText("Opening report...");
                Report rpt = app.OpenReport(ReportId);
                Form child = new Form { MdiParent = this, Text = rpt.Caption, WindowState = FormWindowState.Maximized };
                ReportViewer viewer = new ReportViewer { Dock = DockStyle.Fill };
                child.Controls.Add(viewer);
                // The child is shown before loading. If the load throws, the catch below reports
                // the error and the child window stays open.
                child.Show();
                viewer.ReportSource = rpt;
                loadReport(viewer, true);
            }
            catch (Exception ex)
            {
                SetStatusBarText("Idle");
                MessageBox.Show("Unable to open report.\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        public void AddReportMenuItem(Report rpt)
        {
            // Turns a Report into its ReportInfo by fetching the reports with its id and taking
            // the first entry.
            AddReportMenuItem(app.GetReports(rpt.Id)[0]);
        }

        public void AddReportMenuItem(ReportInfo rptInfo)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(rptInfo.Caption) { Name = "report" + rptInfo.Id, Tag = rptInfo };
            // The handler captures this rptInfo, so each item opens its own report.
            item.Click += delegate { OpenReport(rptInfo.Id); };
            categoryItems(rptInfo).Add(item);
        }

        public void DeleteReportMenuItem(ReportInfo rptInfo)
        {
            // RemoveByKey leaves the collection unchanged when no item has that key.
            categoryItems(rptInfo).RemoveByKey("report" + rptInfo.Id);
        }

        public void RenameReportMenuItem(ReportInfo rptInfo, string NewName)
        {
            foreach (ToolStripItem item in categoryItems(rptInfo).Find("report" + rptInfo.Id, false))
                item.Text = NewName;
        }

        /// <summary>The report's category submenu, or the Reports menu for a category it does not list.</summary>
        private ToolStripItemCollection categoryItems(ReportInfo rptInfo)
        {
            // Searches only the Reports menu's direct items, where the category submenus are, e.g.
            // "category3" for category id 3.
            ToolStripItem[] category = mnuReports.DropDownItems.Find("category" + rptInfo.ReportCategory.Id, false);
            return category.Length > 0 ? ((ToolStripMenuItem)category[0]).DropDownItems : mnuReports.DropDownItems;
        }

        public void SetStatusBarText(string message)
        {
            lblStatus.Text = message;
            // Repaints the strip at once, because the text is often set just before a blocking
            // call on the UI thread such as app.OpenReport.
            statusStrip.Refresh();
        }

        public void SetQueryTime(string message)
        {
            lblQueryTime.Text = message;
        }

        public void SetRowCount(int count)
        {
            lblRowCount.Text = count + " rows";
        }

        #endregion

        /// <summary>
        /// Fetches the viewer's report and shows its time and rows. When the report's columns are
        /// missing from its base views, they are rebound first through FrmColumnRebind.
        /// </summary>
        private void loadReport(ReportViewer viewer, bool callDependentSP)
        {
            SetStatusBarText("Loading " + viewer.ReportSource.Caption + "...");
            // The stopwatch also runs while the rebind dialog is open, so the time shown includes
            // that wait.
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                viewer.LoadReport(callDependentSP);
            }
            catch (InvalidColumnsException)
            {
                // After the dialog rebinds the columns, the load is retried once. A second
                // InvalidColumnsException is not caught here and goes to the caller.
                using (FrmColumnRebind dlg = new FrmColumnRebind(viewer.ReportSource))
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        SetStatusBarText("Idle");
                        return;
                    }
                viewer.LoadReport(callDependentSP);
            }
            // For example, 1.2345 seconds is shown as "1.23 sec".
            SetQueryTime(watch.Elapsed.TotalSeconds.ToString("0.00") + " sec");
            // The row count comes from the viewer's DataSource cast to DataView.
            SetRowCount(((DataView)viewer.DataSource).Count);
            SetStatusBarText("Idle");
        }

        private ReportViewer activeViewer
        {
            // The first ReportViewer directly inside the active child, or null when no child is
            // active or it holds none.
            get { return ActiveMdiChild == null ? null : ActiveMdiChild.Controls.OfType<ReportViewer>().FirstOrDefault(); }
        }

        private void newColumn_Click(object sender, EventArgs e)
        {
            ReportViewer viewer = activeViewer;
            if (viewer == null) return;
            using (FrmNewColumn dlg = new FrmNewColumn(viewer.ReportSource))
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    loadReport(viewer, false);
        }

        private void reportPreferences_Click(object sender, EventArgs e)
        {
            ReportViewer viewer = activeViewer;
            if (viewer == null) return;
            using (FrmPrefrences dlg = new FrmPrefrences(viewer.ReportSource))
                dlg.ShowDialog(this);
            // Styles are reloaded after the dialog closes, whatever its result.
            viewer.ReloadStyles();
        }

        private void save_Click(object sender, EventArgs e)
        {
            ReportViewer viewer = activeViewer;
            if (viewer == null) return;
            try
            {
                viewer.ReportSource.Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to save report.\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>The export formats in the order of the export dialog's filter.</summary>
        private static readonly ExportFormats[] exportFormats = { ExportFormats.CSV, ExportFormats.HTM, ExportFormats.TXT, ExportFormats.XLS, ExportFormats.PDF };

        private void export_Click(object sender, EventArgs e)
        {
            ReportViewer viewer = activeViewer;
            if (viewer == null) return;
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "CSV file (*.csv)|*.csv|HTML file (*.htm)|*.htm|Text file (*.txt)|*.txt|Excel file (*.xls)|*.xls|PDF file (*.pdf)|*.pdf";
                dlg.FileName = viewer.ReportSource.Caption;
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // FilterIndex is one-based, so the second filter entry, HTML, maps to
                    // exportFormats[1], which is HTM. The filter string and the array must keep
                    // the same order.
                    viewer.ReportSource.Export(exportFormats[dlg.FilterIndex - 1], dlg.FileName, viewer);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to export report.\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private void print_Click(object sender, EventArgs e)
        {
            ReportViewer viewer = activeViewer;
            if (viewer != null) viewer.Print();
        }

        private void manageReports_Click(object sender, EventArgs e)
        {
            // Shown modeless with this window passed in, so the main window stays usable while the
            // manager is open.
            new FrmManageReports(app, this).Show();
        }

        private void preferences_Click(object sender, EventArgs e)
        {
            // The same dialog as the report preferences, but built from the Application instead of
            // a report.
            using (FrmPrefrences dlg = new FrmPrefrences(app))
                dlg.ShowDialog(this);
        }
    }
}
