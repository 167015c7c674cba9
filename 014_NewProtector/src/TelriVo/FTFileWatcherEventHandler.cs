namespace TelriVo
{
    /// <summary>Handler of FTFileWatcher.FileStatusChanged.</summary>
    public delegate void FTFileWatcherEventHandler(object sender, FTFileWatcherEventArgs e);
}
