using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Engine
{
    // This class will represent a BaseView present in the current database
    // A BaseView may represent a View or a StoredProcedure 
    public class BaseView
    {
        #region Private Fields...
        private string name;
        private ColumnCollection columns;
        private int categoryId;
        private String dependentExecs;
        private Application app;
        private bool isUserBaseVies;
        #endregion

        #region Public Properties...
        public string Caption
        {
            // Assumes every name has a 7-character prefix. A name shorter than 7 characters throws
            // here.
            get
            { return name.Substring(7); }
        }
        public string Name
        {
            get { return name; }
        }
        public ColumnCollection Columns
        {
            get { return columns; }
        }
        public int CategoryId
        {
            get { return categoryId; }
        }
        public string DependentExecs
        {
            get { return dependentExecs; }
        }
        public bool IsDependent
        {
            get { return !String.IsNullOrEmpty(DependentExecs); }
        }
        public Application Application
        {
            get { return app; }
        }
        public bool IsUserBaseView
        {
            get { return isUserBaseVies; }
        }
        #endregion

        /// <summary>
        /// Type "B" loads columns from result table 3. Type "D" takes them from the SELECT list of
        /// the query text in table 2. Any other Type leaves Columns null, and the dependent-exec
        /// step below then fails on the columns lookup.
        /// </summary>
        public BaseView(string Name, string Type, Application Application)
        {
            this.app = Application;
            this.name = Name;
            // Command to execute stored proc to retrieve information
            // about the columns and parameters of the baseview 
            SqlCommand cmd = new SqlCommand("sp_CRWorker");
            // Zero means no command timeout, so opening a large base view can wait indefinitely.
            // This differs from the category load, which uses the connection's timeout.
            cmd.CommandTimeout = 0;
            cmd.CommandType = CommandType.StoredProcedure;

            // Adding necessary information as parameters to be passed during
            // stored proc execution
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@Ps_Cmd", "OPEN_BASEVIEW");
            cmd.Parameters.AddWithValue("@Ps_BaseViewName", Name);
            cmd.Parameters.AddWithValue("@Ps_Type", Type);
            cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", app.CurrentUser.Id);
            DataSet ds = app.Connection.GetDataSet(cmd);
            cmd.Dispose();
            cmd = null;
            // Get CategoryId of the BaseView
            if (ds.Tables[1] != null && ds.Tables[1].Rows.Count > 0)
            {
                categoryId = Convert.ToInt32(ds.Tables[1].Rows[0]["n_CategoryId"]);
                isUserBaseVies = ds.Tables[1].Rows[0]["s_Type"].ToString() == "D";
            }
            // Generate collection of Columns present in the BaseView / SP
            if (Type == "B")
            {
                columns = new ColumnCollection(ds.Tables[3], this);
            }
            else if (Type == "D" && ds.Tables[1] != null && ds.Tables[1].Rows.Count > 0)
            {
                // creating an xml doc from the string
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(ds.Tables[1].Rows[0]["s_reportXML"].ToString());
                // creating columns
                string q = string.Empty;
                string columnXml = string.Empty;
                foreach (DataRow dr in ds.Tables[2].Rows)
                {
                    // The definition text can arrive split across several rows, and is joined in
                    // row order before parsing.
                    q = q + dr[0].ToString();
                }
                // Removing "--" and line breaks turns the text into one line, so keyword positions
                // can be found with simple index searches.
                q = q.Replace("--", "").Replace("\r\n", " ").Replace('\t', ' ');
                int startSelQuery, startFromQuery, searchPosition = 0;

                // Adding 6 skips the word SELECT. If SELECT is absent, IndexOf gives -1 and the
                // result is 5, which fails the >= 6 check below.
                startSelQuery = q.IndexOf("SELECT", StringComparison.CurrentCultureIgnoreCase) + 6;
                {
                    //Added to fix Two From(s) both being from query
                    int count = 0, depth = 0, scanned = startSelQuery;
                    // Keeps the position of the first whole-word FROM after SELECT that is outside
                    // any parentheses or square brackets, so a FROM inside a subquery in the
                    // column list does not cut it short. For example, in "SELECT a,(SELECT x FROM
                    // t) b FROM v" the text taken is "a,(SELECT x FROM t) b ".
                    while ((searchPosition = q.IndexOf("FROM", searchPosition,
                        StringComparison.CurrentCultureIgnoreCase)) != -1)
                    {
                        for (; scanned < searchPosition; scanned++)
                        {
                            if (q[scanned] == '(' || q[scanned] == '[') depth++;
                            else if (q[scanned] == ')' || q[scanned] == ']') depth--;
                        }
                        bool wordStart = searchPosition == 0 || !(char.IsLetterOrDigit(q[searchPosition - 1]) || q[searchPosition - 1] == '_');
                        bool wordEnd = searchPosition + 4 >= q.Length || !(char.IsLetterOrDigit(q[searchPosition + 4]) || q[searchPosition + 4] == '_');
                        if (searchPosition >= startSelQuery && depth == 0 && wordStart && wordEnd)
                        {
                            count = searchPosition;
                            break;
                        }
                        searchPosition = searchPosition + 4;
                    }
                    startFromQuery = count;
                }
                // If either keyword is missing, columnXml stays empty and the collection is built
                // from an empty string.
                if (startSelQuery >= 6 && startFromQuery > startSelQuery)
                {
                    columnXml =  q.Substring(startSelQuery, startFromQuery - startSelQuery);
                }
                columns = new ColumnCollection(columnXml, null, this);
            }


            // Finding the dependent exec of this BaseView
            // we have a table and we have a dependent exec
            if (ds.Tables[0].Rows.Count > 0)
            {
                // check if the dependendt query is sp
                if (ds.Tables[0].Rows[0]["DependentExec"] == null || ds.Tables[0].Rows[0]["DependentExec"] == System.DBNull.Value)
                {
                    // this entry is a stored procedure
                    // the parameters are labels like <SCode> <ProdNo>
                    dependentExecs = "exec " + ds.Tables[0].Rows[0]["SPName"].ToString() + " ";
                    // Params are '|'-separated names, and the '@' is stripped here and added back
                    // when the exec text is built. Empty entries are removed from ParamNames but
                    // not from ParamCols or DefaultValues, so the index i must still line up
                    // across all three.
                    string[] ParamNames = ds.Tables[0].Rows[0]["Params"].ToString().Replace("@","").Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] ParamCols = ds.Tables[0].Rows[0]["ParamCols"].ToString().Split(new Char[] { '|' });
                    string[] DefaultValues = ds.Tables[0].Rows[0]["DefaultParams"].ToString().Split(new Char[] { '|' });
                    // add parameters
                    bool isFirstDate = true;
                    for (int i = 0; i < ParamNames.Length; i++)
                    {
                        // Each ParamCols entry carries the same 7-character prefix as base view
                        // names, and the column label follows it.
                        string label = ParamCols[i].Substring(7);
                        //ignore the darn BaseView
                        Column depCol = columns[label];
                        if (depCol == null)
                        {
                            throw new Exception("Parameter not found in baseview columns");
                        }
                        // A range date is split over two consecutive parameters. The first gets
                        // the placeholder <label1> and the next gets <label2>, then the pattern
                        // repeats for the next pair.
                        if (depCol.DataType == ColumnDataTypes.RangeDate)
                        {
                            if (isFirstDate)
                            {
                                dependentExecs += "@" + ParamNames[i] + "='<" + label + "1>'";
                            }
                            else
                            {
                                dependentExecs += "@" + ParamNames[i] + "='<" + label + "2>'";
                            }
                            isFirstDate = !isFirstDate;
                        }
                        else if (depCol.DataType == ColumnDataTypes.SingleDate 
                            || depCol.DataType == ColumnDataTypes.String
                            || depCol.DataType == ColumnDataTypes.Time)
                        {
                            dependentExecs += "@" + ParamNames[i] + "='<" + label + ">'";
                        }
                        else if (depCol.DataType == ColumnDataTypes.Numeric || depCol.DataType == ColumnDataTypes.Integer)
                        {
                            // Numeric placeholders have no quotes, while string, date and time
                            // placeholders are wrapped in single quotes.
                            dependentExecs += "@" + ParamNames[i] + "=<" + label + ">";
                        }
                        else if (depCol.DataType == ColumnDataTypes.Hidden)
                        {
                            dependentExecs += "@" + ParamNames[i] + "=NULL";
                        }
                        // Any matched column is marked as a parameter, even if its data type fits
                        // none of the branches above and no assignment was written for it. The
                        // comma that follows would then have nothing before it.
                        depCol.SetIsParameter(true);
                        if (i + 1 < ParamNames.Length)
                        {
                            dependentExecs += ",";
                        }
                    }

                }
                else
                {
                    // we have a table
                    // in this case we have the dependent exec query
                    // which directly has column names marked as <column>
                    dependentExecs = ds.Tables[0].Rows[0]["DependentExec"].ToString();
                    string q = dependentExecs;
                    int colNameEnd, colNameStart = q.IndexOf('<', 0) + 1;
                    // Scans every <name> placeholder in the exec text. IndexOf returns -1, so
                    // start becomes 0 and the loop ends when no more '<' is found. A '<' with no
                    // closing '>' makes Substring throw.
                    while (colNameStart > 0)
                    {
                        colNameEnd = q.IndexOf('>', colNameStart);
                        string s = q.Substring(colNameStart, colNameEnd - colNameStart);
                        Column c1 = columns[s];
                        // Placeholders that name no column are skipped without error.
                        if (c1 != null) { c1.SetIsParameter(true); }
                        colNameStart = q.IndexOf('<', colNameEnd) + 1;
                    }
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
