/*
 * Holds one user's session against the reporting database. Connect stores the product and builds
 * the ConnectionSetting, then resets the base-view caches. Login checks the license and
 * credentials, then loads the messenger flag, schema name, global notes, base views and both
 * category lists. The remaining methods send commands, mostly to the sp_CRWorker procedure chosen
 * by its @Ps_Cmd text, and most of them pass currentUser.Id, so the order is Connect, then Login
 * (automatic when parentApplicationId is 1), then the report, rights and menu operations. Several
 * save methods load rows into a session temp table with SqlBulkCopy on the same connection before
 * calling the procedure.
 */
namespace MATCH.ReportBuilder.Engine
{
    using System;
    using Microsoft.Win32;
    using System.Text;
    using System.Data;
    using System.IO;
    using System.Data.SqlClient;
    using System.Collections;
    using System.Collections.Generic;
    using MATCH.Logger;
    using Microsoft.VisualBasic;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Keeps connection, login state and caches per instance, so each instance serves one connected
    /// user at a time.
    /// </summary>
    public class Application
    {
        #region private members

        /// <summary>
        /// When true, Login decrypts the stored password and compares it with the given one instead
        /// of sending an encrypted password to DO_LOGIN.
        /// </summary>
        private bool authicateUsingZalsaLix;
        /// <summary>
        /// Set by afterConnectInit and cleared by Logout; Exit only logs out while it is true.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Built by Login from the PRELOGIN_INIT row; stays null until a Login call reads that row.
        /// </summary>
        private Manager manager;
        /// <summary>
        /// Values 1, 2 and 3 select host-driven login paths in Login that skip license and password
        /// checks. Value 1 also enables messenger behaviour: auto-login on connect, temp-table
        /// cleanup, subscriptions and the messenger filter in GetReports.
        /// </summary>
        private int parentApplicationId;
        /// <summary>
        /// Chooses how Login encrypts the password for product 0 and Protector: 0 uses ELVALIX, 1
        /// to 4 pick a ZalsaLix algorithm, and 11 uses an MD5 challenge.
        /// </summary>
        private int mDSWebAuthenticationMode;
        /// <summary>
        /// Keyed by base view name; created empty on each connect and filled by LoadBaseViews.
        /// </summary>
        private Dictionary<string, BaseView> baseViews;
        /// <summary>
        /// Holds the same BaseView objects as baseViews for the names the user owns, so both maps
        /// share instances.
        /// </summary>
        private Dictionary<string, BaseView> userBaseViews;
        private BaseViewCategory[] baseViewCategories;
        private ReportCategory[] reportCategories;
        private User currentUser;
        private IRegistry registry;
        private ConnectionSetting connection;
        private Products product;
        /// <summary>
        /// Set once by the constructor to a daily FileLogger or a NullLogger, so it is never null
        /// after construction.
        /// </summary>
        private ILogger logger = null;
        private bool isMessengerIntegrated;
        private int liceseValidityDays;
        /// <summary>
        /// Passed to the Cash password encryption; Streamlined mode lets a Cash login go ahead with
        /// no stored password key.
        /// </summary>
        private MATCH.CASH.Cryptography.CashComaptibilityMode cashComaptibilityMode;
        /// <summary>
        /// Reset to "dbo" on every Login and replaced when POSTLOGIN_INIT returns a second table.
        /// </summary>
        private string schemaName; 
        /// <summary>
        /// Starts true and is only changed through its property; nothing in this class reads it.
        /// </summary>
        private bool allowUserToCreateReports = true;
        /// <summary>
        /// Every Report made by OpenReport or NewReport is added here so Logout can close it.
        /// </summary>
        private ArrayList rpts;
        /// <summary>
        /// Loaded by Login from the third POSTLOGIN_INIT table and replaced by saveHeadFoot; they
        /// keep their old values when that table is absent.
        /// </summary>
        private string headNote, footNote;

        #endregion private members

        #region properties

        /// <summary>
        /// Null until Connect runs, and empty until Login or LoadBaseViews fills it.
        /// </summary>
        public Dictionary<string, BaseView> BaseViews
        {
            get
            {
                return this.baseViews;
            }
        }

        /// <summary>
        /// Read through this property by DeleteReport, so removals there change the same dictionary
        /// callers see.
        /// </summary>
        public Dictionary<string, BaseView> UserBaseViews
        {
            get
            {
                return this.userBaseViews;
            }
        }

        public ILogger Logger
        {
            get 
            { 
                return logger; 
            }
        }

        public MATCH.CASH.Cryptography.CashComaptibilityMode CashComaptibilityMode
        {
            get 
            {
                return cashComaptibilityMode; 
            }
            set 
            {
                cashComaptibilityMode = value; 
            }
        }

        /// <summary>
        /// Must be set before Login to have any effect, since only the non-host login path reads
        /// it.
        /// </summary>
        public bool AuthenticateUsingZalsaLix
        {
            get { return authicateUsingZalsaLix; }
            set { authicateUsingZalsaLix = value; }
        }

        /// <summary>
        /// Read only by Login, and only for product 0, when no auto-login password is given and
        /// ZalsaLix authentication is off.
        /// </summary>
        public int MDSWebAuthenticationMode
        {
            get { return mDSWebAuthenticationMode; }
            set { mDSWebAuthenticationMode = value; }
        }

        /// <summary>
        /// Null before Login and after Logout, so any method that reads CurrentUser.Id needs a
        /// completed Login.
        /// </summary>
        public User CurrentUser
        {
            get { return currentUser; }
        }

        public IRegistry Registry
        {
            get
            {
                return registry;
            }
        }

        public Products Product
        {
            get { return product; }
        }

        public Manager Manager
        {
            get { return manager; }
        }

        public BaseViewCategory[] BaseViewCategories
        {
            get { return baseViewCategories; }
        }

        public ReportCategory[] ReportCategories
        {
            get { return reportCategories; }
        }

        public ConnectionSetting Connection
        {
            get { return connection; }
        }

        public int ParentApplicationId
        {
            get { return parentApplicationId; }
        }

        public bool IsMessengerIntegrated
        {
            get { return isMessengerIntegrated; }
        }

        /// <summary>
        /// Whole days from the database date to the license expiry, rounded up; set only on the
        /// licensed login path.
        /// </summary>
        public int LicenseValidityDays
        {
            get { return liceseValidityDays; }
        }

        /// <summary>
        /// Set by Login from POSTLOGIN_INIT, or "dbo" when no schema row comes back.
        /// </summary>
        public string SchemaName
        {
            get { return schemaName; }
        }

        /// <summary>
        /// Global head note loaded at login or set by saveHeadFoot.
        /// </summary>
        public string HeadNote
        {
            get { return headNote; }
        }

        public string FootNote
        {
            get { return footNote; }
        }

        public bool AllowUserToCreateReports
        {
            get 
            { 
                return allowUserToCreateReports; 
            }
            set
            {
                allowUserToCreateReports = value;
            }
        }

        #endregion properties

        #region constructors
        /// <summary>
        /// Uses the Windows registry, so logging goes to a daily file.
        /// </summary>
        public Application (int ParentApplicationId) : this(ParentApplicationId, new MATCH.ReportBuilder.Win.Registry())
        {
        }

        /// <summary>
        /// Parent id 0 takes the full license-and-password path in Login.
        /// </summary>
        public Application () : this(0, new MATCH.ReportBuilder.Win.Registry())
        {

        }

        /// <summary>
        /// Sets the session defaults: no ZalsaLix authentication, Regular Cash mode and an empty
        /// report list. Nothing touches the database until Connect.
        /// </summary>
        public Application(int ParentApplicationId, IRegistry PlatformRegistry)
        {
            parentApplicationId = ParentApplicationId;
            authicateUsingZalsaLix = false;
            registry = PlatformRegistry;
            rpts = new ArrayList();
            cashComaptibilityMode = MATCH.CASH.Cryptography.CashComaptibilityMode.Regular;

            // Only the Windows registry gets file logging; any other IRegistry gets a logger that
            // discards output.
            if (PlatformRegistry is MATCH.ReportBuilder.Win.Registry)
            {
                // The ddMMyyyy stamp gives one log file name per calendar day, so instances built
                // on the same day share a name.
                string logName = string.Format("MATCHReportBuilder_{0}.log", DateTime.Now.ToString("ddMMyyyy"));
                logger = new FileLogger(logName);
            }
            else
                logger = new NullLogger();
        }

        #endregion

        #region public members

