// Stand-in for ComponentOne's C1.Win.C1FlexGrid (not available here): a grid control that keeps
// its cells, columns and row styles and paints them, with the members this project calls.
// ColumnInfo and StyleInfo take the designer's text forms: "…Columns:0{Name:"No";Caption:"No";
// Width:30;}\t1{…}" and "Normal{BackColor:White;ForeColor:Black;}\tErrorRow{BackColor:Red;}".
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    public enum VisualStyle { Custom, Office2007Black }
    public enum FocusRectEnum { None, Light, Heavy }
    public enum AllowResizingEnum { None, Columns, Rows, Both }
    public enum AllowSortingEnum { None, SingleColumn }
    public enum AllowFreezingEnum { None, Columns, Rows, Both }
    public enum AutoSearchEnum { None, FromTop, FromCursor }
    [Flags] public enum EditFlags { None = 0 }
    public enum KeyActionEnum { None, MoveDown, MoveAcross }
    public enum SelectionModeEnum { Default, Cell, Row }

    public class C1FlexGrid : Control, ISupportInitialize
    {
        internal readonly List<object[]> Cells = new List<object[]>();
        private readonly RowCollection rows;
        private readonly ColumnCollection cols;
        private readonly CellStyleCollection styles = new CellStyleCollection();

        public C1FlexGrid()
        {
            rows = new RowCollection(this);
            cols = new ColumnCollection(this);
            // The grid starts with one fixed row and no columns. C1FlexGrid starts with 50 rows
            // and 10 columns, one of each fixed, so code here must set Rows.Count and Cols.Count,
            // or ColumnInfo, before filling cells.
            rows.Count = 1;
            rows.Fixed = 1;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
        }

        public RowCollection Rows { get { return rows; } }
        public ColumnCollection Cols { get { return cols; } }
        public CellStyleCollection Styles { get { return styles; } }

        public object this[int row, int col]
        {
            // Reading outside the grid gives null here, and writing past the last column adds
            // columns, where C1FlexGrid fails for an index out of range. A row index past the end
            // still throws from the list.
            get { return row < Cells.Count && col < Cells[row].Length ? Cells[row][col] : null; }
            set
            {
                if (col >= cols.Count) cols.Count = col + 1;
                Cells[row][col] = value;
                Invalidate();
            }
        }

        /// <summary>The selected row (-1 when none), as a click sets it.</summary>
        public int RowSel { get; set; }

        /// <summary>
        /// These settings, and VisualStyle, are only stored. The grid never edits, adds or deletes
        /// rows, sorts, resizes, freezes or searches, as C1FlexGrid does when these are switched
        /// on.
        /// </summary>
        public bool ExtendLastCol { get; set; }
        public bool AllowEditing { get; set; }
        public bool AllowAddNew { get; set; }
        public bool AllowDelete { get; set; }
        public FocusRectEnum FocusRect { get; set; }
        public AllowResizingEnum AllowResizing { get; set; }
        public AllowSortingEnum AllowSorting { get; set; }
        public AllowFreezingEnum AllowFreezing { get; set; }
        public AutoSearchEnum AutoSearch { get; set; }
        public EditFlags EditOptions { get; set; }
        public KeyActionEnum KeyActionTab { get; set; }
        public SelectionModeEnum SelectionMode { get; set; }
        public VisualStyle VisualStyle { get; set; }

        /// <summary>
        /// This has a setter only, and it takes just Name, Caption and Width from each entry. Any
        /// other column settings in the designer text are dropped, unlike C1FlexGrid, which reads
        /// and writes all of them.
        /// </summary>
        public string ColumnInfo
        {
            set
            {
                foreach (Match entry in Regex.Matches(value ?? "", @"(\d+)\{([^}]*)\}"))
                {
                    Column column = cols[int.Parse(entry.Groups[1].Value)];
                    Dictionary<string, string> props = Properties(entry.Groups[2].Value);
                    string text;
                    if (props.TryGetValue("Name", out text)) column.Name = text;
                    if (props.TryGetValue("Caption", out text)) column.Caption = text;
                    if (props.TryGetValue("Width", out text)) column.Width = int.Parse(text);
                }
            }
        }

        /// <summary>
        /// This has a setter only, and it takes just BackColor and ForeColor, as a known colour
        /// name or as "r,g,b". Fonts, alignment and other style settings in the text are dropped,
        /// unlike C1FlexGrid.
        /// </summary>
        public string StyleInfo
        {
            set
            {
                foreach (Match entry in Regex.Matches(value ?? "", @"(\w+)\{([^}]*)\}"))
                {
                    CellStyle style = styles.Add(entry.Groups[1].Value);
                    Dictionary<string, string> props = Properties(entry.Groups[2].Value);
                    string text;
                    if (props.TryGetValue("BackColor", out text)) style.BackColor = ToColor(text, style.BackColor);
                    if (props.TryGetValue("ForeColor", out text)) style.ForeColor = ToColor(text, style.ForeColor);
                }
            }
        }

        private static Dictionary<string, string> Properties(string body)
        {
            Dictionary<string, string> props = new Dictionary<string, string>();
            foreach (Match p in Regex.Matches(body, "(\\w+):(\"[^\"]*\"|[^;]*);"))
                props[p.Groups[1].Value] = p.Groups[2].Value.Trim('"');
            return props;
        }

        private static Color ToColor(string text, Color fallback)
        {
            Match rgb = Regex.Match(text, @"^(\d+),\s*(\d+),\s*(\d+)$");
            if (rgb.Success)
                return Color.FromArgb(int.Parse(rgb.Groups[1].Value), int.Parse(rgb.Groups[2].Value), int.Parse(rgb.Groups[3].Value));
            Color named = Color.FromName(text);
            return named.IsKnownColor ? named : fallback;
        }

        /// <summary>Widens every column to its widest caption or cell text.</summary>
        public void AutoSizeCols()
        {
            for (int c = 0; c < cols.Count; c++)
            {
                int width = TextRenderer.MeasureText(cols[c].Caption ?? "", Font).Width;
                for (int r = 0; r < rows.Count; r++)
                    width = Math.Max(width, TextRenderer.MeasureText(Convert.ToString(this[r, c]), Font).Width);
                cols[c].Width = width + 8;
            }
            Invalidate();
        }

        public void BeginInit() { }
        public void EndInit() { Invalidate(); }

        /// <summary>
        /// The row is found from y alone, because this grid has no scroll bars. Rows below the
        /// control's height can't be reached or seen, and clicks always pick a whole row whatever
        /// SelectionMode says.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int row = e.Y / Math.Max(1, rows.DefaultSize);
            RowSel = row < rows.Count ? row : -1;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int height = Math.Max(1, rows.DefaultSize);
            for (int r = 0; r < rows.Count; r++)
            {
                // Only fixed rows take the Fixed style. Cols.Fixed is never read, so fixed columns
                // paint like data cells here, unlike C1FlexGrid.
                CellStyle style = r < rows.Fixed ? styles["Fixed"] : rows[r].Style ?? styles["Normal"];
                int x = 0, y = r * height;
                for (int c = 0; c < cols.Count; c++)
                {
                    int width = ExtendLastCol && c == cols.Count - 1 ? Math.Max(cols[c].Width, Width - x) : cols[c].Width;
                    Rectangle cell = new Rectangle(x, y, width, height);
                    using (Brush back = new SolidBrush(r == RowSel && r >= rows.Fixed ? SystemColors.Highlight : style.BackColor))
                        g.FillRectangle(back, cell);
                    g.DrawRectangle(Pens.Silver, cell);
                    string text = r < rows.Fixed && this[r, c] == null ? cols[c].Caption : Convert.ToString(this[r, c]);
                    TextRenderer.DrawText(g, text, Font, cell, r == RowSel && r >= rows.Fixed ? SystemColors.HighlightText : style.ForeColor,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                    x += width;
                }
            }
        }
    }

    public class RowCollection : IEnumerable<Row>
    {
        private readonly C1FlexGrid grid;
        private readonly List<Row> rows = new List<Row>();

        internal RowCollection(C1FlexGrid grid)
        {
            this.grid = grid;
            DefaultSize = 17;
        }

        public int Count
        {
            get { return rows.Count; }
            set
            {
                while (rows.Count > value)
                {
                    rows.RemoveAt(rows.Count - 1);
                    grid.Cells.RemoveAt(grid.Cells.Count - 1);
                }
                while (rows.Count < value)
                {
                    rows.Add(new Row(grid, rows.Count));
                    grid.Cells.Add(new object[grid.Cols.Count]);
                }
                grid.Invalidate();
            }
        }

        public int Fixed { get; set; }
        public int DefaultSize { get; set; }

        public Row this[int index] { get { return rows[index]; } }

        public IEnumerator<Row> GetEnumerator() { return rows.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Row
    {
        private readonly C1FlexGrid grid;

        internal Row(C1FlexGrid grid, int index)
        {
            this.grid = grid;
            Index = index;
        }

        public int Index { get; private set; }
        public CellStyle Style { get; set; }
        public object UserData { get; set; }

        public object this[int col]
        {
            get { return grid[Index, col]; }
            set { grid[Index, col] = value; }
        }

        /// <summary>The cell of the column with this name.</summary>
        public object this[string colName]
        {
            get { return grid[Index, grid.Cols[colName].Index]; }
            set { grid[Index, grid.Cols[colName].Index] = value; }
        }
    }

    public class ColumnCollection
    {
        private readonly C1FlexGrid grid;
        private readonly List<Column> cols = new List<Column>();

        internal ColumnCollection(C1FlexGrid grid)
        {
            this.grid = grid;
        }

        public int Count
        {
            get { return cols.Count; }
            set
            {
                while (cols.Count < value)
                    cols.Add(new Column { Index = cols.Count, Width = 60 });
                if (cols.Count > value)
                    cols.RemoveRange(value, cols.Count - value);
                for (int r = 0; r < grid.Cells.Count; r++)
                {
                    object[] cells = grid.Cells[r];
                    Array.Resize(ref cells, value);
                    grid.Cells[r] = cells;
                }
            }
        }

        public int Fixed { get; set; }

        public Column this[int index]
        {
            get
            {
                if (index >= cols.Count) Count = index + 1;
                return cols[index];
            }
        }

        public Column this[string name]
        {
            get
            {
                Column column = cols.Find(c => c.Name == name);
                if (column == null) throw new ArgumentException("No column named " + name);
                return column;
            }
        }
    }

    public class Column
    {
        public int Index { get; internal set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
    }

    public class CellStyle
    {
        public string Name { get; internal set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
    }

    public class CellStyleCollection
    {
        private readonly Dictionary<string, CellStyle> styles = new Dictionary<string, CellStyle>();

        internal CellStyleCollection()
        {
            Add("Normal");
            Add("Fixed").BackColor = SystemColors.Control;
        }

        public CellStyle this[string name] { get { return styles[name]; } }

        internal CellStyle Add(string name)
        {
            CellStyle style;
            if (!styles.TryGetValue(name, out style))
                styles[name] = style = new CellStyle { Name = name, BackColor = SystemColors.Window, ForeColor = SystemColors.WindowText };
            return style;
        }
    }
}
