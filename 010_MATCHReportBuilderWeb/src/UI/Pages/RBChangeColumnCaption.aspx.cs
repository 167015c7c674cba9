/*
 * Backs a dialog that renames one report column. The current caption comes from the "col" query
 * value and is shown on first load. On OK a changed caption is applied to the report column and to
 * the matching column of the cached data source, which is then stored back. The window then
 * closes, handing the resulting caption to its opener through window.returnValue. Failures are
 * shown in an alert and focus returns to the text box.
 */
using System;
using MATCH.ReportBuilder.Engine;
using System.Web;
using System.Web.UI;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public class RBChangeColumnCaption : BasePage
    {
        #region Page Methods
        #region Page_Load
        protected System.Web.UI.WebControls.TextBox txtColumnCaption;
		protected void Page_Load(object sender, EventArgs e)
		{
			if(!IsPostBack)
			{
				txtColumnCaption.Text = Request.QueryString["col"];
			}
		}
		#endregion
		#region btnOk_Click
		protected void btnOk_Click(object sender, EventArgs e)
		{
			try{
				string _colCaption = Request.QueryString["col"];

				string _colNewCaption = txtColumnCaption.Text;
				// The comparison ignores case, so changing only letter case (e.g. "Amount" to
				// "AMOUNT") counts as no change and the old caption is returned.
				if (string.Compare(_colCaption, _colNewCaption, true) != 0)
				{
					Report _report = GetReport();
					string _reportId = Request.QueryString["ReportId"];
					Column _col = _report.Columns[_colCaption];
					_col.Caption =_colNewCaption;
					System.Data.DataTable _dt = BasePage.GetRptDataSource(_reportId, Session.SessionID).Table;
					// The data table's column is renamed too because other code reads rows by
					// caption, e.g. GetFilterColumn indexes rows with the column caption.
					if (_dt != null && _dt.Columns[_colCaption] != null)
					{
						_dt.Columns[_colCaption].ColumnName = _colNewCaption;
						BasePage.SetRptDataSource(_reportId, _dt);
					}
					_colCaption = _colNewCaption;
				}
				// JavaScriptStringEncode escapes quotes and backslashes so the caption can't end
				// the script's string literal early.
				ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "close",
					string.Format("window.returnValue='{0}'; window.close();", HttpUtility.JavaScriptStringEncode(_colCaption)),true);
			}
			catch(ValidationException ex)
			{
				ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "validation",
					string.Format("alert('{0}'); document.getElementById('txtColumnCaption').focus();", HttpUtility.JavaScriptStringEncode(ex.Message)), true);
			}
			catch(Exception ex)
			{
				ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "error",
					string.Format("alert('{0}'); document.getElementById('txtColumnCaption').focus();", HttpUtility.JavaScriptStringEncode(ex.Message)), true);
			}
		}
		#endregion
		#endregion
    }
}
