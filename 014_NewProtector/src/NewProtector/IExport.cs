using System;
using System.Data.SqlClient;
using System.Data;

namespace NewProtector
{
    #region delegates

    /// <summary>
    /// Handlers get the exporter itself, so they can read RecordsExported.
    /// </summary>
    public delegate void OnExportCompleteEventHandler(IExport sender);

    #endregion

    public interface IExport
    {
        /// <summary>
        /// This event provides the progress of the current activity. It provides the three parameter.
        /// Whats happening,The current value and the maxvalue
        /// the user may invoke the progress bar after defining it and show the progress activies
        /// </summary>
        event OnProgressChangeEventHandler OnProgressChange;


        /// <summary>
        /// The event will be called when the file upload process is completely uploaded with the intansce of this class
        /// </summary>
        event OnExportCompleteEventHandler OnComplete;


        event OnErrorEventHandler OnError;

        /// <summary>
        /// Number of rows written by the most recent export.
        /// </summary>
        Int32 RecordsExported { get; }

        /// <summary>
        /// exportArgs is an untyped array, so each implementation decides what it expects inside
        /// it.
        /// </summary>
        void Export(DataTable dtExport, String destinationFilePath, object[] exportArgs);
        /// <summary>
        /// Takes the same arguments as Export but runs in the background; watch OnComplete,
        /// OnProgressChange and OnError for the outcome.
        /// </summary>
        void StartAsyncExport(DataTable dtExport, String destinationFilePath, object[] exportArgs);

    }
}
