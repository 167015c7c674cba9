// Stand-in for ComponentOne's C1.C1Excel (not available here): the members this project calls,
// writing a real workbook through NPOI on Save (.xlsx for that extension, else .xls), with the
// styles' alignment, fonts, colours, borders and number formats, row heights, and pictures (an
// Image as a cell's value, or a picture shape placed in twips).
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

    public enum XLAlignVertEnum { Undefined, Top }

    public enum XLLineStyleEnum { None, Thin }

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
                foreach (KeyValuePair<int, XLRow> height in xlSheet.Rows.Items)
                    (sheet.GetRow(height.Key) ?? sheet.CreateRow(height.Key)).HeightInPoints = height.Value.Height / 20f;
                foreach (KeyValuePair<long, XLCell> entry in xlSheet.Cells)
                {
                    int rowIndex = (int)(entry.Key >> 32), colIndex = (int)(entry.Key & 0xFFFFFFFF);
                    IRow row = sheet.GetRow(rowIndex) ?? sheet.CreateRow(rowIndex);
                    ICell cell = row.CreateCell(colIndex);
                    // An Image value is placed as a picture from this cell's top-left corner and
                    // the cell is left without a value. The picture is stretched over whole cells,
                    // so its size rounds up to the column and row borders, where C1Excel keeps the
                    // image at its own size.
                    if (entry.Value.Value is Image)
                        AddPicture(workbook, sheet, xlSheet, (Image)entry.Value.Value, colIndex, rowIndex,
                            PixelsToTwips(((Image)entry.Value.Value).Width), PixelsToTwips(((Image)entry.Value.Value).Height));
                    else
                        SetValue(cell, entry.Value.Value);
                    if (entry.Value.Style != null)
                        cell.CellStyle = GetStyle(workbook, styles, entry.Value.Style);
                }
                // A shape's Left and Top only choose the cell it starts in, and the offset inside
                // that cell is dropped. AddPicture then stretches the picture over whole cells, so
                // its place and size snap to the cell grid, where C1Excel keeps the position and
                // size in twips as given.
                foreach (XLPictureShape shape in xlSheet.Shapes)
                {
                    int col = 0, row = 0;
                    for (int x = shape.Left; x >= xlSheet.Columns[col].WidthOrDefault; col++) x -= xlSheet.Columns[col].WidthOrDefault;
                    for (int y = shape.Top; y >= xlSheet.Rows[row].HeightOrDefault(xlSheet); row++) y -= xlSheet.Rows[row].HeightOrDefault(xlSheet);
                    AddPicture(workbook, sheet, xlSheet, shape.Image, col, row, shape.Width, shape.Height);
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

        /// <summary>A picture from the cell at (col, row), over as many cells as its size in twips takes.</summary>
        private static void AddPicture(IWorkbook workbook, ISheet sheet, XLSheet xlSheet, Image image, int col, int row, int width, int height)
        {
            byte[] png;
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }
            int lastCol = col, lastRow = row;
            for (width -= xlSheet.Columns[col].WidthOrDefault; width > 0; width -= xlSheet.Columns[++lastCol].WidthOrDefault) { }
            for (height -= xlSheet.Rows[row].HeightOrDefault(xlSheet); height > 0; height -= xlSheet.Rows[++lastRow].HeightOrDefault(xlSheet)) { }
            IDrawing drawing = sheet.DrawingPatriarch ?? sheet.CreateDrawingPatriarch();
            IClientAnchor anchor = drawing.CreateAnchor(0, 0, 0, 0, col, row, lastCol + 1, lastRow + 1);
            drawing.CreatePicture(anchor, workbook.AddPicture(png, PictureType.PNG));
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
                if (!xlStyle.ForeColor.IsEmpty)
                    font.Color = ColorIndex(workbook, xlStyle.ForeColor);
                style.SetFont(font);
            }
            if (!string.IsNullOrEmpty(xlStyle.Format))
                style.DataFormat = workbook.CreateDataFormat().GetFormat(xlStyle.Format);
            if (xlStyle.AlignVert == XLAlignVertEnum.Top)
                style.VerticalAlignment = VerticalAlignment.Top;
            style.BorderTop = Border(xlStyle.BorderTop);
            style.BorderBottom = Border(xlStyle.BorderBottom);
            style.BorderLeft = Border(xlStyle.BorderLeft);
            style.BorderRight = Border(xlStyle.BorderRight);
            style.TopBorderColor = ColorIndex(workbook, xlStyle.BorderColorTop);
            style.BottomBorderColor = ColorIndex(workbook, xlStyle.BorderColorBottom);
            style.LeftBorderColor = ColorIndex(workbook, xlStyle.BorderColorLeft);
            style.RightBorderColor = ColorIndex(workbook, xlStyle.BorderColorRight);
            if (!xlStyle.BackColor.IsEmpty && xlStyle.BackColor.ToArgb() != Color.White.ToArgb())
            {
                style.FillForegroundColor = ColorIndex(workbook, xlStyle.BackColor);
                style.FillPattern = FillPattern.SolidForeground;
            }
            styles[xlStyle] = style;
            return style;
        }

        private static BorderStyle Border(XLLineStyleEnum line)
        {
            return line == XLLineStyleEnum.Thin ? BorderStyle.Thin : BorderStyle.None;
        }

        /// <summary>The workbook palette's nearest colour (black for none).</summary>
        private static short ColorIndex(IWorkbook workbook, Color color)
        {
            // In an .xlsx workbook every colour (font, border and fill) comes out black here, so a
            // coloured background becomes a solid black fill, whereas C1Excel writes the colours
            // as set. An .xls workbook gets the nearest colour of its palette.
            HSSFWorkbook hssf = workbook as HSSFWorkbook;
            if (color.IsEmpty || hssf == null)
                return NPOI.HSSF.Util.HSSFColor.Black.Index;
            return hssf.GetCustomPalette().FindSimilarColor(color.R, color.G, color.B).Indexed;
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
        private readonly XLRowCollection rows = new XLRowCollection();
        private readonly List<XLPictureShape> shapes = new List<XLPictureShape>();

        public XLSheet(string name)
        {
            Name = name;
            DefaultRowHeight = 300;
        }

        public XLRowCollection Rows { get { return rows; } }

        /// <summary>Height in twips of rows whose height is not set.</summary>
        public int DefaultRowHeight { get; set; }

        public List<XLPictureShape> Shapes { get { return shapes; } }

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

        /// <summary>The width, or Excel's default of 64 pixels.</summary>
        internal int WidthOrDefault { get { return Width > 0 ? Width : C1XLBook.PixelsToTwips(64); } }
    }

    public class XLRow
    {
        /// <summary>Height in twips.</summary>
        public int Height { get; set; }

        internal int HeightOrDefault(XLSheet sheet) { return Height > 0 ? Height : sheet.DefaultRowHeight; }
    }

    public class XLRowCollection
    {
        internal readonly SortedDictionary<int, XLRow> Items = new SortedDictionary<int, XLRow>();

        public XLRow this[int index]
        {
            get
            {
                XLRow row;
                if (!Items.TryGetValue(index, out row))
                    Items[index] = row = new XLRow();
                return row;
            }
        }
    }

    /// <summary>A picture placed on the sheet at a position and size in twips.</summary>
    public class XLPictureShape
    {
        public XLPictureShape(XLSheet sheet, Image image, int left, int top, int width, int height)
        {
            Image = image;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public Image Image { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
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
        public XLAlignVertEnum AlignVert { get; set; }
        public Font Font { get; set; }
        public string Format { get; set; }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public XLLineStyleEnum BorderTop { get; set; }
        public XLLineStyleEnum BorderBottom { get; set; }
        public XLLineStyleEnum BorderLeft { get; set; }
        public XLLineStyleEnum BorderRight { get; set; }
        public Color BorderColorTop { get; set; }
        public Color BorderColorBottom { get; set; }
        public Color BorderColorLeft { get; set; }
        public Color BorderColorRight { get; set; }

        /// <summary>A separate style with the same settings.</summary>
        public XLStyle Clone()
        {
            return (XLStyle)MemberwiseClone();
        }
    }
}
