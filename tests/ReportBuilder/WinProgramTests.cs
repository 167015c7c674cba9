/*
 * Drives the WinForms report builder in-process against a shared fixture whose Answer method sets
 * the reply to a named call and whose log the tests read back. The constructor logs in and shows a
 * new MDI main window for each test, and Dispose closes it. Tests reach private controls and
 * handlers by name through Dialogs. Modal dialogs are run through Dialogs.Run with a callback that
 * fills in and closes the form it recognises. The tests then check the texts shown, the menus, the
 * viewer and the logged SQL. Answers that a test changes only for itself, such as the trades query
 * or the save result, are put back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;
using MATCH.ReportBuilder.Win;
using MATCH.ReportBuilder.Win.UI;
using MATCH.ReportBuilder.Win.UI.Forms;
using MATCH.Tests.NewProtector;
using Xunit;
using RBApplication = MATCH.ReportBuilder.Engine.Application;

namespace MATCH.Tests.ReportBuilder
{
    /// <summary>The WinForms report builder program (008, 011): its login, main window and screens.</summary>
    [Collection("WinForms")]
    public class WinProgramTests : IDisposable
    {
        private readonly ReportBuilderFixture fixture;
        private readonly RBApplication app;
        private readonly FrmMDIMain main;

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one: it resets the
        /// REPORT_EXISTS answer to 0, logs in through the shared fixture and shows a new main
        /// window for the test to drive.
        /// </summary>
        public WinProgramTests(ReportBuilderFixture fixture)
        {
            this.fixture = fixture;
            fixture.Answer("sp_CRWorker.REPORT_EXISTS", "Exists|n:int|0");
            app = fixture.LoggedIn();
            main = new FrmMDIMain(app);
            main.Show();
        }

        /// <summary>
        /// Closes the window this test's constructor opened, once xUnit has finished the test.
        /// </summary>
        public void Dispose()
        {
            main.Dispose();
        }

        /// <summary>
        /// Finds a top-level menu by its private field name and returns the first dropdown item
        /// whose Text matches exactly, mnemonic ampersand included, as in "&amp;Manage Reports".
        /// First throws when nothing matches, and the cast throws if the match is not a menu item.
        /// </summary>
        private ToolStripMenuItem Menu(string field, string text)
        {
            return (ToolStripMenuItem)Dialogs.Field<ToolStripMenuItem>(main, field).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text);
        }

        /// <summary>
        /// Reads the current text of a status-bar label found by its field name, such as
        /// lblRowCount.
        /// </summary>
        private string Status(string label)
        {
            return Dialogs.Field<ToolStripStatusLabel>(main, label).Text;
        }

        /// <summary>
        /// Clicks the item keyed report41 under Exchange Reports and returns the one ReportViewer
        /// on the MDI child that becomes active. Single fails the test if that child holds no
        /// viewer or several.
        /// </summary>
        private ReportViewer OpenTradesByClient()
        {
            Menu("mnuReports", "Exchange Reports").DropDownItems["report41"].PerformClick();
            return main.ActiveMdiChild.Controls.OfType<ReportViewer>().Single();
        }

        [Fact]
        public void LoginScreenConnectsFromTheRegistryAndStopsAtTheLicenceCheck()
        {
            // Builds a fresh application on the registry wrapper instead of using the fixture's
            // logged-in one, so no user is signed in when the form opens.
            RBApplication windows = new RBApplication(0, new MATCH.ReportBuilder.Win.Registry());
            using (FrmLogin login = new FrmLogin(windows))
            {
                login.Show();
                // The connection combo must already hold RB before anything is typed.
                Assert.Equal("RB", Dialogs.Field<ComboBox>(login, "cboConnection").Text);
                Dialogs.Field<TextBox>(login, "txtUserCode").Text = "admin";
                // Starting the log here means log() returns only what the OK click causes.
                var log = fixture.LogFromNow();
                // Dialogs.Run returns the texts the click shows, and the licence message must be
                // the only one.
                List<string> said = Dialogs.Run(() => Dialogs.Field<Button>(login, "btnOk").PerformClick());
                Assert.Equal(new[] { "License file not found. Please contact System Administrator." }, said);
                Assert.NotEqual(DialogResult.OK, login.DialogResult);
                Assert.Null(windows.CurrentUser);
                // No logged line may contain "RPC ", so the refused login stops before any such
                // call.
                Assert.DoesNotContain("RPC ", log());
            }
        }

        [Fact]
        public void MainWindowListsReportsByCategoryAndOpensOneShowingItsQueryTimeAndRows()
        {
            ToolStripMenuItem reports = Dialogs.Field<ToolStripMenuItem>(main, "mnuReports");
            // The categories must appear in exactly this order.
            Assert.Equal(new[] { "Other Reports", "Sample Reports", "Exchange Reports" }, reports.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            // Searches each category's own items, not their submenus, for the key report42. Single
            // requires exactly one match across all categories, and the cast expects every
            // category entry to be a menu item.
            Assert.Equal("Sample trades", reports.DropDownItems.Cast<ToolStripMenuItem>().SelectMany(c => c.DropDownItems.Find("report42", false)).Single().Text);
            Assert.Equal("Trades by client", Menu("mnuReports", "Exchange Reports").DropDownItems["report41"].Text);

            ReportViewer viewer = OpenTradesByClient();
            // Packs the report id, window caption and DataView row count into one array, so a
            // single assertion reports all three on failure.
            Assert.Equal(new object[] { 41, "Trades by client", 4 }, new object[] { viewer.ReportSource.Id, main.ActiveMdiChild.Text, ((DataView)viewer.DataSource).Count });
            Assert.Equal("4 rows", Status("lblRowCount"));
            // Only the unit is checked, because the elapsed time varies from run to run.
            Assert.EndsWith(" sec", Status("lblQueryTime"));
            Assert.Equal("Idle", Status("lblStatus"));
        }

        [Fact]
        public void ReportsManagerOpensRenamesCopiesDeletesSavesAndRefreshesBesideTheMenu()
        {
            Menu("mnuTools", "&Manage Reports").PerformClick();
            FrmManageReports manager = main.MdiChildren.OfType<FrmManageReports>().Single();
            ListView list = Dialogs.Field<ListView>(manager, "lvReports");
            // This is a lambda rather than a stored item: each call looks the key up again, so if
            // the list is rebuilt it finds the current item instead of a stale one.
            Func<ListViewItem> trades = () => list.Items["CUA000_Trades by client"];
            trades().Selected = true;
            var log = fixture.LogFromNow();

            // Calls the private handlers directly, first F2 on the list and then the end of a
            // label edit carrying the new caption, as a user typing a new name would raise them.
            Dialogs.Call(manager, "listView1_KeyUp", list, new KeyEventArgs(Keys.F2));
            Dialogs.Call(manager, "listView1_AfterLabelEdit", list, new LabelEditEventArgs(trades().Index, "Client trades"));
            // The rename must reach the database with user 7 and report 41 in this exact parameter
            // order, and the main menu caption must follow it.
            Assert.Contains("@Ps_Cmd='RENAME_REPORT', @Pn_CurrentUserNo=7, @Pn_ReportId=41, @Ps_ReportName='Client trades'", log());
            Assert.Equal("Client trades", Menu("mnuReports", "Exchange Reports").DropDownItems["report41"].Text);

            // The count is taken before copying, so the copy can be checked as one more and the
            // later delete as back to this value.
            int reports = list.Items.Count;
            Dialogs.Call(manager, "copyToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Contains("@Ps_Cmd='SAVE_RPTXML'", log());
            Assert.Equal(reports + 1, list.Items.Count);
            // The copy also lands under Exchange Reports, which then holds two items.
            Assert.Equal(2, Menu("mnuReports", "Exchange Reports").DropDownItems.Count);

            string dat = Path.Combine(TestFiles.NewFolder(), "Trades.dat");
            List<string> said = Dialogs.Run(() => Dialogs.Call(manager, "saveOnDisk_Click", null, EventArgs.Empty), form =>
            {
                // Handles only the form captioned Save As and returns false for any other form.
                if (form.Text != "Save As") return false;
                // The file-name box is taken to be the first visible editable combo in the
                // dialog's control tree.
                Descendants(form).OfType<ComboBox>().First(c => c.Visible && c.DropDownStyle == ComboBoxStyle.DropDown).Text = dat;
                // BeginInvoke queues the Save click on the dialog's message loop, so it runs after
                // this callback returns. The "&" is stripped because the button caption may carry
                // a mnemonic.
                form.BeginInvoke(new Action(Descendants(form).OfType<Button>().First(b => b.Text.Replace("&", "") == "Save").PerformClick));
                return true;
            });
            Assert.Contains("Report saved successfully.", said);
            // The save must log SAVE_REPORT_ONDISK for report 41 and leave a .dat file at the
            // chosen path.
            Assert.Contains("@Ps_Cmd='SAVE_REPORT_ONDISK', @Pn_ReportId=41", log());
            Assert.True(File.Exists(dat));

            said = Dialogs.Run(() => Dialogs.Call(manager, "FrmManageReports_KeyUp", manager, new KeyEventArgs(Keys.Delete)), form =>
            {
                // The confirmation box is recognised by its private msgbox_text field, found
                // through reflection. Forms without that field are left alone.
                if (form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) == null) return false;
                form.BeginInvoke(new Action(Descendants(form).OfType<Button>().First(b => b.Text.Replace("&", "") == "Yes").PerformClick));
                return true;
            });
            // The prompt names "Trades by client", the copy's caption. Afterwards the list count
            // is back to its value before the copy and report41 is still listed once, so the copy
            // is what was deleted.
            Assert.Contains("Are you sure you want to delete 'Trades by client' report?", said);
            Assert.Contains("@Ps_Cmd='DELETE_REPORT'", log());
            Assert.Equal(reports, list.Items.Count);
            Assert.Single(Menu("mnuReports", "Exchange Reports").DropDownItems.Find("report41", false));

            // Reselects the original by its key before opening it, and the viewer that opens must
            // hold report 41.
            trades().Selected = true;
            Dialogs.Call(manager, "openReport_Click", null, EventArgs.Empty);
            Assert.Equal(41, main.ActiveMdiChild.Controls.OfType<ReportViewer>().Single().ReportSource.Id);

            log = fixture.LogFromNow();
            // F5 must log GET_REPORTS exactly twice, one log line per call. Report41's menu
            // caption must then be the one the re-read returns, not the earlier rename.
            Dialogs.Call(manager, "FrmManageReports_KeyUp", manager, new KeyEventArgs(Keys.F5));
            Assert.Equal(2, log().Split('\n').Count(l => l.Contains("@Ps_Cmd='GET_REPORTS'")));
            Assert.Equal("Trades by client", Menu("mnuReports", "Exchange Reports").DropDownItems["report41"].Text);
        }

        private static void Tab(Form preferences, string page)
        {
            // Switches the form's tab control to the named page before that page's controls are
            // used.
            Dialogs.Field<TabControl>(preferences, "tabControl1").SelectedTab = Dialogs.Field<TabPage>(preferences, page);
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            // Walks depth first, so each child comes before its own descendants. The parent itself
            // is not included.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        [Fact]
        public void ManagersPropertiesSaveOwnerCategoryRightsAndMessengerSettingThenRefresh()
        {
            // The owner list is fed two users, 7 admin and 9 dealer.
            fixture.Answer("sp_CRWorker.GET_ALLUSER", "Users|EntityId:int,EntityCode,EntityName,GroupCode|7,admin,Administrator,|9,dealer,Dealer,");
            // Rights start with one user row allowed to view only and one group row allowed
            // nothing. Row 0, the user row, is the one edited below.
            fixture.Answer("sp_CRWorker.GET_REPORT_RIGHTS",
                "Users|EntityId:int,EntityCode,EntityName,n_AllowView:bool,n_AllowModify:bool,n_AllowDelete:bool,EntityType|9,dealer,Dealer,true,false,false,U",
                "Groups|EntityId:int,EntityCode,EntityName,n_AllowView:bool,n_AllowModify:bool,n_AllowDelete:bool,EntityType|1,ops,Operations,false,false,false,G");
            foreach (string command in new[] { "SAVE_REPORT_RIGHTS", "UPDATE_ALLOWINMESSENGER" })
                fixture.Answer("sp_CRWorker." + command, "Done|n:int");
            // POSTLOGIN_INIT answers Y for messenger only for this login. The finally block puts N
            // back even if the login throws, so later logins get N.
            fixture.Answer("sp_CRWorker.POSTLOGIN_INIT", "Messenger|ParamValue|Y", "Schema|SchemaName|dbo", "Notes|GlobalHeadNote,GlobalFootNote|Daily trades,End of report");
            RBApplication messenger;
            try
            {
                messenger = fixture.LoggedIn();
            }
            finally
            {
                fixture.Answer("sp_CRWorker.POSTLOGIN_INIT", "Messenger|ParamValue|N", "Schema|SchemaName|dbo", "Notes|GlobalHeadNote,GlobalFootNote|Daily trades,End of report");
            }
            FrmMDIMain window = new FrmMDIMain(messenger);
            window.Show();
            // Opens the Tools menu's first item, and the next line requires that to have opened
            // exactly one manager.
            Dialogs.Field<ToolStripMenuItem>(window, "mnuTools").DropDownItems[0].PerformClick();
            FrmManageReports manager = window.MdiChildren.OfType<FrmManageReports>().Single();
            Dialogs.Field<ListView>(manager, "lvReports").Items["CUA000_Trades by client"].Selected = true;
            var log = fixture.LogFromNow();
            // shown stays null until the first properties form is handled. After that the callback
            // returns false for any other form, so the edits run only once.
            string[] shown = null;
            List<string> said = Dialogs.Run(() => Dialogs.Call(manager, "propertiesToolStripMenuItem_Click", null, EventArgs.Empty), form =>
            {
                if (!(form is FrmProperties) || shown != null) return false;
                // Captures owner and category as first shown, before anything is changed.
                shown = new[] { Dialogs.Field<ComboBox>(form, "cboOwner").Text, Dialogs.Field<ComboBox>(form, "cboCategory").Text };
                // Owner index 2 is the entry the log below expects as user 9. Afterwards the
                // category is set to index 0 and the user row is given modify rights, which the
                // BULK row must show as True, True, False.
                Dialogs.Field<ComboBox>(form, "cboOwner").SelectedIndex = 2;
                Dialogs.Field<ComboBox>(form, "cboCategory").SelectedIndex = 0;
                ((DataTable)Dialogs.Field<DataGridView>(form, "dgvRights").DataSource).Rows[0]["n_AllowModify"] = true;
                Dialogs.Field<CheckBox>(form, "chkAllowInMessenger").Checked = true;
                // OK is clicked through BeginInvoke so that it runs after this callback returns.
                form.BeginInvoke(new Action(Dialogs.Field<Button>(form, "btnOk").PerformClick));
                return true;
            });
            // Exactly one text must be shown, and the joined list becomes the failure message.
            Assert.True(said.Count == 1, string.Join("|", said));
            Assert.Equal(new[] { "admin", "Exchange Reports" }, shown);
            // The window is closed before the log is read, since nothing after this drives it.
            window.Dispose();
            string calls = log();
            Assert.Contains("@Ps_Cmd='UPDATE_OWNER'", calls);
            Assert.Contains("@Pn_UserId=9", calls);
            Assert.Contains("@Ps_Cmd='UPDATE_REPORTCATEGORY'", calls);
            // The rights are sent as a bulk insert into a temp table, with the edited user row
            // allowed to view and modify but not delete.
            Assert.Contains("BULK #tmp_ReportRights (EntityId, EntityCode, EntityName, n_AllowView, n_AllowModify, n_AllowDelete, EntityType) 9, 'dealer', 'Dealer', True, True, False, 'U'", calls);
            Assert.Contains("@Ps_Cmd='UPDATE_ALLOWINMESSENGER', @Pn_ReportId=41, @Pn_AllowInMessenger=1", calls);
            // OK refreshes the manager and the main window's list.
            Assert.Contains("@Ps_Cmd='GET_REPORTS'", calls.Substring(calls.IndexOf("UPDATE_ALLOWINMESSENGER")));
        }

        [Fact]
        public void GlobalPreferencesSaveMailLogoAndExportSettingsToTheRegistryAndNotesToTheDatabase()
        {
            fixture.Answer("sp_CRWorker.SAVE_GLOBAL_HEADFOOT", "Done|n:int");
            // Only this path string is stored and read back later.
            string logo = Path.Combine(TestFiles.NewFolder(), "logo.png");
            using (FrmPrefrences preferences = new FrmPrefrences(app))
            {
                preferences.Show();
                Tab(preferences, "tabEmail");
                // Pressing New, filling the account fields and pressing Save must add the account
                // name to the email combo.
                Dialogs.Field<Button>(preferences, "btnNewEmail").PerformClick();
                Dialogs.Field<TextBox>(preferences, "txtBoxEmail").Text = "reports@acme.test";
                Dialogs.Field<TextBox>(preferences, "txtBoxSMTPServer").Text = "127.0.0.1";
                Dialogs.Field<TextBox>(preferences, "txtBoxPortNo").Text = "2525";
                Dialogs.Field<TextBox>(preferences, "txtBoxSMTPUser").Text = "reports";
                Dialogs.Field<Button>(preferences, "btnSaveEmail").PerformClick();
                Assert.Contains("reports@acme.test", Dialogs.Field<ComboBox>(preferences, "comboBoxEmails").Items.Cast<string>());

                Tab(preferences, "tabCompanyLogo");
                // The logo position index 6 is saved together with the path, and the registry must
                // then hold 6.
                Dialogs.Field<ComboBox>(preferences, "comboLogoPosition").SelectedIndex = 6;
                Dialogs.Field<TextBox>(preferences, "txtBoxLogoPath").Text = logo;
                Dialogs.Field<Button>(preferences, "btnSave2").PerformClick();
                Tab(preferences, "tabExport");
                Dialogs.Field<CheckBox>(preferences, "chkBoxShowOptionForm").Checked = false;
                Dialogs.Field<TextBox>(preferences, "txtTextExportLinesPerPage").Text = "55";
                Dialogs.Field<Button>(preferences, "btnSaveExport").PerformClick();
                Tab(preferences, "tabHeadFoot");
                Dialogs.Field<TextBox>(preferences, "txtHeader").Text = "Morning trades";
                Dialogs.Field<TextBox>(preferences, "txtFooter").Text = "Confidential";
                // The log starts here so that it holds only the head and foot save.
                var log = fixture.LogFromNow();
                Dialogs.Field<Button>(preferences, "btnSaveHeadFoot").PerformClick();
                Assert.Contains("@Ps_Cmd='SAVE_GLOBAL_HEADFOOT', @Ps_GlobalHead='Morning trades', @Ps_GlobalFoot='Confidential'", log());
            }
            // A fresh registry wrapper reads back what the form wrote, so these values come from
            // the registry and not from the form.
            IRegistry registry = new MATCH.ReportBuilder.Win.Registry();
            IRegistry account = registry.OpenKey("Preferences\\email").OpenKey("reports@acme.test");
            // The port must come back as the int 2525, not as text.
            Assert.Equal(new object[] { "127.0.0.1", 2525, "reports" }, new object[] { account.GetValue("SMTPServer", ""), account.GetValue("SMTPServerPort", 0), account.GetValue("SMTPUser", "") });
            // Reads back the logo path and position, the Excel export option-form flag and the
            // text lines per page. Each default differs from the saved value, so a missing entry
            // fails the check.
            Assert.Equal(new object[] { logo, 6, false, 55 }, new object[] { registry.GetValue("Preferences\\Export@LogoPath", ""), registry.GetValue("Preferences\\Export@LogoPosition", 0),
                registry.GetValue("Preferences\\export@ShowXLSExportOptionForm", true), registry.GetValue("Preferences\\export@TextExportLinesPerPage", 70) });

            // "Logo Only" puts the logo alone in the printed page header.
            ReportViewer viewer = OpenTradesByClient();
            Assert.Equal(C1.Win.C1TrueDBGrid.ForeGroundPicturePositionEnum.PictureOnly, viewer.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition);
            // Puts the logo position back to 0, because the registry outlives this test.
            registry.SetValue("Preferences\\Export@LogoPosition", 0);
        }

        [Fact]
        public void ReportPreferencesAndNewColumnChangeTheActiveReport()
        {
            ReportViewer viewer = OpenTradesByClient();
            Report report = viewer.ReportSource;
            // The callback edits the ERS style and the report header, saving each with its own
            // button, and then closes the form.
            Dialogs.Run(() => Menu("mnuReport", "&Preferences...").PerformClick(), form =>
            {
                if (!(form is FrmPrefrences)) return false;
                ListBox styles = Dialogs.Field<ListBox>(form, "listStyleItems");
                // Selects the report's own ERS style object in the list.
                styles.SelectedItem = report.Styles["ERS"];
                // The colour is set on the button that displays it, and the asserts below show
                // that Save copies it into the selected style.
                Dialogs.Field<Button>(form, "BackColor1").BackColor = System.Drawing.Color.LightYellow;
                Dialogs.Field<Button>(form, "btnSave1").PerformClick();
                Tab(form, "tabHeadFoot");
                // The report-level option turns off the global header and footer for this report.
                Dialogs.Field<RadioButton>(form, "rbRptHeadFoot").Checked = true;
                Dialogs.Field<TextBox>(form, "txtHeader").Text = "Client trades";
                Dialogs.Field<Button>(form, "btnSaveHeadFoot").PerformClick();
                form.Close();
                return true;
            });
            // Colours are compared as ARGB because Color equality also compares names, so a named
            // colour and the same value built another way would differ. The saved style must also
            // reach the viewer's even-row style.
            Assert.Equal(System.Drawing.Color.LightYellow.ToArgb(), report.Styles["ERS"].BackColor1.ToArgb());
            Assert.Equal(System.Drawing.Color.LightYellow.ToArgb(), viewer.EvenRowStyle.BackColor.ToArgb());
            Assert.Equal(new object[] { false, "Client trades" }, new object[] { report.UseGlobalHeaderFooter, report.HeadNote });

            var log = fixture.LogFromNow();
            // step lets only the first New Column form be filled in. Any later one is answered
            // true without being touched.
            int step = 0;
            // Adds a Lot column holding 100 to the trades answer. Part 0 stays as it is, part 1
            // gains ",Lot:int" and every later part gains ",100", so "T|A,B|x,y" becomes
            // "T|A,B,Lot:int|x,y,100".
            fixture.Answer("RBV001_Trades", string.Join("|", ReportBuilderFixture.Trades.Split('|').Select((part, i) => part + (i == 0 ? "" : i == 1 ? ",Lot:int" : ",100"))));
            try
            {
                Dialogs.Run(() => Menu("mnuReport", "New &Column...").PerformClick(), form =>
                {
                    if (!(form is FrmNewColumn)) return false;
                    if (step++ > 0) return true;
                    ((FrmNewColumn)form).txtBoxColumnName.Text = "Lot";
                    // The constant 100 is added to the expression before Add creates the column.
                    // The column name and Add button are public fields set directly, and the other
                    // controls are reached through Dialogs.Field.
                    Dialogs.Field<TextBox>(form, "txtBoxConstant").Text = "100";
                    Dialogs.Field<Button>(form, "btnConstantAdd").PerformClick();
                    ((FrmNewColumn)form).btnAdd.PerformClick();
                    return true;
                });
            }
            finally
            {
                // Restores the usual trades answer even if the dialog run fails.
                fixture.Answer("RBV001_Trades", ReportBuilderFixture.Trades);
            }
            Assert.True(report.Columns["Lot"].IsCustomColumn);
            // The new column must appear in the SQL as [Lot] and show its first cell as 100.00.
            Assert.Contains("[Lot]", log());
            Assert.Equal("100.00", viewer.Columns["Lot"].CellText(0));
        }

        [Fact]
        public void ReportMenuSavesAndExportsTheActiveReportAndShowsTheEnginesRefusal()
        {
            ReportViewer viewer = OpenTradesByClient();
            var log = fixture.LogFromNow();
            // A successful save shows no message at all.
            Assert.Empty(Dialogs.Run(() => Menu("mnuReport", "&Save").PerformClick()));
            string calls = log();
            // The save sends INIT_SAVE_RPT with the stored name and id first, then the report XML,
            // and then commits.
            Assert.Contains("@Ps_Cmd='INIT_SAVE_RPT', @Ps_ReportName='CUA000_Trades by client', @Pn_ReportId=41", calls);
            Assert.Contains("@Ps_Cmd='SAVE_RPTXML', @Ps_RptXml='<Report version=\"2.0\"><columns><column name=\"SOYOAN_Client Name\"", calls);
            Assert.Contains("COMMIT TRANSACTION", calls);

            List<string> said;
            // Makes SAVE_RPTXML return an error row. The finally block restores the normal answer,
            // a saved id of 44.
            fixture.Answer("sp_CRWorker.SAVE_RPTXML", "Error|Number:int,Message,State:int|50002,You may not change this report.,30");
            try
            {
                said = Dialogs.Run(() => Menu("mnuReport", "&Save").PerformClick());
            }
            finally
            {
                fixture.Answer("sp_CRWorker.SAVE_RPTXML", "Saved|ReportId:int|44");
            }
            // The text shown starts with the program's own line, then CR LF, then the engine's
            // message.
            Assert.Contains(said, s => s.StartsWith("Unable to save report.\r\nYou may not change this report."));

            string txt = Path.Combine(TestFiles.NewFolder(), "trades.txt");
            said = Dialogs.Run(() => Menu("mnuReport", "&Export...").PerformClick(), form =>
            {
                if (form.Text != "Save As") return false;
                // The file-type combo is the one that lists a "Text file" entry, and index 2 is
                // selected in it.
                Descendants(form).OfType<ComboBox>().First(c => c.Items.Cast<object>().Any(i => i.ToString().StartsWith("Text file"))).SelectedIndex = 2;
                Descendants(form).OfType<ComboBox>().First(c => c.Visible && c.DropDownStyle == ComboBoxStyle.DropDown).Text = txt;
                form.BeginInvoke(new Action(Descendants(form).OfType<Button>().First(b => b.Text.Replace("&", "") == "Save").PerformClick));
                return true;
            });
            // Only the Save As caption is reported, so the export itself shows no message.
            Assert.Equal(new[] { "Save As" }, said);
            string text = File.ReadAllText(txt);
            // The text export puts columns between pipes and writes a line for each group header.
            Assert.Contains("|Trade Date|Qty|  Amount|", text);
            Assert.Contains("|Client Name: BETA", text);
        }

        [Fact]
        public void ColumnsMissingFromTheBaseViewAreRemovedThroughColumnRebindAndTheReportOpens()
        {
            // With no column in error the screen opens on an empty list.
            using (FrmColumnRebind none = new FrmColumnRebind(app.OpenReport(41)))
                none.Show();

            // Answers the trades query with an invalid-column error for IONONN_Qty, so opening the
            // report leads to the Column binding screen.
            fixture.Answer("RBV001_Trades", "Error|Number:int,Message|207,Invalid column name 'IONONN_Qty'.");
            List<string> said;
            string inError = null;
            try
            {
                said = Dialogs.Run(() => Menu("mnuReports", "Exchange Reports").DropDownItems["report41"].PerformClick(), form =>
                {
                    if (!(form is FrmColumnRebind)) return false;
                    DataGridView errors = Dialogs.Field<DataGridView>(form, "dgvErrorCols");
                    // Collects the first cell of each error row, and only Qty may be listed.
                    inError = string.Join(",", errors.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                    // Marks the column in error for removal.
                    errors.Rows[0].Cells["txtNewColum"].Value = "<Remove>";
                    // Before OK is pressed, the trades answer is switched to one without Qty, so
                    // the reopen succeeds with two rows.
                    fixture.Answer("RBV001_Trades", "Trades|Client Name,Trade Date:datetime,Amount:decimal|ACME,2026-01-05,1000.50|BETA,2026-01-10,500.00");
                    form.BeginInvoke(new Action(Dialogs.Field<Button>(form, "btnOk").PerformClick));
                    return true;
                });
            }
            finally
            {
                // Restores the usual trades answer whatever happened in the dialog.
                fixture.Answer("RBV001_Trades", ReportBuilderFixture.Trades);
            }
            // The Column binding caption may appear more than once, but it must be the only
            // caption shown.
            Assert.Equal(new[] { "Column binding" }, said.Distinct());
            Assert.Equal("Qty", inError);
            ReportViewer viewer = main.ActiveMdiChild.Controls.OfType<ReportViewer>().Single();
            // Qty must be gone from the report's columns, and the status bar must show the two
            // rows of the replacement answer.
            Assert.Null(viewer.ReportSource.Columns["Qty"]);
            Assert.Equal("2 rows", Status("lblRowCount"));
        }
    }
}
