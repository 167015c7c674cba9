using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using MATCH.ReportBuilder.Engine;
using WebAppSettingsHelper;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
	/// <summary>
	/// Base page for report builder pages. It keeps one engine Application per product instance in
	/// session, under the key that KeyName picks.
	/// </summary>
	public class BasePage : Page
	{
		#region Public Properties

		public static string KeyName
		{
			get
			{
				// The comparison ignores case, so "CASH" or "Cash" in the query string also
				// selects the cash instance key; any other value or no request context uses the
				// default key.
				if ((HttpContext.Current != null) && (string.Compare(HttpContext.Current.Request.QueryString["ProductInstance"], "cash", true) == 0))
					return MRB_CASH_Instance_Key;
				else
					return MRB_Instance_Key;
			}
		}

		public Size ClientResolution
		{
			get
			{
				return this.clientResolution;
			}
		}

		public bool CheckForSession
		{
			get
			{
				return this.checkForSession;
			}
			set
			{
				this.checkForSession = value;
			}
		}

		public Products HostApplication
		{
			get
			{
				// Derivatives (0, the MATCH host) is both the unread state and a valid result, so when RBProduct is
				// missing or empty the setting is read again on every access.
				if(this.hostApplication == Products.Derivatives)
				{
					this.hostApplication = Products.Derivatives;
					string product = System.Configuration.ConfigurationManager.AppSettings["RBProduct"];
					if(!string.IsNullOrEmpty(product))
						this.hostApplication = (Products)Enum.Parse(typeof(Products), product, true);
				}
				return this.hostApplication;
			}
		}

		/// <summary>
		/// Exits the Report Builder instances held in the current session
		/// </summary>
		public void UnloadReportBuilder()
		{
			UnloadReportBuilder(this.Session);
		}

		/// <summary>
		/// UnloadReportBuilder
		/// </summary>
		public static void UnloadReportBuilder(HttpSessionState session)
		{
			// Each instance is exited in its own try, so a failing Exit on the cash instance still
			// lets the other instance be unloaded.
			try
			{
				if((session != null) && (session[MRB_CASH_Instance_Key] != null))
				{
					((Application)session[MRB_CASH_Instance_Key]).Exit();
					session.Remove(MRB_CASH_Instance_Key);
				}
			}
			catch
			{
			}

			try
			{
				if((session != null) && (session[MRB_Instance_Key] != null))
				{
					((Application)session[MRB_Instance_Key]).Exit();
					session.Remove(MRB_Instance_Key);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Property returns a Report Builder Engine Application object from session
		/// If the object does not already exist in session 
		/// 1. Reads the path to Registry
		/// 2. Creates a Registry object 
		/// 3. Creates a Report Engine Application object
		/// 4. Connects to the database and logs in the current user
		/// 5. Stores the object in Session
		/// </summary>
		public Application ReportBuilder
		{
			get
			{
				// check if Report Builder has already been added to the Session
				if (Session[KeyName] == null)
				{
					// read the path to Registry file
					string registryFile = System.Configuration.ConfigurationManager.AppSettings["RBRegistryFilePath"];
					registryFile = (string.IsNullOrEmpty(registryFile) == true) ?
						"~/ReportBuilder/RBRegistry.xml" : registryFile;

					// Map the virtual path to the physical file system path
					registryFile = Server.MapPath(registryFile);

					// create a registry object
					IRegistry registry = new Registry(registryFile);

					// create Report Builder Release Edition Application object
					Application rbApp = new Application(2, registry);
                    
					//check if the host application is MATCH
					if(this.HostApplication == Products.Derivatives)
					{
						// These session values must be set before the first access; a missing
						// entry throws a NullReferenceException here.
						string t_EntityNo = Page.Session["MBC"].ToString();
						string cStr = Page.Session["CStr"].ToString();
						string sPwd = string.Empty;//Password
						string sWork = string.Empty;
						// existing path
						string filePath = System.Configuration.ConfigurationManager.AppSettings["WebDBConfigPath"];
                        
						DbDetails connstringDetails = new DbDetails();
						CConfigSettingsHelper ConfigObj = new CConfigSettingsHelper(filePath);

						if(KeyName == MRB_CASH_Instance_Key)
						{
							ConfigObj.GetConnectionStringDetails(t_EntityNo, cStr, ConnStringType.CashConnString, ref connstringDetails, ref sPwd);
						}
						else
						{
							ConfigObj.GetConnectionStringDetails(t_EntityNo, cStr, ConnStringType.IntConnString, ref connstringDetails, ref sPwd);
						}

						ZalsaLix.CEncryptDecrypt objDecrypt = new ZalsaLix.CEncryptDecrypt(false);
                        objDecrypt.ApplicationID = "Match";
						byte[] EncVal = new byte[256];
						// Only a zero return counts as success; the decrypted bytes are read as
						// UTF-16, so a non-zero result stops the connection attempt.
						if( objDecrypt.Decrypt(connstringDetails.Password , ref EncVal, ref sPwd, ref sWork) == 0 )
						{
							sPwd = System.Text.Encoding.Unicode.GetString(EncVal);
						}
						else
						{
							throw new Exception("Decryption of password failed");
						}

						if (KeyName == MRB_CASH_Instance_Key)
						{
							// connect to the database
							rbApp.Connect(connstringDetails.ServerName, connstringDetails.DatabaseName, connstringDetails.UserId, sPwd, Products.Cash);

							string ent_code = Session["s_UserId"].ToString();
							int ent_no = -1;

							//Get the User Id from Cash
							ent_no = rbApp.GetCashUserId(ent_code);

							// With no matching cash user the engine stays connected but not logged
							// in, and it is returned without being stored in session.
							if (ent_no == -1)
							{
								ShowMessageBox(string.Format("Create an user with '{0}' in MATCH Cash to access Report Builder.", ent_code), "msgMissingCashUserCode");
								sPwd = null;
								return rbApp;
							}
							else
							{
								// login
								rbApp.Login(ent_no, Session["s_UserName"].ToString(), ent_code, string.Empty);
							}
						}
						else
						{
							// connect to the database
							rbApp.Connect(connstringDetails.ServerName, connstringDetails.DatabaseName, connstringDetails.UserId, sPwd, Products.INT);

							// login
							rbApp.Login((int)Session["n_EntityNo"], Session["s_UserName"].ToString(), Session["s_UserId"].ToString(), string.Empty);
						}

						sPwd = null;
					}
					else if (this.HostApplication == Uniview)
					{
						//Connect to database.
						string uniview_DBServerName = string.Empty; ;
						string uniview_DBName = string.Empty;
						string uniview_DBUserName = string.Empty;
						string uniview_DBPassword = string.Empty;

						uniview_DBServerName = GetDecryptedValue(System.Configuration.ConfigurationManager.AppSettings["SERVERNAME"]);
						uniview_DBName = GetDecryptedValue(System.Configuration.ConfigurationManager.AppSettings["DATABASE"]);
						uniview_DBUserName = GetDecryptedValue(System.Configuration.ConfigurationManager.AppSettings["USERID"]);
						uniview_DBPassword = GetDecryptedValue(System.Configuration.ConfigurationManager.AppSettings["PASSWORD"]);

						string strCon = "Data Source={0};Initial Catalog={1};User Id={2};Password={3};";
						strCon = string.Format(strCon, uniview_DBServerName, uniview_DBName, uniview_DBUserName, uniview_DBPassword);

						// The formatted string is parsed back so that the values come out as
						// SqlConnectionStringBuilder reads them; a decrypted value holding ';' or
						// '=' fails the parse or changes the keys.
						SqlConnectionStringBuilder sqlDBBuilder = new SqlConnectionStringBuilder(strCon);
						{
							object result = new object();
							sqlDBBuilder.TryGetValue("Data Source", out result);
							uniview_DBServerName = result.ToString();

							sqlDBBuilder.TryGetValue("Initial Catalog", out result);
							uniview_DBName = result.ToString();

							sqlDBBuilder.TryGetValue("User ID", out result);
							uniview_DBUserName = result.ToString();

							sqlDBBuilder.TryGetValue("Password", out result);
							uniview_DBPassword = result.ToString();
						}

						rbApp.Connect(uniview_DBServerName, uniview_DBName, uniview_DBUserName, uniview_DBPassword, Uniview);

						uniview_DBName = null;
						uniview_DBServerName = null;
						uniview_DBUserName = null;
						uniview_DBPassword = null;

						// login
						BaseProductUserTypes userType = UniviewUser;
						rbApp.Login((int)Session["LoggedInEntityId"], Session["LoggedInEntityName"].ToString(), Session["LoggedInEntityCode"].ToString(), null, userType);
					}
					else
					{
						throw new Exception("Web Report Builder does not support this product yet.");
					}

					// add the object to session
					Session.Add(KeyName, rbApp);

					return rbApp;
				}
				else
				{
					return (Application)Session[KeyName];
				}
			}
		}

		/// <summary>
		/// Returns the report from session for the specified ReportId
		/// </summary>
		/// <param name="ReportId"></param>
		public Report GetReport(string ReportId)
		{
			string key = GetSessionKey(ReportId, Session.SessionID);
			return (Report )Session[key]; 
		}


		public string CompanyLogoPath
		{
			get
			{
				// This reads the field, not HostApplication, so it sees Uniview only after
				// HostApplication has been read once on this page instance.
				if (this.hostApplication == Uniview)
					return this.Page.MapPath(VirtualPathUtility.ToAbsolute("~/images/CompanyLogo.jpg"));
				else if (this.hostApplication == Products.Derivatives && Session["MBC"] != null)
				{
					string filePath = System.Configuration.ConfigurationManager.AppSettings["WebDBConfigPath"];
					CConfigSettingsHelper ConfigObj = new CConfigSettingsHelper(filePath);
					// The logo is taken from the member's folder when that file exists; otherwise
					// the shared default logo is used.
					string matchGif = ConfigObj.GetMemberPath(Session["MBC"].ToString()) + "/company_logo.gif";
					matchGif = this.Page.MapPath(VirtualPathUtility.ToAbsolute("~/" + matchGif));

					if(File.Exists(matchGif))
						return matchGif;
					else
						return this.Page.MapPath(VirtualPathUtility.ToAbsolute("~/DependentFiles/IMAGES/CompLogo.gif"));
				}
				else
				{
					return this.Page.MapPath(VirtualPathUtility.ToAbsolute("~/DependentFiles/IMAGES/CompLogo.gif"));
				}
			}
		}

		/// <summary>
		/// Returns the report based on the ReportId value present in the QueryString and Session
		/// If ReportId is not present in the QueryString, null is returned
		/// </summary>
		public Report GetReport()
		{
			int reportId = -1;

			if(Request.QueryString["ReportId"] != null)
			{
				if (int.TryParse(Request.QueryString["ReportId"], out reportId))
				{
					string key = GetSessionKey(reportId.ToString(), Session.SessionID);

					//if there is a different report saved with the same Id "if user created new report after open some saved report"
					//we need to check the "CMD" parameter to show the correct report; a postback
					//posts to the same URL, so only the first request opens it again
					if((string.Compare(Request.QueryString["cmd"], "open", true) == 0 && !IsPostBack) || Session[key] == null)
					{
						if (Session[key] != null)
						{
							//fixing memory leak issue, need to close report engine from database before opening the new one
							if(Session[key] is Report)
							{
								((Report)Session[key]).Close();
							}
							// The old report is closed and removed before the new one is opened,
							// so that only the new engine report is held.
							Session.Remove(key);
						}

						// this will overwrite this Session key with the new value
						Report rpt = this.ReportBuilder.OpenReport(reportId);

						//reading is the CSS is static and apply it
						string reportCSS = System.Configuration.ConfigurationManager.AppSettings["RBStaticReportCSS"];
						// The fixed styles apply only when RBStaticReportCSS is exactly "Y"; any
						// other value keeps the report's stored styles.
						if(reportCSS == "Y")
						{
							rpt.UseLegendForeColor = false;

							//group header
							rpt.Styles[ReportStyleTypes.GroupHeader].BackColor1 = System.Drawing.Color.FromArgb(0, 51, 102);
							rpt.Styles[ReportStyleTypes.GroupHeader].Font = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Point);
							rpt.Styles[ReportStyleTypes.GroupHeader].ForeColor = Color.White;

							//Report Header Footer style
							rpt.Styles[ReportStyleTypes.ReportHeaderFooter].BackColor1 = Color.White;
							// This font is sized in pixels, while the other styles use points.
							rpt.Styles[ReportStyleTypes.ReportHeaderFooter].Font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
							rpt.Styles[ReportStyleTypes.ReportHeaderFooter].ForeColor = Color.Red;

							//report detail rows odd style
							rpt.Styles[ReportStyleTypes.OddRows].BackColor1 = Color.White;
							rpt.Styles[ReportStyleTypes.OddRows].Font = new Font("Arial", (float)8, FontStyle.Regular, GraphicsUnit.Point);
							rpt.Styles[ReportStyleTypes.OddRows].ForeColor = Color.Black;

							//report detail row even line style
							rpt.Styles[ReportStyleTypes.EvenRows].BackColor1 = Color.FromArgb(204, 204, 204);
							rpt.Styles[ReportStyleTypes.EvenRows].Font = new Font("Arial", (float)8, FontStyle.Regular, GraphicsUnit.Point);
							rpt.Styles[ReportStyleTypes.EvenRows].ForeColor = Color.Black;
				
							//Report Column Header style
							rpt.Styles[ReportStyleTypes.ColumnHeader].BackColor1 = Color.FromArgb(153, 153, 153);
							rpt.Styles[ReportStyleTypes.ColumnHeader].Font = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Point);
							rpt.Styles[ReportStyleTypes.ColumnHeader].ForeColor = Color.White;
				
							//Report Column Footer style
							rpt.Styles[ReportStyleTypes.ColumnFooter].BackColor1 = Color.White;
							rpt.Styles[ReportStyleTypes.ColumnFooter].Font = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Point);
							rpt.Styles[ReportStyleTypes.ColumnFooter].ForeColor = Color.Black;

							rpt.BorderStyle = ReportBorderStyleEnum.AllBorders;
						}

						Session.Add(key, rpt);

						return rpt;
					}
					else
					{	//there is no need to open the report from data base, it's the same report we have saved in the session
						Report rpt = (Report)Session[key];

						return rpt;
					}
				}
				else
				{
					// A non-numeric id such as "NewRpt_3" from SetReport is looked up in session
					// only and is never opened from the database.
					string key = GetSessionKey(Request.QueryString["ReportId"], Session.SessionID);
					Report rpt = (Report )Session[key];
				
					return rpt;
				}
			}
			return null;
		}

		protected override void OnLoad(EventArgs e)
		{
			//Theme
			if(this.HostApplication == Products.Derivatives)
			{
				HttpCookie current = this.Page.Request.Cookies["mysheet"];
				string css = "~/DependentFiles/CSS/blue.css"; //default

				if (current != null)
				{
					if (current.Value == "gold-theme")
						css = "~/DependentFiles/CSS/gold.css"; 
					else if (current.Value == "green-theme")
						css = "~/DependentFiles/CSS/green.css"; 
					else if (current.Value == "lilac-theme")
						css = "~/DependentFiles/CSS/lilac.css"; 
					else if (current.Value == "rust-theme")
						css = "~/DependentFiles/CSS/rust.css"; 
					else if (current.Value == "teal-theme")
						css = "~/DependentFiles/CSS/teal.css"; 
				}

				//link
				HtmlLink link = new HtmlLink();
				link.Href = VirtualPathUtility.ToAbsolute(css);
				link.Attributes.Add("type", "text/css");
				link.Attributes.Add("rel", "stylesheet");
				this.Page.Header.Controls.Add(link);
			}

			//check for session
			if(this.CheckForSession == true)
			{
				// A missing n_EntityNo is treated as an expired session. Response.End stops the
				// request, and the return keeps the steps below from running.
				if(this.HostApplication == Products.Derivatives 
					&& this.Session["n_EntityNo"] == null)
				{
					HttpContext.Current.Response.Redirect(VirtualPathUtility.ToAbsolute("~/Common/ASPX/SessionExpiry.aspx"));
					HttpContext.Current.Response.End();
					return;
				}
				if (this.HostApplication == Uniview)
				{
					if(this.Session["LoggedInEntityId"] == null || this.Session["LoggedInEntityType"] == null)
					{
						HttpContext.Current.Response.Redirect(VirtualPathUtility.ToAbsolute("~/Masters/SessionExpired.aspx"));
						HttpContext.Current.Response.End();
						return;
					}
				}
			}
			
			int parsed;

			//width
			int width = 1024;
			// A missing or non-numeric w or h falls back to 1024x768.
			if (int.TryParse(Request.QueryString["w"], out parsed))
				width = parsed;

			//height
			int height = 768;
			if (int.TryParse(Request.QueryString["h"], out parsed))
				height = parsed;

			this.clientResolution = new Size(width, height);

			// The base OnLoad runs last, so the page's Load handlers see the theme link and
			// ClientResolution already set.
			base.OnLoad(e);
		}

		#endregion

		#region Private Data Members

		private bool checkForSession = true;
		private const string MRB_CASH_Instance_Key = "MRBCashInstance";
		private const string MRB_Instance_Key = "MRBInstance";

		/// <summary>
		/// width and height of client browser
		/// </summary>
		private Size clientResolution;
		
		private Products hostApplication;
		
		private string companyLogoPath;

		// Host products, a report type and a user type the engine (009) has no number for: this
		// engine is never connected as one of them, so the comparisons with them do not hold.
		protected const Products Uniview = (Products)'V', PMS = (Products)'P', CustomReport = (Products)'R';
		protected const ReportTypes PivotTable = (ReportTypes)'P';
		protected const BaseProductUserTypes UniviewUser = (BaseProductUserTypes)'V';
		#endregion
		#region SetReport

		/// <summary>
		/// Saves the report to the specific session key and returns the same key to access it later from session
		/// </summary>
		/// <param name="rpt"></param>
		public string SetReport(Report rpt)
		{
			return SetReport(rpt, false);
		}

		public string SetReport(Report rpt, bool NewReport)
		{
			string key;
			if(NewReport == false)
			{
				// A saved report is stored under its numeric id, replacing whatever was cached
				// under the same key.
				key = GetSessionKey(rpt.Id.ToString(), Session.SessionID);
				Session[key] = rpt;

				return key;
			}

			// A new report gets one more than the highest NewRpt number in session, for example 2
			// when NewRpt_1 exists, giving the key "NewRpt_2".
			int repno = 0;
			string prefix = Session.SessionID + "_RB_RptId_NewRpt_";
			foreach(string s in Session.Keys)
			{
				if(s.StartsWith(prefix))
				{
					int n = 0;
					if(int.TryParse(s.Replace(prefix, ""), out n) && n > repno)
						repno = n;
				}
			}

			repno++;
			Session[prefix + repno.ToString()] = rpt;
			return "NewRpt_" + repno.ToString();
		}

		#endregion

		#region GetSessionKey

		/// <summary>
		/// Returns the session key in a consistent manner so that it can be used all 
		/// over in the application
		/// </summary>
		/// <param name="ReportId"></param>
		/// <param name="SessionId"></param>
		public static string GetSessionKey(string ReportId, string SessionId)
		{
			return SessionId + "_RB_RptId_" + ReportId;
		}

		#endregion

		#region Get / Set rpt datasource

		public static DataView GetRptDataSource(string ReportId, string SessionId)
		{
			string path = System.IO.Path.GetTempPath();
			// The file name is the session key, so SetRptDataSource must have written it in the
			// same session; a missing file throws here.
			string sTempFile = System.IO.Path.Combine(path, GetSessionKey(ReportId, SessionId));
			DataTable dtCashData = new DataTable();
			dtCashData.ReadXml(sTempFile);
			return dtCashData.DefaultView;
		}

		public static void SetRptDataSource(string reportId, DataTable dtSource)
		{
			if(dtSource != null && !string.IsNullOrEmpty(reportId))
			{
				string key = GetSessionKey(reportId, HttpContext.Current.Session.SessionID);

				string path = System.IO.Path.GetTempPath();
				string filePath = System.IO.Path.Combine(path, key);

				// The schema is written with the data so that ReadXml can rebuild the column
				// types.
				dtSource.WriteXml(filePath, XmlWriteMode.WriteSchema, false);
			}
		}

		#endregion

		#region Show Message
		public void ShowMessageBox(string Message)
		{
			ShowMessageBox(Message, "msgbox");
		}

		public void ShowMessageBox(string Message, string key)
		{
			// The key names the startup script, so a second message with the same key in one
			// request is not registered.
			ScriptManager.RegisterStartupScript(this, this.GetType(), key, string.Format("alert('{0}');", HttpUtility.JavaScriptStringEncode(Message)), true);
		}

		#endregion
		
		#region Close Window
		
		public void Close()
		{
			ScriptManager.RegisterStartupScript(this, this.GetType(), "close", "window.close();", true);
		}

		#endregion
		
		#region Redirect
		public void Redirect(string Url, bool appendTimeStamp)
		{
			string sc = "location.href='" + HttpUtility.JavaScriptStringEncode(Url);

			string product = Request.QueryString["ProductInstance"];
			if (!string.IsNullOrEmpty(product))
			{
				if (sc.Contains("?"))
					sc += "&ProductInstance=" + HttpUtility.JavaScriptStringEncode(product);
				else
					sc += "?ProductInstance=" + HttpUtility.JavaScriptStringEncode(product);
			}

			//check if we need to add &t parameter to avoid caching
			if(appendTimeStamp == true)
			{
				if(sc.Contains("?") == true)
					sc += "&t=";
				else
					sc += "?t=";


				// From here on the string is JavaScript, so the timestamp and screen size are
				// worked out in the browser; they supply the w and h that OnLoad reads.
				sc += "'+(new Date()).getTime()+'&w='+screen.width+'&h='+screen.height;";
			}
			else
			{
				sc += "';";
			}

			ScriptManager.RegisterStartupScript(this, this.GetType(), "redirect", sc, true);
		}
		#endregion
		#region GetDecryptedValue

		/// <summary>
		/// Decrypts the value, values shorter than 100 characters are returned as they are
		/// </summary>
		/// <param name="sEncryptedValue"></param>
		private string GetDecryptedValue(string sEncryptedValue)
		{
			try
			{
				// check if the value is encrypted
				if (sEncryptedValue.Length < 100)
					return sEncryptedValue;
				
				ZalsaLix.CEncryptDecrypt EnCrypt = new ZalsaLix.CEncryptDecrypt(false);
				EnCrypt.ApplicationID = "Match";
				byte[] byEncVal = null;
				string sWork = "";
				string outippadd = "";
				string sPwd = "";
				if( EnCrypt.Decrypt(sEncryptedValue, ref byEncVal, ref sWork, ref outippadd) == 0 )
				{
					// If Decrypt returns non-zero, an empty string is returned instead of an
					// exception.
					sPwd = System.Text.Encoding.Unicode.GetString(byEncVal);
				}

				return sPwd;
			}
			catch(Exception ex)
			{
				throw new Exception("BasePage.cs:GetDecryptedValue(). Details: "+ ex.Message, ex);
			}
		}
		#endregion

	}
}
