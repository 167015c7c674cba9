/*
 * Runs each background service for one pass and checks what it did from the outside: database
 * calls in the fixture's log, files written, mail received, HTTP requests made and queue messages.
 * Each test first registers canned result sets with fixture.Answer, keyed by procedure name and
 * sometimes by a suffix, then opens a log window and runs the service. Most services run through
 * Pass, which invokes their non-public Worker once on the test thread. The computation service,
 * the trade adapter and the circuit-limit report are started for real and watched with WaitFor,
 * which pumps the owner form's messages while it polls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NewProtector;
using NewProtector.Services;
using SqlServerStandIn;
using Xunit;

namespace MATCH.Tests.NewProtector
{
    /// <summary>Each background service does one pass of its Worker against the SQL Server stand-in.</summary>
    [Collection("WinForms")]
    public class ServiceTests : IDisposable
    {
        private readonly ProtectorFixture fixture;
        private readonly Form owner = new Form();
        /// <summary>
        /// The connection key that every service here is built with and that the registry settings
        /// are stored under.
        /// </summary>
        private readonly string key = GlobalVariables.Connection.ConnectionKey;
        /// <summary>
        /// Every test instance logs to its own file in a new folder; the computation test prints
        /// this file when its assert fails.
        /// </summary>
        private readonly string serviceLog = Path.Combine(TestFiles.NewFolder(), "services.log");

        public ServiceTests(ProtectorFixture fixture)
        {
            this.fixture = fixture;
            // Reading Handle creates the owner form's window handle before any service is given
            // the form, even though the form is never shown.
            IntPtr handle = owner.Handle;
            // The services below are given this logger through GlobalVariables.logger.
            GlobalVariables.logger = new FileLogger(serviceLog);
            // Each answer string is a table name, its columns (with an optional type after a
            // colon), then one row for each further '|' part; "Done|n:int" is a table with a
            // column and no rows.
            fixture.Answer("sp_AdminServiceController", "Done|n:int");
        }

        public void Dispose()
        {
            owner.Dispose();
        }

        private static void Pass(ProtectorService service)
        {
            // Worker is found by name as a non-public instance method and called with no
            // arguments. After a rename GetMethod returns null and Invoke throws; an exception
            // inside Worker comes out wrapped in a TargetInvocationException.
            service.GetType().GetMethod("Worker", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
        }

        internal static void WaitFor(Func<bool> done)
        {
            // The services report through the owner form, so its messages are pumped meanwhile.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void DashboardAndCollateralServicesRunTheirProcedures()
        {
            // Two exchange rows make the management dashboard run its procedure once for each
            // exchange, as the two asserts below show.
            fixture.Answer("sp_ManagementDashboard", "Exchanges|ExNo:int|1|2");
            fixture.Answer("sp_AngelClientDashboard_Datacache", "Done|n:int");
            fixture.Answer("sp_RevaluationOfCollaterals", "Done|n:int");
            Func<string> log = fixture.LogFromNow();

            Pass(new AngelDashboardDataCache(key, owner, GlobalVariables.logger, 100));
            Pass(new ManagementDashboard(key, owner, GlobalVariables.logger, 100));
            Pass(new SecurityCollateralValuation(key, owner, GlobalVariables.logger, 100));

            Assert.Contains("RPC sp_AngelClientDashboard_Datacache @Pn_UserNo=0", log());
            Assert.Contains("RPC sp_ManagementDashboard @Pn_ExNo=1, @Ps_Mode='I'", log());
            Assert.Contains("RPC sp_ManagementDashboard @Pn_ExNo=2, @Ps_Mode='I'", log());
            Assert.Contains("RPC sp_RevaluationOfCollaterals @Ps_CallingType='O', @Pn_UserNo=0", log());
            Assert.Contains("RPC sp_AdminServiceController @Ps_Cmd='U', @Pn_ServiceNo=262", log());
        }

        [Fact]
        public void GreekNeutralizerWritesBackTextbookGreeksAndImpliedVolatility()
        {
            fixture.Answer("sp_GreekNeutralizer", "Exchanges|ExNo:int|1");
            // Both contracts are calls struck at 100 on a base of 100, expiring 364 days from
            // today with a last price of 10.4506; they differ only in serial, token, asset token
            // and instrument type.
            fixture.Answer("sp_GreekNeutralizer.1", "Contracts|nSrNo:int,nAssetToken:int,nToken:int,n_BasePrice:decimal,nStrikePrice:decimal,dExpiryDate:datetime,"
                + "sOptionType,s_InstrumentType,n_LTPPrice:decimal,n_BuyPrice:decimal,n_SellPrice:decimal|4,12,102,100,100,"
                + DateTime.Today.AddDays(364).ToString("yyyy-MM-dd") + ",CE,OPTIDX,10.4506,10,11|5,11,101,100,100,"
                + DateTime.Today.AddDays(364).ToString("yyyy-MM-dd") + ",CE,OPTSTK,10.4506,10,11");
            // The settings give 5 as the interest rate, 0 dividend yield and 20 for both
            // volatilities.
            fixture.Answer("sp_GreekSettings", "Settings|nInterestRate:decimal,nDividentYield:decimal,nVolatilityCall:decimal,nVolatilityPut:decimal,"
                + "nMethod:int,nBinomialSteps:int,nPriceType:int,nIVExpiry:decimal|5,0,20,20,0,0,1,0.5");
            fixture.Answer("sp_GetIndexPriceForGreek", "Price|n_Price:decimal|100");
            Func<string> log = fixture.LogFromNow();

            Pass(new GreekNeutralizer(key, owner, GlobalVariables.logger, 100));

            // An index contract before it is priced without rate and yield; this one keeps them.
            string update = log().Split('\n').Single(l => l.Contains("@Ps_Mode='U'") && l.Contains("@nToken=101"));
            Assert.Contains("@nSrNo=5, @nToken=101, @nBasePrice=100", update);
            // With spot and strike 100, rate 5%, volatility 20% and about a year to run, the
            // Black-Scholes d1 is near (0.05 + 0.02) / 0.2 = 0.35, giving a delta of N(0.35) =
            // 0.6368.
            Assert.Contains("@nDelta=0.6368", update);
            Assert.Contains("@nGamma=0.0187", update);
            Assert.Contains("@nVega=0.3752", update);
            Assert.Contains("@nTheta=-0.0175", update);
            Assert.Contains("@nRho=0.5323", update);
            // The theoretical price is within 0.0001 of the quoted last price 10.4506, which is
            // why the implied volatility solved from that price comes back as the 20 the settings
            // use.
            Assert.Contains("@nTheoriticalPrice=10.4505", update);
            Assert.Contains("@nImpliedValatility=20.000", update);
        }

        [Fact]
        public void PositionComputationWritesPeakPositionsFromOpeningPositionsAndTrades()
        {
            fixture.Answer("sp_GetOpeningPositions", "Positions|n_ExNo:int,n_Token:int,n_AssetToken:int,n_ClientNo:int,n_ClientExNo:int,n_LongCurrentQty:decimal,n_ShortCurrentQty:decimal|1,101,11,7,70,10,0");
            // Client 7 buys 5 and then sells 25 of token 101.
            fixture.Answer("sp_GetTrades.INITPP", "Trades|n_No:int,n_ExNo:int,n_ClientNo:int,n_ClientExNo:int,n_Token:int,n_AssetToken:int,n_TradeNumber:decimal,n_OrderNumber:decimal,s_BuySell,n_Qty:decimal,d_LastModifiedDate:datetime,s_Status"
                + "|1,1,7,70,101,11,5001,9001,B,5,2026-12-13 10:00:00,N|2,1,7,70,101,11,5002,9002,S,25,2026-12-13 10:05:00,N");
            fixture.Answer("sp_UpdatePeakPostion", "Done|n:int");
            Func<string> log = fixture.LogFromNow();

            PositionComputaion service = new PositionComputaion(key, owner, GlobalVariables.logger, 100, 3);
            // ConnectionKeyName is static; this test sets it after construction and the next one
            // before, and both set it before Pass.
            PositionComputaion.ConnectionKeyName = key;
            Pass(service);

            string calls = log();
            Assert.Contains("SQL  CREATE TABLE #tb_PeakPosition", calls);
            // Worked through: long starts at 10, and the buy of 5 raises it to a high of 15. The
            // sell of 25 closes those 15 and opens 10 short, so long ends at 0 and the short high
            // and current are 10. The last trade's time and number 5002 are stored.
            Assert.Contains("BULK #tb_PeakPosition (n_ExNo, n_Token, n_AssetToken, n_ClientNo, n_ClientExNo, n_LongHighQty, n_LongCurrentQty, n_LongLowQty, n_ShortHighQty, n_ShortCurrentQty, n_ShortLowQty, d_LastTradeDateTime, n_LastTradeNumber) 1, 101, 11, 7, 70, 15.00, 0.00, 0.00, 10.00, 10.00, 0.00, 2026-12-13 10:05:00.000, 5002", calls);
            // The consolidated row zeroes the exchange, the tokens and the client exchange, and
            // keeps client 7 with the same quantities.
            Assert.Contains("BULK #tb_PeakPositionConsolidated (n_ExNo, n_Token, n_AssetToken, n_ClientNo, n_ClientExNo, n_LongHighQty, n_LongCurrentQty, n_LongLowQty, n_ShortHighQty, n_ShortCurrentQty, n_ShortLowQty, d_LastTradeDateTime, n_LastTradeNumber) 0, 0, 0, 7, 0, 15.00, 0.00, 0.00, 10.00, 10.00, 0.00", calls);
            Assert.Contains("BULK #tb_ProcessedTrade", calls);
            Assert.Contains("RPC sp_UpdatePeakPostion @Pn_UserNo=3", calls);
        }

        [Fact]
        public void PositionComputationSavesTheOpeningPositionsOfEachClient()
        {
            // Three opening rows: client 7 long 10 on token 101 and short 4 on token 102, and
            // client 8 short 6 on token 101.
            fixture.Answer("sp_GetOpeningPositions", "Positions|n_ExNo:int,n_Token:int,n_AssetToken:int,n_ClientNo:int,n_ClientExNo:int,n_LongCurrentQty:decimal,n_ShortCurrentQty:decimal,d_LastTradeDateTime:datetime,n_LastTradeNumber:decimal"
                + "|1,101,11,7,70,10,0,2026-12-12 15:00:00,4001|1,102,12,7,70,0,4,2026-12-12 15:20:00,4009|1,101,11,8,80,0,6,2026-12-12 14:00:00,3001");
            // The trade table has a column but no rows, so only opening positions feed the peak
            // tables.
            fixture.Answer("sp_GetTrades.INITPP", "Trades|n_No:int");
            fixture.Answer("sp_UpdatePeakPostion", "Done|n:int");
            Func<string> log = fixture.LogFromNow();

            PositionComputaion.ConnectionKeyName = key;
            Pass(new PositionComputaion(key, owner, GlobalVariables.logger, 100, 3));

            string calls = log();
            // With no trades, the opening short of 4 is the high, current and low alike, and the
            // row keeps its own last trade time and number.
            Assert.Contains("BULK #tb_PeakPosition (n_ExNo, n_Token, n_AssetToken, n_ClientNo, n_ClientExNo, n_LongHighQty, n_LongCurrentQty, n_LongLowQty, n_ShortHighQty, n_ShortCurrentQty, n_ShortLowQty, d_LastTradeDateTime, n_LastTradeNumber) 1, 102, 12, 7, 70, 0.00, 0.00, 0.00, 4.00, 4.00, 4.00, 2026-12-12 15:20:00.000, 4009", calls);
            // Client 7's two rows merge: long 10 from one and short 4 from the other, with the
            // later time 15:20 and its trade number 4009.
            Assert.Contains("BULK #tb_PeakPositionConsolidated (n_ExNo, n_Token, n_AssetToken, n_ClientNo, n_ClientExNo, n_LongHighQty, n_LongCurrentQty, n_LongLowQty, n_ShortHighQty, n_ShortCurrentQty, n_ShortLowQty, d_LastTradeDateTime, n_LastTradeNumber) 0, 0, 0, 7, 0, 10.00, 10.00, 10.00, 4.00, 4.00, 4.00, 2026-12-12 15:20:00.000, 4009", calls);
            Assert.Contains("BULK #tb_PeakPositionConsolidated (n_ExNo, n_Token, n_AssetToken, n_ClientNo, n_ClientExNo, n_LongHighQty, n_LongCurrentQty, n_LongLowQty, n_ShortHighQty, n_ShortCurrentQty, n_ShortLowQty, d_LastTradeDateTime, n_LastTradeNumber) 0, 0, 0, 8, 0, 0.00, 0.00, 0.00, 6.00, 6.00, 6.00, 2026-12-12 14:00:00.000, 3001", calls);
            Assert.Contains("RPC sp_UpdatePeakPostion @Pn_UserNo=0", calls);
        }

        [Fact]
        public void AutoRmsExportsItsBatchAndUpdatesInOneTransaction()
        {
            string export = TestFiles.NewFolder();
            fixture.Answer("sp_AutoRMS", "Exchanges|ExNo:int|1|2");
            // Sixteen tables T0 to T15, each with one row whose Amount is its index plus one; the
            // Export table after them supplies the folder and the batch number.
            string[] tables = Enumerable.Range(0, 16).Select(i => "T" + i + "|Client,Amount:decimal|C1," + (i + 1)).ToArray();
            // Exchange 1 exports batch 42 and exchange 2 batch 43, both into the same folder.
            fixture.Answer("sp_AutoRMS.1", tables.Concat(new[] { "Export|ExportPath,Export BatchNo:int|" + export + ",42" }).ToArray());
            fixture.Answer("sp_AutoRMS.2", tables.Concat(new[] { "Export|ExportPath,Export BatchNo:int|" + export + ",43" }).ToArray());
            Func<string> log = fixture.LogFromNow();
            List<string> remarks = new List<string>();

            AutoRMS rms = new AutoRMS(key, owner, GlobalVariables.logger, 100);
            rms.onExportPathNotFound += (s, m) => remarks.Add(m);
            Pass(rms);
            AutoRMSOnline online = new AutoRMSOnline(key, owner, GlobalVariables.logger, 100);
            online.onExportPathNotFound += (s, m) => remarks.Add(m);
            Pass(online);

            // The names checked combine a prefix, the exchange, the batch and the table index:
            // RMS_1_42_0.csv is exchange 1, batch 42, table T0, with a header line and its one
            // row.
            Assert.Equal("Client,Amount\nC1,1\n", File.ReadAllText(Path.Combine(export, "RMS_1_42_0.csv")).Replace("\r", ""));
            Assert.True(File.Exists(Path.Combine(export, "RMS_2_43_15.csv")));
            Assert.True(File.Exists(Path.Combine(export, "ONLINE_2_43_0.csv")));
            Assert.False(File.Exists(Path.Combine(export, "ONLINE_1_42_0.csv")));
            Assert.Contains("RPC sp_AutoRMS @Pn_ExNo=1, @Ps_Mode='U'", log());
            Assert.Contains("RPC sp_AutoRMS @Pn_ExNo=2, @Ps_Mode='U', @Ps_CallingFrom='ONLINE'", log());
            // Three commits: one for each of the batch service's two exchanges and one for the
            // online service, whose only file is for exchange 2.
            Assert.Equal(3, log().Split('\n').Count(l => l == "COMMIT TRANSACTION"));
            // The folder exists, so every export-path remark raised must be empty.
            Assert.All(remarks, r => Assert.Equal("", r));
        }

        [Fact]
        public void AutoMailAlertsMailEachRecipientItsAlertRows()
        {
            // One listener serves both services; each mail is read on a separate thread because
            // Pass runs the worker on this one.
            TcpListener listener = MailAndSpanTests.StartSmtpSink();
            // Alerts 11 and 17 are both set up for exchange 1; the config gives both mail
            // intervals and the disclaimer that each mail must carry.
            fixture.Answer("sp_Alerts", "Setup|AlertNo:int|11|17", "ByExchange|AlertNo:int,Exchange:int|11,1|17,1",
                "Config|n_EmailAlertInterval:int,n_EmailAlertIntervalCPTMLink:int,Disclaimer|60000,60000,Not an offer");
            fixture.Answer("sp_Alerts.1", "Alert|Email ID,Email IDCC,Email IDBCC,ClientName,Margin:decimal|c1@x.test,,,Client One,125000.5");

            foreach (ProtectorService service in new ProtectorService[] {
                new AutoMailElerts(key, owner, GlobalVariables.logger, 100, 3, false),
                new AutoMailAlertsCPTMLink(key, owner, GlobalVariables.logger, 100, 3, false) })
            {
                string mail = null;
                // The thread stores the received SMTP conversation in mail.
                Thread sink = new Thread(() => mail = MailAndSpanTests.ReceiveOneMail(listener));
                sink.Start();
                Pass(service);
                // Join waits at most 20 seconds; if no mail came, mail stays null and the Contains
                // checks fail.
                sink.Join(20000);
                Assert.Contains("RCPT TO:<c1@x.test>", mail);
                Assert.Contains("Client One", mail);
                Assert.Contains("125000.5", mail);
                Assert.Contains("Not an offer", mail);
            }
            listener.Stop();
        }

        [Fact]
        public void AutoSmsSendsEachTemplatesMessagesThroughTheGatewayAndKeepsHistory()
        {
            using (LoopbackHttp gateway = new LoopbackHttp(new Dictionary<string, string> { { "/sms", "ACCEPTED" } }))
            {
                // The provider field is a URL template on the loopback gateway whose <#...#>
                // placeholders the service fills with the user, the mobile number and the message.
                fixture.Answer("sp_SendSMS.I", "Settings|s_SMSGatewayClassName,s_SMSGatewayClassAssembly,s_SMSGatewayUser,s_SMSGatewayPwd,s_SMSSenderName,s_SMSProvider,s_UrlEncoding|"
                    + "URL,,risk,pw,MATCH," + gateway.BaseUrl + "sms?u=<#UserName#>&to=<#MobileNumber#>&text=<#Message#>,Y");
                // The consolidated messages (template 9) wait for their interval; the next template is still sent.
                fixture.Answer("sp_SMSTemplate.R", "Templates|n_TemplateId:int|9|3");
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The SMS interval is 30, and the current, start and end times are all now.
                fixture.Answer("sp_GetInlineQueryData.GetPreferenceData", "Preferences|n_SMSInterval:int,CurrentTime:datetime,d_StartTime:datetime,d_EndTime:datetime|30," + now + "," + now + "," + now);
                fixture.Answer("sp_GetInlineQueryData.GetSMSHistoryDummy", "History|date:datetime|" + now);
                fixture.Answer("sp_GetInlineQueryData.GetSMSHistory", "Count|count:int|0");
                // Only template 3 has a message answer: one client, mobile number, text and
                // exchange.
                fixture.Answer("sp_SendSMS.3", "Messages|Mobile Number,Message,Client Code,s_Exchange|9800000001,Margin shortfall 5000,C1,NSE");
                fixture.Answer("sp_SMSHistory", "Done|n:int");
                Func<string> log = fixture.LogFromNow();

                Pass(new AutoSMS(key, owner, GlobalVariables.logger, 100, 3));

                // Exactly one request reaches the gateway, and the spaces in the message are
                // encoded as '+'.
                Assert.Equal("GET /sms?u=risk&to=9800000001&text=Margin+shortfall+5000", Assert.Single(gateway.Requests));
                Assert.Contains("RPC sp_SMSHistory @Pn_MessageType=3, @Ps_ClientCode='C1', @Ps_Mobile='9800000001', @Ps_Message='Margin shortfall 5000', @Ps_Exchange='NSE'", log());
            }
        }

        [Fact]
        public void AutoSmsWritesEBuzzMessagesToTheQueueThroughWrite2Q()
        {
            Environment.SetEnvironmentVariable("MESSAGE_QUEUE_ROOT", TestFiles.NewFolder());
            fixture.Answer("sp_SendSMS.I", "Settings|s_SMSGatewayClassName,s_SMSGatewayClassAssembly,s_SMSGatewayUser,s_SMSGatewayPwd,s_SMSSenderName,s_SMSProvider,s_UrlEncoding|URL,,risk,pw,MATCH,,Y");
            fixture.Answer("sp_SMSTemplate.R", "Templates|n_TemplateId:int|3");
            fixture.Answer("sp_GetInlineQueryData.GetSMSHistory", "Count|count:int|0");
            // The second table supplies the label that the queued message must carry.
            fixture.Answer("sp_SendSMS.3", "Messages|Mobile Number,Message,Client Code,s_Exchange|9800000002,Margin call 7000,C2,NSE", "eBuzz|Label|MATCH");
            // Queue host, queue name, private type and no encryption; together they form the
            // direct format name read below.
            fixture.Answer("sp_QueueConfigDetail", "Queues|QWpath,QWname,QType,IsEncrypted,EncryptionKey|queuehost,ebuzz,PRIVATE,N,");
            fixture.Answer("sp_SMSHistory", "Done|n:int");
            string smsLog = Path.Combine(Application.StartupPath, "SMSLog", "NewProtectorSMS" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // The day's SMS log is deleted first, so the check below sees only this run's line.
            File.Delete(smsLog);
            // The system parameter switches this pass to the queue; finally removes it so later
            // tests send through the gateway again.
            GlobalVariables.SystemParam[SystemParameters.SendSMSByeBuzz] = true;
            try
            {
                Pass(new AutoSMS(key, owner, GlobalVariables.logger, 100, 3));
            }
            finally
            {
                GlobalVariables.SystemParam.Remove(SystemParameters.SendSMSByeBuzz);
            }

            System.Messaging.MessageQueue queue = new System.Messaging.MessageQueue(@"FormatName:DIRECT=OS:queuehost\private$\ebuzz");
            queue.Formatter = new System.Messaging.XmlMessageFormatter(new[] { typeof(string) });
            // With a zero timeout, Receive throws if no message is already in the queue.
            var sms = queue.Receive(TimeSpan.Zero);
            Assert.Equal("MATCH", sms.Label);
            Assert.Equal("Margin call 7000", sms.Body);
            Assert.Contains("eBuzz | Mobile : 9800000002 | SMS Queued Successfully", File.ReadAllText(smsLog));
        }

        [Fact]
        public void ComputationServiceDownloadsUnzipsAndImportsTheSpanFile()
        {
            using (LoopbackHttp exchange = new LoopbackHttp(new Dictionary<string, string>()))
            {
                // The span file name ends with today's date as yyyyMMdd.
                string name = "BMS_RA_" + DateTime.Today.ToString("yyyyMMdd");
                string folder = TestFiles.NewFolder();
                File.WriteAllText(Path.Combine(folder, name + ".xml"), "<BMS><OPM_UNDRLNG_MSTR><OUM_SMBL>GOLD</OUM_SMBL><OUM_SOM_CHRG>1.5</OUM_SOM_CHRG></OPM_UNDRLNG_MSTR></BMS>");
                // One underlying with a SOM charge, zipped under the name the service is to
                // download.
                Compression.Zip.Compress(Path.Combine(folder, name + ".zip"), new[] { Path.Combine(folder, name + ".xml") });
                // First the download is no zip: it is not recorded, so the next check fetches it
                // again.
                exchange.Serve("/span/" + name + ".zip", new byte[] { 1, 2, 3 });
                fixture.Answer("sp_DoComputation.I", "Settings|s_Title,b_CompPositionLimit:bool,s_LastSPANFile,d_LastSPANFileUploadedAt,n_MarginCompServiceNo:int,s_HostName|NCDEX SPAN,false,,,280,");
                // The download file name holds a yyyyMMdd pattern, and the zip served is named
                // with today's date in that pattern.
                fixture.Answer("sp_DoComputation.C", "Last|s_LastSpanFile,s_DownloadUrl,s_LastAutoDownloadedFileName|," + exchange.BaseUrl + "span/index.html,",
                    "Files|s_DownloadFileName|BMS_RA_yyyyMMdd.zip", "Ftp|s_FTPHost,s_FTPUserId,s_FTPPassword|,,");
                fixture.Answer("sp_ExchangeMaster", "Exchange|Normal SPAN File|0");
                fixture.Answer("sp_SPANFileUpload", "Done|n:int");
                Func<string> log = fixture.LogFromNow();
                List<string> activity = new List<string>();

                ComputationService service = new ComputationService(6, key, owner, GlobalVariables.logger, 100);
                // Each upload activity is recorded as the file name and its success flag.
                service.AutoSPANUploadActivity += (s, file, message, success) => activity.Add(file + "|" + success);
                // Downloads are checked at most once a minute since the last check.
                FieldInfo checkedAt = typeof(ComputationService).GetField("lastDownFileCheckedAt", BindingFlags.NonPublic | BindingFlags.Instance);
                service.Start();
                // Each poll moves the last check an hour back so the one-minute limit never delays
                // the next try; three or more split parts mean at least two checks called the
                // exchange master procedure.
                WaitFor(() => { checkedAt.SetValue(service, DateTime.Now.AddHours(-1)); return log().Split(new[] { "sp_ExchangeMaster" }, StringSplitOptions.None).Length > 2; });
                // No 'A' mode call yet: the three-byte download was not recorded.
                Assert.DoesNotContain("@Ps_Mode='A'", log());
                // The real zip is now served at the same path.
                exchange.Serve("/span/" + name + ".zip", File.ReadAllBytes(Path.Combine(folder, name + ".zip")));
                WaitFor(() => { checkedAt.SetValue(service, DateTime.Now.AddHours(-1)); return log().Contains("@Ps_Mode='A'"); });
                service.Stop();

                string downloadLog = Path.Combine(System.Windows.Forms.Application.StartupPath, "ApplicationLog", DateTime.Now.ToString("yyyyMMdd") + ".txt");
                // On failure the message prints the service log, the day's download log if it
                // exists, and the database log.
                Assert.True(log().Contains("BULK #dtSpanUnderlyingDetails (s_Symbol, n_SOMRate, n_ExNo,"),
                    string.Join("\n", new[] { serviceLog, downloadLog }.Where(File.Exists).Select(File.ReadAllText)) + log());
                Assert.Contains("RPC sp_SPANFileUpload @Pn_ExNo=6, @Ps_Mode='U'", log());
                Assert.Contains("RPC sp_SPANFileUpload @Pn_ExNo=6, @Ps_Mode='A', @Ps_FileName='" + name + ".zip'", log());
            }
        }

        [Fact]
        public void OdinAdapterAndCircuitLimitReportCopyFromTheOdinDatabase()
        {
            string odinData = TestFiles.NewFolder();
            // Port 0 lets the system pick a free port, which is read back through Port.
            using (TdsServer odin = new TdsServer(0, odinData, Path.Combine(odinData, "odin.log")))
            {
                odin.Start();
                // Writes the trade database settings under the connection key in the local machine
                // registry, which needs rights to write there.
                RegistryKey settings = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RENBEMEX\Protector\ODINCONNECTIONSTRING\" + key);
                settings.SetValue("ODINServer", "127.0.0.1," + odin.Port);
                settings.SetValue("ODINDatabase", "ODIN");
                settings.SetValue("ODINUser", "odin");
                // The password is stored as its cipher, not in plain text.
                settings.SetValue("ODINPassword", Cryptography.Encrypt("odinpw"));
                // AnswerIn places the answers in the second server's data folder, so these
                // procedures are answered by that server.
                ProtectorFixture.AnswerIn(odinData, "stp_GetTradeInfoProtector", "Trades|n_SequenceNo:int,s_TradeNo,n_Qty:int|1,T1,10|2,T2,20");
                ProtectorFixture.AnswerIn(odinData, "stp_DPRInfo", "Bands|n_Token:int,n_LowPrice:decimal,n_HighPrice:decimal|101,90.5,110.5");
                fixture.Answer("sp_ProcessTrades.O", "Adapter|n_FrontOfficeSegmentId:int,n_ODINAdapterId:int|2,9");
                fixture.Answer("sp_ProcessTrades.M", "Counts|TradeCount:int,ErrorTradeCount:int|2,0");
                // The temporary tables are given their columns and no rows.
                fixture.Answer("tmp_Trades", "tmp_Trades|n_SequenceNo:int,s_TradeNo,n_Qty:int");
                fixture.Answer("tmp_CircuitLimit", "tmp_CircuitLimit|n_Token:int,n_LowPrice:decimal,n_HighPrice:decimal");
                fixture.Answer("stp_CircuitLimit", "Done|n:int");
                Func<string> log = fixture.LogFromNow();

                ODINAdapter adapter = new ODINAdapter(key, GlobalVariables.logger, owner, 3);
                // SettingString joins the server and the database with a backslash.
                Assert.Equal("127.0.0.1," + odin.Port + "\\ODIN", adapter.SettingString);
                Assert.True(adapter.ValidateSettings());
                adapter.Start();
                // Waits until the adapter has counted both served trades.
                WaitFor(() => adapter.TradeCount == 2);
                adapter.Stop();
                Assert.Contains("BULK tmp_Trades (n_SequenceNo, s_TradeNo, n_Qty) 2, 'T2', 20", log());
                // The processing call carries the adapter id 9 from the adapter answer as its
                // schema id.
                Assert.Contains("RPC sp_ProcessTrades @Ps_Mode='M', @Ps_AutoRMS='N', @Pn_SchemaId=9", log());
                Assert.Equal(2, adapter.TradeCount);

                // CircuitLimitReport is created by reflection from the adapter's assembly with the
                // same argument order as the adapter, and used through IService and
                // ProtectorService.
                IService report = (IService)Activator.CreateInstance(typeof(ODINAdapter).Assembly.GetType("NewProtector.Services.CircuitLimitReport"), key, GlobalVariables.logger, owner, 3);
                ProtectorService circuit = (ProtectorService)report;
                Assert.Contains("ODIN", circuit.SettingString);
                Assert.True(circuit.ValidateSettings());
                circuit.Start();
                // Runs until the report's 'D' mode call appears in the log.
                WaitFor(() => log().Contains("@sMode='D'"));
                circuit.Stop();
                // The decimal prices are logged with four places.
                Assert.Contains("BULK tmp_CircuitLimit (n_Token, n_LowPrice, n_HighPrice) 101, 90.5000, 110.5000", log());
                Assert.Contains("RPC stp_CircuitLimit @nConnectionId=0, @sMode='D'", log());
            }
        }
    }
}
