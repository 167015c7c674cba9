/*
 * Runs stored procedures and bulk uploads against SQL Server for callers that package each request
 * as a DbWorkItem. The single DbManager instance keeps connection parameters keyed by a code;
 * ExecuteDbTask picks the connection for the item's code, opens it, and bulk-loads any input
 * tables first. It then calls the named procedure, stores the result and output parameters on the
 * item, and records success or failure in ExecutionStatus instead of throwing. Initialize must run
 * before work items are executed. When WaitForDbConnection is on, a lost connection is polled
 * until it returns and the whole item is run again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using RENBEMEX.Match.Common.Db.FileReader;
using RENBEMEX.Match.Common.Log;
using System.Threading;

namespace RENBEMEX.Match.Common.Db
{
    /// <summary>
    /// Provides wrapper functions to access and manipulate data in SQL Server database.
    /// </summary>
    /// <remarks>
    /// This class uses a singleton pattern to provide a framework for the database access. 
    /// The object of this class is initialized with a connection string, usring the 
    /// <see cref="Initialize"/> function  and a common command timeout value throughout the domain,
    /// then used to execute DataSet items instances.
    /// </remarks>
    public class DbManager
    {
        #region Constants

        /// <summary>
        /// Keys looked up in DataColumn.ExtendedProperties. A column is created and bulk-copied
        /// only if it carries BCPRequired; Len, Precision and Scale give the size used in the
        /// generated CREATE TABLE script.
        /// </summary>
        public const string BCPRequiredColumnAttr = "BCPRequired";
        public const string ColLengthAttr = "Len";
        public const string ColPrecisionAttr = "Precision";
        public const string ColScaleAttr = "Scale";

        #endregion

        #region variables

        /// <summary>
        /// Created by the static constructor and shared by every caller through Instance.
        /// </summary>
        static DbManager objDbManager;  //singleton object
        int nCommandTimeOut;           //time out value for SQL commands
        bool m_bInitialized;           //Indicates database manager initialized or not
        /// <summary>
        /// Holds whichever parameters were registered most recently, under any code, and is what
        /// DbConnParameters returns. It is also the ref target the connection-string parser writes
        /// into.
        /// </summary>
        DbConnectionParameters DbConnParams;    //database connection parameters

        /// <summary>
        /// Code used by the overloads that take no code and by every new DbWorkItem, so
        /// single-connection callers never need to supply one.
        /// </summary>
        internal const string DefaultConnStrCode = "df429f90-8bf2-47ea-9022-b2b4bf46aa88";
        /// <summary>
        /// Maps a connection code to its parameters; ExecuteDbTask reads the connection string from
        /// here.
        /// </summary>
        private Dictionary<string, DbConnectionParameters> dtDbConnParams = new Dictionary<string, DbConnectionParameters>();
        /// <summary>
        /// Read by ExecuteDbTask on each failure, and copied into each parameter set when it is
        /// registered.
        /// </summary>
        private bool _WaitForDbConnection;
        #endregion

        #region static functions

        //constructor for singleton instance
        private DbManager()
        { 
            // Applied to every stored procedure command as CommandTimeout, in seconds.
            nCommandTimeOut = 7200;  //2 hrs
        }

        //single reference to DbManager instance
        static DbManager()
        { 
            objDbManager = new DbManager(); 
        }

        /// <summary>
        /// Returns singleton instance of the data base manager object.
        /// </summary>
        public static DbManager Instance
        { 
            // No lock is needed here, because the static constructor has already built the
            // instance before the first access.
            get { return DbManager.objDbManager; } 
        }

        
        #endregion

        #region Public functions
        
        /// <summary>
        /// Initializes the database manager object with the connection string used to connect to SQL Server.
        /// </summary>
        /// <param name="ConnString">Connection string to SQL Server.</param>
        /// <exception cref="Exception">Thrown when the connection string cannot be parsed.</exception>
        public void Initialize(string ConnString)
        {
            // Registers the string under the default code.
            Initialize(ConnString, DefaultConnStrCode);
        }

        public void Initialize(string ConnString, string DbConnect)
        {
            // A code that is already registered is skipped, so a second call with the same code
            // leaves the first connection in place and does not parse the new string.
            if (!dtDbConnParams.ContainsKey(DbConnect))
            {
                // The parser writes the parsed parameters into the DbConnParams field through ref.
                // A non-zero ReturnCode becomes an exception carrying the parser's detailed
                // message.
                MethodExecResult objExecRes = DbConnectionParameters.GetInstanceFromConnString(ConnString, ref DbConnParams);
                if (objExecRes.ReturnCode != 0)
                    throw new Exception(objExecRes.DetailedErrorMessage);

                Initialize(DbConnParams, DbConnect);
            }
        }
        public void InitializeWithClearTextPwd(string ConnString)
        {
            InitializeWithClearTextPwd(ConnString, DefaultConnStrCode);
        }
        /// <summary>
        /// Behaves like Initialize(string, string) except that the parser is called with an extra
        /// true argument.
        /// </summary>
        public void InitializeWithClearTextPwd(string ConnString, string DbConnect)
        {
            if (!dtDbConnParams.ContainsKey(DbConnect))
            {
                MethodExecResult objExecRes = DbConnectionParameters.GetInstanceFromConnString(ConnString, true, ref DbConnParams);
                if (objExecRes.ReturnCode != 0)
                    throw new Exception(objExecRes.DetailedErrorMessage);

                Initialize(DbConnParams, DbConnect);
            }
        }

        /// <summary>
        /// Registers the parameters under the default code. Unlike the string overloads, this path
        /// replaces an existing entry.
        /// </summary>
        public void Initialize(DbConnectionParameters DbConnParams)
        {
            Initialize(DbConnParams, DefaultConnStrCode);
        }

        /// <summary>
        /// Overwrites any existing entry for the code, and makes these parameters the ones
        /// DbConnParameters returns.
        /// </summary>
        public void Initialize(DbConnectionParameters DbConnParams, string DbConnect)
        {
            this.DbConnParams = DbConnParams;
            dtDbConnParams[DbConnect] = DbConnParams;
            // Copies the property's current value. Changing WaitForDbConnection later does not
            // update parameter objects that were registered earlier.
            DbConnParams.WaitForDbConnection = WaitForDbConnection;
            m_bInitialized = true;
        }

        /// <summary>
        /// Executes the database operation specified by the DbWorkItem instance.
        /// </summary>
        /// <param name="workItem"></param>
        public void ExecuteDbTask(DbWorkItem workItem)
        {
            string connString = string.Empty;
            bool uploadStarted = false;
            try
            {
                // Lookup rule: use the exact code if it is registered. If not, and exactly one
                // code is registered, use that one whatever its code. With zero entries or two or
                // more, the item fails. Example: only "X" registered and the item carries the
                // default code, so it runs on X's connection.
                if (!dtDbConnParams.ContainsKey(workItem.DbConnStrCode))
                {
                    if (dtDbConnParams.Count == 1)
                    { //Old systems which are unable to pass the conn string code, always pass defaultConnStrCode
                      //In case of MC this dictionary will contain only one value. Otherwise it should throw error.
                        foreach (KeyValuePair<string, DbConnectionParameters> dbParameters in dtDbConnParams)
                        {
                            connString = dbParameters.Value.ConnectionString;
                            break;
                        }
                    }
                    else
                        throw new ApplicationException("Invalid connection string code: " + workItem.DbConnStrCode);
                }
                else
                {
                    connString = dtDbConnParams[workItem.DbConnStrCode].ConnectionString;
                }

                //wait mechanism implemented to restart the process after once the network connectivity is back.
                using (SqlConnection sqlCon = new SqlConnection(connString))
                {
                    try
                    {
                        // The info-message handler is attached after Open succeeds, and from then
                        // on it logs server messages for the rest of this connection's life.
                        sqlCon.Open();
                        sqlCon.InfoMessage += new SqlInfoMessageEventHandler(sqlCon_InfoMessage);
                    }
                    catch (SqlException se)
                    {
                        // On an open failure with waiting enabled, the manager polls until the
                        // server answers. It then re-runs the whole item from the start, which is
                        // harmless because nothing has been sent yet.
                        if (WaitForDbConnection)
                        {
                            //Just to log this info. Actual exception will be thrown.
                            Logger.Instance.WriteLog(this, se);

                            if (WaitForDatabaseConnectivity(connString))
                            {
                                ExecuteDbTask(workItem);
                                return;
                            }
                        }
                        // If waiting is off or gave up, the exception leaves the using block and
                        // is handled by the outer SqlException catch, which builds the failure
                        // status.
                        throw se;
                    }

                    // InputData decides whether any upload runs at all. InputDataStream then only
                    // chooses between a file-reader upload and a DataSet upload. Both run on the
                    // same connection as the procedure, so session-scoped objects created by the
                    // upload remain visible to it.
                    if (workItem.InputData != null)
                    {
                        // Set before any table is created or row is sent. The transport-error
                        // retry below checks it so that a partly done upload is never repeated.
                        uploadStarted = true;
                        if (workItem.InputDataStream != null)
                        {
                            // The upload methods report failure only by throwing. Their returned
                            // MethodExecResult is not read here.
                            UploadDataFile(sqlCon, workItem);
                        }
                        else
                        {
                            UploadData(sqlCon, workItem);
                        }
                    }

                    // An empty command text makes this an upload-only item: nothing is executed
                    // and Result stays unset.
                    if (!string.IsNullOrEmpty(workItem.DbCommandText))
                    {
                        using (SqlCommand sqlCom = new SqlCommand(workItem.DbCommandText, sqlCon))
                        {
                            // DbCommandText is always treated as a procedure name, never as ad-hoc
                            // SQL.
                            sqlCom.CommandType = CommandType.StoredProcedure;
                            sqlCom.CommandTimeout = CommandTimeOut;

                            if (workItem.parameters != null && workItem.parameters.Count > 0)
                            {
                                for (int i = 0; i < workItem.parameters.Count; i++)
                                {
                                    // Clones are added rather than the item's own objects, because
                                    // an ADO.NET SqlParameter can belong to only one command's
                                    // collection at a time. The originals stay free for reuse and
                                    // for ToString.
                                    sqlCom.Parameters.Add(((ICloneable)workItem.parameters[i]).Clone() as SqlParameter);
                                }
                            }

                            switch (workItem.ResultType)
                            {
                                case QueryType.DataSet:
                                    // Fill puts each result set the procedure returns into its own
                                    // DataTable in this DataSet.
                                    System.Data.DataSet obj = new System.Data.DataSet();
                                    SqlDataAdapter objSqlDataAdapter = new SqlDataAdapter(sqlCom);
                                    try
                                    {
                                        objSqlDataAdapter.Fill(obj);
                                    }
                                    catch (Exception oExc)
                                    {
                                        // Stores the partly filled DataSet before rethrowing, so a
                                        // caller can still see the tables read before the error.
                                        // The outer handler then marks the item as failed.
                                        workItem.Result = obj;
                                        throw oExc;
                                    }
                                    workItem.Result = obj;
                                    break;
                                case QueryType.Scalar:
                                    workItem.Result = sqlCom.ExecuteScalar();
                                    break;
                                case QueryType.NonQuery:
                                    workItem.Result = sqlCom.ExecuteNonQuery();
                                    break;
                            }

                            // Reached only when the execution above did not throw, so output
                            // values are never copied back from a failed call.
                            if (workItem.parameters != null && workItem.parameters.Count > 0)
                            {
                                for (int i = 0; i < workItem.parameters.Count; i++)
                                {
                                    // The clones were added in the same order as the originals, so
                                    // index i matches on both lists. Output, InputOutput and
                                    // ReturnValue values are copied back; Input parameters keep
                                    // their original values.
                                    if (workItem.parameters[i].Direction != ParameterDirection.Input)
                                    {
                                        workItem.parameters[i].Value = sqlCom.Parameters[i].Value;
                                    }
                                }
                            }
                        }
                    }
                }

                // Set only once every step has finished. Any exception skips it and a failure
                // status is written below instead.
                workItem.ExecutionStatus = new MethodExecResult(0);
            }
            catch (SqlException se)
            {
                // Only a SqlException with error number 233 whose message contains "TRANSPORT"
                // counts as a lost connection worth waiting for. Every other SQL error goes
                // straight to the failure status.
                if (se.Message.ToString().ToUpper().Contains("TRANSPORT") && se.Number == 233)
                {
                    if (WaitForDbConnection && !uploadStarted)
                    {
                        //Code to hadle the case when the database connection is lost
                        if (WaitForDatabaseConnectivity(connString))
                        {
                            // This re-runs the entire work item. It is done only when no bulk
                            // upload or table creation has started, because those steps are not
                            // undone and a rerun could fail on an existing table or load rows twice.
                            ExecuteDbTask(workItem);
                            return;
                        }
                    }
                }

                long lnErrorNo;

                lnErrorNo = se.ErrorCode;
                // SqlException.ErrorCode can be 0, which would read as success. It is forced to 1
                // so the status always reports a failure.
                if (lnErrorNo == 0) lnErrorNo = 1;

                //extract SQL Server Exception details
                workItem.ExecutionStatus = new MethodExecResult(lnErrorNo, "Message: " + se.Message, GetSQLExceptionDetailMessage(se) + workItem.ToString(), se);
            }
            catch (Exception exc)
            {
                // Any non-SQL failure gets return code 2. This includes an unknown connection code
                // and errors raised by the upload methods, such as the column-length message.
                workItem.ExecutionStatus = new MethodExecResult(2, exc.Message, exc.ToString() + workItem.ToString(), exc);
            }

            // Before any Initialize call the dictionary is empty, so every item fails on the
            // connection lookup. This block adds an uninitialized-manager note to the detailed
            // message to explain that failure.
            if (workItem.ExecutionStatus.ReturnCode != 0)
            {
                if (!m_bInitialized)
                {
                    workItem.ExecutionStatus = new MethodExecResult(workItem.ExecutionStatus.ReturnCode,
                        workItem.ExecutionStatus.ErrorMessage,
                        "Db Manager hasnot been initialized." + Environment.NewLine + workItem.ExecutionStatus.DetailedErrorMessage,
                        workItem.ExecutionStatus.ExceptionObject);
                }
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Creates the target table only from InputData.Tables[0], then streams rows from
        /// InputDataStream into the table named by the schema. InputData must therefore be set even
        /// though its rows are not copied.
        /// </summary>
        private MethodExecResult UploadDataFile(SqlConnection p_vobjConn, DbWorkItem workItem)
        {
            try
            {
                if (workItem.GenerateTableScript)
                {
                    string sbScript = string.Empty;

                    sbScript += GenerateCreateTableScript(workItem.InputData.Tables[0]) + Environment.NewLine;

                    SqlCommand objCommand = new SqlCommand(sbScript, p_vobjConn);
                    objCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException oDBExc)
            {
                throw oDBExc;
            }

            SqlBulkCopy objBCP = null;
            // The reader is built from InputDataStream and DataStreamSchema and is passed to
            // SqlBulkCopy as its row source.
            DataFileReader objDataReader = new DataFileReader(workItem.InputDataStream, workItem.DataStreamSchema);

            objBCP = new SqlBulkCopy(p_vobjConn);
            objBCP.DestinationTableName = objDataReader.Schema.TargetTable;
            // Source and destination columns are mapped by the same field name. Fields marked
            // DummyField are skipped, so they are read from the file but never sent.
            for (int i = 0; i < objDataReader.Schema.FieldCount; i++)
            {
                if (objDataReader.Schema[i].FieldType == FieldTypeEnum.DummyField) continue;

                objBCP.ColumnMappings.Add(objDataReader.Schema.Fields[i].Name, objDataReader.Schema.Fields[i].Name);
            }

            // BulkCopyTimeout is in seconds, and each batch of 10000 rows is sent to the server as
            // one unit.
            int bcpTimeOut = 7200;
            objBCP.BulkCopyTimeout = bcpTimeOut;
            int batchSize = 10000;
            objBCP.BatchSize = batchSize;

            try
            {
                objBCP.WriteToServer(objDataReader);
            }
            catch (SqlException oDBExc)
            {
                throw oDBExc;
            }

            // RecordCount is taken from the reader after WriteToServer has consumed it.
            workItem.RecordsUploaded = objDataReader.RecordCount;

            return new MethodExecResult(0);
        }

        /// <summary>
        /// Optionally builds one script that creates every table in InputData and runs it as a
        /// single command. Each table is then bulk-copied into the server table of the same name,
        /// in DataSet order, stopping at the first failure.
        /// </summary>
        private MethodExecResult UploadData(SqlConnection p_vobjConn, DbWorkItem workItem)
        {
            if (workItem.GenerateTableScript)
            {
                string sbScript = string.Empty;
                // The statements are joined with newlines and sent as one batch, so one bad table
                // definition stops every table in the batch from being created.
                for (int i = 0; i < workItem.InputData.Tables.Count; i++)
                {
                    sbScript += GenerateCreateTableScript(workItem.InputData.Tables[i]) + Environment.NewLine;
                }

                SqlCommand objCommand = new SqlCommand(sbScript, p_vobjConn);
                objCommand.ExecuteNonQuery();
            }

            for (int i = 0; i < workItem.InputData.Tables.Count; i++)
            {
                SqlBulkCopy objBCP = null;

                objBCP = new SqlBulkCopy(p_vobjConn);
                objBCP.DestinationTableName = workItem.InputData.Tables[i].TableName;
                int bcpTimeOut = 7200;
                objBCP.BulkCopyTimeout = bcpTimeOut;
                int batchSize = 10000;
                objBCP.BatchSize = batchSize;

                // Only BCPRequired columns are mapped by name. With no such column the mapping
                // list stays empty, and SqlBulkCopy then matches columns by position.
                foreach (DataColumn dc in workItem.InputData.Tables[i].Columns)
                {
                    if (dc.ExtendedProperties.ContainsKey(BCPRequiredColumnAttr))
                        objBCP.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                }

                try
                {
                    objBCP.WriteToServer(workItem.InputData.Tables[i]);
                }
                catch (SqlException sqlEx)
                {

                    // This server message names only a column ordinal. The block below tries to
                    // turn it into the column name and its size limit for a clearer error.
                    if (sqlEx.Message.Contains("Received an invalid column length from the bcp client for colid"))
                    {
                        try
                        {
                            // The first run of digits in the message is taken as the ordinal, and
                            // 1 is subtracted to get a zero-based index. Example: "for colid 6"
                            // gives items[5].
                            const string pattern = @"\d+";
                            System.Text.RegularExpressions.Match match = Regex.Match(sqlEx.Message.ToString(), pattern);
                            int colid = Convert.ToInt32(match.Value) - 1;

                            // Reads SqlBulkCopy's non-public sorted column mappings by reflection,
                            // then reads the metadata entry at the computed index to get the
                            // destination column name and length.
                            FieldInfo fi = typeof(SqlBulkCopy).GetField("_sortedColumnMappings", BindingFlags.NonPublic | BindingFlags.Instance);
                            Object sortedColumns = fi.GetValue(objBCP);
                            Object[] items = (Object[])sortedColumns.GetType().GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sortedColumns);

                            FieldInfo itemdata = items[colid].GetType().GetField("_metadata", BindingFlags.NonPublic | BindingFlags.Instance);
                            var metadata = itemdata.GetValue(items[colid]);

                            var column = metadata.GetType().GetField("column", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(metadata);
                            var length = metadata.GetType().GetField("length", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(metadata);

                            throw new ApplicationException(string.Format("Column: {0} contains data with a length greater than: {1}", column, length));
                        }
                        catch (ApplicationException)
                        {
                            // The readable ApplicationException built above is passed on
                            // unchanged. Any other failure in the reflection path falls to the
                            // next catch, which rethrows the original SqlException.
                            throw;
                        }
                        catch
                        {
                            throw sqlEx;
                        }
                    }
                    throw sqlEx;
                }

            }

            return new MethodExecResult(0);
        }

        /// <summary>
        /// Does the same as the work-item overload, except that it always runs the CREATE TABLE
        /// script before copying each table in p_vdsData.
        /// </summary>
        private MethodExecResult UploadData(SqlConnection p_vobjConn, DataSet p_vdsData)
        {
            string sbScript = string.Empty;
            for (int i = 0; i < p_vdsData.Tables.Count; i++)
            {
                sbScript += GenerateCreateTableScript(p_vdsData.Tables[i]) + Environment.NewLine;
            }

            SqlCommand objCommand = new SqlCommand(sbScript, p_vobjConn);
            objCommand.ExecuteNonQuery();

            for (int i = 0; i < p_vdsData.Tables.Count; i++)
            {
                SqlBulkCopy objBCP = null;

                objBCP = new SqlBulkCopy(p_vobjConn);
                objBCP.DestinationTableName = p_vdsData.Tables[i].TableName;
                int bcpTimeOut = 7200;
                objBCP.BulkCopyTimeout = bcpTimeOut;
                int batchSize = 10000;
                objBCP.BatchSize = batchSize;

                foreach (DataColumn dc in p_vdsData.Tables[i].Columns)
                {
                    if (dc.ExtendedProperties.ContainsKey(BCPRequiredColumnAttr))
                        objBCP.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                }

                try
                {
                    objBCP.WriteToServer(p_vdsData.Tables[i]);
                }
                catch (SqlException sqlEx)
                {

                    if (sqlEx.Message.Contains("Received an invalid column length from the bcp client for colid"))
                    {
                        try
                        {
                            const string pattern = @"\d+";
                            System.Text.RegularExpressions.Match match = Regex.Match(sqlEx.Message.ToString(), pattern);
                            int colid = Convert.ToInt32(match.Value) - 1;

                            FieldInfo fi = typeof(SqlBulkCopy).GetField("_sortedColumnMappings", BindingFlags.NonPublic | BindingFlags.Instance);
                            Object sortedColumns = fi.GetValue(objBCP);
                            Object[] items = (Object[])sortedColumns.GetType().GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sortedColumns);

                            FieldInfo itemdata = items[colid].GetType().GetField("_metadata", BindingFlags.NonPublic | BindingFlags.Instance);
                            var metadata = itemdata.GetValue(items[colid]);

                            var column = metadata.GetType().GetField("column", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(metadata);
                            var length = metadata.GetType().GetField("length", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(metadata);

                            throw new ApplicationException(string.Format("Column: {0} contains data with a length greater than: {1}", column, length));
                        }
                        catch (ApplicationException)
                        {
                            throw;
                        }
                        catch
                        {
                            throw sqlEx;
                        }
                    }
                    throw sqlEx;
                }
            }

            return new MethodExecResult(0);
        }

        /// <summary>
        /// Builds a single CREATE TABLE statement from the DataTable's name. Only BCPRequired
        /// columns are included, and every column is nullable. Example: a Decimal column Amt with
        /// Precision 18 and Scale 2 becomes "Amt   NUMERIC(18, 2) NULL, ", and a String column with
        /// Len 50 becomes VARCHAR(50).
        /// </summary>
        private string GenerateCreateTableScript(DataTable p_vdtTable)
        {
            StringBuilder sbScript = new StringBuilder("");
            sbScript.Append("CREATE TABLE " + p_vdtTable.TableName.ToString());
            sbScript.Append("(");

            for (int iCount = 0; iCount < p_vdtTable.Columns.Count; iCount++)
            {
                if (!p_vdtTable.Columns[iCount].ExtendedProperties.ContainsKey(BCPRequiredColumnAttr))
                    continue;

                // GetSqlDataType reports whether the chosen type needs a size added. Len is
                // checked first, so a column with both Len and Precision gets the Len value.
                bool bLenAttrRequired = false;
                string sSQLDataType = GetSqlDataType(p_vdtTable.Columns[iCount].DataType, ref bLenAttrRequired);
                if (bLenAttrRequired)
                {
                    if (p_vdtTable.Columns[iCount].ExtendedProperties.ContainsKey(ColLengthAttr))
                        sSQLDataType += "(" + p_vdtTable.Columns[iCount].ExtendedProperties[ColLengthAttr].ToString() + ")";

                    else if (p_vdtTable.Columns[iCount].ExtendedProperties.ContainsKey(ColPrecisionAttr))
                    {
                        sSQLDataType += "(" + p_vdtTable.Columns[iCount].ExtendedProperties[ColPrecisionAttr].ToString();
                        if (p_vdtTable.Columns[iCount].ExtendedProperties.ContainsKey(ColScaleAttr))
                            sSQLDataType += ", " + p_vdtTable.Columns[iCount].ExtendedProperties[ColScaleAttr].ToString();
                        else 
                            sSQLDataType += ", 0";
                        sSQLDataType += ")";

                    }
                    else
                        throw new ApplicationException("Length attribute is required for specified column type");
                    
                }

                // Names are added without brackets, so table and column names must already be
                // valid SQL identifiers.
                sbScript.Append(p_vdtTable.Columns[iCount].ColumnName + "   " + sSQLDataType + " NULL, " + Environment.NewLine);
            }
            sbScript.Append(");");

            return sbScript.ToString();
        }

        private string GetSqlDataType(Type p_vobjInputType, ref bool p_rbLengthRequired)
        {
            // Used for any type not listed below, such as Boolean or Guid. Because the length flag
            // stays false, no size is appended after it.
            string sSqlDataType = "VARCHAR(255)";
            p_rbLengthRequired = false;
            // Matching is done on the full type name. Double and Decimal both map to NUMERIC, and
            // both require a precision or length attribute.
            switch (p_vobjInputType.FullName.ToString())
            {
                case "System.Byte":
                    p_rbLengthRequired = false;
                    sSqlDataType = "TINYINT";
                    break;

                case "System.Int16":
                    p_rbLengthRequired = false;
                    sSqlDataType = "SMALLINT";
                    break;

                case "System.Int32":
                    p_rbLengthRequired = false;
                    sSqlDataType = "INT";
                    break;

                case "System.Int64":
                    p_rbLengthRequired = false;
                    sSqlDataType = "BIGINT";
                    break;

                case "System.Double":
                case "System.Decimal":
                    p_rbLengthRequired = true;
                    sSqlDataType = "NUMERIC";
                    break;

                case "System.String":
                    p_rbLengthRequired = true;
                    sSqlDataType = "VARCHAR";
                    break;

                case "System.Char":
                    p_rbLengthRequired = false;
                    sSqlDataType = "CHAR(1)";
                    break;

                case "System.DateTime":
                    p_rbLengthRequired = false;
                    sSqlDataType = "DATETIME";
                    break;

                default:
                    break;

            }
            return sSqlDataType;
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Read/Write the command time out value.
        /// </summary>
        /// <exception cref="ApplicationException">Thrown when an invalid time out value is specified.</exception>
        public int CommandTimeOut
        {
            get
            {
                return nCommandTimeOut;
            }
            set
            {
                // Zero is accepted. For SqlCommand, a CommandTimeout of 0 means wait without
                // limit.
                if (value < 0)
                    throw new ApplicationException("Invalid Command Time out value.");

                nCommandTimeOut = value;
            }
        }

        /// <summary>
        /// Returns the parameters registered most recently, which may not match the code used by a
        /// given work item.
        /// </summary>
        public DbConnectionParameters DbConnParameters
        {
            get { return DbConnParams; }
        }

        public bool WaitForDbConnection
        {
            get { return _WaitForDbConnection; }
            set { _WaitForDbConnection = value; }
        }
        

        /// <summary>
        /// Builds the failure detail text from the exception message, each inner exception as
        /// "Type=Message, ", and then the server severity, line, number, procedure, state and stack
        /// trace.
        /// </summary>
        private string GetSQLExceptionDetailMessage(SqlException sqlExc)
        {
            string sqlDetailMsg = sqlExc.Message;

            Exception objInnerExc = sqlExc.InnerException;
            while (objInnerExc != null)
            {
                sqlDetailMsg = sqlDetailMsg + objInnerExc.GetType().ToString() + "=" + objInnerExc.Message + ", ";
                objInnerExc = objInnerExc.InnerException;
            }

            sqlDetailMsg = "SQL Exception Msg: " + sqlDetailMsg
                    + Environment.NewLine + "Severity: " + sqlExc.Class.ToString() + ", Line No: " + sqlExc.LineNumber
                    + ", Error No: " + sqlExc.Number + ", Procedure: " + sqlExc.Procedure + ", State: " + sqlExc.State.ToString()
                    + ", StackTrace: " + sqlExc.StackTrace;

            return sqlDetailMsg;
        }

        /// <summary>
        /// Returns true as soon as a fresh connection opens. It returns false when the total wait
        /// runs out or a non-SQL error occurs. Both settings fall back to 30 when missing or not
        /// positive: the retry interval is in seconds and the total wait in minutes.
        /// </summary>
        private bool WaitForDatabaseConnectivity(string ConnString)
        {
            DateTime startTime = DateTime.Now;
            
            int retryTimeOut = AppSettings.GetAppConfigSettingValue<int>("DbConnectRetryTimeOut");
            if (retryTimeOut <= 0)
                retryTimeOut = 30; //seconds

            int totalWaitTime = AppSettings.GetAppConfigSettingValue<int>("DbConnectWaitTime");
            if (totalWaitTime <= 0)
                totalWaitTime = 30 ; //minutes

            Logger.Instance.WriteLog(this, String.Format("Entering to Database connectivity wait mode. RetryTimeOut: {0} seconds, TotalWaitTime: {1} minutes", retryTimeOut, totalWaitTime));

            // The elapsed time is checked before each attempt. With 30 seconds and 30 minutes,
            // attempts start at about 0, 30, ... 1770 seconds, roughly 60 in all, and the next
            // check past 30 minutes returns false.
            while (true)
            {
                if (DateTime.Now.Subtract(startTime).TotalMinutes >= totalWaitTime)
                { 
                    Logger.Instance.WriteLog(this, "Exiting Database connection wait mode as Total wait timeout expired...");
                    return false; 
                }

                try
                {
                    using (SqlConnection sqlCon = new SqlConnection(ConnString))
                    {
                        sqlCon.Open();
                    }

                    Logger.Instance.WriteLog(this, "Database connection is available...");
                    return true;
                   
                }
                catch (SqlException)
                {
                    //network connection might be broken or workstation is shut down.
                    Logger.Instance.WriteLog(this, "Database connection not available...");
                    // Only SQL errors lead to a retry. The thread is blocked for the whole
                    // interval.
                    Thread.Sleep(TimeSpan.FromSeconds(retryTimeOut));
                }
                catch (Exception expMain)
                {
                    Logger.Instance.WriteLog(this, "Error checking database connection. " + expMain.ToString());
                    return false;
                }
            }
        
        }

        /// <summary>
        /// Writes one log entry per info event. Each SqlError goes on its own line as severity,
        /// number, message, procedure, line, server, source and state.
        /// </summary>
        private void sqlCon_InfoMessage(object sender, System.Data.SqlClient.SqlInfoMessageEventArgs e)
        {
            StringBuilder sb = new StringBuilder("SQL Info Message: " + e.Source + ", "  + e.Message);
            for(int i = 0; i < e.Errors.Count; i++)
                sb.Append(Environment.NewLine + e.Errors[i].Class + "," + e.Errors[i].Number.ToString() + "," + e.Errors[i].Message.ToString() + "," + 
                    e.Errors[i].Procedure.ToString() + "," + e.Errors[i].LineNumber.ToString() + "," + e.Errors[i].Server.ToString()+ "," + 
                    e.Errors[i].Source.ToString() + "," + e.Errors[i].State.ToString());
            
             Logger.Instance.WriteLog(this, sb.ToString());
        }

        #endregion
    }

    /// <summary>
    /// Instance of database access operation.
    /// </summary>
    /// <remarks>
    ///  DbWorkTask class acts as a wrapper to various parameters required by <see cref="SqlCommand"/> object
    ///  used as the data access mechanism in SQL Server.Each instance of the DbWorkItem represents a managed 
    ///  thread execution unit for database access. This class is solely designed to work with the 
    ///  <see cref="DbManager"/> class. Each object of this class is passed to the ExecuteDbTask function
    ///  to actually perform the specified database operation.The result of database operation is stored in Result
    ///  property of this class after successful execution.
    /// </remarks>
    public class DbWorkItem : IDisposable
    {
        #region Variables

        /// <summary>
        /// The stored procedure name. Null or empty makes ExecuteDbTask skip execution.
        /// </summary>
        string _sCommandText;
        MethodExecResult _ExecutionStatus;

        /// <summary>
        /// The caller's own parameters. ExecuteDbTask sends clones of them and copies the non-Input
        /// values back into these objects afterwards.
        /// </summary>
        List<SqlParameter> _Parameters;

        //for input data
        DataSet _InputData;
        /// <summary>
        /// When set, ExecuteDbTask uploads from this stream through DataFileReader instead of from
        /// InputData's rows. InputData must still be set to trigger the upload.
        /// </summary>
        Stream _InputDataStream;
        IDataFileSchema _DataStreamSchema;
        /// <summary>
        /// Defaults to true, so an upload creates its target tables unless the caller turns this
        /// off.
        /// </summary>
        bool _bGenerateTableScript;

        //specifies the cnnection string to be used to connect to the db
        string _DbConnStrCode;

        //in case of data upload operation
        int _RecordsUploaded;

        /// <summary>
        /// Chooses how ExecuteDbTask runs the command: Fill into a DataSet, ExecuteScalar, or
        /// ExecuteNonQuery.
        /// </summary>
        QueryType _QueryResultType;
        /// <summary>
        /// Set only by ExecuteDbTask: a DataSet, the first column of the first row, or the
        /// affected-row count, depending on ResultType.
        /// </summary>
        object _Result;

        #endregion

        #region Public Functions

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ProcedureName">Name of the stored procedure to be called as part of this workitem.</param>	
        public DbWorkItem(string ProcedureName)
        {
            // Only the procedure name is set here. Upload input, the result type and a non-default
            // connection code must be set through properties before calling ExecuteDbTask.
            _sCommandText = ProcedureName;
            _Parameters = new List<SqlParameter>();
            _bGenerateTableScript = true;
            _DbConnStrCode = DbManager.DefaultConnStrCode;
        }

        /// <summary>
        /// Adds a SqlParameter instance to the existing parameters collection, if any.
        /// </summary>
        /// <param name="param"><see cref="SqlParameter"/> instance representing the parameter, its type and value, if any.</param>
        public void AddParameter(SqlParameter param)
        {
            _Parameters.Add(param);
        }

        /// <summary>
        /// Adds a SqlParamater to the existing parameters collection, if any.
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        /// <param name="paramType">Sql Type of the parameter.</param>
        /// <param name="paramValue">The value which should be passed for this parameter.</param>
        /// <remarks>
        /// The SqlParameter instance created from the parameters is appended to the previous 
        /// parameter collection, if any.
        /// </remarks>
        public void AddParameter(string paramName, SqlDbType paramType, object paramValue)
        {
            // Null or empty values are mapped by type. Character, text, XML and VarBinary types
            // keep an empty string as it is, while other types get DBNull. A null value becomes
            // DBNull in every case. Example: ("@Qty", Int, "") sends NULL, and ("@Name", VarChar,
            // "") sends an empty string.
            SqlParameter param = new SqlParameter();

            param.ParameterName = paramName;
            param.SqlDbType = paramType;
            bool boolValue;
            // A value counts as empty when its ToString() returns an empty string, not only when
            // it is a string.
            if (paramValue == null || paramValue.ToString() == string.Empty)
            {
                if (paramType == SqlDbType.Char ||
                paramType == SqlDbType.NChar ||
                paramType == SqlDbType.NText ||
                paramType == SqlDbType.NVarChar ||
                paramType == SqlDbType.Text ||
                paramType == SqlDbType.VarBinary ||
                paramType == SqlDbType.VarChar ||
                paramType == SqlDbType.Xml)
                    boolValue = true;
                else
                    boolValue = false;
 
            }
            else
                boolValue = true ;        

            if (boolValue == false)
            {
                param.Value = DBNull.Value;

            }
            else
            {
                param.Value = paramValue;
            }
            
            // Overrides the branch above for null input to character types, which would otherwise
            // have kept the null.
            if (paramValue == null)
                param.Value = DBNull.Value; 

            this._Parameters.Add(param);
        }

        /// <summary>
        /// Dumps the information and parameter values of the procedure inovked by this instance of work item.
        /// </summary>
        /// <returns> String representing the name of the stored procedure and the parameter collection invoked
        /// as part of this work item.
        /// </returns>
        public override string ToString()
        {
            StringBuilder sbText = new StringBuilder(string.Empty);
            sbText.Append(Environment.NewLine + "Database Call Details:");
            sbText.Append(Environment.NewLine + "Command: " + (string.IsNullOrEmpty(DbCommandText) ? "" : DbCommandText));
            sbText.Append(Environment.NewLine + "Result Type: " + this.ResultType.ToString());
            sbText.Append(Environment.NewLine + "Paraeter Details: ");
            sbText.Append(Environment.NewLine + "Name,Type,Value");
            // Appended to the detailed error message of every failed item. Null and DBNull values
            // both print as NULL.
            for (int i = 0; i < parameters.Count; i++)
            {
                sbText.Append(Environment.NewLine + parameters[i].ParameterName + "," + parameters[i].SqlDbType.ToString() + "," + (parameters[i].Value == null || parameters[i].Value == DBNull.Value ? "NULL" : parameters[i].Value.ToString())) ;
            }
            return sbText.ToString();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Name of the stored procedure associated with this work item.
        /// </summary>
        public string DbCommandText
        {
            get { return _sCommandText; }
        }

        /// <summary>
        /// Execution status of the database operation performed by this work item.
        /// </summary>
        public MethodExecResult ExecutionStatus
        {
            get { return _ExecutionStatus; }
            // Only DbManager sets this. It stays null until ExecuteDbTask has run.
            internal set { _ExecutionStatus = value; }
        }

        /// <summary>
        /// Collection of <see cref="SqlParameter"/> instances corresponding to the input-output parameters of the procedure. 
        /// </summary>
        public List<SqlParameter> parameters
        {
            // The live list, not a copy, so changes made through it affect the next execution. It
            // returns null after Dispose.
            get { return this._Parameters; }
        }

        /// <summary>
        /// Instance of <see cref="DataSet"/> containing the source tables for the text base files/data uploaded as part of the
        /// DB upload operation.
        /// </summary>
        public DataSet InputData
        {
            get { return this._InputData; }
            set { this._InputData = value; }
        }

        public Stream InputDataStream
        {
            get { return _InputDataStream; }
            set { _InputDataStream = value; }
        }

        public IDataFileSchema DataStreamSchema
        {
            get { return _DataStreamSchema; }
            set { _DataStreamSchema = value; }
        }

        public bool GenerateTableScript
        {
            get { return _bGenerateTableScript; }
            set { _bGenerateTableScript = value; }
        }

        public string DbConnStrCode
        {
            get { return _DbConnStrCode; }
            set { _DbConnStrCode = value; }
        }

        public int RecordsUploaded
        {
            get { return _RecordsUploaded; }
            set { _RecordsUploaded = value; }
        }

        public QueryType ResultType
        {
            get { return _QueryResultType; }
            set { _QueryResultType = value; }
        }

        /// <summary>
        /// Internal setter, so only DbManager code can assign it.
        /// </summary>
        public object Result
        {
            get { return _Result; }
            internal set { _Result = value; }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes Result when it is disposable, such as a filled DataSet, then drops the
        /// parameter list. Any exception during cleanup is swallowed, and after this the item
        /// cannot be executed or printed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_Result != null && _Result is IDisposable)
                {
                    (_Result as IDisposable).Dispose();
                }

                if (_Parameters != null)
                {
                    _Parameters.Clear();
                    _Parameters = null;
                }
            }
            catch 
            {
            }
        }

        #endregion
    }
}
