/*
 * First step of creating a report. On first load it suggests the caption "CustomReport", lists the
 * engine's report categories in the dropdown and checks the report radio button. The category with
 * Id 1008 is kept out of the list; its name and id go into hidden fields instead. Next asks the
 * engine for a new report with the caption, the chosen category and a type (UserReport if the
 * radio is checked, else UserBaseView). It stores the report through SetReport and redirects to
 * RBViewSelect with the returned id.
 */
using System;
using System.Web.UI.WebControls;
using MATCH.ReportBuilder.Engine;
using System.Web.UI;
using ICSharpCode.SharpZipLib.Zip;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
	public class RBNewReport : BasePage
	{
        #region Properties
        private ReportCategory userBaseView;
        #endregion
        #region Page Methods
        protected System.Web.UI.WebControls.DropDownList ddlReportCategory;
		protected System.Web.UI.WebControls.RadioButton radBtnReport;
		protected System.Web.UI.WebControls.TextBox txtReportCaption;
		protected System.Web.UI.WebControls.HiddenField hdnBaseViewName;
		protected System.Web.UI.WebControls.HiddenField hdnBaseViewId;
        #region Page_Load
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                txtReportCaption.Text = "CustomReport";
                ddlReportCategory.Items.Clear();
                foreach (ReportCategory _rc in ReportBuilder.ReportCategories)
                {
                    if (_rc.Id == 1008)
                    {
                        hdnBaseViewName.Value = _rc.Name;
                        hdnBaseViewId.Value = _rc.Id.ToString();
                    }
                    else
                    {
                        ddlReportCategory.Items.Add(new ListItem(_rc.Name, _rc.Id.ToString()));
                    }
                }

                ddlReportCategory.SelectedIndex = 0;
                radBtnReport.Checked = true;
            }
        }
		#endregion
		#region btnNext_Click
		protected void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // Convert.ToInt32 on an empty selection throws FormatException, which the generic
                // catch shows in a message box like any engine error.
                Report _report = ReportBuilder.NewReport(txtReportCaption.Text, radBtnReport.Checked ? ReportTypes.UserReport : ReportTypes.UserBaseView, Convert.ToInt32(ddlReportCategory.SelectedValue));
                // The string returned by SetReport is what later pages and RBService use as
                // ReportId for the session lookup.
                string _strReportId = SetReport(_report, true);
                Redirect("RBViewSelect.aspx?ReportId=" + _strReportId, true);
            }
            catch (ValidationException ex)
            {
                ShowMessageBox(ex.Message);
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message);
            }
        }
		#endregion
        #endregion
    }
}
