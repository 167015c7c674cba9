/*
 * Shows one session-held report in a paging viewer, with its caption, filter text, page numbers
 * and row count. Page_Load gets the report through the base page's GetReport, sizes the viewer
 * from the client resolution and loads the viewer's data. If the columns are invalid, a client
 * script is queued to offer rebinding. Page changes send the current page, total pages and page
 * size to a client navigator script.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MATCH.ReportBuilder.Web.UI.Pages;
using C1.C1Excel;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Web.Pages
{
	public class RBReportViewer : BasePage
	{
		#region Private Data Members

		private Report rpt;

		#endregion

		#region Controls

		protected Label lblFilterCriteria;
		protected Label lblReportCaption;
		protected Label lblRecordsCount;
		protected Label lblFrom;
		protected Label lblTo;
		protected ReportViewer rptViewer;

		#endregion

		#region Page Events

		protected void Page_Load(object sender, EventArgs e)
		{
			// Reopens the report only on a first request with cmd=open, or when none is stored in
			// session; otherwise it reuses the session copy.
			this.rpt = GetReport();
			rptViewer.ReportSource = rpt;
			// The base OnLoad sets ClientResolution before calling Page_Load, so w=1280 in the
			// query string gives 1260 px, and no w gives 1004.
			rptViewer.Width = Unit.Pixel(this.ClientResolution.Width - 20);
			if (this.ReportBuilder.Product == Uniview)
				rptViewer.Height = Unit.Pixel(this.ClientResolution.Height - 308);//variation for toolbar in uniview
			else
				rptViewer.Height = Unit.Pixel(this.ClientResolution.Height - 374);
			this.Title = rpt.Caption;
			

			this.lblReportCaption.Text = HttpUtility.HtmlEncode(rpt.Caption);
			this.lblFilterCriteria.Text = HttpUtility.HtmlEncode(rpt.FilterText);

			//display print preview data
			try
			{
				if (!this.Page.IsPostBack)
				{
					// The first request passes true to both flags and postbacks pass false; the
					// page labels below read the state that results.
					rptViewer.LoadReportDataSource(true, true);
				}
				else
				{
					rptViewer.LoadReportDataSource(false, false);
				}
			}
			catch (InvalidColumnsException)
			{
				// The labels are still filled after this catch, and showColumnRebind runs once the
				// browser page has loaded.
				ScriptManager.RegisterStartupScript(this, this.GetType(), "invalidColumns", "window.attachEvent('onload',showColumnRebind);", true);
			}

			this.lblFrom.Text = rptViewer.PageNo.ToString();
			this.lblTo.Text = rptViewer.TotalPages.ToString();

			// The handler is attached again on every request.
			this.rptViewer.PageChanged += new EventHandler(rptViewer_PageChanged);
			this.lblRecordsCount.Text = rptViewer.RowCount.ToString();
		}


		private void rptViewer_PageChanged(object sender, EventArgs e)
		{
			this.setNavigator();
		}

		private void setNavigator()
		{
			// Page 2 of 5 with page size 50 registers setReportNavigator(2,5,50);.
			ScriptManager.RegisterStartupScript(this, this.GetType(), "setNavigator", string.Format("setReportNavigator({0},{1},{2});", rptViewer.PageNo, rptViewer.TotalPages, rptViewer.PageSize), true);
		}

		#endregion
	}
}
