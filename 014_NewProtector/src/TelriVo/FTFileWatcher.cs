using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

namespace TelriVo
{
    //This class is used to watch the directory & process the file as per staus changed like
    //Created, Changed & Deleted.
    public class FTFileWatcher
    {
        public event FTFileWatcherEventHandler FileStatusChanged;

        private class WatchedFile
        {
            private WatcherChangeTypes WCT;

            public string FullName
            {
                get { return sFullName; }
            }
            public string FileName
            {
                get { return sFileName; }
            }
            public WatcherChangeTypes ChangeType
            {
                get { return WCT; }
            }

            private string sFullName = string.Empty;
            private string sFileName = string.Empty;

            public WatchedFile(string sFullName, string sFileName, WatcherChangeTypes WCT)
            {
                this.sFullName = sFullName;
                this.sFileName = sFileName;
                this.WCT = WCT;
            }
        }

        //Class to store pending files which are added in queue to get moved to Success folder
        private class PendingFilesToMove
        {
            public string SourceFile
            {
                get { return sSourceFile; }
            }
            public string DestinationPath
            {
                get { return sDestinationPath; }
            }
            private string sSourceFile = string.Empty;
            private string sDestinationPath = string.Empty;
            public PendingFilesToMove(string sSourceFile, string sDestinationPath)
            {
                this.sSourceFile = sSourceFile;
                this.sDestinationPath = sDestinationPath;
            }
        }

        private object myobject = new object();
        private Queue<WatchedFile> MyQueue = new Queue<WatchedFile>();
        private bool blDQProcRunning;
        private Hashtable htFailFiles = new Hashtable();
        private int iWatchAttempts;
        private bool blMoveFilesAfterSpecifiedAttempts;
        private string sFolderPath = string.Empty;
        private string sTempFolderPath = string.Empty;
        private string sSuccessFolderPath = string.Empty;
        private string sFailFolderPath = string.Empty;
        private bool blIncludeSubdirectories = true;
        private string sFilter = "*.*";
        private bool blProcessExistingFiles = true;
        private int iImpExpType;
        private int iStartLineNumber;
        private bool blMaintainDatewiseSuccesFailFiles = true;
        private int iInterval;
        private string sExchange = string.Empty;
        private List<PendingFilesToMove> lstPendingFilesToMove = new List<PendingFilesToMove>();
        private bool blRemovingFailedFiles;

