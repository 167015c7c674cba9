/*
 * Exercises the main window's service list and its admin service monitor. The constructor points
 * the logger at a fresh file, writes the answers FrmMain reads while it lists and starts services,
 * and leaves exchange 6 as the only exchange. Tests select a row in lvServices and call the
 * private start and stop handlers, pumping messages with Application.DoEvents so the row's status
 * and background work can advance. The monitor tests toggle chkNotification and inspect the
 * monitor's BackgroundWorker. Because that setting is saved, each of them turns it off in finally.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Threading;
using System.Windows.Forms;
using NewProtector;
using NewProtector.Services;
using Xunit;

namespace MATCH.Tests.NewProtector
{
    /// <summary>
    /// Shares the fixture's registry and server with the other form tests, one test at a time.
    /// </summary>
    [Collection("WinForms")]
    public class MainWindowTests
    {
        private readonly ProtectorFixture fixture;

        public MainWindowTests(ProtectorFixture fixture)
        {
            this.fixture = fixture;
            // Each test class instance logs to its own file.
            GlobalVariables.logger = new FileLogger(Path.Combine(TestFiles.NewFolder(), "main.log"));
            fixture.Answer("sp_AdminServiceController", "Done|n:int");
            fixture.Answer("sp_ManagementDashboard", "Exchanges|ExNo:int|1");
            fixture.Answer("sp_SMSTemplate.R", "Templates|n_TemplateId:int|3");
            fixture.Answer("sp_AutoRMS", "Exchanges|ExNo:int|1|2");
            fixture.Answer("sp_GreekNeutralizer", "Exchanges|ExNo:int|1");
            fixture.Answer("sp_AngelClientDashboard_Datacache", "Done|n:int");
            // The settings row gives the exchange service the title the first test looks for;
            // empty values become NULL.
            fixture.Answer("sp_DoComputation.I", "Settings|s_Title,b_CompPositionLimit:bool,s_LastSPANFile,d_LastSPANFileUploadedAt,n_MarginCompServiceNo:int,s_HostName|NCDEX SPAN,false,,,280,");
            // Clearing first keeps exchanges added by other tests out of the list.
            GlobalVariables.Exchanges.Clear();
            GlobalVariables.Exchanges[6] = "NCDEX";
        }

        private static string[] Listed(FrmMain main)
        {
            // Returns each row's first-column text, the name shown in the list.
            return Dialogs.Field<ListView>(main, "lvServices").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void ListsTheServicesTheLicenceAllows()
        {
            // With both licence flags off, the Greek and Auto RMS services are left out; the flags
            // are global, hence reset in finally.
            GlobalVariables.Gb_Greek = GlobalVariables.Gb_AutoRMS = false;
            using (FrmMain main = new FrmMain(3))
            {
                string[] services = Listed(main);
                Assert.Contains("Client Dashboard Data Caching", services);
                Assert.Contains("ODIN Trade Adapter", services);
                Assert.Contains("NCDEX SPAN", services);
                Assert.DoesNotContain("Greek Vision", services);
                Assert.DoesNotContain("Auto RMS", services);
            }
            GlobalVariables.Gb_Greek = GlobalVariables.Gb_AutoRMS = true;
            try
            {
                using (FrmMain main = new FrmMain(3))
                    Assert.Contains("Greek Vision", Listed(main));
            }
            finally
            {
                GlobalVariables.Gb_Greek = GlobalVariables.Gb_AutoRMS = false;
            }
        }

        [Fact]
        public void StartsAndStopsAServiceAndShowsARefusedStart()
        {
            using (FrmMain main = new FrmMain(3))
            {
                // Shown so the form has a handle for the handlers and for DoEvents.
                main.Show();
                ListView list = Dialogs.Field<ListView>(main, "lvServices");
                ListViewItem angel = list.Items.Cast<ListViewItem>().Single(i => i.Text == "Client Dashboard Data Caching");
                angel.Selected = true;

                // A good start shows no message box, and DoEvents then lets the row read Running.
                Assert.Empty(Dialogs.Run(() => Dialogs.Call(main, "btnStart_Click", this, EventArgs.Empty)));
                Application.DoEvents();
                Assert.Equal("Running", angel.SubItems[1].Text);
                Dialogs.Call(main, "btnStop_Click", this, EventArgs.Empty);
                Application.DoEvents();
                Assert.Equal("Stopped", angel.SubItems[1].Text);

                // This more specific answer file makes the start call return error 50100; it is
                // deleted in finally so later starts succeed.
                fixture.Answer("sp_AdminServiceController.S", "Error|Number:int,Message|50100,The service is already running on another machine.");
                try
                {
                    var said = Dialogs.Run(() => Dialogs.Call(main, "btnStart_Click", this, EventArgs.Empty));
                    Assert.StartsWith("The service is already running on another machine.", said.Single());
                }
                finally
                {
                    File.Delete(Path.Combine(fixture.Data, "sp_AdminServiceController.S.xml"));
                }
                // The refused start leaves the service object held in the row's Tag stopped.
                Assert.Equal(CurrentStateEnum.Stopped, ((ProtectorService)angel.Tag).CurrentState);
            }
        }

        [Fact]
        public void ClientLimitUpdateQueuesThePendingPacketsAndStoresAReply()
        {
            // Gives this test a fresh folder as MESSAGE_QUEUE_ROOT before any queue is opened.
            Environment.SetEnvironmentVariable("MESSAGE_QUEUE_ROOT", TestFiles.NewFolder());
            // Two pending limit messages, ids 77 and 78, both for segment NSE.
            fixture.Answer("sp_ClientLimitUpdateMaster.AS", "Pending|Message,MessageId:int,s_MarketSegment|LIMIT C1 500000,77,NSE|LIMIT C2 250000,78,NSE");
            fixture.Answer("sp_ClientLimitUpdateMaster", "Done|n:int");
            Func<string> log = fixture.LogFromNow();
            using (FrmMain main = new FrmMain(3))
            {
                main.Show();
                Dialogs.Field<ListView>(main, "lvServices").Items.Cast<ListViewItem>().Single(i => i.Text == "Client Limit Update").Selected = true;
                Assert.Empty(Dialogs.Run(() => Dialogs.Call(main, "btnStart_Click", this, EventArgs.Empty)));
                // Waits until the update for the second message is logged, so both requests are
                // queued before they are read.
                ServiceTests.WaitFor(() => log().Contains("@Pn_CollateralNo=78"));

                MessageQueue requests = new MessageQueue(@"FormatName:DIRECT=TCP:127.0.0.1\ClientLimitRequest");
                foreach (int id in new[] { 77, 78 })
                {
                    // Receive with a zero timeout does not wait: each message must already be
                    // queued, 77 before 78.
                    Stream body = requests.Receive(TimeSpan.Zero).BodyStream;
                    byte[] packet = new byte[body.Length];
                    body.Read(packet, 0, packet.Length);
                    // Each request is a 2080-byte AdhocDepositUploadRequest whose
                    // MessageIdentifier is the pending row's id.
                    Assert.Equal(2080, packet.Length);
                    Assert.Equal(id, ((AdhocDepositUploadRequest)Methods.BytesToStruct(packet, typeof(AdhocDepositUploadRequest))).MessageIdentifier);
                    Assert.Contains("RPC sp_ClientLimitUpdateMaster @Ps_Query='AU', @Ps_MarketSegment='NSE', @Pn_CollateralNo=" + id, log());
                }

                // A success reply for message 77, sent as the struct's bytes on the reply queue.
                AdhocDepositUploadResponse reply = new AdhocDepositUploadResponse { MessageIdentifier = 77, SuccessOrFailure = true, ResponseString = "Limit set" };
                new MessageQueue(@"FormatName:DIRECT=TCP:127.0.0.1\ClientLimitReply").Send(new System.Messaging.Message { BodyStream = new MemoryStream(Methods.StructToBytes(reply)) });
                // The service stores the reply with query OR, and the test waits for that call
                // before stopping.
                ServiceTests.WaitFor(() => log().Contains("@Ps_Query='OR'"));
                Dialogs.Call(main, "btnStop_Click", this, EventArgs.Empty);
            }
            // SuccessOrFailure true is stored as flag S, and the response string goes in
            // @Ps_ODINError.
            Assert.Contains("RPC sp_ClientLimitUpdateMaster @Ps_Query='OR', @Pn_MessageId=77, @Ps_OdinFlag='S', @Ps_ODINError='Limit set'", log());
        }

        [Fact]
        public void SwitchingTheMonitorOffAndOnWhileItsRunEndsNeitherHangsNorLeavesItStopped()
        {
            bool rearmed = false;
            // The window runs on its own STA thread so that a hang shows up as a Join timeout.
            // IsBackground keeps a hung thread from keeping the process alive.
            Thread window = new Thread(() =>
            {
                using (FrmMain main = new FrmMain(3))
                {
                    main.Show();
                    CheckBox box = Dialogs.Field<CheckBox>(main, "chkNotification");
                    // On, off and on again in quick succession, so the first run is cancelled
                    // while the next is already asked for.
                    box.Checked = true;
                    box.Checked = false;
                    box.Checked = true;
                    // The cancelled run ends within half a second, and the monitor starts the next.
                    for (int i = 0; i < 20; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    // True when the monitor's worker is running again after the toggles.
                    rearmed = Dialogs.Field<BackgroundWorker>(Dialogs.Field<AdminServiceMonitor>(main, "monitor"), "worker").IsBusy;
                    main.Close();
                }
            });
            window.IsBackground = true;
            window.SetApartmentState(ApartmentState.STA);
            try
            {
                window.Start();
                // Allows thirty seconds for the window's whole life.
                Assert.True(window.Join(30000), "The window hangs.");
                Assert.True(rearmed);
            }
            finally
            {
                // Turning the saved setting off keeps later windows from starting the monitor.
                new AdminServiceMonitor().NotificationOn = false;
            }
        }

        [Fact]
        public void TheSavedSettingSwitchesTheAdminServiceMonitorOnAndExitStopsIt()
        {
            // An answer for the status query with a last change time, so the status label gets its
            // text.
            fixture.Answer("sp_AdminServiceController.N", "Last|d_LastStatusAt:datetime|2026-12-13 10:00:00");
            try
            {
                // Login saves its preference under the connection's key just before the main
                // window opens; the registry saves a changed key a few seconds later.
                GlobalVariables.RegKey.CreateSubKey(@"COMPONENTDATABASE\" + GlobalVariables.Connection.ConnectionKey).SetValue("Remember Me", false);
                using (FrmMain main = new FrmMain(3))
                {
                    main.Show();
                    // Checking the box saves the setting that the next window reads.
                    Dialogs.Field<CheckBox>(main, "chkNotification").Checked = true;
                    main.Close();
                }
                Thread.Sleep(3500);
                // A new window picks up the saved setting and opens with the box checked.
                using (FrmMain main = new FrmMain(3))
                {
                    main.Show();
                    Assert.True(Dialogs.Field<CheckBox>(main, "chkNotification").Checked);
                    ToolStripStatusLabel status = Dialogs.Field<ToolStripStatusLabel>(main, "lblStatus");
                    // The monitor asks for the last status time once a minute.
                    for (int i = 0; i < 700 && status.Text == ""; i++)
                    {
                        // Up to 700 pauses of 100 ms, about 70 seconds, which covers one poll a
                        // minute.
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    Assert.StartsWith("A service's status has changed at ", status.Text);

                    BackgroundWorker worker = Dialogs.Field<BackgroundWorker>(Dialogs.Field<AdminServiceMonitor>(main, "monitor"), "worker");
                    main.Close();
                    for (int i = 0; i < 30 && worker.IsBusy; i++)
                    {
                        // Closing the window must stop the worker; up to three seconds is allowed
                        // for it to finish.
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    Assert.False(worker.IsBusy);
                }
            }
            finally
            {
                new AdminServiceMonitor().NotificationOn = false;
                // Removes the status answer so later tests get the plain sp_AdminServiceController
                // answer.
                File.Delete(Path.Combine(fixture.Data, "sp_AdminServiceController.N.xml"));
            }
        }
    }
}
