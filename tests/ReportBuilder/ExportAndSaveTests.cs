/*
 * Checks the report engine's exports and saves against canned database replies held by a shared
 * fixture. Each test logs in and opens report 41. It then exports the report straight from the
 * engine (CSV, PDF) or through a shown viewer with every group expanded (HTM, TXT, XLS), and reads
 * the file back with PdfPig or NPOI. The save tests take the fixture's call log from a chosen
 * point and assert the order of the SQL steps, the report XML and the rollback on an error reply.
 * Any test that changes a canned reply restores it in a finally block, because the fixture
 * outlives each test.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MATCH.ReportBuilder.Engine;
using MATCH.ReportBuilder.Engine.Export;
using MATCH.ReportBuilder.Win;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;
using RBApplication = MATCH.ReportBuilder.Engine.Application;

namespace MATCH.Tests.ReportBuilder
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so the shared fixture's canned
    /// replies and WinForms forms are not used by two of these tests at the same time.
    /// </summary>
    [Collection("WinForms")]
    public class ExportAndSaveTests
    {
        private readonly ReportBuilderFixture fixture;

        public ExportAndSaveTests(ReportBuilderFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for each test, so these two replies are set again before
            // every test. This undoes the error reply that the save test registers for SAVE_RPTXML
            // and never restores. Each reply gives a name, then columns with optional types, then
            // any rows, separated by '|'.
            fixture.Answer("sp_CRWorker.INIT_SAVE_RPT", "Done|n:int");
            fixture.Answer("sp_CRWorker.SAVE_RPTXML", "Saved|ReportId:int|41");
        }

        /// <summary>
        /// Writes a blank 40 by 20 PNG into the given folder and returns its path. The exports use
        /// it as the header picture, and the assertions expect exactly this one image in the
        /// output.
        /// </summary>
        private static string Logo(string folder)
        {
            string logo = Path.Combine(folder, "logo.png");
            using (Bitmap image = new Bitmap(40, 20))
                image.Save(logo, ImageFormat.Png);
            return logo;
        }

        [Fact]
        public void EnginesOwnViewerExportsCsvAndPdfOfTheFetchedData()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            string folder = TestFiles.NewFolder(), csv = Path.Combine(folder, "trades.csv"), pdf = Path.Combine(folder, "trades.pdf"), logo = Logo(folder);
            Assert.True(report.Export(ExportFormats.CSV, csv, logo));
            // Rows come out ACME first, each client's newest trade first, with dates in dd-MM-yyyy
            // form and amounts with two decimals.
            Assert.Equal(new[] { "Client Name,Trade Date,Qty,Amount", "ACME,20-01-2026,40,250.25", "ACME,12-01-2026,20,300.00",
                "ACME,05-01-2026,10,1000.50", "BETA,10-01-2026,5,500.00" }, File.ReadAllLines(csv));

            Assert.True(report.Export(ExportFormats.PDF, pdf, logo));
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                // The logo is the only picture on the first page of the PDF.
                Assert.Single(document.GetPage(1).GetImages());
                string text = string.Join(" ", document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
                Assert.Contains("Acme Broking Ltd", text);
                Assert.Contains("Trades by client Daily trades", text);
                Assert.Contains("Client Name Trade Date Qty Amount", text);
                // ACME's group row shows Qty 40, not the sum 70. Its Amount is 250.25 + 300.00 +
                // 1,000.50 = 1,550.75, and the closing 2,050.75 adds BETA's 500.00.
                Assert.Contains("Client Name: ACME 40 1,550.75 Client Name: BETA 5 500.00 2,050.75", text);
                Assert.Contains("End of report Report generated on:", text);
            }
        }

        [Fact]
        public void ShownViewerExportsHtmlTextAndExcelWithGroupsAggregatesAndLogo()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            string folder = TestFiles.NewFolder(), logo = Logo(folder);
            // Passing the viewer to Export makes the HTM, TXT and XLS files follow the viewer's
            // expanded groups and header picture, not just the raw data.
            ReportViewer viewer = fixture.Show(report, logo);
            using (viewer.FindForm())
            {
                viewer.ExpandAll();
                string htm = Path.Combine(folder, "trades.htm"), txt = Path.Combine(folder, "trades.txt"), xls = Path.Combine(folder, "trades.xls");
                // Captured before the export so the assertion after it can show the export
                // restored any style change it made.
                C1.Win.C1TrueDBGrid.AlignHorzEnum evenRows = viewer.EvenRowStyle.HorizontalAlignment;
                report.Export(ExportFormats.HTM, htm, viewer);
                string html = File.ReadAllText(htm);
                // The export leaves the grid's own row styles as they were.
                Assert.Equal(evenRows, viewer.EvenRowStyle.HorizontalAlignment);
                // The HTML export copies the picture into a "trades_files" folder beside the .htm
                // file and refers to it by that relative path.
                Assert.True(File.Exists(Path.Combine(folder, "trades_files", "logo.png")));
                Assert.Contains("<IMG SRC=\"trades_files\\logo.png\">", html);
                Assert.Contains("<TD class=\"hc0\">Client Name</TD><TD class=\"hc1\">Trade Date</TD>", html);
                Assert.Contains(">Client Name: ACME</TD><TD class=\"grc2\">40</TD><TD class=\"grc3\">1,550.75</TD>", html);
                Assert.Contains(">Client Name: BETA</TD><TD class=\"grc2\">5</TD><TD class=\"grc3\">500.00</TD>", html);
                // Detail cells carry per-column classes, and the date keeps the viewer's
                // dd-MM-yyyy form.
                Assert.Contains("<TD class=\"ec1\" nowrap=\"false\">20-01-2026</TD>", html);
                // A header picture in the centre keeps the page header's text.
                viewer.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition = C1.Win.C1TrueDBGrid.ForeGroundPicturePositionEnum.Center;
                report.Export(ExportFormats.HTM, htm, viewer);
                Assert.Contains("<TD CLASS=\"rh\" COLSPAN=2>Acme Broking Ltd<BR>", File.ReadAllText(htm));

                report.Export(ExportFormats.TXT, txt, viewer);
                // Trim strips the printer control characters from both ends of each line, so the
                // assertions compare plain text.
                string[] lines = File.ReadAllLines(txt).Select(l => l.Trim('\x1b', 'C', '0', '\x0f', '\x12', '\r', '\f')).ToArray();
                Assert.Contains("Acme Broking Ltd", lines[0]);
                // Client Name is grouped, so it drops out of the column header. Amount is padded
                // to eight characters, the width of 1,000.50.
                Assert.Equal("|Trade Date|Qty|  Amount|", lines[7]);
                // Group lines are cut to 18 characters, the length of "|Client Name: ACME",
                // because their aggregates follow on the same line.
                Assert.Equal(new[] { "|Client Name: ACME", "|20-01-2026| 40|  250.25|", "|12-01-2026| 20|  300.00|", "|05-01-2026| 10|1,000.50|", "|Client Name: BETA" },
                    lines.Skip(9).Take(5).Select(l => l.StartsWith("|Client") ? l.Substring(0, 18) : l));

                report.Export(ExportFormats.XLS, xls, viewer);
                using (FileStream stream = File.OpenRead(xls))
                {
                    HSSFWorkbook book = new HSSFWorkbook(stream);
                    ISheet sheet = book.GetSheet("Trades by client");
                    // Turns each sheet row into its cells' texts, with an empty array for a row
                    // NPOI has no record of, so whole rows can be matched by sequence.
                    string[][] cells = Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r))
                        .Select(r => r == null ? new string[0] : r.Cells.Select(c => c.ToString()).ToArray()).ToArray();
                    Assert.Contains(cells, r => r.SequenceEqual(new[] { "Trade Date", "Qty", "Amount" }));
                    Assert.Contains(cells, r => r.SequenceEqual(new[] { "Client Name: ACME", "40", "1,550.75" }));
                    Assert.Contains(cells, r => r.SequenceEqual(new[] { "Client Name: BETA", "5", "500.00" }));
                    Assert.Contains(cells, r => r.SequenceEqual(new[] { "20-01-2026", "40", "250.25" }));
                    // The grand total row leaves the label and Qty cells empty.
                    Assert.Contains(cells, r => r.SequenceEqual(new[] { "", "", "2,050.75" }));
                    // One drawing on the sheet: the logo.
                    Assert.Single(((HSSFPatriarch)sheet.DrawingPatriarch).Children);
                }
            }

            // Empty values are left out of a group's aggregates, and a group of one row averages
            // to its value.
            fixture.Answer("RBV001_Trades", ReportBuilderFixture.Trades + "|GAMMA,2026-01-21,,");
            // The reply set just above adds a GAMMA row with empty Qty and Amount. The finally
            // block puts back the plain four-row reply so later tests do not see GAMMA.
            try
            {
                report = fixture.LoggedIn().OpenReport(41);
                report.Columns["Amount"].AggregateType = AggregateTypes.Average;
                viewer = fixture.Show(report);
                using (viewer.FindForm())
                {
                    viewer.ExpandAll();
                    string htm = Path.Combine(folder, "averages.htm"), xls = Path.Combine(folder, "averages.xls");
                    report.Export(ExportFormats.HTM, htm, viewer);
                    string html = File.ReadAllText(htm);
                    // ACME's average Amount is 1,550.75 / 3 = 516.9166…, shown as 516.92. GAMMA's
                    // only Amount is empty, so its group shows 0.00 and an empty Qty.
                    Assert.Contains(">Client Name: ACME</TD><TD class=\"grc2\">40</TD><TD class=\"grc3\">516.92</TD>", html);
                    Assert.Contains(">Client Name: BETA</TD><TD class=\"grc2\">5</TD><TD class=\"grc3\">500.00</TD>", html);
                    Assert.Contains(">Client Name: GAMMA</TD><TD class=\"grc2\"></TD><TD class=\"grc3\">0.00</TD>", html);
                    report.Export(ExportFormats.XLS, xls, viewer);
                    using (FileStream stream = File.OpenRead(xls))
                    {
                        ISheet sheet = new HSSFWorkbook(stream).GetSheet("Trades by client");
                        string[][] cells = Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r))
                            .Select(r => r == null ? new string[0] : r.Cells.Select(c => c.ToString()).ToArray()).ToArray();
                        Assert.Contains(cells, r => r.SequenceEqual(new[] { "Client Name: BETA", "5", "500.00" }));
                    }
                }
            }
            finally
            {
                fixture.Answer("RBV001_Trades", ReportBuilderFixture.Trades);
            }
        }

        /// <summary>The text export of the report shown with every group expanded, its lines without printer codes.</summary>
        private string[] TextExportOfShownReport(Report report)
        {
            string txt = Path.Combine(TestFiles.NewFolder(), "trades.txt");
            ReportViewer viewer = fixture.Show(report);
            // Disposing the viewer's form closes it once the text file has been written.
            using (viewer.FindForm())
            {
                viewer.ExpandAll();
                report.Export(ExportFormats.TXT, txt, viewer);
            }
            return File.ReadAllLines(txt).Select(l => l.Trim('\x1b', 'C', '0', '\x0f', '\x12', '\r', '\f')).ToArray();
        }

        [Fact]
        public void TextExportOfTwoGroupLevelsWiderThanTheirColumnsWritesEveryGroupAndRow()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            // Trade Date becomes a second grouping level under Client Name. Each date then gets
            // its own group line, indented four spaces, and the column header keeps only Qty and
            // Amount.
            report.Columns["Trade Date"].GroupingOrder = 2;
            report.Columns["Trade Date"].GroupingType = GroupingTypes.GridGrouping;
            string[] lines = TextExportOfShownReport(report);
            Assert.Equal("Acme Broking Ltd", lines[0]);
            Assert.Equal(new[] { "|Qty|  Amount|", "--------------", "|Client Name: ACME|", "|    Trade Date: 20-01-2026|", "| 40|  250.25|",
                "|    Trade Date: 12-01-2026|", "| 20|  300.00|", "|    Trade Date: 05-01-2026|", "| 10|1,000.50|",
                "|Client Name: BETA|", "|    Trade Date: 10-01-2026|", "|  5|  500.00|" }, lines.Skip(7).Take(12));
        }

        [Fact]
        public void TextExportCountsEveryRowOfEachGroup()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            report.Columns["Amount"].AggregateType = AggregateTypes.Count;
            string[] groups = TextExportOfShownReport(report).Where(l => l.StartsWith("|Client Name: ")).ToArray();
            // Count gives ACME's three rows and BETA's one, both written with two decimals.
            Assert.Equal(new[] { "|Client Name: ACME  3.00|", "|Client Name: BETA  1.00|" }, groups);
        }

        [Fact]
        public void NotesOrACaptionSetToTheirOwnTextKeepTheReportModified()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            report.HeadNote = "Net of charges";
            // Assigning FootNote, UseGlobalHeaderFooter and the Qty caption their current values
            // must not clear the modified flag set by the HeadNote change.
            report.FootNote = report.FootNote;
            report.UseGlobalHeaderFooter = report.UseGlobalHeaderFooter;
            report.Columns["Qty"].Caption = "Qty";
            Assert.True(report.IsModified);
        }

        [Fact]
        public void SaveWritesTheViewAndTheReportXmlInOneTransactionOrRollsBack()
        {
            Report report = fixture.LoggedIn().OpenReport(41);
            report.Columns["Amount"].FooterAggregate = AggregateTypes.Max;
            report.XLSExportOption.ShowAggregateValueIn = ShowAggregateValueInEnum.BothHeaderAndFooterRow;
            // LogFromNow returns a function that yields the calls logged after this point, so only
            // the save's calls are checked.
            var log = fixture.LogFromNow();
            report.Save();
            // Collapsing all whitespace lets the multi-line SQL match the single-spaced expected
            // steps.
            string calls = Regex.Replace(log(), @"\s+", " ");
            string[] steps = { "BEGIN TRANSACTION", "@Ps_Cmd='INIT_SAVE_RPT', @Ps_ReportName='CUA000_Trades by client', @Pn_ReportId=41",
                "SQL CREATE VIEW [CUA000_Trades by client] AS SELECT RBV001_Trades.SONONN_ClientName [SOYOAN_Client Name], RBV001_Trades.DONONN_TradeDate [DONODN_Trade Date], " +
                    "RBV001_Trades.IONONN_Qty [IONXNN_Qty], RBV001_Trades.NONONN_Amount [NONSNN_Amount] FROM RBV001_Trades",
                "@Ps_Cmd='SAVE_RPTXML', @Ps_RptXml='<Report version=\"2.0\"><columns><column name=\"SOYOAN_Client Name\" caption=\"Client Name\" width=\"120\"",
                "COMMIT TRANSACTION" };
            // Keeping only the steps found and sorting them by position equals the list only when
            // every step occurs, in the order begin, init, create view, save XML, commit.
            Assert.Equal(steps, steps.Where(s => calls.Contains(s)).OrderBy(s => calls.IndexOf(s)));
            Assert.Contains("<column name=\"IONXNN_Qty\" caption=\"Qty\" width=\"60\" format=\"##########################0\" align=\"Far\" merge=\"None\" fv=\"0\" fo=\"&gt;\" />", calls);
            Assert.Contains("caption=\"Amount\" width=\"100\" format=\"###,###,###,###,###,###,###,##0.00\" align=\"Far\" merge=\"None\" fa=\"X\" />", calls);
            Assert.Contains("<EO t=\"XLS\" cm=\"1\" rm=\"1\" sh=\"1\" sg=\"1\" ap=\"B\" sf=\"1\" />", calls);
            Assert.Contains(", @Ps_ReportName='CUA000_Trades by client', @Pn_ReportId=41, @Pn_CategoryId=2001, @Ps_Type='R', @Pn_CurrentUserNo=7", calls);

            // SAVE_RPTXML now answers with an error row. The constructor sets the success reply
            // again for the next test.
            fixture.Answer("sp_CRWorker.SAVE_RPTXML", "Error|Number:int,Message,State:int|50002,You may not change this report.,30");
            log = fixture.LogFromNow();
            // The error's message becomes the start of the ValidationException message, and the
            // transaction begun for the save is rolled back.
            Assert.StartsWith("You may not change this report.", Assert.Throws<ValidationException>(() => report.Save()).Message);
            Assert.Contains("ROLLBACK TRANSACTION", log());
        }

        [Fact]
        public void SaveOnDiskWritesTheReportsScriptAsADatFile()
        {
            RBApplication app = fixture.LoggedIn();

            var log = fixture.LogFromNow();
            string dat = Path.Combine(TestFiles.NewFolder(), "Trades by client.dat");
            // SaveOnDisk writes the report's install script for report 41 to the .dat path. The
            // log shows the stored procedure call made for it.
            app.SaveOnDisk(41, dat);
            Assert.Contains("@Ps_Cmd='SAVE_REPORT_ONDISK', @Pn_ReportId=41, @Pn_CurrentUserNo=7", log());
            // The script is stored encrypted, so its SQL text must not appear in the raw file.
            Assert.DoesNotContain("CREATE VIEW", File.ReadAllText(dat));
            // Decrypting with the product's key gives the script back. Its lines are checked at
            // fixed positions 0, 3, 6 and 9.
            string[] script = DatCrypto.Decrypt(dat, MATCHProduct.MATCHDerivatives).Replace("\r", "").Split('\n');
            Assert.Equal("IF NOT EXISTS (SELECT 1 FROM sysobjects WHERE name='CUA000_Trades by client' and type='V')", script[0]);
            Assert.Equal("INSERT INTO tb_CustomReportsUserViews (n_userNum,s_viewName,s_reportXML,s_GroupingLevels,s_Type,n_CategoryId,n_AllowInMessenger) " +
                "VALUES (0,'CUA000_Trades by client','" + ReportBuilderFixture.ReportXml + "','','R',2001,1)", script[3]);
            Assert.Equal("INSERT INTO tb_CRMSGFilterColumnMapping(n_ReportId,n_TypeId,s_ColumnCaption)SELECT @reportId,1,'Client Name' ", script[6]);
            Assert.Equal("CREATE VIEW [CUA000_Trades by client] AS", script[9]);
        }
    }
}
