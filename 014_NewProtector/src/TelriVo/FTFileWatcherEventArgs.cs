/*
 * Carries a change type, path and name to subscribers of the file watcher's event, keeping the
 * directory argument as its own FullPath.
 */
using System;
using System.IO;

namespace TelriVo
{
    /// <summary>
    /// This EventArgs class is specially for FTFileWatcher class.
    /// </summary>
    public class FTFileWatcherEventArgs : FileSystemEventArgs
    {
        public string FullPath
        {
            get { return sFullPath; }
        }
        private string sFullPath = string.Empty;

        /// <summary>
        /// FullPath returns this directory argument exactly as passed, hiding the base FullPath
        /// built from directory and name.
        /// </summary>
        public FTFileWatcherEventArgs(WatcherChangeTypes changeType, string directory, string name) : base(changeType, directory, name) 
        {
            sFullPath = directory;
        }
    }
}
