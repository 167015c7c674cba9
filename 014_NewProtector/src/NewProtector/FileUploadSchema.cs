/*
 * Holds one import template row's settings as a plain property bag, which ProcessData fills and
 * then passes field by field into a FileUploader. String properties start as empty strings and
 * numeric ones at zero, and the setters store values without checks.
 */
namespace NewProtector
{
    public class FileUploadSchema
    {
        public string FileType
        {
            get
            {
                return sFileType;
            }
            set
            {
                sFileType = value;
            }
        }

        /// <summary>
        /// Holds the n_ImpExpType template value, which ProcessData passes on as the import/export
        /// type argument of FileUploader.
        /// </summary>
        public int ImpExpType
        {
            get
            {
                return iImpExpType;
            }
            set
            {
                iImpExpType = value;
            }
        }

        public string Exchange
        {
            get
            {
                return sExchange;
            }
            set
            {
                sExchange = value;
            }

        }

        public int ExchangeNo
        {
            get
            {
                return iExchangeNo;
            }
            set
            {
                iExchangeNo = value;
            }
        }

        /// <summary>
        /// ProcessData stores the template's start line here already lowered by one when positive,
        /// and FileUploader receives it as its start line.
        /// </summary>
        public int StartLineNumber
        {
            get
            {
                return iStartLineNumber;
            }
            set
            {
                iStartLineNumber = value;
            }
        }

        public string ProcedureName
        {
            get
            {
                return sProcedureName;
            }
            set
            {
                sProcedureName = value;
            }
        }

        /// <summary>
        /// Set from the template's watcher folder, which is the same folder whose listing the
        /// incoming file name was checked against.
        /// </summary>
        public string FileWatcherPath
        {
            get
            {
                return sFileWatcherPath;
            }
            set
            {
                sFileWatcherPath = value;
            }
        }

        public string SubType
        {
            get
            {
                return sSubType;
            }
            set
            {
                sSubType = value;
            }
        }

        private string sFileType = string.Empty;
        private int iImpExpType;
        private string sExchange = string.Empty;
        private int iExchangeNo;
        private int iStartLineNumber;
        private string sProcedureName = string.Empty;
        private string sFileWatcherPath = string.Empty;
        private string sSubType = string.Empty;
    }
}