        public int WatchAttempts
        {
            get { return iWatchAttempts; }
            set { iWatchAttempts = value; }
        }
        public bool MoveFilesAfterSpecifiedAttempts
        {
            get { return blMoveFilesAfterSpecifiedAttempts; }
            set { blMoveFilesAfterSpecifiedAttempts = value; }
        }
        public string FolderPath
        {
            get { return sFolderPath; }
            set { sFolderPath = value; }
        }
        public string TempFolderPath
        {
            get { return sTempFolderPath; }
            set { sTempFolderPath = value; }
        }
        public int ImpExpType
        {
            get { return iImpExpType; }
            set { iImpExpType = value; }
        }
        public int StartLineNumber
        {
            get { return iStartLineNumber; }
            set { iStartLineNumber = value; }
        }
        public string SuccessFolderPath
        {
            get { return sSuccessFolderPath; }
            set { sSuccessFolderPath = value; }
        }
        public string FailFolderPath
        {
            get { return sFailFolderPath; }
            set { sFailFolderPath = value; }
        }
        public bool IncludeSubdirectories
        {
            get { return blIncludeSubdirectories; }
            set { blIncludeSubdirectories = value; }
        }
        /// <summary>
        /// To filter the file.
        /// </summary>
        public string Filter
        {
            get { return sFilter; }
            set { sFilter = value; }
        }
        /// <summary>
        /// To indicate about existing files need to be processed or not.
        /// </summary>
        public bool ProcessExistingFiles
        {
            get { return blProcessExistingFiles; }
            set { blProcessExistingFiles = value; }
        }
        public bool MaintainDatewiseSuccesFailFiles
        {
            get { return blMaintainDatewiseSuccesFailFiles; }
            set { blMaintainDatewiseSuccesFailFiles = value; }
        }
        /// <summary>
        /// Gets or sets time interval(in sec).
        /// </summary>
        public int Interval
        {
            get { return iInterval / 1000; }
            set { iInterval = value * 1000; }
        }
        /// <summary>
        /// Gets or sets exchange
        /// </summary>
        public string Exchange
        {
            get { return sExchange; }
            set { sExchange = value; }
        }
        public FTFileWatcher()
        {
        }
        public FTFileWatcher(string sFolderPath) : this(sFolderPath,"","")
        {            
        }
        /// <summary>
        /// Empty success or fail paths are allowed here; they only fail later, when a file must be
        /// moved there.
        /// </summary>
        public FTFileWatcher(string sFolderPath, string sSuccessFolderPath, string sFailFolderPath)
        {
            this.sFolderPath = sFolderPath;
            this.sSuccessFolderPath = sSuccessFolderPath;
            this.sFailFolderPath = sFailFolderPath;
        }
        /// <summary>
        /// This method initiate the file watching.
        /// </summary>
        public void StartWatchingFolder()
        {
            try
            {
                // The success and fail folders are created on demand, but the watched folder must
                // already exist or nothing starts.
                if (!Directory.Exists(sFolderPath))
                {
                    throw new FTFileWatcherException("Invalid Directory Path '" + sFolderPath + "' to Watch files.");
                }

                if (sSuccessFolderPath.Length > 0 && !Directory.Exists(sSuccessFolderPath))
                {
                    Directory.CreateDirectory(sSuccessFolderPath);
                }

                if (sFailFolderPath.Length > 0 && !Directory.Exists(sFailFolderPath))
                {
                    Directory.CreateDirectory(sFailFolderPath);
                }

                // The watcher is kept only in a local, so nothing here can stop it or turn off its
                // events later.
                FileSystemWatcher _FSW = new FileSystemWatcher(sFolderPath);
                _FSW.IncludeSubdirectories = blIncludeSubdirectories;
                _FSW.Filter = sFilter;
                _FSW.Created += new FileSystemEventHandler(OnFileStatusChanged);
                _FSW.Changed += new FileSystemEventHandler(OnFileStatusChanged);
                _FSW.Deleted += new FileSystemEventHandler(OnFileStatusChanged);
                _FSW.EnableRaisingEvents = true;

                if (blProcessExistingFiles)
                {
                    // Existing files come only from the top folder, even when
                    // IncludeSubdirectories is set, and each is queued as Created.
                    foreach (string extFile in Directory.GetFiles(sFolderPath, sFilter))
                    {
                        // The name keeps its leading backslash, so it can be appended straight
                        // onto a folder path.
                        string sFileName = @"\" + Path.GetFileName(extFile);
                        WatchedFile WF = new WatchedFile(extFile, sFileName, WatcherChangeTypes.Created);
                        EnqueueFile(WF);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the invalid-path one, is rewrapped with only its
                // message, so the inner exception and stack are lost.
                throw new FTFileWatcherException("FTFileWatcher : StartWatchingFolder() : " + ex.Message);
            }
        }
        /// <summary>
        /// Each call counts one failed attempt; with WatchAttempts 3 the file is requeued after
        /// calls one and two and moved to the fail folder on the third.
        /// </summary>
        public void ProcessFailedFile(string sFullFileName)
        {
            try
            {
                // The first failure stores 0, so the count read next starts from zero.
                if (!htFailFiles.Contains(sFullFileName))
                {
                    htFailFiles.Add(sFullFileName, 0);
                }
                int iAttempts = Convert.ToInt16(htFailFiles[sFullFileName].ToString());
                iAttempts++;
                // When WatchAttempts is 0 or 1, the first failure already moves the file.
                if (iAttempts >= iWatchAttempts)
                {
                    // Reaching the limit with no fail folder throws, and the file's count stays in
                    // the table at its earlier value.
                    if (sFailFolderPath.Length == 0)
                    {
                        throw new FTFileWatcherException("Unable to move failed file:- Fail folder path not defined.");
                    }

                    if (File.Exists(sFullFileName))
                    {
                        MoveFile(sFullFileName, sFailFolderPath);
                    }

                    htFailFiles.Remove(sFullFileName);
                    return;
                }
                else
                {
                    htFailFiles[sFullFileName] = iAttempts;
                }

                string sFileName = @"\" + Path.GetFileName(sFullFileName);
                WatchedFile WF = new WatchedFile(sFullFileName, sFileName, WatcherChangeTypes.Created);

                // A file that has gone away is forgotten instead of requeued, so a later file of
                // the same name starts counting from zero.
                if (File.Exists(sFullFileName))
                {
                    EnqueueFile(WF);
                }
                else
                {
                    htFailFiles.Remove(sFullFileName);
                }

            }
            catch (Exception ex)
            {
                throw new FTFileWatcherException("FTFileWatcher : ProcessFailedFile() : " + ex.Message);
            }
        }
        /// <summary>
        /// Throws when no success folder is set, even if moving is turned off and MoveFile would do
        /// nothing.
        /// </summary>
        public void ProcessSuccessFile(string sFileName)
        {
            try
            {
                if (sSuccessFolderPath.Length == 0)
                {
                    throw new FTFileWatcherException("Unable to move successful file:- Success folder path not defined.");
                }

                MoveFile(sFileName, sSuccessFolderPath);

            }
            catch (Exception ex)
            {
                throw new FTFileWatcherException("FTFileWatcher : ProcessSuccessFile() : " + ex.Message);
            }
        }
        /// <summary>
        /// This method checks for today's date folder, if not creates new & returns date folder name.
        /// </summary>
        /// <param name="sFolderPath">Folder path where date folder will be checked.</param>
        /// <returns></returns>
        private string CheckNGetDateFolder(string sFolderPath)
        {
            try
            {
                string sDateFolderName = string.Empty;

                if(blMaintainDatewiseSuccesFailFiles)
                {
                    // The folder name is day, month, four-digit year, e.g. 7 March 2024 gives
                    // 07032024.
                    sDateFolderName = DateTime.Now.Day.ToString().PadLeft(2,'0') + 
                        DateTime.Now.Month.ToString().PadLeft(2,'0') +
                        DateTime.Now.Year.ToString();

                    // The leading backslash lets callers append the result to a folder path; when
                    // date folders are off the result stays empty and adds nothing.
                    sDateFolderName = @"\" + sDateFolderName;

                    if (!System.IO.Directory.Exists(sFolderPath + sDateFolderName))
                    {
                        System.IO.Directory.CreateDirectory(sFolderPath + sDateFolderName);
                    }
                }
                return sDateFolderName;
            }
            catch (Exception ex)
            {
                throw new FTFileWatcherException("FTFileWatcher : CheckNGetDateFolder() : " + ex.Message);
            }
        }
        /// <summary>
        /// This method moves file into the destination folder (under date & exchange folders if set),
        /// replacing an existing file of the same name. If the move fails, it is retried in background.
        /// </summary>
        /// <param name="sSourceFileName">File to be moved</param>
        /// <param name="sDestFolderName">Destination folder</param>
        private void MoveFile(string sSourceFileName, string sDestFolderName)
        {
            // When this flag is false, files are neither moved to success nor fail folders, though
            // fail counts are still cleared.
            if (!blMoveFilesAfterSpecifiedAttempts)
                return;

            try
            {
                string sFileName = @"\" + Path.GetFileName(sSourceFileName);
                string sDateFolderName = CheckNGetDateFolder(sDestFolderName);
                

                //Create date folder if not found.
                if (sDateFolderName.Length > 0 && 
                    !System.IO.Directory.Exists(sDestFolderName + sDateFolderName))
                {
                    System.IO.Directory.CreateDirectory(sDestFolderName + sDateFolderName);
                }

                // The exchange segment sits under the date folder, e.g.
                // Success\07032024\NSE\file.txt.
                string sExchange = this.Exchange;
               
                if (sExchange.Length > 0)
                {
                    sExchange = @"\" + sExchange;
                    if (!System.IO.Directory.Exists(sDestFolderName + sDateFolderName + sExchange))
                    {
                        System.IO.Directory.CreateDirectory(sDestFolderName + sDateFolderName + sExchange);
                    }
                }

                string sDestFilePath = sDestFolderName + sDateFolderName + sExchange + sFileName;

                //If file exists then delete it first.
                if (System.IO.File.Exists(sDestFilePath))
                {
                    System.IO.File.Delete(sDestFilePath);
                }

                if (System.IO.File.Exists(sSourceFileName))
                {
                    try
                    {
                        File.Move(sSourceFileName, sDestFilePath);
                    }
                    catch (IOException)
                    {
                        // Only one background mover runs at a time; later failures are appended to
                        // the same list. The list and the flag are shared with the mover, so both
                        // are used under the list's lock.
                        lock (lstPendingFilesToMove)
                        {
                            lstPendingFilesToMove.Add(new PendingFilesToMove(sSourceFileName, sDestFilePath));
                            if (!blRemovingFailedFiles)
                            {
                                blRemovingFailedFiles = true;
                                ThreadPool.QueueUserWorkItem(new WaitCallback(MoveFailedFiles));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FTFileWatcherException("FTFileWatcher : MoveFile() : " + ex.Message);
            }
        }

        /// <summary>
        /// Retries the oldest pending move every 30 seconds until it is done: moved, gone from its
        /// folder, or refused access. A file that stays locked holds back the rest.
        /// </summary>
        private void MoveFailedFiles(object state)
        {
            while (true)
            {
                PendingFilesToMove pendingFiles;
                // The mover ends, and clears its flag, only under the lock, so a move added
                // meanwhile either is seen here or starts a new mover.
                lock (lstPendingFilesToMove)
                {
                    if (lstPendingFilesToMove.Count == 0)
                    {
                        blRemovingFailedFiles = false;
                        return;
                    }
                    pendingFiles = lstPendingFilesToMove[0];
                }
                try
                {
                    // A file that is gone has nothing left to move; one already at the
                    // destination is replaced, as MoveFile does.
                    if (File.Exists(pendingFiles.SourceFile))
                    {
                        if (File.Exists(pendingFiles.DestinationPath))
                            File.Delete(pendingFiles.DestinationPath);
                        File.Move(pendingFiles.SourceFile, pendingFiles.DestinationPath);
                    }
                    lock (lstPendingFilesToMove)
                        lstPendingFilesToMove.Remove(pendingFiles);
                }
                catch (UnauthorizedAccessException)
                {
                    // Access denied is not retried, as MoveFile does not queue it either.
                    lock (lstPendingFilesToMove)
                        lstPendingFilesToMove.Remove(pendingFiles);
                }
                catch (IOException)
                {
                }
                finally
                {
                    // The wait also follows a successful move, so each pending file takes at least
                    // 30 seconds.
                    System.Threading.Thread.Sleep(30000);
                }
            }
        }
        
        /// <summary>
        /// Created, changed and deleted events all go to the same queue, so one write can queue a
        /// file more than once; subscribers see the change type and must handle repeats and
        /// deletions.
        /// </summary>
        private void OnFileStatusChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                WatchedFile WF = new WatchedFile(e.FullPath, e.Name, e.ChangeType);
                EnqueueFile(WF);
            }
            catch (Exception ex)
            {
                throw new FTFileWatcherException("FTFileWatcher : NewFile_Created() : " + ex.Message);
            }
        }
        private void EnqueueFile(WatchedFile WF)
        {
            try
            {
                // Only one Dequeue worker is started; it clears the flag when the queue is empty
                // and the next enqueue starts a new one. The queue and the flag are shared with
                // the worker and the watcher's event threads, so both are used under the lock.
                lock (myobject)
                {
                    MyQueue.Enqueue(WF);
                    if (!blDQProcRunning)
                    {
                        blDQProcRunning = true;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(Dequeue));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FTFileWatcherException("FTFileWatcher : EnqueueFile() : " + ex.Message);
            }
        }
        private void Dequeue(object state)
        {
            try
            {                
                // Files are handed to subscribers one at a time, with an Interval pause after
                // each. Only the take (or, on an empty queue, the end of the worker) is under the
                // lock, so a subscriber's work does not hold up the watcher's event threads.
                while (true)
                {
                    WatchedFile WF;
                    lock (myobject)
                    {
                        if (MyQueue.Count == 0)
                        {
                            blDQProcRunning = false;
                            return;
                        }
                        WF = MyQueue.Dequeue();
                    }
                    string sFullName = WF.FullName;
                    // This name is recomputed from the full path, so subdirectory parts of the
                    // watcher's relative name are dropped.
                    string sFileName = @"\" + Path.GetFileName(sFullName);

                    if(FileStatusChanged != null)
                    {
                        FTFileWatcherEventArgs FSWE = new FTFileWatcherEventArgs(WF.ChangeType, sFullName, sFileName);
                        FileStatusChanged(this, FSWE);
                    }
                    // The pause is outside the lock; iInterval is in milliseconds, e.g. Interval 5
                    // gives 5000.
                    Thread.Sleep(iInterval);
                }
            }
            catch (ThreadAbortException)
            {                
            }
            catch (Exception ex)
            {
                // An exception from a subscriber ends the loop. The running flag is cleared, so the
                // next file queued starts a new worker; the exception is thrown on a pool thread
                // with no caller to catch it.
                lock (myobject)
                    blDQProcRunning = false;
                throw new FTFileWatcherException("FTFileWatcher : Dequeue() : " + ex.Message);
            }
        }
    }
}
