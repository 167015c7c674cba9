/*
 * Builds the shared setup for the report builder tests. It starts a TDS server with port 0 that
 * answers calls from files that Answer and Write place in Data and logs the calls to calls.log. It
 * writes the answers that the login, catalogue and report tests expect, and the registry key from
 * which the Windows product reads connection RB. Most answers use the pipe-separated text of
 * Answer, but the two report-opening commands, whose values hold commas and line breaks, are
 * written by Write as DataSet XML with a schema. Tests get a logged-in web application from
 * LoggedIn, show opened reports with Show and read the calls they caused through LogFromNow.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;
using MATCH.ReportBuilder.Win;
using MATCH.Tests.NewProtector;
using Microsoft.Win32;
using SqlServerStandIn;
using RBApplication = MATCH.ReportBuilder.Engine.Application;

namespace MATCH.Tests.ReportBuilder
{
    /// <summary>
    /// The SQL Server stand-in with the report builder's procedures, base view RBV001_Trades and
    /// report 41 "Trades by client" (grouped by client, sorted by trade date, Max of Qty, Sum of
    /// Amount with a Sum footer, a Qty filter), and the registry settings of connection RB.
    /// </summary>
    public sealed class ReportBuilderFixture : IDisposable
    {
        /// <summary>
        /// The report's view text, written into the OPEN_RPT answer one line per row and into
        /// SAVE_REPORT_ONDISK whole; its column aliases match the column names in ReportXml.
        /// </summary>
        public const string ReportView =
            "CREATE VIEW [CUA000_Trades by client] AS\r\nSELECT\r\n" +
            "\tRBV001_Trades.SONONN_ClientName\t[SOYOAN_Client Name],\r\n" +
            "\tRBV001_Trades.DONONN_TradeDate\t[DONODN_Trade Date],\r\n" +
            "\tRBV001_Trades.IONONN_Qty\t[IONXNN_Qty],\r\n" +
            "\tRBV001_Trades.NONONN_Amount\t[NONSNN_Amount]\r\nFROM \r\n\tRBV001_Trades\r\n";

        /// <summary>
        /// The column widths here, 120, 90, 60 and 100, are the widths ReportViewerTests expects
        /// the grid to show.
        /// </summary>
        public const string ReportXml =
            "<Report version=\"2.0\"><columns>" +
            "<column name=\"SOYOAN_Client Name\" caption=\"Client Name\" width=\"120\" go=\"1\" />" +
            "<column name=\"DONODN_Trade Date\" caption=\"Trade Date\" width=\"90\" so=\"1\" st=\"D\" format=\"dd-MM-yyyy\" />" +
            "<column name=\"IONXNN_Qty\" caption=\"Qty\" width=\"60\" fo=\"&gt;\" fv=\"0\" />" +
            "<column name=\"NONSNN_Amount\" caption=\"Amount\" width=\"100\" fa=\"S\" />" +
            "</columns><SS><S n=\"ERS\" b1=\"-983056\" /></SS><HF g=\"1\" /></Report>";

        /// <summary>The base view's rows, as the report's SELECT reads them.</summary>
        public const string Trades = "Trades|Client Name,Trade Date:datetime,Qty:int,Amount:decimal" +
            "|ACME,2026-01-05,10,1000.50|ACME,2026-01-20,40,250.25|BETA,2026-01-10,5,500.00|ACME,2026-01-12,20,300.00";

        /// <summary>
        /// Holds the answer files and calls.log, in a new folder for each fixture.
        /// </summary>
        public readonly string Data = TestFiles.NewFolder();
        /// <summary>
        /// Written to the registry as APPLICATIONPATH; the Windows login test creates its License
        /// folder here.
        /// </summary>
        public readonly string AppPath = TestFiles.NewFolder() + "/";
        private readonly TdsServer server;

        public ReportBuilderFixture()
        {
            // Mono keeps its registry in files under MONO_REGISTRY_PATH, so unless the variable is
            // already set, the keys written below go to a new folder.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestFiles.NewFolder());
            // Port 0 is passed here; the port actually in use is read back through Port for the
            // server names.
            server = new TdsServer(0, Data, Path.Combine(Data, "calls.log"));
            server.Start();

            // The manager row whose name and address lines Manager.ToString shows.
            Answer("sp_CRWorker.PRELOGIN_INIT", "Manager|Name,Code,Address1,Address2,Address3,Address4|Acme Broking Ltd,AB01,1 Market Street,Fort,Mumbai,India");
            Answer("sp_CRWorker.POSTLOGIN_INIT", "Messenger|ParamValue|N", "Schema|SchemaName|dbo", "Notes|GlobalHeadNote,GlobalFootNote|Daily trades,End of report");
            Answer("sp_CRWorker.GET_ALL_BASEVIEW_NAMES", "Views|BaseViewName,Type|RBV001_Trades,B");
            // No user base views: the table has a column but no rows.
            Answer("sp_CRWorker.GET_USER_BASEVIEW_NAME", "Views|BaseViewName");
            // Four tables: the dependent exec with its placeholder, the view's category and type,
            // an empty query text and the field names.
            Answer("sp_CRWorker.OPEN_BASEVIEW", "Exec|DependentExec|exec sp_RBTrades <CurrentLoggedInEntityNo>", "View|n_CategoryId:int,s_Type|1,B",
                "Query|Text", "Columns|Name|SONONN_ClientName|DONONN_TradeDate|IONONN_Qty|NONONN_Amount");
            Answer("sp_CRWorker.GET_BASEVIEW_CATEGORIES", "Categories|n_CategoryId:int,s_CategoryName|1,Trading");
            Answer("sp_CRWorker.GET_REPORTS_CATEGORIES", "Categories|n_CategoryId:int,s_CategoryName|1006,Other Reports|1007,Sample Reports|2001,Exchange Reports");
            // The dependent exec is answered with an empty Done table so that fetching a report
            // can run it.
            Answer("sp_RBTrades", "Done|n:int");
            // The SELECT built over RBV001_Trades is answered with the Trades rows.
            Answer("RBV001_Trades", Trades);
            // Two reports: 41, owned by user 7, type A, in category 2001; and 42, owned by user 0,
            // type G, in category 9999, which no category answer lists.
            Answer("sp_CRWorker.GET_REPORTS", "Reports|Id:int,Caption,Name,OwnerUserId:int,OwnerUserCode,OwnerUserName,GroupingLevels,Size:decimal,CreatedDate:datetime,CategoryId:int,AllowInMessenger:int,TypeChar" +
                "|41,Trades by client,CUA000_Trades by client,7,admin,Administrator,,2.5,2026-01-31,2001,0,A" +
                "|42,Sample trades,CUG000_Sample trades,0,sa,System Administrator,,1,2026-01-01,9999,1,G");
            // Commands that only need to succeed are answered with an empty table.
            foreach (string command in new[] { "RENAME_REPORT", "UPDATE_OWNER", "UPDATE_REPORTCATEGORY", "INIT_SAVE_RPT", "DELETE_REPORT" })
                Answer("sp_CRWorker." + command, "Done|n:int");
            // A saved copy gets report id 44.
            Answer("sp_CRWorker.SAVE_RPTXML", "Saved|ReportId:int|44");

            DataTable view = new DataTable("View");
            view.Columns.Add("Text");
            // Split drops each \n, so it is added back; the lines end in \r and a final empty part
            // follows the last \r\n, so the rows join to the text plus one extra \n.
            foreach (string line in ReportView.Split('\n'))
                view.Rows.Add(line + "\n");
            // The stored report: XML, owner admin (user 7), view name, type R, category 2001 and
            // id 41, in the order the columns are added.
            DataTable definition = new DataTable("Definition");
            foreach (string column in new[] { "ReportXml", "OwnerUserCode", "OwnerUserName", "ReportName", "s_Type" })
                definition.Columns.Add(column);
            foreach (string column in new[] { "n_CategoryId", "OwnerUserId", "ReportId" })
                definition.Columns.Add(column, typeof(int));
            definition.Rows.Add(ReportXml, "admin", "Administrator", "CUA000_Trades by client", "R", 2001, 7, 41);
            // An empty Mapping table, whereas SAVE_REPORT_ONDISK gets one with a row.
            DataTable mapping = new DataTable("Mapping");
            mapping.Columns.Add("s_TypeId");
            mapping.Columns.Add("s_ColumnCaption");
            Write("sp_CRWorker.OPEN_RPT", view, definition, mapping);
            // The saved-report answer: view name, XML, empty grouping levels, type R, category
            // 2001 and AllowInMessenger 1.
            DataTable saved = new DataTable("View");
            foreach (string column in new[] { "s_viewName", "s_reportXML", "s_GroupingLevels", "s_Type" })
                saved.Columns.Add(column);
            saved.Columns.Add("n_CategoryId", typeof(int));
            saved.Columns.Add("n_AllowInMessenger", typeof(int));
            saved.Rows.Add("CUA000_Trades by client", ReportXml, "", "R", 2001, 1);
            // Here the type id column is an int, unlike the string s_TypeId in the OPEN_RPT
            // mapping.
            mapping = new DataTable("Mapping");
            mapping.Columns.Add("n_TypeId", typeof(int));
            mapping.Columns.Add("s_ColumnCaption");
            mapping.Rows.Add(1, "Client Name");
            DataTable text = new DataTable("Text");
            text.Columns.Add("Text");
            // Unlike OPEN_RPT, the whole view text is a single row.
            text.Rows.Add(ReportView);
            Write("sp_CRWorker.SAVE_REPORT_ONDISK", saved, mapping, text);

            // The Windows product finds its connections under this key: DATABASECONNECTIONS names
            // RB, and the RB subkey holds its settings.
            RegistryKey root = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\RALVARIA\MATCH Report Builder\COMPONENTDATABASE");
            root.SetValue("DATABASECONNECTIONS", "RB");
            RegistryKey key = root.CreateSubKey("RB");
            string password = string.Empty, error = string.Empty;
            // The password is stored encrypted with RC2 under application ID Match, so PASSWORD
            // holds the output of encrypting pw.
            new ZalsaLix.CEncryptDecrypt(false) { ApplicationID = "Match" }.EncryptText(ZalsaLix.SymmetricAlgoType.RC2, "pw", ref password, ref error);
            key.SetValue("PASSWORD", password);
            // SQL Server's host,port form, the same server text that LoggedIn passes to Connect.
            key.SetValue("SERVERNAME", "127.0.0.1," + server.Port);
            key.SetValue("DATABASENAME", "MATCH");
            key.SetValue("USERID", "sa");
            key.SetValue("APPLICATIONPATH", AppPath);
            key.SetValue("BaseProduct", 0);
        }

        public int Port { get { return server.Port; } }

        /// <summary>The web product's application, logged in as user 7 (admin unless told).</summary>
        public RBApplication LoggedIn(string userCode = "admin")
        {
            // Product 2 is given its connection details directly, unlike the registry route that
            // product 0 takes.
            RBApplication app = new RBApplication(2, new MATCH.ReportBuilder.Win.Registry());
            app.Connect("127.0.0.1," + Port, "MATCH", "sa", "pw", Products.Derivatives);
            // Login takes the user's number, name and code as given; LoginAndCatalogueTests checks
            // that it sends no DO_LOGIN.
            app.Login(7, "Administrator", userCode, "");
            return app;
        }

        /// <summary>A report shown in a viewer on a form, its data fetched as LoadReport(true) does.</summary>
        public ReportViewer Show(Report report, string logoPath = null)
        {
            // The viewer is shown on a visible form before data is loaded, so the grid is laid out
            // at a real size for the pixel lookups in the tests.
            Form form = new Form { Width = 640, Height = 400, Text = report.Caption };
            ReportViewer viewer = new ReportViewer { LogoPath = logoPath };
            form.Controls.Add(viewer);
            form.Show();
            viewer.ReportSource = report;
            viewer.LoadReport(true);
            // Runs the window messages queued by showing and loading before the caller inspects
            // the grid.
            System.Windows.Forms.Application.DoEvents();
            return viewer;
        }

        /// <summary>
        /// As the tests use it, each call of the returned function gives the calls logged in Data
        /// since LogFromNow was called.
        /// </summary>
        public Func<string> LogFromNow()
        {
            return ProtectorFixture.LogFromNowIn(Data);
        }

        public void Answer(string file, params string[] tables)
        {
            ProtectorFixture.AnswerIn(Data, file, tables);
        }

        /// <summary>
        /// Table names must differ within one DataSet, and WriteSchema keeps column types such as
        /// int when the file is read back.
        /// </summary>
        public void Write(string file, params DataTable[] tables)
        {
            DataSet data = new DataSet();
            foreach (DataTable table in tables)
                data.Tables.Add(table);
            data.WriteXml(Path.Combine(Data, file + ".xml"), XmlWriteMode.WriteSchema);
        }

        public void Dispose()
        {
            // Stops the server started in the constructor.
            server.Dispose();
        }
    }
}
