/*
 * Exports the current report to HTML and sends it as a zip download. The engine writes
 * "<caption>.html" plus a "<caption>_files" folder into a fresh temp directory. Both are added to
 * a zip built at a temp file path, the zip is streamed as an attachment, and then the temp files
 * and directory are deleted before the response ends.
 */
using System;
using System.Web.UI.WebControls;
using System.IO;
using MATCH.ReportBuilder.Engine;

using MATCH.ReportBuilder.Engine.Export;
using System.Web.UI.HtmlControls;
using System.Windows.Forms;


namespace MATCH.ReportBuilder.Web.UI
{
    public class RBHTMLExport : MATCH.ReportBuilder.Web.UI.Pages.BasePage
    {
        protected System.Web.UI.WebControls.Button btnExport;
        #region Page_Load
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        #endregion
                
        #region btnExport_Click

        public void btnExport_Click(object sender, EventArgs e)
        {
            Report _report = GetReport();

            // A GUID-named folder ("N" format, 32 hex digits) keeps concurrent exports from
            // writing into the same place.
            string _tmpDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_tmpDir);

            string _htmlFilename = _report.Caption + ".html";
            string _htmlPath = Path.Combine(_tmpDir, _htmlFilename);

            // GetTempFileName creates an empty file, which ZipFile.Create then uses as the archive
            // path.
            string _zipFile = Path.GetTempFileName();

            string _supportingFilesFolder = _report.Caption + "_files";
            string _filesFolderPath = Path.Combine(_tmpDir, _supportingFilesFolder);

            ICSharpCode.SharpZipLib.Zip.ZipFile _zf = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(_zipFile);

            _report.Export(ExportFormats.HTM, _htmlPath, CompanyLogoPath);

            _zf.BeginUpdate();
            // If the export produced no HTML file, an empty zip is committed and still sent.
            if (File.Exists(_htmlPath))
            {
                _zf.Add(_htmlPath, _htmlFilename);
                _zf.AddDirectory(_supportingFilesFolder);

                // GetFiles throws DirectoryNotFoundException when the HTML exists but the
                // supporting-files folder does not.
                string[] _files = Directory.GetFiles(_filesFolderPath);

                foreach (string _fileName in _files)
                {
                    // Entries are stored under "<caption>_files\" so the page's references to that
                    // folder resolve after extraction.
                    _zf.Add(_fileName, _supportingFilesFolder + "\\" + Path.GetFileName(_fileName));
                }
            }
            _zf.CommitUpdate();
            _zf.Close();

            Page.Response.ContentType = "application/octet-stream";
            Page.Response.AppendHeader("Content-Disposition", "attachment; filename=" + _report.Caption + ".zip");
            Response.TransmitFile(_zipFile);
            // Flush pushes the transmitted zip to the client before the temp copies are deleted
            // below.
            Response.Flush();

            File.Delete(_htmlPath);
            Directory.Delete(_tmpDir, true);
            File.Delete(_zipFile);
            Response.End();
        }
        #endregion
    }

}
