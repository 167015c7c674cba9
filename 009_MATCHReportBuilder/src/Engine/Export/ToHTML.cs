/*
 * Writes the rows of a report grid's first split to an HTML file, together with a side folder that
 * holds the header logo. The constructor creates that folder and builds the HEAD and STYLE text in
 * html: one set of CSS classes per display column, plus classes for the page header, page footer,
 * group labels and the table. Export then opens the file, writes that text, and streams the page
 * header, column captions, group and data rows, column footers and page footer through the reused
 * bufferHTML. getAggregateValue, ToHTMLStyle and ToHTMLColor supply group subtotals, CSS rules and
 * colours.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using C1.Win.C1TrueDBGrid;

namespace MATCH.ReportBuilder.Engine.Export
{
    /// <summary>
    /// Styles are read from the grid at construction, while captions, rows and footers are read
    /// later, during Export.
    /// </summary>
    public class ToHTML
    {
        /// <summary>
        /// Pixels of text indent per group level: a level-0 label gets 5, a level-2 label gets 15.
        /// </summary>
        private const int GROUP_TEXT_INDENT = 5;

        /// <summary>
        /// Ends with a directory separator; Export copies the logo here and derives the image's
        /// relative path from the folder's name.
        /// </summary>
        private String folderPath = String.Empty;
        private String folderName = String.Empty;
        private string filePath = String.Empty;
        /// <summary>
        /// Filled and cleared piece by piece during Export; each piece is written to the file
        /// before the buffer is reused.
        /// </summary>
        private StringBuilder bufferHTML = null;
        /// <summary>
        /// The HEAD and STYLE text built by the constructor, written first by Export.
        /// </summary>
        private StringBuilder html;

        private MATCH.ReportBuilder.Win.ReportViewer grid;

        /// <summary>
        /// True when the registry preference holds "KP"; Export then writes only the report caption
        /// as page header, with no logo or page header text.
        /// </summary>
        bool galvetroPortalStyle;
        #region "Constructor"

        /// <summary>
        /// For example, "C:\out\rep.htm" gives the folder "C:\out\rep_files\".
        /// </summary>
        public ToHTML(string FilePath, MATCH.ReportBuilder.Win.ReportViewer DataGrid)
        {
            this.html = new StringBuilder();
            this.folderPath = Path.Combine(Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath) + "_files") + Path.DirectorySeparatorChar;
            this.filePath = FilePath;
            this.grid = DataGrid;

            // A missing preference returns the empty default, which leaves the flag false.
            string printLayoutStyle = grid.Application.Registry.GetValue("Preferences\\export@CustomMode", string.Empty);
            galvetroPortalStyle = printLayoutStyle == "KP";

            // Created up front so that the logo copy in Export has a target.
            if (!Directory.Exists(this.folderPath))
            {
                Directory.CreateDirectory(this.folderPath);
            }

            html.Append(string.Format("<HTML>\r\n<HEAD><TITLE>{0}</TITLE></HEAD>\r\n<STYLE>\r\n", this.grid.Text));

            // Extra CSS for even and odd data cells. The four branches cover every combination of
            // the grid's row divider and the first display column's divider, and each pairs a
            // border rule for table class T1 with the borders the cells add themselves.
            string columnDivider = "";
            if (this.grid.RowDivider.Style != LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style != LineStyleEnum.None)
            {
                html.Append("\t .T1 {border-bottom: 1px solid darkgray; border-right: 1px solid darkgray; }\r\n");
                columnDivider = "border-left: 1px solid darkgray; border-top:1px solid darkgray;";
            }
            else if (this.grid.RowDivider.Style != LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style == LineStyleEnum.None)
            {
                html.Append("\t .T1 { border-right: 1px solid darkgray;border-bottom: 1px solid darkgray; border-left: 1px solid darkgary;}\r\n");
                columnDivider = "border-top:1px solid darkgray;";
            }
            else if (this.grid.RowDivider.Style == LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style != LineStyleEnum.None)
            {
                html.Append("\t .T1 { border-top: 1px solid darkgray;border-right:  border-bottom: 1px solid darkgray}\r\n");
                columnDivider = "border-left: 1px solid darkgary;";
            }
            else if (this.grid.RowDivider.Style == LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style == LineStyleEnum.None)
            {
                html.Append("\t .T1 {border-right: 1px solid darkgray; border-bottom: 1px solid darkgray; border-left:1px solid darkgray}\r\n");
            }

            // Class rpf styles the page footer div written at the end of Export.
            if (this.grid.PrintInfo.PageFooterStyle != null)
            {
                html.Append("\t " + ToHTMLStyle("rpf", this.grid.PrintInfo.PageFooterStyle));
            }

            // grText styles the group label cell; it takes the first grouped column's group header
            // style, copied and forced to left alignment.
            if (this.grid.GroupedColumns.Count > 0)
            {
                C1.Win.C1TrueDBGrid.Style groupTextStyle = cloneStyle(this.grid.Splits[0].DisplayColumns[this.grid.GroupedColumns[0]].GroupHeaderStyle);
                groupTextStyle.HorizontalAlignment = AlignHorzEnum.Left;

                if (this.grid.RowDivider.Style == LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style == LineStyleEnum.None)
                {
                    html.Append("\t" + ToHTMLStyle("grText", groupTextStyle, "text-indent:" + GROUP_TEXT_INDENT.ToString() + "px; border-left:1px solid darkgray; border-top:0;border-right:0;border-bottom:0;") + "\r\n");
                }
                else
                {
                    html.Append("\t" + ToHTMLStyle("grText", groupTextStyle, "text-indent:" + GROUP_TEXT_INDENT.ToString() + "px; border-left:1px solid darkgray; border-top:1px solid darkgary;border-right:0;border-bottom:0;") + "\r\n");
                }

            }

            // For column i this emits classes ec{i}, oc{i}, hc{i}, fc{i} and, when grouping,
            // grc{i}; for example, column 2 gets ec2 and oc2 for even and odd data cells. Colours
            // and fonts come from the grid-wide row styles and the first column's heading and
            // footer styles, while alignment comes from column i.
            for (int i = 0; i < this.grid.Splits[0].DisplayColumns.Count; i++)
            {
                C1.Win.C1TrueDBGrid.Style evenRow, oddRow, header, footer, prgHeader;

                // Copies of the grid's styles, so that setting each column's alignment here leaves
                // the grid itself unchanged.
                evenRow = cloneStyle(this.grid.EvenRowStyle);
                oddRow = cloneStyle(this.grid.OddRowStyle);
                header = cloneStyle(this.grid.Splits[0].DisplayColumns[0].HeadingStyle);
                footer = cloneStyle(this.grid.Splits[0].DisplayColumns[0].FooterStyle);
                // Taken uncopied; nothing below changes it.
                prgHeader = this.grid.PrintInfo.PageHeaderStyle;


                evenRow.HorizontalAlignment = this.grid.Splits[0].DisplayColumns[i].Style.HorizontalAlignment;
                oddRow.HorizontalAlignment = this.grid.Splits[0].DisplayColumns[i].Style.HorizontalAlignment;
                header.HorizontalAlignment = this.grid.Splits[0].DisplayColumns[i].HeadingStyle.HorizontalAlignment;
                footer.HorizontalAlignment = this.grid.Splits[0].DisplayColumns[i].Style.HorizontalAlignment;


                html.Append("\t" + ToHTMLStyle("ec" + i.ToString(), evenRow, columnDivider) + "\r\n");
                html.Append("\t" + ToHTMLStyle("oc" + i.ToString(), oddRow, columnDivider) + "\r\n");

                // Without either divider the header cells also draw their bottom border; the width
                // in pixels is the display column's width.
                if (this.grid.RowDivider.Style == LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style == LineStyleEnum.None)
                {
                    html.Append("\t" + ToHTMLStyle("hc" + i.ToString(), header, string.Format("border-left: 1px solid darkgray; border-top:1px solid darkgray;border-bottom:1px solid darkgray;width:{0}px", this.grid.Splits[0].DisplayColumns[i].Width)) + "\r\n");
                }
                else
                {
                    html.Append("\t" + ToHTMLStyle("hc" + i.ToString(), header, string.Format("border-left: 1px solid darkgray; border-top:1px solid darkgray;width:{0}px", this.grid.Splits[0].DisplayColumns[i].Width)) + "\r\n");
                }

                html.Append("\t" + ToHTMLStyle("fc" + i.ToString(), footer, "border-left: 1px solid darkgray; border-top:1px solid darkgray;") + "\r\n");

                // The rh rule for the page header is appended on every pass, so it repeats once
                // per column with the same content.
                html.Append("\t" + ToHTMLStyle("rh", prgHeader) + "\r\n");

                if (this.grid.GroupedColumns.Count > 0)
                {
                    C1.Win.C1TrueDBGrid.Style groupText;
                    groupText = cloneStyle(this.grid.Splits[0].DisplayColumns[this.grid.GroupedColumns[0]].GroupHeaderStyle);
                    groupText.HorizontalAlignment = this.grid.Splits[0].DisplayColumns[i].Style.HorizontalAlignment;

                    if (this.grid.RowDivider.Style == LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style == LineStyleEnum.None)
                    {
                        html.Append("\t" + ToHTMLStyle("grc" + i.ToString(), groupText, "border-left:0; border-top:0;border-right:0;border-bottom:0;") + "\r\n");
                    }
                    else
                    {
                        html.Append("\t" + ToHTMLStyle("grc" + i.ToString(), groupText, "border-left:0; border-top:1px solid darkgray;border-right:0;border-bottom:0;") + "\r\n");
                    }
                }
            }

            html.Append("</STYLE>\r\n<BODY>");
        }

        /// <summary>
        /// Builds a new Style with the listed appearance properties taken from style, so changing
        /// the copy's alignment leaves the grid's style as it is. Properties not listed keep the
        /// new Style's defaults.
        /// </summary>
        private C1.Win.C1TrueDBGrid.Style cloneStyle(C1.Win.C1TrueDBGrid.Style style)
        {
            C1.Win.C1TrueDBGrid.Style returnStyle = new C1.Win.C1TrueDBGrid.Style();
            returnStyle.Alpha = style.Alpha;
            returnStyle.BackColor = style.BackColor;
            returnStyle.BackColor2 = style.BackColor2;
            returnStyle.BackgroundImage = style.BackgroundImage;
            returnStyle.BackgroundPictureDrawMode = style.BackgroundPictureDrawMode;
            returnStyle.Font = style.Font;
            returnStyle.ForeColor = style.ForeColor;
            returnStyle.ForegroundImage = style.ForegroundImage;
            returnStyle.ForeGroundPicturePosition = style.ForeGroundPicturePosition;
            returnStyle.GammaCorrection = style.GammaCorrection;
            returnStyle.GradientMode = style.GradientMode;
            returnStyle.HorizontalAlignment = style.HorizontalAlignment;
            returnStyle.Locked = style.Locked;
            returnStyle.Padding = style.Padding;
            returnStyle.Trimming = style.Trimming;
            returnStyle.VerticalAlignment = style.VerticalAlignment;
            returnStyle.WrapText = style.WrapText;
            return returnStyle;
        }

        #endregion

        #region "Public methods and properties"

        /// <summary>
        /// Must follow the constructor, whose style text it writes first. The output is an outer
        /// two-column table holding the page header rows and, in one cell spanning both columns, an
        /// inner table T1 with caption, data and footer rows; the page footer follows in a div.
        /// </summary>
        public void Export()
        {
            int exportRowIndex = 0;
            string cellValue;
            // Opens with append set to false, so an existing file is overwritten.
            TextWriter TW = new StreamWriter(this.filePath, false);

            TW.Write(this.html.ToString());
            bufferHTML = new StringBuilder();
            bufferHTML.Append("<TABLE CELLSPACING=0 CELLPADDING=0 WIDTH=\"100%\">");

            if (galvetroPortalStyle)
            {
                // Portal style writes one header row with the report's caption centred across both
                // outer columns.
                bufferHTML.Append(string.Format("<TR><TD CLASS=\"rh\" COLSPAN=\"2\" ALIGN=\"center\" style=\"text-align:center\">{0}</TD></TR>\r\n", grid.ReportSource.Caption));
            }
            else
            {
                string imagePath = this.grid.LogoPath;
                // Kept as the image name when the logo path is empty or the file is missing;
                // otherwise the logo is copied into the folder under its own name, replacing any
                // file already there.
                string newImageFile = "logo.jpeg";

                if (!String.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
                {
                    newImageFile = Path.GetFileName(imagePath);
                    File.Copy(imagePath, Path.Combine(folderPath, newImageFile), true);
                }

                // Relative to the HTML file, e.g. rep_files\logo.png beside C:\out\rep.htm.
                string imageRelativePath = new DirectoryInfo(this.folderPath).Name + "\\" + newImageFile;

                // Forcing NoPicture when there is no image changes the grid's own print style. It
                // also ensures that the branch which reads ForegroundImage.Width only runs when an
                // image is present.
                if (grid.PrintInfo.PageHeaderStyle.ForegroundImage == null)
                {
                    grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition = ForeGroundPicturePositionEnum.NoPicture;
                }

                // Each picture position gets its own row layout. Top, Bottom and LeftTop remove
                // the grid text from the page header, trim line breaks at its ends and show the
                // grid text in a separate row. The other positions show the page header as is,
                // with each CR LF turned into <BR>. A position not listed writes no header rows.
                if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.Top)
                {

                    bufferHTML.Append(string.Format("<TR><TD CLASS=\"rh\" COLSPAN=2 ALIGN=\"left\">{0}</TD></TR>\r\n<TR><TD ALIGN=\"left\" COLSPAN=2><IMG SRC=\"{1}\"></TD></TR>\r\n<TR><TD class=\"rh\" colspan=2 ALIGN=\"left\">{2}</TD></TR>\r\n", grid.PrintInfo.PageHeader.Replace(this.grid.Text, "").Trim(new char[] { '\r', '\n' }).Replace("\r\n", "<BR>"), imageRelativePath, this.grid.Text));
                }
                else if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.LeftBottom)
                {
                    bufferHTML.Append(string.Format("<TR><TD class=\"rh\">{0}</TD><TD ALIGN=\"RIGHT\"><IMG SRC=\"{1}\"></TD></TR>", grid.PrintInfo.PageHeader.Replace("\r\n", "<BR>"), imageRelativePath));
                }
                else if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.Bottom || grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.LeftTop)
                {
                    bufferHTML.Append(string.Format("<TR><TD ALIGN=\"RIGHT\" VALIGN=\"TOP\" WIDTH=\"{0}px\"><IMG SRC=\"{1}\"></TD><TD CLASS=\"rh\" WIDTH=\"100%\">{2}</TD></TR><TR><TD CLASS=\"rh\" COLSPAN=2><BR>{3}</TD></TR>", grid.PrintInfo.PageHeaderStyle.ForegroundImage.Width, imageRelativePath, grid.PrintInfo.PageHeader.Replace(this.grid.Text, "").Trim(new char[] { '\r', '\n' }).Replace("\r\n", "<BR>"), this.grid.Text));
                }
                else if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.Center)
                {
                    bufferHTML.Append(string.Format("<TR><TD ALIGN=\"LEFT\" WIDTH=\"100%\" COLSPAN=2><IMG SRC=\"{0}\"></TD></TR><TR><TD CLASS=\"rh\" COLSPAN=2>{1}</TD></TR>", imageRelativePath, grid.PrintInfo.PageHeader.Replace("\r\n", "<BR>")));
                }
                else if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.RightBottom)
                {
                    bufferHTML.Append(string.Format("<TR><TD CLASS=\"rh\">{0}</TD><TD ALIGN=\"RIGHT\" WIDTH=\"100%\"><IMG SRC=\"{1}\"></TD></TR>", grid.PrintInfo.PageHeader.Replace("\r\n", "<BR>"), imageRelativePath));
                }
                else if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.NoPicture)
                {
                    bufferHTML.Append(string.Format("<TR><TD CLASS=\"rh\" COLSPAN=2>{0}</TD></TR>", grid.PrintInfo.PageHeader.Replace("\r\n", "<BR>")));
                }
                else if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.RightTop)
                {
                    bufferHTML.Append(string.Format("<TR><TD ALIGN=\"left\" COLSPAN=2><IMG SRC=\"{0}\"></TD></TR>\r\n<TR><TD CLASS=\"rh\" COLSPAN=2 ALIGN=\"left\">{1}</TD></TR>", imageRelativePath, grid.PrintInfo.PageHeader.Replace("\r\n", "<BR>")));
                }
            }

            // Opens the cell that spans both outer columns and holds the inner table; the header
            // so far is written and the buffer emptied.
            bufferHTML.Append("<TR><TD COLSPAN=2>");
            TW.Write(bufferHTML.ToString());
            bufferHTML.Remove(0, bufferHTML.Length);
            bufferHTML.Append("<TABLE class=\"T1\" cellspacing=0 cellpadding=1><TR>");

            // Write the column captions
            for (int i = 0; i < this.grid.Splits[0].DisplayColumns.Count; i++)
            {
                // With neither divider, T1 already draws a left border, so the first caption cell
                // drops its own.
                if ((this.grid.RowDivider.Style == LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style == LineStyleEnum.None) && i == 0)
                {
                    bufferHTML.Append(String.Format("<TD class=\"hc{0}\" style=\"border-left:0px\">{1}</TD>", i, WebUtility.HtmlEncode(this.grid.Splits[0].DisplayColumns[i].DataColumn.Caption)));
                }
                else
                {
                    bufferHTML.Append(String.Format("<TD class=\"hc{0}\">{1}</TD>", i, WebUtility.HtmlEncode(this.grid.Splits[0].DisplayColumns[i].DataColumn.Caption)));
                }
            }

            bufferHTML.Append("</TR>\r\n");
            TW.Write(bufferHTML.ToString());


            //Write the rows

            foreach (C1.Win.C1TrueDBGrid.BaseGrid.ViewRow row in this.grid.Splits[0].Rows)
            {
                bufferHTML.Remove(0, bufferHTML.Length);

                // Whether it is a group
                if (row.RowType == RowTypeEnum.FirstGroupHeader || row.RowType == RowTypeEnum.GroupHeader)
                {
                    // The row's opening tag goes straight to the file, ahead of the buffered
                    // cells.
                    TW.Write("<TR>");

                    GroupRow groupRow = (GroupRow)row;
                    string groupAggregate = String.Empty;

                    // A group aggregate row
                    groupAggregate = string.Format(grid.GroupedColumns[groupRow.Level].GroupInfo.HeaderText, WebUtility.HtmlEncode(groupRow.GroupedText), WebUtility.HtmlEncode(grid.GroupedColumns[groupRow.Level].Caption));
                    bufferHTML.Remove(0, bufferHTML.Length);

                    int counter = 0;
                    string currentColor = String.Empty;
                    // Lays out one row that spans all display columns. The label covers the
                    // columns before the first aggregate column, each aggregate column gets its
                    // own value cell, and blank cells fill the gaps; counter holds the last column
                    // already placed. With five columns and aggregates in columns 2 and 4: at 2
                    // the label gets colspan 2 and the value cell follows, and at 4 a blank cell
                    // spans column 3 before the value, giving 2+1+1+1 = 5. Without aggregates, the
                    // label spans all five columns at the last index.
                    for (int index = 0; index < grid.Splits[0].DisplayColumns.Count; index++)
                    {

                        if ((groupAggregate != string.Empty && grid.Splits[0].DisplayColumns[index].DataColumn.Aggregate != AggregateEnum.None) || (groupAggregate != string.Empty && (index == grid.Splits[0].DisplayColumns.Count - 1)))
                        {
                            if (groupAggregate != string.Empty && (index == grid.Splits[0].DisplayColumns.Count - 1))
                            {
                                // At the last column the label spans every column up to and
                                // including it.
                                bufferHTML.Append(string.Format("<TD colspan=\"{0}\" class=\"grText\" style=\"text-indent:{1}\">{2}</TD>", index + 1, (groupRow.Level + 1) * GROUP_TEXT_INDENT, groupAggregate));
                            }
                            else
                            {
                                bufferHTML.Append(string.Format("<TD colspan=\"{0}\" class=\"grText\" style=\"text-indent:{1}\">{2}</TD>", index, (groupRow.Level + 1) * GROUP_TEXT_INDENT, groupAggregate));
                            }
                            groupAggregate = string.Empty;
                            if (grid.Splits[0].DisplayColumns[index].DataColumn.Aggregate != AggregateEnum.None)
                            {
                                bufferHTML.Append(string.Format("<TD class=\"grc{0}\">{1}</TD>", index, getAggregateValue(grid.Splits[0].DisplayColumns[index], groupRow.StartIndex, groupRow.EndIndex)));
                            }
                            counter = index;
                        }
                        else if (grid.Splits[0].DisplayColumns[index].DataColumn.Aggregate != AggregateEnum.None)
                        {
                            //for dummy td
                            if (index - counter > 1)
                            {
                                // The gap cell spans the columns between the last placed column
                                // and this one, and borrows this column's grc class.
                                bufferHTML.Append(string.Format("<TD colspan=\"{0}\" class=\"grc{1}\">&nbsp;</TD>", (index - counter) - 1, index));
                            }
                            bufferHTML.Append(string.Format("<TD class=\"grc{0}\">{1}</TD>", index, getAggregateValue(grid.Splits[0].DisplayColumns[index], groupRow.StartIndex, groupRow.EndIndex)));
                            counter = index;
                        }
                        else if (index == grid.Splits[0].DisplayColumns.Count - 1)
                        {
                            // A trailing blank cell covers the columns after the last one placed;
                            // with counter 2 at index 4 it spans 2.
                            bufferHTML.Append(string.Format("<TD colspan=\"{0}\" class=\"grc{1}\">&nbsp;</TD>", index - counter, index));
                        }

                    }


                    bufferHTML.Append("</TR>\r\n");

                }
                else if (row.RowType == RowTypeEnum.DataRow && Utility.bExpand)
                {
                    bufferHTML.Remove(0, bufferHTML.Length);
                    bufferHTML.Append("<TR>");

                    for (int index = 0; index < grid.Splits[0].DisplayColumns.Count; index++)
                    {
                        cellValue = grid.Splits[0].DisplayColumns[index].DataColumn.CellText(exportRowIndex);
                        // Spaces become &nbsp; after encoding so that runs of spaces survive.
                        // Empty cells get &nbsp; so that their borders still draw.
                        cellValue = cellValue == "" ? "&nbsp;" : WebUtility.HtmlEncode(cellValue).Replace(" ", "&nbsp;");

                        // For example, the fourth cell of the second data row gets class oc3.
                        bufferHTML.Append(String.Format("<TD class=\"{0}c{1}\" nowrap=\"false\">{2}</TD>", (exportRowIndex % 2 == 0 ? "e" : "o"), index, cellValue));
                    }

                    bufferHTML.Append("</TR>\r\n");
                    exportRowIndex++;
                }

                TW.Write(bufferHTML.ToString());
            }

            bufferHTML.Remove(0, bufferHTML.Length);
            bufferHTML.Append("<TR>");

            // Write column footers
            {
                {
                    string cellValueFooter;

                    for (int index = 0; index < grid.Splits[0].DisplayColumns.Count; index++)
                    {
                        // Empty footers become &nbsp; so the cell still draws; other text is
                        // encoded, without the space-to-&nbsp; step used for data cells.
                        cellValueFooter = grid.Splits[0].DisplayColumns[index].DataColumn.FooterText;
                        cellValueFooter = cellValueFooter == "" ? "&nbsp;" : WebUtility.HtmlEncode(cellValueFooter);

                        // Same first-cell rule as the captions: with neither divider, the left
                        // border comes from T1.
                        if ((this.grid.RowDivider.Style == LineStyleEnum.None && this.grid.Splits[0].DisplayColumns[0].ColumnDivider.Style == LineStyleEnum.None) && index == 0)
                        {
                            bufferHTML.Append(String.Format("<TD class=\"fc{0}\" style=\"border-left:0px\">{1}</TD>", index, cellValueFooter));
                        }
                        else
                        {
                            bufferHTML.Append(String.Format("<TD class=\"fc{0}\">{1}</TD>", index, cellValueFooter));
                        }
                    }

                    // Closes the inner table, its spanning cell and row, and the outer table.
                    bufferHTML.Append("</TR>\r\n</TABLE></TD></TR></TABLE>");

                    bufferHTML.Append("<div class='rpf'>");
                    bufferHTML.Append(grid.PrintInfo.PageFooter.Replace("\r\n", "<BR/>"));
                    bufferHTML.Append("</div>");

                    bufferHTML.Append("</BODY></HTML>");

                    TW.Write(bufferHTML.ToString());
                    TW.Flush();
                    TW.Close();
                    TW.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps the grid's horizontal alignment to a CSS text-align value: Center and Right map
        /// directly, and every other value gives left.
        /// </summary>
        private string getHTMLAlign(AlignHorzEnum alignHorzEnum)
        {
            if (alignHorzEnum == AlignHorzEnum.Center)
            {
                return "center";
            }
            else if (alignHorzEnum == AlignHorzEnum.Right)
            {
                return "right";
            }
            else
            {
                return "left";
            }
        }

        /// <summary>
        /// Computes a group subtotal over the grid rows from startIndex to endIndex, inclusive. For
        /// example, rows 4 to 7 give a Count of 4. Empty values are left out, as the Excel export
        /// does; the average still divides by every row.
        /// </summary>
        private object getAggregateValue(C1.Win.C1TrueDBGrid.C1DisplayColumn dc, int startIndex, int endIndex)
        {
            //Count
            if (dc.DataColumn.Aggregate == AggregateEnum.Count)
            {
                // Counts every row in the range, empty or not.
                return endIndex - startIndex + 1;
            }
            //Sum
            else if (dc.DataColumn.Aggregate == AggregateEnum.Sum)
            {
                double sum = 0.0;
                for (int i = startIndex; i <= endIndex; i++)
                {
                    if (dc.DataColumn.CellValue(i) != DBNull.Value)
                        sum += Convert.ToDouble(dc.DataColumn.CellValue(i));
                }
                // Formatted with the column's NumberFormat, unlike Count, which is returned as a
                // number.
                return sum.ToString(dc.DataColumn.NumberFormat);
            }
            //Avg
            else if (dc.DataColumn.Aggregate == AggregateEnum.Avg)
            {
                double sum = 0.0;
                // A range without rows gives an average of 0.
                if (endIndex < startIndex)
                {
                    return sum.ToString(dc.DataColumn.NumberFormat);
                }
                for (int i = startIndex; i <= endIndex; i++)
                {
                    if (dc.DataColumn.CellValue(i) != DBNull.Value)
                        sum += Convert.ToDouble(dc.DataColumn.CellValue(i));
                }
                // For example, values 10, empty and 20 in three rows give 30 / 3 = 10.
                return (sum / (endIndex - startIndex + 1)).ToString(dc.DataColumn.NumberFormat);
            }
            //Max
            else if (dc.DataColumn.Aggregate == AggregateEnum.Max)
            {
                // Stays null until a non-empty value is seen, so a range of empty cells gives an
                // empty string rather than 0.
                double? max = null;
                for (int i = startIndex; i <= endIndex; i++)
                {
                    if (dc.DataColumn.CellValue(i) == DBNull.Value)
                        continue;
                    double val = Convert.ToDouble(dc.DataColumn.CellValue(i));
                    if (max == null || max < val)
                    {
                        max = val;
                    }
                }
                return max == null ? "" : max.Value.ToString(dc.DataColumn.NumberFormat);
            }
            //Min
            else if (dc.DataColumn.Aggregate == AggregateEnum.Min)
            {
                // Here max holds the smallest value seen so far; it stays null when every cell is
                // empty.
                double? max = null;
                for (int i = startIndex; i <= endIndex; i++)
                {
                    if (dc.DataColumn.CellValue(i) == DBNull.Value)
                        continue;
                    double val = Convert.ToDouble(dc.DataColumn.CellValue(i));
                    if (max == null || max > val)
                    {
                        max = val;
                    }
                }
                return max == null ? "" : max.Value.ToString(dc.DataColumn.NumberFormat);
            }
            else
            {
                // Any other aggregate gives an empty cell.
                return "";
            }
        }

        /// <summary>
        /// Same as the three-argument form with no extra CSS.
        /// </summary>
        private string ToHTMLStyle(string StyleClass, C1.Win.C1TrueDBGrid.Style s)
        {
            return ToHTMLStyle(StyleClass, s, "");
        }

        /// <summary>
        /// Builds one CSS rule, e.g. ".hc0 { font-family:Arial; font-size:9pt; font-weight:bold;
        /// color:#000000; background-color:#FFFFFF; text-align: left; ... }". The braces are passed
        /// as arguments, so the format string needs no escaped braces. Only a font that is exactly
        /// Bold or exactly Italic adds a rule; bold italic or underline adds nothing.
        /// </summary>
        private string ToHTMLStyle(string StyleClass, C1.Win.C1TrueDBGrid.Style s, string CSS)
        {
            string fontStyle = "";
            if (s.Font.Style == System.Drawing.FontStyle.Bold)
            {
                fontStyle = "font-weight:bold; ";
            }
            else if (s.Font.Style == System.Drawing.FontStyle.Italic)
            {
                fontStyle = "font-style: italic; ";
            }

            return String.Format(".{0} {1} font-family:{2}; font-size:{3}pt; {4}color:{5}; background-color:{6}; text-align: {7}; {8} {9}",
                    StyleClass, "{", s.Font.FontFamily.Name, s.Font.SizeInPoints, fontStyle, ToHTMLColor(s.ForeColor),
                    ToHTMLColor(s.BackColor), getHTMLAlign(s.HorizontalAlignment), CSS, "}");
        }

        /// <summary>
        /// Writes R, G and B as two hex digits each, padding a single digit with 0; for example,
        /// R=10, G=255, B=0 gives #0AFF00. Alpha is ignored.
        /// </summary>
        private string ToHTMLColor(System.Drawing.Color c)
        {
            String tmpR = String.Format("{0:X}", c.R);
            tmpR = tmpR.Length == 1 ? "0" + tmpR : tmpR;

            String tmpG = String.Format("{0:X}", c.G);
            tmpG = tmpG.Length == 1 ? "0" + tmpG : tmpG;

            String tmpB = String.Format("{0:X}", c.B);
            tmpB = tmpB.Length == 1 ? "0" + tmpB : tmpB;

            return "#" + tmpR + tmpG + tmpB;
        }

        #endregion
    }
}
