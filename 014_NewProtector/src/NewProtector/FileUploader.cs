/*
 * Runs one file import. UploadFile picks an import implementation from the file type, subtype and
 * exchange number, builds the stored procedure that loads the imported data, and calls Upload
 * under a per-instance lock. It then keeps the importer's error rows and updated-record count,
 * which callers read through ErrorRecords and RecordsUpdated. The importer's error and completion
 * events are relayed as OnFileUploadError and OnFileUploadComplete. Exceptions are rethrown as
 * FileUploaderException with the method name in the message.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using TelriVo;
using MATCH.ELVALIX;

namespace NewProtector
{
    public class FileUploader
    {
        public event FileUploaderEventHandler OnFileUploadError;

        public event FileUploaderEventHandler OnFileUploadComplete;

        private int impExpType;
        private int exNo;
        private int userNo;
        private int startBCPLine;
        private bool CustomFileImport;
        private string fileName;
        private string fileType;
        private string subtype;
        /// <summary>
        /// Instance-level lock object, so it serializes uploads on this FileUploader only, not
        /// across instances.
        /// </summary>
        private object myobject = new object();
        private string sMessage = string.Empty;
        private string ProcedureName = string.Empty;
        /// <summary>
        /// Starts as an empty table, so ErrorRecords is not null unless the completion handler
        /// copies a null table from the importer.
        /// </summary>
        private DataTable dtErrorRecords = new DataTable();
        private Form owner;
        private bool isWorking;
        private int iRecordsUpdated;
        private IImportExport fileImport;
        private string exchangeName;
        private FTFileWatcher ftFileWatcher;

        /// <summary>
        /// Keeps the owner form and file watcher; the other constructor leaves both null.
        /// </summary>
        public FileUploader(string FileName, int ImpExpType,int StartBCPLine, Form Owner, bool CustomFileImport, string FileType,int ExNo, int UserNo, string ExName, string sProcedureName, string SubType, FTFileWatcher FFW)
        {
            try
            {
                exNo = ExNo;
                userNo = UserNo;
                fileType = FileType;
                this.isWorking = false;
                this.fileName = FileName;
                this.impExpType = ImpExpType;
                this.startBCPLine = StartBCPLine;
                this.owner = Owner;
                this.CustomFileImport = CustomFileImport;
                this.exchangeName = ExName;
                this.subtype = SubType;
                this.ProcedureName = sProcedureName;
                this.ftFileWatcher = FFW;
            }
            catch (Exception ex)
            {
                // Wraps any failure with a location prefix and the original message text.
                throw new FileUploaderException("FileUploader : FileUploader() : " + ex.Message);
            }
        }

        /// <summary>
        /// The constructor ProcessData uses; owner and watcher stay null.
        /// </summary>
        public FileUploader(string FileName, int ImpExpType, int StartBCPLine, 
            bool CustomFileImport, string FileType, int ExNo, int UserNo, 
                string ExName, string sProcedureName, string SubType)
        {
            try
            {
                exNo = ExNo;
                userNo = UserNo;
                fileType = FileType;
                this.isWorking = false;
                this.fileName = FileName;
                this.impExpType = ImpExpType;
                this.startBCPLine = StartBCPLine;
                this.CustomFileImport = CustomFileImport;
                this.exchangeName = ExName;
                this.ProcedureName = sProcedureName;
                this.subtype = SubType;
            }
            catch (Exception ex)
            {
                throw new FileUploaderException("FileUploader : FileUploader() : " + ex.Message);
            }
        }

        public void UploadFile()
        {
            try
            {
                // These file type and exchange number pairs go through DataFileImport; for
                // example, SCRIPMASTER takes this path for exchanges 2, 9, 10, 11 and 13, but
                // PRICEFILES only for 9, 10, 11 and 13.
                if (fileType == FileType.TRADE || fileType == FileType.FINACLEACCSTMT ||
                    fileType == FileType.PENDINGTRADE ||
                    ((fileType == FileType.POSITIONLIMITS) && ((exNo == 6) || (exNo == 5))) ||
                    ((fileType == FileType.SCRIPMASTER) && ((exNo == 2) || (exNo == 13)
                            || (exNo == 11) || (exNo == 10))) || 
                    ( (fileType == FileType.MARGINRATES) && (exNo == 11)) ||
                    ( (fileType == FileType.POSITIONS) && (exNo == 10)) ||
                    ( (fileType == FileType.SCRIPMASTER) && (exNo == 9)) ||
                    (fileType == FileType.PRICEFILES && (exNo == 13 || exNo == 11 || exNo == 10 || exNo == 9))
                   )
                {
                    fileImport = new DataFileImport(fileName, impExpType, startBCPLine, owner, false, 
                                                    fileType, exNo, 0, this.exchangeName, false);
                }
                else
                {
                    // Position files of the POS subtype use PosFileImport, which uploads without a
                    // stored procedure and returns early, skipping the procedure setup below.
                    if (fileType == FileType.POSITIONS && subtype == FileType.POS)
                    {
                        fileImport = new PosFileImport(FileName, exNo, owner, this.exchangeName, userNo, GlobalVariables.logger, EntityEnum.Client, fileType, subtype);
                        fileImport.OnError += new OnErrorEventHandler(fileImport_OnError);
                        fileImport.OnComplete += new OnCompleteEventHandler(fileImport_OnComplete);
                        lock (myobject)
                        {
                            fileImport.Upload();
                            if (fileImport.ErrorRecords != null)
                            {
                                dtErrorRecords = fileImport.ErrorRecords;
                            }

                            this.iRecordsUpdated = fileImport.RecordsUpdated;
                        }
                        return;
                    }
                    else
                    {
                        fileImport = new ImportExport(fileName, impExpType, startBCPLine, this.owner, fileType, "",exNo, 0, this.exchangeName);
                    }
                }

                // Handlers are attached before Upload so that events raised during the upload
                // reach this instance.
                fileImport.OnError += new OnErrorEventHandler(fileImport_OnError);
                fileImport.OnComplete += new OnCompleteEventHandler(fileImport_OnComplete);
                // When the subtype is POS on this path, no procedure is built and Upload is not
                // called, so the counts keep their earlier values.
                if (subtype != FileType.POS)
                {
                    StoredProcedure sp = new StoredProcedure(ProcedureName);
                    // These scrip and contract procedures take the importer's connection id and
                    // the exchange number, and sp_ImportNSECN01 also gets @EODBOD set to B.
                    if (ProcedureName == "sp_ImportScripsNSEContract" || 
                        ProcedureName == "sp_ImportScripsBSEContractNew" || 
                        ProcedureName == "sp_ImportScripsNNFSecurity"||
                        ProcedureName == "sp_ImportScripsMCX" ||
                        ProcedureName == "sp_ImportScripsNCDEX" ||
                        ProcedureName == "sp_ImportNSECN01" ||
                        ProcedureName == "sp_ImportScripsBSEContract")
                    {
                        sp.AddParameter("@ConnectionId", SqlDbType.SmallInt, fileImport.ConnectionId);
                        sp.AddParameter("@Exchange",SqlDbType.TinyInt,exNo);
                        
                        if (ProcedureName == "sp_ImportNSECN01")
                        {
                            sp.AddParameter("@EODBOD", SqlDbType.Char, "B");
                        }
                    }
                    else if (ProcedureName == "sp_ImportScripsBSE")
                    {
                        sp.AddParameter("@ConnectionId", SqlDbType.SmallInt, fileImport.ConnectionId);
                        sp.AddParameter("@Exchange", SqlDbType.TinyInt,exNo );
                        sp.AddParameter("@User", SqlDbType.SmallInt, userNo);
                    }
                    else if(ProcedureName == "sp_ImportPositions")
                    {
                        // sp_ImportPositions also receives the subtype as @FileType and the user
                        // number.
                        sp.AddParameter("@ConnectionId", SqlDbType.SmallInt, fileImport.ConnectionId);
                        sp.AddParameter("@Exchange", SqlDbType.TinyInt, exNo);
                        sp["@FileType"] = subtype;
                        sp["@User"] = userNo;
                    }
                    else
                    {
                        // Any other procedure gets the generic parameter set: mode T, the RMS flag
                        // as 1 or 0, no forced full reconcile, the connection id and the user.
                        sp.AddParameter("@Ps_Mode", SqlDbType.VarChar, "T");
                        sp.AddParameter("@Pn_RMS", SqlDbType.Bit, GlobalVariables.Gb_RMS ? 1 : 0);
                        sp.AddParameter("@Pn_ForceFullReconcile", SqlDbType.SmallInt, 0);
                        sp.AddParameter("@Pn_ConnectionId", SqlDbType.SmallInt,fileImport.ConnectionId);
                        sp.AddParameter("@Pn_UserNo", SqlDbType.SmallInt, userNo);
                    }
                    // The upload and the reading of its results happen in one locked block, so
                    // another UploadFile call on this instance cannot interleave between them.
                    lock (myobject)
                    {
                        fileImport.Upload(sp);

                        // A null error table from the importer leaves the previous table in place.
                        if (fileImport.ErrorRecords != null)
                        {
                            dtErrorRecords = fileImport.ErrorRecords;
                        }

                        this.iRecordsUpdated = fileImport.RecordsUpdated;
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the method name and the original message text.
                throw new FileUploaderException("FileUploader : UploadFile() : " + ex.Message);
            }
        }

        /// <summary>
        /// The message is stored only when a subscriber exists, so Message stays empty otherwise.
        /// </summary>
        private void fileImport_OnError(string Message, Exception ex)
        {
            if (this.OnFileUploadError != null)
            {
                sMessage = Message;
                FileUploaderEventArge fuea = new FileUploaderEventArge(this.fileName, Message);
                this.OnFileUploadError(this, fuea);
            }
        }

        /// <summary>
        /// Stays 0 unless completion is reported while a subscriber is attached and the importer is
        /// a DataFileImport.
        /// </summary>
        private long lTickes;
        public long Tickes
        {
            get
            {
                return lTickes;
            }
        }

        /// <summary>
        /// Counts and error rows are copied from the sender only when OnFileUploadComplete has
        /// subscribers; a sender that is not an IImportExport makes the cast throw, which is
        /// rewrapped below.
        /// </summary>
        private void fileImport_OnComplete(object sender)
        {
            try
            {
                if (this.OnFileUploadComplete != null)
                {
                    IImportExport imp = (IImportExport)sender;
                    this.iRecordsUpdated = imp.RecordsUpdated;
                    this.dtErrorRecords = imp.ErrorRecords;

                    // Only DataFileImport measures its duration.
                    DataFileImport data = sender as DataFileImport;
                    if (data != null)
                        this.lTickes = data.Tickes;

                    FileUploaderEventArge fuea = new FileUploaderEventArge(this.fileName,"");
                    this.OnFileUploadComplete(this, fuea);
                }
            }
            catch (Exception ex)
            {
                throw new FileUploaderException("FileUploader : fileImport_OnComplete() : " + ex.Message);
            }
        }

        public string Message
        {
            get
            {
                return sMessage;
            }
        }

        /// <summary>
        /// Holds the path given to the constructor, and PosFileImport receives this value.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public int RecordsUpdated
        {
            get
            {
                return iRecordsUpdated;
            }
        }

        public DataTable ErrorRecords
        {
            get
            {
                return dtErrorRecords;
            }
        }

        public bool IsWorking
        {
            get
            {
                return isWorking;
            }
        }

        public string ExchangeName
        {
            get
            {
                return exchangeName;
            }
            set
            {
                exchangeName = value;
            }
        }

        public FTFileWatcher FileWatcher
        {
            get 
            {
                return ftFileWatcher;
            }
        }
    }
}
