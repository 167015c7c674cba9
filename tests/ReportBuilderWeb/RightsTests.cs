/*
 * Drives the report builder's pages through a signed-on Browser and checks both the returned HTML
 * and the database calls the site logs. Each test loads a page and fills in its form as a user
 * would, using postbacks for grid actions and posts for buttons. The step under test is bracketed
 * by site.LogFromNow, so only that step's calls are compared. Some tests rewrite a reply file with
 * site.Answer and restore it in a finally block, because every test shares the one site and its
 * data folder.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MATCH.Tests.ReportBuilderWeb
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which matters because they all
    /// share one WebSite and its reply files.
    /// </summary>
    [Collection("WinForms")]
    public class RightsTests
    {
        /// <summary>
        /// This is the single site started for the whole run; its Data folder holds the reply files
        /// and call log that these tests read and change.
        /// </summary>
        private readonly WebSite site = WebSite.Instance;

        [Fact]
        public void PropertiesChangeOwnerCategoryAndRights()
        {
            string page;
            Browser browser = Browser.SignedOn(out page);
            string properties = "/ReportBuilder/ReportProperties.aspx?reportId=41";
            page = browser.Get(properties);
            // Before any change, report 41 is owned by user 7, sits in category 2001 and grants
            // rights to one user row; the asserts after OK expect these to change.
            Assert.Contains("<option selected=\"selected\" value=\"7\">admin</option>", page);
            Assert.Contains("<option selected=\"selected\" value=\"2001\">Exchange Reports</option>", page);
            Assert.Contains("<td>dealer</td><td>Dealer One</td>", page);
            // Putting row 0 into edit mode makes the grid render its checkboxes and Update link,
            // whose generated names are scraped next.
            page = browser.PostBack(properties, page, "dgvRights", "Edit$0");
            // Grid controls carry generated prefixes, so their names are read from the page
            // instead of being written out.
            string modify = Regex.Match(page, "name=\"([^\"]*chkAllowModify)\"").Groups[1].Value;
            string view = Regex.Match(page, "name=\"([^\"]*chkAllowView)\"").Groups[1].Value;
            // The Update link's target comes from its __doPostBack call, where the page encodes
            // the quotes as &#39;.
            string update = Regex.Match(page, "__doPostBack\\(&#39;(dgvRights\\$[^&]*)&#39;,&#39;&#39;\\)\">Update").Groups[1].Value;
            // Only View and Modify are posted, so Delete stays unticked, which is the False in the
            // bulk row asserted below.
            page = browser.PostBack(properties, page, update, "", view, "on", modify, "on");

            // Starting the log here leaves out the calls made while loading and editing, so only
            // the OK post's calls are checked.
            var log = site.LogFromNow();
            // The owner goes from 7 to 8 and the category from 2001 to 1006; the page answers a
            // successful OK with script that closes the window.
            Assert.Contains("window.close();", browser.Post(properties, page, "ddlOwner", "8", "ddlReportCategory", "1006", "btnAdd", "OK"));
            string calls = log();
            Assert.Contains("@Ps_Cmd='UPDATE_OWNER', @Pn_CurrentUserNo=7, @Pn_UserId=8, @Pn_ReportId=41", calls);
            Assert.Contains("@Ps_Cmd='UPDATE_REPORTCATEGORY', @Pn_CurrentUserNo=7, @Pn_CategoryId=1006, @Pn_ReportId=41", calls);
            // The three flags are View, Modify and Delete as ticked above, and U marks a user row.
            Assert.Contains("BULK #tmp_ReportRights (EntityId, EntityCode, EntityName, n_AllowView, n_AllowModify, n_AllowDelete, EntityType) 8, 'dealer', 'Dealer One', True, True, False, 'U'", calls);
            Assert.Contains("@Ps_Cmd='SAVE_REPORT_RIGHTS', @Pn_ReportId=41, @Pn_CurrentUserNo=7", calls);
        }

        [Fact]
        public void PropertiesOpenedAgainShowTheRightsTheDatabaseHoldsNow()
        {
            string page;
            Browser browser = Browser.SignedOn(out page);
            // This is the reply file the server reads for GET_REPORT_RIGHTS, inside the shared
            // data folder.
            string properties = "/ReportBuilder/ReportProperties.aspx?reportId=41", rights = Path.Combine(site.Data, "sp_CRWorker.GET_REPORT_RIGHTS.xml");
            Assert.Contains("<td>dealer</td><td>Dealer One</td>", browser.Get(properties));
            // The current text is kept so that the finally block can put it back whether or not
            // the fetch succeeds.
            string held = File.ReadAllText(rights);
            try
            {
                string columns = "|EntityId:int,EntityCode,EntityName,n_AllowView:bool,n_AllowModify:bool,n_AllowDelete:bool,EntityType";
                // The Users and Groups tables get the same columns; Users gets one row and Groups
                // gets none.
                site.Answer("sp_CRWorker.GET_REPORT_RIGHTS", "Users" + columns + "|9,trader,Trader Two,true,false,false,U", "Groups" + columns);
                // The page is fetched inside the try so it sees the new reply, which shows the
                // rights are read again on each open.
                page = browser.Get(properties);
            }
            finally
            {
                File.WriteAllText(rights, held);
            }
            Assert.Contains("<td>trader</td><td>Trader Two</td>", page);
            Assert.DoesNotContain("Dealer One", page);
        }

        [Fact]
        public void WithMessengerTheManagerAndPropertiesShowItsSettings()
        {
            string page;
            // Messenger is set to Y before signing on, so the sign-on step and the pages after it
            // see the setting.
            site.Answer("sp_CRWorker.POSTLOGIN_INIT", "Messenger|ParamValue|Y", "Schema|SchemaName|dbo", "Notes|GlobalHeadNote,GlobalFootNote|Daily trades,End of report");
            try
            {
                Browser browser = Browser.SignedOn(out page);
                Assert.Contains("<td align=\"left\" style=\"width:150px;\">Allow In Messenger</td>", page);
                page = browser.Get("/ReportBuilder/ReportProperties.aspx?reportId=41");
            }
            finally
            {
                // The same reply is written back with Messenger set to N, so later tests sign on
                // without it.
                site.Answer("sp_CRWorker.POSTLOGIN_INIT", "Messenger|ParamValue|N", "Schema|SchemaName|dbo", "Notes|GlobalHeadNote,GlobalFootNote|Daily trades,End of report");
            }
            Assert.Contains("<td style=\"display:inline-block;\">Client</td><td>Client Name</td>", page);
            Assert.Contains("<option value=\"Amount\">Amount</option>", page);
        }

        [Fact]
        public void BaseViewRightsOfAGroupSaveTheTickedViews()
        {
            string page;
            Browser browser = Browser.SignedOn(out page);
            // EntityType=G opens the page for groups, and ADM with value 1 is preselected.
            string rights = "/ReportBuilder/RBBaseViewRights.aspx?EntityType=G";
            page = browser.Get(rights);
            Assert.Contains("<option selected=\"selected\" value=\"1\">ADM</option>", page);
            Assert.Contains("value=\"Dealers\"", page);
            // Regex.Match takes the first tree checkbox; the bulk row below shows it is object 101
            // of type B.
            string box = Regex.Match(page, "name=\"(tvBaseViewRights[^\"]*)\" type=\"checkbox\"").Groups[1].Value;
            var log = site.LogFromNow();
            page = browser.Post(rights, page, box, "on", "btnSave", "Save");
            Assert.Contains("alert('Base view rights for the group \\u0027ADM\\u0027 saved successfully.');", page);
            string calls = log();
            Assert.Contains("@Ps_Cmd='SAVE_MENU_RIGHTS_TABLE', @Pn_CurrentUserNo=7, @Ps_EntityCode='ADM', @Ps_EntityType='G'", calls);
            Assert.Contains("BULK #tmp_MenuRights (n_ObjectId, s_ObjectType) 101, 'B'", calls);
        }
    }
}
