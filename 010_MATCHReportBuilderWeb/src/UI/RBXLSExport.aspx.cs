/*
 * Exports the session report as an Excel download. The button handler fixes the row and column
 * margins at 1 and applies the report header, grouped-row header and footer checkboxes. It then
 * exports to a temporary file and streams that file as an attachment named after the caption.
 */
#region using

using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using MATCH.ReportBuilder;       
using MATCH.ReportBuilder.Engine.Export;
using MATCH.ReportBuilder.Web.UI.Pages;

using MATCH.ReportBuilder.Web;

#endregion

namespace MATCH.ReportBuilder.Web.UI
{
    public class RBXLSExport : BasePage
    {
        #region control decalaration

        protected System.Web.UI.WebControls.CheckBox cbShowReportHeader;
        protected System.Web.UI.WebControls.CheckBox cbShowGroupedRowHeader;
        protected System.Web.UI.WebControls.CheckBox cbShowReportFooter;

        #endregion

        #region Page_Load Event
        protected void Page_Load(object sender, System.EventArgs e)
        {
        }
        #endregion

        #region Export Button Event
        protected void btnExport_Click(object sender, System.EventArgs e)
        {
            MATCH.ReportBuilder.Engine.Report rpt = GetReport();


            // Margins are set here in code rather than taken from the form.
            rpt.XLSExportOption.ColumnMargin = 1;
            rpt.XLSExportOption.RowMargin = 1;

            rpt.XLSExportOption.ShowHeader = cbShowReportHeader.Checked;
            rpt.XLSExportOption.ShowGroupedRowHeader = cbShowGroupedRowHeader.Checked;
            rpt.XLSExportOption.ShowFooter = cbShowReportFooter.Checked;


            string OutputFile = System.IO.Path.GetTempFileName();

            rpt.Export(ExportFormats.XLS, OutputFile, CompanyLogoPath);

            // Clearing the output and headers leaves only the file in the response.
            Page.Response.ClearContent();
            Page.Response.ClearHeaders();

            string name = rpt.Caption + ".xls";
            this.Page.Response.ContentType = "application/octet-stream";
            this.Page.Response.AppendHeader("Content-Disposition", "attachment; filename=" + name);

            Response.TransmitFile(OutputFile);
            // Flushing sends the transmitted file before the next line deletes it; Response.End
            // then ends the request.
            Response.Flush();
            File.Delete(OutputFile);
            Response.End();
            
        }           
        #endregion

    }
}
