/*
 * Loads a saved report definition from SQL Server and keeps its columns, base views, relations,
 * styles, export options and header/footer notes in memory. It turns these into SQL batches that
 * fill a DataView, and it writes the definition back as a SQL view plus an XML settings document.
 * Opening a report parses the stored view text and XML, then compiles the SELECT without running
 * it, to find columns that no longer exist. GetDataSet fills the cached datasource and footer
 * totals, which Export passes to a ReportViewer for CSV, HTML, PDF, Excel or text output. All
 * database steps share one SqlConnection, and WebState decides from app.ParentApplicationId when
 * it is opened or closed.
 */
namespace MATCH.ReportBuilder.Engine
{
    using C1.Win.C1TrueDBGrid;
    using MATCH.ReportBuilder.Engine.Export;
    using MATCH.ReportBuilder.Win;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// A report is only created through the internal constructors: one opens a stored report by id,
    /// the other builds an unsaved one whose id stays 0 until Save stores it.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// Checks only when some column uses SQL grouping or an SQL aggregate. Then every visible,
        /// non-filler column must be SQL-grouped, aggregated or filter-only, or a
        /// ValidationException names it. The method never returns false, so callers only see a
        /// failure as the exception.
        /// </summary>
        public bool ValidateReport()
        {
            if (this.ContainsSqlGrouping)
            {
                foreach (Column column in this.columns)
                {
                    if (!column.IsHidden && !column.IsFillerColumn)
                    {
                        // Example: with one column SQL-grouped, a visible column that is only
                        // grid-grouped and has no SQL aggregate fails here, because the GROUP BY
                        // that GetDataSet builds lists only SqlGrouping and Both columns.
                        if (((column.GroupingType == GroupingTypes.None) || (column.GroupingType == GroupingTypes.GridGrouping)) && ((column.SqlAggregateType == AggregateTypes.None) && !column.IsFilterOnly))
                        {
                            throw new ValidationException(string.Format("Column '{0}' should be grouped or it should have aggregate or it should not be shown in report.", column.Caption), "ReportValidation");
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a plain-text diagnostic file: the exception details, the text in
        /// recentExceutedQueries, each column's name and alias, the base views and the joins. Any
        /// existing file at fileName is overwritten.
        /// </summary>
        public void WriteDumpFile(Exception ex, string fileName)
        {
            // Encoding.ASCII writes each non-ASCII character, for example in a caption, as '?';
            // 0x1000 is the buffer size.
            StreamWriter writer = new StreamWriter(fileName, false, Encoding.ASCII, 0x1000);

            // The placeholders are not in print order: {5} caption and {6} type come first in the
            // text, and {2} is the local time.
            writer.Write(string.Format(
@"ReportName: {5}
ReportType: {6}
Time: {2}
Exception Type: {0}
Message: {1}
StackTrace: {3}
{4}",
ex.GetType().ToString(),
ex.Message,
DateTime.Now.ToString(),
ex.StackTrace,
ex.InnerException != null ? "InnerException: " + ex.InnerException.ToString() + "\r\n" : "",
this.Caption,
this.Type));

            writer.WriteLine("Recently Executed Queries");
            writer.WriteLine(this.recentExceutedQueries);
            writer.WriteLine("Columns List");

            foreach (Column column in this.Columns)
            {
                // PadRight(50) lines the aliases up in a second column. A name of 50 or more
                // characters is not cut, so its alias simply follows it.
                writer.WriteLine(column.Name.PadRight(50) + column.Alias);
            }
            writer.WriteLine("BaseView list");
            foreach (string s in this.BaseViews)
            {
                writer.WriteLine(s);
            }

            writer.WriteLine("Joins list");
            foreach (Relation relation in this.Relations)
            {
                writer.WriteLine(relation.ToString());
            }

            writer.Close();
            // Clearing the query log means a later dump lists only queries recorded after this
            // one.
            this.recentExceutedQueries = string.Empty;
        }

        #region Private Members

        /// <summary>
        /// Default auto-refresh interval. openReport falls back to it when the 'int' attribute is
        /// missing, and Save writes 'int' only when the interval differs from it.
        /// </summary>
        private const int DefaultReportAutoRefreshInterval = 60000;
        /// <summary>
        /// Set by tryAutoBindMissingColumns, so automatic rebinding runs at most once per Report;
        /// after that, missing-column errors in GetDataSet raise InvalidColumnsException.
        /// </summary>
        private bool autoBindAttempted;
        private int id;
        private string name;
        /// <summary>
        /// Idle, Executing or Cancelled. TryStopFetchingData acts only while it is Executing, and
        /// GetDataSet's finally block returns it to Idle.
        /// </summary>
        private DBOperation isFetchingData;
        private int categoryId;
        private ReportBorderStyleEnum borderStyle;
        private ReportTypes type;
        private BaseViewCollection baseViews;
        private ColumnCollection columns;
        private RelationCollection relations;
        private Dictionary<string, Style> styles;
        /// <summary>
        /// Cleared by openReport and by a successful Save. Set by the new-report constructor and by
        /// BorderStyle and the header/footer setters when their value really changes.
        /// </summary>
        internal bool isModified;
        /// <summary>
        /// Holds the SQL text of the batch GetDataSet is running; GetDataSet's finally block
        /// empties it again, and WriteDumpFile prints and clears it.
        /// </summary>
        internal string recentExceutedQueries;
        private Application app;
        private User owner;
        /// <summary>
        /// The single connection every query in this class uses. openReport and the new-report
        /// constructor create it; WebState and Close open or close it.
        /// </summary>
        internal SqlConnection sqlcon;
        /// <summary>
        /// Kept in a field rather than a local so TryStopFetchingData can reach the running
        /// SelectCommand and cancel it. GetDataSet creates a new adapter on each call and disposes
        /// it in its finally block.
        /// </summary>
        private SqlDataAdapter daFetchRptDataSource;
        /// <summary>
        /// Third result set of the OPEN_RPT call. The date/entity Export overload looks up its rows
        /// by s_TypeId and reads s_ColumnCaption. A report made with the new-report constructor
        /// never loads this table.
        /// </summary>
        private DataTable dtMessengerFilterMapping;
        private CSVExportOptions csvExportOption;
        private XLSExportOption xlsExportOption;
        private bool autoRefesh;
        private string footerText;
        private bool useGlobalHeaderFooter;
        private string headNote;
        private string footNote;
        private int autoRefreshInterval;
        private Version xmlDocVersion;
        /// <summary>
        /// Set by the date/entity Export overload to an '[caption] IN (...)' test. GetDataSet uses
        /// it as the WHERE clause of its final SELECT when app.ParentApplicationId is 1.
        /// </summary>
        private string msgFilterCondition;
        private bool showSortDirection;
        private StringAlignment columnHeaderAlignment;

        //cache
        internal DataView datasource;

        private string dsXmlFilePath;
        private bool useLegendForeColor;

        #endregion
        #region Private Methods

        /// <summary>
        /// Finds a keyword in SQL text. The regular expression is tried first, case-insensitively,
        /// and only when it has no match is searchText looked up with IndexOf. The result is the
        /// found position, or -1 when neither is found; callers use -1 to detect absence.
        /// </summary>
        private int getIndex(string input, string searchText, string regExPattern, int startIndex)
        {
            Regex rx = new Regex(regExPattern, RegexOptions.IgnoreCase);
            Match match = rx.Match(input, startIndex);

            int idx = 0;
            if (match.Success)
            {
                // For a pattern such as ']\sFROM\s' this is the position of the leading bracket,
                // not of the keyword itself.
                idx = match.Index;
            }
            else
            {
                idx = input.IndexOf(searchText, startIndex, StringComparison.CurrentCultureIgnoreCase);
            }

            rx = null;
            match = null;

            return idx;
        }

        /// <summary>
        /// Runs sp_CRWorker with OPEN_RPT and reads three result sets in order: the stored view
        /// text split over rows, one row with the XML settings and report metadata, and the
        /// messenger filter mapping. The view text is then cut into its SELECT list and FROM part,
        /// and the collections are rebuilt from those pieces and the XML. Finally parseReport
        /// checks the SQL against the database.
        /// </summary>
        private void openReport(int ReportId)
        {
            // The connection is created here and kept in sqlcon for the life of the report.
            sqlcon = app.Connection.CreateSqlConnection();
            SqlCommand cmd = new SqlCommand("sp_CRWorker", sqlcon);
            string xml = "";

            cmd.CommandType = CommandType.StoredProcedure;
            // A timeout of 0 lets the procedure run with no time limit.
            cmd.CommandTimeout = 0;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@Ps_Cmd", "OPEN_RPT");
            cmd.Parameters.AddWithValue("@Pn_ReportId", ReportId);
            cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", app.CurrentUser.Id);
            SqlDataReader expDataReader = null;
            try
            {
                expDataReader = cmd.ExecuteReader();
            }
            catch (SqlException e)
            {
                // WebState(false) runs before the error is passed on, so a failed open leaves the
                // connection in the same state as a successful one.
                this.WebState(false);
                //Permission error handling
                if (e.Number >= 50000 && e.State == 30)
                {
                    throw new InsuffcientRights("Insufficient rights to open to report.");
                }
                throw e;
            }

            // This first Read positions on the first row, so the do-while below consumes that row
            // before reading further. If the result set is empty, nothing is loaded and only the
            // connection state is reset.
            expDataReader.Read();
            if (expDataReader.HasRows)
            {
                do
                {
                    // Long view text arrives as several rows of one string column, joined in
                    // order.
                    xml += expDataReader.GetString(0);
                } while (expDataReader.Read());

                expDataReader.NextResult();
                XmlDocument doc = new XmlDocument();
                expDataReader.Read();
                // An empty or NULL XML cell leaves doc without a root element; the missing Report
                // node is added further down by initReportXml.
                if (expDataReader.HasRows && expDataReader[0] != DBNull.Value && expDataReader[0] != null && !string.IsNullOrEmpty(expDataReader[0].ToString()))
                {
                    doc.LoadXml(expDataReader.GetString(0));
                }
                // The metadata columns come from the same row as the XML.
                this.categoryId = Convert.ToInt32(expDataReader["n_CategoryId"]);
                this.owner = new User(Convert.ToInt32(expDataReader["OwnerUserId"]), expDataReader["OwnerUserCode"].ToString(), expDataReader["OwnerUserName"].ToString(), BaseProductUserTypes.User);
                this.name = expDataReader["ReportName"].ToString();
                // An s_Type of 'R' is read as a report, and any other value as a user base view.
                // The third character of the stored name then marks sample reports; this check is
                // case-sensitive, unlike IsSampleReport.
                this.type = expDataReader["s_Type"].ToString() == "R" ? ReportTypes.UserReport : ReportTypes.UserBaseView;
                if (this.type == ReportTypes.UserReport && this.name[2] == 'G')
                {
                    this.type = ReportTypes.SampleReport;
                }

                this.id = Convert.ToInt32(expDataReader["ReportId"]);

                expDataReader.NextResult();
                // Load consumes the third result set. Every column is then made writable, because
                // DataTable.Load does not guarantee that.
                dtMessengerFilterMapping = new DataTable();
                dtMessengerFilterMapping.Load(expDataReader);
                expDataReader.Close();
                foreach (DataColumn column in dtMessengerFilterMapping.Columns)
                {
                    column.ReadOnly = false;
                }

                // Save writes filter-only columns, and the comma after the last displayed column,
                // behind '--' so that the view ignores them. Removing every '--' brings those
                // columns back into the SELECT list. Flattening tabs and line breaks to spaces
                // lets the plain ' FROM ' and ' WHERE ' fallbacks match.
                xml = xml.Replace("--", "").Replace('\t', ' ').Replace("\r\n", " ");

                // Adding 6 skips the word SELECT. The end search prefers a FROM that follows ']',
                // as it does after the bracketed alias Save writes, so a FROM inside a column
                // expression that does not follow ']' is passed over.
                int start = xml.IndexOf("SELECT", StringComparison.CurrentCultureIgnoreCase) + 6;
                int end = this.getIndex(xml, " FROM ", "]\\sFROM\\s", 0);

                // Example: for 'SELECT a [A] FROM v1,v2 WHERE x=y', start is 6 and end is 11 (the
                // ']'), so this yields ' a [A', without the closing bracket.
                string displayColumnsSql = xml.Substring(start, end - start);

                // 7 is the length of ' WHERE '. When nothing is found, -1 + 7 gives 6, which the
                // start >= 7 test below treats as no WHERE.
                start = this.getIndex(xml, " WHERE ", "\\sWHERE\\s", 0) + 7;
                string conditions = null;
                // In both branches end + 6 moves past the FROM keyword. In the example above,
                // start becomes 30 and end 17, so conditions is Substring(17, 6) = ' v1,v2', the
                // FROM list. Without a WHERE it runs to the end of the text.
                if (start >= 7)
                {
                    end = end + 6;
                    conditions = xml.Substring(end, start - end - 7);
                }
                else
                {
                    end = end + 6;
                    conditions = xml.Substring(end, xml.Length - end);
                }

                // A GROUP BY directly after the FROM list, which can occur when there is no WHERE,
                // is cut off so that only the base view text remains.
                start = conditions.IndexOf("GROUP BY", StringComparison.CurrentCultureIgnoreCase);
                if (start >= 0)
                {
                    conditions = conditions.Substring(0, start).Trim();
                }
                // When an attribute is absent these settings take their defaults: version 1.0,
                // auto-refresh off and the default interval.
                this.xmlDocVersion = new Version(Utility.getAttributeValue(doc["Report"], "version", "1.0"));
                this.autoRefesh = Utility.getAttributeValue(doc["Report"], "autoRefresh", false);
                this.autoRefreshInterval = Utility.getAttributeValue(doc["Report"], "int", DefaultReportAutoRefreshInterval);

                // Relations start empty; columns are built from the SELECT text together with the
                // XML, and base views from the FROM text.
                this.relations = new RelationCollection(this);
                this.columns = new ColumnCollection(displayColumnsSql, doc, this);
                this.baseViews = new BaseViewCollection(conditions, this);

                // A report saved without an XML document gets a fresh Report root here, before the
                // style, export-option and header/footer readers look up nodes under it.
                if (doc["Report"] == null)
                {
                    doc = this.initReportXml(doc);
                }

                this.initStyles(doc);
                this.initExportOptions(doc);
                initHeaderFooter(doc);
                // The border style is stored as a single character cast to the enum, with 'A' when
                // the attribute is missing; Save writes it back the same way.
                this.borderStyle = (ReportBorderStyleEnum)Utility.getAttributeValue(doc["Report"], "bs", 'A');
                // Cleared before parseReport, since loading is not a user change.
                this.isModified = false;
                // Compiles the rebuilt SELECT without running it. Columns that are missing in the
                // database are marked and, on this first attempt, rebound automatically where
                // possible.
                this.parseReport();
            }
            this.WebState(false);
        }

        /// <summary>
        /// Adds a Report root with version 2.0 and an empty columns child, creating the document
        /// first when it is null. The new-report constructor and Save both pass null, so the XML
        /// they build starts with version 2.0.
        /// </summary>
        private XmlDocument initReportXml(XmlDocument xmldoc)
        {
            if (xmldoc == null)
            {
                xmldoc = new XmlDocument();
            }
            XmlNode node = xmldoc.CreateNode(XmlNodeType.Element, "Report", null);
            Utility.setAttributeValue(node, "version", "2.0");
            xmldoc.AppendChild(node);
            XmlNode node2 = xmldoc.CreateNode(XmlNodeType.Element, "columns", null);
            node.AppendChild(node2);
            return xmldoc;
        }

        /// <summary>
        /// Rebuilds the style table from scratch under seven fixed keys. Each Style gets the
        /// document, its key and a fallback style, plus a readable Title. Every key from CHS on
        /// shares the even-row default, and Save writes all seven back.
        /// </summary>
        private void initStyles(XmlDocument xmldoc)
        {
            this.styles = new Dictionary<string, Style>();
            this.styles.Add("GRS", new Style(xmldoc, "GRS", Style.DefaultGroupedRowStyle));
            this.styles["GRS"].Title = "Grouped Row";
            this.styles.Add("ERS", new Style(xmldoc, "ERS", Style.DefaultEvenRowStyle));
            this.styles["ERS"].Title = "Even Row";
            this.styles.Add("ORS", new Style(xmldoc, "ORS", Style.DefaultOddRowStyle));
            this.styles["ORS"].Title = "Odd Row";
            this.styles.Add("CHS", new Style(xmldoc, "CHS", Style.DefaultEvenRowStyle));
            this.styles["CHS"].Title = "Header";
            this.styles.Add("CFS", new Style(xmldoc, "CFS", Style.DefaultEvenRowStyle));
            this.styles["CFS"].Title = "Footer";
            this.styles.Add("RHS", new Style(xmldoc, "RHS", Style.DefaultEvenRowStyle));
            this.styles["RHS"].Title = "Report Heading";
            this.styles.Add("RFS", new Style(xmldoc, "RFS", Style.DefaultEvenRowStyle));
            this.styles["RFS"].Title = "Report Footer";
        }

        /// <summary>
        /// Both export option objects are built from the same document; Save writes them back
        /// through their SaveToReportXmlDoc methods.
        /// </summary>
        private void initExportOptions(XmlDocument ReportXml)
        {
            this.csvExportOption = new CSVExportOptions(ReportXml);
            this.xlsExportOption = new XLSExportOption(ReportXml);
        }

        /// <summary>
        /// Reads the HF node, creating it when it is missing. 'g' defaults to false, so a report
        /// without this node uses its own notes. When 'g' is true the local notes are not read, and
        /// HeadNote and FootNote return the application's notes instead.
        /// </summary>
        private void initHeaderFooter(XmlDocument reportXml)
        {
            XmlNode headerFooterNode = GetHeaderFooterNode(reportXml);
            useGlobalHeaderFooter = Utility.getAttributeValue(headerFooterNode, "g", false);
            if (!useGlobalHeaderFooter)
            {
                headNote = Utility.getAttributeValue(headerFooterNode, "h", string.Empty);
                footNote = Utility.getAttributeValue(headerFooterNode, "f", string.Empty);
            }
        }

        /// <summary>
        /// Null notes are stored as empty strings so that the 'h' and 'f' attributes are written on
        /// every save, even while the global notes are in use.
        /// </summary>
        private void saveHeaderFooter(XmlDocument reportXml)
        {
            XmlNode headerFooterNode = GetHeaderFooterNode(reportXml);
            Utility.setAttributeValue(headerFooterNode, "g", useGlobalHeaderFooter);
            if (headNote == null) headNote = string.Empty;
            if (footNote == null) footNote = string.Empty;
            Utility.setAttributeValue(headerFooterNode, "h", headNote);
            Utility.setAttributeValue(headerFooterNode, "f", footNote);
        }

        /// <summary>
        /// Builds the text stored with a user base view: the dependent statements of each dependent
        /// base view, one per line. The &lt;caption&gt;, &lt;caption1&gt; and &lt;caption2&gt;
        /// placeholders are replaced with saved parameter filter values. Unlike prepareStatements,
        /// a placeholder with no matching parameter is left in the text.
        /// </summary>
        private string createDependentExecStatments()
        {
            string Statements = string.Empty;
            foreach (string view in this.baseViews)
            {
                if (app.BaseViews[view].IsDependent) Statements += app.BaseViews[view].DependentExecs + "\r\n";
            }

            Dictionary<string, string> spParams = new Dictionary<string, string>();
            foreach (Column column in this.columns)
            {
                if (column.IsParameter && column.SaveFilterValue)
                {
                    if (column.DataType == ColumnDataTypes.RangeDate)
                    {
                        // A date range is stored as 'from|to'. For caption Period and value 'a|b'
                        // this adds Period1 = a and Period2 = b; a value without '|' fills only
                        // Period1, and Period2 becomes NULL.
                        string[] values = column.FilterValue.Split('|');
                        spParams.Add(column.Caption + '1', values.Length < 1 ? "NULL" : values[0]);
                        spParams.Add(column.Caption + '2', values.Length < 2 ? "NULL" : values[1]);
                    }
                    else if (!string.IsNullOrEmpty(column.FilterValue))
                    {
                        // Two parameter columns with the same caption make Add throw, because
                        // dictionary keys must be unique.
                        spParams.Add(column.Caption, column.FilterValue);
                    }
                    else
                    {
                        spParams.Add(column.Caption, "NULL");
                    }
                }
            }
            foreach (string paramName in spParams.Keys)
            {
                // Single quotes in values are doubled for SQL string literals. A placeholder
                // written as '<x>' whose value is NULL becomes 'NULL', which the next step turns
                // into a bare NULL.
                Statements = Statements.Replace("<" + paramName + ">", spParams[paramName].Replace("'", "''"));
            }
            Statements = Statements.Replace("'NULL'", "NULL");

            return Statements;
        }

        #endregion
        #region Internal Methods and Functions

        /// <summary>
        /// Opens an existing report. The defaults are set first because openReport overwrites some
        /// of them, and parseReport relies on autoBindAttempted being false.
        /// </summary>
        internal Report(int ReportId, Application Application)
        {
            this.app = Application;
            this.isFetchingData = DBOperation.Idle;
            this.footerText = string.Empty;
            this.showSortDirection = true;
            this.columnHeaderAlignment = StringAlignment.General;
            this.autoBindAttempted = false;
            this.useLegendForeColor = true;
            this.useGlobalHeaderFooter = true;
            this.openReport(ReportId);
        }

        /// <summary>
        /// Rejects captions that contain control or punctuation characters, blank captions and, for
        /// user base views, a space after the first character. Forbidding '_' keeps the first '_'
        /// in the stored name as the separator that Caption and SetCaption rely on.
        /// </summary>
        internal static void IsValidReportCaption(string Caption, ReportTypes Type)
        {
            if (Utility.ContainsAnyChar(Caption, "\r\n\t_=[]\\:\";\',./")) throw new ValidationException("Special characters and symbols are not allowed in report caption.", "Caption");
            if (string.IsNullOrEmpty(Caption)) throw new ValidationException("Report caption cannot be blank.", "Caption");
            // IndexOf(' ') > 0 ignores a space at position 0; the new-report constructor trims the
            // caption first, so such a space never reaches here from there.
            if (Type == ReportTypes.UserBaseView && Caption.IndexOf(' ') > 0) throw new ValidationException("Spaces are not allowed in user defined baseview caption.", "Caption");
        }

        /// <summary>
        /// Creates an unsaved report. The caption is trimmed, validated and checked against
        /// existing report names. The XML-backed settings are read from a fresh default document so
        /// they take their defaults. id stays 0 and isModified is true until Save.
        /// </summary>
        internal Report(string Caption, ReportTypes Type, Application Application, int CategoryId)
        {
            this.useGlobalHeaderFooter = true;
            this.footerText = string.Empty;
            this.useLegendForeColor = true;
            this.app = Application;
            this.isFetchingData = DBOperation.Idle;
            this.showSortDirection = true;
            this.columnHeaderAlignment = StringAlignment.General;
            this.type = Type;
            this.autoBindAttempted = false;
            Caption = Caption.Trim();
            IsValidReportCaption(Caption, this.type);
            if (app.ReportExists(Caption)) throw new ValidationException("A report with same name already exists please use different report name.", "Caption");
            // Example: caption 'Sales' gives 'CU', then (char)Type, then '000_Sales'. Caption
            // later returns 'Sales', the text after the first '_'.
            this.name = string.Format("CU{0}000_{1}", (char)Type, Caption);
            this.owner = app.CurrentUser;
            this.borderStyle = ReportBorderStyleEnum.AllBorders;
            this.columns = new ColumnCollection(this);
            this.baseViews = new BaseViewCollection(this);
            this.relations = new RelationCollection(this);
            if (Type == ReportTypes.UserBaseView)
            {
                // User base views go to category 1008 whatever CategoryId was passed.
                this.categoryId = 1008;
            }
            else
            {
                this.categoryId = CategoryId;
            }
            XmlDocument xmlDocument = null;
            xmlDocument = initReportXml(xmlDocument);
            this.xmlDocVersion = new Version(Utility.getAttributeValue(xmlDocument["Report"], "version", "2.0"));
            this.initStyles(xmlDocument);
            this.initExportOptions(xmlDocument);
            this.initHeaderFooter(xmlDocument);
            this.sqlcon = app.Connection.CreateSqlConnection();
            this.autoRefesh = false;
            this.autoRefreshInterval = DefaultReportAutoRefreshInterval;
            this.isModified = true;
        }

        /// <summary>
        /// Replaces only the part after the first '_' and keeps the prefix. It resets id to 0, so
        /// the next Save stores the report as a new one and reads back its new id. The caption is
        /// not validated here.
        /// </summary>
        internal void SetCaption(string Caption)
        {
            this.name = this.name.Substring(0, this.name.IndexOf("_") + 1) + Caption;
            this.id = 0;
        }

        /// <summary>
        /// For app.ParentApplicationId 2 or 3 the connection is opened when Active is true and
        /// closed otherwise. For any other value it is only ever opened, so the connection stays
        /// open between calls. A null sqlcon is ignored.
        /// </summary>
        internal void WebState(bool Active)
        {
            if (app.ParentApplicationId == 2 || app.ParentApplicationId == 3)
            {
                if (Active)
                {
                    if (this.sqlcon != null && this.sqlcon.State != ConnectionState.Open) this.sqlcon.Open();
                }
                else
                {
                    if (this.sqlcon != null && this.sqlcon.State != ConnectionState.Closed) this.sqlcon.Close();
                }
            }
            else if (this.sqlcon != null && this.sqlcon.State != ConnectionState.Open) this.sqlcon.Open();
        }

        #endregion
        #region Public Fields and Properties

        public int Id
        {
            get
            {
                return this.id;
            }
        }
        public string Name
        {
            get
            {
                return this.name;
            }
        }
        public DBOperation IsFetchingData
        {
            get { return this.isFetchingData; }
        }

        /// <summary>
        /// The text after the first '_' of name. If name has no '_', IndexOf gives -1 and the whole
        /// name is returned.
        /// </summary>
        public string Caption
        {
            get { return this.name.Substring(this.name.IndexOf('_') + 1); }
        }
        /// <summary>
        /// Joins the filter descriptions of visible columns that have a filter value or use the
        /// blank or nonblank operator (compared case-insensitively). Example: two such columns
        /// build 'x and y and ', and removing the last five characters (' and ') leaves 'x and y'.
        /// </summary>
        public string FilterText
        {
            get
            {
                string FilterText = "";
                for (int i = 0; i < this.columns.Count; i++)
                {
                    Column column = this.columns[i];
                    if (!column.IsHidden)
                    {
                        if (!string.IsNullOrEmpty(column.FilterValue) || string.Compare(column.FilterOperator, "blank", true) == 0 || string.Compare(column.FilterOperator, "nonblank", true) == 0)
                        {
                            FilterText += column.FilterText + " and ";
                        }
                    }
                }
                if (FilterText.Length > 5)
                {
                    FilterText = FilterText.Substring(0, FilterText.Length - 5);
                }
                return FilterText;
            }
        }
        public Application Application
        {
            get { return this.app; }
        }
        public User Owner
        {
            get { return this.owner; }
        }
        public int CategoryId
        {
            get { return this.categoryId; }
        }
        /// <summary>
        /// True when the name is longer than six characters and its third character is 'G' in
        /// either case.
        /// </summary>
        public bool IsSampleReport
        {
            get { return (this.name.Length > 6 && char.ToUpper(this.name[2]) == 'G'); }
        }
        public ReportBorderStyleEnum BorderStyle
        {
            get
            {
                return this.borderStyle;
            }
            set
            {
                // isModified is set only on a real change.
                if (this.borderStyle != value)
                {
                    this.isModified = true;
                    this.borderStyle = value;
                }
            }
        }

        public ReportTypes Type
        {
            get { return this.type; }
        }
        public BaseViewCollection BaseViews
        {
            get { return this.baseViews; }
        }

        public ColumnCollection Columns
        {
            get { return this.columns; }
        }
        public RelationCollection Relations
        {
            get { return this.relations; }
        }
        public Dictionary<string, Style> Styles
        {
            get { return this.styles; }
            set { this.styles = value; }
        }
        public bool IsModified
        {
            get { return this.isModified; }
        }
        public DataTable MessengerFilterMappingTable
        {
            get { return this.dtMessengerFilterMapping; }
        }
        public CSVExportOptions CSVExportOption
        {
            get { return this.csvExportOption; }
        }
        public XLSExportOption XLSExportOption
        {
            get { return this.xlsExportOption; }
        }
        public bool AutoRefresh
        {
            get { return this.autoRefesh; }
            set
            {
                this.autoRefesh = value;
            }
        }
        /// <summary>
        /// An empty footer falls back to generated text, rebuilt on each read: a time stamp in
        /// 12-hour form with AM/PM, a line break, then the current FilterText.
        /// </summary>
        public string FooterText
        {
            get
            {
                if (this.footerText == null || this.footerText == string.Empty)
                {
                    return "Report generated on: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt") + "\r\n" + this.FilterText;
                }
                return footerText;
            }
            set { this.footerText = value; }
        }
        public bool UseGlobalHeaderFooter
        {
            get { return useGlobalHeaderFooter; }
            set
            {
                // isModified becomes true only when the value changes; an existing true is kept.
                isModified = useGlobalHeaderFooter == value ? isModified : true;
                useGlobalHeaderFooter = value;
            }
        }
        public string HeadNote
        {
            // With the global setting on, the application's note is returned. The local note is
            // hidden but kept, so switching the setting off shows it again.
            get
            {
                return useGlobalHeaderFooter ? app.HeadNote : headNote;
            }
            set
            {
                // Case-sensitive comparison against the local note, even while the global note is
                // the one being shown.
                isModified = string.Compare(headNote, value, false) == 0 ? isModified : true;
                headNote = value;
            }
        }
        public string FootNote
        {
            get
            {
                return useGlobalHeaderFooter ? app.FootNote : footNote;
            }
            set
            {
                isModified = string.Compare(footNote, value, false) == 0 ? isModified : true;
                footNote = value;
            }
        }
        public int AutoRefreshInterval
        {
            get { return this.autoRefreshInterval; }
            set { this.autoRefreshInterval = value; }
        }

        /// <summary>
        /// Builds a DataView sort string from the columns GetSortedColumnCaption lists, in that
        /// order, for example 'Name ASC,Amount DESC'. The trailing comma is trimmed, and no sorted
        /// columns give an empty string. Captions are not bracketed here.
        /// </summary>
        public string Sort
        {
            get
            {
                string sortText = string.Empty;
                string[] sortedColumns = this.columns.GetSortedColumnCaption();
                foreach (string columnCaption in sortedColumns)
                {
                    sortText += string.Format("{0} {1},", columnCaption, this.columns[columnCaption].SortType == SortTypes.Asc ? "ASC" : "DESC");
                }
                sortText = sortText.TrimEnd(',');
                return sortText;
            }
        }
        public Version Version
        {
            get { return this.xmlDocVersion; }
        }
        /// <summary>
        /// True as soon as one column is SQL-grouped (SqlGrouping or Both) or has an SQL aggregate.
        /// It drives ValidateReport and whether Save writes a GROUP BY.
        /// </summary>
        public bool ContainsSqlGrouping
        {
            get
            {
                foreach (Column column in this.columns)
                {
                    if (((column.GroupingType == GroupingTypes.Both) || (column.GroupingType == GroupingTypes.SqlGrouping)) || (column.SqlAggregateType != AggregateTypes.None))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool ShowSortDirection
        {
            get { return showSortDirection; }
            set { showSortDirection = value; }
        }

        public StringAlignment ColumnHeaderAlignment
        {
            get { return columnHeaderAlignment; }
            set { columnHeaderAlignment = value; }
        }
        public bool UseLegendForeColor
        {
            get
            {
                return this.useLegendForeColor;
            }
            set
            {
                this.useLegendForeColor = value;
            }
        }
        /// <summary>
        /// Builds a DataView-style filter from each column's AutoFilterValue. Numbers must parse
        /// with any number style in the current culture; strings become a prefix LIKE with quotes
        /// doubled; dates and times must match the column's Format exactly. Values that fail to
        /// parse, and other data types, are skipped.
        /// </summary>
        public string AutoFilter
        {
            get
            {
                string autoFilterText = string.Empty;
                for (int i = 0; i < this.Columns.Count; i++)
                {
                    if (!String.IsNullOrEmpty(this.Columns[i].AutoFilterValue))
                    {
                        if (this.Columns[i].DataType == ColumnDataTypes.Numeric || this.Columns[i].DataType == ColumnDataTypes.Integer)
                        {
                            decimal filterVal = 0;
                            if (decimal.TryParse(this.Columns[i].AutoFilterValue, NumberStyles.Any, null, out filterVal))
                            {
                                autoFilterText += "[" + this.Columns[i].Caption + "] = '" + filterVal.ToString() + "' AND ";
                            }
                        }
                        else if (this.Columns[i].DataType == ColumnDataTypes.String)
                        {
                            autoFilterText += "[" + this.Columns[i].Caption + "] like '" + this.Columns[i].AutoFilterValue.Replace("'", "''") + "%' AND ";
                        }
                        else if (this.Columns[i].DataType == ColumnDataTypes.RangeDate || this.Columns[i].DataType == ColumnDataTypes.SingleDate || this.Columns[i].DataType == ColumnDataTypes.Time)
                        {
                            DateTime filterValue = DateTime.Now;
                            if (DateTime.TryParseExact(this.Columns[i].AutoFilterValue, this.Columns[i].Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out filterValue))
                            {
                                // The parsed date is written back with DateTime.ToString in the
                                // current culture.
                                autoFilterText += "[" + this.Columns[i].Caption + "] = '" + filterValue.ToString() + "' AND ";
                            }
                        }
                    }
                }
                // Each term ends with ' AND '. Removing the last four characters drops 'AND ' and
                // leaves one trailing space, so "[Qty] = '5' AND " becomes "[Qty] = '5' ".
                if (!string.IsNullOrEmpty(autoFilterText))
                {
                    if (autoFilterText.Length >= 4)
                    {
                        autoFilterText = autoFilterText.Substring(0, autoFilterText.Length - 4);
                    }
                }
                return autoFilterText;
            }
        }

        #endregion

        /// <summary>
        /// Computes one column's footer value from the cached datasource with DataTable.Compute. It
        /// passes the view's RowFilter so that only rows passing the filter count, and it names the
        /// column by Caption, the alias GetDataSet gives each output column. Only Integer and
        /// Numeric columns are handled.
        /// </summary>
        public void ComputeFooterAggregates(Column Col)
        {
            if (Col.DataType == ColumnDataTypes.Integer || Col.DataType == ColumnDataTypes.Numeric)
            {
                System.Object o = DBNull.Value;
                if (Col.FooterAggregate == AggregateTypes.Max)
                    o = this.datasource.Table.Compute("Max([" + Col.Caption + "])", this.datasource.RowFilter);

                else if (Col.FooterAggregate == AggregateTypes.Min)
                    o = this.datasource.Table.Compute("Min([" + Col.Caption + "])", this.datasource.RowFilter);

                else if (Col.FooterAggregate == AggregateTypes.Sum)
                    o = this.datasource.Table.Compute("Sum([" + Col.Caption + "])", this.datasource.RowFilter);

                else if (Col.FooterAggregate == AggregateTypes.Average)
                    o = this.datasource.Table.Compute("Avg([" + Col.Caption + "])", this.datasource.RowFilter);

                else if (Col.FooterAggregate == AggregateTypes.Count)
                    o = this.datasource.Table.Compute("Count([" + Col.Caption + "])", this.datasource.RowFilter);

                // A NULL result, as Sum or Max give over no rows, or an aggregate type not handled
                // above, is stored as 0.
                if (o == null || o == DBNull.Value) o = 0;
                Col.footerValue = Convert.ToDouble(o);
            }
        }

        /// <summary>
        /// Refreshes the footer value of each displayed, visible column that has a footer
        /// aggregate; GetDataSet calls this right after setting datasource.
        /// </summary>
        public void ComputeFooterAggregates()
        {
            foreach (Column col in this.Columns)
            {
                if (!col.IsFilterOnly && col.FooterAggregate != AggregateTypes.None && !col.IsHidden)
                {
                    this.ComputeFooterAggregates(col);
                }
            }
        }

        #region Export Functions and Methods

        /// <summary>
        /// Exports through a ReportViewer created for this call. The viewer is placed in a form
        /// moved to Top -1000 and shown, then the report is bound and loaded. The file is written
        /// only when the datasource has rows, so an empty result returns false and writes nothing.
        /// The form and viewer are then disposed.
        /// </summary>
        public bool Export(ExportFormats Format, string FilePath, string LogoPath)
        {
            MATCH.ReportBuilder.Win.ReportViewer viewer = new ReportViewer();
            viewer.LogoPath = LogoPath;
            Form frm = new Form();
            frm.Controls.Add(viewer);
            frm.Top = -1000;
            frm.Show();
            viewer.ReportSource = this;
            viewer.LoadReport(true);
            bool ret = false;
            if (this.datasource.Count > 0)
            {
                this.Export(Format, FilePath, viewer);
                ret = true;
            }
            frm.Dispose();
            viewer.Dispose();
            return ret;
        }
        /// <summary>
        /// The page header is the application manager text, a blank line and the caption, plus
        /// HeadNote on its own line when set. The page footer is FootNote, when set, above
        /// FooterText. These strings also set the header and footer heights in PDF export.
        /// </summary>
        internal void SetViewerHeaderFooter(ReportViewer viewer)
        {
            if (string.IsNullOrEmpty(HeadNote))
            {
                viewer.PrintInfo.PageHeader = this.Application.Manager.ToString() + "\r\n\r\n" + this.Caption;
            }
            else
            {
                viewer.PrintInfo.PageHeader = this.Application.Manager.ToString() + "\r\n\r\n" + this.Caption + "\r\n" + this.HeadNote;
            }

            if (string.IsNullOrEmpty(this.FootNote))
            {
                viewer.PrintInfo.PageFooter = this.FooterText;
            }
            else
            {
                viewer.PrintInfo.PageFooter = this.FootNote + "\r\n" + this.FooterText;
            }

        }
        /// <summary>
        /// Sets the header and footer text, then writes the file. CSV, HTML, Excel and text use the
        /// exporter classes; PDF uses the viewer's own ExportToPDF with a computed page size. A
        /// format not listed here writes nothing.
        /// </summary>
        public void Export(ExportFormats Format, string FilePath, ReportViewer Viewer)
        {
            SetViewerHeaderFooter(Viewer);

            if (Format == ExportFormats.CSV)
            {
                ToCSV expo = new ToCSV(FilePath, Viewer);
                expo.Export();
            }
            else if (Format == ExportFormats.HTM)
            {
                ToHTML exp = new ToHTML(FilePath, Viewer);
                exp.Export();
            }
            else if (Format == ExportFormats.PDF)
            {
                // The progress form is shown only when app.ParentApplicationId is 0.
                Viewer.PrintInfo.ShowProgressForm = (app.ParentApplicationId == 0);
                Viewer.PrintInfo.ShowOptionsDialog = false;
                Viewer.PrintInfo.UseGridColors = true;
                Viewer.PrintInfo.PageSettings.PrinterResolution = new System.Drawing.Printing.PrinterResolution();
                Viewer.PrintInfo.PageSettings.PrinterResolution.Kind = System.Drawing.Printing.PrinterResolutionKind.Custom;
                Viewer.PrintInfo.PageSettings.PrinterResolution.X = 600;
                Viewer.PrintInfo.PageSettings.PrinterResolution.Y = 600;


                // A registry preference equal to 'KP' selects a fixed landscape page whose header
                // is only the caption, replacing the header that SetViewerHeaderFooter built.
                bool isCustomMode = app.Registry.GetValue("Preferences\\export@CustomMode", string.Empty) == "KP";
                if (isCustomMode)
                {
                    Viewer.PrintInfo.WrapText = PrintInfo.WrapTextEnum.NoWrap;
                    Viewer.PrintInfo.PageHeader = this.Caption;
                    Viewer.PrintInfo.PageHeaderStyle.HorizontalAlignment = AlignHorzEnum.Center;
                    Viewer.PrintInfo.PageSettings.PaperSize = new System.Drawing.Printing.PaperSize("RBA4Custom", 840, 1188);
                    Viewer.PrintInfo.PageSettings.Margins = new System.Drawing.Printing.Margins(25, 25, 25, 25);
                    Viewer.PrintInfo.PageSettings.Landscape = true; // 1188x840 (A4)
                    Viewer.PrintInfo.WrapText = PrintInfo.WrapTextEnum.Wrap;
                }
                else
                {
                    // Otherwise the paper follows the grid. The display column widths of the first
                    // split are summed in pixels, converted to twips, divided by 14 and rounded
                    // up, with 827 as the minimum. Height is 1.143 times that width, and both grow
                    // by 100. Example: a width of 1000 gives a height of 1143, so the paper is
                    // 1100 by 1243; narrow grids get 927 by 1046. PaperSize takes hundredths of an
                    // inch.
                    decimal width = 0;
                    foreach (C1DisplayColumn col in Viewer.Splits[0].DisplayColumns)
                    {
                        width += col.Width;
                    }

                    width = (decimal)C1.C1Excel.C1XLBook.PixelsToTwips((int)width);
                    width = Math.Ceiling(width / 14);
                    if (width < 827) width = 827;
                    decimal height = Math.Ceiling(width * 1.143m); //height is calculated from width
                    width += 100;
                    height += 100; //add some size to set higher margin

                    Viewer.PrintInfo.PageSettings.PaperSize = new System.Drawing.Printing.PaperSize("Custom", (int)width, (int)height);
                    Viewer.PrintInfo.PageSettings.Margins = new System.Drawing.Printing.Margins(25, 25, 25, 25);
                    Viewer.PrintInfo.PageSettings.Landscape = false;
                    Viewer.PrintInfo.WrapText = PrintInfo.WrapTextEnum.Wrap;
                }

                #region height of header footer
                // only when margins are fill in side in proportion to header footers height then 
                // perfect layout is available
                int noOfLinesInHeader = 5;
                // The header height is 23 per line, with lines counted by splitting on '\r'; an
                // empty header counts as 5 lines. Example: 'text\r\n\r\nCaption' splits into 3
                // parts, giving 69.
                if (!string.IsNullOrEmpty(Viewer.PrintInfo.PageHeader))
                {
                    noOfLinesInHeader = Viewer.PrintInfo.PageHeader.Split('\r').Length;
                }
                if (noOfLinesInHeader == 0) noOfLinesInHeader = 5;
                Viewer.PrintInfo.PageHeaderHeight = noOfLinesInHeader * 23;

                // An empty footer takes the header's line count; otherwise the footer's own line
                // count times 23 is used.
                int noOfLinesInFooter = noOfLinesInHeader;
                if (!string.IsNullOrEmpty(Viewer.PrintInfo.PageFooter))
                {
                    noOfLinesInFooter = Viewer.PrintInfo.PageFooter.Split('\r').Length;
                }
                if (noOfLinesInFooter == 0) noOfLinesInFooter = 2;
                Viewer.PrintInfo.PageFooterHeight = noOfLinesInFooter * 23;
                #endregion

                // Selection marks, the marquee and the group-by area are hidden for the PDF.
                // Afterwards the marquee style is restored, and the group-by area is switched back
                // on.
                Viewer.PrintInfo.ShowSelection = false;
                MarqueeEnum marqueeEnum = Viewer.MarqueeStyle;
                Viewer.GroupByAreaVisible = false;
                Viewer.MarqueeStyle = C1.Win.C1TrueDBGrid.MarqueeEnum.NoMarquee;
                Viewer.ExportToPDF(FilePath);
                Viewer.GroupByAreaVisible = true;
                Viewer.MarqueeStyle = marqueeEnum;
            }
            else if (Format == ExportFormats.XLS)
            {
                ToExcel exp = new ToExcel(FilePath, Viewer);
                exp.Export();
            }
            else if (Format == ExportFormats.TXT)
            {
                // Lines per text page come from the registry, 70 when unset.
                ToText exp = new ToText(FilePath, Viewer, app.Registry.GetValue("Preferences\\Export@TextExportLinesPerPage", 70));
                exp.Export();
            }
        }

        /// <summary>
        /// Picks the format from the file extension, case-insensitively; '.htm' and '.html' both
        /// give HTML. Any other or missing extension throws FormatException.
        /// </summary>
        public void Export(string FilePath, DateTime FromDate, DateTime ToDate, string EntityCode, string EntityType, string LogoPath)
        {
            string extension = Path.GetExtension(FilePath);

            ExportFormats Format;
            string fileFormat = extension.TrimStart('.');
            if (string.Compare(fileFormat, "csv", true) == 0)
            {
                Format = ExportFormats.CSV;
            }
            else if (string.Compare(fileFormat, "htm", true) == 0 || string.Compare(fileFormat, "html", true) == 0)
            {
                Format = ExportFormats.HTM;
            }
            else if (string.Compare(fileFormat, "pdf", true) == 0)
            {
                Format = ExportFormats.PDF;
            }
            else if (string.Compare(fileFormat, "txt", true) == 0)
            {
                Format = ExportFormats.TXT;
            }
            else if (string.Compare(fileFormat, "xls", true) == 0)
            {
                Format = ExportFormats.XLS;
            }
            else
            {
                throw new FormatException("Unkown file format. Report cannot be exported");
            }

            this.Export(Format, FilePath, FromDate, ToDate, EntityCode, EntityType, LogoPath);
        }

        /// <summary>
        /// Sets filters from the messenger mapping before exporting. The row with s_TypeId 'D', if
        /// there is exactly one, names the date column. The row whose s_TypeId equals the first
        /// character of EntityType names the entity column. The date mapping is optional, but a
        /// missing or ambiguous entity mapping throws.
        /// </summary>
        public bool Export(ExportFormats Format, string FilePath, DateTime FromDate, DateTime ToDate, string EntityCode, string EntityType, string LogoPath)
        {
            string FilterColumnCaption = null;
            char charEntityType = EntityType[0];
            DataRow[] dr = dtMessengerFilterMapping.Select("s_TypeId='D'");
            if (dr.Length == 1)
            {
                FilterColumnCaption = dr[0]["s_ColumnCaption"].ToString();
                if (this.columns[FilterColumnCaption].DataType == ColumnDataTypes.RangeDate)
                {
                    // Range dates take 'from|to' and single dates only the from date, both in
                    // dd-MM-yyyy form.
                    this.columns[FilterColumnCaption].FilterValue = FromDate.ToString("dd-MM-yyyy") + "|" + ToDate.ToString("dd-MM-yyyy");
                }
                else
                {
                    this.columns[FilterColumnCaption].FilterValue = FromDate.ToString("dd-MM-yyyy");
                }
            }
            dr = dtMessengerFilterMapping.Select("s_TypeId='" + charEntityType + "'");
            if (dr.Length == 1)
            {
                FilterColumnCaption = dr[0]["s_ColumnCaption"].ToString();
                if (String.IsNullOrEmpty(FilterColumnCaption))
                    throw new Exception("Unable to export report. Filter column mapping not defined.");
                // EntityCode is inserted as given, so it must already be a valid SQL list, such as
                // comma-separated literals. GetDataSet uses the condition only when
                // app.ParentApplicationId is 1.
                this.msgFilterCondition = string.Format("[{0}] IN ({1})", FilterColumnCaption, EntityCode);
            }
            else
            {
                throw new Exception("Unable to export report. Filter column mapping not defined.");
            }

            return this.Export(Format, FilePath, LogoPath);
        }


        #endregion

        /// <summary>
        /// Shorthand overloads: no cached file path, and a real fetch rather than a parse-only run.
        /// </summary>
        public DataView GetDataSet(bool CallDependentSP)
        {
            return this.GetDataSet(CallDependentSP, null);
        }
        public DataView GetDataSet(bool CallDependentSP, string dtFilePath)
        {
            return this.GetDataSet(CallDependentSP, dtFilePath, false);
        }

        /// <summary>
        /// Builds and runs the report's SQL and returns the resulting view, or null for a
        /// parse-only run or a cancellation. The steps run in order: session options, an optional
        /// context-user call, optional dependent statements, then the SELECT with its FROM, WHERE,
        /// GROUP BY and HAVING parts. When app.ParentApplicationId is 1, the SELECT fills a work
        /// table named after the caption, and the rows are read back through msgFilterCondition.
        /// </summary>
        public DataView GetDataSet(bool CallDependentSP, string dtFilePath, bool parseOnly)
        {
            this.WebState(true);

            // For app.ParentApplicationId 2 or 3, when no dependent statements are wanted and the
            // file exists, the rows come from a DataTable XML file instead of the database, and
            // footer values and sort are still applied. Otherwise the query path below runs.
            if (!CallDependentSP && (app.ParentApplicationId == 2 || app.ParentApplicationId == 3))
            {
                if (!string.IsNullOrEmpty(dtFilePath) && File.Exists(dtFilePath))
                {
                    DataTable dt = new DataTable();
                    dt.ReadXml(dtFilePath);
                    this.datasource = dt.DefaultView;
                    this.ComputeFooterAggregates();
                    this.datasource.Sort = this.Sort;
                    return datasource;
                }
            }

            DataSet ds = new DataSet();
            // One adapter command is reused for every statement below; a command timeout of 0
            // means no time limit.
            daFetchRptDataSource = new SqlDataAdapter("", this.sqlcon);
            SqlCommand cmd = daFetchRptDataSource.SelectCommand;
            cmd.CommandTimeout = 0;
            cmd.Parameters.Clear();
            this.recentExceutedQueries = string.Empty;

            StringBuilder sb = new StringBuilder();

            bool CheckForPreParseReport = false;
            // For app.ParentApplicationId 1, OBJECT_ID returns NULL unless the work table already
            // exists. If it exists, the dependent statements and the SELECT INTO are skipped and
            // only the final SELECT from the table runs, except in parse-only mode.
            string PreParseReportTableName = "tmp_RBMSG" + this.Caption;
            if (app.ParentApplicationId == 1)
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = string.Format("SELECT OBJECT_ID('{0}')", PreParseReportTableName);
                CheckForPreParseReport = cmd.ExecuteScalar() != DBNull.Value;
            }

            if (!parseOnly)
            {
                try
                {
                    // Turns ARITHABORT and ANSI_WARNINGS on and ARITHIGNORE off before any data
                    // statement runs; a failure here is ignored.
                    cmd.CommandText = "SET NOEXEC OFF\r\nSET ARITHABORT ON\r\nSET ANSI_WARNINGS ON\r\nSET ARITHIGNORE OFF";
                    cmd.ExecuteNonQuery();
                }
                catch { }
            }
            if (!parseOnly)
            {
                // For the Protector product, the current user's id, and the FamilyCode column's
                // filter when one is set, are passed to sp_SetCurrentContextUser before any data
                // statement runs.
                if (app.Product == Products.Protector)
                {
                    cmd.CommandType = CommandType.Text;

                    Column familyColumn = this.columns.getColumnByBaseColumnCaption("FamilyCode");
                    if (familyColumn != null && !string.IsNullOrEmpty(familyColumn.FilterValue))
                    {
                        cmd.CommandText = string.Format("exec sp_SetCurrentContextUser {0},'{1}'", app.CurrentUser.Id, familyColumn.FilterValue.Replace("'", "''"));
                    }
                    else
                    {
                        cmd.CommandText = string.Format("exec sp_SetCurrentContextUser {0}", app.CurrentUser.Id);
                    }
                    Console.WriteLine(cmd.CommandText);
                    cmd.ExecuteNonQuery();
                }
            }
            // Collects parameter values for the dependent statements, keyed by each column's base
            // caption; the first column with a given base caption wins. A date range with filter
            // 'a|b' on base caption D gives D = a, D1 = a and D2 = b. A single date fills all
            // three keys with its value, and empty values become NULL.
            if (CallDependentSP && !CheckForPreParseReport)
            {
                Dictionary<string, string> spParams = new Dictionary<string, string>();
                spParams.Clear();

                foreach (Column column in Columns)
                {
                    if (column.DataType == ColumnDataTypes.RangeDate && !spParams.ContainsKey(column.BaseColumnCaption))
                    {
                        string[] values = column.FilterValue.Split('|');
                        spParams.Add(column.BaseColumnCaption, values.Length < 1 ? "NULL" : values[0]);
                        spParams.Add(column.BaseColumnCaption + '1', values.Length < 1 ? "NULL" : values[0]);
                        spParams.Add(column.BaseColumnCaption + '2', values.Length < 2 ? "NULL" : values[1]);
                    }
                    else if (column.DataType == ColumnDataTypes.SingleDate && !spParams.ContainsKey(column.BaseColumnCaption))
                    {
                        spParams.Add(column.BaseColumnCaption, string.IsNullOrEmpty(column.FilterValue) ? "NULL" : column.FilterValue);
                        spParams.Add(column.BaseColumnCaption + '1', string.IsNullOrEmpty(column.FilterValue) ? "NULL" : column.FilterValue);
                        spParams.Add(column.BaseColumnCaption + '2', string.IsNullOrEmpty(column.FilterValue) ? "NULL" : column.FilterValue);
                    }
                    else if (!spParams.ContainsKey(column.BaseColumnCaption))
                    {
                        if (string.IsNullOrEmpty(column.FilterValue))
                        {
                            spParams.Add(column.BaseColumnCaption, "NULL");
                        }
                        else
                        {
                            spParams.Add(column.BaseColumnCaption, column.FilterValue);
                        }
                    }
                }

                // Adding current logged in entity type
                spParams.Add("CurrentLoggedInEntityNo", app.CurrentUser.Id.ToString());
                spParams.Add("CurrentLoggedInEntityType", ((char)app.CurrentUser.Type).ToString());

                foreach (string view in this.baseViews)
                {
                    // prepareStatements fills every <name> placeholder, using NULL for names not
                    // in spParams.
                    if (app.BaseViews[view].IsDependent) sb.AppendLine(prepareStatements(app.BaseViews[view].DependentExecs, spParams));
                }

                // Only this branch marks the fetch as Executing, which is what TryStopFetchingData
                // checks before cancelling.
                this.isFetchingData = DBOperation.Executing;
                cmd.CommandText = sb.ToString();
                Console.WriteLine(sb.ToString());

                if (!string.IsNullOrEmpty(cmd.CommandText))
                {
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlException exp)
                    {
                        // A cancel from TryStopFetchingData arrives as a SqlException with this
                        // message, and it is answered with null instead of an error.
                        if (exp.Message.Contains("Operation cancelled by user."))
                        {
                            return null;
                        }
                        else
                        {
                            throw exp;
                        }
                    }
                    // The executed dependent text is kept for diagnostics, and the builder is
                    // cleared so the SELECT starts from an empty builder.
                    this.recentExceutedQueries = cmd.CommandText;
                    sb.Remove(0, sb.Length);
                }
            }

            //============================= Create and Fill Column Query ==================================== 
            if (!CheckForPreParseReport || parseOnly)
            {
                if (this.columns.Count > 0)
                {
                    // SET NOEXEC ON makes SQL Server compile the batch without running it, so a
                    // parse-only run reports unknown columns (error 207) without reading data.
                    // ARITHABORT and ANSI_WARNINGS off with ARITHIGNORE on make overflow and
                    // divide-by-zero give NULL instead of ending the query.
                    if (parseOnly)
                    {
                        sb.AppendLine("SET NOEXEC ON");
                    }
                    else
                    {
                        sb.AppendLine("SET NOEXEC OFF");
                    }
                    sb.AppendLine("SET ARITHABORT OFF");
                    sb.AppendLine("SET ANSI_WARNINGS OFF");
                    sb.AppendLine("SET ARITHIGNORE ON");
                    sb.AppendLine("SELECT");
                    foreach (Column col in this.columns)
                    {
                        // Filter-only and hidden columns are left out of the SELECT list.
                        if (!col.IsFilterOnly && !col.IsHidden)
                        {
                            string AggregateFunctionStart = string.Empty;
                            if (col.IsFillerColumn)
                            {
                                // A filler column's name becomes a quoted string literal; any
                                // quotes around it are removed first.
                                AggregateFunctionStart = "'" + col.Name.Trim('\'') + "'";
                            }
                            else
                            {
                                AggregateFunctionStart = col.Name;
                            }
                            // Numeric columns get three wrappings in turn: the SQL aggregate,
                            // scaling by the figure unit, then rounding or truncation. Example:
                            // name t.Amt, Sum, Thousand, Round to 2 and caption Amount give
                            // 'convert(numeric(28,2),(sum(t.Amt)/1000)) [Amount]'.
                            if (col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Integer)
                            {
                                if (col.SqlAggregateType == AggregateTypes.Average)
                                {
                                    AggregateFunctionStart = "avg(" + AggregateFunctionStart + ")";
                                }
                                else if (col.SqlAggregateType == AggregateTypes.Count)
                                {
                                    AggregateFunctionStart = "count(" + AggregateFunctionStart + ")";
                                }
                                else if (col.SqlAggregateType == AggregateTypes.Max)
                                {
                                    AggregateFunctionStart = "max(" + AggregateFunctionStart + ")";
                                }
                                else if (col.SqlAggregateType == AggregateTypes.Min)
                                {
                                    AggregateFunctionStart = "min(" + AggregateFunctionStart + ")";
                                }
                                else if (col.SqlAggregateType == AggregateTypes.Sum)
                                {
                                    AggregateFunctionStart = "sum(" + AggregateFunctionStart + ")";
                                }

                                if (col.FigureIn == FigureInEnum.Thousand)
                                {
                                    AggregateFunctionStart = "(" + AggregateFunctionStart + "/1000)";
                                }
                                else if (col.FigureIn == FigureInEnum.Lakh)
                                {
                                    AggregateFunctionStart = "(" + AggregateFunctionStart + "/100000)";
                                }
                                else if (col.FigureIn == FigureInEnum.Crore)
                                {
                                    AggregateFunctionStart = "(" + AggregateFunctionStart + "/10000000)";
                                }
                                else if (col.FigureIn == FigureInEnum.Million)
                                {
                                    AggregateFunctionStart = "(" + AggregateFunctionStart + "/1000000)";
                                }
                                else if (col.FigureIn == FigureInEnum.Billion)
                                {
                                    AggregateFunctionStart = "(" + AggregateFunctionStart + "/1000000000)";
                                }

                                if (col.RoundingType == RoundingTypes.Round)
                                {
                                    sb.AppendFormat("\tconvert(numeric(28,{1}),{0})\t[{2}],\r\n", AggregateFunctionStart, col.RoundingOrTruncateUpto, col.Caption);
                                }
                                else if (col.RoundingType == RoundingTypes.Truncate)
                                {

                                    // Truncation calls a TruncateNumber function in the
                                    // application's schema.
                                    sb.AppendFormat("\t{3}.TruncateNumber({0},{1})\t[{2}],\r\n", AggregateFunctionStart, col.RoundingOrTruncateUpto, col.Caption, this.app.SchemaName);
                                }
                                else
                                {
                                    sb.AppendFormat("\t{0}\t[{1}],\r\n", AggregateFunctionStart, col.Caption);
                                }
                            }
                            else if (col.DataType == ColumnDataTypes.RangeDate || col.DataType == ColumnDataTypes.SingleDate)
                            {
                                // Dates are converted with CONVERT style 105 (dd-mm-yyyy) and
                                // times with style 8 (hh:mi:ss). Each output column is aliased by
                                // Caption, which the footer Compute and the sort string rely on.
                                sb.AppendFormat("\tconvert(datetime,{0},105)\t[{1}],\r\n", AggregateFunctionStart, col.Caption);
                            }
                            else if (col.DataType == ColumnDataTypes.Time)
                            {
                                sb.AppendFormat("\tconvert(datetime,{0},8)\t[{1}],\r\n", AggregateFunctionStart, col.Caption);
                            }
                            else
                            {
                                sb.AppendFormat("\t{0}\t[{1}],\r\n", AggregateFunctionStart, col.Caption);
                            }
                        }
                    }
                    // Removes the ',\r\n' after the last column and puts the line break back.
                    sb.Remove(sb.Length - 3, 3);
                    sb.Append("\r\n");
                }

                //============================= Create and Fill From Join Clause Query ==================================== 

                string sqlClause = string.Empty;
                foreach (string view in this.baseViews)
                {
                    sqlClause += string.Format("{0},", view);
                }
                sqlClause = sqlClause.TrimEnd(',');
                if (!string.IsNullOrEmpty(sqlClause))
                {

                    // For app.ParentApplicationId 1, SELECT INTO creates the work table that the
                    // OBJECT_ID check finds on the next call.
                    if (app.ParentApplicationId == 1)
                    {
                        sb.AppendFormat("INTO [{0}] \r\n", PreParseReportTableName);
                    }
                    sb.Append("FROM\r\n\t");
                    sb.AppendLine(sqlClause);
                }

                //============================= Create and Fill Where Clause Query ==================================== 

                sqlClause = string.Empty;
                // Every relation except the HAVING-type ones goes into WHERE, joined with '
                // AND\r\n'; cutting the final six characters removes the last separator.
                foreach (Relation relation in this.relations)
                {
                    if (relation.Type != RelationTypes.HavingClauseFilterCondition)
                    {
                        string relationExpression = relation.ToString();
                        if (!string.IsNullOrEmpty(relationExpression))
                        {
                            sqlClause += relationExpression + " AND\r\n";
                        }
                    }
                }
                if (!string.IsNullOrEmpty(sqlClause))
                {
                    sqlClause = sqlClause.Substring(0, sqlClause.Length - 6);
                    sb.AppendLine("WHERE");
                    sb.AppendLine(sqlClause);
                }

                //============================= Create and Fill Group By Clause Query ==================================== 
                sqlClause = string.Empty;
                // Every column marked SqlGrouping or Both is grouped by its name, whether hidden
                // or not.
                foreach (Column col in this.columns)
                {
                    if (col.GroupingType == GroupingTypes.SqlGrouping || col.GroupingType == GroupingTypes.Both)
                    {
                        sqlClause += col.Name + ",";

                    }
                }
                sqlClause = sqlClause.TrimEnd(',');
                if (!string.IsNullOrEmpty(sqlClause))
                {
                    sb.AppendLine("\r\nGROUP BY");
                    sb.AppendFormat("\t{0}\r\n", sqlClause);
                }

                //============================= Create and Fill Having Clause Query ==================================== 
                sqlClause = string.Empty;
                // HAVING-type relations are collected the same way as the WHERE part and cut the
                // same way.
                foreach (Relation relation in this.relations)
                {
                    if (relation.Type == RelationTypes.HavingClauseFilterCondition)
                    {
                        string relationExpression = relation.ToString();
                        if (!string.IsNullOrEmpty(relationExpression))
                        {
                            sqlClause += relationExpression + " AND\r\n";
                        }
                    }
                }
                if (!string.IsNullOrEmpty(sqlClause))
                {
                    sqlClause = sqlClause.Substring(0, sqlClause.Length - 6);
                    sb.AppendLine("HAVING ");
                    sb.AppendLine(sqlClause);
                }

                // Turns execution back on at the end of a parse-only batch so later statements on
                // the connection run again.
                if (parseOnly)
                {
                    sb.AppendLine("SET NOEXEC OFF");

                }
                sb.AppendLine("SET ARITHABORT ON");
                sb.AppendLine("SET ANSI_WARNINGS ON");
                sb.AppendLine("SET ARITHIGNORE ON");
            }

            // The last statement reads the work table, filtered by msgFilterCondition. Fill puts
            // it in Tables[0] because the statements before it return no result set.
            if (app.ParentApplicationId == 1 && !parseOnly)
            {
                sb.AppendFormat("\r\nSELECT * FROM [tmp_RBMSG{0}] WHERE {1}\r\n", this.Caption, this.msgFilterCondition);
            }
            cmd.CommandText = sb.ToString();
            recentExceutedQueries += cmd.CommandText;
            Console.WriteLine(sb.ToString());
            try
            {
                // Fill runs the whole batch. WebState(false) afterwards closes the connection only
                // for hosts 2 and 3.
                daFetchRptDataSource.Fill(ds);
                this.WebState(false);
            }
            catch (SqlException exp)
            {
                this.WebState(false);
                if (exp.Message.Contains("Operation cancelled by user."))
                {
                    return null;
                }
                else
                {
                    // Any error other than 207, SQL Server's invalid column name error, is
                    // rethrown unchanged, so only batches whose errors are all 207 are analysed.
                    foreach (SqlError error in exp.Errors)
                    {
                        if (error.Number != 207) throw exp;
                    }
                    // Earlier error marks are cleared on every column before the new ones are set.
                    foreach (Column col in this.columns)
                    {
                        col.errorColNames = new List<Column.ErrorColumn>();
                    }
                    List<string> invalidColumns = new List<string>();
                    for (int i = 0; i < exp.Errors.Count; i++)
                    {
                        // Takes the text between the first pair of single quotes in each message.
                        // Example: for "Invalid column name 'Amt'.", start is just after the first
                        // quote and end is at the second. The substring "Amt'" includes the
                        // closing quote, which TrimEnd removes.
                        int strt = exp.Errors[i].Message.IndexOf('\'', 0) + 1;
                        int end = exp.Errors[i].Message.IndexOf('\'', strt);
                        string invalidColumn = exp.Errors[i].Message.Substring(strt, end - strt + 1).TrimEnd('\'');
                        if (!invalidColumns.Contains(invalidColumn))
                        {
                            invalidColumns.Add(invalidColumn);
                            foreach (Column col in this.columns)
                            {
                                // Matching is by substring, so a missing 'Amt' also marks a column
                                // whose expression contains 'TotalAmt'.
                                if (col.GetExpression().Contains(invalidColumn))
                                {
                                    col.errorColNames.Add(new Column.ErrorColumn(invalidColumn));
                                }
                            }
                        }
                    }
                    // Only the first parse-only run tries the automatic rebinding, and it raises
                    // no error even when rebinding fails. A real fetch, or any later parse, throws
                    // InvalidColumnsException.
                    if (parseOnly && !this.autoBindAttempted)
                    {
                        this.tryAutoBindMissingColumns();
                    }
                    else
                    {
                        throw new InvalidColumnsException();
                    }
                }
            }
            finally
            {
                // Runs after success, error or cancellation of the Fill step: the query log is
                // emptied and the state returns to Idle. After a parse-only run the connection is
                // closed and reopened, and any failure there is ignored.
                this.recentExceutedQueries = string.Empty;
                this.isFetchingData = DBOperation.Idle;
                if (parseOnly)
                {
                    try
                    {
                        this.sqlcon.Close();
                        this.sqlcon.Open();
                    }
                    catch { }
                }
                if (daFetchRptDataSource != null)
                {
                    daFetchRptDataSource.Dispose();
                }
            }
            // A real fetch caches the first result table's view, computes the footers and applies
            // the report sort before returning it.
            if (!parseOnly)
            {
                this.datasource = ds.Tables[0].DefaultView;
                this.ComputeFooterAggregates();
                this.datasource.Sort = this.Sort;
                return datasource;
            }
            return null;
        }

        /// <summary>
        /// Rebinds each column that failed with exactly one unknown name, skipping custom and
        /// filler columns, to the column with the same base caption in its base view. It marks
        /// itself as attempted first, so it runs once per Report. It returns false at the first
        /// column whose base view or base column cannot be found, and rebinds done before that stay
        /// in place.
        /// </summary>
        private bool tryAutoBindMissingColumns()
        {
            this.autoBindAttempted = true;
            foreach (Column column in this.columns)
            {
                if (column.HasError && !column.IsCustomColumn && !column.IsFillerColumn && column.ErrorColNames.Count == 1)
                {
                    BaseView view = this.app.BaseViews[column.BaseViewName];
                    if (view != null)
                    {
                        Column baseViewColumn = view.Columns[column.BaseColumnCaption];
                        if (baseViewColumn != null)
                        {
                            column.ErrorColNames[0].newColumn = baseViewColumn;
                            column.RebindColumn();
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compile-only run of the report's SELECT. openReport uses it to find and repair missing
        /// columns.
        /// </summary>
        public void parseReport()
        {
            this.GetDataSet(false, string.Empty, true);
        }

        /// <summary>
        /// Cancels the running adapter command only while the fetch is marked Executing; GetDataSet
        /// then sees the cancellation error and returns null.
        /// </summary>
        public void TryStopFetchingData()
        {
            if (this.isFetchingData == DBOperation.Executing && daFetchRptDataSource != null && daFetchRptDataSource.SelectCommand != null)
            {
                this.isFetchingData = DBOperation.Cancelled;
                daFetchRptDataSource.SelectCommand.Cancel();
            }
        }

        /// <summary>
        /// Stores the report in one transaction: INIT_SAVE_RPT first, then a CREATE VIEW named
        /// after the report, then SAVE_RPTXML with a freshly built XML document. A new report (id
        /// 0) keeps the id that SAVE_RPTXML returns. User base views also store their dependent
        /// statements and are registered in the application's base view lists after the commit. Any
        /// failure rolls back and is rethrown.
        /// </summary>
        public void Save()
        {
            this.WebState(true);
            SqlCommand cmd = new SqlCommand("", this.sqlcon);
            cmd.CommandTimeout = 0;
            cmd.Transaction = cmd.Connection.BeginTransaction();
            try
            {
                cmd.CommandText = "sp_CRWorker";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Ps_Cmd", "INIT_SAVE_RPT");
                cmd.Parameters.AddWithValue("@Ps_ReportName", this.name);
                cmd.Parameters.AddWithValue("@Pn_ReportId", this.id);
                cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", this.app.CurrentUser.Id);
                cmd.ExecuteNonQuery();

                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("CREATE VIEW [{0}] AS", name);
                sb.AppendLine("\r\nSELECT");


                bool NeedGroupingClause = this.ContainsSqlGrouping;

                for (int i = 0; i < Columns.Count; i++)
                {
                    string tmp = string.Empty;
                    // Filter-only columns are written commented out with '--', so the view ignores
                    // them, while openReport, which removes every '--', still reads them back.
                    if (Columns[i].IsFilterOnly)
                    {
                        tmp = "--\t";
                    }
                    else
                    {
                        tmp = "\t";
                    }
                    // An SQL aggregate takes precedence; the filler literal applies only to
                    // columns without an aggregate.
                    if (Columns[i].SqlAggregateType == AggregateTypes.Average)
                    {
                        tmp += string.Format("avg({0})", Columns[i].Name);
                    }
                    else if (Columns[i].SqlAggregateType == AggregateTypes.Max)
                    {
                        tmp += string.Format("max({0})", Columns[i].Name);
                    }
                    else if (Columns[i].SqlAggregateType == AggregateTypes.Min)
                    {
                        tmp += string.Format("min({0})", Columns[i].Name);
                    }
                    else if (Columns[i].SqlAggregateType == AggregateTypes.Count)
                    {
                        tmp += string.Format("count({0})", Columns[i].Name);
                    }
                    else if (Columns[i].SqlAggregateType == AggregateTypes.Sum)
                    {
                        tmp += string.Format("sum({0})", Columns[i].Name);
                    }
                    else if (Columns[i].IsFillerColumn)
                    {
                        tmp += string.Format("'{0}'", Columns[i].Name.Trim('\''));
                    }
                    else
                    {
                        tmp += string.Format("{0}", Columns[i].Name);
                    }

                    tmp = string.Format("{0}\t[{1}]", tmp, Columns[i].Alias);

                    // No separator follows the last column. After the last displayed column the
                    // comma is written as '--,', so when only filter-only columns follow, the
                    // comment hides the comma and the SELECT list stays valid. Example: A shown
                    // and B filter-only give '\tA\t[A]--,' then '--\tB\t[B]'. SQL sees only A, and
                    // openReport turns the text back into 'A [A], B [B]'.
                    if (i + 1 < Columns.Count)
                    {
                        bool lastDisplayColumn = false;
                        if (!Columns[i].IsFilterOnly)
                        {
                            lastDisplayColumn = true;
                            for (int j = i + 1; j < Columns.Count; j++)
                            {
                                if (!Columns[j].IsFilterOnly)
                                {
                                    lastDisplayColumn = false;
                                    break;
                                }
                            }
                        }

                        if (lastDisplayColumn)
                        {
                            tmp += "--,\r\n";
                        }
                        else
                        {
                            tmp += ",\r\n";
                        }
                    }

                    sb.Append(tmp);
                }

                sb.Append("\r\nFROM \r\n\t");
                // Base views are written as a comma list with no JOIN keywords; the join
                // conditions come from the relations in WHERE.
                for (int j = 0; j < this.baseViews.Count; j++)
                {
                    sb.Append(this.baseViews[j]);
                    if (j + 1 < this.baseViews.Count) sb.Append(',');
                }
                sb.Append("\r\n");

                string udfClause = string.Empty;
                if (this.relations.Count > 0)
                {
                    foreach (Relation rel in this.relations)
                    {
                        string relationExpression = rel.ToString();
                        if (!string.IsNullOrEmpty(relationExpression))
                        {
                            if (rel.Type == RelationTypes.InnerJoinCondition)
                            {
                                udfClause += string.Format("\t{0} AND\r\n", relationExpression);
                            }
                            else if (rel.Type == RelationTypes.FilterCondition && rel.SaveFilterContion)
                            {
                                udfClause += string.Format("\t{0} /*<sf>*/ AND\r\n", relationExpression);
                            }
                            else if (rel.Type == RelationTypes.HiddenConnectionIdJoin && this.type == ReportTypes.UserBaseView)
                            {
                                udfClause += string.Format("\t{0} AND\r\n", relationExpression);
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(udfClause))
                {
                    // Cutting five characters drops the trailing 'AND' and line break, leaving one
                    // space.
                    sb.AppendFormat("WHERE \r\n{0}", udfClause.Substring(0, udfClause.Length - 5));
                }

                // The GROUP BY is written only when some column is SQL-grouped or aggregated, and
                // it lists the names of the SqlGrouping or Both columns.
                if (NeedGroupingClause)
                {
                    udfClause = string.Empty;
                    foreach (Column col in this.columns)
                    {
                        if (col.GroupingType == GroupingTypes.SqlGrouping || col.GroupingType == GroupingTypes.Both)
                        {
                            udfClause += string.Format("{0},", col.Name);
                        }
                    }
                    udfClause = udfClause.TrimEnd(',');
                    if (!string.IsNullOrEmpty(udfClause))
                    {
                        sb.AppendFormat("\r\nGROUP BY \r\n {0}", udfClause);
                    }
                }

                udfClause = string.Empty;
                if (this.relations.Count > 0)
                {
                    foreach (Relation rel in this.relations)
                    {
                        // Only saved HAVING conditions go into the view, tagged like the saved
                        // WHERE filters.
                        if (rel.Type == RelationTypes.HavingClauseFilterCondition && rel.SaveFilterContion)
                        {
                            udfClause += string.Format("\t{0} /*<sf>*/ AND\r\n", rel);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(udfClause))
                {
                    sb.AppendFormat("\r\nHAVING \r\n{0}", udfClause.Substring(0, udfClause.Length - 5));
                }


                cmd.CommandText = sb.ToString();
                cmd.CommandTimeout = 0;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();

                // The XML is built from an empty document on each save, so only what the steps
                // below write is kept.
                XmlDocument reportXmlDoc = null;
                reportXmlDoc = this.initReportXml(reportXmlDoc);


                // autoRefresh and int are written only for non-default values, which matches the
                // defaults openReport reads when they are absent.
                if (this.autoRefesh)
                {
                    Utility.setAttributeValue(reportXmlDoc["Report"], "autoRefresh", this.autoRefesh);
                    if (this.autoRefreshInterval != DefaultReportAutoRefreshInterval)
                    {
                        Utility.setAttributeValue(reportXmlDoc["Report"], "int", this.autoRefreshInterval);
                    }
                }

                foreach (Column column in this.Columns)
                {

                    column.SaveToReportXmlDoc(reportXmlDoc);
                }

                foreach (Style style in this.styles.Values)
                {
                    style.SaveToReportXmlDoc(reportXmlDoc);
                }

                this.csvExportOption.SaveToReportXmlDoc(reportXmlDoc);
                this.xlsExportOption.SaveToReportXmlDoc(reportXmlDoc);
                this.saveHeaderFooter(reportXmlDoc);


                // Nothing is written for the Default and AllBorders styles.
                if (this.borderStyle != ReportBorderStyleEnum.Default && this.borderStyle != ReportBorderStyleEnum.AllBorders)
                {
                    Utility.setAttributeValue(reportXmlDoc["Report"], "bs", (char)this.borderStyle);
                }

                cmd.CommandText = "sp_CRWorker";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Ps_Cmd", "SAVE_RPTXML");
                cmd.Parameters.AddWithValue("@Ps_RptXml", reportXmlDoc.InnerXml);
                cmd.Parameters.AddWithValue("@Ps_ReportName", this.name);
                cmd.Parameters.AddWithValue("@Pn_ReportId", this.id);
                cmd.Parameters.AddWithValue("@Pn_CategoryId", this.categoryId);
                cmd.Parameters.AddWithValue("@Ps_Type", this.type == ReportTypes.UserBaseView ? 'D' : 'R');
                cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", this.app.CurrentUser.Id);

                // Only user base views send the dependent statements built from the saved
                // parameter values.
                if (this.type == ReportTypes.UserBaseView)
                {
                    cmd.Parameters.AddWithValue("@Ps_DependentExec", this.createDependentExecStatments());
                }

                // A new report takes its id from the scalar the procedure returns; an existing
                // report keeps its id.
                if (this.id == 0)
                {
                    this.id = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Transaction.Commit();
                }
                else
                {
                    cmd.ExecuteScalar();
                    cmd.Transaction.Commit();
                }

                if (this.type == ReportTypes.UserBaseView)
                {
                    // After the commit, a BaseView built from the saved name is added to, or
                    // replaces the entry in, both app.BaseViews and app.UserBaseViews.
                    BaseView baseView = new BaseView(this.name, "D", this.app);
                    if (!this.app.BaseViews.ContainsKey(this.name))
                    {
                        this.app.BaseViews.Add(this.name, baseView);
                    }
                    else
                    {
                        this.app.BaseViews[this.name] = baseView;
                    }

                    if (!this.app.UserBaseViews.ContainsKey(this.name))
                    {
                        this.app.UserBaseViews.Add(this.name, baseView);
                    }
                    else
                    {
                        this.app.UserBaseViews[this.name] = baseView;
                    }
                }
                this.isModified = false;
            }
            catch (SqlException exp)
            {
                // Rolls back and resets the connection through WebState. For errors 50000 and
                // above with state 30, the server message is reported as a ValidationException.
                if (cmd != null && cmd.Transaction != null)
                    cmd.Transaction.Rollback();
                this.WebState(false);
                //Permission error handling
                if (exp.Number >= 50000 && exp.State == 30)
                {
                    throw new ValidationException(exp.Message, "ReportSave");
                }
                else
                {
                    throw exp;
                }
            }
            catch (Exception exp)
            {
                // Any other failure also rolls back before it is rethrown.
                cmd.Transaction.Rollback();
                this.WebState(false);
                throw exp;
            }
        }

        public void Close()
        {
            // Closes the shared connection unless it is already closed.
            if (this.sqlcon.State != ConnectionState.Closed) this.sqlcon.Close();
        }

        #region XMl support functions
        /// <summary>
        /// Replaces each &lt;name&gt; placeholder with its value from spParams, or NULL when the
        /// name is absent, doubling single quotes. All occurrences of a name are replaced at once,
        /// and the scan restarts from the beginning. A '&lt;' with no later '&gt;' throws. Example:
        /// "exec p '&lt;D1&gt;', &lt;X&gt;" with D1 = a and X missing gives "exec p 'a', NULL".
        /// </summary>
        private string prepareStatements(string statement, Dictionary<string, string> spParams)
        {
            int strtIdx = statement.IndexOf('<');
            while (strtIdx >= 0)
            {
                int endIdx = statement.IndexOf('>', strtIdx);
                if (endIdx <= strtIdx)
                {
                    throw new Exception("Invalid statement\r\n" + statement);
                }
                string kyJoinStr = statement.Substring(strtIdx + 1, endIdx - strtIdx - 1);
                string joinStr = string.Empty;

                if (!spParams.TryGetValue(kyJoinStr, out joinStr))
                {
                    joinStr = "NULL";
                }
                statement = statement.Replace("<" + kyJoinStr + ">", joinStr.Replace("'", "''"));
                strtIdx = statement.IndexOf('<');
            }
            // A quoted missing value first becomes 'NULL' and is turned into a bare NULL here.
            return statement.Replace("'NULL'", "NULL");
        }
        #endregion

        /// <summary>
        /// Returns the EO node whose attribute t equals ExportType under Report/EOS, creating EOS
        /// and the node when missing; the document must already have a Report root.
        /// </summary>
        internal static XmlNode GetExportOptionNode(XmlDocument ReportXmlDoc, string ExportType)
        {
            if (ReportXmlDoc["Report"]["EOS"] == null) ReportXmlDoc["Report"].AppendChild(ReportXmlDoc.CreateNode(XmlNodeType.Element, "EOS", null));
            XmlNode node = ReportXmlDoc.SelectSingleNode("/Report/EOS/EO[@t=\"" + ExportType +"\"]");
            if (node == null)
            {
                node = ReportXmlDoc["Report"]["EOS"].AppendChild(ReportXmlDoc.CreateNode(XmlNodeType.Element, "EO", null));
                node.Attributes.Append(node.OwnerDocument.CreateAttribute("t")).Value = ExportType;
            }
            return node;
        }

        /// <summary>
        /// Returns the S node whose attribute n equals StyleName under Report/SS, creating SS and
        /// the node when missing; the document must already have a Report root.
        /// </summary>
        internal static XmlNode GetStyleNode(XmlDocument ReportXmlDoc, string StyleName)
        {
            if (ReportXmlDoc["Report"]["SS"] == null) ReportXmlDoc["Report"].AppendChild(ReportXmlDoc.CreateNode(XmlNodeType.Element, "SS", null));
            XmlNode node = ReportXmlDoc.SelectSingleNode("/Report/SS/S[@n=\"" + StyleName +"\"]");
            if (node == null)
            {
                node = ReportXmlDoc["Report"]["SS"].AppendChild(ReportXmlDoc.CreateNode(XmlNodeType.Element, "S", null));
                node.Attributes.Append(node.OwnerDocument.CreateAttribute("n")).Value = StyleName;
            }
            return node;
        }

        /// <summary>
        /// Returns the HF node under Report, appending an empty one first when none exists, so
        /// readers and writers always get a node.
        /// </summary>
        internal static XmlNode GetHeaderFooterNode(XmlDocument reportXmlDoc)
        {
            if (reportXmlDoc["Report"]["HF"] == null)
            {
                return reportXmlDoc["Report"].AppendChild(reportXmlDoc.CreateNode(XmlNodeType.Element, "HF", null));
            }
            else
            {
                return reportXmlDoc["Report"]["HF"];
            }
        }

        /// <summary>
        /// Looks up a column by base caption in the application's definitions of this report's base
        /// views, in list order, and returns the first match, or null when none matches.
        /// </summary>
        public Column getColumnByBaseColumnCaption(string baseColumnCaption)
        {
            foreach (string viewName in this.baseViews)
            {
                Column col = this.Application.BaseViews[viewName].Columns.getColumnByBaseColumnCaption(baseColumnCaption);
                if (col != null) return col;
            }
            return null;
        }
    }
}
