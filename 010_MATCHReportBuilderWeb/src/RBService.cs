/*
 * Exposes report operations to browser script as JSON-RPC methods (delete, copy, rename, save,
 * resize, filter lists, help lists, footer aggregates, close, view check). Every method works on
 * state held in the ASP.NET session. The engine Application sits under BasePage.KeyName, and each
 * open Report sits under a key built by BasePage.GetSessionKey from the report id and the session
 * id. A page must have put a report into the session before methods that take a string ReportId
 * can find it, and closeReport removes it again. Most methods return an OperationResult whose
 * statusCode is 0 on success, 1 for a ValidationException or a confirmation prompt, and 2 for any
 * other exception.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Web.UI;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;
using System.Collections;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using MATCH.ReportBuilder.Web.UI.Pages;
using MATCH.ReportBuilder.Engine;
using MATCH.ReportBuilder.Engine.Export;

namespace MATCH.ReportBuilder.Web
{
    /// <summary>
    /// Implementing IRequiresSessionState gives the handler read/write session access, which every
    /// method here depends on; JsonRpcHandler publishes the methods marked with JsonRpcMethod under
    /// the attribute's name, not the C# name.
    /// </summary>
    public class RBService : JsonRpcHandler, IRequiresSessionState
    {
        #region Properties
        /// <summary>
        /// The engine instance shared with the pages through the session; the "as" cast yields null
        /// when the entry is missing or of another type, so callers that don't check get a
        /// NullReferenceException, which the generic catch blocks turn into status 2.
        /// </summary>
        public MATCH.ReportBuilder.Engine.Application ReportBuilder
        {
            get
            {
                return HttpContext.Current.Session[BasePage.KeyName] as MATCH.ReportBuilder.Engine.Application;
            }
        }
        #endregion
        #region JSON RPC Methods

        #region DeleteReport
        [JsonRpcMethod("deleteReport")]
        public OperationResult DeleteReport(int ReportId)
        {
            try
            {
                // Takes the first match for the numeric id; if the lookup or the indexing throws,
                // the generic catch reports it as status 2.
                ReportInfo _report = ReportBuilder.GetReports(ReportId)[0];
                ReportBuilder.DeleteReport(_report);
                return new OperationResult(0, "Report deleted sucessfully", null);
            }
            catch (ValidationException _ex)
            {
                // Validation failures get status 1 so the caller can show the engine's message;
                // everything else falls through to status 2 below.
                return new OperationResult(1, _ex.Message, null);
            }
            catch (Exception _ex)
            {
                return new OperationResult(2, _ex.Message, null);
            }
        }
        #endregion

        #region CopyReport
        [JsonRpcMethod("copyReport")]
        public OperationResult CopyReport(int ReportId)
        {
            try
            {
                ReportInfo _report = ReportBuilder.CopyReport(ReportId);
                // Payload for the copied report is a positional array, so the order of these
                // entries is what the caller sees by index. Size is formatted with group
                // separators and at most two decimals, e.g. 1234.5 becomes "1,234.5" and 0 becomes
                // "0".
                object[] _param = {
                                      _report.AllowInMessenger ? "Yes" : "No",
				                      _report.Caption,
				                      _report.CreatedDate,
				                      _report.Id,
				                      _report.Name, 
				                      _report.Owner.Code, 
				                      _report.ReportCategory,
 				                      _report.ReportType,
				                      _report.Size.ToString("###,###,###,##0.##")
				                  };

                return new OperationResult(0, "Report copied sucessfully", _param);
            }
            catch (ValidationException _ex)
            {
                return new OperationResult(1, _ex.Message, null);
            }
            catch (Exception _ex)
            {
                return new OperationResult(2, _ex.Message, null);
            }
        }
        #endregion

        #region RenameReport
        /// <summary>
        /// Published as "renameReport": looks up the report info by id and hands it to the engine's
        /// rename with the new name.
        /// </summary>
        [JsonRpcMethod("renameReport")]
        public OperationResult CopyReport(int ReportId, string NewReportName)
        {
            try
            {
                ReportInfo _report = ReportBuilder.GetReports(ReportId)[0];
                ReportBuilder.RenameReport(_report, NewReportName);
                return new OperationResult(0, "Report rename sucessfully", null);
            }
            catch (ValidationException _ex)
            {
                return new OperationResult(1, _ex.Message, null);
            }
            catch (Exception _ex)
            {
                return new OperationResult(2, _ex.Message, null);
            }
        }
        #endregion

        #region SaveReport
        /// <summary>
        /// Saves the open report found in the session under ReportId and returns its numeric Id as
        /// param.
        /// </summary>
        [JsonRpcMethod("saveReport")]
        public OperationResult SaveReport(string ReportId)
        {
            try
            {
                Report _report = getReport(ReportId);
                // An Id of 0 marks a report that has never been saved; the engine assigns the real
                // Id during Save, so the session entry has to move to a key built from that new
                // Id. Example: a report open under key(ReportId) saves as Id 42 and is re-stored
                // under key("42"). It is added under the new key before the old one is removed, so
                // it is never missing from the session. If the report isn't in the session,
                // reading Id throws and the result is status 2.
                if (_report.Id == 0)
                {
                    _report.Save();
                    string _strNewId = _report.Id.ToString();
                    string _strOldKey = BasePage.GetSessionKey(ReportId, Session.SessionID);
                    string _strNewKey = BasePage.GetSessionKey(_strNewId, Session.SessionID);
                    Session.Add(_strNewKey, _report);
                    Session.Remove(_strOldKey);
                }
                else
                {
                    _report.Save();
                }
                return new OperationResult(0, "Report saved successfully", _report.Id);
            }
            catch (ValidationException _ex)
            {
                return new OperationResult(1, _ex.Message, null);
            }
            catch (Exception _ex)
            {
                return new OperationResult(2, _ex.Message, null);
            }
        }
        #endregion

        #region ResizeColumn
        [JsonRpcMethod("resizeColumn")]
        public OperationResult resizeColumn(string ReportId, string ColumnCaption, int Width)
        {
            try
            {
                // Column lookup is by caption; any failure, including a missing report or column,
                // comes back as status 2 because there is no separate validation branch.
                Report _report = getReport(ReportId);
                _report.Columns[ColumnCaption].Width = Width;
                return new OperationResult(0, "Width modified", null);
            }
            catch (Exception ex)
            {
                return new OperationResult(2, ex.Message, null);
            }
        }
        #endregion

        #region GetFilterColumn
        /// <summary>
        /// Builds a single-select list of the distinct non-null values of one column, drawn from
        /// the cached data source and already narrowed by the report's current AutoFilter, with
        /// "(All)" first. Returns null when the report is not in the session or the caption matches
        /// no column.
        /// </summary>
        [JsonRpcMethod("getFilterColumn")]
        public ListBox GetFilterColumn(string ReportId, string ColumnCaption)
        {
            Report _report = getReport(ReportId);
            if (_report == null)
                return null;
            DataTable _tblSource = BasePage.GetRptDataSource(ReportId, Session.SessionID).Table;
            // Row count is an upper bound for the number of distinct values, so the list never
            // needs to grow.
            ArrayList _lstValues = new ArrayList(_tblSource.Rows.Count);
            Column _col = _report.Columns[ColumnCaption];
            if (_col != null)
            {
                // The filter is set on the table's shared DefaultView and stays set after this
                // call returns.
                _tblSource.DefaultView.RowFilter = _report.AutoFilter;
               
                ListBox _ddl = new ListBox();
                _ddl.Attributes.Add("class", "autoFilterDropDown");
                _ddl.Attributes.Add("onclick", "ddlFilter_SelectedIndexChanged(this)");
                _ddl.Attributes.Add("ColumnCaption", ColumnCaption);
                for (int _i = 0; _i < _tblSource.DefaultView.Count; _i++)
                {
                    // DBNull cells are skipped, and IndexOf (which compares with Equals) keeps
                    // only the first occurrence of each value.
                    if (_tblSource.DefaultView[_i][ColumnCaption] != DBNull.Value && _lstValues.IndexOf(_tblSource.DefaultView[_i][ColumnCaption]) < 0)
                        _lstValues.Add(_tblSource.DefaultView[_i][ColumnCaption]);
                }

                // Sorting happens on the raw values before formatting, so dates and numbers are
                // ordered by value and not by their display text.
                _lstValues.Sort();
                _ddl.Items.Add("(All)");

                for (int _i = 0; _i < _lstValues.Count; _i++)
                {
                    // Date and time types are formatted with the column's Format string, numeric
                    // ones through decimal with the same Format, and anything else with plain
                    // ToString.
                    if (_col.DataType == ColumnDataTypes.RangeDate || _col.DataType == ColumnDataTypes.SingleDate
                        || _col.DataType == ColumnDataTypes.Time)
                    {
                        _ddl.Items.Add(new ListItem(Convert.ToDateTime(_lstValues[_i]).ToString(_col.Format)));
                    }
                    else if (_col.DataType == ColumnDataTypes.Numeric || _col.DataType == ColumnDataTypes.Numeric)
                    {
                        _ddl.Items.Add(new ListItem(Convert.ToDecimal(_lstValues[_i]).ToString(_col.Format)));
                    }
                    else
                    {
                        _ddl.Items.Add(new ListItem(_lstValues[_i].ToString()));
                    }
                }

                _ddl.SelectionMode = ListSelectionMode.Single;
                // The item count includes "(All)", so 10 distinct values make 11 items and the
                // list is capped at 10 visible rows. Width is the column width plus 25px when
                // capped, or plus 10px otherwise, with 100 used for a width of 0 or less. Example:
                // width 150 gives 175px or 160px, and width 0 gives 125px or 110px.
                if (_ddl.Items.Count > 10)
                {
                    _ddl.Rows = 10;
                    _ddl.Attributes.Add("style", string.Format("width:{0}px", _col.Width <= 0 ? 100 + 25 : _col.Width + 25));
                }
                else
                {
                    _ddl.Rows = _ddl.Items.Count;
                    _ddl.Attributes.Add("style", string.Format("width:{0}px", _col.Width <= 0 ? 100 + 10 : _col.Width + 10));
                }
                return _ddl;
            }
            else
                return null;
        }
        #endregion
        #region GetHelpDataSource
        /// <summary>
        /// Pages through the first column of the column's help table, 100 values at a time,
        /// optionally restricted to values starting with FitlerText. With Next true the page
        /// follows LastCode; otherwise it precedes FirstCode. The returned list carries
        /// allowBack/allowNext attributes when values exist before or after the page. Returns null
        /// for an unknown caption.
        /// </summary>
        [JsonRpcMethod("getHelpDataSource")]
        public ListBox GetHelpDataSource(string ReportId, string ColCaption, string FirstCode, string LastCode, string FitlerText, bool Next)
        {
            Report _report = getReport(ReportId);
            Column _col = _report.Columns[ColCaption];
            if (_col != null)
            {
                DataTable _tblSource = _col.HelpDataSource;
                string _strCol = _tblSource.Columns[0].ColumnName;
                string _strFilter = string.Empty;
                if (!string.IsNullOrEmpty(FitlerText))
                    _strFilter = string.Format("[{0}] like '{1}%' {2} ", _strCol, FitlerText, string.IsNullOrEmpty(FirstCode) ? "" : "AND");
                // Page size; both branches take at most this many rows from the filtered view.
                int _maxRows = 100;
                ListBox _ddl = new ListBox();
                _ddl.ID = "ddlHelpDataSource";
                _ddl.Attributes.Add("onchange", "selectColHelp(this)");
                _ddl.SelectionMode = ListSelectionMode.Single;
                _ddl.Rows = 6;
                _ddl.Width = Unit.Pixel(245);
                bool _hasNext = false, _hasBack = false;

                if (Next)
                {
                    if (!string.IsNullOrEmpty(LastCode))
                    {
                        _strFilter += string.Format("[{0}]>'{1}'", _strCol, LastCode);
                    }
                    _tblSource.DefaultView.RowFilter = _strFilter;
                    _tblSource.DefaultView.Sort = string.Format("[{0}] ASC", _strCol);
                    // Number of items shown is the smaller of 100 and the filtered row count.
                    int _noOfrows = _maxRows < _tblSource.DefaultView.Count ? _maxRows : _tblSource.DefaultView.Count;
                    for (int _i = 0; _i < _noOfrows; _i++)
                    {
                        string _strValue = _tblSource.DefaultView[_i][0].ToString();
                        _ddl.Items.Add(new ListItem(_strValue, _strValue));
                    }
                    _hasNext = _tblSource.DefaultView.Count > _maxRows;
                }
                else
                {
                    if (!string.IsNullOrEmpty(FirstCode))
                    {
                        _strFilter += string.Format("[{0}]<'{1}'", _strCol, FirstCode);
                    }
                    _tblSource.DefaultView.RowFilter = _strFilter;
                    // Paging backward sorts descending so the 100 values nearest below FirstCode
                    // come first. The loop then walks from the last taken index down to 0, so the
                    // items still end up in ascending order. Example: values A–L below "M" sort as
                    // L…A, and indexes 11 down to 0 add A…L. With no rows, _noOfrows becomes -1
                    // and the loop adds nothing.
                    _tblSource.DefaultView.Sort = string.Format("{0} DESC", _strCol);
                    int _noOfrows = _maxRows < _tblSource.DefaultView.Count ? _maxRows : _tblSource.DefaultView.Count;
                    _noOfrows -= 1;
                    for (int _i = _noOfrows; _i >= 0; _i--)
                    {
                        string _strValue = _tblSource.DefaultView[_i][0].ToString();
                        _ddl.Items.Add(new ListItem(_strValue, _strValue));
                    }
                }

                // The page's own first and last values become the boundaries for the checks below;
                // an empty page keeps the caller's codes.
                if (_ddl.Items.Count > 0)
                {
                    FirstCode = _ddl.Items[0].Value;
                    LastCode = _ddl.Items[_ddl.Items.Count - 1].Value;
                }

                // The prefix filter is rebuilt with a trailing AND because a boundary comparison
                // is always appended to it next.
                _strFilter = string.Empty;
                if (!string.IsNullOrEmpty(FitlerText))
                    _strFilter = string.Format("[{0}] like '{1}%' AND ", _strCol, FitlerText);

                // Back and next availability are found by counting rows strictly before the first
                // item and strictly after the last one, using string comparison in the DataView
                // filter. The view is left filtered by the "after" condition.
                _tblSource.DefaultView.RowFilter = _strFilter + string.Format("[{0}]<'{1}'", _strCol, FirstCode);
                _hasBack = _tblSource.DefaultView.Count > 0;
                _tblSource.DefaultView.RowFilter = _strFilter + string.Format("[{0}]>'{1}'", _strCol, LastCode);
                _hasNext = _tblSource.DefaultView.Count > 0;
                if (_hasBack)
                    _ddl.Attributes.Add("allowBack", "1");
                if (_hasNext)
                    _ddl.Attributes.Add("allowNext", "1");

                return _ddl;
            }
            else
                return null;
        }
        #endregion

        #region GetColFooterAggregate
        /// <summary>
        /// Sets the column's footer aggregate from its text name, lets the report recompute it, and
        /// returns the resulting footer text. There is no try/catch here, so exceptions leave the
        /// method unconverted.
        /// </summary>
        [JsonRpcMethod("getColFooterAggregate")]
        public string GetColFooterAggregate(string ReportId, string ColumnCaption, string AggregateType)
        {
            Report _report = getReport(ReportId);
            Column _col = _report.Columns[ColumnCaption];
            _col.FooterAggregate = getAggregateType(AggregateType);
            _report.ComputeFooterAggregates(_col);
            return _col.FooterText;
        }
        #endregion
        #region Enum Converter
        /// <summary>
        /// Maps client names to AggregateTypes, with "Maximum" and "Minimum" mapping to Max and
        /// Min. Matching is case-sensitive, and any other string, including null, yields None.
        /// </summary>
        public static AggregateTypes getAggregateType(string AggregateType)
        {
            switch (AggregateType)
            {
                case "Count":
                    return AggregateTypes.Count;
                case "Average":
                    return AggregateTypes.Average;
                case "Maximum":
                    return AggregateTypes.Max;
                case "Minimum":
                    return AggregateTypes.Min;
                case "Sum":
                    return AggregateTypes.Sum;
                default:
                    return AggregateTypes.None;
            }
        }
        #endregion
        #region CloseReport
        /// <summary>
        /// Closes an open report, drops it from the session and deletes its temp file named after
        /// the session key.
        /// </summary>
        [JsonRpcMethod("closeReport")]
        public OperationResult CloseReport(string ReportId, bool forced)
        {
            string _strKey = BasePage.GetSessionKey(ReportId, Session.SessionID);
            string _tmpDir = Path.GetTempPath();
            string _tmpRdf = Path.Combine(_tmpDir, _strKey);
            try
            {
                Report _report = getReport(ReportId);
                // Unless forced, a modified report is not closed; instead status 1 is returned
                // with a question and param true. A call with forced true skips this check.
                if (!forced)
                {
                    if (_report != null && _report.IsModified)
                    {
                        return new OperationResult(1, "Do you want save changes and close?", true);
                    }
                }

                if (_report != null)
                    _report.Close();
                // Removing the session entry and deleting the temp file also run when the report
                // was not in the session.
                Session.Remove(_strKey);
                if (File.Exists(_tmpRdf))
                    File.Delete(_tmpRdf);
                return new OperationResult(0, "Report closed successfully.", null);
            }
            catch (Exception _ex)
            {
                // Even when closing fails, the session entry is removed so the report doesn't stay
                // held; the exception text is appended to the error message.
                Session.Remove(_strKey);
                return new OperationResult(2, "Error while closing report." + _ex.Message, null);
            }
        }
        #endregion

        #region IsAllowedToView
        /// <summary>
        /// Returns the engine's answer for the report id, or null when no engine is in the session;
        /// the object return type lets both be sent.
        /// </summary>
        [JsonRpcMethod("isAllowedToView")]
        public Object IsAllowedToView(int ReportId)
        {
            if (ReportBuilder != null)
            {
                return ReportBuilder.IsViewAllowed(ReportId);
            }
            return null;
        }
        #endregion

        #endregion

        #region getReport
        /// <summary>
        /// Returns null when nothing is stored under the key; an entry of another type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private Report getReport(string ReportId)
        {
            string _strKey = BasePage.GetSessionKey(ReportId, Session.SessionID);
            return (Report)Session[_strKey];
        }
        #endregion
    }

    /// <summary>
    /// Result shape shared by the RPC methods: statusCode (0 success, 1 validation or confirmation,
    /// 2 error as used above), a message, and an optional payload such as a new Id or a copied
    /// report's fields.
    /// </summary>
    public class OperationResult
        {
            public int statusCode;
            public string message;
            public object param;
            public OperationResult()
            {
            }
            public OperationResult(int Code, string Message, object Param)
            {
                statusCode = Code;
                message = Message;
                param = Param;
            }
        }

}
