/*
 * Writes a grouped report from a DataTable into a one-sheet Excel workbook and saves it to a file.
 * The layout's Columns supply the header captions, widths, alignment and number formats. Its
 * GroupedColumns add header rows where a group value changes and footer rows where a group ends.
 * Rows are written in table order, so group rows make sense only when the table is already sorted
 * by the grouping columns. Footer cells get their totals from computeAggreate, which runs
 * DataTable.Compute over every source row of the finished group.
 */
using System;
using C1.C1Excel;
using System.Data;

namespace MATCH.GridLayout.Export
{
    internal class ToExcel
    {
        private DataTable dtSource;
        /// <summary>
        /// initCol and initRow are the top-left cell of the caption row; every row and column
        /// position Export writes is an offset from them.
        /// </summary>
        private int initCol;
        private int initRow;
        private C1XLBook xlsBook;
        private GridLayout layout;

        public ToExcel(GridLayout layout, DataTable dtTable)
        {
            initCol = 1;
            initRow = 1;
            this.layout = layout;
            dtSource = dtTable;
            xlsBook = new C1XLBook();
            // Removing all sheets leaves the workbook holding only what Export adds.
            xlsBook.Clear();
            xlsBook.Sheets.Clear();
            xlsBook.CompatibilityMode = C1.C1Excel.CompatibilityMode.Excel2007;
        }
        public void Export(string filePath)
        {
            int currentCol = initCol;
            int currentRow = initRow;

            // Zero-based offset, from initCol, of the first column that has an aggregate. For
            // example, with columns Name, Date, Qty (Sum), Amt (Sum), it ends up as 2.
            int columnDataStartsFrom = -1;

            XLSheet sheet = xlsBook.Sheets.Add("Report");
            XLStyle[] columnsStyle = new XLStyle[layout.Columns.Count];

            for (int i = 0; i < layout.Columns.Count; i++)
            {
                Column col = layout.Columns[i];

                sheet[currentRow, currentCol].Value = col.Caption;

                // col.Width must have a value here, since .Value is read unconditionally; the
                // pixel width is converted to twips for the sheet.
                sheet.Columns[currentCol].Width = C1XLBook.PixelsToTwips(col.Width.Value);

                // The caption cell gets a bold style with the column's alignment. columnsStyle[i]
                // is built once and reused for every data cell and footer total in that column.
                XLStyle tempGridStyle = new XLStyle(xlsBook);
                tempGridStyle.AlignHorz = ToXLAlign(col.Align);
                tempGridStyle.Font = new System.Drawing.Font(xlsBook.DefaultFont, System.Drawing.FontStyle.Bold);

                sheet[currentRow, currentCol].Style = tempGridStyle;

                columnsStyle[i] = new XLStyle(xlsBook);
                columnsStyle[i].AlignHorz = ToXLAlign(col.Align);
                columnsStyle[i].Format = col.Format;
                if (columnDataStartsFrom == -1 && col.Aggregate != AggregateEnum.None)
                    columnDataStartsFrom = currentCol - initCol;

                currentCol++;
            }

            if (columnDataStartsFrom == -1)
                columnDataStartsFrom = layout.Columns.Count;

            currentRow += 1;
            currentCol = initCol;

            // Holds the current value of each group level. The entries start null, so the first
            // row emits a header for every level.
            object[] prevLevelValues = new object[layout.GroupedColumns.Count];

            for (int r = 0; r < dtSource.Rows.Count; ++r)
            {
                DataRow dr = dtSource.Rows[r];
                currentCol = initCol;

                for (int i = 0; i < layout.GroupedColumns.Count; ++i)
                {
                    // A level whose value matches the previous row needs no header, so the check
                    // moves on to the next level.
                    if (prevLevelValues[i] != null && prevLevelValues[i].Equals(dr[layout.GroupedColumns[i].Name]))
                        continue;

                    // This inner loop reuses i. Once one level changes, every deeper level is
                    // reset and gets a header as well, even if its own value did not change. When
                    // the loop ends, i equals the count, which also ends the outer loop.
                    for (; i < layout.GroupedColumns.Count; ++i)
                    {
                        prevLevelValues[i] = dr[layout.GroupedColumns[i].Name];

                        if ((layout.GroupedColumns[i].Position & GroupedRowPosition.Header) == GroupedRowPosition.Header)
                        {
                            sheet.MergedCells.Add(currentRow, currentCol, 1, currentCol + layout.Columns.Count - 1);
                            // In HeaderText, {0} receives the group value and {1} receives the
                            // level caption.
                            sheet[currentRow, currentCol].Value = string.Format(layout.GroupedColumns[i].HeaderText, dr[layout.GroupedColumns[i].Name], layout.GroupedColumns[i].Caption);
                            currentRow += 1;
                        }
                    }
                }

                currentCol = initCol;
                for (int i = 0; i < layout.Columns.Count; ++i)
                {
                    sheet[currentRow, currentCol].Value = dr[layout.Columns[i].Name];
                    sheet[currentRow, currentCol].Style = columnsStyle[i];
                    currentCol++;
                }

                currentRow += 1;
                currentCol = initCol;

                DataRow nextRow = null;
                // nextRow stays null on the last row; the footer scan below uses that to close
                // every open group.
                if (r < dtSource.Rows.Count - 1)
                    nextRow = dtSource.Rows[r + 1];

                // Scans from the outermost level inward for the outermost level that changes at
                // the next row. It then emits footers from the innermost level down to that level
                // and breaks. On the last row, i is forced to 0, so every level gets its footer.
                for (int i = 0; i < layout.GroupedColumns.Count; ++i)
                {
                    if (nextRow == null || !dr[layout.GroupedColumns[i].Name].Equals(nextRow[layout.GroupedColumns[i].Name]))
                    {
                        if (nextRow == null)
                            i = 0;

                        for (int j = layout.GroupedColumns.Count - 1; j >= i; j--)
                        {
                            if ((layout.GroupedColumns[j].Position & GroupedRowPosition.Footer) == GroupedRowPosition.Footer)
                            {
                                sheet[currentRow, currentCol].Value = string.Format(layout.GroupedColumns[j].FooterText, dr[layout.GroupedColumns[j].Name], layout.GroupedColumns[j].Caption);
                                sheet.MergedCells.Add(currentRow, currentCol, 1, columnDataStartsFrom == layout.Columns.Count ? columnDataStartsFrom - 1 : columnDataStartsFrom);
                                // Moves to the first aggregate column, so each total lands under
                                // its own column. With an offset of 2, the first total is written
                                // at initCol + 2.
                                currentCol += columnDataStartsFrom;
                                for (int k = columnDataStartsFrom; k < layout.Columns.Count; k++)
                                {
                                    if (layout.Columns[k].Aggregate != AggregateEnum.None)
                                    {
                                        // At this point prevLevelValues holds the current row's
                                        // values for levels 0..j, so the total covers exactly the
                                        // rows of the group that is closing at level j.
                                        object value = computeAggreate(prevLevelValues, j, layout.Columns[k]);
                                        sheet[currentRow, currentCol].Value = value;
                                        sheet[currentRow, currentCol].Style = columnsStyle[k];
                                    }
                                    currentCol++;
                                }
                                currentRow++;
                                currentCol = initCol;
                            }
                        }
                        break;
                    }
                }
            }

            xlsBook.Save(filePath);
        }

