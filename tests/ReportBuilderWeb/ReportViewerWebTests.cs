/*
 * Drives the web report viewer for report 41 through a signed-on browser. Postbacks on rptViewer
 * group, sort, move, remove, filter and page, and each resulting page is read with regular
 * expressions for the group bar, the column headings and the data rows. Other tests set aggregates
 * and borders and then save, download each export format and parse it with a matching library, and
 * fetch the print page. The helpers reduce markup to plain text so that assertions compare only
 * the visible words.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using Xunit;

namespace MATCH.Tests.ReportBuilderWeb
{
    [Collection("WinForms")]
    public class ReportViewerWebTests
    {
        private const string Viewer = "/ReportBuilder/RBReportViewer.aspx?ReportId=41&cmd=open&w=1200&h=800";
        private readonly WebSite site = WebSite.Instance;

        /// <summary>
        /// Returns group 1 of the first match, searched with Singleline so that "." spans line
        /// breaks. Every tag is replaced by a space, whitespace runs are collapsed and the ends are
        /// trimmed, and the result is null when nothing matches. For example,
        /// "&lt;TD&gt;Qty&lt;/TD&gt; &lt;TD&gt;Amount&lt;/TD&gt;" gives "Qty Amount".
        /// </summary>
        private static string Text(string html, string pattern)
        {
            Match m = Regex.Match(html, pattern, RegexOptions.Singleline);
            return m.Success ? Regex.Replace(Regex.Replace(m.Groups[1].Value, "<[^>]+>", " "), "\\s+", " ").Trim() : null;
        }

        private static string GroupBar(string page) { return Text(page, "groupBar\">(.*?)</DIV>"); }
        /// <summary>
        /// Headings come from the first CHS row after the grid's header marker.
        /// </summary>
        private static string Headings(string page) { return Text(page, "grid\\$header.*?<TR class=\"CHS\">(.*?)</TR>"); }
        /// <summary>
        /// Reduces every ERS, ORS or GRS row to text in the same way. Without Singleline, a row is
        /// matched only when its markup sits on one line.
        /// </summary>
        private static string[] Rows(string page)
        {
            return Regex.Matches(page, "<TR class=\"(?:ERS|ORS|GRS)\"[^>]*>(.*?)</TR>").Cast<Match>()
                .Select(m => Regex.Replace(Regex.Replace(m.Groups[1].Value, "<[^>]+>", " "), "\\s+", " ").Trim()).ToArray();
        }

        /// <summary>
        /// Signs on, then opens report 41 at the Viewer size, and leaves the viewer HTML in page.
        /// </summary>
        private static Browser Open(out string page)
        {
            Browser browser = Browser.SignedOn(out page);
            page = browser.Get("/ReportBuilder/RBReportViewer.aspx?ReportId=41&cmd=open&w=1200&h=800");
            return browser;
        }

        [Fact]
        public void ViewerGroupsUngroupsSortsMovesRemovesFiltersAndPages()
        {
            string page;
            Browser browser = Open(out page);
            Assert.Equal("Client Name", GroupBar(page));
            // The report opens grouped by Client Name, with the group header and its totals first
            // and then its first detail row.
            Assert.Equal(new[] { "Client Name:ACME 40 1,550.75", "20-01-2026 40 250.25" }, Rows(page).Take(2));

            // Each postback sends an event argument to rptViewer and returns the new page, which
            // the next step posts from.
            page = browser.PostBack(Viewer, page, "rptViewer", "ungroup[Client Name,1,0]");
            Assert.Equal("No Grouping.", GroupBar(page));
            Assert.Equal("Client Name Trade Date Qty Amount", Headings(page));
            page = browser.PostBack(Viewer, page, "rptViewer", "group[Qty,1]");
            Assert.Equal("Qty", GroupBar(page));
            page = browser.PostBack(Viewer, page, "rptViewer", "colGroupingByCaption[Client Name]");
            Assert.Equal("Client Name", GroupBar(page));
            // Grouping by Client Name again also drops that column from the headings.
            Assert.Equal("Trade Date Qty Amount", Headings(page));

            page = browser.PostBack(Viewer, page, "rptViewer", "sort[0:A,1:A]");
            // After the sort, the detail rows under the group header come in ascending date order.
            Assert.Equal(new[] { "Client Name:ACME 40 1,550.75", "05-01-2026 10 1,000.50", "12-01-2026 20 300.00" }, Rows(page).Take(3));
            page = browser.PostBack(Viewer, page, "rptViewer", "moveCol[Amount,1]");
            Assert.Equal("Amount Trade Date Qty", Headings(page));
            page = browser.PostBack(Viewer, page, "rptViewer", "colRemove[Trade Date]");
            Assert.Equal("Amount Qty", Headings(page));
            // Removing a column makes the page reload the style sheet and hide the wait panel.
            Assert.Contains("reloadReportStyleSheet();showHideWaitDiv(false);", page);

            page = browser.PostBack(Viewer, page, "rptViewer", "setColumnFilter[Client Name,AC]");
            // The filter leaves a single group, its header and three rows, with Amount now in the
            // first column.
            Assert.Equal(new[] { "Client Name:ACME 1,550.75 40", "1,000.50 10", "250.25 40", "300.00 20" }, Rows(page));
            page = browser.PostBack(Viewer, page, "rptViewer", "gotoPage[2,2]");
            // Page 2 holds one row, and the navigator script is called with 2,2,2.
            Assert.Equal(new[] { "300.00 20" }, Rows(page));
            Assert.Contains("setReportNavigator(2,2,2);", page);
        }

        [Fact]
        public void ViewerSetsAggregatesFooterAndBordersAndSaves()
        {
            string page;
            Browser browser = Open(out page);
            page = browser.PostBack(Viewer, page, "rptViewer", "setColAggregate[Amount,Count]");
            // With a Count aggregate on Amount, the group header shows 3 where the Amount total
            // was.
            Assert.Equal("Client Name:ACME 40 3", Rows(page)[0]);
            // The footer aggregate service returns 4 for a count of Qty.
            Assert.Contains("\"result\":\"4\"", browser.Rpc("getColFooterAggregate", "41", "Qty", "Count"));
            page = browser.PostBack(Viewer, page, "rptViewer", "setBorders[H]");
            // Horizontal borders appear as a bottom-border rule in the generated style sheet, and
            // later as bs="H" in the saved XML.
            Assert.Contains("TABLE.gridData TR.ORS TD,TR.ERS TD {border-bottom: solid 1px #A9A9A9;", browser.Get("/ReportBuilder/RBCssBuilder.ashx?ReportId=41"));

            site.Answer("sp_CRWorker.INIT_SAVE_RPT", "Done|n:int");
            var log = site.LogFromNow();
            Assert.Contains("{\"statusCode\":0,\"message\":\"Report saved successfully\",\"param\":41}", browser.Rpc("saveReport", "41"));
            string calls = log();
            Assert.Contains("@Ps_Cmd='INIT_SAVE_RPT', @Ps_ReportName='CUA000_Trades by client', @Pn_ReportId=41", calls);
            Assert.Contains("@Ps_Cmd='SAVE_RPTXML', @Ps_RptXml='<Report version=\"2.0\" bs=\"H\"><columns><column name=\"SOYOAN_Client Name\"", calls);
            // Closing the report after the save must also be acknowledged.
            Assert.Contains("{\"statusCode\":0,\"message\":\"Report closed successfully.\"", browser.Rpc("closeReport", "41", true));
        }

        [Fact]
        public void ExportsDownloadCsvHtmlPdfTextAndExcel()
        {
            string page;
            Browser browser = Open(out page);
            string form = browser.Get("/ReportBuilder/RBCSVExport.aspx?ReportId=41");
            // Posts the export form with ";" as the delimiter and column headers on. The reply
            // must start with the header line followed by the first row.
            string csv = browser.Post("/ReportBuilder/RBCSVExport.aspx?ReportId=41", form, "txtDelimeter", ";", "chkBoxColHeader", "on", "btnExport", "Export");
            Assert.Equal("attachment; filename=Trades by client.csv", browser.ContentDisposition);
            Assert.StartsWith("Client Name;Trade Date;Qty;Amount\r\nACME;20-01-2026;40;250.25\r\n", csv);

            foreach (string export in new[] { "HTML", "PDF", "Text", "XLS" })
            {
                string url = "/ReportBuilder/RB" + export + "Export.aspx?ReportId=41";
                // Each export page is fetched and then posted back with the report header,
                // grouped-row header and footer options on.
                browser.Post(url, browser.Get(url), "btnExport", "Export", "cbShowReportHeader", "on", "cbShowGroupedRowHeader", "on", "cbShowReportFooter", "on");
                byte[] file = browser.Bytes;
                // The HTML export arrives zipped, the PDF is read with PdfPig, the text as UTF-8
                // and the XLS with NPOI. Each must contain the first group's header line.
                if (export == "HTML")
                    using (ZipArchive zip = new ZipArchive(new MemoryStream(file)))
                        Assert.Contains("Client Name: ACME</TD><TD class=\"grc2\">40</TD><TD class=\"grc3\">1,550.75</TD>", new StreamReader(zip.GetEntry("Trades by client.html").Open()).ReadToEnd());
                else if (export == "PDF")
                    using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(file))
                        Assert.Contains("Client Name: ACME", pdf.GetPage(1).Text);
                else if (export == "Text")
                    Assert.Contains("Trades by client\n-------------------------\n|Trade Date|Qty|  Amount|", Encoding.UTF8.GetString(file));
                else
                {
                    NPOI.SS.UserModel.ISheet sheet = new HSSFWorkbook(new MemoryStream(file)).GetSheet("Trades by client");
                    // LastRowNum is zero-based, hence the +1. GetRow gives null for rows never
                    // written, and those rows are skipped.
                    Assert.Contains(Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null),
                        r => string.Join("|", r.Cells.Select(c => c.ToString())) == "Client Name: ACME|40|1,550.75");
                }
            }
        }

        [Fact]
        public void PrintPageShowsTheManagerCaptionFilterAndEveryRow()
        {
            string page;
            Browser browser = Open(out page);
            // The print page must carry the company caption and address lines, print itself on
            // load and list 6 rows.
            string print = browser.Get("/ReportBuilder/RBPrintReport.aspx?ReportId=41");
            Assert.Contains("Acme Broking Ltd<Br />", print);
            Assert.Contains("1 Market Street<Br />Fort<Br />Mumbai<Br />India<Br />", print);
            Assert.Contains("<body onload=\"window.print()\">", print);
            Assert.Equal(6, Rows(print).Length);
        }
    }
}
