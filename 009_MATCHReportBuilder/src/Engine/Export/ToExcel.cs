/*
 * Writes the rows of a report viewer grid into an Excel workbook and saves it to a file path. The
 * constructor reads margins, header and footer switches and aggregate placement from the report
 * source's export options, reads one registry preference, and creates the workbook with its group
 * row styles through XLBookInit. Export then fills a single sheet: in group-by view it writes a
 * page header, column headings, group rows with aggregates, data rows with vertical merging of
 * repeated values, group footer rows, a column footer row and the page footer; in form view it
 * writes a caption and value pair per column for each record. ToXLStyle, ToXLAlign and
 * getAggregateValue are helpers Export calls for styles, alignment and per-group totals.
 */
using System;
using System.Collections.Generic;
using C1.C1Excel;
using C1.Win.C1TrueDBGrid;
using System.Drawing;
using System.Windows.Forms;
using MATCH.ReportBuilder.Win;

namespace MATCH.ReportBuilder.Engine.Export
{
    /// <summary>
    /// One instance exports one grid to one file; the fields hold the starting cell, the per-column
    /// styles and the merge counters that the phases of Export share.
    /// </summary>
    internal class ToExcel
    {
        internal const int DefaultInitCol = 1;
        internal const int DefaultInitRow = 1;
        internal const int DefaultAggregatePosition = 2;
        internal const bool DefaultReportFooter = true;
        internal const bool DefaultReportHeader = true;
        internal const bool DefaultShowGroupedRowHeader = true;
        internal const bool DefaultShowOptionForm = true;

        private ReportViewer grid;
        private string filePath;
        /// <summary>
        /// Sheet column index where every exported row starts; row and column cursors are reset to
        /// it, and style and merge arrays are indexed by col - initCol.
        /// </summary>
        private int initCol;
        /// <summary>
        /// Sheet row index where writing starts; the floating header picture's vertical offset is
        /// also initRow times the default row height.
        /// </summary>
        private int initRow;
        /// <summary>
        /// Number of exported columns: in group-by view the display columns that are not grouped,
        /// in form view 2. It sizes the style and merge arrays and the width of merged title, group
        /// and footer rows.
        /// </summary>
        private int totalColumns;
        private ShowAggregateValueInEnum showAggregateValueIn;
        /// <summary>
        /// One style per exported column, built while the headings are written and reused for every
        /// data row in that column; even and odd follow the data row index, not the sheet row.
        /// </summary>
        private XLStyle[] xlEvenRowStyle;
        private XLStyle[] xlOddRowStyle;
        private XLStyle xlGroupedFooterRowStyle;
        private XLStyle xlGroupedHeaderRowStyle;
        private ExcelExportCellBorder border;
        private bool showReportHeader;
        private bool showReportFooter;
        private bool showGroupedRowHeader;
        /// <summary>
        /// For each exported column, how many data rows in a row so far have had the same text as
        /// the row above; when the run ends it becomes a vertical merged range of run + 1 rows.
        /// </summary>
        private int[] mergeCellInfo;
        /// <summary>
        /// True only when the registry preference read in the constructor matches the tested value;
        /// it replaces the page header with one centred caption row and drops the black borders on
        /// headings and the column footer row.
        /// </summary>
        private bool galvetroPortalStyle; 
        private C1XLBook xlsBook;

        private Application app
        {
            get
            {
                return grid.Application;
            }
        }
        /// <summary>
        /// Snapshot of a group header kept until the data row with index AfterRowIndex has been
        /// written, so a footer row with that group's aggregates can follow the group's last data
        /// row.
        /// </summary>
        private struct HeaderGroupRow
        {
            public int AfterRowIndex;
            public int Level;
            /// <summary>
            /// Aggregate per exported column, keyed by column caption; columns with the same
            /// caption share one entry.
            /// </summary>
            public Dictionary<string, object> ColAggregateText;
        }

        /// <summary>
        /// Groups whose footer row has not been written yet; cleared at the start of every Export.
        /// </summary>
        private List<HeaderGroupRow> groupedRows = new List<HeaderGroupRow>();

        /// <summary>
        /// Copies the export options into fields before building the book, because XLBookInit and
        /// Export read only the fields and the grid.
        /// </summary>
        public ToExcel(string FilePath, ReportViewer Viewer)
        {
            filePath = FilePath;
            grid = Viewer;
            initCol = Viewer.ReportSource.XLSExportOption.ColumnMargin;
            initRow = Viewer.ReportSource.XLSExportOption.RowMargin;
            showReportHeader = Viewer.ReportSource.XLSExportOption.ShowHeader;
            showReportFooter = Viewer.ReportSource.XLSExportOption.ShowFooter;
            showGroupedRowHeader = Viewer.ReportSource.XLSExportOption.ShowGroupedRowHeader;
            showAggregateValueIn = Viewer.ReportSource.XLSExportOption.ShowAggregateValueIn;
            // With NoBorder, the border branches in the data row loop add no lines; only the other
            // enum values turn them on.
            border = ExcelExportCellBorder.NoBorder;
            totalColumns = 0;
            XLBookInit();

            // The preference is missing or empty unless set, so the plain layout is used by
            // default.
            string customMode = grid.Application.Registry.GetValue("Preferences\\export@CustomMode", string.Empty);

            if (customMode == "KP")
                galvetroPortalStyle = true;
            else
                galvetroPortalStyle = false;
        }

