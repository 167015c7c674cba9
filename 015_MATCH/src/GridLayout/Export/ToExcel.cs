/*
 * Writes a DataTable to a one-sheet Excel 2007 workbook laid out by a GridLayout: a bold caption
 * row, then one sheet row per data row. Group header rows are inserted when a grouping value
 * changes, and group footer rows with aggregates are added just before it changes. Export walks
 * the table once in stored order and keeps the current value of every grouping level in an array.
 * The footer code passes that array to computeAggreate, which queries the whole table again with
 * DataTable.Compute. The rows must already be sorted by the grouped columns, outermost first, or
 * the same group is opened and closed more than once.
 */
using System;
using C1.C1Excel;
using System.Data;

namespace MATCH.GridLayout.Export
{
    class ToExcel
    {
        /// <summary>
        /// Source rows are read in their stored order, but computeAggreate filters this same table,
        /// so aggregates cover every matching row, not only neighbouring ones.
        /// </summary>
        DataTable dtSource;
        /// <summary>
        /// The sheet row and column where output starts. Layout column j is always written to sheet
        /// column initCol + j, and the footer offsets rely on that.
        /// </summary>
        int initCol = 1, initRow = 1;
        C1XLBook xlsBook;
        GridLayout layout;

        public ToExcel(GridLayout layout, DataTable dtTable)
        {
            this.layout = layout;
            this.dtSource = dtTable;

            // Clearing the new book and its sheets leaves the Report sheet added by Export as the
            // only sheet.
            xlsBook = new C1.C1Excel.C1XLBook();
            xlsBook.Clear();
            xlsBook.Sheets.Clear();

            xlsBook.CompatibilityMode = CompatibilityMode.Excel2007;
        }

        public void Export(string filePath)
        {
            // aggColIndex becomes the zero-based layout index of the first aggregated column, or
            // the column count when no column is aggregated. Footers use it to split the text span
            // from the aggregate cells.
            int Col = initCol, Row = initRow, aggColIndex = -1;

            #region "Column Captions and formats"
            XLSheet xlSheet = xlsBook.Sheets.Add("Report");
            // One style per layout column, built once here and shared by every data cell and
            // footer aggregate in that column, so they keep its alignment and number format.
            XLStyle[] ColStyles = new XLStyle[layout.Columns.Count];

            for (int i = 0; i < layout.Columns.Count; i++)
            {
                Column col = layout.Columns[i];
                xlSheet[Row, Col].Value = col.Caption;
                // Width.Value is passed as pixels, and a column without a width attribute parses
                // as 0px.
                xlSheet.Columns[Col].Width = C1XLBook.PixelsToTwips(col.Width.Value);

                XLStyle xlStyle = new XLStyle(xlsBook);
                XLAlignHorzEnum xlAlign = ToXLAlign(col.Align);
                xlStyle.AlignHorz = xlAlign;
                xlStyle.Font = new System.Drawing.Font(xlsBook.DefaultFont, System.Drawing.FontStyle.Bold);
                xlSheet[Row, Col].Style = xlStyle;

                ColStyles[i] = new XLStyle(xlsBook);
                ColStyles[i].AlignHorz = xlAlign;
                ColStyles[i].Format = col.Format;
                // Only the first aggregated column is recorded. For example, columns Region, City,
                // Qty (Sum), Amount (Sum) give aggColIndex 2.
                if (aggColIndex == -1 && col.Aggregate != AggregateEnum.None) aggColIndex = Col - initCol;
                Col++;
            }
            if (aggColIndex == -1) aggColIndex = layout.Columns.Count;
            Row += 1; Col = initCol;
            #endregion

            // Starts all null, so the first row counts as a change at level 0 and writes a header
            // for every level.
            object[] gColValues = new object[layout.GroupedColumns.Count];

            for (int i = 0; i < dtSource.Rows.Count; i++)
            {
                DataRow row = dtSource.Rows[i];
                Col = initCol;

                for (int j = 0; j < layout.GroupedColumns.Count; j++)
                {
                    // The first level whose value differs from the remembered one resets itself
                    // and every deeper level and writes their headers; break then stops the scan.
                    // With groups Region then City, going from (East, A) to (East, B) writes only
                    // a City header, while (East, B) to (West, B) writes Region and City headers.
                    if (gColValues[j] == null || !gColValues[j].Equals(row[layout.GroupedColumns[j].Name]))
                    {
                        for (int h = j; h < layout.GroupedColumns.Count; h++)
                        {
                            gColValues[h] = row[layout.GroupedColumns[h].Name];
                            if ((layout.GroupedColumns[h].Position & GroupedRowPosition.Header) == GroupedRowPosition.Header)
                            {
                                // With initCol at 1, Col + Count - 1 equals the number of layout
                                // columns, so the header row is merged across the full layout
                                // width.
                                xlSheet.MergedCells.Add(Row, Col, 1, Col + layout.Columns.Count - 1);
                                // HeaderText is a format string: {0} receives this row's group
                                // value and {1} the group caption. An empty HeaderText yields an
                                // empty cell.
                                xlSheet[Row, Col].Value = string.Format(layout.GroupedColumns[h].HeaderText, row[layout.GroupedColumns[h].Name], layout.GroupedColumns[h].Caption);
                                Row++;
                            }
                        }
                        break;
                    }
                }

                Col = initCol;
                for (int j = 0; j < layout.Columns.Count; j++)
                {
                    // Cells take the raw DataRow values, DBNull included, and get their look from
                    // the shared column style.
                    xlSheet[Row, Col].Value = row[layout.Columns[j].Name];
                    xlSheet[Row, Col].Style = ColStyles[j];
                    Col++;
                }
                Row++;

                Col = initCol;
                DataRow nextRow = null;

                // nextRow stays null on the last row. The footer loop treats that as a change at
                // level 0, so all open groups close.
                if (i < dtSource.Rows.Count - 1)
                {
                    nextRow = dtSource.Rows[i + 1];
                }

                // Footers are checked from the outermost level inward, so the first level that
                // changes closes that level and all levels inside it, innermost first.
                for (int j = 0; j < layout.GroupedColumns.Count; j++)
                {
                    if (nextRow == null || !row[layout.GroupedColumns[j].Name].Equals(nextRow[layout.GroupedColumns[j].Name]))
                    {
                        if (nextRow == null) j = 0;

                        for (int v = layout.GroupedColumns.Count - 1; v >= j; v--)
                        {
                            if ((layout.GroupedColumns[v].Position & GroupedRowPosition.Footer) == GroupedRowPosition.Footer)
                            {
                                // The current row is the last one of its group. Its value fills
                                // {0} of FooterText, and gColValues still holds this group's keys
                                // for the aggregate filter.
                                xlSheet[Row, Col].Value = string.Format(layout.GroupedColumns[v].FooterText, row[layout.GroupedColumns[v].Name], layout.GroupedColumns[v].Caption);
                                // Footer text is merged over the columns before the first
                                // aggregate. For example, aggColIndex 2 gives a span of two
                                // columns starting at sheet column 1. With nothing aggregated,
                                // aggColIndex - 1 columns are merged.
                                xlSheet.MergedCells.Add(Row, Col, 1, (aggColIndex == layout.Columns.Count) ? aggColIndex - 1 : aggColIndex);
                                // Moves Col from initCol to the sheet column of layout column
                                // aggColIndex, so each aggregate lands under its own data column.
                                // Columns without an aggregate are skipped but still advance Col.
                                Col += aggColIndex;

                                for (int c = aggColIndex; c < layout.Columns.Count; c++)
                                {
                                    if (layout.Columns[c].Aggregate != AggregateEnum.None)
                                    {
                                        // Level v filters on grouping levels 0 through v, so an
                                        // inner footer totals only its innermost group and an
                                        // outer footer totals the wider group.
                                        object result = computeAggreate(gColValues, v, layout.Columns[c]);
                                        xlSheet[Row, Col].Value = result;
                                        xlSheet[Row, Col].Style = ColStyles[c];
                                    }
                                    Col++;
                                }
                                Row++;
                                Col = initCol;
                            }
                        }
                        break;
                    }
                }
            }

            // The file is saved in the Excel 2007 compatibility mode set in the constructor.
            xlsBook.Save(filePath);
        }

