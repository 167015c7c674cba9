namespace RENBEMEX.Match.Common.Interfaces
{
    /// <summary>
    /// The file handed to IFileDataProcessor.ProcessData: its type, template, exchange, name and
    /// full path.
    /// </summary>
    public class FileDetails
    {
        public string FileType { get; set; }
        public int FileTemplateID { get; set; }
        public string Exchange { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
