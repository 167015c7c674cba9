/*
 * Lists saved reports grouped by report category. The table is built in code on every request and
 * placed in the tabCo cell. Each report row carries ReportId and ReportName attributes and client
 * handlers for key presses, double-click and mouse-down. btnSave_Click reads a report id from
 * hdnReportId and sends that report as a .dat attachment, while btnOpen_Click is wired with an
 * empty body.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.UI.Design;
using System.Data.SqlClient;
using System.Web.Configuration;

using MATCH.ReportBuilder.Engine;
using System.IO;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public class ReportManager : BasePage
    {
        protected HtmlTableCell tabCo;
        protected HiddenField hdnReportId;

        #region Page Load
        protected void Page_Load(object sender, EventArgs e)
        {
            ReportInfo[] reports = ReportBuilder.GetReports();

            Table tbReportsManager = new Table();

            tbReportsManager.ID = "tbReportManager";
            tbReportsManager.CssClass = "ReportManager";

            tbReportsManager.Style.Add("background-color", "#ffffff");

            tbReportsManager.CellSpacing = 0;
            tbReportsManager.CellPadding = 0;


            // The header row gets an Allow In Messenger cell only when IsMessengerIntegrated is
            // set, the same condition that adds the matching cell to each report row.
            TableRow r = new TableRow();
            r.Attributes.Add("class", "headerRow");

            TableCell c = new TableCell();
            c.Width = Unit.Pixel(300);
            c.Text = "Report Caption";
            c.HorizontalAlign = HorizontalAlign.Left;
            r.Cells.Add(c);


            c = new TableCell();
            c.Width = Unit.Pixel(100);
            c.Text = "Owner";
            c.HorizontalAlign = HorizontalAlign.Left;
            r.Cells.Add(c);

            c = new TableCell();
            c.Width = Unit.Pixel(150);
            c.Text = "Modified Date";
            c.HorizontalAlign = HorizontalAlign.Left;
            r.Cells.Add(c);

            c = new TableCell();
            c.Width = Unit.Pixel(80);
            c.Text = "Size";
            c.HorizontalAlign = HorizontalAlign.Right;
            r.Cells.Add(c);

            if (ReportBuilder.IsMessengerIntegrated)
            {
                c = new TableCell();
                c.Width = Unit.Pixel(150);
                c.Text = "Allow In Messenger";
                c.HorizontalAlign = HorizontalAlign.Left;
                r.Cells.Add(c);
            }
            tbReportsManager.Rows.Add(r);

            bool dependentReportExists;
            TableRow groupRow;
            TableCell groupCell;
            TableRow itemRow;
            TableCell caption, owner, modifiedDate, size, allowInMessenger;


            // Each category's group row is added first and removed at the end if no report matched
            // it, so categories without reports do not appear. The report array is scanned once
            // per category.
            foreach (ReportCategory reportCategory in this.ReportBuilder.ReportCategories)
            {
                dependentReportExists = false;
                groupRow = new TableRow();
                groupCell = new TableCell();
                groupCell.Text = HttpUtility.HtmlEncode(reportCategory.Name);
                groupCell.ColumnSpan = 5;
                groupRow.Cells.Add(groupCell);
                groupRow.Attributes.Add("class", "groupRow");
                groupRow.HorizontalAlign = HorizontalAlign.Right;
                groupCell.HorizontalAlign = HorizontalAlign.Left;

                tbReportsManager.Rows.Add(groupRow);

                foreach (ReportInfo reportInfo in reports)
                {
                    if (reportInfo.ReportCategory.Id == reportCategory.Id)
                    {
                        dependentReportExists = true;
                        itemRow = new TableRow();

                        itemRow.Attributes.Add("class", "lvItem");

                        itemRow.Attributes.Add("onkeydown", "handleKeys(this)");
                        itemRow.Attributes.Add("ondblclick", "openReport()");
                        itemRow.Attributes.Add("onmousedown", "rowSelect()");
                        // The row attributes carry the report's id and its unencoded caption. Only
                        // the visible cell text below is HTML-encoded.
                        itemRow.Attributes.Add("ReportId", reportInfo.Id.ToString());
                        itemRow.Attributes.Add("ReportName", reportInfo.Caption);

                        caption = new TableCell();
                        caption.Width = Unit.Pixel(300);
                        caption.Text = HttpUtility.HtmlEncode(reportInfo.Caption);
                        itemRow.Cells.Add(caption);

                        owner = new TableCell();
                        owner.Width = Unit.Pixel(100);
                        owner.Text = HttpUtility.HtmlEncode(reportInfo.Owner.Code);
                        itemRow.Cells.Add(owner);

                        modifiedDate = new TableCell();
                        modifiedDate.Width = Unit.Pixel(150);
                        modifiedDate.Text = HttpUtility.HtmlEncode(reportInfo.CreatedDate);
                        itemRow.Cells.Add(modifiedDate);

                        size = new TableCell();
                        size.Width = Unit.Pixel(80);
                        size.HorizontalAlign = HorizontalAlign.Right;
                        // The pattern groups thousands and always shows at least one digit, with
                        // up to two decimals. For example, 1234 gives "1,234 KB" and 0 gives "0
                        // KB", using the culture's separators.
                        size.Text = reportInfo.Size.ToString("###,###,###,##0.##") + " KB";
                        itemRow.Cells.Add(size);

                        if (ReportBuilder.IsMessengerIntegrated)
                        {
                            allowInMessenger = new TableCell();
                            allowInMessenger.Width = Unit.Pixel(10);
                            allowInMessenger.Text = reportInfo.AllowInMessenger ? "Yes" : "No";
                            itemRow.Cells.Add(allowInMessenger);
                        }
                        // Rows are appended in order, so each report row follows its category's
                        // group row.
                        tbReportsManager.Controls.Add(itemRow);

                    }
                }

                // The flag is reset per category, so a group row stays only if a report in this
                // pass matched its id.
                if (!dependentReportExists) tbReportsManager.Rows.Remove(groupRow);
            }

            this.tabCo.Controls.Add(tbReportsManager);
        }
        #endregion

        #region Save Report
        //Report Id is getting from Hidden field control
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Clearing content and headers first makes the file bytes the whole response.
            Response.ClearContent();
            Response.ClearHeaders();
            Response.ContentType = "application/octet-stream";

            //Create temp file     
            string filepath = Path.GetTempFileName();

            try
            {
                // An empty or non-numeric hidden value makes Convert.ToInt32 throw, and the temp
                // file is still deleted.
                int reportId = Convert.ToInt32(hdnReportId.Value);
                ReportInfo reportInfo = this.ReportBuilder.GetReports(reportId)[0];

                this.ReportBuilder.SaveOnDisk(reportId, filepath);

                // The download is named after the report caption with a .dat extension.
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + reportInfo.Caption + ".dat");
                Response.BinaryWrite(File.ReadAllBytes(filepath));
            }
            finally
            {
                File.Delete(filepath);
            }
            // Response.End ends the response after the file bytes, so no page markup follows them.
            Response.End();
        }
        #endregion

        #region Open Report
        protected void btnOpen_Click(object sender, EventArgs e)
        {

        }
        #endregion    

    }
}
