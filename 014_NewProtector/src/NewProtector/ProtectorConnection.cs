/*
 * Wraps one SqlConnection, built once from settings loaded from the registry key. Every command
 * passes through Prepare, which opens the connection, attaches any current transaction, removes
 * the timeout and translates SQL errors. Most commands go through Run, which afterwards calls
 * AfterCommand to close a non-persistent connection unless a transaction is running.
 * BeginTransaction keeps the connection open until Commit or Rollback, whose AfterCommand then
 * closes it when non-persistent. Readers skip AfterCommand and close through CommandBehavior
 * instead. Clone builds a separate connection on the same key.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace NewProtector
{
    /// <summary>
    /// A connection to the database named by a connection key under
    /// HKLM\SOFTWARE\RENBEMEX\Protector\COMPONENTDATABASE. It opens itself when a command runs.
    /// A persistent connection then stays open until Close, so temporary tables live across
    /// calls; any other closes again after each command. SQL errors come out as DBValidation for
    /// the procedures' own validation errors (number 50000 and up) and as DBException otherwise.
    /// </summary>
    public class ProtectorConnection : IDisposable
    {
        private readonly NewProtectorConnectionSettings settings;
        private readonly bool persistent;
        private readonly bool pooling;
        private readonly ILogger logger;
        private readonly SqlConnection sqlConnection;
        private SqlTransaction transaction;

        public ProtectorConnection(string connectionKey)
            : this(connectionKey, true, true, null)
        {
        }

        public ProtectorConnection(string connectionKey, bool persistent, bool pooling, ILogger logger)
        {
            settings = new NewProtectorConnectionSettings();
            settings.Load(connectionKey);
            this.persistent = persistent;
            this.pooling = pooling;
            this.logger = logger;
            // The settings' connection string must end with a semicolon, since the getter appends
            // Application Name and Pooling straight after it. Pooling is written as True or False.
            sqlConnection = new SqlConnection(ConnectionString);
        }

        public string ConnectionKey
        {
            get { return settings.ConnectionKey; }
        }

        public string ApplicationPath
        {
            get { return settings.ApplicationPath; }
        }

        public string ConnectionString
        {
            get { return settings.ConnectionString + "Application Name=" + System.Windows.Forms.Application.ProductName + ";Pooling=" + pooling + ";"; }
        }

        public string Database
        {
            get { return settings.SqlDatabase; }
        }

        public string DataSource
        {
            get { return settings.SqlServer; }
        }

        /// <summary>The server's id of this connection's session (@@SPID).</summary>
        public int ConnectionId
        {
            // Each read runs a query. The id names this session only while the connection stays
            // open, that is on a persistent connection or inside a transaction.
            get { return Convert.ToInt32(ExecuteScalar("SELECT @@SPID")); }
        }

        public SqlConnection SqlConnection
        {
            get { return sqlConnection; }
        }

        /// <summary>The transaction BeginTransaction started, for bulk copies that join it.</summary>
        internal SqlTransaction Transaction
        {
            get { return transaction; }
        }

        public ProtectorConnection Clone()
        {
            // The clone keeps the flags and logger but gets its own SqlConnection and no
            // transaction, so it is a separate session that cannot see this one's # tables.
            return Clone(persistent, pooling);
        }

        public ProtectorConnection Clone(bool persistent, bool pooling)
        {
            return new ProtectorConnection(ConnectionKey, persistent, pooling, logger);
        }

        public void Open()
        {
            // Calling Open again on an open connection does nothing. Open failures are logged and
            // come out as DBValidation or DBException.
            if (sqlConnection.State != ConnectionState.Open)
            {
                try
                {
                    sqlConnection.Open();
                }
                catch (SqlException ex)
                {
                    throw Translate(ex);
                }
            }
        }

        public void Close()
        {
            sqlConnection.Close();
        }

        public void Dispose()
        {
            sqlConnection.Dispose();
        }

        public void BeginTransaction(string name)
        {
            Open();
            // The connection must be open before a transaction begins. While transaction is set,
            // AfterCommand leaves the connection open.
            transaction = sqlConnection.BeginTransaction(name);
        }

        public void CommitTransaction(string name)
        {
            // BeginTransaction must have run first, or transaction is null and Commit throws.
            transaction.Commit();
            transaction = null;
            AfterCommand();
        }

        public void RollbackTransaction(string name)
        {
            // Rollback works without a transaction too, and afterwards closes a non-persistent
            // connection.
            if (transaction != null)
                transaction.Rollback();
            transaction = null;
            AfterCommand();
        }

        public int ExecuteNonQuery(string sql)
        {
            return Run(TextCommand(sql), c => c.ExecuteNonQuery());
        }

        public int ExecuteNonQuery(StoredProcedure sp)
        {
            return Run(sp.SPCmd, c => c.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql)
        {
            return Run(TextCommand(sql), c => c.ExecuteScalar());
        }

        public object ExecuteScalar(StoredProcedure sp)
        {
            return Run(sp.SPCmd, c => c.ExecuteScalar());
        }

        /// <summary>A reader over the query's results; closing it closes a non-persistent connection.</summary>
        public SqlDataReader ExecuteReader(string sql)
        {
            // A reader must keep the connection open while it reads, so it uses Prepare rather
            // than Run. Inside a transaction or on a persistent connection, closing the reader
            // leaves the connection open.
            CommandBehavior behavior = persistent || transaction != null ? CommandBehavior.Default : CommandBehavior.CloseConnection;
            return Prepare(TextCommand(sql), c => c.ExecuteReader(behavior));
        }

        public DataSet GetDataSet(string sql)
        {
            return Run(TextCommand(sql), Fill);
        }

        public DataSet GetDataSet(StoredProcedure sp)
        {
            return Run(sp.SPCmd, Fill);
        }

        public DataTable GetDataTable(string sql)
        {
            return FirstTable(GetDataSet(sql), null);
        }

        public DataTable GetDataTable(string sql, string tableName)
        {
            return FirstTable(GetDataSet(sql), tableName);
        }

        public DataTable GetDataTable(StoredProcedure sp)
        {
            return FirstTable(GetDataSet(sp), null);
        }

        public DataTable GetDataTable(StoredProcedure sp, string tableName)
        {
            return FirstTable(GetDataSet(sp), tableName);
        }

        private static DataTable FirstTable(DataSet data, string tableName)
        {
            // Only the first result set is kept. No result set gives an empty table, so callers
            // never get null.
            DataTable table = data.Tables.Count > 0 ? data.Tables[0] : new DataTable();
            if (tableName != null)
                table.TableName = tableName;
            return table;
        }

        private static DataSet Fill(SqlCommand command)
        {
            DataSet data = new DataSet();
            // Prepare has already opened the connection, and Fill leaves a connection in the state
            // it found it, so it stays open until AfterCommand.
            new SqlDataAdapter(command).Fill(data);
            return data;
        }

        private static SqlCommand TextCommand(string sql)
        {
            return new SqlCommand(sql) { CommandType = CommandType.Text };
        }

        private T Run<T>(SqlCommand command, Func<SqlCommand, T> run)
        {
            try
            {
                return Prepare(command, run);
            }
            finally
            {
                AfterCommand();
            }
        }

        private T Prepare<T>(SqlCommand command, Func<SqlCommand, T> run)
        {
            Open();
            command.Connection = sqlConnection;
            command.Transaction = transaction;
            // 0 means no timeout: a command waits as long as the server takes.
            command.CommandTimeout = 0;
            try
            {
                return run(command);
            }
            catch (SqlException ex)
            {
                // Only SqlException is translated; any other exception passes through as it is.
                throw Translate(ex);
            }
        }

        private void AfterCommand()
        {
            // For example, with persistent false and no transaction, the connection closes after
            // each command, so a # table created by one command is gone by the next.
            if (!persistent && transaction == null)
                sqlConnection.Close();
        }

        private Exception Translate(SqlException ex)
        {
            if (logger != null)
                logger.Write(ex);
            // Numbers from 50000 up are user-defined RAISERROR messages. Error 50001, for example,
            // becomes DBValidation(50001, ex).
            if (ex.Number >= 50000)
                return new DBValidation(ex.Number, ex);
            return new DBException(ex);
        }
    }
}
