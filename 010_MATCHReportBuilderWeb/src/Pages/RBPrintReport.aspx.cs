/*
 * Print view for a report. Page_Load takes the report from GetReport, binds it to the ReportViewer
 * and loads its data. It then fills labels for the caption, the filter text and, except for custom
 * reports, the manager's name and address.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MATCH.ReportBuilder.Web.UI.Pages;
			
namespace MATCH.ReportBuilder.Web.Pages
{
	/// <summary>
	/// Summary description for RBPrintReport.
	/// </summary>
	public class RBPrintReport : BasePage
	{
		protected ReportViewer rptViewer;
        protected System.Web.UI.WebControls.Label lblManagerName;
        protected System.Web.UI.WebControls.Label lblManagerAdd;
        protected System.Web.UI.WebControls.Label lblFilterCriteria;
        protected System.Web.UI.WebControls.Label lblReportCaption;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            MATCH.ReportBuilder.Engine.Report rpt = GetReport();
            rptViewer.ReportSource = rpt;
            rptViewer.LoadReportDataSource(false, false);

            if (ReportBuilder.Product != CustomReport)
            {
                // Each value is HTML-encoded and joined with <Br /> tags, because Label text is
                // rendered as raw markup.
                lblManagerName.Text = HttpUtility.HtmlEncode(ReportBuilder.Manager.Name) + "<Br />";
                lblManagerAdd.Text = string.Format("{0}<Br />{1}<Br />{2}<Br />{3}<Br />", HttpUtility.HtmlEncode(ReportBuilder.Manager.Address1), HttpUtility.HtmlEncode(ReportBuilder.Manager.Address2), HttpUtility.HtmlEncode(ReportBuilder.Manager.Address3), HttpUtility.HtmlEncode(ReportBuilder.Manager.Address4));

            }
            lblReportCaption.Text = HttpUtility.HtmlEncode(rpt.Caption);
            lblFilterCriteria.Text = HttpUtility.HtmlEncode(rpt.FilterText);
      
        }
	}
}
