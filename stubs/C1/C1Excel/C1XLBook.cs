// Stand-in for ComponentOne's C1.C1Excel (not available here): the members this project calls,
// writing a real workbook through NPOI on Save (.xlsx for that extension, else .xls).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace C1.C1Excel
{
    public enum CompatibilityMode { Excel97, Excel2007 }

    public enum XLAlignHorzEnum { General, Left, Center, Right }

    public class C1XLBook
    {
        private readonly XLSheetCollection sheets = new XLSheetCollection();

        public C1XLBook()
        {
            DefaultFont = new Font("Arial", 10);
        }

        public XLSheetCollection Sheets { get { return sheets; } }

        public CompatibilityMode CompatibilityMode { get; set; }

        public Font DefaultFont { get; set; }

        public void Clear()
        {
            sheets.Clear();
        }

        /// <summary>At 96 dots per inch a pixel is 15 twips.</summary>
        public static int PixelsToTwips(double pixels)
        {
            return (int)Math.Round(pixels * 15);
        }

        public void Save(string fileName)
        {
            IWorkbook workbook = string.Equals(Path.GetExtension(fileName), ".xlsx", StringComparison.OrdinalIgnoreCase)
                ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            Dictionary<XLStyle, ICellStyle> styles = new Dictionary<XLStyle, ICellStyle>();
            foreach (XLSheet xlSheet in sheets)
            {
                ISheet sheet = workbook.CreateSheet(xlSheet.Name);
                foreach (KeyValuePair<int, XLColumn> column in xlSheet.Columns.Items)
                    sheet.SetColumnWidth(column.Key, Math.Min(255 * 256, (int)(column.Value.Width / 15.0 / 7 * 256)));
                foreach (KeyValuePair<long, XLCell> entry in xlSheet.Cells)
                {
                    int rowIndex = (int)(entry.Key >> 32), colIndex = (int)(entry.Key & 0xFFFFFFFF);
                    IRow row = sheet.GetRow(rowIndex) ?? sheet.CreateRow(rowIndex);
                    ICell cell = row.CreateCell(colIndex);
                    SetValue(cell, entry.Value.Value);
                    if (entry.Value.Style != null)
                        cell.CellStyle = GetStyle(workbook, styles, entry.Value.Style);
                }
                foreach (int[] range in xlSheet.MergedCells.Ranges)
                {
                    if (range[2] * range[3] > 1)
                        sheet.AddMergedRegion(new CellRangeAddress(range[0], range[0] + range[2] - 1, range[1], range[1] + range[3] - 1));
                }
            }
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                workbook.Write(stream);
        }

        private static void SetValue(ICell cell, object value)
        {
            if (value == null || value == DBNull.Value)
                return;
            if (value is DateTime)
                cell.SetCellValue((DateTime)value);
            else if (value is bool)
                cell.SetCellValue((bool)value);
            else if (value is IConvertible && !(value is string) && !(value is char) && !(value is Enum))
                cell.SetCellValue(Convert.ToDouble(value));
            else
                cell.SetCellValue(value.ToString());
        }

        private ICellStyle GetStyle(IWorkbook workbook, Dictionary<XLStyle, ICellStyle> styles, XLStyle xlStyle)
        {
            ICellStyle style;
            if (styles.TryGetValue(xlStyle, out style))
                return style;
            style = workbook.CreateCellStyle();
            switch (xlStyle.AlignHorz)
            {
                case XLAlignHorzEnum.Left: style.Alignment = HorizontalAlignment.Left; break;
                case XLAlignHorzEnum.Center: style.Alignment = HorizontalAlignment.Center; break;
                case XLAlignHorzEnum.Right: style.Alignment = HorizontalAlignment.Right; break;
            }
            if (xlStyle.Font != null)
            {
                IFont font = workbook.CreateFont();
                font.FontName = xlStyle.Font.Name;
                font.FontHeightInPoints = xlStyle.Font.SizeInPoints;
                font.IsBold = xlStyle.Font.Bold;
                font.IsItalic = xlStyle.Font.Italic;
                style.SetFont(font);
            }
            if (!string.IsNullOrEmpty(xlStyle.Format))
                style.DataFormat = workbook.CreateDataFormat().GetFormat(xlStyle.Format);
            styles[xlStyle] = style;
            return style;
        }
    }

    public class XLSheetCollection : List<XLSheet>
    {
        public XLSheet Add(string name)
        {
            XLSheet sheet = new XLSheet(name);
            Add(sheet);
            return sheet;
        }
    }

    public class XLSheet
    {
        internal readonly SortedDictionary<long, XLCell> Cells = new SortedDictionary<long, XLCell>();
        private readonly XLColumnCollection columns = new XLColumnCollection();
        private readonly XLCellRangeCollection mergedCells = new XLCellRangeCollection();

        public XLSheet(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public XLColumnCollection Columns { get { return columns; } }

        public XLCellRangeCollection MergedCells { get { return mergedCells; } }

        public XLCell this[int row, int col]
        {
            get
            {
                long key = ((long)row << 32) | (uint)col;
                XLCell cell;
                if (!Cells.TryGetValue(key, out cell))
                    Cells[key] = cell = new XLCell();
                return cell;
            }
        }
    }

    public class XLCell
    {
        public object Value { get; set; }
        public XLStyle Style { get; set; }
    }

    public class XLColumn
    {
        /// <summary>Width in twips.</summary>
        public int Width { get; set; }
    }

    public class XLColumnCollection
    {
        internal readonly SortedDictionary<int, XLColumn> Items = new SortedDictionary<int, XLColumn>();

        public XLColumn this[int index]
        {
            get
            {
                XLColumn column;
                if (!Items.TryGetValue(index, out column))
                    Items[index] = column = new XLColumn();
                return column;
            }
        }
    }

    public class XLCellRangeCollection
    {
        internal readonly List<int[]> Ranges = new List<int[]>();

        public void Add(int rowFrom, int colFrom, int rowCount, int colCount)
        {
            Ranges.Add(new[] { rowFrom, colFrom, rowCount, colCount });
        }
    }

    public class XLStyle
    {
        public XLStyle(C1XLBook book)
        {
        }

        public XLAlignHorzEnum AlignHorz { get; set; }
        public Font Font { get; set; }
        public string Format { get; set; }
    }
}
