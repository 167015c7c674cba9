/*
 * Checks two outbound paths of the protector: mail sent by MailModule over SMTP, and the upload of
 * exchange risk-array and risk-parameter files through the SPAN procedure. The mail test starts a
 * loopback listener and writes its port to the registry as the sender's server. It receives one
 * message on a separate thread and checks the sender, recipients, subject and body in the captured
 * dialogue. The SPAN test writes two small XML files, runs both importers on one cloned
 * connection, and reads the bulk copies and procedure calls from the TdsServer log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NewProtector;
using Xunit;

namespace MATCH.Tests.NewProtector
{
    /// <summary>
    /// Shares the fixture's registry and server with the other form tests, one test at a time.
    /// </summary>
    [Collection("WinForms")]
    public class MailAndSpanTests
    {
        private readonly ProtectorFixture fixture;

        public MailAndSpanTests(ProtectorFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A one-message SMTP sink on a loopback port; returns what the client sent.</summary>
        internal static string ReceiveOneMail(TcpListener listener)
        {
            StringBuilder dialogue = new StringBuilder();
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                // The client waits for this greeting before it sends any command.
                writer.WriteLine("220 sink");
                // Replies 250 to every command except DATA and QUIT, so any command sequence the
                // client uses is accepted; if the client disconnects, ReadLine returns null and
                // the loop ends.
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    dialogue.AppendLine(line);
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        // Body lines are collected up to the lone dot that ends the message; the
                        // dot itself is not recorded.
                        for (line = reader.ReadLine(); line != "."; line = reader.ReadLine())
                            dialogue.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        // Leaving after QUIT serves one session per call.
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
            }
            // Commands and body come back together, so the test can look for the MAIL FROM and
            // RCPT TO lines as well as the headers and text.
            return dialogue.ToString();
        }

        /// <summary>A loopback SMTP port, set as the mail sender's server in the registry.</summary>
        internal static TcpListener StartSmtpSink()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // below.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The key name is the sender's address, which the mail test expects in MAIL FROM.
            var sender = GlobalVariables.RegKey.CreateSubKey(@"Preferences\email\risk@broker.test");
            sender.SetValue("SMTPServer", "127.0.0.1");
            sender.SetValue("SMTPServerPort", ((IPEndPoint)listener.LocalEndpoint).Port);
            // System parameter 36 is global and stays set after this call.
            GlobalVariables.SystemParam[36] = "S";
            return listener;
        }

        [Fact]
        public void MailModuleSendsBySmtpFromTheRegistrySettings()
        {
            TcpListener listener = StartSmtpSink();
            string mail = null;
            // AcceptTcpClient blocks, so the sink runs on its own thread and is started before
            // SendMail connects.
            Thread sink = new Thread(() => mail = ReceiveOneMail(listener));
            sink.Start();

            // Two addresses separated by "; " must each become a RCPT TO; an empty list from
            // Dialogs.Run means no message box was shown.
            var said = Dialogs.Run(() => new MailModule().SendMail("client@x.test; dealer@x.test", "", "", "Margin call", "Please top up.", false));
            // Waits at most ten seconds; the listener is stopped either way.
            sink.Join(10000);
            listener.Stop();

            Assert.Empty(said);
            Assert.Contains("MAIL FROM:<risk@broker.test>", mail);
            Assert.Contains("RCPT TO:<client@x.test>", mail);
            Assert.Contains("RCPT TO:<dealer@x.test>", mail);
            Assert.Contains("Subject: Margin call", mail);
            Assert.Contains("Please top up.", mail);
        }

        [Fact]
        public void NcdexRiskArrayAndRiskParameterFilesGoToTheirTablesAndSpanUpload()
        {
            string folder = TestFiles.NewFolder();
            string ra = Path.Combine(folder, "BMS_RA.xml"), rpf = Path.Combine(folder, "BMS_RPF.xml");
            // Sixteen scenario rows with SCN_VAL i*10, so the contract's scenarios run 0, 10, 20
            // and so on up to 150.
            File.WriteAllText(ra, "<BMS><OPM_UNDRLNG_MSTR><OUM_SMBL>GOLD</OUM_SMBL><OUM_SOM_CHRG>1.5</OUM_SOM_CHRG></OPM_UNDRLNG_MSTR>"
                + string.Concat(Enumerable.Range(0, 16).Select(i => "<RSK_ARY><SCN_NO>" + i + "</SCN_NO><TOKN_NM>GOLDFUT</TOKN_NM><SCN_VAL>" + (i * 10) + "</SCN_VAL></RSK_ARY>"))
                + "<CNTR_LTP><TOKN_NM>GOLDFUT</TOKN_NM><LTP>61000</LTP><OCM_IM_MULT>1</OCM_IM_MULT><OCM_IMC_LTP>2</OCM_IMC_LTP><OCM_EXT_LOSS_MRG>3</OCM_EXT_LOSS_MRG>"
                + "<OCM_IMPLD_VLT>0.2</OCM_IMPLD_VLT><CMPST_DLT>0.9</CMPST_DLT><OCM_OPT_PE_MULT>1</OCM_OPT_PE_MULT></CNTR_LTP>"
                + "<OPM_UNDRLNG_TIER><OUT_TOKN_NM>GOLDFUT</OUT_TOKN_NM><OUT_GRAD_RED_FACT>0.5</OUT_GRAD_RED_FACT></OPM_UNDRLNG_TIER></BMS>");
            File.WriteAllText(rpf, "<root><OPM_CNTR_MSTR><OCM_TOKN_NM>GOLDFUT</OCM_TOKN_NM><OCM_SMBL>GOLD</OCM_SMBL><OCM_INST_TYP>FUTCOM</OCM_INST_TYP>"
                + "<OCM_EXP_DT>05-FEB-2027</OCM_EXP_DT><OCM_TIER>1</OCM_TIER><OCM_MF_NMR>1</OCM_MF_NMR><OCM_MF_DMR>2</OCM_MF_DMR><OCM_IM_MULT>1</OCM_IM_MULT>"
                + "<OCM_EXT_LOSS_MRGN>3</OCM_EXT_LOSS_MRGN><OCM_OPTN_TYP>XX</OCM_OPTN_TYP><OCM_STRK_PRC>0</OCM_STRK_PRC></OPM_CNTR_MSTR>"
                + "<OPM_CNTR_LEG><OCL_SMBL>GOLD</OCL_SMBL><OCL_LEG>1</OCL_LEG><OCL_TIER>1</OCL_TIER></OPM_CNTR_LEG>"
                + "<OPM_LEG_PRIO><OLP_SMBL>GOLD</OLP_SMBL><OLP_PRIO>1</OLP_PRIO><OLP_LEG1>1</OLP_LEG1><OLP_LEG2>2</OLP_LEG2></OPM_LEG_PRIO>"
                + "<OPM_INTR_CMDT_DTLS><OICD_PRIORITY>1</OICD_PRIORITY><OICD_SMBL_1>GOLD</OICD_SMBL_1><OICD_SMBL_2>SILVER</OICD_SMBL_2>"
                + "<OICD_SPRD_NMR>1</OICD_SPRD_NMR><OICD_SPRD_DMR>2</OICD_SPRD_DMR><OICD_CRDT_PRCN>60</OICD_CRDT_PRCN></OPM_INTR_CMDT_DTLS></root>");
            // A one-row answer lets the upload procedure complete.
            fixture.Answer("sp_SPANFileUpload", "Done|n_Result:int");
            Func<string> log = fixture.LogFromNow();
            ProtectorConnection con = GlobalVariables.Connection.Clone(false, true);
            string error = null;

            // Each importer gets exchange number 6, which reappears as @Pn_ExNo=6 and as
            // 6.00000000 in the bulk rows. An error from either importer is kept in error.
            foreach (IImportExport import in new IImportExport[] {
                new NCDEXRAFileImport(ra, 6, null, "", "", "NCDEX", null, con, 1, "SPAN"),
                new NCDEXRPFFileImport(rpf, 6, null, "", "", "NCDEX", null, con, 1, "SPAN") })
            {
                import.OnError += (m, ex) => error = m + ex;
                import.Upload();
            }

            Assert.Null(error);
            string calls = log();
            Assert.Contains("BULK #dtSpanUnderlyingDetails (s_Symbol, n_SOMRate, n_ExNo, n_Scen1,", calls);
            // The row is the contract symbol, exchange number 6, then the scenario values 0 and 10
            // as the first scenarios, each written with eight decimals.
            Assert.Contains("BULK #dtSpanContractDetails (s_Symbol, n_ExNo, n_Scen1, n_Scen2, n_Scen3, n_Scen4, n_Scen5, n_Scen6, n_Scen7, n_Scen8, n_Scen9, n_Scen10, n_Scen11, n_Scen12, n_Scen13, n_Scen14, n_Scen15, n_Scen16) 'GOLDFUT', 6.00000000, 0.00000000, 10.00000000,", calls);
            // 0.5 comes from OUT_GRAD_RED_FACT in the risk-array file.
            Assert.Contains("BULK #dtGRF (s_Symbol, n_GRF) 'GOLDFUT', 0.50000000", calls);
            Assert.Contains("BULK #dtInterCommoditySpreadDetails (n_ExNo, n_Preference, s_SymbolLeg1, s_RelativeLeg1, n_RatioLeg1, s_SymbolLeg2, s_RelativeLeg2, n_RatioLeg2, s_ChargeMethod, n_Rate) 6.00000000, 1.00000000, 'GOLD', 'A'", calls);
            Assert.Contains("RPC sp_SPANFileUpload @Pn_ExNo=6, @Ps_Mode='U'", calls);
            // The risk-array upload is sent with net margin flag 1 and the parameter file with 0.
            Assert.Contains("@Pn_NetMarginFlag=1, @Ps_FileName='" + ra + "'", calls);
            Assert.Contains("@Pn_NetMarginFlag=0, @Ps_FileName='" + rpf + "'", calls);
            // One COMMIT TRANSACTION per importer, so two in all.
            Assert.Equal(2, calls.Split('\n').Count(l => l == "COMMIT TRANSACTION"));
        }
    }
}
