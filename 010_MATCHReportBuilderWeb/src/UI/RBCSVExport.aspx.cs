/*
 * Exports the session report as a CSV download. The button handler copies the delimiter and the
 * header choice into the report's CSV options, exports to a temporary file, and streams that file
 * as an attachment named after the report caption.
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

#endregion

using MATCH.ReportBuilder.Web;

namespace MATCH.ReportBuilder.Web.UI
{
    public class RBCSVExport : BasePage
    {
       #region control decalaration
            protected System.Web.UI.WebControls.TextBox txtDelimeter;
            protected System.Web.UI.WebControls.CheckBox chkBoxColHeader;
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

            rpt.CSVExportOption.ColumnSperator = txtDelimeter.Text;
            rpt.CSVExportOption.ExportColumnHeader = chkBoxColHeader.Checked;
            string OutputFile = System.IO.Path.GetTempFileName();

            try
            {
                rpt.Export(ExportFormats.CSV, OutputFile, CompanyLogoPath);

                // Clearing drops any buffered page output and headers so the response contains
                // only the file.
                Page.Response.ClearContent();
                Page.Response.ClearHeaders();

                string name = rpt.Caption + ".csv";
                this.Page.Response.ContentType = "application/octet-stream";
                this.Page.Response.AppendHeader("Content-Disposition", "attachment; filename=" + name);

                // TransmitFile sends the file without loading it into memory, and Flush pushes it
                // out before Response.End stops the page.
                Response.TransmitFile(OutputFile);
                Response.Flush();
                Response.End();
            }
            finally
            {
                // Response.End throws ThreadAbortException, but this finally block still runs and
                // removes the temporary file.
                System.IO.File.Delete(OutputFile);
            }

        }
        #endregion

    }
}
