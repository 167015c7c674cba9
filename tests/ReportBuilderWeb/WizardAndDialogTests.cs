/*
 * Drives the report builder web pages through a signed-on Browser against the shared WebSite,
 * checking the returned HTML, scripts, RPC replies and logged SQL. One test runs the new-report
 * wizard from caption through views, columns and filters to the viewer and a save. The others open
 * report 41's viewer with cmd=open and then use its column, sorting, grouping and settings
 * dialogs. Changes are checked after a postback that reloads the viewer, or in the CSS handler's
 * output. The site's data file and Trades reply are changed only inside try blocks and restored in
 * finally.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MATCH.Tests.ReportBuilderWeb
{
    [Collection("WinForms")]
    public class WizardAndDialogTests
    {
        /// <summary>
        /// The viewer for report 41 at a 1200 by 800 screen. Postbacks to it with rptViewer
        /// arguments reload the report or add columns.
        /// </summary>
        private const string Viewer = "/ReportBuilder/RBReportViewer.aspx?ReportId=41&cmd=open&w=1200&h=800";
        private readonly WebSite site = WebSite.Instance;

        private static string Headings(string page)
        {
            // Singleline lets the lazy patterns span lines, so this takes the first CHS row after
            // the grid header. Tags become spaces and whitespace runs collapse, giving text like
            // "Client Name Trade Date Qty Amount".
            Match m = Regex.Match(page, "grid\\$header.*?<TR class=\"CHS\">(.*?)</TR>", RegexOptions.Singleline);
            return Regex.Replace(Regex.Replace(m.Groups[1].Value, "<[^>]+>", " "), "\\s+", " ").Trim();
        }

        [Fact]
        public void NewReportWizardSelectsViewsColumnsAndFiltersThenShowsAndSavesTheReport()
        {
            string page;
            Browser browser = Browser.SignedOn(out page);
            page = browser.Get("/ReportBuilder/RBNewReport.aspx");
            // The first wizard step answers with script that sends the browser to view selection
            // under the id NewRpt_1, which the later pages and RPCs use.
            page = browser.Post("/ReportBuilder/RBNewReport.aspx", page, "txtReportCaption", "Client totals", "ReportType", "radBtnReport", "ddlReportCategory", "1006", "btnNext", "Next");
            Assert.Contains("location.href='RBViewSelect.aspx?ReportId=NewRpt_1&t='+(new Date()).getTime()+'&w='+screen.width+'&h='+screen.height;", page);

            string views = "/ReportBuilder/RBViewSelect.aspx?ReportId=NewRpt_1";
            // Selecting the tree's first view and pressing Add lists Trades. Adding it a second
            // time is refused with an alert, and the page from before that second add is kept.
            page = browser.PostBack(views, browser.Get(views), "tvViews", "sel|0_0");
            page = browser.Post(views, page, "btnadd", "Add >");
            Assert.Contains("<option selected=\"selected\" value=\"RBV001_Trades\">Trades</option>", page);
            Assert.Contains("alert('Base view already exists in report.');", browser.Post(views, page, "btnadd", "Add >"));
            page = browser.Post(views, page, "btnNext", "Next");

            string columns = "/ReportBuilder/RBColumnSelect.aspx?ReportId=NewRpt_1";
            page = browser.Post(columns, page, "btnAddAll", "Add all >>");
            Assert.Equal(new[] { "Client Name", "Trade Date", "Qty", "Amount" }, Regex.Matches(page, "<option[^>]*>([^<]*)</option>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("location.href='RBReportFilter.aspx?ReportId=NewRpt_1", browser.Post(columns, page, "btnNext", "Next"));

            string filter = "/ReportBuilder/RBReportFilter.aspx?ReportId=NewRpt_1&w=1200&h=800";
            page = browser.Get(filter);
            // Every column is ticked for showing, and Qty gets a ">" filter. The non-numeric value
            // "x" is refused with an alert naming Qty; "5" passes on to the viewer.
            string[] fields = { "cbShowIn_0", "on", "cbShowIn_1", "on", "cbShowIn_2", "on", "cbShowIn_3", "on", "cbFilter_2", "on", "ddOperators_2", ">", "btnNext", "Next" };
            Assert.Contains("alert('Invalid numeric value entered or value not entered in \\u0027Qty\\u0027 column filter value');",
                browser.Post(filter, page, fields.Concat(new[] { "txtFilterValue_2", "x" }).ToArray()));
            Assert.Contains("location.href='RBReportViewer.aspx?ReportId=NewRpt_1", browser.Post(filter, page, fields.Concat(new[] { "txtFilterValue_2", "5" }).ToArray()));

            var log = site.LogFromNow();
            page = browser.Get("/ReportBuilder/RBReportViewer.aspx?ReportId=NewRpt_1&w=1200&h=800");
            Assert.Equal("Client Name Trade Date Qty Amount", Headings(page));
            Assert.Contains("RBCssBuilder.ashx?ReportId=NewRpt_1&amp;", page);
            // The filter reaches the viewer's SQL as a WHERE clause on the Qty field.
            Assert.Contains("FROM  \tRBV001_Trades WHERE RBV001_Trades.IONONN_Qty>5", log());
            // The unsaved report's data is found under its page's ReportId.
            Assert.Contains("<option value=\"BETA\">BETA</option>", browser.Rpc("getFilterColumn", "NewRpt_1", "Client Name"));
            Assert.Contains(".c3{text-align:right;width:100px}", browser.Get("/ReportBuilder/RBCssBuilder.ashx?ReportId=NewRpt_1"));
            // saveReport answers with JSON giving status 0 and 44 as its param.
            Assert.Contains("{\"statusCode\":0,\"message\":\"Report saved successfully\",\"param\":44}", browser.Rpc("saveReport", "NewRpt_1"));

            // A hidden column has no controls on the filter page, and Next keeps its SQL grouping.
            string open = Path.Combine(site.Data, "sp_CRWorker.OPEN_RPT.xml"), saved = File.ReadAllText(open);
            try
            {
                // Adds a Branch field to the stored OPEN_RPT reply. The post below ticks only
                // Client Name (grouped) and Amount (SUM), yet the saved XML still names the Branch
                // field. The finally block writes the original file back.
                File.WriteAllText(open, saved.Replace("[NONSNN_Amount]", "[NONSNN_Amount],</Text></View><View><Text>\tRBV001_Trades.SONONN_Branch\t[HOSONN_Branch]"));
                browser.Get(Viewer);
                filter = "/ReportBuilder/RBReportFilter.aspx?ReportId=41&w=1200&h=800";
                page = browser.Get(filter);
                Assert.Contains("location.href='RBReportViewer.aspx?ReportId=41", browser.Post(filter, page, "cbShowIn_0", "on", "cbGroup_0", "on", "cbShowIn_3", "on", "ddAggregate_3", "SUM", "btnNext", "Next"));
                log = site.LogFromNow();
                browser.Rpc("saveReport", "41");
                Assert.Contains("name=\"HOSONN_Branch\"", log());
            }
            finally
            {
                File.WriteAllText(open, saved);
            }
        }

        [Fact]
        public void ColumnDialogsFormatRenameAndAddCustomAndFillerColumns()
        {
            string page;
            Browser browser = Browser.SignedOn(out page);
            page = browser.Get("/ReportBuilder/RBReportViewer.aspx?ReportId=41&cmd=open&w=1200&h=800");

            string format = "/ReportBuilder/RBColumnFormatting.aspx?ReportId=41&col=Trade%20Date";
            string dialog = browser.Get(format);
            // The position list offers 1 to 3, not 4, because the grouped Client Name is not among
            // the listed columns.
            Assert.Equal(new[] { "1", "2", "3" }, Regex.Matches(dialog, "<option[^>]*>(\\d)</option>").Cast<Match>().Select(m => m.Groups[1].Value).Take(3));
            // Position 3 among the listed columns (the grouped Client Name is not listed) is the last one.
            Assert.Contains("window.returnValue=true;window.close();", browser.Post(format, dialog, "txtColWidth", "95", "lbColPositionIndex", "3",
                "cbColAlign", "Center", "txtColFormat", "dd/MM/yyyy", "cbColGroupingInterval", "None", "btnOk", "OK"));
            // The reload postback rebuilds the shown grid, so the dialog's width, position and
            // alignment show up in the headings and in column 3's CSS.
            page = browser.PostBack(Viewer, page, "rptViewer", "reload[false,false]");
            Assert.Equal("Qty Amount Trade Date", Headings(page));
            Assert.Contains(".c3{text-align:center;width:95px}", browser.Get("/ReportBuilder/RBCssBuilder.ashx?ReportId=41"));

            string caption = "/ReportBuilder/RBChangeColumnCaption.aspx?ReportId=41&col=Qty";
            Assert.Contains("window.returnValue='Quantity'; window.close();", browser.Post(caption, browser.Get(caption), "txtColumnCaption", "Quantity", "btnOk", "OK"));
            // After the rename, the filter RPC finds the column's values by its new caption.
            Assert.Contains("<option value=\"40\">40</option>", browser.Rpc("getFilterColumn", "41", "Quantity"));

            string filler = "/ReportBuilder/RBNewFillerColumn.aspx?ReportId=41";
            // The filler dialog returns its caption, and the viewer postback adds a Desk column
            // holding FO.
            Assert.Contains("window.returnValue = 'Desk'; window.close();", browser.Post(filler, browser.Get(filler), "txtFilterCaption", "Desk", "txtFilterValue", "FO", "btnAddFiller", "Add"));
            page = browser.PostBack(Viewer, page, "rptViewer", "newFillerColumn[Desk]");
            Assert.Equal("Quantity Amount Trade Date Desk", Headings(page));

            string custom = "/ReportBuilder/RBNewCustomColumn.aspx?ReportId=41";
            // Double-clicking Amount, pressing divide and adding the constant 2 builds the
            // expression Amount/2. Each post also sends the caption Half.
            dialog = browser.PostBack(custom, browser.Get(custom), "lbColumns", "ItemDblClicked", "lbColumns", "Amount", "txtColumnCaption", "Half");
            dialog = browser.Post(custom, dialog, "btnOpDivide", "/", "txtColumnCaption", "Half");
            dialog = browser.Post(custom, dialog, "txtConstant", "2", "btnAdd", "Add", "txtColumnCaption", "Half");
            Assert.Contains("Amount/2</textarea>", dialog);
            Assert.Contains("window.returnValue=true;window.close();", browser.Post(custom, dialog, "btnOk", "Add Column", "txtColumnCaption", "Half"));

            var log = site.LogFromNow();
            try
            {
                // For the reload, Trades answers with the renamed, filler and custom columns. The
                // finally block sets the Trades reply back to four columns and four rows so later
                // tests do not see Desk or Half.
                site.Answer("RBV001_Trades", "Trades|Client Name,Trade Date:datetime,Quantity:int,Amount:decimal,Desk,Half:decimal|ACME,2026-01-05,10,1000.50,FO,500.25");
                page = browser.PostBack(Viewer, page, "rptViewer", "reload[true,true]");
            }
            finally
            {
                site.Answer("RBV001_Trades", "Trades|Client Name,Trade Date:datetime,Qty:int,Amount:decimal|ACME,2026-01-05,10,1000.50|ACME,2026-01-20,40,250.25|BETA,2026-01-10,5,500.00|ACME,2026-01-12,20,300.00");
            }
            Assert.Equal("Quantity Amount Trade Date Desk Half", Headings(page));
            Assert.Contains("isCustomColumn=\"true\" class=\"c5\">Half", page);
            // The logged SQL holds FO as the Desk column and Amount divided by 2 as Half.
            Assert.Matches("'FO'\\s*\\[Desk\\].*RBV001_Trades.NONONN_Amount\\s*/\\s*2\\)?\\s*\\[Half\\]", log());

            // An edit whose new caption is refused keeps the column.
            string edit = "/ReportBuilder/RBNewCustomColumn.aspx?ReportId=41&edit=true&col=Half";
            // Quantity is already a caption in the report, so the edit throws.
            Assert.Throws<System.InvalidOperationException>(() => browser.Post(edit, browser.Get(edit), "btnOk", "Edit Column", "txtColumnCaption", "Quantity"));
            page = browser.PostBack(Viewer, page, "rptViewer", "reload[false,false]");
            Assert.Equal("Quantity Amount Trade Date Desk Half", Headings(page));
        }

        [Fact]
        public void SortingGroupingAndSettingsDialogsListTheReportsOrderAndStyles()
        {
            string page;
            Browser browser = Browser.SignedOn(out page);
            browser.Get("/ReportBuilder/RBReportViewer.aspx?ReportId=41&cmd=open&w=1200&h=800");
            page = browser.Get("/ReportBuilder/RBColumnSorting.aspx?ReportId=41");
            // The sorting dialog lists Client Name ascending, then Trade Date descending, in the
            // report's order.
            Assert.Matches("<td colIndex=\"0\">Client Name</td><td sortType=\"A\">Ascending</td>\\s*</tr><tr ondblclick=\"row_DblClick\\(\\)\">\\s*<td colIndex=\"1\">Trade Date</td><td sortType=\"D\">Descending</td>", page);
            page = browser.Get("/ReportBuilder/RBColumnGrouping.aspx?ReportId=41");
            Assert.Contains("<td colIndex=\"0\">Client Name</td>", page);
            Assert.Contains("<option value=\"3\">Amount</option>", page);

            string settings = "/ReportBuilder/RBReportSettings.aspx?ReportId=41";
            page = browser.Get(settings);
            Assert.Contains("<option selected=\"selected\" value=\"GRS\">Grouped Row</option>", page);
            Assert.Contains("window.close();", browser.Post(settings, page, "ListBox1", "GRS", "txtFontName", "DejaVu Sans", "txtFontSize", "11", "cbBold", "on", "hdnForeColor", "#0A0B0C", "hdnBackColor", "#FFFF00", "btnClose", "OK"));
            // The Grouped Row style's font, size, bold and colours come back as the GRS rule of
            // the generated CSS.
            Assert.Contains(".GRS{background-color:#FFFF00;color:#0A0B0C;font-size:11pt;font-family:DejaVu Sans;font-weight:bold;}", browser.Get("/ReportBuilder/RBCssBuilder.ashx?ReportId=41"));
        }
    }
}