        /*
         *  gColValues       - one-to-one current group column name and current row group column
         *  level            - level of grouped column considered for aggregation,i.e col group index, also you can say "0" base row to consider
         */
        private object computeAggreate(object[] gColValues, int level, Column col)
        {
            // Builds an expression such as Sum([Qty]) and a filter such as [Region]='East' AND
            // [City]='A' from levels 0 through level. DataTable.Compute then evaluates them over
            // the whole source table. A null or DBNull result, or any exception while building or
            // evaluating, returns 0.
            object result = 0;
            try
            {
                string computeExpr = string.Empty, computeFilter = string.Empty;
                if (col.Aggregate != AggregateEnum.None)
                {
                    // The enum member name is used as the function name, so a name Compute does
                    // not accept ends in the catch below with a result of 0.
                    computeExpr = string.Format("{1}([{0}])", col.Name, col.Aggregate.ToString());
                }

                computeFilter = string.Empty;
                for (int v = 0; v <= level; v++)
                {
                    // A null group value is matched with IS NULL; any other is compared as a quoted
                    // string, with single quotes doubled so the filter expression stays valid.
                    if (gColValues[v] == DBNull.Value) computeFilter += string.Format("[{0}] IS NULL AND ", layout.GroupedColumns[v].Name);
                    else computeFilter += string.Format("[{0}]='{1}' AND ", layout.GroupedColumns[v].Name, gColValues[v].ToString().Replace("'", "''"));
                }
                // Strips the AND after the last condition. For level 0 the filter is then a single
                // condition.
                if (computeFilter.Length > 5)
                {
                    computeFilter = computeFilter.Substring(0, computeFilter.Length - 5);  //5= length of " AND "
                }
                result = dtSource.Compute(computeExpr, computeFilter);
                if (result == null || result == DBNull.Value)
                {
                    result = 0;
                }
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        private XLAlignHorzEnum ToXLAlign(System.Drawing.StringAlignment colAlignment)
        {
            // Near maps to Left and Far to Right, and any other value falls through to General.
            if (colAlignment == System.Drawing.StringAlignment.Center) return XLAlignHorzEnum.Center;
            else if (colAlignment == System.Drawing.StringAlignment.Near) return XLAlignHorzEnum.Left;
            else if (colAlignment == System.Drawing.StringAlignment.Far) return XLAlignHorzEnum.Right;
            else return XLAlignHorzEnum.General;
        }
    }
}
