/*
 * Checks the report builder application against the answers that ReportBuilderFixture gives. It
 * covers what a web login reads, how the Windows product takes its connection from the registry
 * and is stopped by the licence check, and how the report catalogue lists, updates, renames,
 * copies and deletes reports. Each test takes a log reader from LogFromNow just before the step it
 * checks. It then looks in that log for the exact procedure parameters or SQL text the step sent.
 * Some tests replace an answer with Answer just before the call that reads it.
 */
using System.IO;
using System.Linq;
using MATCH.ReportBuilder.Engine;
using Xunit;
using RBApplication = MATCH.ReportBuilder.Engine.Application;

namespace MATCH.Tests.ReportBuilder
{
    /// <summary>
    /// Tests in the WinForms collection run one at a time rather than in parallel, which matters
    /// because they share one server, its answer files and the registry.
    /// </summary>
    [Collection("WinForms")]
    public class LoginAndCatalogueTests
    {
        private readonly ReportBuilderFixture fixture;

        public LoginAndCatalogueTests(ReportBuilderFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void WebLoginReadsManagerUserNotesBaseViewsAndCategories()
        {
            // The reader taken here returns only calls made after this point, so the checks below
            // see just this login.
            var log = fixture.LogFromNow();
            RBApplication app = fixture.LoggedIn();
            // The manager's name and the four address lines from the PRELOGIN_INIT answer, each
            // followed by CRLF; the code column AB01 does not appear.
            Assert.Equal("Acme Broking Ltd\r\n1 Market Street\r\nFort\r\nMumbai\r\nIndia\r\n", app.Manager.ToString());
            // Id 7 and the name come from the Login call in LoggedIn, and the code comes from its
            // userCode argument.
            Assert.Equal(new object[] { 7, "admin", "Administrator" }, new object[] { app.CurrentUser.Id, app.CurrentUser.Code, app.CurrentUser.Name });
            // Schema and the two notes come from the Schema and Notes tables of the POSTLOGIN_INIT
            // answer.
            Assert.Equal(new[] { "dbo", "Daily trades", "End of report" }, new[] { app.SchemaName, app.HeadNote, app.FootNote });
            // Base views are keyed by name, and their column captions are the OPEN_BASEVIEW field
            // names with the part up to the underscore dropped, e.g. SONONN_ClientName gives
            // ClientName.
            BaseView trades = app.BaseViews["RBV001_Trades"];
            Assert.Equal("Trades", trades.Caption);
            Assert.Equal(new[] { "ClientName", "TradeDate", "Qty", "Amount" }, trades.Columns.Select(c => c.Caption));
            // The dependent exec keeps its placeholder here; ReportViewerTests shows it replaced
            // by the user number when a report is fetched.
            Assert.Equal("exec sp_RBTrades <CurrentLoggedInEntityNo>", trades.DependentExecs);
            Assert.Equal(new[] { "Trading" }, app.BaseViewCategories.Select(c => c.Name));
            // Report categories keep the order of the answer: 1006, 1007, 2001.
            Assert.Equal(new[] { 1006, 1007, 2001 }, app.ReportCategories.Select(c => c.Id));

            string calls = log();
            string[] steps = { "@Ps_Cmd='PRELOGIN_INIT', @Ps_UserCode='admin'", "@Ps_Cmd='POSTLOGIN_INIT', @Pn_Product=0, @Pn_CurrentUserNo=7",
                "@Ps_Cmd='GET_ALL_BASEVIEW_NAMES'", "@Ps_Cmd='OPEN_BASEVIEW', @Ps_BaseViewName='RBV001_Trades', @Ps_Type='B'",
                "@Ps_Cmd='GET_BASEVIEW_CATEGORIES'", "@Ps_Cmd='GET_REPORTS_CATEGORIES'" };
            // A step missing from the log has IndexOf -1 and sorts to the front of the left list,
            // while Where drops it from the right one, so the lists differ; the check therefore
            // needs every step present and in the listed order.
            Assert.Equal(steps.OrderBy(s => calls.IndexOf(s)), steps.Where(s => calls.Contains(s)));
            // The web login is given the user directly, so it must not send DO_LOGIN.
            Assert.DoesNotContain("DO_LOGIN", calls);

            // With user code SA, the same Login call with number 7 yields user id 0.
            Assert.Equal(0, fixture.LoggedIn(userCode: "SA").CurrentUser.Id);
        }

        [Fact]
        public void WindowsProductReadsItsConnectionAndStopsAtTheLicenceCheck()
        {
            // Product 0 with a registry reads its connection from the RB key the fixture wrote,
            // not from arguments as LoggedIn's product 2 does.
            RBApplication app = new RBApplication(0, new MATCH.ReportBuilder.Win.Registry());
            // The keys come from the DATABASECONNECTIONS value.
            Assert.Equal(new[] { "RB" }, app.GetConnectionKeys(Products.Derivatives));
            app.Connect("RB", Products.Derivatives);
            // Server, database and user are the SERVERNAME, DATABASENAME and USERID values of key
            // RB.
            Assert.Equal(new[] { "127.0.0.1," + fixture.Port, "MATCH", "sa" }, new[] { app.Connection.DBServer, app.Connection.DBName, app.Connection.DBUserId });

            var log = fixture.LogFromNow();
            // With no License folder under the APPLICATIONPATH, Login fails with LoginException.
            Assert.Equal("License file not found. Please contact System Administrator.",
                Assert.Throws<LoginException>(() => app.Login("admin", "secret")).Message);
            // An empty FT_LicInfo_1.bmp is enough to move the failure on to LicenseException, so
            // the first check only needs the file to exist.
            string licence = Path.Combine(fixture.AppPath, "License");
            Directory.CreateDirectory(licence);
            File.WriteAllText(Path.Combine(licence, "FT_LicInfo_1.bmp"), "");
            try
            {
                Assert.Equal("This product's license doesn't match. Please contact your vendor.",
                    Assert.Throws<LicenseException>(() => app.Login("admin", "secret")).Message);
            }
            finally
            {
                // The folder is removed in finally so that it does not reach later tests, which
                // share AppPath.
                Directory.Delete(licence, true);
            }
            // Neither failed attempt sets a current user or sends any RPC to the server.
            Assert.Null(app.CurrentUser);
            Assert.DoesNotContain("RPC ", log());
        }

        [Fact]
        public void CatalogueListsReportsWithCategoriesOwnersAndDependents()
        {
            RBApplication app = fixture.LoggedIn();
            // The log starts after login, so it holds only catalogue calls.
            var log = fixture.LogFromNow();
            ReportInfo[] reports = app.GetReports();
            Assert.Equal(new[] { "Trades by client", "Sample trades" }, reports.Select(r => r.Caption));
            // TypeChar A maps to UserReport and G to SampleReport.
            Assert.Equal(new[] { "UserReport", "SampleReport" }, reports.Select(r => r.ReportType.ToString()));
            // Report 42 has CategoryId 9999, which matches no category, and is listed under Other
            // Reports (1006); report 41's 2001 gives Exchange Reports.
            Assert.Equal(new[] { "Exchange Reports", "Other Reports" }, reports.Select(r => r.ReportCategory.Name));
            Assert.Equal(new[] { "admin", "sa" }, reports.Select(r => r.Owner.Code));
            // AllowInMessenger 0 and 1 become false and true.
            Assert.Equal(new[] { false, true }, reports.Select(r => r.AllowInMessenger));

            // The answer text is TableName|column[:type],...|row|...; here it has one row, report
            // 43.
            fixture.Answer("sp_CRWorker.DEPENDENT_REPORTS", "Reports|ReportId:int,ReportName|43,Trades summary");
            // GetDependentReports sends DEPENDENT_REPORTS with the report's id, 41, and returns
            // the answer's table.
            Assert.Equal("Trades summary", reports[0].GetDependentReports().Rows[0]["ReportName"]);

            // Owner 8 and category 1007 differ from the listed 7 and 2001, so this call sends both
            // updates.
            app.UpdateReportProperties(reports[0], 8, 1007);
            // This call passes the owner and category the report was listed with, and the count
            // below requires that it sends no further update.
            app.UpdateReportProperties(reports[0], 7, 2001);
            string calls = log();
            Assert.Contains("@Ps_Cmd='GET_REPORTS', @Pn_AllowInMessenger=0, @Pn_CurrentUserNo=7", calls);
            Assert.Contains("@Ps_Cmd='DEPENDENT_REPORTS', @Pn_ReportId=41", calls);
            Assert.Contains("@Ps_Cmd='UPDATE_OWNER', @Pn_CurrentUserNo=7, @Pn_UserId=8, @Pn_ReportId=41", calls);
            Assert.Contains("@Ps_Cmd='UPDATE_REPORTCATEGORY', @Pn_CurrentUserNo=7, @Pn_CategoryId=1007, @Pn_ReportId=41", calls);
            // Exactly two update lines are expected, one UPDATE_OWNER and one
            // UPDATE_REPORTCATEGORY, both from the first call.
            Assert.Equal(2, calls.Split('\n').Count(l => l.Contains("UPDATE_OWNER") || l.Contains("UPDATE_REPORTCATEGORY")));
        }

        [Fact]
        public void CatalogueRenamesCopiesAndDeletesOrSaysWhyNot()
        {
            RBApplication app = fixture.LoggedIn();
            ReportInfo report = app.GetReports()[0];
            // With REPORT_EXISTS answering 1, every name looks taken, so ReportExists, rename and
            // copy all meet a clash.
            fixture.Answer("sp_CRWorker.REPORT_EXISTS", "Exists|n:int|1");
            Assert.True(app.ReportExists("Client trades"));
            Assert.Equal("A report with same name already exists please use different report name.",
                Assert.Throws<ValidationException>(() => app.RenameReport(report, "Client trades")).Message);
            // This name would also clash, but the character check's message is the one thrown, so
            // that check comes first.
            Assert.Equal("Special characters and symbols are not allowed in report caption.",
                Assert.Throws<ValidationException>(() => app.RenameReport(report, "Client/trades")).Message);
            // Assert.Throws needs the exact type, so the failed copy throws a plain Exception and
            // not ValidationException.
            Assert.Equal("Report with same name already exists.", Assert.Throws<System.Exception>(() => app.CopyReport(41)).Message);

            fixture.Answer("sp_CRWorker.REPORT_EXISTS", "Exists|n:int|0");
            var log = fixture.LogFromNow();
            app.RenameReport(report, "Client trades");
            // Rename updates the caption of the ReportInfo passed in.
            Assert.Equal("Client trades", report.Caption);
            app.CopyReport(41);
            string calls = log();
            Assert.Contains("@Ps_Cmd='RENAME_REPORT', @Pn_CurrentUserNo=7, @Pn_ReportId=41, @Ps_ReportName='Client trades'", calls);
            // The copy's view name is built from the stored view name in the OPEN_RPT answer, with
            // CopyOf put after the CUA000_ prefix; the rename above does not change that answer.
            Assert.Contains("SQL CREATE VIEW [CUA000_CopyOfTrades by client] AS", calls);
            Assert.Contains("@Ps_Cmd='SAVE_RPTXML'", calls);
            // SAVE_RPTXML answers ReportId 44, and the copy then re-reads just that report with
            // GET_REPORTS.
            Assert.Contains("@Ps_Cmd='GET_REPORTS', @Pn_AllowInMessenger=0, @Pn_ReportId=44", calls);

            // An Error table carrying number, message and state makes DeleteReport throw a
            // ValidationException whose message begins with the error's text.
            fixture.Answer("sp_CRWorker.DELETE_REPORT", "Error|Number:int,Message,State:int|50001,Report is used by other reports.,30");
            Assert.StartsWith("Report is used by other reports.", Assert.Throws<ValidationException>(() => app.DeleteReport(report)).Message);
            fixture.Answer("sp_CRWorker.DELETE_REPORT", "Done|n:int");
            app.DeleteReport(report);
            Assert.Contains("@Ps_Cmd='DELETE_REPORT', @Pn_CurrentUserNo=7, @Pn_ReportId=41", log());
        }
    }
}