        /// <summary>
        /// Lists the configured connection keys whose BaseProduct value equals the product's enum
        /// number. It needs no connection or login.
        /// </summary>
        public List<string> GetConnectionKeys(Products Product)
        {
            List<string> keys = new List<string> ();
            // The list is one comma-separated registry value; a missing value gives an empty
            // string and so an empty result.
            string DatabaseConnections = registry.GetValue("COMPONENTDATABASE@DATABASECONNECTIONS", "");
            // RemoveEmptyEntries drops blanks from stray commas, so "A,,B" yields the keys A and
            // B.
            string[] _con = DatabaseConnections.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (_con.Length > 0)
            {
                // A key with no BaseProduct value reads as 0, so it matches only a product whose
                // enum value is 0.
                foreach (string ConnKey in _con)
                    if (registry.GetValue("COMPONENTDATABASE\\" + ConnKey + "@BaseProduct", 0) == (int)Product)
                        keys.Add(ConnKey);
            }

            return keys;
        }

        /// <summary>
        /// Resolves server and credentials from a named registry connection, then runs the common
        /// post-connect steps.
        /// </summary>
        public void Connect(string ConnectionKeyName, Products Product)
        {
            product = Product;
            this.connection = new ConnectionSetting(ConnectionKeyName, this);

            afterConnectInit();

        }

        /// <summary>
        /// Same as the key-based Connect, but with server, database and credentials given directly.
        /// </summary>
        public void Connect(string Server, string Database, string UserId, string Password, Products Product)
        {
            product = Product;
            this.connection = new ConnectionSetting(Server, Database, UserId, Password, this);

            afterConnectInit();
        }

        /// <summary>
        /// Replaces both base-view dictionaries, so any views cached from an earlier connection are
        /// dropped.
        /// </summary>
        private void afterConnectInit()
        {
            this.isConnected = true;
            this.baseViews = new Dictionary<string, BaseView>();
            this.userBaseViews = new Dictionary<string, BaseView>();

            // With parent id 1, Login takes the host branch, which sets the built-in SA user, so
            // null code and password are enough. Stale messenger temp tables are then dropped for
            // that user.
            if (this.parentApplicationId == 1)
            {
                this.Login(null, null);
                this.dropMessengerTmpTables();
            }
        }

        /// <summary>
        /// The report is tracked in rpts until Logout closes it.
        /// </summary>
        public Report OpenReport(int ReportId)
        {
            Report rpt = new Report(ReportId, this);
            rpts.Add(rpt);
            return rpt;
        }

        /// <summary>
        /// Runs DELETE_REPORT on its own connection and, for a UserBaseView report, removes that
        /// view from both caches by name.
        /// </summary>
        public void DeleteReport(ReportInfo rptInfo)
        {
            using (SqlConnection Conn = Connection.CreateSqlConnection())
            {
                try
                {
                    SqlCommand Cmd = new SqlCommand("sp_CRWorker", Conn);
                    Cmd.CommandTimeout = connection.DbCommandTimeOut;
                    Cmd.CommandType = CommandType.StoredProcedure;
                    Cmd.Parameters.AddWithValue("@Ps_Cmd", "DELETE_REPORT");
                    Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", CurrentUser.Id);
                    Cmd.Parameters.AddWithValue("@Pn_ReportId", rptInfo.Id);
                    Cmd.CommandType = CommandType.StoredProcedure;
                    Cmd.ExecuteNonQuery();
                    Cmd.Dispose();

                    // Removes the view from the caches only after the procedure succeeds, so a
                    // failed delete leaves them unchanged.
                    if (rptInfo.ReportType == ReportTypes.UserBaseView && baseViews.ContainsKey(rptInfo.Name))
                        baseViews.Remove(rptInfo.Name);

                    if (rptInfo.ReportType == ReportTypes.UserBaseView && UserBaseViews.ContainsKey(rptInfo.Name))
                        UserBaseViews.Remove(rptInfo.Name);
                }
                catch (SqlException ex)
                {
                    // Errors raised with a message text have number 50000 or above; state 30 marks
                    // a rule rejection and becomes a ValidationException, while every other SQL
                    // error is rethrown.
                    if (ex.Number >= 50000 && ex.State == 30)
                        throw new ValidationException(ex.Message, "DeleteReport");
                    else
                        throw ex;
                }
                finally
                {
                    Conn.Close();
                }
            }
        }

        /// <summary>
        /// Safe to call whether or not Connect ran, because it checks isConnected first.
        /// </summary>
        public void Exit()
        {
            if (this.isConnected)
                this.Logout();
        }

        /// <summary>
        /// Rebuilds both caches from two sp_CRWorker calls on one reused command. It needs a
        /// logged-in user and the dictionaries created by Connect.
        /// </summary>
        public void LoadBaseViews()
        {
            baseViews.Clear();

            SqlCommand cmd = new SqlCommand("sp_CRWorker");
            cmd.CommandTimeout = connection.DbCommandTimeOut;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_ALL_BASEVIEW_NAMES");
            cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
            DataTable Tbl = Connection.GetDataTable(cmd);
            // Dictionary.Add throws on a repeated BaseViewName, so the procedure must return each
            // name only once.
            foreach (DataRow Row in Tbl.Rows)
                baseViews.Add(Row["BaseViewName"].ToString(), new BaseView(Row["BaseViewName"].ToString(), Row["Type"].ToString(), this));

            Tbl.Dispose();

            cmd.Parameters.Clear();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_USER_BASEVIEW_NAME");
            cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
            // The same command is reused with its parameters cleared, so only the @Ps_Cmd value
            // changes between the two calls.
            Tbl = Connection.GetDataTable(cmd);
            userBaseViews.Clear();
            string ViewName;
            foreach (DataRow Row in Tbl.Rows)
            {
                ViewName = Row["BaseViewName"].ToString();
                // Looks up the object loaded by the first query, so every user view name must also
                // appear in the full list or a KeyNotFoundException is thrown.
                userBaseViews.Add(ViewName, baseViews[ViewName]);
            }

            Tbl.Dispose();
            cmd.Dispose();
            cmd = null;
        }

        private void updateReportCategory(int ReportCategoryId, int ReportId)
        {
            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@Ps_Cmd", "UPDATE_REPORTCATEGORY");
            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
            Cmd.Parameters.AddWithValue("@Pn_CategoryId", ReportCategoryId);
            Cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);
            connection.ExecuteNonQuery(Cmd);

            Cmd.Dispose();
            Cmd = null;
        }

        private void updateReportOwner(int NewOwnerId, int ReportId)
        {
            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@Ps_Cmd", "UPDATE_OWNER");
            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
            Cmd.Parameters.AddWithValue("@Pn_UserId", NewOwnerId);
            Cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);
            connection.ExecuteNonQuery(Cmd);

