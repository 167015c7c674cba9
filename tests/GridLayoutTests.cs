/*
 * Builds a GridLayout from XML with two nested group columns and two data columns, then exports
 * four trades to an .xls file. The file is read back with NPOI to check cell texts, group headers,
 * subtotals, bold header, alignment, column width and a merged header.
 */
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace MATCH.Tests
{
    public class GridLayoutTests
    {
        [Fact]
        public void ExportToExcelWritesGroupHeadersRowsAndSubtotalsOfEachLevelReadBackWithNpoi()
        {
            GridLayout.GridLayout layout = new GridLayout.GridLayout(
                "<GridLayout><GroupedColumns>" +
                "<GroupColumn name='Branch' caption='Branch' footerText='Total {0}' position='Footer'/>" +
                "<GroupColumn name='Client' caption='Client' headerText='{1}: {0}' footerText='Total {0}' position='HeaderAndFooter'/>" +
                "</GroupedColumns><Columns>" +
                "<Column name='Symbol' caption='Symbol' width='120px'/>" +
                "<Column name='Qty' caption='Quantity' align='right' width='80px' aggregate='Sum'/>" +
                "</Columns></GridLayout>");
            DataTable trades = new DataTable();
            trades.Columns.Add("Branch", typeof(string));
            trades.Columns.Add("Client", typeof(string));
            trades.Columns.Add("Symbol", typeof(string));
            trades.Columns.Add("Qty", typeof(int));
            trades.Rows.Add("Mumbai", "C1", "NIFTY", 50);
            trades.Rows.Add("Mumbai", "C1", "INFY", 25);
            trades.Rows.Add("Mumbai", "C2", "TCS", 10);
            trades.Rows.Add("Pune", "C3", "SBIN", 5);
            string path = Path.Combine(TestFiles.NewFolder(), "trades.xls");

            layout.ExportToExcel(path, trades);

            using (FileStream stream = File.OpenRead(path))
            {
                ISheet sheet = new HSSFWorkbook(stream).GetSheet("Report");
                string[][] expected =
                {
                    new[] { "Symbol", "Quantity" },
                    new[] { "Client: C1", "" },
                    new[] { "NIFTY", "50" },
                    new[] { "INFY", "25" },
                    new[] { "Total C1", "75" },
                    new[] { "Client: C2", "" },
                    new[] { "TCS", "10" },
                    new[] { "Total C2", "10" },
                    new[] { "Total Mumbai", "85" },
                    new[] { "Client: C3", "" },
                    new[] { "SBIN", "5" },
                    new[] { "Total C3", "5" },
                    new[] { "Total Pune", "5" },
                };
                for (int r = 0; r < expected.Length; r++)
                {
                    // Row 0 and column 0 stay empty, since the report starts at sheet row 1 and
                    // column 1; hence both offsets of one.
                    IRow row = sheet.GetRow(r + 1);
                    for (int c = 0; c < 2; c++)
                    {
                        ICell cell = row.GetCell(c + 1);
                        // Numeric cells are compared by their text, so 50 reads "50". A missing
                        // cell counts as empty, as in a group header's Quantity cell.
                        string text = cell == null ? "" : cell.CellType == CellType.Numeric ? cell.NumericCellValue.ToString() : cell.StringCellValue;
                        Assert.Equal(expected[r][c], text);
                    }
                }
                Assert.True(sheet.GetRow(1).GetCell(1).CellStyle.GetFont(sheet.Workbook).IsBold);
                // Row 3 holds NIFTY, and its Quantity cell is right-aligned from align='right'.
                Assert.Equal(HorizontalAlignment.Right, sheet.GetRow(3).GetCell(2).CellStyle.Alignment);
                // Integer steps give 120, then 30720, then 4388; this is expected of the 120px
                // Symbol column.
                Assert.Equal(1800 / 15 * 256 / 7, sheet.GetColumnWidth(1));
                // The "Client: C1" header on sheet row 2 is one cell merged across both data
                // columns.
                Assert.Contains(sheet.MergedRegions, m => m.FirstRow == 2 && m.FirstColumn == 1 && m.LastColumn == 2);
            }
        }
    }
}
