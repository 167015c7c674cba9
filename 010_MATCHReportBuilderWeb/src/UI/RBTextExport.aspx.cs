/*
 * Sends the current report as a downloadable text file. The report is exported into a temporary
 * file, the response is cleared and given an attachment header named after the report caption, and
 * the file is transmitted and flushed. The temporary file is then deleted and the response ended.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace MATCH.ReportBuilder.Web.UI
{
    public partial class RBTextExport : Pages.BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        public void btnExport_Click(object sender, EventArgs e)
        {

            Engine.Report rpt = GetReport();
            string tempFileName = Path.GetTempFileName();
            rpt.Export(Engine.Export.ExportFormats.TXT, tempFileName, "D:\\MatchDerivatives\\Resources\\FTCompanyLogo.bmp");

            Page.Response.ClearContent();
            Page.Response.ClearHeaders();

            string fileName = rpt.Caption + ".txt";

            Page.Response.ContentType = "application/octet-stream";
            Page.Response.AppendHeader("Content-Disposition", "attachment; filename=" + fileName);

            Response.TransmitFile(tempFileName);
            // The flush sends the transmitted file before File.Delete removes it.
            Response.Flush();
            File.Delete(tempFileName);

            Response.End();
        }
    }
}