            Cmd.Dispose();
            Cmd = null;
        }

        /// <summary>
        /// Sends only the values that changed, as two separate procedure calls. If the category
        /// update throws, the owner change already made stays in place.
        /// </summary>
        public void UpdateReportProperties(ReportInfo rptInfo, int NewOwnerId, int NewCategoryId)
        {
            if (rptInfo.Owner.Id != NewOwnerId)
                updateReportOwner(NewOwnerId, rptInfo.Id);

            if (rptInfo.ReportCategory.Id != NewCategoryId)
                updateReportCategory(NewCategoryId, rptInfo.Id);
        }

        /// <summary>
        /// Stores the report's messenger flag and, when it is enabled, its filter-to-column
        /// mapping. Nothing is sent when the flag is unchanged and no mapping row was modified.
        /// </summary>
        public void SaveMessengerSetting(ReportInfo RptInfo, bool AllowInMessenger, DataTable dtMessengerFilterMappingTable)
        {
            // dataTableModfied counts only rows in Modified state, so a table holding only added
            // rows counts as unchanged here.
            if (RptInfo.AllowInMessenger == AllowInMessenger && !dataTableModfied(dtMessengerFilterMappingTable))
                return;

            using (SqlConnection Conn = Connection.CreateSqlConnection())
            {
                SqlCommand Cmd = new SqlCommand("", Conn);
                Cmd.CommandTimeout = connection.DbCommandTimeOut;

                // The temp table lives in this connection's session, so it must be created and
                // filled on Conn before sp_CRWorker runs on the same connection.
                if (AllowInMessenger)
                {
                    Cmd.CommandType = CommandType.Text;
                    Cmd.CommandText = "IF OBJECT_ID('tempdb..#tmp_MessengerFilterMappingTable','U') IS NOT NULL DROP TABLE #tmp_MessengerFilterMappingTable " +
                            "CREATE TABLE #tmp_MessengerFilterMappingTable(n_TypeId numeric(10,0),s_TypeId varchar(1),s_FilterName varchar(255),s_ColumnCaption varchar(255))";
                    Cmd.ExecuteNonQuery();

                    // With no column mappings, SqlBulkCopy matches columns by position, so the
                    // DataTable's first four columns must follow the temp table's order.
                    SqlBulkCopy bulkCopy = new SqlBulkCopy(Conn);
                    bulkCopy.DestinationTableName = "#tmp_MessengerFilterMappingTable"; 
                    // When no row was modified, the temp table is left empty, but it still exists
                    // for the procedure to read.
                    if (dataTableModfied(dtMessengerFilterMappingTable))
                        bulkCopy.WriteToServer(dtMessengerFilterMappingTable); 
                    bulkCopy.Close();
                }

                // Only the procedure call is inside the try, so SQL errors from creating or
                // filling the temp table are not turned into ValidationException.
                try
                {
                    Cmd.CommandType = CommandType.StoredProcedure;
                    Cmd.CommandText = "sp_CRWorker";
                    Cmd.Parameters.Clear();
                    Cmd.Parameters.AddWithValue("@Ps_Cmd", "UPDATE_ALLOWINMESSENGER");
                    Cmd.Parameters.AddWithValue("@Pn_ReportId", RptInfo.Id);
                    Cmd.Parameters.AddWithValue("@Pn_AllowInMessenger", AllowInMessenger ? 1 : 0);
                    Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
                    Cmd.ExecuteNonQuery();
                    Cmd.Dispose();
                    Conn.Close();
                }
                catch (SqlException ex)
                {
                    Conn.Close();
                    if (ex.Number >= 50000 && ex.State == 30)
                        throw new ValidationException(ex.Message, "AllowInMessenger");
                    else
                        throw ex;
                }
        
            }
        }

        /// <summary>
        /// Returns every table GET_REPORT_RIGHTS produces for the report; the number and shape of
        /// the tables come from the procedure.
        /// </summary>
        public DataSet GetReportRights(int ReportId)
        {
            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_REPORT_RIGHTS");
            Cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);
            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
            DataSet dsRptRights = connection.GetDataSet(Cmd);
            Cmd.Dispose();
            Cmd = null;

            return dsRptRights;
        }

        /// <summary>
        /// The new report is tracked for Logout like opened ones; CategoryId is passed to the
        /// Report unchanged.
        /// </summary>
        public Report NewReport(string Caption, ReportTypes Type, int CategoryId)
        {
            Report rpt = new Report(Caption, Type, this, CategoryId);
            rpts.Add(rpt);
            return rpt;
        }

        /// <summary>
        /// Returns true when at least one row is in Modified state; null gives false.
        /// </summary>
        private bool dataTableModfied(DataTable Table)
        {
            if (Table == null)
                return false;
            // Uses the table's shared DefaultView, so the filter is temporarily changed on any
            // view bound to this table.
            Table.DefaultView.RowStateFilter = DataViewRowState.ModifiedCurrent;
            bool Modified = Table.DefaultView.Count > 0;
            // Puts back CurrentRows, the DataView default, whatever filter was set before the
            // call.
            Table.DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
            return Modified;
        }

        /// <summary>
        /// Writes user and group rights for a report in one call: rows from both tables go into one
        /// temp table, then SAVE_REPORT_RIGHTS reads it on the same connection.
        /// </summary>
        public void SaveReportRights(DataTable dtUserreportRights, DataTable dtGroupReportRights, int ReportId)
        {
            if (!dataTableModfied(dtUserreportRights) && !dataTableModfied(dtGroupReportRights))
                return;

            using (SqlConnection Conn = Connection.CreateSqlConnection())
            {
                SqlCommand Cmd = new SqlCommand("", Conn);
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                // The temp table is dropped first if it exists, so a connection returned by the
                // pool never keeps rows from an earlier call.
                Cmd.CommandText = "IF OBJECT_ID('tempdb..#tmp_ReportRights','U') IS NOT NULL DROP TABLE #tmp_ReportRights " +
                        "CREATE TABLE #tmp_ReportRights(EntityId numeric(12,0),EntityCode varchar(20),EntityName varchar(50),n_AllowView bit,n_AllowModify bit,n_AllowDelete bit,EntityType char(1))";
                Cmd.CommandType = CommandType.Text;
                Cmd.ExecuteNonQuery();

                // Columns are matched by position, so both DataTables must list EntityId through
                // EntityType in the temp table's order, with EntityType telling user rows from
                // group rows.
                SqlBulkCopy bulkCopy = new SqlBulkCopy(Conn);
                bulkCopy.DestinationTableName = "#tmp_ReportRights";

                // Each table is copied only when it has modified rows. If just one side changed,
                // only that side's rows reach the procedure.
                if (dataTableModfied(dtUserreportRights))
                    bulkCopy.WriteToServer(dtUserreportRights);

                if (dataTableModfied(dtGroupReportRights))
                    bulkCopy.WriteToServer(dtGroupReportRights);

                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.CommandText = "sp_CRWorker";
                Cmd.Parameters.Clear();
                Cmd.Parameters.AddWithValue("@Ps_Cmd", "SAVE_REPORT_RIGHTS");
                Cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);
                Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
                Cmd.ExecuteNonQuery();
                Cmd.Dispose();
                Cmd = null;
                Conn.Close();
            }
        }

        /// <summary>
        /// Replaces the menu rights of one user or group with the rows in dtMenuRights. The table
        /// is always sent, with no check for changes.
        /// </summary>
        public void SaveMenuRights(DataTable dtMenuRights, string EntityCode, EntityTypeEnum EntityType)
        {
            using (SqlConnection Conn = this.connection.CreateSqlConnection())
            {
                SqlCommand Cmd = new SqlCommand("", Conn);
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                Cmd.CommandText = "IF OBJECT_ID('tempdb..#tmp_MenuRights','U') IS NOT NULL DROP TABLE #tmp_MenuRights " +
                        "CREATE TABLE #tmp_MenuRights(n_ObjectId numeric(10,0),s_ObjectType varchar(3))";
                Cmd.CommandType = CommandType.Text;
                Cmd.ExecuteNonQuery();

                SqlBulkCopy bulkCopy = new SqlBulkCopy(Conn);
                // Mapping by name lets dtMenuRights hold extra columns, but it must contain
                // n_ObjectId and s_ObjectType.
                bulkCopy.ColumnMappings.Add("n_ObjectId", "n_ObjectId");
                bulkCopy.ColumnMappings.Add("s_ObjectType", "s_ObjectType");
                bulkCopy.DestinationTableName = "#tmp_MenuRights";
                bulkCopy.WriteToServer(dtMenuRights);

                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.CommandText = "sp_CRWorker";
                Cmd.Parameters.Clear();
                Cmd.Parameters.AddWithValue("@Ps_Cmd", "SAVE_MENU_RIGHTS_TABLE");
                Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
                Cmd.Parameters.AddWithValue("@Ps_EntityCode", EntityCode);
                // Casting to char sends the enum's numeric value as a single character, so
                // EntityTypeEnum values stand for character codes.
                Cmd.Parameters.AddWithValue("@Ps_EntityType", (char)EntityType);
                Cmd.ExecuteNonQuery();
                Cmd.Dispose();
                Cmd = null;
                bulkCopy.Close();
                bulkCopy = null;
                Conn.Close();
            }
        }

        /// <summary>
        /// Returns the first result table of sp_CRGetHelpDataSource for the user's exchange list.
        /// </summary>
        public DataTable GetExchangeList(int UserNo)
        {
            DataTable exListTable = new DataTable();
            DataSet exListSet = new DataSet();
            try
            {
                using (SqlConnection Conn = this.connection.CreateSqlConnection())
                {
                    SqlCommand Cmd = new SqlCommand("", Conn);
                    Cmd.CommandTimeout = connection.DbCommandTimeOut;
                    // The procedure call is sent as text, with the user number bound as @UserNo
                    // and the column caption fixed.
                    Cmd.CommandText = "exec sp_CRGetHelpDataSource @Ps_ColumnCaption='USERWISEREPORTWISEEXCHANGE',@Pn_UserNo=@UserNo";
                    Cmd.Parameters.AddWithValue("@UserNo", UserNo);
                    Cmd.CommandType = CommandType.Text;
                    SqlDataAdapter adpt = new SqlDataAdapter(Cmd);
                    adpt.SelectCommand.Connection = Conn;
                    adpt.Fill(exListSet);
                    exListTable = exListSet.Tables[0];
                    adpt.Dispose();
                    Conn.Close();
                    Conn.Dispose();
                }
            }
            catch (Exception)
            {
                // Any failure, including a connection error, is reported with this one message and
                // the original exception is discarded.
                throw new Exception("Exchange View Not Exists In Current Database.");
            }
            return exListTable;
        }

        /// <summary>
        /// Returns n_UserNo as text, or "0" when no user has that code or the value is NULL.
        /// </summary>
        public string GetUserNo(string s_UserID)
        {
            string userNo = "0";
            DataTable exNoTable = new DataTable();
            DataSet exNoSet = new DataSet();
            using (SqlConnection Conn = this.connection.CreateSqlConnection())
            {
                SqlCommand Cmd = new SqlCommand("", Conn);
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                Cmd.CommandText = "Select n_UserNo from tb_User where s_Code = @UserCode";
                // A null code is sent as an empty string, which finds a user only if one has an
                // empty code.
                Cmd.Parameters.AddWithValue("@UserCode", s_UserID ?? string.Empty);
                Cmd.CommandType = CommandType.Text;
                object result = Cmd.ExecuteScalar();
                if (result != null && result != DBNull.Value)
                    userNo = result.ToString();
                Conn.Close();
                Conn.Dispose();
            }
            return userNo;
        }

        /// <summary>
        /// Adds one exchange to a user's rights for the menu entry whose number is ReportId.
        /// Callers send index 1 for the first exchange so the earlier rows are deleted before
        /// inserting, and any other index to append.
        /// </summary>
        public void SaveExchangewiseMenuRights(int ReportId, int ExNo, int UserNo, int index)
        {
            using (SqlConnection Conn = this.connection.CreateSqlConnection())
            {
                SqlCommand Cmd = new SqlCommand("", Conn);
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                // The delete and insert go in one batch, so with index 1 the old rows are cleared
                // only when this command runs.
                if (index == 1)
                {
                    Cmd.CommandText = "Delete tb_MenuRightsUserExchangeWise where n_MenuNo = @MenuNo AND n_UserNo = @UserNo "
                    + "  Insert into tb_MenuRightsUserExchangeWise (n_MenuNo,n_ExNo,n_UserNo,d_ChangeDateTime , s_ProductType) "
                    + "SELECT      @MenuNo, @ExNo , @UserNo , GETDATE(), 'M' ";
                }
                else
                {
                    Cmd.CommandText = "Insert into tb_MenuRightsUserExchangeWise (n_MenuNo,n_ExNo,n_UserNo,d_ChangeDateTime , s_ProductType) "
                    + "SELECT      @MenuNo, @ExNo , @UserNo , GETDATE(), 'M' ";
                }
                Cmd.Parameters.AddWithValue("@MenuNo", ReportId);
                Cmd.Parameters.AddWithValue("@ExNo", ExNo);
                Cmd.Parameters.AddWithValue("@UserNo", UserNo);
                Cmd.CommandType = CommandType.Text;

                Cmd.ExecuteNonQuery();
                Cmd.Dispose();
                Cmd = null;
                Conn.Close();
            }
        }

        /// <summary>
        /// Reads one system parameter's value by number and returns it as text.
        /// </summary>
        public string GetSystemParamValue(int nSystemParamNo)
        {
            object value = "";
            using (SqlConnection Conn = this.connection.CreateSqlConnection())
            {
                SqlCommand Cmd = new SqlCommand("", Conn);
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                Cmd.CommandText = "Select s_SysParamValue from tb_SystemParam where n_SysParamNo = @SysParamNo";
                Cmd.Parameters.AddWithValue("@SysParamNo", nSystemParamNo);
                Cmd.CommandType = CommandType.Text;

                // ExecuteScalar returns the first column of the first row; a NULL value becomes an
                // empty string through ToString.
                value = Cmd.ExecuteScalar();

                Cmd.Dispose();
                Cmd = null;
                Conn.Close();
            }
            return value.ToString();
        }

        /// <summary>
        /// Returns the n_ExNo and n_MenuNo rows stored by SaveExchangewiseMenuRights for this menu
        /// entry and user.
        /// </summary>
        public DataTable ReadExchangewiseMenuRights(int ReportId, int UserNo)
        {
            DataTable exListTable = new DataTable();
            DataSet exListSet = new DataSet();
            using (SqlConnection Conn = this.connection.CreateSqlConnection())
            {
                SqlCommand Cmd = new SqlCommand("", Conn);
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                Cmd.CommandText = "Select n_ExNo,n_MenuNo from tb_MenuRightsUserExchangeWise where n_MenuNo = @MenuNo and n_UserNo = @UserNo ";
                Cmd.Parameters.AddWithValue("@MenuNo", ReportId);
                Cmd.Parameters.AddWithValue("@UserNo", UserNo);
                Cmd.CommandType = CommandType.Text;
                SqlDataAdapter adpt = new SqlDataAdapter(Cmd);
                adpt.SelectCommand.Connection = Conn;
                adpt.Fill(exListSet);
                exListTable = exListSet.Tables[0];
                adpt.Dispose();
                Conn.Close();
                Conn.Dispose();
            }
            return exListTable;
        }

        /// <summary>
        /// Renames a report after checking the caption rules and name uniqueness. Only after the
        /// database accepts it is the local ReportInfo caption changed.
        /// </summary>
        public void RenameReport(ReportInfo RptInfo, string ReportCaption)
        {
            try
            {
                // Throws for a caption the report type does not allow, before any database call.
                Report.IsValidReportCaption(ReportCaption, RptInfo.ReportType);

                // This check and the rename are separate calls, so the procedure may still reject
                // a name and raise the state-30 error handled below.
                if (this.ReportExists(ReportCaption))
                    throw new ValidationException("A report with same name already exists please use different report name.", "Caption");

                SqlCommand Cmd = new SqlCommand("sp_CRWorker");
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.Parameters.AddWithValue("@Ps_Cmd", "RENAME_REPORT");
                Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
                Cmd.Parameters.AddWithValue("@Pn_ReportId", RptInfo.Id);
                Cmd.Parameters.AddWithValue("@Ps_ReportName", ReportCaption);
                Cmd.CommandType = CommandType.StoredProcedure;
                connection.ExecuteNonQuery(Cmd);
                Cmd.Dispose();
                Cmd = null;

                RptInfo.caption = ReportCaption;
            }
            catch (SqlException ex)
            {
                // State-30 user errors become ValidationException; the ValidationException thrown
                // above is not a SqlException and passes through unchanged.
                if (ex.Number >= 50000 && ex.State == 30)
                    throw new ValidationException(ex.Message, "RenameReport");
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Auto-login overload: the encrypted password and key are given in place of a plain
        /// password.
        /// </summary>
        public bool Login(string userCode, string encryptedPassword, string encrytedPasswordKey)
        {
            return Login(-1, null, userCode, string.Empty, BaseProductUserTypes.User, encryptedPassword, encrytedPasswordKey);
        }

        /// <summary>
        /// Plain code-and-password login as an ordinary user, with no id or name supplied.
        /// </summary>
        public bool Login(string UserCode, string Password)
        {
            return Login(-1, null, UserCode, Password, BaseProductUserTypes.User, string.Empty, string.Empty);
        }

        /// <summary>
        /// Id and name are used only on the host paths for parent ids 2 and 3; the full path takes
        /// them from DO_LOGIN.
        /// </summary>
        public bool Login(int UserId, string UserName, string UserCode, string Password)
        {
            return this.Login(UserId, UserName, UserCode, Password, BaseProductUserTypes.User, string.Empty, string.Empty);
        }

        public bool Login(int userId, string userName, string userCode, string password, 
            BaseProductUserTypes userType)
        {
            return Login(userId, userName, userCode, password, userType, string.Empty, string.Empty);
        }

        /// <summary>
        /// Core login. Host parents 1, 2 and 3 read manager data and trust the given user. Other
        /// parents check the license file, encrypt or verify the password and call DO_LOGIN. Every
        /// path then runs POSTLOGIN_INIT and loads base views and categories.
        /// </summary>
        public bool Login(int UserId, string UserName, string UserCode, string Password, 
            BaseProductUserTypes userType, string autoLoginEncPwd, string autoLoginPwdKey)
        {
            SqlConnection Conn;
            SqlCommand SqlCmd;
            SqlDataReader Rdr;
            string challenge, messageText, DBEncrytedPassword, DBEncryptedPasswordKey;

            try
            {
                Conn = connection.CreateSqlConnection();
                SqlCmd = new SqlCommand("sp_CRWorker", Conn);
                SqlCmd.CommandTimeout = connection.DbCommandTimeOut;

                // For host apps the caller has already authenticated the user, so no password is
                // checked here.
                if (this.parentApplicationId == 1 || parentApplicationId == 2 || parentApplicationId == 3)
                {
                    SqlCmd.CommandType = CommandType.StoredProcedure;
                    SqlCmd.Parameters.Clear();
                    SqlCmd.Parameters.AddWithValue("@Ps_Cmd", "PRELOGIN_INIT");
                    SqlCmd.Parameters.AddWithValue("@Ps_UserCode", UserCode);
                    SqlCmd.Parameters.AddWithValue("@Pn_Product", (int)product);
                    SqlCmd.Parameters.AddWithValue("@Pn_CurrentUserNo", 0);
                    Rdr = SqlCmd.ExecuteReader();

                    // PRELOGIN_INIT must return at least one row; its columns 0 to 5 are read as
                    // strings to build the Manager.
                    if (Rdr.Read())
                    {
                        // For Protector the first two Manager arguments are left empty and only
                        // columns 2 to 5 are used.
                        if (product == Products.Protector)
                            manager = new Manager(string.Empty, string.Empty, Rdr.GetString(2).Trim(), Rdr.GetString(3).Trim(), Rdr.GetString(4).Trim(), Rdr.GetString(5).Trim());
                        else
                            manager = new Manager(Rdr.GetString(0).Trim(), Rdr.GetString(1).Trim(), Rdr.GetString(2).Trim(), Rdr.GetString(3).Trim(), Rdr.GetString(4).Trim(), Rdr.GetString(5).Trim());
                    }
                    else
                    {
                        Rdr.Close();
                        throw new Exception("Unable to read manager detail.");
                    }

                    Rdr.Close();

                    // Parent 1 always acts as the built-in SA user; parents 2 and 3 use the
                    // caller's id, except that the code "sa" in any case is forced to id 0.
                    if (parentApplicationId == 1)
                        currentUser = User.SAUser;
                    else if (parentApplicationId == 2 || parentApplicationId == 3)
                    {
                        UserId = String.Compare(UserCode.Trim(), "sa", true) == 0 ? 0 : UserId;
                        currentUser = new User(UserId, UserCode, UserName, userType);
                    }
                }
                else
                {
                    DBEncrytedPassword = string.Empty;
                    DBEncryptedPasswordKey = string.Empty;
                    challenge = string.Empty;
                    messageText = string.Empty;

                    // Only product 0, Cash, Protector and INT can log in on this path; any other
                    // product gets the "not supported" exception.
                    if (product == Products.Cash || (int)product == 0 || product == Products.Protector || product == Products.INT)
                    {
                        FTLicensing.FTLicense.LICInfoStruct licStruct = new FTLicensing.FTLicense.LICInfoStruct();
                        string licDir = string.Empty;
                        int prdtNo = 0;

                        // Cash keeps its license bitmap under Bmp, the others under License, both
                        // relative to the connection's ApplicationPath.
                        if ((int)product == 0 || product == Products.INT || product == Products.Protector)
                            licDir = connection.ApplicationPath + "License\\";
                        else if (product == Products.Cash)
                            licDir = connection.ApplicationPath + "Bmp\\";

                        if (!File.Exists(licDir + "FT_LicInfo_1.bmp"))
                            throw new LoginException("License file not found. Please contact System Administrator.");

                        FTLicensing.FTLicense licMngr = new FTLicensing.FTLicense(licDir + "FT_LicInfo_1.bmp");

                        licStruct = licMngr.GetlicInfoStruct;
                        
                        // Each product expects its own product number in the license file;
                        // products 0 and INT share the same number.
                        if ((int)product == 0 || product == Products.INT)
                            prdtNo = 2;
                        else if (product == Products.Cash)
                            prdtNo = 3;
                        else if (product == Products.Protector)
                            prdtNo = 11;

                        // Compared as text, so the license value must equal the number's plain
                        // decimal form.
                        if (licStruct.ProductNo != prdtNo.ToString())
                            throw new LicenseException("This product's license doesn't match. Please contact your vendor.");

                        if (product == Products.Protector)
                            messageText = licStruct.MessageText;

                        SqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlCmd.Parameters.Clear();
                        SqlCmd.Parameters.AddWithValue("@Ps_Cmd", "PRELOGIN_INIT");
                        SqlCmd.Parameters.AddWithValue("@Ps_UserCode", UserCode);
                        SqlCmd.Parameters.AddWithValue("@Pn_Product", (int)product);
                        SqlCmd.Parameters.AddWithValue("@Pn_CurrentUserNo", 0);
                        Rdr = SqlCmd.ExecuteReader();
                        

                        // The same PRELOGIN_INIT call as the host path, but for Protector the
                        // license message text becomes the first Manager argument.
                        if (Rdr.Read())
                        {
                            if (product == Products.Protector)
                                manager = new Manager(messageText, string.Empty, Rdr.GetString(2).Trim(), Rdr.GetString(3).Trim(), Rdr.GetString(4).Trim(), Rdr.GetString(5).Trim());
                            else
                                manager = new Manager(Rdr.GetString(0).Trim(), Rdr.GetString(1).Trim(), Rdr.GetString(2).Trim(), Rdr.GetString(3).Trim(), Rdr.GetString(4).Trim(), Rdr.GetString(5).Trim());
                        }
                        else
                        {
                            Rdr.Close();
                            throw new System.Exception("Unable to read manager detail from database.");
                        }

                        // Column 6 of the manager row is the database's current date, read before
                        // NextResult moves the reader off this row.
                        DateTime DBDate = Rdr.GetDateTime(6);

                        // The second result set may hold the stored password key in column 0 and
                        // the stored password in column 1; missing or NULL values leave both
                        // empty.
                        Rdr.NextResult();
                        if (Rdr.Read())
                        {
                            if (Rdr[0] != DBNull.Value)
                                DBEncryptedPasswordKey = Rdr.GetString(0);

                            if (Rdr.FieldCount > 1 && Rdr[1] != DBNull.Value)
                                DBEncrytedPassword = Rdr.GetString(1);
                        }
                        Rdr.Close();

                        // For product 0 the manager name from the database must equal the license
                        // message text, tying the license to this installation.
                        if ((int)product == 0)
                        {
                            messageText = manager.Name;
                              if (messageText !=  licStruct.MessageText)
                            {
                                throw new LicenseException("This product's license information doesn't matches the information stored in the system." +
                                    "Please contact your vendor");
                            }
                        }

                        System.DateTime dtExpDate = System.DateTime.MinValue;
                        string licExpDate = licStruct.ExpiryDate;
                        // Slashes become dashes so both separators are handled. dd-MM-yyyy is
                        // tried first, so a date whose day and month are both 12 or less is read
                        // day-first.
                        licExpDate = licExpDate.Replace('/', '-');

                        if (!DateTime.TryParseExact(licExpDate, "dd-MM-yyyy", null, System.Globalization.DateTimeStyles.None, out dtExpDate) &&
                            !DateTime.TryParseExact(licExpDate, "MM-dd-yyyy", null, System.Globalization.DateTimeStyles.None, out dtExpDate))
                            throw new LicenseException("Invalid Date format in license file.");

                        // Measured against the database date, not the local clock. An expiry 1.5
                        // days ahead gives 2 days. A value of -0.5 rounds up to 0 and still
                        // passes, while -1.2 gives -1 and is rejected as expired.
                        TimeSpan diffDates = dtExpDate.Subtract(DBDate);
                        liceseValidityDays = Convert.ToInt32(Math.Ceiling(diffDates.TotalDays));

                        if (liceseValidityDays < 0)
                            throw new LicenseException("Your License Period has Expired.\r\n Please Contact Your Vendor.");
                    }
                    else
                        throw new Exception("MATCH Report Builder does not support this product yet.");

                    SqlCmd.CommandType = CommandType.StoredProcedure;
                    SqlCmd.Parameters.Clear();
                    SqlCmd.Parameters.AddWithValue("@Ps_Cmd", "DO_LOGIN");
                    SqlCmd.Parameters.AddWithValue("@Ps_UserCode", UserCode);
                    SqlCmd.Parameters.AddWithValue("@Pn_Product", (int)product);
                    SqlCmd.Parameters.AddWithValue("@Pn_CurrentUserNo", 0);

                    if (authicateUsingZalsaLix)
                    {
                        // An empty password with an auto-login value is recovered by decrypting
                        // that value, so both login kinds are checked the same way.
                        if (string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(autoLoginEncPwd))
                            Password = Utility.ZalsaLixDecrypt(autoLoginEncPwd);

                        // The password read from PRELOGIN_INIT is decrypted and compared in
                        // memory; on a match DO_LOGIN gets a NULL password.
                        string pwd = Utility.ZalsaLixDecrypt(DBEncrytedPassword);
                        if (pwd == Password)
                            SqlCmd.Parameters.AddWithValue("@Ps_Password1", DBNull.Value);
                        else
                            throw new LoginException("Invalid UserId Password combination.");
                    }
                    else
                    {
                        // An auto-login value is sent as it stands, in place of encrypting a plain
                        // password.
                        if(!string.IsNullOrEmpty(autoLoginEncPwd))
                        {
                            DBEncrytedPassword = autoLoginEncPwd;
                            DBEncryptedPasswordKey = autoLoginPwdKey;
                        }
                        else if ((int)product == 0 || product == Products.Protector)
                        {
                            // Protector always uses ELVALIX, whatever the web authentication mode.
                            if (product == Products.Protector)
                                DBEncrytedPassword = MATCH.ELVALIX.Cryptography.Encrypt(Password);
                            else if (mDSWebAuthenticationMode != 0)
                            {
                                // The ZalsaLix helper is created for modes 1 to 4; mode 11 builds
                                // an MD5 challenge and sends it as @Ps_Challenge.
                                ZalsaLix.CEncryptDecrypt objCrypto = new ZalsaLix.CEncryptDecrypt(false);
                                objCrypto.ApplicationID = "Match";
                                
                                string ErrorMsg = string.Empty;
                                long retval=0;
                                if (mDSWebAuthenticationMode == 1)
                                    retval = objCrypto.EncryptText(ZalsaLix.SymmetricAlgoType.DES_Algo, Password, ref DBEncrytedPassword, ref ErrorMsg);
                                else if (mDSWebAuthenticationMode == 2)
                                    retval = objCrypto.EncryptText(ZalsaLix.SymmetricAlgoType.Triple_DES_Algo, Password, ref DBEncrytedPassword, ref ErrorMsg);
                                else if (mDSWebAuthenticationMode == 3)
                                    retval = objCrypto.EncryptText(ZalsaLix.SymmetricAlgoType.Rijndael_Algo, Password, ref DBEncrytedPassword, ref ErrorMsg);
                                else if (mDSWebAuthenticationMode == 4)
                                    retval = objCrypto.EncryptText(ZalsaLix.SymmetricAlgoType.RC2_Algo, Password, ref DBEncrytedPassword, ref ErrorMsg);
                                else if (mDSWebAuthenticationMode == 11)
                                {
                                    System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();

                                    // A fresh random challenge per login means the sent hash
                                    // differs on each attempt, even for the same password.
                                    byte[] challengeBytes = new byte[4];
                                    using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                                        rng.GetBytes(challengeBytes);
                                    // Masking with int.MaxValue clears the sign bit, so the text
                                    // is a non-negative decimal; bytes giving -5 become
                                    // 2147483643.
                                    challenge = (BitConverter.ToInt32(challengeBytes, 0) & int.MaxValue).ToString();

                                    //convert the challenge to hash format
                                    challenge = GetMd5Hash(md5Hash, challenge);

                                    //hash the password (with user salt)
                                    string pwdHash = GetMd5Hash(md5Hash, Password);

                                    //combine the password hash with the challenge and hash them together (user session salt)
                                    DBEncrytedPassword = GetMd5Hash(md5Hash, pwdHash + challenge);

                                    SqlCmd.Parameters.AddWithValue("@Ps_Challenge", challenge);                                                                                          
                                }


                                // A non-zero return from EncryptText means encryption failed; in
                                // mode 11 retval stays 0 and this check passes.
                                if (retval != 0)
                                    throw new LoginException("Failed to encrypt user password");

                                // Tells the procedure which scheme produced @Ps_Password1 so it
                                // can check it the same way.
                                SqlCmd.Parameters.AddWithValue("@Pn_EncryptionType", mDSWebAuthenticationMode);
                            }
                            else
                                DBEncrytedPassword = MATCH.ELVALIX.Cryptography.Encrypt(Password);
                        }
                        else if (product == Products.Cash)
                        {
                            // Without a stored key a Cash login fails, unless the compatibility
                            // mode is Streamlined.
                            if (string.IsNullOrEmpty(DBEncryptedPasswordKey) && cashComaptibilityMode != MATCH.CASH.Cryptography.CashComaptibilityMode.Streamlined)
                                throw new LoginException("Invalid user id");

                            // The Cash scheme mixes the user code and stored key into the result,
                            // so the same password gives different values for different users.
                            DBEncrytedPassword = MATCH.CASH.Cryptography.Encrypt(Password, UserCode, DBEncryptedPasswordKey, cashComaptibilityMode);
                        }
                        else if (product == Products.INT)
                        {
                            ZalsaLix.CEncryptDecrypt objCrypto;
                            objCrypto = new ZalsaLix.CEncryptDecrypt(false);
                            objCrypto.ApplicationID = "Match";
                            string ErrorMsg = string.Empty;
                            // INT always uses the DES algorithm, with no mode choice.
                            long retval = objCrypto.EncryptText(ZalsaLix.SymmetricAlgoType.DES_Algo, Password, ref DBEncrytedPassword, ref ErrorMsg);

                            if (retval != 0)
                                throw new LoginException("Failed to encrypt user password");
                        }

                        SqlCmd.Parameters.AddWithValue("@Ps_Password1", DBEncrytedPassword);
                    }

                    // Only clears the local copy of the plain password before the login call; the
                    // caller's string is not affected.
                    Password = string.Empty;
                    Rdr = SqlCmd.ExecuteReader();
                    Rdr.Read();
                    // DO_LOGIN can return several result sets. The loop stops at the first one
                    // with exactly three visible columns named n_UserId, s_UserCode and
                    // s_UserName, or at a result set with no rows.
                    while (Rdr.HasRows &&
                        (Rdr.VisibleFieldCount != 3 || Rdr.GetName(0) != "n_UserId" ||
                        Rdr.GetName(1) != "s_UserCode" || Rdr.GetName(2) != "s_UserName"))
                    {
                        Rdr.NextResult();
                        Rdr.Read();
                    }

                    // The user's id, code and name come from the database; only the user type
                    // comes from the caller.
                    currentUser = new User(Convert.ToInt32(Rdr["n_UserId"]), Rdr["s_UserCode"].ToString(),
                        Rdr["s_UserName"].ToString(), userType);

                    Rdr.Close();
                }

                // Runs on every path, so host logins also load messenger, schema and note settings
                // for the current user.
                SqlCmd.CommandType = CommandType.StoredProcedure;
                SqlCmd.Parameters.Clear();
                SqlCmd.Parameters.AddWithValue("@Ps_Cmd", "POSTLOGIN_INIT");
                SqlCmd.Parameters.AddWithValue("@Pn_Product", (int)product);
                SqlCmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
                SqlDataAdapter da = new SqlDataAdapter(SqlCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                // Defaults are set before reading, so a missing table leaves messenger off and the
                // schema as "dbo".
                this.isMessengerIntegrated = false;
                schemaName = "dbo";
                
                // The messenger flag is on only when ParamValue is exactly "Y".
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    this.isMessengerIntegrated = (ds.Tables[0].Rows[0]["ParamValue"].ToString() == "Y");

                if (ds != null && ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
                    schemaName = ds.Tables[1].Rows[0]["SchemaName"].ToString();

                if (ds != null && ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
                {
                    headNote = ds.Tables[2].Rows[0]["GlobalHeadNote"].ToString();
                    footNote = ds.Tables[2].Rows[0]["GlobalFootNote"].ToString();
                }

                SqlCmd.Dispose();
                SqlCmd = null;

                // These load only after currentUser is set, because each sends the user's id.
                this.LoadBaseViews();
                this.baseViewCategories = BaseViewCategory.LoadBaseViewCategories(this);
                this.reportCategories = ReportCategory.LoadReportCategories(this);

                return true;
            }
            catch (SqlException ex)
            {
                // Only number 50000 with state 1 becomes a LoginException; license and login
                // exceptions raised above are not SqlExceptions and pass through.
                if (ex.Number == 50000 && ex.State == 1)
                    throw new LoginException(ex.Message);
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Used only by mode 11 login, both to hash the challenge and the password and to combine
        /// them.
        /// </summary>
        static string GetMd5Hash(System.Security.Cryptography.MD5 md5Hash, string input)
        {

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // x2 gives two lowercase hex digits per byte, so byte 10 becomes "0a" and a
                // 16-byte MD5 digest becomes 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Closes tracked reports, drops messenger temp tables and clears the user. Any exception
        /// is swallowed, and the steps after a failing one are then skipped.
        /// </summary>
        public void Logout()
        {
            try
            {
                foreach (Report rpt in rpts)
                    rpt.Close();

                // Runs before currentUser is cleared, because the drop command sends the user's
                // id.
                this.dropMessengerTmpTables();
                this.currentUser = null;
                this.isConnected = false;
            }
            catch { }
        }

        /// <summary>
        /// Asks the database to drop messenger temp tables for the current user; it does nothing
        /// for other parent ids and ignores any failure.
        /// </summary>
        private void dropMessengerTmpTables()
        {
            try
            {
                if (this.parentApplicationId == 1)
                {
                    SqlCommand Cmd = new SqlCommand("sp_CRWorker");
                    Cmd.CommandTimeout = connection.DbCommandTimeOut;
                    Cmd.CommandType = CommandType.StoredProcedure;
                    Cmd.Parameters.Clear();
                    Cmd.Parameters.AddWithValue("@Ps_Cmd", "DROP_MESSENGER_TMPTABLES");
                    Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
                    this.connection.ExecuteScalar(Cmd);

                    Cmd.Dispose();
                    Cmd = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// True only when REPORT_EXISTS returns exactly 1; a NULL result converts to 0 and reads as
        /// not existing.
        /// </summary>
        public bool ReportExists(string Caption)
        {
            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@Ps_Cmd", "REPORT_EXISTS");
            Cmd.Parameters.AddWithValue("@Ps_ReportName", Caption);
            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", CurrentUser.Id);
            bool Exists = Convert.ToInt32(connection.ExecuteScalar(Cmd)) == 1;
            Cmd.Dispose();
            Cmd = null;

            return Exists;
        }

        /// <summary>
        /// Exports a report as a T-SQL install script, encrypted with DatCrypto into FilePath. The
        /// plain script is written to a temp file first and deleted after encryption.
        /// </summary>
        public void SaveOnDisk(int ReportId, string FilePath)
        {
            string tempFilePath = Path.GetTempFileName();
            StreamWriter sw = File.CreateText(tempFilePath);
            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            // A timeout of 0 lets the export query run without limit, replacing the configured
            // value set just before.
            Cmd.CommandTimeout = 0;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.Clear();
            Cmd.Parameters.AddWithValue("@Ps_Cmd", "SAVE_REPORT_ONDISK");
            Cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);
            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", CurrentUser.Id);
            DataSet ds = connection.GetDataSet(Cmd);
            Cmd.Dispose();
            Cmd = null;

            // The first result table must hold the report row; its view name keys the script's
            // existence check and delete.
            string strReportViewName = ds.Tables[0].Rows[0]["s_viewName"].ToString();

            // Every text value put into the script has single quotes doubled so it stays a valid
            // SQL string literal.
            sw.WriteLine(string.Format("IF NOT EXISTS (SELECT 1 FROM sysobjects WHERE name='{0}' and type='V')", strReportViewName.Replace("'", "''")));
            sw.WriteLine("BEGIN");
            sw.WriteLine(string.Format("DELETE FROM tb_CustomReportsUserViews where s_viewName='{0}'", strReportViewName.Replace("'", "''")));
            // The script inserts the report with user number 0; a view that already exists at the
            // target skips the whole BEGIN...END block.
            sw.WriteLine(string.Format("INSERT INTO tb_CustomReportsUserViews (n_userNum,s_viewName,s_reportXML,s_GroupingLevels,s_Type,n_CategoryId,n_AllowInMessenger) VALUES (0,'{0}','{1}','{2}','{3}',{4},{5})",
                ds.Tables[0].Rows[0]["s_viewName"].ToString().Replace("'", "''"), ds.Tables[0].Rows[0]["s_reportXML"].ToString().Replace("'", "''"), ds.Tables[0].Rows[0]["s_GroupingLevels"].ToString().Replace("'", "''"),
                ds.Tables[0].Rows[0]["s_Type"].ToString().Replace("'", "''"), ds.Tables[0].Rows[0]["n_CategoryId"], Convert.ToBoolean(ds.Tables[0].Rows[0]["n_AllowInMessenger"]) ? 1 : 0));

            string columnListSql = string.Empty;
            int i;

            // The optional fourth table adds a view-to-procedure link row that takes the new
            // report's id from @reportId.
            if (ds.Tables.Count >= 4 && ds.Tables[3].Rows.Count > 0)
                columnListSql = string.Format("INSERT INTO tb_CRViewProcLink (s_viewName,s_DependentExec,n_BaseViewId) " +
                        "VALUES ('{0}','{1}',@reportId)", ds.Tables[3].Rows[0]["s_viewName"].ToString().Replace("'", "''"),
                        ds.Tables[3].Rows[0]["s_DependentExec"].ToString().Trim().Replace("'", "''"));

            // Builds one INSERT from a chain of SELECTs. Two mapping rows give "INSERT INTO
            // ...SELECT @reportId,5,'A' UNION ALL" followed by "SELECT @reportId,7,'B' ".
            for (i = 0; i < ds.Tables[1].Rows.Count; i++)
            {
                if (i == 0)
                    columnListSql += "INSERT INTO tb_CRMSGFilterColumnMapping(n_ReportId,n_TypeId,s_ColumnCaption)";

                columnListSql += string.Format("SELECT @reportId,{0},'{1}' ", ds.Tables[1].Rows[i]["n_TypeId"],
                    ds.Tables[1].Rows[i]["s_ColumnCaption"].ToString().Replace("'", "''"));

                if (i + 1 < ds.Tables[1].Rows.Count)
                    columnListSql += "UNION ALL\r\n";
            }

            // @reportId is declared only when link or mapping rows exist, because only they use
            // it.
            if (!string.IsNullOrEmpty(columnListSql))
            {
                sw.WriteLine("Declare @reportId as int");
                // @@IDENTITY takes the id just generated by the report insert, so these lines must
                // directly follow that INSERT inside the block.
                sw.WriteLine("SET @reportId = @@IDENTITY");
                sw.WriteLine(columnListSql);
            }

            sw.WriteLine("END");
            sw.WriteLine("Go");

            // The first column of each third-table row is written as it stands, after the first Go
            // batch separator, so those rows carry their own SQL text.
            foreach (DataRow dr in ds.Tables[2].Rows)
           
                sw.Write(dr[0]);

            sw.WriteLine("");
            sw.WriteLine("Go");
            sw.Close();
            sw.Dispose();

            // The product decides which DatCrypto product key encrypts the file: MATCH for product
            // 0, INT and Protector, and MARS for the rest.
            MATCHProduct prdtNo;
            
            prdtNo = MATCHProduct.MARS;
            if ((int)product == 0 || product == Products.INT || product == Products.Protector)
                prdtNo = MATCHProduct.MATCH;
            
            DatCrypto.Encrypt(tempFilePath, FilePath, prdtNo);
            File.Delete(tempFilePath);
        }

        public ReportInfo[] GetReports()
        {
            return GetReports(0);
        }

        /// <summary>
        /// Returns the reports visible to the current user, or one report when ReportId is
        /// positive. With parent id 1 the procedure is asked for messenger reports.
        /// </summary>
        public ReportInfo[] GetReports(int ReportId)
        {
            List<ReportInfo> rpts = new List<ReportInfo>();

            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.Clear();
            Cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_REPORTS");
            Cmd.Parameters.AddWithValue("@Pn_AllowInMessenger", this.parentApplicationId == 1 ? 1 : 0);

            // Zero and negative ids both leave the filter off.
            if (ReportId > 0)
                Cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);

            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
            DataTable Tbl = connection.GetDataTable(Cmd);
            foreach (DataRow Row in Tbl.Rows)
                rpts.Add(new ReportInfo(Row, this));

            Cmd.Dispose();
            Cmd = null;
            return rpts.ToArray();
        }

        /// <summary>
        /// Users or groups without the SA row and with no group filter.
        /// </summary>
        public DataTable GetEntityList(EntityTypeEnum EntityType)
        {
            return GetEntityList(EntityType, false, -1);
        }

        /// <summary>
        /// Lists users or groups from sp_CRWorker. A GroupId of 0 or more is passed as a filter,
        /// and -1 sends none.
        /// </summary>
        public DataTable GetEntityList(EntityTypeEnum EntityType, bool WithSA, int GroupId)
        {
            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            Cmd.CommandType = CommandType.StoredProcedure;

            // Any other entity type sends no @Ps_Cmd, and the procedure decides what that means.
            if (EntityType == EntityTypeEnum.User)
                Cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_ALLUSER");
            else if (EntityType == EntityTypeEnum.Group)
                Cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_ALLGROUP");

            if (GroupId >= 0)
                Cmd.Parameters.AddWithValue("@Pn_GroupId", GroupId);

            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", CurrentUser.Id);

            DataTable Tbl = connection.GetDataTable(Cmd);
            Cmd.Dispose();
            Cmd = null;

            if (EntityType == EntityTypeEnum.User)
            {
                // The synthetic SA row uses id 0 and code "sa", the same identity Login gives the
                // sa user. It is inserted first, so the result needs EntityId, EntityCode,
                // EntityName and GroupCode columns.
                if (WithSA)
                {
                    DataRow saRow;
                    saRow = Tbl.NewRow();
                    saRow["EntityId"] = 0;
                    saRow["EntityCode"] = "sa";
                    saRow["EntityName"] = "System Administrator";
                    saRow["GroupCode"] = "";
                    Tbl.Rows.InsertAt(saRow, 0);
                }
            }
            return Tbl;
        }

        /// <summary>
        /// Returns the menu rights tables for one user or group code; state-30 user errors become
        /// ValidationException.
        /// </summary>
        public DataSet GetMenuRightsTable(string EntityCode, EntityTypeEnum EntityType)
        {
            try
            {
                DataSet DsRights = new DataSet();
                SqlCommand Cmd = new SqlCommand("sp_CRWorker");
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_MENU_RIGHTS_TABLE");
                Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", CurrentUser.Id);
                Cmd.Parameters.AddWithValue("@Ps_EntityCode", EntityCode);
                Cmd.Parameters.AddWithValue("@Ps_EntityType", (char)EntityType);
                DsRights = connection.GetDataSet(Cmd);
                Cmd.Dispose();
                Cmd = null;
                return DsRights;
            }
            catch (SqlException ex)
            {
                if (ex.State == 30 && ex.Number >= 50000)
                    throw new ValidationException(ex.Message, "MenuRightTable");
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Saves a copy named "CopyOf" plus the caption, so "Sales" becomes "CopyOfSales". The name
        /// gets no numbering, so a second copy of the same report fails.
        /// </summary>
        public ReportInfo CopyReport(int ReportId)
        {
            Report rpt = this.OpenReport(ReportId);
            string UniqueName = "CopyOf" + rpt.Caption;
            if (!ReportExists(UniqueName))
            {
                rpt.SetCaption(UniqueName);
                rpt.Save();
                // The copy is read back by id to return fresh ReportInfo. The opened report stays
                // tracked until Logout.
                return this.GetReports(rpt.Id)[0];
            }
            else
            {
                // The report is closed only on the failure path; on success it stays open.
                if (rpt != null)
                    rpt.Close();

                throw new Exception("Report with same name already exists.");
            }
        }

        /// <summary>
        /// Changes a subscription only for parent id 1; for every other parent the call does
        /// nothing.
        /// </summary>
        public void ReportSubscription(int ReportId, bool Subscribed)
        {
            if (this.parentApplicationId == 1)
            {
                SqlCommand Cmd = new SqlCommand("sp_CRWorker");
                Cmd.CommandTimeout = connection.DbCommandTimeOut;
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.Parameters.Clear();
                Cmd.Parameters.AddWithValue("@Ps_Cmd", "SUBSCRIBE_UNSUBSCRIBE");
                Cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);
                Cmd.Parameters.AddWithValue("@Pn_IsSubscribed", Subscribed ? 1 : 0);
                Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
                connection.ExecuteNonQuery(Cmd);
                Cmd.Dispose();
                Cmd = null;
            }
        }

        public bool IsViewAllowed(int ReportId)
        {
            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.Clear();
            Cmd.Parameters.AddWithValue("@Ps_Cmd", "REPORT_VIEWALLOWED");
            Cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);
            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
            DataTable dtTable = Connection.GetDataTable(Cmd);
            // Reads the first row, so REPORT_VIEWALLOWED must return one; only "Y" allows viewing.
            bool Allowed = dtTable.Rows[0]["IsAllowed"].ToString() == "Y";
            dtTable.Dispose();
            dtTable = null;
            
            Cmd.Dispose();
            Cmd = null;
            return Allowed;
        }

        /// <summary>
        /// Rewrites each configured connection's registry password from ELVALIX into RC2 form. It
        /// builds its own Windows registry and needs no instance or connection.
        /// </summary>
        public static void UpdateRegistrySettings()
        {
            IRegistry platformRegistry = new MATCH.ReportBuilder.Win.Registry();
            
            string DatabaseConnections = platformRegistry.GetValue("COMPONENTDATABASE@DATABASECONNECTIONS", "");
            string[] ConnSource = DatabaseConnections.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            IRegistry connRegistry;
            string pwd, plainPwd, DBEncyrptedPasswordKey;
            ZalsaLix.CEncryptDecrypt objCrypto;

            foreach (string ConnKey in ConnSource)
            {
                connRegistry = platformRegistry.OpenKey("COMPONENTDATABASE\\" + ConnKey);
                pwd = connRegistry.GetValue("PASSWORD", string.Empty);

                if (!string.IsNullOrEmpty(pwd) && pwd.Length <= 100)  //assuming encrypted password length is less than 100.
                {
                    // The value is taken to be ELVALIX-encrypted and decrypted before RC2
                    // encryption writes the new form into pwd.
                    plainPwd = MATCH.ELVALIX.Cryptography.Decrypt(pwd);
                    DBEncyrptedPasswordKey = string.Empty;
                    objCrypto = new ZalsaLix.CEncryptDecrypt(false);
                    objCrypto.ApplicationID = "Match";

                    // The fourth argument receives the error message, which the check below reads;
                    // the return value is ignored.
                    objCrypto.EncryptText(ZalsaLix.SymmetricAlgoType.RC2_Algo, plainPwd, ref pwd, ref DBEncyrptedPasswordKey);

                    // if no error occured in encrypting password, encryptionkey will be null or empty
                    if (string.IsNullOrEmpty(DBEncyrptedPasswordKey) && !string.IsNullOrEmpty(pwd))
                        connRegistry.SetValue("PASSWORD", pwd);
                }
            }
        }

        /// <summary>
        /// Updates the cached notes before the database call, so they already hold the new text if
        /// the procedure then throws.
        /// </summary>
        public void saveHeadFoot(string headNote, string footNote)
        {
            this.headNote = headNote;
            this.footNote = footNote;


            SqlCommand Cmd = new SqlCommand("sp_CRWorker");
            Cmd.CommandTimeout = connection.DbCommandTimeOut;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.Clear();
            Cmd.Parameters.AddWithValue("@Ps_Cmd", "SAVE_GLOBAL_HEADFOOT");
            Cmd.Parameters.AddWithValue("@Ps_GlobalHead", this.headNote);
            Cmd.Parameters.AddWithValue("@Ps_GlobalFoot", this.footNote);
            Cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", currentUser.Id);
            connection.ExecuteNonQuery(Cmd);
            Cmd.Dispose();
            Cmd = null;

        }

        /// <summary>
        /// Looks up a user's id by code for the current product, with user number 0, so no login is
        /// needed. It returns -1 when the procedure gives no value or NULL.
        /// </summary>
        public int GetCashUserId(string userCode)
        {
            int userId = -1;

            SqlCommand cmd = new SqlCommand("sp_CRWorker");
            cmd.CommandTimeout = connection.DbCommandTimeOut;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_CASH_USERID");
            cmd.Parameters.AddWithValue("@Ps_UserCode", userCode);
            cmd.Parameters.AddWithValue("@Pn_Product", (int)product);
            cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", 0);
            object value = connection.ExecuteScalar(cmd);
            if (value != null && value != DBNull.Value)
                userId = Convert.ToInt32(value);

            cmd.Dispose();
            cmd = null;

            return userId;
        }

        #endregion public members
    }
}
