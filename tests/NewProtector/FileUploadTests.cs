/*
 * Runs the file uploader and folder watcher in the WinForms collection against a shared
 * ProtectorFixture, which scripts procedure answers and exposes the call log from a chosen moment.
 * One test checks that FileUploader picks its schema, bulk target and import procedure by file
 * type. Another drives FTFileWatcher with FTAutoFileUpload as a host would, checking files move to
 * dated success or fail folders. The last checks that each of ten files dropped at once is handed
 * over exactly once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NewProtector;
using RENBEMEX.Match.Common;
using RENBEMEX.Match.Common.Interfaces;
using TelriVo;
using Xunit;

namespace MATCH.Tests.NewProtector
{
    [Collection("WinForms")]
    public class FileUploadTests
    {
        /// <summary>
        /// The fixture is shared across the collection, so each test reads only the log written
        /// since it started.
        /// </summary>
        private readonly ProtectorFixture fixture;

        public FileUploadTests(ProtectorFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Two comma-separated trade records with no header line.
        /// </summary>
        private static string TradeFile(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "1001,NIFTY,50,21500.25\n1002,INFY,-10,1450.5\n");
            return path;
        }

        [Fact]
        public void FileUploaderPicksTheImportClassAndProcedureByFileTypeAndExchange()
        {
            // An answer gives a table name, its columns with optional :int types, then any rows,
            // separated by |. Here sp_ImportPositions rejects one row for C9.
            fixture.Answer("sp_ImportTrades", "Rejected|n_TradeNo:int,s_Reason");
            fixture.Answer("sp_ImportPositions", "Rejected|Client,s_Reason|C9,Unknown client");
            fixture.Answer("sp_ImportScripsNSEContract", "Rejected|s_Symbol");
            string folder = TestFiles.NewFolder();
            Func<string> log = fixture.LogFromNow();

            // Schema 14 is fetched with GET_SKELETON, records are bulk copied to tbl_OnlineTrade,
            // then sp_ImportTrades runs with mode 'T' for user 5.
            FileUploader trades = new FileUploader(TradeFile(folder, "trades.txt"), 14, 1, false, FileType.TRADE, 1, 5, "NSE FO", "sp_ImportTrades", "");
            string completed = null;
            trades.OnFileUploadComplete += (s, e) => completed = "trades";
            trades.UploadFile();
            Assert.Equal("trades", completed);
            Assert.Equal(2, trades.RecordsUpdated);
            Assert.Contains("RPC sp_DataFileSchema @Ps_Mode='GET_SKELETON', @Pn_SchemaId=14", log());
            // The price goes out with four decimals, 1450.5000.
            Assert.Contains("BULK tbl_OnlineTrade (n_TradeNo, s_Symbol, n_Qty, n_Price) 1002, 'INFY', -10, 1450.5000", log());
            Assert.Contains("RPC sp_ImportTrades @Ps_Mode='T', @Pn_RMS=False, @Pn_ForceFullReconcile=0, @Pn_ConnectionId=0, @Pn_UserNo=5", log());

            string positions = Path.Combine(folder, "pos.csv");
            File.WriteAllText(positions, "Client,Symbol,Qty\nC1,NIFTY,10\nC9,INFY,5\n");
            // Schema 0 and an empty procedure: the header-row CSV goes into #tmpPositions as
            // VARCHAR(255) columns named from the header, then sp_ImportPositions runs with
            // FileType 'POS'.
            FileUploader pos = new FileUploader(positions, 0, 0, false, FileType.POSITIONS, 1, 5, "NSE FO", "", FileType.POS);
            pos.UploadFile();
            Assert.Contains("SQL CREATE TABLE #tmpPositions ([Client] VARCHAR(255) NULL, [Symbol] VARCHAR(255) NULL, [Qty] VARCHAR(255) NULL)", log());
            Assert.Contains("BULK #tmpPositions (Client, Symbol, Qty) 'C1', 'NIFTY', '10'", log());
            Assert.Contains("RPC sp_ImportPositions @ConnectionId=0, @Exchange=1, @EntityType=5, @FileType='POS', @User=5", log());
            // Two rows loaded minus the one rejected C9 row gives 1.
            Assert.Equal(1, pos.RecordsUpdated);
            Assert.Equal("C9", pos.ErrorRecords.Rows[0]["Client"]);

            // The scrip master import calls its procedure with @ConnectionId and @Exchange, not
            // the trade parameters.
            FileUploader scrips = new FileUploader(TradeFile(folder, "contract.txt"), 14, 0, false, FileType.SCRIPMASTER, 1, 5, "NSE FO", "sp_ImportScripsNSEContract", "");
            scrips.UploadFile();
            Assert.Contains("RPC sp_ImportScripsNSEContract @ConnectionId=0, @Exchange=1", log());
        }

        [Fact]
        public void FileWatcherHandsFilesToTheAutoUploadAndMovesThemBySuccess()
        {
            string watched = TestFiles.NewFolder(), success = TestFiles.NewFolder(), fail = TestFiles.NewFolder();
            // The TRADE template watches the test folder for *.txt files named TR_<ddMMyyyy> under
            // exchange code NSE, importing with sp_ImportTrades and schema 14.
            fixture.Answer("sp_GetImportFileDesc.TRADE", "Types|s_FileType",
                "Templates|s_FileWatcherPath,s_Code,s_SubType,s_NamingConvention,s_Extention,n_ExNo:int,s_Name,s_ProcName,s_FileType,n_ImpExpType:int,n_StartLine:int|"
                + watched + ",NSE,,TR_<ddMMyyyy>,*.txt,1,NSE FO,sp_ImportTrades,TRADE,14,1");
            fixture.Answer("sp_ImportTrades", "Rejected|n_TradeNo:int,s_Reason");
            // Today's file matches the naming convention; junk.txt does not and should end in the
            // fail folder.
            TradeFile(watched, "TR_" + DateTime.Today.ToString("ddMMyyyy") + ".txt");
            TradeFile(watched, "junk.txt");
            Func<string> log = fixture.LogFromNow();

            // The host's part, as the README shows it.
            FTFileWatcher watcher = new FTFileWatcher(watched, success, fail) { Filter = "*.txt", WatchAttempts = 1, MoveFilesAfterSpecifiedAttempts = true, Exchange = "NSE" };
            FTAutoFileUpload upload = new FTAutoFileUpload();
            watcher.FileStatusChanged += (sender, e) =>
            {
                // Events for files already moved away are ignored. Success requires both a Success
                // code and no exception object.
                if (!File.Exists(e.FullPath)) return;
                FileDetails file = new FileDetails { FileType = FileType.TRADE, Exchange = "NSE", FileName = Path.GetFileName(e.FullPath), FilePath = e.FullPath };
                MethodExecResult result = upload.ProcessData(file, null);
                if (result.ReturnCode == MethodResult.Success && result.ExceptionObject == null)
                    watcher.ProcessSuccessFile(e.FullPath);
                else
                    watcher.ProcessFailedFile(e.FullPath);
            };
            watcher.StartWatchingFolder();

            string day = DateTime.Now.ToString("ddMMyyyy");
            string moved = Path.Combine(success, day, "NSE", "TR_" + DateTime.Today.ToString("ddMMyyyy") + ".txt");
            string failed = Path.Combine(fail, day, "NSE", "junk.txt");
            // The upload waits 80 seconds after each file before it reports.
            for (int i = 0; i < 1200 && !(File.Exists(moved) && File.Exists(failed)); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(failed));
            Assert.True(File.Exists(moved));
            Assert.Empty(Directory.GetFiles(watched));
            Assert.Contains("RPC sp_ImportTrades @Ps_Mode='T'", log());

            // An exchange without a template fails the file.
            FileDetails other = new FileDetails { FileType = FileType.TRADE, Exchange = "BSE", FileName = "junk.txt", FilePath = failed };
            Assert.Equal(MethodResult.Fail, upload.ProcessData(other, null).ReturnCode);
        }

        [Fact]
        public void FileWatcherHandsOnEachFileDroppedWhileItWatchesOnce()
        {
            string watched = TestFiles.NewFolder(), success = TestFiles.NewFolder();
            // With MaintainDatewiseSuccesFailFiles off, moved files land directly in the success
            // folder, so its top level can be counted.
            FTFileWatcher watcher = new FTFileWatcher(watched, success, "") { Filter = "*.txt", MoveFilesAfterSpecifiedAttempts = true, MaintainDatewiseSuccesFailFiles = false };
            // Handlers may run on several threads at once, so counts per file name go into a
            // ConcurrentDictionary.
            ConcurrentDictionary<string, int> handed = new ConcurrentDictionary<string, int>();
            watcher.FileStatusChanged += (sender, e) =>
            {
                if (!File.Exists(e.FullPath)) return;
                handed.AddOrUpdate(Path.GetFileName(e.FullPath), 1, (name, n) => n + 1);
                // The short pause widens the window in which a duplicate event for the same file
                // could arrive.
                Thread.Sleep(20);
                watcher.ProcessSuccessFile(e.FullPath);
            };
            watcher.StartWatchingFolder();

            // The files arrive together, as from several senders.
            Parallel.For(0, 10, i => TradeFile(watched, "T" + i + ".txt"));
            // Waits up to 50 × 100 ms = 5 seconds for all ten files to be moved.
            for (int i = 0; i < 50 && Directory.GetFiles(success).Length < 10; i++)
                Thread.Sleep(100);
            Assert.Equal(10, handed.Count);
            // Every count of 1 means no file was handed over twice.
            Assert.All(handed.Values, n => Assert.Equal(1, n));
            Assert.Empty(Directory.GetFiles(watched));
        }
    }
}
