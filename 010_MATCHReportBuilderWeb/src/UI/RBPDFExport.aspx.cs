/*
 * Turns the report from GetReport into a PDF download: the engine writes it to a temporary file,
 * the bytes are read back and the file is deleted, then the bytes are sent as an attachment named
 * after the report caption.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using C1.C1Excel;
using System.IO;
using MATCH.ReportBuilder.Web.UI.Pages;

namespace MATCH.ReportBuilder.Web.UI
{
    public class RBPDFExport : BasePage
    {
        protected Button btnExport;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnExport_Click(object sender, EventArgs e)
        {
            Engine.Report rpt = GetReport();
            string tempPath = System.IO.Path.GetTempFileName();
            byte[] fileBytes;
            try
            {
                rpt.Export(Engine.Export.ExportFormats.PDF, tempPath, CompanyLogoPath);
                fileBytes = File.ReadAllBytes(tempPath);
            }
            finally
            {
                // Deleting in finally removes the temporary file even when the export or the read
                // fails.
                File.Delete(tempPath);
            }
            Page.Response.ClearContent();
            Page.Response.ClearHeaders();
            string fileName = rpt.Caption + ".pdf";
            Page.Response.ContentType = "application/octet-stream";
            Page.Response.AppendHeader("Content-Disposition", "attachment; filename=" + fileName);
            Response.BinaryWrite(fileBytes);

            // Ending the response stops the page from appending its own markup after the PDF
            // bytes.
            Response.End();
        }
    }
}
