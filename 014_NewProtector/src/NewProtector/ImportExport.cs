/*
 * Upload takes the injected connection or a clone of the global one, opens the FileImport
 * transaction, lets the virtual LoadFile fill the target table, runs the optional procedure, then
 * commits or rolls back and raises OnComplete or OnError. StartAsyncImport runs the same Upload on
 * a background thread, so then the events come from that thread. LoadFile starts reading at
 * StreamPosition and stores where the stream stopped, so a later run on the same instance starts
 * there. An injected connection is left open; a cloned one is closed after each run.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using RENBEMEX.Match.Common.Db.FileReader;

namespace NewProtector
{
    /// <summary>
    /// Imports a data file through its import skeleton (sp_DataFileSchema, GET_SKELETON): the
    /// file is read by the skeleton's layout and bulk-copied into the skeleton's target table,
    /// then the given procedure runs on the same connection and transaction. Rows the procedure
    /// returns are the rejected records. OnComplete reports success, OnError a failure, after
    /// which nothing of the import is kept.
    /// </summary>
    public class ImportExport : IImportExport
    {
        protected readonly string filePath;
        protected readonly int exchangeNo;
        protected readonly Form owner;
        private readonly string fileType;
        protected readonly string exchangeName;
        protected readonly int userNo;
        /// <summary>
        /// Null means each Upload clones the global connection and closes the clone afterwards.
        /// </summary>
        protected ProtectorConnection con;
        protected int recordsUpdated;
        protected DataTable errorRecords;
        /// <summary>
        /// Skeleton number passed to DataFileSkeleton to load the file layout and target table.
        /// </summary>
        private readonly int impExpType;
        private readonly int startLine;
        private readonly string subType;
        private int connectionId;
        private bool isWorking;
        private long streamPosition;
        /// <summary>
        /// Null until set by the caller or by the first LoadFile, which stores the skeleton's own
        /// setting.
        /// </summary>
        private bool? fixedFormat;

        public event OnProgressChangeEventHandler OnProgressChange;
        public event OnCompleteEventHandler OnComplete;
        public event OnErrorEventHandler OnError;

        public ImportExport(string FilePath, int ImpExpType, int StartLine, Form Owner, string FileType, string SubType, int ExNo, int UserNo)
            : this(FilePath, ImpExpType, StartLine, Owner, FileType, SubType, ExNo, UserNo, null)
        {
        }

        /// <param name="StartLine">The line (from 1) of the first record to read; 0 keeps the skeleton's own start.</param>
        public ImportExport(string FilePath, int ImpExpType, int StartLine, Form Owner, string FileType, string SubType, int ExNo, int UserNo, string ExName)
            : this(FilePath, ExNo, Owner, FileType, ExName, UserNo, null)
        {
            impExpType = ImpExpType;
            startLine = StartLine;
            subType = SubType;
        }

        /// <summary>
        /// The only way to inject a connection; impExpType and startLine stay 0 and subType null
        /// when only this constructor runs.
        /// </summary>
        protected ImportExport(string FilePath, int ExNo, Form Owner, string FileType, string ExName, int UserNo, ProtectorConnection Con)
        {
            filePath = FilePath;
            exchangeNo = ExNo;
            owner = Owner;
            fileType = FileType;
            exchangeName = ExName;
            userNo = UserNo;
            con = Con;
        }

        public int ConnectionId { get { return connectionId; } }
        public int RecordsUpdated { get { return recordsUpdated; } }
        public DataTable ErrorRecords { get { return errorRecords; } }
        public bool IsWorking { get { return isWorking; } }
        public string ExchangeName { get { return exchangeName; } }

        /// <summary>Where reading starts in the file; after an import, where it ended.</summary>
        public long StreamPosition
        {
            get { return streamPosition; }
            set { streamPosition = value; }
        }

        /// <summary>Fixed-length records; unless set, the skeleton decides.</summary>
        public bool FixedFormat
        {
            // Reads false while the skeleton has not yet decided.
            get { return fixedFormat ?? false; }
            set { fixedFormat = value; }
        }

        public void Upload()
        {
            Upload(null);
        }

        /// <summary>
        /// A SP that is not a StoredProcedure is ignored. Counters are reset on each call, and
        /// every exception is caught and reported through OnError, never thrown to the caller.
        /// </summary>
        public void Upload(object SP)
        {
            isWorking = true;
            ProtectorConnection connection = con ?? GlobalVariables.Connection.Clone();
            try
            {
                recordsUpdated = 0;
                errorRecords = null;
                connection.BeginTransaction("FileImport");
                // Read after BeginTransaction, so it is the id of the connection the import runs
                // on.
                connectionId = connection.ConnectionId;
                LoadFile(connection);
                StoredProcedure sp = SP as StoredProcedure;
                if (sp != null)
                    errorRecords = connection.GetDataTable(sp);
                connection.CommitTransaction("FileImport");
                // Cleared before the event, so OnComplete handlers already see the import as
                // finished.
                isWorking = false;
                RaiseComplete();
            }
            catch (Exception ex)
            {
                // A failure inside BeginTransaction leaves no transaction, so there is nothing to
                // roll back.
                if (connection.Transaction != null)
                    connection.RollbackTransaction("FileImport");
                isWorking = false;
                RaiseError(ex.Message, ex);
            }
            finally
            {
                if (con == null)
                    connection.Close();
            }
        }

        public void StartAsyncImport()
        {
            StartAsyncImport(null);
        }

        public void StartAsyncImport(StoredProcedure SP)
        {
            // Set before the thread starts, so IsWorking is true as soon as this method returns;
            // the background thread does not keep the process alive.
            isWorking = true;
            new Thread(() => Upload(SP)) { IsBackground = true }.Start();
        }

        /// <summary>Reads the file by its skeleton and bulk-copies it into the skeleton's table.</summary>
        protected virtual void LoadFile(ProtectorConnection connection)
        {
            DataFileSkeleton schema = new DataFileSkeleton(impExpType);
            schema.LoadSchema(connection.ConnectionString, true);
            // StartLine counts from 1 and the skeleton from 0: StartLine 3 gives StartLineNumber
            // 2.
            if (startLine > 0)
                schema.StartLineNumber = startLine - 1;
            if (fixedFormat.HasValue)
                schema.IsFixedLength = fixedFormat.Value;
            else
                fixedFormat = schema.IsFixedLength;

            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Resumes at the position a previous run stored, 0 on the first run.
                stream.Position = streamPosition;
                DataFileReader reader = new DataFileReader(stream, schema);
                RaiseProgressChange("Uploading " + Path.GetFileName(filePath) + "...", 0, 1);
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection.SqlConnection, SqlBulkCopyOptions.Default, connection.Transaction))
                {
                    bulkCopy.DestinationTableName = schema.TargetTable;
                    // 0 removes the time limit on the bulk copy.
                    bulkCopy.BulkCopyTimeout = 0;
                    // Columns are mapped by the same name on both sides; dummy fields are left
                    // out.
                    foreach (DataField field in schema.Fields)
                        if (field.FieldType != FieldTypeEnum.DummyField)
                            bulkCopy.ColumnMappings.Add(field.Name, field.Name);
                    bulkCopy.WriteToServer(reader);
                }
                recordsUpdated = reader.RecordCount;
                // Stored so the next run on this instance starts at the point this read stopped.
                streamPosition = stream.Position;
                RaiseProgressChange("Uploaded " + recordsUpdated + " records.", 1, 1);
            }
        }

        protected void RaiseProgressChange(string message, int value, int maxValue)
        {
            if (OnProgressChange != null)
                OnProgressChange(message, value, maxValue);
        }

        protected void RaiseError(string message, Exception ex)
        {
            if (OnError != null)
                OnError(message, ex);
        }

        protected virtual void RaiseComplete()
        {
            if (OnComplete != null)
                OnComplete(this);
        }
    }
}
