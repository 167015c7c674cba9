using System;
using System.Data.SqlClient;
using System.Data;



namespace NewProtector

{
    #region delegates

    //used across import and export classes

    


    public struct RoundOffColumn
    {
        public String ColumnCaption;
        public RoundingTypeEnum RoundingType;
        /// <summary>
        /// Number of decimal places kept for the column named by ColumnCaption.
        /// </summary>
        public Int32 RoundOffDigits;
    }

    public enum RoundingTypeEnum
    {
        /// <summary>
        /// Round is zero, so a default RoundOffColumn rounds rather than truncates.
        /// </summary>
        Round = 0,
        Truncate = 1
    }
    //used across import and export classes

    public delegate void OnProgressChangeEventHandler(String Message, Int32 Value, Int32 MaxValue);



    /// <summary>
    /// The sender is the importer itself, so a handler can read RecordsUpdated and ErrorRecords
    /// once the work is done.
    /// </summary>
    public delegate void OnCompleteEventHandler(IImportExport sender);



    #endregion
    public interface IImportExport
        {


            /// <summary>
            /// returns the Connection Id if the connection is open
            /// </summary>
            Int32 ConnectionId { get; }

            /// <summary>
            /// returns the total number of records Uploaded
            /// </summary>
            Int32 RecordsUpdated { get; }

            /// <summary>
            /// returns all the failed records in a datatable
            /// </summary>
            DataTable ErrorRecords { get; }

            /// <summary>
            /// returns true if the an import activity is running
            /// </summary>
            Boolean IsWorking { get; }

            /// <summary>
            /// Gets or Sets the stream position so the process can be used to append to the file
            /// this is required if you some more of the activities to be defined in a stored procedure
            /// based on the identity column value
            /// The same functionality is added so that more than one process and overall process can be concatenated
            /// on the same file
            /// </summary>
            Int64 StreamPosition { get; set; }

            /// <summary>
            /// Switches between a fixed-format file layout and the other layout the implementation
            /// supports.
            /// </summary>
            Boolean FixedFormat { get; set; }

            /// <summary>
            /// This event provides the progress of the current activity. It provides the three parameter.
            /// Whats happening,The current value and the maxvalue
            /// the user may invoke the progress bar after defining it and show the progress activies
            /// </summary>
            event OnProgressChangeEventHandler OnProgressChange;
            /// <summary>
            /// The event will be called when the file upload process is completely uploaded with the intansce of this class
            /// </summary>
            event OnCompleteEventHandler OnComplete;

            /// <summary>
            /// Reports a failure with a message and the exception that caused it, so a failed
            /// import need not end the caller.
            /// </summary>
            event OnErrorEventHandler OnError;

            void Upload();
            /// <summary>
            /// Takes the procedure as object, while StartAsyncImport takes a StoredProcedure.
            /// </summary>
            void Upload(object SP);
            /// <summary>
            /// Runs the import in the background; completion is signalled through OnComplete
            /// instead of a return value.
            /// </summary>
            void StartAsyncImport();
            void StartAsyncImport(StoredProcedure SP);
        }

}
