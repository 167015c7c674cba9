/*
 * Dialog page that adds a filler column, with the entered caption and value, to the current
 * session report. On success it hands the caption back through window.returnValue and closes; on
 * any exception it shows the message as an alert.
 */
using System;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
	public class RBNewFillerColumn : BasePage
	{
		protected System.Web.UI.WebControls.TextBox txtFilterValue;
		protected System.Web.UI.WebControls.TextBox txtFilterCaption;

		#region Page Events
		protected void Page_Load(object sender, EventArgs e)
		{
		}

		#endregion

		protected void btnAddFiller_Click(object sender, EventArgs e)
		{
			Engine.Report theReport = GetReport();
			try
			{
				theReport.Columns.AddFillerColum(txtFilterCaption.Text, txtFilterValue.Text);
				// Encoding the caption keeps quotes in it from breaking the script string.
				System.Web.UI.ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "close", "window.returnValue = '" + System.Web.HttpUtility.JavaScriptStringEncode(txtFilterCaption.Text) + "'; window.close();", true);
			}
			catch (Engine.ValidationException ex)
			{
				ShowMessageBox(ex.Message);
			}
			catch (Exception ex)
			{
				ShowMessageBox(ex.Message);
			}
		}
	}
}