        /// <summary>
        /// Builds a DataTable.Compute expression from the column's aggregate name, such as
        /// Sum([Qty]). Its filter matches every grouping column from level 0 to level. For level 1
        /// the filter reads [Region]='North' AND [City]='Leeds'. A single quote in a value is
        /// doubled, so O'Brien becomes 'O''Brien'.
        /// </summary>
        private object computeAggreate(object[] gColValues, int level, Column col)
        {
            object retVal = 0;
            try
            {
                string computeExpr = string.Empty;

                if (col.Aggregate != AggregateEnum.None)
                    computeExpr = string.Format("{1}([{0}])", col.Name, col.Aggregate.ToString());

                string filterExpr = string.Empty;
                for (int i = 0; i <= level; i++)
                    filterExpr += string.Format("[{0}]='{1}' AND ", layout.GroupedColumns[i].Name, gColValues[i].ToString().Replace("'", "''"));

                if (filterExpr.Length > 5)
                    filterExpr = filterExpr.Substring(0, filterExpr.Length - 5);

                retVal = dtSource.Compute(computeExpr, filterExpr);

                if (retVal == DBNull.Value || retVal == null)
                    retVal = 0;
            }
            catch
            {
                // Any failure, such as an unknown column name or a function Compute does not
                // support, also produces 0 in the cell instead of stopping the export.
                retVal = 0;
            }
            return retVal;
        }

        /// <summary>
        /// Maps Near to Left, Center to Center and Far to Right; any other value falls back to
        /// General.
        /// </summary>
        private XLAlignHorzEnum ToXLAlign(System.Drawing.StringAlignment colAlignment)
        {
            if (colAlignment == System.Drawing.StringAlignment.Center)
            {
                return XLAlignHorzEnum.Center;
            }
            else if(colAlignment == System.Drawing.StringAlignment.Near)
            {
                return XLAlignHorzEnum.Left;
            }
            else if (colAlignment == System.Drawing.StringAlignment.Far)
            {
                return XLAlignHorzEnum.Right;
            }
            else
            {
                return XLAlignHorzEnum.General;
            }
        }
    }
}
