/*
 * Resolves SQL Server connection details and runs commands against them for the report engine.
 * ConnectionSetting takes server, database, user and password either directly or from a registry
 * key under COMPONENTDATABASE, where it also decrypts the stored password. It reads a command
 * timeout from the DbCommandTimeOut app setting. Each execute helper opens a fresh connection
 * through CreateSqlConnection, applies that timeout and closes the connection before returning.
 * ReportCategory loads the category list through the sp_CRWorker stored procedure on the
 * application's connection and looks entries up by id, falling back to the Other Reports category.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace MATCH.ReportBuilder.Engine
{
    #region ConnectionSetting
    /// <summary>
    /// Holds connection values fixed at construction; there are no setters, so changing the server
    /// or the credentials means building a new instance.
    /// </summary>
    public class ConnectionSetting
    {
        #region Private Field
        private Application app;
        private string connectionKey;
        private string dbServer;
        private string dbName;
        private string dbUserId;
        private string dbPwd;
        /// <summary>
        /// Filled only from the registry APPLICATIONPATH value; it stays null when the server-based
        /// constructor is used.
        /// </summary>
        private string appPath;
        /// <summary>
        /// set the Connection Time out of SQL command
        /// </summary>
        private int nDbCommandTimeOut=0;
        
        #endregion
        #region Constructor
        /// <summary>
        /// Reads server, database, user, password and application path from the registry key named
        /// by ConnectionKeyName; a null or empty name skips the registry read and leaves those
        /// fields null.
        /// </summary>
        public ConnectionSetting(string ConnectionKeyName, Application App)
        {
            this.connectionKey = ConnectionKeyName;
            this.app = App;
            init();
        }
        /// <summary>
        /// Takes the values as given; the empty key makes init skip both the registry and the
        /// decryption, so Password must already be plain text, while the command timeout is still
        /// read from configuration.
        /// </summary>
        public ConnectionSetting(string Server, string Database,string UserId,string Password, Application App)
        {
            connectionKey = string.Empty;
            this.dbServer = Server;
            this.dbName = Database;
            this.dbUserId = UserId;
            this.dbPwd = Password;
            this.app = App;
            init();
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Application
        /// </summary>
        public Application Application
        {
            get { return this.app; }
        }
        /// <summary>
        /// DBServer
        /// </summary>
        public string DBServer
        {
            get { return this.dbServer; }
        }

        public string DBName
        {
            get { return this.dbName; }
        }
        public string DBUserId
        {
            get { return this.dbUserId; }
        }
        public string ApplicationPath
        {
            get { return this.appPath; }
        }
        /// <summary>
        /// Sql Command TimeOut
        /// </summary>
        public int DbCommandTimeOut
        {
            get { return this.nDbCommandTimeOut; }
        }
        #endregion
        #region private functions
        private void init()
        {
            IRegistry regKey;
            if (!string.IsNullOrEmpty(connectionKey))
            {
                regKey = this.app.Registry.OpenKey(@"COMPONENTDATABASE\" + connectionKey);
                dbServer = regKey.GetValue("SERVERNAME", "");
                dbName = regKey.GetValue("DATABASENAME", "");
                dbUserId = regKey.GetValue("USERID", "");
                dbPwd = regKey.GetValue("PASSWORD", "");
                appPath = regKey.GetValue("APPLICATIONPATH", "");
                // A stored password of exactly 100 characters is decrypted with ELVALIX.Cryptography;
                // any other length, including empty, goes through ZalsaLixDecrypt.
                if (!string.IsNullOrEmpty(dbPwd) && dbPwd.Length == 100)
                {
                    dbPwd = MATCH.ELVALIX.Cryptography.Decrypt(dbPwd);
                }
                else
                {
                    dbPwd = Utility.ZalsaLixDecrypt(dbPwd);
                }
            }
            // A missing or empty DbCommandTimeOut setting leaves the timeout at 0, which
            // SqlCommand treats as no time limit; a value that does not parse also leaves it at 0,
            // e.g. "30" gives 30 seconds and "abc" gives 0.
            if (string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["DbCommandTimeOut"]))
            {
                this.nDbCommandTimeOut = 0;
                return;
            }
            int nVal = 0;
            if (int.TryParse(System.Configuration.ConfigurationManager.AppSettings["DbCommandTimeOut"], out nVal))
            {
                this.nDbCommandTimeOut = nVal;
            }
        }
        #endregion
        #region Public Function
        /// <summary>
        /// Returns an already opened connection built from the stored values, with nulls turned
        /// into empty strings; the caller owns it and must close it, and Open throws a SqlException
        /// if the server cannot be reached or the login fails.
        /// </summary>
        public SqlConnection CreateSqlConnection()
        {   
             // Values are quoted by the builder, so a ';' in a value stays part of that value.
             SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
             csb.ApplicationName = "MATCH.ReportBuilder";
             csb.DataSource = dbServer ?? string.Empty;
             csb.InitialCatalog = dbName ?? string.Empty;
             csb.UserID = dbUserId ?? string.Empty;
             csb.Password = dbPwd ?? string.Empty;
             SqlConnection conn = new SqlConnection(csb.ConnectionString);
            
            conn.Open();
            return conn;
        }
        /// <summary>
        /// Runs the command on its own connection and discards any result; the command's Connection
        /// is replaced, so after the call it refers to a closed connection.
        /// </summary>
        public void ExecuteNonQuery(SqlCommand cmd)
        {
            using (SqlConnection conn = CreateSqlConnection())
            {
                cmd.Connection = conn;
                cmd.CommandTimeout = this.nDbCommandTimeOut;
                cmd.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }
        }
        /// <summary>
        /// Returns the first column of the first row, or null when the command returns no rows, as
        /// SqlCommand.ExecuteScalar does.
        /// </summary>
        public object ExecuteScalar(SqlCommand cmd)
        {
            object v = null;
            using (SqlConnection conn = CreateSqlConnection())
            {
                cmd.Connection = conn;
                cmd.CommandTimeout = this.nDbCommandTimeOut;
                v = cmd.ExecuteScalar();
                conn.Close();
                conn.Dispose();
            }
            return v;
        }
        /// <summary>
        /// Fills a new DataSet with one table per result set; the adapter wraps the caller's
        /// command, so that command's timeout and Connection are changed as a side effect.
        /// </summary>
        public DataSet GetDataSet(SqlCommand cmd)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = CreateSqlConnection())
            {
                cmd.CommandTimeout = this.nDbCommandTimeOut;
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                adp.SelectCommand.Connection = conn;
                adp.Fill(ds);
                adp.Dispose();
                conn.Close();
                conn.Dispose();
            }
            return ds;
        }
        /// <summary>
        /// Same path as GetDataSet, but the rows go into a single DataTable; a command that returns
        /// no rows yields a table with zero rows.
        /// </summary>
        public DataTable GetDataTable(SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = CreateSqlConnection())
            {
                cmd.CommandTimeout = this.nDbCommandTimeOut;
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                adp.SelectCommand.Connection = conn;
                adp.Fill(dt);
                adp.Dispose();
                conn.Close();
                conn.Dispose();
            }
            return dt;
        }
        #endregion
    }
    #endregion

    #region ReportCategory
    /// <summary>
    /// ReportCategory class with enum
    /// </summary>
    public class ReportCategory
    {
            #region Constant Members
        //context:---From [CoreLib].[dbo].[MST_ReportCategory]---
            //(n_CategoryId)   (s_CategoryName)
            //2001				Exchange Reports
            //1007				Sample Reports
            //1006				Other Reports
            //1008				UserBase View

        /// <summary>
        /// Other
        /// </summary>
        public const int OtherReportsId = 1006;
        /// <summary>
        /// Sample
        /// </summary>
        public const int SampleReportId = 1007;
        /// <summary>
        /// User base
        /// </summary>
        public const int UserBaseViewId = 1008;
        #endregion

        #region Private Members
        private int id;
        private string name;
        #endregion
        #region public members
        public int Id
        {
            get { return id; }
        }
        public string Name
        {
            get { return name; }
        }
        #endregion

        /// <summary>
        /// Asks sp_CRWorker for the categories visible to the current user and builds one
        /// ReportCategory per returned row, in row order, so no rows gives an empty array;
        /// n_CategoryId must be non-null and convertible to int, while a null s_CategoryName
        /// becomes an empty name.
        /// </summary>
        internal static ReportCategory[] LoadReportCategories(Engine.Application app)
        {
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_CRWorker");
            // Set here and again inside GetDataTable, both times from the same value.
            cmd.CommandTimeout = app.Connection.DbCommandTimeOut;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_REPORTS_CATEGORIES");
            cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", app.CurrentUser.Id);
            System.Data.DataTable d = app.Connection.GetDataTable(cmd);
            cmd.Dispose();
            cmd = null;
            ReportCategory[] categories = new ReportCategory[d.Rows.Count];
            for (int i = 0; i < d.Rows.Count; i++)
            {
                categories[i] = new ReportCategory(Convert.ToInt32(d.Rows[i]["n_CategoryId"]), d.Rows[i]["s_CategoryName"].ToString());
            }
            return categories;
        }
        /// <summary>
        /// Linear search, so when ids repeat the first match wins; the check before the recursive
        /// call limits it to one level, e.g. id 1500 with no match returns the 1006 entry if one is
        /// loaded, else null.
        /// </summary>
        public static ReportCategory GetReportCategory(ReportCategory[] categories, int categoryId)
        {
            for (int i = 0; i < categories.Length; i++)
            {
                if (categories[i].id == categoryId)
                {
                    return categories[i];
                }
            }
            // An unknown id falls back to the Other Reports category; if that is also absent this
            // returns null.
            if (categoryId == ReportCategory.OtherReportsId)
            {
                return null;
            }
            return GetReportCategory(categories, ReportCategory.OtherReportsId);
        }
        
        #region Constructor
        /// <summary>
        /// Internal, so instances can be created only inside this assembly.
        /// </summary>
        internal ReportCategory(int ReportCategoryId, string ReportCatergoryName)
        {
            id = ReportCategoryId;
            name = ReportCatergoryName;
        }
        #endregion
    }
    #endregion
}
