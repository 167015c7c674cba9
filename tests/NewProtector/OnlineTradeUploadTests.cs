/*
 * Drives the online trade import form end to end through reflection. The test finds each exchange
 * tab's path box, points it at trade files written during the test, presses Start and then checks
 * the result grid and the database calls in the fixture's log. It then appends lines to the files
 * while pumping messages, to show that only the new lines are reloaded, that Stop ends the
 * reloading and that a second Start loads a change once. The second test covers the failure
 * reports for a missing file and for a file that does not fit its template. Tests in the WinForms
 * collection do not run in parallel with one another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NewProtector.ImportForms;
using Xunit;
using FlexGrid = C1.Win.C1FlexGrid.C1FlexGrid;

namespace MATCH.Tests.NewProtector
{
    [Collection("WinForms")]
    public class OnlineTradeUploadTests
    {
        private readonly ProtectorFixture fixture;

        public OnlineTradeUploadTests(ProtectorFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Each exchange tab must hold exactly one TextBox; Single throws if a tab holds none or
        /// several, which fails the test instead of typing into the wrong box.
        /// </summary>
        private static TextBox PathBox(FrmOnlineTradeImport form, string exchange)
        {
            TabControl tabs = Dialogs.Field<TabControl>(form, "tabExchanges");
            return tabs.TabPages[exchange].Controls.OfType<TextBox>().Single();
        }

        [Fact]
        public void ListsTemplatesImportsTradeFilesAndReReadsAChangedFile()
        {
            // The returned function reads only the calls logged after this point, so calls from
            // earlier tests cannot satisfy the asserts.
            Func<string> log = fixture.LogFromNow();
            // In this run BSE CASH's files start with a header line: its template starts at line 2.
            string exchanges = Path.Combine(fixture.Data, "v_Exchange.xml"), shipped = File.ReadAllText(exchanges);
            // The 14 characters removed are exactly the last "<n_StartLine>1" tag and its digit,
            // and "<n_StartLine>2" is inserted back at the same index; the first occurrence is
            // left as it was.
            File.WriteAllText(exchanges, shipped.Remove(shipped.LastIndexOf("<n_StartLine>1"), 14).Insert(shipped.LastIndexOf("<n_StartLine>1"), "<n_StartLine>2"));
            using (FrmOnlineTradeImport form = new FrmOnlineTradeImport())
            {
                form.Show();
                TabControl tabs = Dialogs.Field<TabControl>(form, "tabExchanges");
                Assert.Equal(new[] { "NSE FO", "BSE CASH" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
                // The default path is built from the app path, a fixed prefix and today's date as
                // ddMMyyyy.
                Assert.Equal(fixture.AppPath + "\\M1001_" + DateTime.Today.ToString("ddMMyyyy") + ".txt", PathBox(form, "NSE FO").Text);

                string nse = Path.Combine(TestFiles.NewFolder(), "trades.txt"), bse = Path.Combine(TestFiles.NewFolder(), "bse.csv");
                File.WriteAllText(nse, "1001,NIFTY,50,21500.25\n1002,INFY,-10,1450.5\n");
                // The second file starts with a header line, matching the start-line change above;
                // the first file has none.
                File.WriteAllText(bse, "TradeNo,Symbol,Qty,Price\n2001,RELIANCE,5,2450\n");
                PathBox(form, "NSE FO").Text = nse;
                PathBox(form, "BSE CASH").Text = bse;
                // Dialogs.Run returns the texts of any message boxes shown during the call; an
                // empty result means Start raised none.
                Assert.Empty(Dialogs.Run(() => Dialogs.Call(form, "btnStart_Click", this, EventArgs.Empty)));

                FlexGrid grid = Dialogs.Field<FlexGrid>(form, "c1FlexGridTradeImport");
                Assert.Equal("Import Completed successfully", grid[1, 15]);
                // Column 8 holds the imported counts: two rows from the first file, and one from
                // the second because its header line is skipped.
                Assert.Equal(2, grid[1, 8]);
                Assert.Equal(1, grid[2, 8]);
                // Prices are logged with four decimals, so 21500.25 appears as 21500.2500.
                Assert.Contains("BULK tbl_OnlineTrade (n_TradeNo, s_Symbol, n_Qty, n_Price) 1001, 'NIFTY', 50, 21500.2500", log());
                Assert.Contains("RPC sp_ImportOnlineTrades @Exchange='2'", log());

                File.AppendAllText(nse, "1003,TCS,7,3500.75\n");
                File.AppendAllText(bse, "2002,SBIN,3,610\n");
                // The change is handled on the form's thread, so nothing is loaded until its
                // messages are pumped.
                Thread.Sleep(1500);
                // Without pumped messages during the sleep, the appended line must still be
                // missing from the log.
                Assert.DoesNotContain("1003, 'TCS'", log());
                // WaitFor pumps messages until both appended lines appear, or until it gives up
                // after about ten seconds.
                ServiceTests.WaitFor(() => log().Contains("1003, 'TCS'") && log().Contains("2002, 'SBIN'"));
                Assert.Contains("BULK tbl_OnlineTrade (n_TradeNo, s_Symbol, n_Qty, n_Price) 1003, 'TCS', 7, 3500.7500", log());
                // From the first mention of 1003 onward, row 1001 must not appear again, so the
                // reload read only the appended line.
                Assert.DoesNotContain("1001, 'NIFTY'", log().Substring(log().IndexOf("1003")));
                // The second file's first row is logged exactly once in the whole window, so that
                // file is not reread from its start either.
                Assert.Single(log().Split('\n'), line => line.Contains("2001, 'RELIANCE'"));

                // After Stop a change is not loaded.
                Dialogs.Call(form, "btnStop_Click", this, EventArgs.Empty);
                File.AppendAllText(nse, "1004,WIPRO,1,450\n");
                // Pumps messages for 1.5 seconds, so a change still queued would have had time to
                // load.
                DateTime until = DateTime.Now.AddSeconds(1.5);
                ServiceTests.WaitFor(() => DateTime.Now > until);
                Assert.DoesNotContain("1004, 'WIPRO'", log());

                // After a second Start a change is loaded once, by the new start's watcher.
                Assert.Empty(Dialogs.Run(() => Dialogs.Call(form, "btnStart_Click", this, EventArgs.Empty)));
                // The log window restarts after the second Start, so the count below sees only
                // calls made from here on.
                log = fixture.LogFromNow();
                File.AppendAllText(nse, "1005,ITC,2,440\n");
                ServiceTests.WaitFor(() => log().Contains("1005, 'ITC'"));
                until = DateTime.Now.AddSeconds(1);
                ServiceTests.WaitFor(() => DateTime.Now > until);
                // A second copy of this row would mean a watcher from the first Start is still
                // loading.
                Assert.Single(log().Split('\n'), line => line.Contains("1005, 'ITC'"));
                Assert.Equal("Import Completed successfully", grid[1, 15]);
            }
        }

        [Fact]
        public void MissingFileOrFileNotFittingItsTemplateIsReported()
        {
            using (FrmOnlineTradeImport form = new FrmOnlineTradeImport())
            {
                form.Show();
                PathBox(form, "NSE FO").Text = "/no/such/trades.txt";
                // A missing file makes Start show exactly this one message.
                Assert.Equal(new[] { "File doesnot exist. Please select a valid file." },
                    Dialogs.Run(() => Dialogs.Call(form, "btnStart_Click", this, EventArgs.Empty)));

                string bad = Path.Combine(TestFiles.NewFolder(), "bad.txt");
                File.WriteAllText(bad, "1001;NIFTY;50\n");
                PathBox(form, "NSE FO").Text = bad;
                // Clearing the second tab's only check box leaves the first tab's row as the one
                // checked below.
                Dialogs.Field<TabControl>(form, "tabExchanges").TabPages["BSE CASH"].Controls.OfType<CheckBox>().Single().Checked = false;
                Dialogs.Run(() => Dialogs.Call(form, "btnStart_Click", this, EventArgs.Empty));

                FlexGrid grid = Dialogs.Field<FlexGrid>(form, "c1FlexGridTradeImport");
                // A semicolon-separated line with three fields does not fit the template: column
                // 15 reports the failure and column 16 shows "Stopped".
                Assert.StartsWith("Failed - Invalid data file.", (string)grid[1, 15]);
                Assert.Equal("Stopped", grid[1, 16]);

                // A second Start after Stop reports on the same row again.
                Dialogs.Call(form, "btnStop_Click", this, EventArgs.Empty);
                Dialogs.Run(() => Dialogs.Call(form, "btnStart_Click", this, EventArgs.Empty));
                // The failure text is checked on row 1 again, so a restart must not move the
                // report to a new row.
                Assert.StartsWith("Failed - Invalid data file.", (string)grid[1, 15]);
            }
        }
    }
}
