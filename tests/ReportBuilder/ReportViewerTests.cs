/*
 * Drives the report viewer grid through report 41 from ReportBuilderFixture. It covers the SQL
 * sent when a report is fetched, the grouping, sorting, aggregates, styles and filters the grid
 * shows, the column menu, the formatting, rounding, custom column and rename dialogs, and
 * printing. Menu actions are reached as a user would reach them: a synthetic right-click on a
 * column heading selects the column, and the menu item, fetched by field name, is then clicked.
 * Dialogs are answered by a handler passed to Dialogs.Run, with a step counter so that it fills
 * and confirms a form only once. Checks read the grid's shown texts, the Report model and the
 * logged SQL with its whitespace collapsed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using C1.Win.C1TrueDBGrid;
using MATCH.ReportBuilder.Engine;
using MATCH.ReportBuilder.Win;
using MATCH.ReportBuilder.Win.UI.Forms;
using MATCH.Tests.NewProtector;
using Xunit;
using RBApplication = MATCH.ReportBuilder.Engine.Application;

namespace MATCH.Tests.ReportBuilder
{
    /// <summary>
    /// Runs one at a time with the other WinForms tests, which share the fixture's server, answers
    /// and registry.
    /// </summary>
    [Collection("WinForms")]
    public class ReportViewerTests
    {
        private readonly ReportBuilderFixture fixture;

        public ReportViewerTests(ReportBuilderFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>The data rows' texts of a column, as the grid shows them.</summary>
        private static string[] Shown(ReportViewer viewer, string column)
        {
            // Only data rows are kept, so i counts data rows with group rows skipped; e.g. the
            // three ACME rows are positions 0 to 2.
            return viewer.Splits[0].Rows.Where(r => r.RowType == RowTypeEnum.DataRow)
                .Select((r, i) => viewer.Columns[column].CellText(i)).ToArray();
        }

        private static string[] GroupTexts(ReportViewer viewer)
        {
            // Each group row becomes level:text:first-last, e.g. 0:ACME:0-2 for a top-level group
            // over data rows 0 to 2.
            return viewer.Splits[0].Rows.OfType<GroupRow>().Select(g => g.Level + ":" + g.GroupedText + ":" + g.StartIndex + "-" + g.EndIndex).ToArray();
        }

        /// <summary>A right-click on the column's heading, which selects it for the column menu.</summary>
        private static void RightClickHeading(ReportViewer viewer, string column)
        {
            // The column's position among the display columns, matched by caption.
            int index = viewer.Splits[0].DisplayColumns.ToList().FindIndex(d => d.DataColumn.Caption == column);
            // The first x from 0 to 1999 that falls in that column, plus 3 to be inside its left
            // edge; First throws if no such x exists.
            int x = Enumerable.Range(0, 2000).First(p => viewer.ColContaining(p) == index) + 3;
            // A fixed offset from the grid's top, taken to fall within the heading row.
            int y = viewer.Font.Height + 6 + 12 + 4;
            // The mouse-down selects the column, and the menu's Opening handler is then run
            // directly so its items are set for that selection without showing the menu.
            Dialogs.Call(viewer, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, x, y, 0));
            Dialogs.Call(viewer, "contextMenuStrip1_Opening", viewer.ContextMenuStrip, new CancelEventArgs());
        }

        private static ToolStripMenuItem Item(ReportViewer viewer, string name)
        {
            return Dialogs.Field<ToolStripMenuItem>(viewer, name);
        }

        [Fact]
        public void OpenedReportFetchesThroughItsSqlAndShowsGroupsAggregatesAndStyles()
        {
            RBApplication app = fixture.LoggedIn();
            var log = fixture.LogFromNow();
            // The caption and the filter text Qty>0 come from the XML in the OPEN_RPT answer.
            Report report = app.OpenReport(41);
            Assert.Equal(new[] { "Trades by client", "Qty>0" }, new[] { report.Caption, report.FilterText });
            ReportViewer viewer = fixture.Show(report);
            using (viewer.FindForm())
            {
                // Whitespace is collapsed so the multi-line SQL matches the one-line strings
                // below.
                string calls = Regex.Replace(log(), @"\s+", " ");
                Assert.Contains("@Ps_Cmd='OPEN_RPT', @Pn_ReportId=41, @Pn_CurrentUserNo=7", calls);
                Assert.Contains("SQL SET NOEXEC ON", calls);
                // The base view's dependent exec is sent with <CurrentLoggedInEntityNo> replaced
                // by the user number 7.
                Assert.Contains("SQL exec sp_RBTrades 7", calls);
                // The SELECT aliases each field by its caption, converts the date with style 105
                // (dd-mm-yyyy) and turns the Qty filter into a WHERE clause.
                Assert.Contains("SQL SET NOEXEC OFF SET ARITHABORT OFF SET ANSI_WARNINGS OFF SET ARITHIGNORE ON SELECT RBV001_Trades.SONONN_ClientName [Client Name], " +
                    "convert(datetime,RBV001_Trades.DONONN_TradeDate,105) [Trade Date], RBV001_Trades.IONONN_Qty [Qty], RBV001_Trades.NONONN_Amount [Amount] " +
                    "FROM RBV001_Trades WHERE RBV001_Trades.IONONN_Qty>0", calls);

                Assert.Equal(new[] { "Client Name", "Trade Date", "Qty", "Amount" }, viewer.Columns.Select(c => c.Caption));
                Assert.Equal("Client Name", viewer.GroupedColumns.Single().Caption);
                // Rows are grouped by client: ACME covers data rows 0 to 2 and BETA row 3.
                Assert.Equal(new[] { "0:ACME:0-2", "0:BETA:3-3" }, GroupTexts(viewer));
                // Groups start collapsed, so only the two group rows exist.
                Assert.All(viewer.Splits[0].Rows, r => Assert.Equal(RowTypeEnum.CollapsedGroupRow, r.RowType));
                viewer.ExpandAll();
                // Two group rows plus four data rows.
                Assert.Equal(6, viewer.Splits[0].Rows.Count);
                // Dates are shown as dd-MM-yyyy and sorted newest first within each client.
                Assert.Equal(new[] { "20-01-2026", "12-01-2026", "05-01-2026", "10-01-2026" }, Shown(viewer, "Trade Date"));
                Assert.Equal(new[] { "None", "None", "Max", "Sum" }, viewer.Columns.Select(c => c.Aggregate.ToString()));
                // The footer sums all four amounts, 1000.50 + 250.25 + 500.00 + 300.00 = 2050.75,
                // in the column's default numeric format.
                Assert.Equal(2050.75.ToString(Column.DefaultNumericFormat), viewer.Columns["Amount"].FooterText);
                viewer.CollapseAll(true);
                Assert.Equal(2, viewer.Splits[0].Rows.Count);

                // Even rows take their colour from the ERS style in the report XML.
                Assert.Equal(Color.Honeydew.ToArgb(), viewer.EvenRowStyle.BackColor.ToArgb());
                report.Styles["CHS"].ForeColor = Color.Navy;
                // After ReloadStyles, the changed CHS style shows as the heading colour.
                viewer.ReloadStyles();
                Assert.Equal(Color.Navy.ToArgb(), viewer.HeadingStyle.ForeColor.ToArgb());
                Assert.Equal(AlignHorzEnum.Far, viewer.Splits[0].DisplayColumns["Amount"].Style.HorizontalAlignment);
                // A heading's width includes any foreground image, so that image's width is taken
                // off before comparing with the XML widths.
                Assert.Equal(new[] { 120, 90, 60, 100 }, viewer.Splits[0].DisplayColumns.Select(d => d.Width - (d.HeadingStyle.ForegroundImage == null ? 0 : d.HeadingStyle.ForegroundImage.Width)));
            }
        }

        [Fact]
        public void ColumnMenuSortsGroupsAndSetsAggregatesAndTheFilterBarFilters()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            ReportViewer viewer = fixture.Show(report);
            using (viewer.FindForm())
            {
                // Expanded so that data rows exist for Shown.
                viewer.ExpandAll();
                RightClickHeading(viewer, "Amount");
                Assert.Equal("Amount", viewer.SelectedCols.Single().Caption);
                Assert.Equal("BaseColumn: Amount", Item(viewer, "baseColumnCaptionMenuItem").Text);
                // For the decimal Amount column, rounding is offered and aggregates are enabled;
                // Sum is ticked from the XML.
                Assert.True(Item(viewer, "roundOffByToolStripMenuItem").Available && Item(viewer, "aggregateToolStripMenuItem").Enabled);
                Assert.True(Item(viewer, "sUMToolStripMenuItem").Checked);

                Item(viewer, "tsSingleSortDesc").PerformClick();
                // Within each client group the rows are now by Amount descending, 1000.50, 300.00,
                // 250.25 for ACME and then 500.00 for BETA.
                Assert.Equal(new[] { "1,000.50", "300.00", "250.25", "500.00" }, Shown(viewer, "Amount"));
                // The single sort replaces the Trade Date sort from the XML.
                Assert.Equal(SortTypes.None, report.Columns["Trade Date"].SortType);
                Item(viewer, "aVGToolStripMenuItem").PerformClick();
                // The aggregate item writes through to the report column.
                Assert.Equal(AggregateTypes.Average, report.Columns["Amount"].AggregateType);

                RightClickHeading(viewer, "Qty");
                // No rounding item is offered for the int Qty column.
                Assert.False(Item(viewer, "roundOffByToolStripMenuItem").Available);
                Item(viewer, "menuItemGrandMax").PerformClick();
                // Grand Max puts the largest Qty in the footer: 40, from 10, 40, 5 and 20.
                Assert.Equal("40", viewer.Columns["Qty"].FooterText);

                RightClickHeading(viewer, "Trade Date");
                Assert.True(Item(viewer, "monthWiseToolStripMenuItem").Available);
                // Grouping by Trade Date adds it as the second level after Client Name.
                Item(viewer, "groupByToolStripMenuItem").PerformClick();
                Assert.Equal(new[] { 1, 2 }, new[] { report.Columns["Client Name"].GroupingOrder, report.Columns["Trade Date"].GroupingOrder });
                Assert.Equal(new[] { "Client Name", "Trade Date" }, report.Columns.GetGroupedColumnCaption());
                viewer.ExpandAll();
                // Each client now has second-level date groups, each over one data row: three for
                // ACME and one for BETA.
                Assert.Equal(new[] { "0:ACME:0-2", "1:05-01-2026:0-0", "1:12-01-2026:1-1", "1:20-01-2026:2-2", "0:BETA:3-3", "1:10-01-2026:3-3" }, GroupTexts(viewer));

                // Filter text AC keeps the three ACME rows.
                viewer.Columns["Client Name"].FilterText = "AC";
                Assert.Equal(new[] { "ACME", "ACME", "ACME" }, Shown(viewer, "Client Name"));
                // The footer follows the filter, 1000.50 + 250.25 + 300.00 = 1550.75, and returns
                // to 2050.75 once the filters are cleared.
                Assert.Equal(1550.75.ToString(Column.DefaultNumericFormat), viewer.Columns["Amount"].FooterText);
                viewer.ClearFilters();
                Assert.Equal(2050.75.ToString(Column.DefaultNumericFormat), viewer.Columns["Amount"].FooterText);
            }
        }

        [Fact]
        public void GridAndSqlAggregatesSetInEitherOrderAreBothKept()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            Column amount = report.Columns["Amount"], qty = report.Columns["Qty"];
            // The two types are set in opposite orders on the two columns, and both columns keep
            // both values, so neither setter overwrites the other.
            amount.SqlAggregateType = AggregateTypes.Max;
            amount.AggregateType = AggregateTypes.Sum;
            qty.AggregateType = AggregateTypes.Sum;
            qty.SqlAggregateType = AggregateTypes.Max;
            Assert.Equal(new[] { AggregateTypes.Sum, AggregateTypes.Max, AggregateTypes.Sum, AggregateTypes.Max },
                new[] { amount.AggregateType, amount.SqlAggregateType, qty.AggregateType, qty.SqlAggregateType });
        }

        [Fact]
        public void ColumnDialogsFormatRoundAddACustomColumnAndRename()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            ReportViewer viewer = fixture.Show(report);
            using (viewer.FindForm())
            {
                RightClickHeading(viewer, "Amount");
                // The handler fills and confirms the form on its first call only; later calls just
                // return true.
                int step = 0;
                Dialogs.Run(() => Item(viewer, "colFormattingToolStripMenuItem").PerformClick(), form =>
                {
                    if (step++ > 0) return true;
                    Dialogs.Field<TextBox>(form, "txtWidth").Text = "150";
                    // Index 2 of the alignment list gives Center, as asserted below.
                    Dialogs.Field<ComboBox>(form, "cboAlignment").SelectedIndex = 2;
                    Dialogs.Field<ComboBox>(form, "cboFormat").Text = "#,##0.0";
                    Dialogs.Field<Button>(form, "btnOk").PerformClick();
                    return true;
                });
                C1DisplayColumn amount = viewer.Splits[0].DisplayColumns["Amount"];
                Assert.Equal(new object[] { 150, "#,##0.0", AlignHorzEnum.Center }, new object[] { amount.Width, amount.DataColumn.NumberFormat, amount.Style.HorizontalAlignment });
                // With the format #,##0.0, the amount 1000.50 shows as 1,000.5.
                Assert.Contains("1,000.5", Enumerable.Range(0, viewer.RowCount).Select(i => amount.DataColumn.CellText(i)));

                // The log is taken here so the SQL of the refetch after rounding can be checked.
                var log = fixture.LogFromNow();
                System.Collections.Generic.List<string> said;
                step = 0;
                Dialogs.Run(() => Item(viewer, "roundOffByToolStripMenuItem").PerformClick(), form =>
                {
                    if (step++ > 0) return true;
                    // Index 0 is Round, and 3 digits become numeric(28,3) in the SELECT.
                    Dialogs.Field<ComboBox>(form, "cboRoundingType").SelectedIndex = 0;
                    Dialogs.Field<NumericUpDown>(form, "numDigits").Value = 3;
                    Dialogs.Field<Button>(form, "btnOk").PerformClick();
                    return true;
                });
                Assert.Equal(new object[] { RoundingTypes.Round, 3 }, new object[] { report.Columns["Amount"].RoundingType, report.Columns["Amount"].RoundingOrTruncateUpto });
                Assert.Contains("convert(numeric(28,3),RBV001_Trades.NONONN_Amount) [Amount]", Regex.Replace(log(), @"\s+", " "));

                RightClickHeading(viewer, "Trade Date");
                step = 0;
                Dialogs.Run(() => Item(viewer, "colFormattingToolStripMenuItem").PerformClick(), form =>
                {
                    if (step++ > 0) return true;
                    // Month is chosen as the grouping interval of the date column.
                    Dialogs.Field<ComboBox>(form, "cboGroupingInterval").SelectedItem = GroupingIntervals.Month;
                    Dialogs.Field<Button>(form, "btnOk").PerformClick();
                    return true;
                });
                Assert.Equal(GroupingIntervals.Month, report.Columns["Trade Date"].GroupingInterval);

                // The base view answer gains a Double Qty column for the refetch that includes the
                // custom column; only the first row gets a value, 20, its Qty of 10 times 2; the
                // finally restores the answer for later tests.
                fixture.Answer("RBV001_Trades", ReportBuilderFixture.Trades.Replace("Amount:decimal", "Amount:decimal,Double Qty:decimal").Replace("|ACME,2026-01-05,10,1000.50", "|ACME,2026-01-05,10,1000.50,20"));
                try
                {
                    step = 0;
                    said = Dialogs.Run(() => new FrmNewColumn(report).ShowDialog(), form =>
                    {
                        if (!(form is FrmNewColumn)) return false;
                        if (step++ > 0) return true;
                        ((FrmNewColumn)form).txtBoxColumnName.Text = "Double Qty";
                        ListBox columns = Dialogs.Field<ListBox>(form, "listBoxColumnCaptions");
                        columns.SelectedItem = report.Columns["Qty"];
                        Dialogs.Call(form, "listBoxColumnCaptions_MouseDoubleClick", columns, new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0));
                        Dialogs.Field<Button>(form, "btnOp3").PerformClick();
                        Dialogs.Field<TextBox>(form, "txtBoxConstant").Text = "2";
                        Dialogs.Field<Button>(form, "btnConstantAdd").PerformClick();
                        ((FrmNewColumn)form).btnAdd.PerformClick();
                        return true;
                    });
                    // The only distinct text collected during the dialog is Add Custom Column,
                    // which rules out any other message.
                    Assert.Equal(new[] { "Add Custom Column" }, said.Distinct());
                    Column custom = report.Columns["Double Qty"];
                    // A custom column is named by its SQL expression, wrapped in ISNULL with a
                    // default of 0.
                    Assert.Equal(new object[] { true, "ISNULL(RBV001_Trades.IONONN_Qty*2,0)" }, new object[] { custom.IsCustomColumn, custom.Name });
                    // LoadReport(false) refetches, and the SELECT now carries the expression
                    // aliased by its caption.
                    viewer.LoadReport(false);
                    Assert.Contains("ISNULL(RBV001_Trades.IONONN_Qty*2,0) [Double Qty]", Regex.Replace(log(), @"\s+", " "));
                    // Custom column headings are drawn in red.
                    Assert.Equal(Color.Red.ToArgb(), viewer.Splits[0].DisplayColumns["Double Qty"].HeadingStyle.ForeColor.ToArgb());
                    RightClickHeading(viewer, "Double Qty");
                    Assert.True(Item(viewer, "editColumnExpressionToolStripMenuItem").Available);
                }
                finally
                {
                    fixture.Answer("RBV001_Trades", ReportBuilderFixture.Trades);
                }

                RightClickHeading(viewer, "Amount");
                step = 0;
                said = Dialogs.Run(() => Item(viewer, "changeSelectedColumnCaptionToolStripMenuItem").PerformClick(), form =>
                {
                    if (!(form is FrmRenameColumn)) return false;
                    // Stops after two tries, and waits while another visible modal form, such as
                    // the caption error, is open.
                    if (step > 1 || System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f != form && f.Modal && f.Visible)) return true;
                    // The first try, Net_Amount, is rejected for its underscore; the second is Net
                    // Amount.
                    Dialogs.Field<TextBox>(form, "txtCaption").Text = step++ == 0 ? "Net_Amount" : "Net Amount";
                    // Clicked after this tick, so that the timer can close the message box it may show.
                    form.BeginInvoke(new Action(Dialogs.Field<Button>(form, "btnOk").PerformClick));
                    return true;
                });
                // The rejected caption brought this message.
                Assert.Contains("Column caption should not contain _[].,", said);
                // The rename reaches the grid column, the report's columns and the table the grid
                // is bound to.
                Assert.Equal("Net Amount", viewer.SelectedCols.Single().Caption);
                Assert.NotNull(report.Columns["Net Amount"]);
                Assert.True(((DataView)viewer.DataSource).Table.Columns.Contains("Net Amount"));
            }
        }

        [Fact]
        public void PrintPrintsTheShownReportOnTheChosenPrinter()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            ReportViewer viewer = fixture.Show(report);
            string printed = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Start is set a second back, so a job stamped within the same second still counts.
            DateTime start = DateTime.Now.AddSeconds(-1);
            using (viewer.FindForm())
            {
                bool clicked = false;
                // The handler clicks OK on the Print dialog once, through BeginInvoke so that the
                // click runs after the handler returns; clicked stops later calls from clicking
                // again.
                Dialogs.Run(() => viewer.Print(), form =>
                {
                    Button ok = form.Text == "Print" ? form.AcceptButton as Button : null;
                    if (ok != null && !clicked)
                        form.BeginInvoke(new Action(ok.PerformClick));
                    clicked |= ok != null;
                    return true;
                });
            }
            // The CUPS PDF printer writes the job into ~/PDF.
            System.IO.FileInfo job = null;
            // Checks up to 100 times, 200 ms apart (about 20 seconds), for a non-empty PDF newer
            // than start.
            for (int i = 0; i < 100 && job == null; i++, System.Threading.Thread.Sleep(200))
                job = System.IO.Directory.Exists(printed) ? new System.IO.DirectoryInfo(printed).GetFiles("*.pdf").FirstOrDefault(f => f.LastWriteTime > start && f.Length > 0) : null;
            Assert.NotNull(job);
            System.Threading.Thread.Sleep(500);
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(job.FullName))
            {
                // The words of page 1 are joined with spaces so multi-word texts such as the group
                // line can be matched.
                string text = string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text));
                Assert.Contains("Trades by client", text);
                // The client group line, here for ACME, appears in the printed output.
                Assert.Contains("Client Name: ACME", text);
            }
            job.Delete();
        }
    }
}