        /// <summary>
        /// Creates a fresh empty workbook and the two group row styles. With grouping, both styles
        /// come from the first grouped column's group header style through two separate ToXLStyle
        /// calls; without grouping, both fields point to one shared XLStyle object.
        /// </summary>
        private void XLBookInit()
        {
            xlsBook = new C1XLBook();
            xlsBook.Clear();
            xlsBook.Sheets.Clear();

            if (grid.GroupedColumns.Count > 0)
            {
                xlGroupedFooterRowStyle = ToXLStyle(grid.Splits[0].DisplayColumns[grid.GroupedColumns[0]].GroupHeaderStyle, xlsBook);
                xlGroupedHeaderRowStyle = ToXLStyle(grid.Splits[0].DisplayColumns[grid.GroupedColumns[0]].GroupHeaderStyle, xlsBook);
            }
            else
            {
                xlGroupedFooterRowStyle = new XLStyle(xlsBook);
                xlGroupedHeaderRowStyle = xlGroupedFooterRowStyle;
            }
        }
        /// <summary>
        /// Lays out the whole sheet by moving a row and column cursor and saves the workbook at the
        /// end; it assumes the constructor has built xlsBook.
        /// </summary>
        public void Export()
        {
            // i counts data rows written so far and is the index passed to CellValue and CellText;
            // group rows don't advance it.
            int col = initCol, row = initRow, i = 0;
            XLSheet sheet;
            bool isFirstRow = true;
            groupedRows.Clear();
            // Sheet name comes from the viewer's control text, cut to 31 characters when longer
            // than 30, with *, [, ], /, \ and ? replaced by underscores; an empty text gives
            // Sheet1.
            string sheetName = ((Control)grid).Text;
            if (!string.IsNullOrEmpty(sheetName))
            {
                if (sheetName.Length > 30)
                    sheetName = sheetName.Substring(0, 31);
                sheetName = sheetName.Replace('*', '_');
                sheetName = sheetName.Replace('[', '_');
                sheetName = sheetName.Replace(']', '_');
                sheetName = sheetName.Replace('/', '_');
                sheetName = sheetName.Replace('\\', '_');
                sheetName = sheetName.Replace('?', '_');
            }
            else
                sheetName = "Sheet1";
            sheet = xlsBook.Sheets.Add(sheetName);

            // Group-by view: grouped columns are left out of the sheet and appear only in group
            // row text.
            if (grid.DataView == DataViewEnum.GroupBy)
            {
                // Example: 8 display columns with 2 grouped gives 6 exported columns; when the
                // difference isn't positive, the reversed difference is used, so 3 display and 3
                // grouped gives 0.
                if (grid.Splits[0].DisplayColumns.Count - grid.GroupedColumns.Count > 0)
                {
                    xlEvenRowStyle = new XLStyle[grid.Splits[0].DisplayColumns.Count - grid.GroupedColumns.Count];
                    xlOddRowStyle = new XLStyle[grid.Splits[0].DisplayColumns.Count - grid.GroupedColumns.Count];
                    totalColumns = grid.Splits[0].DisplayColumns.Count - grid.GroupedColumns.Count;
                }
                else
                {
                    xlEvenRowStyle = new XLStyle[grid.GroupedColumns.Count - grid.Splits[0].DisplayColumns.Count];
                    xlOddRowStyle = new XLStyle[grid.GroupedColumns.Count - grid.Splits[0].DisplayColumns.Count];
                    totalColumns = grid.GroupedColumns.Count - grid.Splits[0].DisplayColumns.Count;
                }
                // Starts every column's run counter at zero.
                mergeCellInfo = new int[totalColumns];


                // pasang header title
                if (galvetroPortalStyle)
                {
                    // Title is the report caption, centred and merged across all exported columns
                    // in one row.
                    sheet[row, col].Value = grid.ReportSource.Caption;
                    sheet[row, col].Style = ToXLStyle(grid.PrintInfo.PageHeaderStyle, xlsBook);
                    sheet[row, col].Style.AlignHorz = XLAlignHorzEnum.Center;
                    sheet.MergedCells.Add(row, col, 1, totalColumns);
                    row++;
                }
                else
                {

                    // Without an image the position is forced to TextOnly on the grid's own print
                    // style, so the image branches below are skipped and no spacing rows are
                    // added.
                    if (grid.PrintInfo.PageHeaderStyle.ForegroundImage == null)
                        grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition = ForeGroundPicturePositionEnum.TextOnly;
                    if (showReportHeader)
                    {
                        // Image left of the text: the image goes in the first column, that column
                        // takes the image width, and the header lines go one column to the right;
                        // col is moved back afterwards so the headings start at initCol.
                        if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.LeftOfText ||
                            grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.Near)
                        {
                            sheet[row, col].Value = grid.PrintInfo.PageHeaderStyle.ForegroundImage;
                            sheet.Columns[col].Width = C1XLBook.PixelsToTwips(grid.PrintInfo.PageHeaderStyle.ForegroundImage.Width);
                            col++;
                            // Header lines are split on '\n' and trimmed, so "Title\r\nSub" gives
                            // two rows, "Title" and "Sub".
                            string[] Header = grid.PrintInfo.PageHeader.Split('\n');
                            foreach (string s in Header)
                            {
                                sheet[row, col].Value = s.Trim();
                                sheet[row, col].Style = ToXLStyle(grid.PrintInfo.PageHeaderStyle, xlsBook);
                                row++;
                            }
                            col--;
                        }
                        // jika gambar dipelih di bagian atas tengah header, maka
                        if (showReportHeader)
                        {
                            // Image above the text: the image row is made as tall as the picture
                            // before the text lines are written.
                            if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.TopOfText)
                            {
                                sheet[row, col].Value = grid.PrintInfo.PageHeaderStyle.ForegroundImage;
                                sheet.Rows[row].Height = C1XLBook.PixelsToTwips(grid.PrintInfo.PageHeaderStyle.ForegroundImage.Height);
                                row++;
                            }
                            // The inner test lets every position except PictureOnly through, so
                            // text lines are written here for TopOfText, BottomOfText,
                            // RightOfText, Far and TextOnly.
                            if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition != ForeGroundPicturePositionEnum.LeftOfText &&
                                grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition != ForeGroundPicturePositionEnum.Near)
                            {
                                if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.TopOfText ||
                                   grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition != ForeGroundPicturePositionEnum.PictureOnly)
                                {
                                    foreach (string s in grid.PrintInfo.PageHeader.Split('\n'))
                                    {
                                        sheet[row, col].Value = s.Trim();
                                        sheet[row, col].Style = ToXLStyle(grid.PrintInfo.PageHeaderStyle, xlsBook);
                                        row++;
                                    }
                                }
                            }
                            if (showReportHeader)
                            {
                                // Picture only: the image takes the current row and the row cursor
                                // is not advanced; the two spacing rows below move past it.
                                if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.PictureOnly)
                                {
                                    sheet[row, col].Value = grid.PrintInfo.PageHeaderStyle.ForegroundImage;
                                    sheet.Rows[row].Height = C1XLBook.PixelsToTwips(grid.PrintInfo.PageHeaderStyle.ForegroundImage.Height);
                                }
                            }
                            //dibawah title
                            if (showReportHeader)
                            {
                                // Image below the text goes on the row after the last header line;
                                // again only the spacing rows move past it.
                                if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.BottomOfText)
                                {
                                    sheet[row, col].Value = grid.PrintInfo.PageHeaderStyle.ForegroundImage;
                                    sheet.Rows[row].Height = C1XLBook.PixelsToTwips(grid.PrintInfo.PageHeaderStyle.ForegroundImage.Height);
                                }
                            }
                        }
                        // Any image position adds two rows between the header block and the column
                        // headings.
                        if (showReportHeader)
                        {
                            if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition != ForeGroundPicturePositionEnum.TextOnly)
                            {
                                row += 2;
                            }
                        }
                    }
                }
                // Writes one heading per exported column and builds that column's even and odd
                // data styles from the grid row styles with the column's horizontal alignment and
                // top vertical alignment; the k-th exported column uses array slot k.
                foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                {
                    if (grid.GroupedColumns.IndexOf(dc.DataColumn) < 0)
                    {
                        // assign column widths
                        sheet[row, col].Style = ToXLStyle(dc.HeadingStyle, xlsBook);

                        sheet[row, col].Value = dc.DataColumn.Caption;
                        if (!galvetroPortalStyle)
                        {
                            sheet[row, col].Style.BorderBottom = XLLineStyleEnum.Thin;
                            sheet[row, col].Style.BorderTop = XLLineStyleEnum.Thin;
                            sheet[row, col].Style.BorderLeft = XLLineStyleEnum.Thin;
                            sheet[row, col].Style.BorderRight = XLLineStyleEnum.Thin;
                            sheet[row, col].Style.BorderColorBottom = System.Drawing.Color.Black;
                            sheet[row, col].Style.BorderColorLeft = System.Drawing.Color.Black;
                            sheet[row, col].Style.BorderColorRight = System.Drawing.Color.Black;
                            sheet[row, col].Style.BorderColorTop = System.Drawing.Color.Black;
                        }

                        // Column width follows the grid column's pixel width converted to twips.
                        sheet.Columns[col].Width = C1XLBook.PixelsToTwips(dc.Width);

                        xlEvenRowStyle[col - initCol] = ToXLStyle(grid.EvenRowStyle, xlsBook);
                        xlEvenRowStyle[col - initCol].AlignHorz = ToXLAlign(dc.Style.HorizontalAlignment);
                        xlEvenRowStyle[col - initCol].AlignVert = XLAlignVertEnum.Top;

                        xlOddRowStyle[col - initCol] = ToXLStyle(grid.OddRowStyle, xlsBook);
                        xlOddRowStyle[col - initCol].AlignVert = XLAlignVertEnum.Top;
                        xlOddRowStyle[col - initCol].AlignHorz = ToXLAlign(dc.Style.HorizontalAlignment);

                        col++;
                    }
                }

                //pasang gambar jika disandingkan dengan title header
                if (showReportHeader)
                {
                    // Runs after the headings so the first column's width becomes the image width
                    // even though the heading loop set it from the grid.
                    if (grid.PrintInfo.PageHeaderStyle.ForegroundImage != null &&
                            grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition != ForeGroundPicturePositionEnum.TextOnly)
                    {
                        sheet.Columns[initCol].Width = C1XLBook.PixelsToTwips(grid.PrintInfo.PageHeaderStyle.ForegroundImage.Width);
                    }
                }

                if (showReportHeader)
                {
                    // An image to the right is added as a floating picture shape instead of a cell
                    // value.
                    if (grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.Far ||
                        grid.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.RightOfText)
                    {
                        if (grid.PrintInfo.PageHeaderStyle.ForegroundImage != null)
                        {
                            int Width = 0;
                            int Height = 0;
                            // Example: with initCol 1 and 3 columns, the widths of sheet columns 0
                            // to 4 are summed, the picture width is taken off and the width of
                            // column 3 is added; this and initRow times the default row height are
                            // passed before the picture's own size in twips.
                            for (int j = 0; j < totalColumns + initCol + 1; j++)
                            {
                                Width += sheet.Columns[j].Width;
                            }
                            Image picture = grid.PrintInfo.PageHeaderStyle.ForegroundImage;
                            Width = Width - C1XLBook.PixelsToTwips(picture.Width) + sheet.Columns[totalColumns + initCol - 1].Width;
                            Height = initRow * sheet.DefaultRowHeight;
                            XLPictureShape shape = new XLPictureShape(sheet, picture, Width, Height, C1XLBook.PixelsToTwips(picture.Width), C1XLBook.PixelsToTwips(picture.Height));
                            // We need to add the shape to the sheet.
                            sheet.Shapes.Add(shape);
                        }
                    }
                }
                // Moves from the heading row to the first data row.
                row++;

                // Walks the view rows of the first split, which include group header and footer
                // rows as well as data rows.
                foreach (C1.Win.C1TrueDBGrid.BaseGrid.ViewRow r in grid.Splits[0].Rows)
                {
                    col = initCol;

                    if (r.RowType == RowTypeEnum.GroupHeader || r.RowType == RowTypeEnum.GroupFooter)
                    {
                        string strGroup = "";
                        GroupRow groupRow = (GroupRow)r;
                        // simpan data dari GroupedRow untuk dipakai oleh footerrow dari groupedrow
                        // foot = footerrow, head = headerrow
                        HeaderGroupRow groupInfo = new HeaderGroupRow();
                        // EndIndex is the data index of the group's last row; footer rows are
                        // matched against i - 1 after each data row.
                        groupInfo.AfterRowIndex = groupRow.EndIndex;
                        groupInfo.Level = groupRow.Level;
                        groupInfo.ColAggregateText = new Dictionary<string, object>();
                        // Makes the first data row of the new group start fresh runs instead of
                        // comparing with the previous group's last row.
                        isFirstRow = true;

                        // Before a group row, each open run is closed: the range starts at row -
                        // run - 2 and at initCol + x minus the number of grouped columns, spans
                        // run + 1 rows, and is added only if display column x has a merge mode.
                        // The i > 0 test skips this before any data row exists.
                        for (int x = 0; x < totalColumns && i > 0; x++)
                        {
                            if (mergeCellInfo[x] > 0)
                            {
                                if (grid.Splits[0].DisplayColumns[x].Merge != ColumnMergeEnum.None)
                                {
                                    sheet.MergedCells.Add(row - mergeCellInfo[x] - 2, initCol + x - grid.GroupedColumns.Count, mergeCellInfo[x] + 1, 1);
                                }
                                mergeCellInfo[x] = 0;
                            }
                        }

                        // Four spaces of indent per group level, so level 2 gets eight spaces.
                        for (int j = 0; j < groupRow.Level; j++)
                            strGroup += "    ";

                        // The group's HeaderText is used as a format string: {0} is the trimmed
                        // group value and {1} the grouped column's caption. The grouped column is
                        // picked by the row's level.
                        strGroup += string.Format(
                            grid.GroupedColumns[groupRow.Level].GroupInfo.HeaderText,
                            groupRow.GroupedText.Trim(),
                            grid.GroupedColumns[groupRow.Level].Caption);

                        foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                        {
                            if (grid.GroupedColumns.IndexOf(dc.DataColumn) < 0)
                            {
                                // Header aggregates are written into the group row itself, and col
                                // moves on only when they are; the empty string returned for
                                // columns without an aggregate leaves those cells blank.
                                if (showAggregateValueIn == ShowAggregateValueInEnum.HeaderRowOnly ||
                                    showAggregateValueIn == ShowAggregateValueInEnum.BothHeaderAndFooterRow)
                                {
                                    sheet[row, col].Value = getAggregateValue(dc, groupRow.StartIndex, groupRow.EndIndex);
                                    sheet[row, col].Style = xlGroupedHeaderRowStyle.Clone();
                                    sheet[row, col].Style.AlignHorz = ToXLAlign(dc.HeadingStyle.HorizontalAlignment);
                                    sheet[row, col].Style.Format = dc.DataColumn.NumberFormat;
                                    col++;
                                }
                                // for footer text
                                if (showAggregateValueIn == ShowAggregateValueInEnum.FooterRowOnly ||
                                    showAggregateValueIn == ShowAggregateValueInEnum.BothHeaderAndFooterRow)
                                {
                                    // Footer aggregates are worked out now, while the group's
                                    // start and end indexes are at hand, and kept for the footer
                                    // row.
                                    groupInfo.ColAggregateText[dc.DataColumn.Caption] = getAggregateValue(dc, groupRow.StartIndex, groupRow.EndIndex);
                                }
                            }

                        }
                        // The snapshot is queued only when footer rows are wanted, so the footer
                        // loop finds nothing in HeaderRowOnly mode.
                        if (showAggregateValueIn != ShowAggregateValueInEnum.HeaderRowOnly)
                        {
                            groupedRows.Add(groupInfo);
                        }


                        // Footer-only mode leaves the header row empty and col still at initCol,
                        // so the group text is merged across all exported columns; the last cell
                        // gets the same style so the merged range looks uniform.
                        if (showAggregateValueIn == ShowAggregateValueInEnum.FooterRowOnly && showGroupedRowHeader)
                        {
                            sheet.MergedCells.Add(row, col, 1, totalColumns);
                            sheet[row, col].Value = strGroup;
                            sheet[row, col].Style = xlGroupedHeaderRowStyle;
                            sheet[row, initCol + totalColumns - 1].Style = sheet[row, col].Style;

                        }
                        else
                        {
                            if (showGroupedRowHeader)
                            {
                                // Otherwise the group text is written at initCol and merged up to
                                // the first column that has an aggregate. Example: initCol 1, 5
                                // columns, first non-empty value at column 3: text at column 1,
                                // merged one row by two columns. If the scan reaches totalColumns
                                // on an empty string, the merge is j columns wide.
                                for (int j = initCol; j <= totalColumns; j++)
                                {
                                    if ((sheet[row, j].Value != null && sheet[row, j].Value.ToString() != "") || j == totalColumns)
                                    {
                                        sheet[row, initCol].Value = strGroup;
                                        sheet[row, initCol].Style = sheet[row, initCol].Style.Clone();
                                        sheet[row, initCol].Style.AlignHorz = XLAlignHorzEnum.Left;
                                        if (sheet[row, j].Value != null && sheet[row, j].Value.ToString() == "" && j == totalColumns)
                                        {
                                            sheet.MergedCells.Add(row, initCol, 1, j);
                                            break;
                                        }
                                        else
                                        {
                                            sheet.MergedCells.Add(row, initCol, 1, j - 1);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Without this step the next row's cells land on the same sheet row as the
                        // group's header cells.
                        if (showGroupedRowHeader)
                        {
                            row++;
                        }
                    }
                    else if (r.RowType == RowTypeEnum.DataRow)
                    {
                        // Data rows are written only while Utility.bExpand is true; otherwise they
                        // are skipped and i isn't advanced.
                        if (Utility.bExpand)
                        {
                            foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                            {
                                if (grid.GroupedColumns.IndexOf(dc.DataColumn) < 0)
                                {
                                    // Int32 and Decimal columns keep their raw value so Excel
                                    // stores a number and applies the column's NumberFormat; any
                                    // other type is written as its display text.
                                    if (dc.DataColumn.DataType.ToString() == "System.Int32" || dc.DataColumn.DataType.ToString() == "System.Decimal")
                                        sheet[row, col].Value = dc.DataColumn.CellValue(i);
                                    else
                                        sheet[row, col].Value = dc.DataColumn.CellText(i);

                                    // Banding uses the data index i, so group rows between data
                                    // rows don't shift the even and odd pattern.
                                    sheet[row, col].Style = (i % 2 == 0 ? xlEvenRowStyle[col - initCol] : xlOddRowStyle[col - initCol]);
                                    if (dc.DataColumn.DataType.ToString() == "System.Int32" || dc.DataColumn.DataType.ToString() == "System.Decimal")
                                        sheet[row, col].Style.Format = dc.DataColumn.NumberFormat;
                                    if (border == ExcelExportCellBorder.AllBorder || border == ExcelExportCellBorder.HorizontalBordersOnly)
                                    {
                                        sheet[row, col].Style.BorderTop = XLLineStyleEnum.Thin;
                                        sheet[row, col].Style.BorderBottom = XLLineStyleEnum.Thin;
                                    }
                                    if (border == ExcelExportCellBorder.AllBorder || border == ExcelExportCellBorder.VerticalBordersOnly)
                                    {
                                        sheet[row, col].Style.BorderRight = XLLineStyleEnum.Thin;
                                        sheet[row, col].Style.BorderLeft = XLLineStyleEnum.Thin;
                                    }
                                    // Run tracking compares this row's text with the previous data
                                    // row. Equal text extends the run; different text ends it with
                                    // a merge of run + 1 rows ending on the sheet row above.
                                    // Example: run 2 at sheet row 10 merges rows 7 to 9.
                                    if (!isFirstRow && i > 0)
                                    {
                                        if (dc.DataColumn.CellText(i) == dc.DataColumn.CellText(i - 1))
                                        {
                                            mergeCellInfo[col - initCol]++;
                                        }
                                        else if (i > 0 && (mergeCellInfo[col - initCol] > 0))
                                        {
                                            if (dc.Merge != ColumnMergeEnum.None)
                                            {
                                                sheet.MergedCells.Add(row - mergeCellInfo[col - initCol] - 1, col, mergeCellInfo[col - initCol] + 1, 1);
                                            }
                                            mergeCellInfo[col - initCol] = 0;
                                        }
                                    }
                                    col++;
                                }
                            }

                            row++;
                            i++;
                            isFirstRow = false;
                            // After the last data row every open run is closed; row has already
                            // moved on, so a run of 1 with row now 15 merges rows 13 and 14. The
                            // merge test reads display column x, counted over all display columns.
                            if (i == ((C1.Win.C1TrueDBGrid.BaseGrid.Frame)grid).RowCount)
                            {
                                for (int x = 0; x < totalColumns && i > 0; x++)
                                {
                                    if (mergeCellInfo[x] > 0)
                                    {
                                        if (grid.Splits[0].DisplayColumns[x].Merge != ColumnMergeEnum.None)
                                        {
                                            sheet.MergedCells.Add(row - mergeCellInfo[x] - 1, initCol + x, mergeCellInfo[x] + 1, 1);
                                        }
                                        mergeCellInfo[x] = 0;
                                    }
                                }
                            }
                            // Writes footer rows for every pending group that ends at the data row
                            // just written, one per pass, always picking the deepest level first.
                            // Example: groups at levels 0 and 1 both ending at index 9 give the
                            // level 1 footer, then the level 0 footer.
                            if (showAggregateValueIn != ShowAggregateValueInEnum.HeaderRowOnly)
                            {
                                // cek apakah ada group yang berakhir pada waktu ini
                                HeaderGroupRow itemToRemove = new HeaderGroupRow();
                                do
                                {
                                    // Each pass starts from level -1 and an empty dictionary; when
                                    // no group matches the dictionary stays empty and the loop
                                    // stops.
                                    itemToRemove.ColAggregateText = new Dictionary<string,object>();
                                    itemToRemove.ColAggregateText.Clear(); 
                                    itemToRemove.Level = -1;
                                    foreach (HeaderGroupRow hgr in groupedRows)
                                    {
                                        if (hgr.AfterRowIndex == i - 1 && itemToRemove.Level < hgr.Level)
                                        {
                                            itemToRemove = hgr;
                                        }
                                    }
                                    if (itemToRemove.ColAggregateText.Count > 0)
                                    {
                                        col = initCol;
                                        foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                                        {
                                            if (grid.GroupedColumns.IndexOf(dc.DataColumn) < 0)
                                            {
                                                // Values are looked up by caption, the same key used
                                                // when the group header row stored them.
                                                sheet[row, col].Value = itemToRemove.ColAggregateText[dc.DataColumn.Caption];
                                                sheet[row, col].Style = xlGroupedFooterRowStyle.Clone();
                                                sheet[row, col].Style.AlignHorz = ToXLAlign(dc.HeadingStyle.HorizontalAlignment);
                                                sheet[row, col].Style.Format = dc.DataColumn.NumberFormat;
                                                col++;
                                            }
                                        }
                                        // Removing the group stops the next pass from matching it
                                        // again.
                                        groupedRows.Remove(itemToRemove);
                                        row++;
                                    }
                                }
                                while (itemToRemove.ColAggregateText.Count != 0);
                            }
                        }
                    }
                }

                // aggregate in footer
                col = initCol;
                // Column footer row: each exported column's FooterText in its footer style.
                foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                {
                    if (grid.GroupedColumns.IndexOf(dc.DataColumn) < 0)
                    {
                        sheet[row, col].Value = dc.DataColumn.FooterText;
                        sheet[row, col].Style = ToXLStyle(dc.FooterStyle, xlsBook);
                        sheet[row, col].Style.AlignHorz = ToXLAlign(dc.FooterStyle.HorizontalAlignment);

                        if (!galvetroPortalStyle)
                        {
                            sheet[row, col].Style.BorderRight = XLLineStyleEnum.Thin;
                            sheet[row, col].Style.BorderLeft = XLLineStyleEnum.Thin;
                            sheet[row, col].Style.BorderTop = XLLineStyleEnum.Thin;
                            sheet[row, col].Style.BorderBottom = XLLineStyleEnum.Thin;
                        }
                        col++;
                    }
                }

                // Leaves one blank row between the column footer and the page footer.
                row += 2;

                if (showReportFooter)
                {
                    // Each footer line gets its own row, merged across all exported columns and
                    // styled with one shared style built from the grid's page footer style.
                    string[] Footer = grid.PrintInfo.PageFooter.Split('\n');
                    XLStyle footerStyle = ToXLStyle(grid.PrintInfo.PageFooterStyle, xlsBook);
                    foreach (string s in Footer)
                    {
                        sheet[row, initCol].Value = s.Trim();
                        sheet[row, initCol].Style = footerStyle;
                        sheet.MergedCells.Add(row, initCol, 1, totalColumns);
                        row++;
                    }
                }
            }
            else if (grid.DataView == DataViewEnum.Form)
            {
                if (showReportHeader)
                {
                    foreach (string s in grid.PrintInfo.PageHeader.Split('\n'))
                    {
                        sheet[row, col].Value = s.Trim();
                        sheet[row, col].Style = ToXLStyle(grid.PrintInfo.PageHeaderStyle, xlsBook);
                        row++;
                    }
                    row += 2;

                    // Both sheet columns get the widest display column's width; widths 80, 120 and
                    // 95 give 120 pixels for both.
                    int ColWidth = grid.Splits[0].DisplayColumns[0].Width;
                    for (int j = 1; j < grid.Splits[0].DisplayColumns.Count; j++)
                    {
                        if (ColWidth < grid.Splits[0].DisplayColumns[j].Width)
                            ColWidth = grid.Splits[0].DisplayColumns[j].Width;
                    }
                    sheet.Columns[col++].Width = C1XLBook.PixelsToTwips(ColWidth);
                    sheet.Columns[col].Width = C1XLBook.PixelsToTwips(ColWidth);

                    // Two columns here, used by the picture placement below.
                    totalColumns = 2;

                    // Picture placement works as in group-by view, but it runs for any image
                    // position and the picture height is divided by 1.5.
                    if (grid.PrintInfo.PageHeaderStyle.ForegroundImage != null)
                    {
                        int Width = 0;
                        int Height = 0;
                        for (int j = 0; j < totalColumns + initCol + 1; j++)
                        {
                            Width += sheet.Columns[j].Width;
                        }
                        Image picture = grid.PrintInfo.PageHeaderStyle.ForegroundImage;
                        Width = Width - C1XLBook.PixelsToTwips(picture.Width) + sheet.Columns[totalColumns + initCol - 1].Width;
                        Height = initRow * sheet.DefaultRowHeight;
                        XLPictureShape shape = new XLPictureShape(sheet, picture, Width, Height, C1XLBook.PixelsToTwips(picture.Width), (int)(C1XLBook.PixelsToTwips(picture.Height) / 1.5));
                        sheet.Shapes.Add(shape);
                    }
                }

                // Styles are built once per caption; Dictionary.Add throws if two display columns
                // share a caption.
                Dictionary<string, XLStyle> headerstyle = new Dictionary<string, XLStyle>();
                Dictionary<string, XLStyle> rowstyle = new Dictionary<string, XLStyle>();
                foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                {
                    headerstyle.Add(dc.DataColumn.Caption, ToXLStyle(dc.HeadingStyle, xlsBook));
                    rowstyle.Add(dc.DataColumn.Caption, ToXLStyle(dc.Style, xlsBook));
                }

                // i is still zero here. Each record takes one row per display column plus two
                // blank rows, so with 4 columns the next record starts 6 rows lower.
                for (; i < ((C1.Win.C1TrueDBGrid.BaseGrid.Frame)grid).RowCount; i++)
                {
                    col = initCol;

                    foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                    {
                        sheet[row, col].Value = dc.DataColumn.Caption;
                        sheet[row, col].Style = headerstyle[dc.DataColumn.Caption];

                        // The pre-increment moves to the value column, and the row++ in the
                        // following line moves down only after both cells of the pair are written;
                        // values are written as display text.
                        sheet[row, ++col].Value = dc.DataColumn.CellText(i);
                        sheet[row++, col].Style = rowstyle[dc.DataColumn.Caption];
                        col = initCol;
                    }

                    row += 2;
                }
            }

            xlsBook.Save(filePath); 
        }

        /// <summary>
        /// Builds a new XLStyle in the given book from the grid style's colours, font and
        /// horizontal alignment. Border colours are set to black but no line style is set, so
        /// borders appear only where a caller sets one.
        /// </summary>
        private XLStyle ToXLStyle(C1.Win.C1TrueDBGrid.Style s, C1XLBook xlsBook)
        {
            XLStyle ret = new XLStyle(xlsBook);
            ret.ForeColor = s.ForeColor;
            ret.Font = s.Font;
            ret.BackColor = s.BackColor;
            ret.AlignHorz = ToXLAlign(s.HorizontalAlignment);

            ret.BorderColorBottom = System.Drawing.Color.Black;
            ret.BorderColorLeft = System.Drawing.Color.Black;
            ret.BorderColorRight = System.Drawing.Color.Black;
            ret.BorderColorTop = System.Drawing.Color.Black;

            return ret;
        }

        /// <summary>
        /// Center maps to Center, Near to Left and Far to Right; any other value, such as General
        /// or Justify, gives General.
        /// </summary>
        private XLAlignHorzEnum ToXLAlign(AlignHorzEnum C1StyleAlignment)
        {
            if (C1StyleAlignment == AlignHorzEnum.Center)
                return XLAlignHorzEnum.Center;
            else if (C1StyleAlignment == AlignHorzEnum.Near)
                return XLAlignHorzEnum.Left;
            else if (C1StyleAlignment == AlignHorzEnum.Far)
                return XLAlignHorzEnum.Right;
            else
                return XLAlignHorzEnum.General;
        }

        /// <summary>
        /// Computes the column's aggregate over data indexes startIndex to endIndex, both included.
        /// Count returns the number of indexes whatever the cells hold. Sum, Average, Max and Min
        /// parse each cell's text as a double and skip null, DBNull and text that doesn't parse.
        /// Any other aggregate returns an empty string, which Export treats as an empty cell.
        /// </summary>
        private object getAggregateValue(C1DisplayColumn dc, int startIndex, int endIndex)
        {
            double val = 0;

            if (dc.DataColumn.Aggregate == AggregateEnum.Count)
            {
                // Example: indexes 5 to 9 give 5.
                return endIndex - startIndex + 1;
            }
            else if (dc.DataColumn.Aggregate == AggregateEnum.Sum)
            {
                double res = 0;
                for (int i = startIndex; i <= endIndex; i++)
                {
                    object obj = dc.DataColumn.CellValue(i);
                    if (obj != null && obj != DBNull.Value)
                        if (double.TryParse(obj.ToString(), out val)) res += val;
                }
                return res;
            }
            else if (dc.DataColumn.Aggregate == AggregateEnum.Average)
            {
                // An empty range returns the string "0" instead of dividing by zero.
                if (endIndex < startIndex)
                    return "0";
                double res = 0;
                for (int i = startIndex; i <= endIndex; i++)
                {
                    object obj = dc.DataColumn.CellValue(i);
                    if (obj != null && obj != DBNull.Value)
                        if (double.TryParse(obj.ToString(), out val)) res += val;
                }
                // Divides by every index in the range, skipped cells included: values 10, null and
                // 20 give 30 / 3 = 10.
                double avg = res / (endIndex - startIndex + 1);
                return avg;
            }
            else if (dc.DataColumn.Aggregate == AggregateEnum.Max)
            {
                // Stays null until a cell parses; a range with no numbers returns null, so the
                // cell is left without a value.
                double? res = null;
                for (int i = startIndex; i <= endIndex; i++)
                {
                    object obj = dc.DataColumn.CellValue(i);
                    if (obj != null && obj != DBNull.Value)
                        if (double.TryParse(obj.ToString(), out val))
                        {
                            if (res == null || res.Value < val)
                                res = val;
                        }
                }

                return res;
            }
            else if (dc.DataColumn.Aggregate == AggregateEnum.Min)
            {
                double? res = null;
                for (int i = startIndex; i <= endIndex; i++)
                {
                    object obj = dc.DataColumn.CellValue(i);
                    if (obj != null && obj != DBNull.Value)
                        if (double.TryParse(obj.ToString(), out val))
                        {
                            // When res is null the comparison is false, so the null test takes the
                            // first parsed value; after that only smaller values replace it.
                            if (res > val || res == null)
                                res = val;
                        }
                }

                return res;
            }
            return "";
        }
    }
}
