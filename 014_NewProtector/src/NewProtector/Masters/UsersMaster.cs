/*
 * Loads, edits and saves a user record, and offers the static lookups and login routine around it.
 * The loading constructor calls sp_UserMaster and reads its result tables by position: one header
 * row, then branch, family, exchange, region and menu rights, then an optional client code. Save
 * writes the rights lists into session temp tables on a cloned connection and then calls
 * sp_UserMaster on that same connection to insert or update. DoLogin and ChangePassword go through
 * sp_Login and sp_UserMaster, encrypting passwords with Cryptography before they reach the
 * database.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using MATCH.ELVALIX;

namespace NewProtector.Masters
{
    public class UsersMaster
    {

        /// <summary>
        /// Set from n_AuthoUserNo by the loading constructor and left at zero by the default
        /// constructor. It has no setter, so only a loaded record is nonzero, and Save uses zero to
        /// choose an insert.
        /// </summary>
        int userNo;

        long sessionID;
        string userCode;
        string password;
        bool locked;
        int userStatus;
        string userName;
        string statusLastChange;
        int groupNo;
        int category;
        bool webAccess;
        string clientCode;
        int usNo;
        string domainName;
        string authenticationType;

        UserExchangeWiseMenu objuserExchangeWiseMenu;

        /// <summary>
        /// One per-exchange menu right. Save reads these from MenuRightsUserExWise and writes menu,
        /// parent menu, exchange and user numbers into a temp table row.
        /// </summary>
        public class UserExchangeWiseMenu
        {
            int userexchangewisemenuno;
            int userexchangewiseparentmenuno;
            int userexchangewiseuserno;
            int userexchangewiseexno;

            public int UserExchangeWiseMenuNo
            {
                get { return userexchangewisemenuno; }
                set { userexchangewisemenuno = value;}
            }
            public int UserExchangeWiseParentMenuNo
            {
                get { return userexchangewiseparentmenuno; }
                set { userexchangewiseparentmenuno = value; }
            }
             public int UserExchangeWiseUserNo
            {
                get { return userexchangewiseuserno; }
                set { userexchangewiseuserno = value; }
            }
              public int UserExchangeWiseExNo
            {
                get { return userexchangewiseexno; }
                set { userexchangewiseexno = value; }
            }
            public UserExchangeWiseMenu()
            {
               
            }

        }

        public int UserNo
        {
            get { return userNo; }

        }
        public long SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }

        }


        public string UserCode
        {
            get { return userCode; }
            set { userCode = value; }
        }

        public string Password
        {
            get { return password; }
            // Rejects null or empty. The loading constructor writes the field directly, so a
            // record whose stored password is blank still loads, with an empty password.
            set { 
                if(value=="" || value==null)
                {
                    throw new Exception("Password cannot be blank.");
                }
                password = value; }
        }


        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        public int UserStatus
        {
            get { return userStatus; }
            set { userStatus = value; }
        }


        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string StatusLastChange
        {
            get { return statusLastChange; }
            set { statusLastChange = value; }
        }

        public int GroupNo
        {
            get { return groupNo; }
            set { groupNo = value; }
        }

        public int Category
        {
            get { return category; }
            set { category = value; }
        }
        public bool WebAccess
        {
            get { return webAccess; }
            set { webAccess = value; }
        }
        public string ClientCode
        {
            get { return clientCode; }
            set { clientCode = value; }
        }

        public int UsNo
        {
            get { return usNo; }
            set { usNo = value; }
        }

        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        public string AuthenticationType
        {
            get { return authenticationType; }
            set { authenticationType = value; }
        }

        public UserExchangeWiseMenu ObjUserExchangeWiseMenu
        {
            get { return objuserExchangeWiseMenu; }
            set { objuserExchangeWiseMenu = value; }
        }


        /// <summary>
        /// Plain id lists. Save tags each entry with an entity type: branch B, family F, exchange
        /// E, region R, menu M.
        /// </summary>
        public List<int> BranchRights;
        public List<int> FamilyRights;
        public List<int> ExchangeRights;
        public List<int> RegionRights;
        public List<int> MenuRights;
        /// <summary>
        /// Untyped list. Save's foreach casts every element to UserExchangeWiseMenu, so any other
        /// element type throws InvalidCastException during Save.
        /// </summary>
        public ArrayList MenuRightsUserExWise;

        bool freezed;
        public bool Freezed
        {
            get { return freezed; }
            set { freezed = value; }
        }

        /// <summary>
        /// Blank record for a new user. Every list is created empty so Save can iterate them
        /// without null checks, and userNo zero makes Save issue the insert query.
        /// </summary>
        public UsersMaster()
        {
            userNo = 0;
            BranchRights = new List<int>();
            FamilyRights = new List<int>();
            ExchangeRights = new List<int>();
            RegionRights = new List<int>();
            MenuRights = new List<int>();
            objuserExchangeWiseMenu = new UserExchangeWiseMenu();
            MenuRightsUserExWise = new ArrayList();
        }

        /// <summary>
        /// Loads one user. Tables 0 to 6 are read by index, so the procedure must return them in
        /// exactly this order, and Rows[0] throws if the header table comes back empty.
        /// </summary>
        public UsersMaster(int UserNo, int loggedInUserNo)
        {
            StoredProcedure sp = new StoredProcedure("sp_UserMaster");
            sp.AddParameter("@Pn_UserNo", SqlDbType.Int, UserNo);
            sp.AddParameter("@Pn_LastUserNo", SqlDbType.Int, loggedInUserNo);
            DataSet out_dataset = GlobalVariables.Connection.GetDataSet(sp);
            DataRow dr = out_dataset.Tables[0].Rows[0];
            this.userNo = Convert.ToInt32(dr["n_AuthoUserNo"]);
            this.usNo = Convert.ToInt32(dr["n_UserNo"]);
            this.userCode = dr["s_Code"].ToString();
            this.userName = dr["s_Name"].ToString();
            // The stored value is ciphertext and is decrypted here. An empty or DBNull value
            // (ToString gives empty) stays empty without calling Decrypt.
            this.password = (!string.IsNullOrEmpty(dr["s_Password"].ToString())) ? MATCH.ELVALIX.Cryptography.Decrypt(dr["s_Password"].ToString()) : string.Empty;
            // Flags are stored as "Y". Any other text, including DBNull, becomes false.
            this.locked = dr["s_Lock"].ToString() == "Y";
            this.userStatus = Convert.ToInt32(dr["n_UserStatus"]);
            this.statusLastChange = dr["d_StatusLastChangedOn"].ToString();
            this.groupNo = Convert.ToInt32(dr["Group"]);
            this.category = Convert.ToInt32(dr["Category"]);
            this.webAccess = dr["Web Access"].ToString() == "Y";
            this.domainName = dr["Domain Name"].ToString();
            this.authenticationType = dr["Authentication Type"].ToString();
            this.freezed = dr["s_Freezed"].ToString() == "Y";

            BranchRights = new List<int>();
            // Each rights table is read in full; an empty table leaves the list empty rather than
            // null.
            foreach (DataRow drM in out_dataset.Tables[1].Rows) BranchRights.Add(Convert.ToInt32(drM["n_BranchNo"]));

            FamilyRights = new List<int>();
            foreach (DataRow drM in out_dataset.Tables[2].Rows) FamilyRights.Add(Convert.ToInt32(drM["n_FamilyNo"]));

            ExchangeRights = new List<int>();
            foreach (DataRow drS in out_dataset.Tables[3].Rows) ExchangeRights.Add(Convert.ToInt32(drS["n_ExNo"]));

            RegionRights = new List<int>();
            foreach (DataRow drR in out_dataset.Tables[4].Rows) RegionRights.Add(Convert.ToInt32(drR["n_RegionNo"]));

            //Load Menu Rights
            MenuRights = new List<int>();
            foreach (DataRow drMenu in out_dataset.Tables[5].Rows) MenuRights.Add(Convert.ToInt32(drMenu["n_MenuNo"]));

            // The client code table may have no row; clientCode then stays null and Save sends
            // null for @Ps_Client.
            if (out_dataset.Tables[6].Rows.Count > 0)
            {
                this.clientCode = out_dataset.Tables[6].Rows[0]["s_Code"].ToString();
            }
        }

        /// <summary>
        /// Runs the procedure with the three numbers formatted into the exec text and returns the
        /// result as a table named MenuExchangesEnableUser.
        /// </summary>
        public DataTable GetMenuExchangesEnableUser(ProtectorConnection con,int userno,int menuno,int loggedInUserNo)
        {
            string strQuery = string.Format("exec sp_GetMenuExchangesEnabledUserwise @Pn_UserNo={0} , @Pn_MenuNo={1} , @Pn_LoggedInUserNo = {2}",userno,menuno,loggedInUserNo);
            return con.GetDataTable(strQuery, "MenuExchangesEnableUser");
        }

        public static DataTable GetAllExchanges(ProtectorConnection con)
        {
            return con.GetDataTable("exec sp_GetInlineQueryData @Ps_Filter='GetAllExchange'", "ExchangeList");
        }

        public static DataTable GetAllExchanges(int GroupNo,int UserNo,ProtectorConnection con)
        {
            // Same parameters as GetGroupExchanges below; the two calls differ only in the named
            // query and the result table name.
            string strQuery = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GetExByGroupNoNUserNo', @Pn_Param1={0},@Pn_Param2={1}", GroupNo, UserNo);
            return con.GetDataTable(strQuery, "GroupExchangeList");
        }

        public static DataTable GetGroupExchanges(ProtectorConnection con, int GroupNo, int UserNo)
        {
            string strQuery = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GetExByGroupNoNUserNoForModify', @Pn_Param1={0},@Pn_Param2={1}", GroupNo, UserNo);
            return con.GetDataTable(strQuery, "GetExByGroupNoNUserNoForModify");
        }

        public static DataTable GetAllExchangesGroupwiseMenuNowise(int GroupNo, int UserNo, int MenuNo, int LoggedInUser, ProtectorConnection con)
        {
            // The placeholders do not follow the parameter list: MenuNo goes to Param2, UserNo to
            // Param10 and LoggedInUser to Param11.
            string strQuery = string.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GetExByGroupRightsForUserwiseMenuRights', @Pn_Param1={0},@Pn_Param2={1},@Pn_Param10={2},@Pn_Param11={3}", GroupNo, MenuNo, UserNo, LoggedInUser);
            return con.GetDataTable(strQuery, "GroupwiseExchangeList");
        }

        public static DataTable GetAllBranches(ProtectorConnection con)
        {
            return con.GetDataTable("exec sp_GetInlineQueryData @Ps_Filter='GetBranchList'", "BranchList");
        }

        public static DataTable GetAllFamilies(ProtectorConnection con)
        {
            return con.GetDataTable("exec sp_GetInlineQueryData @Ps_Filter='GetFamilyList'", "FamilyList");
        }

        public static DataTable GetAllRegions(ProtectorConnection con)
        {
            return con.GetDataTable("exec sp_GetInlineQueryData @Ps_Filter='GetRegionList'", "FamilyList");
        }

        public static DataTable GetAllMenu(ProtectorConnection con)
        {
            // The menu list is filtered by three global product flags read at call time. The
            // overload below adds group and user numbers to the same procedure.
            StoredProcedure spMenuDetails = new StoredProcedure("sp_GetMenuDetails");
            spMenuDetails["@Pb_WebProtect"] = GlobalVariables.Gb_EProtector;
            spMenuDetails["@Pb_IsRMS"] = GlobalVariables.Gb_RMS;
            spMenuDetails["@Pb_Greek"] = GlobalVariables.Gb_Greek;
            return (con.GetDataSet(spMenuDetails).Tables[0]);
        }

        public static DataTable GetAllMenu(int GroupNo, int UserNo, ProtectorConnection con)
        {
            StoredProcedure spMenuDetails = new StoredProcedure("sp_GetMenuDetails");
            spMenuDetails["@Pb_WebProtect"] = GlobalVariables.Gb_EProtector;
            spMenuDetails["@Pb_IsRMS"] = GlobalVariables.Gb_RMS;
            spMenuDetails["@Pn_GroupNo"] = GroupNo;
            spMenuDetails["@Pn_UserNo"] = UserNo;
            spMenuDetails["@Pb_Greek"] = GlobalVariables.Gb_Greek;
            return (con.GetDataSet(spMenuDetails).Tables[0]);
        }

        public static DataTable IsGroupLocked(int GroupNo, ProtectorConnection con)
        {
            string strQuery = String.Format("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'IsGroupLocked', @Pn_Param1={0}", GroupNo);
            return (con.GetDataTable(strQuery, "IsGroupLocked"));
        }

        /// <summary>
        /// Authenticates a user and returns that user loaded with loggedInUserNo 0. Which path runs
        /// depends on Cryptography.UseRC2; only the second path fills dt.
        /// </summary>
        public static UsersMaster DoLogin(string UserCode, string Password, bool allowOnlyCorporateUser, string authenticatioType, ref DataTable dt)
        {
            if (Cryptography.UseRC2)
            {
                // Calling type 0 returns only the stored encrypted password for this code, as a
                // scalar.
                StoredProcedure spLogin = new StoredProcedure("sp_Login");
                spLogin["@Ps_UserCode"] = UserCode;
                spLogin["@Pn_CallingType"] = 0;
              
                string passwordWitRC2 = Convert.ToString(GlobalVariables.Connection.ExecuteScalar(spLogin));
                // If the decrypted stored value equals the typed password, the stored ciphertext
                // itself is sent back with calling type 1. Otherwise the typed plain text is sent,
                // and sp_Login decides the outcome.
                if (Cryptography.Decrypt(passwordWitRC2) == Password)
                {
                    spLogin = new StoredProcedure("sp_Login");
                    spLogin["@Ps_UserCode"] = UserCode;
                    spLogin["@Ps_Password"] = passwordWitRC2;
                    spLogin["@Pn_CallingType"] = 1;
                    spLogin["@Pn_AllowOnlyCorporateUser"] = allowOnlyCorporateUser;
                    spLogin["@Pn_SingleSignOn"] = GlobalVariables.Gb_SingleSignOn;
                    int authoNo = Convert.ToInt32(GlobalVariables.Connection.ExecuteScalar(spLogin));
                    // Strings are passed by value, so this clears only the local parameter copy.
                    Password = string.Empty;
                    return new UsersMaster(authoNo, 0);
                }
                else
                {
                    spLogin = new StoredProcedure("sp_Login");
                    spLogin["@Ps_UserCode"] = UserCode;
                    spLogin["@Ps_Password"] = Password;
                    spLogin["@Pn_CallingType"] = 1;
                    spLogin["@Pn_AllowOnlyCorporateUser"] = allowOnlyCorporateUser;
                    spLogin["@Pn_SingleSignOn"] = GlobalVariables.Gb_SingleSignOn;
                    int authoNo = Convert.ToInt32(GlobalVariables.Connection.ExecuteScalar(spLogin));
                    Password = string.Empty;
                    return new UsersMaster(authoNo, 0);
                }
            }
            else
            {
                try
                {
                    // Login type is "A" when the running product is ProtectorAdmin and "N"
                    // otherwise.
                    string logintype = Application.ProductName == "ProtectorAdmin" ? "A" : "N";
                    //Get Client Machine Details
                    System.Net.IPHostEntry getIPhostAddresses = System.Net.Dns.GetHostEntry(Environment.MachineName);
                    //calling Stored Procedure for Login Details

                    StoredProcedure spLogin = new StoredProcedure("sp_Login");
                    spLogin["@Ps_UserCode"] = UserCode;

                    // Only password logins (type empty, or "P" after trimming trailing spaces)
                    // send an encrypted password. Other types send DBNull, leaving authentication
                    // to the procedure.
                    if (string.IsNullOrEmpty(authenticatioType) || authenticatioType.ToString().TrimEnd() == "P")
                    {
                        spLogin["@Ps_Password"] = Cryptography.Encrypt(Password);
                    }
                    else
                    {
                        spLogin["@Ps_Password"] = DBNull.Value; 
                    }


                    spLogin["@Pn_AllowOnlyCorporateUser"] = allowOnlyCorporateUser;

                    if (!string.IsNullOrEmpty(authenticatioType))
                    {
                        spLogin["@Ps_AuthenticationType"] = authenticatioType;
                    }
                    else
                    {
                        spLogin["@Ps_AuthenticationType"] = DBNull.Value;
                    }

                    // Sends the second address when the host has more than one, otherwise the
                    // first; an empty address list throws.
                    if (getIPhostAddresses.AddressList.Length > 1)
                    {
                        spLogin["@Ps_FailedIP"] = getIPhostAddresses.AddressList[1].ToString();
                    }
                    else
                    {
                        spLogin["@Ps_FailedIP"] = getIPhostAddresses.AddressList[0].ToString();
                    }
                    spLogin["@Ps_LoginType"] = logintype;
                    Password = string.Empty;
                    // The result table is handed back through dt. Its first cell is the user
                    // number used to load the returned record.
                    dt = GlobalVariables.Connection.GetDataTable(spLogin);
                    return new UsersMaster(Convert.ToInt32(dt.Rows[0][0].ToString()), 0);
                }
                catch (Exception ex) { throw ex; }

            }
           
        }
        public static DataSet FetchGroupData(int GroupNo, int loggedInUserNo, ProtectorConnection con)
        {
            StoredProcedure spGroupMaster = new StoredProcedure("sp_GroupMaster");
            // Query "Q" reads a group. The Greek flag is sent as 1 or 0 rather than as a bool.
            spGroupMaster["@Ps_Query"] = "Q";
            spGroupMaster["@Pn_GroupNo"] = GroupNo;
            spGroupMaster["@Pn_Greek"] = GlobalVariables.Gb_Greek ? 1 : 0;
            spGroupMaster["@Pn_LastUserNo"] = loggedInUserNo;
          
            return con.GetDataSet(spGroupMaster);
        }

        public static DataTable FetchData(ProtectorConnection con, int loggedInUserNo)
        {
            // Without a user number, sp_UserMaster returns the user list for the logged-in user.
            StoredProcedure spUserMaster = new StoredProcedure("sp_UserMaster");
            spUserMaster["@Pn_LastUserNo"] = loggedInUserNo;
            return con.GetDataTable(spUserMaster, "UserMaster");
        }

        public static void Delete(int UserNo, ProtectorConnection con, int loggedInUserNo)
        {
            StoredProcedure spUserMaster = new StoredProcedure("sp_UserMaster");
            spUserMaster["@Pn_UserNo"] = UserNo;
            // Query "D" deletes the given user.
            spUserMaster["@Ps_Query"] = "D";
            spUserMaster["@Pn_LastUserNo"] = loggedInUserNo;
            con.ExecuteNonQuery(spUserMaster);
        }

        /// <summary>
        /// Validates a new password against system parameters, then calls sp_UserMaster with query
        /// "C". Parameter 25 is the minimum length, 23 enables the length check and the character
        /// check for non-sa users, 29 enables the character check for sa, and 28 false forbids
        /// reusing the old password.
        /// </summary>
        public static void ChangePassword(String userId, String oldPassword, String newPassword)
        {
            try
            {
                // Zero or a negative value switches the length check off. Example: with 8 and
                // parameter 23 true, a 5-character password throws "Minimum Password Length Should
                // Be 8 Characters.", for sa as well.
                short length = Convert.ToInt16(GlobalVariables.SystemParam[25]);
                bool blnEcryptKeyPasswordMinLength = false;
                bool blnSystemParamPasswordMinLength = false;
                // TryParse leaves the flag false when the text is not a boolean, so unreadable
                // values disable these checks.
                Boolean.TryParse(GlobalVariables.SystemParam[23].ToString(), out blnEcryptKeyPasswordMinLength);
                Boolean.TryParse(GlobalVariables.SystemParam[29].ToString(), out blnSystemParamPasswordMinLength);
                string out_value = "";

                if (length > 0 && (newPassword.Length < length) && blnEcryptKeyPasswordMinLength == true)
                    throw new ValidationException("Minimum Password Length Should Be " + length.ToString() + " Characters.");

                // The parameter is unboxed directly, so it must hold a bool. CompareTo is an exact
                // ordinal-style match, so passwords that differ only in case count as different.
                if (((bool)GlobalVariables.SystemParam[28] == false) && oldPassword.CompareTo(newPassword) == 0)
                    throw new ValidationException("Old And New Password Can't Be Same.");

                // The "sa" test ignores case. For other users a failed character check throws a
                // plain Exception with the text Gfn_PwdCharCheck put in out_value; for sa the same
                // failure throws ValidationException.
                if (String.Compare(userId, "sa", true) != 0 && blnEcryptKeyPasswordMinLength == true && !GenericMethods.Gfn_PwdCharCheck(newPassword, ref out_value))
                    throw new Exception(out_value);

                if (String.Compare(userId, "sa", true) == 0 && blnSystemParamPasswordMinLength == true && !GenericMethods.Gfn_PwdCharCheck(newPassword, ref out_value))
                    throw new ValidationException(out_value);

                StoredProcedure spPwdChange = new StoredProcedure("sp_UserMaster");
                spPwdChange.AddParameter("@Ps_Query", SqlDbType.VarChar, "C");
                spPwdChange.AddParameter("@Ps_Code", SqlDbType.VarChar, userId);

                // Both passwords are encrypted, so the procedure checks the old one against the
                // stored ciphertext.
                string encryptedNewPassword = Cryptography.Encrypt(newPassword);
                string encryptedOldPassword = Cryptography.Encrypt(oldPassword);

                spPwdChange.AddParameter("@Ps_Password", SqlDbType.VarChar, encryptedNewPassword);
                spPwdChange.AddParameter("@Ps_OldPassword", SqlDbType.VarChar, encryptedOldPassword);

                ProtectorConnection cloneCon = GlobalVariables.Connection.Clone();
                cloneCon.ExecuteNonQuery(spPwdChange);
                cloneCon.Close();
                spPwdChange = null;
            }
            catch (DBValidation dv)
            {
                // Database validation errors come back as ValidationException with the same
                // message. Any other exception passes through unchanged.
                throw new ValidationException(dv.Message);
            }
        }

        /// <summary>
        /// Order matters here. Both temp tables are created and filled first, and then
        /// sp_UserMaster runs on the same connection to read them.
        /// </summary>
        public void Save(int loggedInUserNo)
        {

            // Temp tables whose names start with # last only for their connection's session, so
            // every statement in this method must run on this one clone.
            ProtectorConnection cloneCon = GlobalVariables.Connection.Clone();
            StringBuilder sb = new StringBuilder();
            sb.Append("CREATE TABLE #tmpUserMappingDetail ( n_EntityNo numeric(12,0),s_EntityType char(1) ) \r\n");
            // Each id becomes one row tagged with its entity type. With BranchRights {3, 7} and
            // MenuRights {12}, the rows are (3,'B'), (7,'B') and (12,'M').
            foreach (int brInNo in BranchRights) sb.AppendFormat("INSERT INTO #tmpUserMappingDetail VALUES ({0},'B')\r\n", brInNo);
            foreach (int fmlyNo in FamilyRights) sb.AppendFormat("INSERT INTO #tmpUserMappingDetail VALUES ({0},'F')\r\n", fmlyNo);
            foreach (int seriesNo in ExchangeRights) sb.AppendFormat("INSERT INTO #tmpUserMappingDetail VALUES ({0},'E')\r\n", seriesNo);
            foreach (int regionNo in RegionRights) sb.AppendFormat("INSERT INTO #tmpUserMappingDetail VALUES ({0},'R')\r\n", regionNo);
            foreach (int menuNo in MenuRights) sb.AppendFormat("INSERT INTO #tmpUserMappingDetail VALUES ({0},'M')\r\n", menuNo);
            cloneCon.ExecuteNonQuery(sb.ToString());

            // The per-exchange table is created only when there is at least one entry.
            if (MenuRightsUserExWise != null && MenuRightsUserExWise.Count > 0)
            {
                // Clearing is needed because the builder still holds the first batch. Running it
                // again would repeat CREATE TABLE #tmpUserMappingDetail, which fails on this
                // session because the table already exists.
                sb.Clear();
                sb.Append("CREATE TABLE #tmp_MenuRightsUserExchangeWise ( n_MenuNo numeric(12,0),n_ParentMenuNo numeric(12,0),n_ExNo tinyint,n_UserNo int ,s_ProductType Varchar(10)) \r\n");
                foreach (UserExchangeWiseMenu userWiseExForMenu in MenuRightsUserExWise)
                {
                    // Product type is always 'P'. The exchange number goes into a tinyint column,
                    // so values above 255 fail on insert.
                    sb.AppendFormat("INSERT INTO #tmp_MenuRightsUserExchangeWise VALUES ({0},{1},{2},{3},'P' )\r\n",
                       userWiseExForMenu.UserExchangeWiseMenuNo, userWiseExForMenu.UserExchangeWiseParentMenuNo, userWiseExForMenu.UserExchangeWiseExNo, userWiseExForMenu.UserExchangeWiseUserNo);
                }
                cloneCon.ExecuteNonQuery(sb.ToString());
            }
            StoredProcedure spUserMaster = new StoredProcedure("sp_UserMaster");
            // "I" for a record built by the default constructor, "U" for a loaded one.
            spUserMaster["@Ps_Query"] = (userNo == 0) ? "I" : "U";
            spUserMaster["@Pn_UserNo"] = usNo;
            spUserMaster["@Ps_Code"] = userCode;
            spUserMaster["@Ps_Name"] = userName;

            // Only an exact "P" sends the encrypted password, with no trimming as in DoLogin.
            // Other types leave @Ps_Password unset.
            if (authenticationType == "P")
            {
                spUserMaster["@Ps_Password"] = Cryptography.Encrypt(password);
            }
            spUserMaster["@Ps_Lock"] = locked ? "Y" : "N";
            spUserMaster["@Pn_Status"] = userStatus;
            // Parses the text kept since loading with the current culture; text that cannot be
            // parsed throws FormatException.
            spUserMaster["@Pd_StatusLastChange"] = Convert.ToDateTime(statusLastChange);
            spUserMaster["@Pn_LastUserNo"] = loggedInUserNo;
            spUserMaster["@Pn_GroupNo"] = groupNo;
            spUserMaster["@Pn_Category"] = category;
            spUserMaster["@Ps_WebAccess"] = webAccess ? "Y" : "N";
            spUserMaster["@Ps_Client"] = clientCode;
            spUserMaster["@Ps_DomainName"] = domainName;
            spUserMaster["@Ps_AuthenticationType"] = authenticationType;
            spUserMaster["@Ps_Freezed"] = freezed ? "Y" : "N";
            cloneCon.ExecuteNonQuery(spUserMaster);
            cloneCon.Close();
        }

        /// <summary>
        /// Returns the text value of one system parameter by number from the first result row. It
        /// throws if the query returns no row.
        /// </summary>
        public string GetBlackOrWhiteList(int iSystemParamNo)
        {
            DataTable dtSystemParam = new DataTable();
            string str_SystemParamValue = string.Empty;
            ProtectorConnection cloneCon =GlobalVariables.Connection.Clone();
            dtSystemParam = cloneCon.GetDataTable("exec sp_GetParametrizedInlineQueryData @Ps_QueryName = 'GETSysParamValue', @Pn_Param1=" + iSystemParamNo.ToString()+" ", "tmp_SystemParam");
            str_SystemParamValue = dtSystemParam.Rows[0]["s_SysParamValue"].ToString();
            return str_SystemParamValue;
        }

    }
    
}
