/*
 * Drives the web report manager through a signed-on browser against the shared web site. It checks
 * the page's category and report rows, the saved-file download, and the JSON replies of the
 * view-check, rename, copy and delete services, together with the stored-procedure calls they log.
 * One test switches REPORT_EXISTS to 1 and back to 0 so that both outcomes of a rename are
 * exercised in turn.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MATCH.Tests.ReportBuilderWeb
{
    [Collection("WinForms")]
    public class ReportManagerTests
    {
        /// <summary>
        /// Every test here uses the same site instance.
        /// </summary>
        private readonly WebSite site = WebSite.Instance;

        [Fact]
        public void StartListsTheReportsByCategoryAndSavesOneOnDisk()
        {
            // The log starts before sign-on, so it includes the GET_REPORTS call that builds the
            // page.
            var log = site.LogFromNow();
            string manager;
            Browser browser = Browser.SignedOn(out manager);
            // Each report row must directly follow its category's header row and carry its id and
            // name as attributes.
            Assert.Matches("Sample Reports</td>\\s*</tr><tr class=\"lvItem\"[^>]*ReportId=\"42\" ReportName=\"Sample trades\">", manager);
            Assert.Matches("Exchange Reports</td>\\s*</tr><tr class=\"lvItem\"[^>]*ReportId=\"41\" ReportName=\"Trades by client\">\\s*<td[^>]*>Trades by client</td><td[^>]*>admin</td>", manager);
            Assert.Contains("@Ps_Cmd='GET_REPORTS', @Pn_AllowInMessenger=0, @Pn_CurrentUserNo=7", log());

            // Posts the page's form back with the hidden id set to 41 and the Save button pressed.
            browser.Post("/ReportBuilder/ReportManager.aspx", manager, "hdnReportId", "41", "btnSave", "Save");
            Assert.Equal("attachment; filename=Trades by client.dat", browser.ContentDisposition);
            Assert.True(browser.Bytes.Length > 0);
            Assert.Contains("@Ps_Cmd='SAVE_REPORT_ONDISK', @Pn_ReportId=41, @Pn_CurrentUserNo=7", log());
        }

        [Fact]
        public void ServiceRenamesCopiesAndDeletesOrSaysWhyNot()
        {
            string manager;
            Browser browser = Browser.SignedOn(out manager);
            var log = site.LogFromNow();
            Assert.Contains("\"result\":true", browser.Rpc("isAllowedToView", 41));
            Assert.Contains("{\"statusCode\":1,\"message\":\"Special characters and symbols are not allowed in report caption.\"", browser.Rpc("renameReport", 41, "Client/trades"));
            // With the answer at 1 the name counts as taken and the rename is refused. Set back to
            // 0, the same rename goes through.
            site.Answer("sp_CRWorker.REPORT_EXISTS", "Exists|n:int|1");
            Assert.Contains("{\"statusCode\":1,\"message\":\"A report with same name already exists please use different report name.\"", browser.Rpc("renameReport", 41, "Client trades"));
            site.Answer("sp_CRWorker.REPORT_EXISTS", "Exists|n:int|0");
            Assert.Contains("{\"statusCode\":0,\"message\":\"Report rename sucessfully\"", browser.Rpc("renameReport", 41, "Client trades"));
            Assert.Contains("{\"statusCode\":0,\"message\":\"Report copied sucessfully\",\"param\":[\"No\",\"Trades by client\"", browser.Rpc("copyReport", 41));
            Assert.Contains("{\"statusCode\":0,\"message\":\"Report deleted sucessfully\"", browser.Rpc("deleteReport", 41));
            string calls = log();
            Assert.Contains("@Ps_Cmd='REPORT_VIEWALLOWED', @Pn_ReportId=41", calls);
            Assert.Contains("@Ps_Cmd='RENAME_REPORT', @Pn_CurrentUserNo=7, @Pn_ReportId=41, @Ps_ReportName='Client trades'", calls);
            Assert.Contains("@Ps_Cmd='SAVE_RPTXML'", calls);
            Assert.Contains("@Ps_Cmd='DELETE_REPORT', @Pn_CurrentUserNo=7, @Pn_ReportId=41", calls);
        }

        [Fact]
        public void APageWithoutTheStartsSessionGoesToTheSessionExpiryPage()
        {
            // A browser with no session is sent to the expiry page.
            Assert.Contains("Your session has expired.", new Browser().Get("/ReportBuilder/ReportManager.aspx"));
        }
    }
}
