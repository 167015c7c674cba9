// Stand-in for ComponentOne's C1.Win.C1TrueDBGrid (not available here): a grid control bound to
// a DataView, with the members this project uses. In the GroupBy view the columns dragged to
// the group bar (or added to GroupedColumns) group the rows, in the DataView's order, into group
// rows that expand and collapse, show their columns' aggregates, and start as the column's
// GroupInfo.OutlineMode says. It paints the group bar, headings, filter bar, rows and column
// footers; a heading click, a drag of a heading to the group bar or along the headings and a
// drag of a heading's border raise HeadClick, GroupColMove, ColMove and ColResize before the
// change is made, and text typed in the filter bar filters the DataView and raises AfterFilter.
// Printing and ExportToPDF lay the grid out as shown (GridPrinter.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace C1.Win.C1TrueDBGrid.BaseGrid
{
    public abstract class Frame : Control
    {
        /// <summary>The number of data rows (the DataView's count).</summary>
        public abstract int RowCount { get; }
    }
}

namespace C1.Win.C1TrueDBGrid
{
    public class C1TrueDBGrid : BaseGrid.Frame, ISupportInitialize
    {
        private const int GroupIndent = 16, RecordSelectorWidth = 16, ResizeMargin = 3;

        private DataView view;
        private readonly C1DataColumnCollection columns;
        private readonly GroupedColumnCollection groupedColumns;
        private readonly SplitCollection splits;
        private readonly ViewRowList rows = new ViewRowList();
        private readonly Dictionary<string, bool> expandedGroups = new Dictionary<string, bool>();
        private readonly VScrollBar vScroll = new VScrollBar { Dock = DockStyle.Right, Visible = false };
        private readonly HScrollBar hScroll = new HScrollBar { Dock = DockStyle.Bottom, Visible = false };
        private readonly TextBox filterEditor = new TextBox { Visible = false, BorderStyle = BorderStyle.None };
        private C1DataColumn filterColumn;
        private bool rowsDirty = true, filtering;
        private C1DisplayColumn pressedColumn, resizingColumn;
        private C1DataColumn pressedGroup;
        private Point pressedAt;
        private bool dragging;
        private readonly List<Rectangle> groupBoxes = new List<Rectangle>();

        public C1TrueDBGrid()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            Style = new Style();
            HeadingStyle = new Style(Style) { BackColor = SystemColors.Control, ForeColor = SystemColors.ControlText };
            FooterStyle = new Style(Style) { BackColor = SystemColors.Control, ForeColor = SystemColors.ControlText };
            GroupStyle = new Style(Style) { BackColor = SystemColors.ControlLight };
            EvenRowStyle = new Style(Style);
            OddRowStyle = new Style(Style);
            columns = new C1DataColumnCollection(this);
            groupedColumns = new GroupedColumnCollection(this);
            splits = new SplitCollection(this);
            SelectedCols = new SelectedColumnCollection(this);
            SelectedRows = new SelectedRowCollection(this);
            PrintInfo = new PrintInfo(this);
            PreviewInfo = new PreviewInfo();
            Images = new List<Image>();
            RowDivider = new GridLines();
            GroupByAreaVisible = true;
            GroupByCaption = string.Empty;
            AllowSort = true;
            MarqueeStyle = MarqueeEnum.DottedRowBorder;
            Row = -1;
            Col = -1;
            vScroll.Scroll += (s, e) => Invalidate();
            hScroll.Scroll += (s, e) => Invalidate();
            filterEditor.KeyDown += filterEditor_KeyDown;
            filterEditor.Leave += (s, e) => commitFilter();
            Controls.Add(vScroll);
            Controls.Add(hScroll);
            Controls.Add(filterEditor);
        }

        #region Properties

        internal Style Style { get; private set; }
        internal Style GroupStyle { get; private set; }
        internal DataView View { get { return view; } }

        public Style HeadingStyle { get; private set; }
        public Style FooterStyle { get; private set; }
        public Style EvenRowStyle { get; private set; }
        public Style OddRowStyle { get; private set; }
        public GridLines RowDivider { get; private set; }
        public C1DataColumnCollection Columns { get { return columns; } }
        public GroupedColumnCollection GroupedColumns { get { return groupedColumns; } }
        /// <summary>
        /// Only the first split is laid out, painted and hit-tested here, while C1TrueDBGrid can
        /// show several splits side by side.
        /// </summary>
        public SplitCollection Splits { get { return splits; } }
        public SelectedColumnCollection SelectedCols { get; private set; }
        public SelectedRowCollection SelectedRows { get; private set; }
        public PrintInfo PrintInfo { get; private set; }
        public PreviewInfo PreviewInfo { get; private set; }
        public List<Image> Images { get; private set; }

        public bool AllowSort { get; set; }
        /// <summary>
        /// This is only stored. Cells are never edited here, whereas C1TrueDBGrid lets the user
        /// edit them while AllowUpdate is true.
        /// </summary>
        public bool AllowUpdate { get; set; }
        public bool AlternatingRows { get { return alternatingRows; } set { alternatingRows = value; Invalidate(); } }
        public bool ColumnFooters { get { return columnFooters; } set { columnFooters = value; Invalidate(); } }
        public bool FilterBar { get { return filterBar; } set { filterBar = value; Invalidate(); } }
        public bool RecordSelectors { get { return recordSelectors; } set { recordSelectors = value; Invalidate(); } }
        public bool GroupByAreaVisible { get { return groupByAreaVisible; } set { groupByAreaVisible = value; Invalidate(); } }
        public string GroupByCaption { get; set; }
        public MarqueeEnum MarqueeStyle { get { return marqueeStyle; } set { marqueeStyle = value; Invalidate(); } }
        /// <summary>
        /// This is only stored. Every row is one font height plus 6 pixels tall and can't be sized
        /// by dragging, unlike C1TrueDBGrid.
        /// </summary>
        public RowSizingEnum AllowRowSizing { get; set; }
        /// <summary>
        /// This is only stored. The designer layout that C1TrueDBGrid restores from it (styles,
        /// splits and column settings) is never applied here, so any such setting the form depends
        /// on must be made in code.
        /// </summary>
        public string PropBag { get; set; }
        private bool alternatingRows, columnFooters, filterBar, recordSelectors, groupByAreaVisible;
        private MarqueeEnum marqueeStyle;

        public DataViewEnum DataView
        {
            get { return dataView; }
            set { dataView = value; RowsChanged(); }
        }
        private DataViewEnum dataView;

        /// <summary>The bound DataView (a DataTable binds through its default view).</summary>
        public object DataSource
        {
            get { return view; }
        }

        /// <summary>The current column (display index) and row (index in the split's rows).</summary>
        public int Col { get; set; }
        public int Row { get { return row; } set { row = value; Invalidate(); } }
        private int row;

        public override int RowCount { get { return view == null ? 0 : view.Count; } }

        /// <summary>A cell's value by its data row and column caption.</summary>
        public object this[int row, string column]
        {
            get { return columns[column].CellValue(row); }
        }

        internal ViewRowList ViewRows
        {
            get
            {
                if (rowsDirty) buildRows();
                return rows;
            }
        }

        internal int HorizontalScroll
        {
            get { return hScroll.Value; }
            set { hScroll.Value = Math.Max(hScroll.Minimum, Math.Min(value, hScroll.Maximum)); Invalidate(); }
        }

        #endregion

        #region Binding

        /// <summary>
        /// The dataMember argument is ignored, and dataSource must be a DataTable, a DataView or
        /// null, since anything else fails the cast. C1TrueDBGrid also binds a DataSet's table or
        /// other lists through dataMember.
        /// </summary>
        public void SetDataBinding(object dataSource, string dataMember, bool holdFields)
        {
            if (view != null) view.ListChanged -= view_ListChanged;
            DataTable table = dataSource as DataTable;
            view = table != null ? table.DefaultView : (DataView)dataSource;
            if (view != null) view.ListChanged += view_ListChanged;
            Rebind(holdFields);
        }

        /// <summary>With holdFields the columns stay (those whose field left the data go); else they are made anew.</summary>
        public void Rebind(bool holdFields)
        {
            if (!holdFields || columns.Count == 0)
            {
                ClearColumns();
                if (view != null)
                    foreach (DataColumn field in view.Table.Columns)
                        addColumn(new C1DataColumn(this, field));
            }
            else
            {
                foreach (C1DataColumn column in columns.ToList())
                    if (view == null || !view.Table.Columns.Contains(column.Field.ColumnName) || view.Table.Columns[column.Field.ColumnName] != column.Field)
                        RemoveColumn(column);
            }
            RowsChanged();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        private void addColumn(C1DataColumn column)
        {
            columns.Items.Add(column);
            splits[0].DisplayColumns.Items.Add(new C1DisplayColumn(this, column));
        }

        internal void RemoveColumn(C1DataColumn column)
        {
            columns.Items.Remove(column);
            splits[0].DisplayColumns.Items.RemoveAll(d => d.DataColumn == column);
            groupedColumns.Items.Remove(column);
            SelectedCols.Remove(column);
            RowsChanged();
        }

        internal void ClearColumns()
        {
            columns.Items.Clear();
            splits[0].DisplayColumns.Items.Clear();
            groupedColumns.Items.Clear();
            SelectedCols.Clear();
            expandedGroups.Clear();
            RowsChanged();
        }

        private void view_ListChanged(object sender, ListChangedEventArgs e)
        {
            RowsChanged();
        }

        internal void RowsChanged()
        {
            rowsDirty = true;
            Invalidate();
        }

        /// <summary>
        /// Data rows in the DataView's order; in the GroupBy view each run of rows with one value
        /// of a grouped column (or one month, year or first letter, by its interval) gets a group
        /// row, and an expanded group shows the next level's groups or its data rows.
        /// </summary>
        private void buildRows()
        {
            rowsDirty = false;
            rows.Items.Clear();
            if (view == null) return;
            if (dataView == DataViewEnum.GroupBy && groupedColumns.Count > 0)
                addGroups(0, 0, view.Count - 1, string.Empty);
            else
                for (int i = 0; i < view.Count; i++)
                    rows.Items.Add(new BaseGrid.ViewRow(RowTypeEnum.DataRow, i));
        }

        private void addGroups(int level, int start, int end, string parentKey)
        {
            C1DataColumn column = groupedColumns[level];
            for (int i = start; i <= end; )
            {
                string text = groupText(column, i);
                int last = i;
                while (last < end && groupText(column, last + 1) == text) last++;
                string key = parentKey + "\u0001" + column.Field.ColumnName + "\u0002" + text;
                bool expanded;
                if (!expandedGroups.TryGetValue(key, out expanded))
                    expanded = column.GroupInfo.OutlineMode != OutlineModeEnum.StartCollapsed;
                rows.Items.Add(new GroupRow(level, i, last, text, key, expanded));
                if (expanded && level + 1 < groupedColumns.Count)
                    addGroups(level + 1, i, last, key);
                else if (expanded)
                    for (int k = i; k <= last; k++)
                        rows.Items.Add(new BaseGrid.ViewRow(RowTypeEnum.DataRow, k));
                i = last + 1;
            }
        }

        private static string groupText(C1DataColumn column, int row)
        {
            object value = column.CellValue(row);
            switch (column.GroupInfo.Interval)
            {
                case GroupIntervalEnum.Month:
                    return value is DateTime ? ((DateTime)value).ToString("MMMM yyyy", CultureInfo.CurrentCulture) : column.CellText(row);
                case GroupIntervalEnum.Year:
                    return value is DateTime ? ((DateTime)value).Year.ToString(CultureInfo.CurrentCulture) : column.CellText(row);
                case GroupIntervalEnum.Alphabetical:
                    string s = column.CellText(row);
                    return s.Length > 0 ? s.Substring(0, 1).ToUpper(CultureInfo.CurrentCulture) : s;
                default:
                    return column.CellText(row);
            }
        }

        public void CollapseGroupRow(int row)
        {
            setExpanded(row, false);
        }

        public void ExpandGroupRow(int row)
        {
            setExpanded(row, true);
        }

        private void setExpanded(int row, bool expanded)
        {
            GroupRow group = ViewRows[row] as GroupRow;
            if (group == null) return;
            expandedGroups[group.Key] = expanded;
            RowsChanged();
        }

        /// <summary>
        /// The group aggregate of a column as shown in a group row: over the group's data rows,
        /// NULLs and values that are not numbers left out (Count counts every row).
        /// </summary>
        internal string GroupAggregate(C1DataColumn column, GroupRow group)
        {
            if (column.Aggregate == AggregateEnum.None) return string.Empty;
            if (column.Aggregate == AggregateEnum.Count) return group.Count.ToString(CultureInfo.CurrentCulture);
            List<double> values = new List<double>();
            for (int i = group.StartIndex; i <= group.EndIndex; i++)
            {
                object value = column.CellValue(i);
                if (value is IConvertible && !(value is string) && !(value is DateTime) && !(value is DBNull))
                    values.Add(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            if (values.Count == 0) return string.Empty;
            double result = column.Aggregate == AggregateEnum.Sum ? values.Sum()
                : column.Aggregate == AggregateEnum.Average ? values.Average()
                : column.Aggregate == AggregateEnum.Max ? values.Max() : values.Min();
            return column.Format(result);
        }

        #endregion

        #region Filter bar

        /// <summary>
        /// Filters the DataView by every column's filter text: rows whose value starts with it.
        /// </summary>
        internal void ApplyFilter()
        {
            if (view == null || filtering) return;
            List<string> conditions = new List<string>();
            foreach (C1DataColumn column in columns)
            {
                if (column.FilterText.Length == 0) continue;
                string field = "[" + column.Field.ColumnName.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
                if (column.DataType != typeof(string)) field = "Convert(" + field + ", 'System.String')";
                conditions.Add(field + " LIKE '" + likeText(column.FilterText) + "*'");
            }
            view.RowFilter = string.Join(" AND ", conditions.ToArray());
            OnAfterFilter(new FilterEventArgs());
        }

        private static string likeText(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']') sb.Append('[').Append(c).Append(']');
                else if (c == '\'') sb.Append("''");
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private void showFilterEditor(int displayIndex)
        {
            C1DisplayColumn dc = splits[0].DisplayColumns[displayIndex];
            filterColumn = dc.DataColumn;
            filterEditor.Bounds = new Rectangle(columnLeft(displayIndex) + 1, filterTop + 2, dc.Width - 2, rowHeight - 4);
            filterEditor.Font = Style.Font;
            filterEditor.Text = filterColumn.FilterText;
            filterEditor.Visible = true;
            filterEditor.Focus();
        }

        private void filterEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) { commitFilter(); e.Handled = true; }
            else if (e.KeyCode == Keys.Escape) { filterColumn = null; filterEditor.Visible = false; }
        }

        private void commitFilter()
        {
            if (filterColumn == null) return;
            C1DataColumn column = filterColumn;
            filterColumn = null;
            filterEditor.Visible = false;
            if (column.FilterText != filterEditor.Text)
                column.FilterText = filterEditor.Text;
        }

        #endregion

        #region Events the derived grid overrides

        protected virtual void OnAfterFilter(FilterEventArgs e)
        {
        }

        protected virtual void OnHeadClick(ColEventArgs e)
        {
        }

        protected virtual void OnColMove(ColMoveEventArgs e)
        {
        }

        protected virtual void OnGroupColMove(GroupColMoveEventArgs e)
        {
        }

        protected virtual void OnColResize(ColResizeEventArgs e)
        {
        }

        #endregion

        #region Layout

        private int rowHeight { get { return FontHeight + 6; } }
        private int groupAreaHeight { get { return dataView == DataViewEnum.GroupBy && groupByAreaVisible ? rowHeight + 12 : 0; } }
        private int headerTop { get { return groupAreaHeight; } }
        private int filterTop { get { return headerTop + rowHeight; } }
        private int dataTop { get { return filterTop + (filterBar ? rowHeight : 0); } }
        private int footerTop { get { return ClientSize.Height - (hScroll.Visible ? hScroll.Height : 0) - (columnFooters ? rowHeight : 0); } }
        private int visibleRows { get { return Math.Max(1, (footerTop - dataTop) / rowHeight); } }
        private int firstRow { get { return vScroll.Visible ? vScroll.Value : 0; } }
        private int dataLeft { get { return recordSelectors ? RecordSelectorWidth : 0; } }

        private int columnLeft(int displayIndex)
        {
            int x = dataLeft - HorizontalScroll;
            for (int i = 0; i < displayIndex; i++) x += splits[0].DisplayColumns[i].Width;
            return x;
        }

        internal int TextWidth(string text, Font font)
        {
            return TextRenderer.MeasureText(text ?? string.Empty, font).Width;
        }

        /// <summary>The index in the split's rows of the row at y, or -1 outside the rows.</summary>
        public int RowContaining(int y)
        {
            if (y < dataTop || y >= footerTop) return -1;
            int index = firstRow + (y - dataTop) / rowHeight;
            return index < ViewRows.Count ? index : -1;
        }

        /// <summary>The display index of the column at x, or -1 outside the columns.</summary>
        public int ColContaining(int x)
        {
            for (int i = 0; i < splits[0].DisplayColumns.Count; i++)
            {
                int left = columnLeft(i);
                if (x >= left && x < left + splits[0].DisplayColumns[i].Width) return i;
            }
            return -1;
        }

        private void updateScrollBars()
        {
            int total = splits[0].DisplayColumns.Sum(d => d.Width) + dataLeft;
            hScroll.Visible = total > ClientSize.Width;
            hScroll.Maximum = Math.Max(0, total);
            hScroll.LargeChange = Math.Max(1, ClientSize.Width);
            int count = ViewRows.Count;
            vScroll.Visible = count > visibleRows;
            vScroll.Maximum = Math.Max(0, count - 1);
            vScroll.LargeChange = visibleRows;
        }

        #endregion

        #region Painting

        protected override void OnPaint(PaintEventArgs e)
        {
            updateScrollBars();
            Graphics g = e.Graphics;
            g.Clear(Style.BackColor);
            paintGroupArea(g);
            paintRows(g);
            paintHeadings(g);
            if (columnFooters) paintFooters(g);
            base.OnPaint(e);
        }

        private void paintGroupArea(Graphics g)
        {
            groupBoxes.Clear();
            if (groupAreaHeight == 0) return;
            using (Brush back = new SolidBrush(SystemColors.ControlDark))
                g.FillRectangle(back, 0, 0, ClientSize.Width, groupAreaHeight);
            if (groupedColumns.Count == 0)
            {
                drawText(g, GroupByCaption, Style.Font, SystemColors.ControlLightLight, new Rectangle(6, 0, ClientSize.Width - 12, groupAreaHeight), AlignHorzEnum.Near);
                return;
            }
            int x = 6;
            for (int i = 0; i < groupedColumns.Count; i++)
            {
                Rectangle box = new Rectangle(x, 6 + (i % 2) * 2, TextWidth(groupedColumns[i].Caption, HeadingStyle.Font) + 16, rowHeight);
                fillStyle(g, HeadingStyle, box);
                g.DrawRectangle(SystemPens.ControlDarkDark, box);
                drawText(g, groupedColumns[i].Caption, HeadingStyle.Font, HeadingStyle.ForeColor, box, AlignHorzEnum.Center);
                groupBoxes.Add(box);
                x = box.Right + 8;
            }
        }

        private void paintHeadings(Graphics g)
        {
            C1DisplayColumnCollection display = splits[0].DisplayColumns;
            for (int i = 0; i < display.Count; i++)
            {
                C1DisplayColumn dc = display[i];
                Rectangle cell = new Rectangle(columnLeft(i), headerTop, dc.Width, rowHeight);
                fillStyle(g, dc.HeadingStyle, cell);
                Rectangle text = cell;
                Image image = dc.HeadingStyle.ForegroundImage;
                if (image != null)
                {
                    bool left = dc.HeadingStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.LeftOfText || dc.HeadingStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.Near;
                    int ix = left ? cell.Left + 2 : cell.Right - image.Width - 2;
                    g.DrawImage(image, ix, cell.Top + (cell.Height - image.Height) / 2, image.Width, image.Height);
                    text = left ? new Rectangle(cell.Left + image.Width + 2, cell.Top, cell.Width - image.Width - 2, cell.Height) : new Rectangle(cell.Left, cell.Top, cell.Width - image.Width - 2, cell.Height);
                }
                drawText(g, dc.DataColumn.Caption, dc.HeadingStyle.Font, dc.HeadingStyle.ForeColor, text, dc.HeadingStyle.HorizontalAlignment);
                if (SelectedCols.Contains(dc.DataColumn))
                    using (Brush selected = new SolidBrush(Color.FromArgb(80, SystemColors.Highlight)))
                        g.FillRectangle(selected, cell);
                g.DrawRectangle(SystemPens.ControlDark, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
                if (filterBar)
                {
                    Rectangle filter = new Rectangle(cell.X, filterTop, cell.Width, rowHeight);
                    g.FillRectangle(SystemBrushes.Window, filter);
                    drawText(g, dc.DataColumn.FilterText, Style.Font, SystemColors.WindowText, filter, AlignHorzEnum.Near);
                    g.DrawRectangle(SystemPens.ControlDark, filter.X, filter.Y, filter.Width - 1, filter.Height - 1);
                }
            }
        }

        private void paintRows(Graphics g)
        {
            C1DisplayColumnCollection display = splits[0].DisplayColumns;
            ViewRowList list = ViewRows;
            int last = Math.Min(list.Count, firstRow + visibleRows + 1);
            for (int r = firstRow; r < last; r++)
            {
                int y = dataTop + (r - firstRow) * rowHeight;
                Rectangle line = new Rectangle(dataLeft, y, Math.Max(0, columnLeft(display.Count) - dataLeft), rowHeight);
                GroupRow group = list[r] as GroupRow;
                if (group != null)
                    paintGroupRow(g, group, line);
                else
                    paintDataRow(g, list, r, line);
                if (RowDivider.Style != LineStyleEnum.None)
                    g.DrawLine(SystemPens.ControlDark, line.Left, line.Bottom - 1, line.Right, line.Bottom - 1);
                bool current = r == row && marqueeStyle != MarqueeEnum.NoMarquee;
                if (current && marqueeStyle == MarqueeEnum.HighlightRow || SelectedRows.Contains(r))
                    using (Brush selected = new SolidBrush(Color.FromArgb(90, SystemColors.Highlight)))
                        g.FillRectangle(selected, line);
                else if (current)
                    using (Pen dotted = new Pen(SystemColors.WindowText) { DashStyle = DashStyle.Dot })
                        g.DrawRectangle(dotted, line.X, line.Y, line.Width - 1, line.Height - 1);
                if (recordSelectors)
                    g.FillRectangle(SystemBrushes.Control, 0, y, RecordSelectorWidth, rowHeight);
            }
        }

        private void paintGroupRow(Graphics g, GroupRow group, Rectangle line)
        {
            C1DisplayColumnCollection display = splits[0].DisplayColumns;
            C1DataColumn grouped = groupedColumns[group.Level];
            Style style = display[grouped] != null ? display[grouped].GroupHeaderStyle : GroupStyle;
            fillStyle(g, style, line);
            int indent = line.Left + group.Level * GroupIndent - HorizontalScroll + 2;
            Rectangle box = new Rectangle(indent, line.Top + (line.Height - 9) / 2, 9, 9);
            g.FillRectangle(SystemBrushes.Window, box);
            g.DrawRectangle(SystemPens.ControlDarkDark, box);
            g.DrawLine(SystemPens.ControlText, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
            if (group.RowType == RowTypeEnum.CollapsedGroupRow)
                g.DrawLine(SystemPens.ControlText, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
            int textRight = line.Right;
            for (int i = 0; i < display.Count; i++)
            {
                string aggregate = GroupAggregate(display[i].DataColumn, group);
                if (aggregate.Length == 0) continue;
                Rectangle cell = new Rectangle(columnLeft(i), line.Top, display[i].Width, line.Height);
                textRight = Math.Min(textRight, cell.Left);
                drawText(g, aggregate, display[i].GroupHeaderStyle.Font, display[i].GroupHeaderStyle.ForeColor, cell, display[i].GroupHeaderStyle.HorizontalAlignment);
            }
            string text = string.Format(grouped.GroupInfo.HeaderText, group.GroupedText, grouped.Caption);
            drawText(g, text, style.Font, style.ForeColor, new Rectangle(box.Right + 4, line.Top, Math.Max(0, textRight - box.Right - 4), line.Height), AlignHorzEnum.Near);
        }

        private void paintDataRow(Graphics g, ViewRowList list, int r, Rectangle line)
        {
            C1DisplayColumnCollection display = splits[0].DisplayColumns;
            int data = list[r].DataIndex;
            Style rowStyle = alternatingRows && data % 2 == 1 ? OddRowStyle : EvenRowStyle;
            bool previousIsData = r > 0 && list[r - 1].RowType == RowTypeEnum.DataRow;
            for (int i = 0; i < display.Count; i++)
            {
                C1DisplayColumn dc = display[i];
                Rectangle cell = new Rectangle(columnLeft(i), line.Top, dc.Width, line.Height);
                // Cells take their font and colours from the even or odd row style alone. The
                // display column's own Style adds only its padding and alignment, whereas
                // C1TrueDBGrid also applies that style's colours and font to the column's cells.
                fillStyle(g, rowStyle, cell);
                string text = dc.DataColumn.CellText(data);
                // A merged cell here only leaves out text that repeats the row above. The cells
                // are not joined into one block as in C1TrueDBGrid.
                bool merged = dc.Merge != ColumnMergeEnum.None && previousIsData && dc.DataColumn.CellText(list[r - 1].DataIndex) == text;
                if (!merged)
                    drawText(g, text, rowStyle.Font, rowStyle.ForeColor, new Rectangle(cell.X + dc.Style.Padding.Left, cell.Y, cell.Width - dc.Style.Padding.Left - dc.Style.Padding.Right, cell.Height), dc.Style.HorizontalAlignment);
                if (SelectedCols.Contains(dc.DataColumn))
                    using (Brush selected = new SolidBrush(Color.FromArgb(90, SystemColors.Highlight)))
                        g.FillRectangle(selected, cell);
                if (dc.ColumnDivider.Style != LineStyleEnum.None)
                    g.DrawLine(SystemPens.ControlDark, cell.Right - 1, cell.Top, cell.Right - 1, cell.Bottom);
            }
        }

        private void paintFooters(Graphics g)
        {
            C1DisplayColumnCollection display = splits[0].DisplayColumns;
            g.FillRectangle(SystemBrushes.Control, 0, footerTop, ClientSize.Width, rowHeight);
            for (int i = 0; i < display.Count; i++)
            {
                C1DisplayColumn dc = display[i];
                Rectangle cell = new Rectangle(columnLeft(i), footerTop, dc.Width, rowHeight);
                fillStyle(g, dc.FooterStyle, cell);
                drawText(g, dc.DataColumn.FooterText, dc.FooterStyle.Font, dc.FooterStyle.ForeColor, cell, dc.FooterStyle.HorizontalAlignment);
                g.DrawRectangle(SystemPens.ControlDark, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
            }
        }

        private static void fillStyle(Graphics g, Style style, Rectangle r)
        {
            if (r.Width <= 0 || r.Height <= 0) return;
            if (style.GradientMode == GradientModeEnum.None)
            {
                using (Brush back = new SolidBrush(style.BackColor))
                    g.FillRectangle(back, r);
                return;
            }
            LinearGradientMode mode = style.GradientMode == GradientModeEnum.Vertical ? LinearGradientMode.Vertical
                : style.GradientMode == GradientModeEnum.Horizontal ? LinearGradientMode.Horizontal
                : style.GradientMode == GradientModeEnum.BackwardDiagonal ? LinearGradientMode.BackwardDiagonal : LinearGradientMode.ForwardDiagonal;
            using (Brush back = new LinearGradientBrush(r, style.BackColor, style.BackColor2, mode))
                g.FillRectangle(back, r);
        }

        private static void drawText(Graphics g, string text, Font font, Color color, Rectangle r, AlignHorzEnum align)
        {
            if (string.IsNullOrEmpty(text) || r.Width <= 0) return;
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
            using (Brush brush = new SolidBrush(color))
            {
                format.Alignment = align == AlignHorzEnum.Center ? StringAlignment.Center : align == AlignHorzEnum.Far ? StringAlignment.Far : StringAlignment.Near;
                g.DrawString(text, font, brush, new RectangleF(r.X + 2, r.Y, r.Width - 4, r.Height), format);
            }
        }

        #endregion

        #region Mouse

        /// <summary>
        /// Row and Col change only by a click or from code. There is no keyboard handling, so arrow
        /// keys, Tab and typing don't move the current cell as they do in C1TrueDBGrid.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            commitFilter();
            Focus();
            if (e.Button == MouseButtons.Left)
            {
                pressedAt = e.Location;
                dragging = false;
                int index = ColContaining(e.X);
                if (e.Y < groupAreaHeight)
                {
                    int box = groupBoxes.FindIndex(b => b.Contains(e.Location));
                    pressedGroup = box >= 0 ? groupedColumns[box] : null;
                }
                else if (e.Y < filterTop)
                {
                    resizingColumn = borderAt(e.X);
                    pressedColumn = resizingColumn == null && index >= 0 ? splits[0].DisplayColumns[index] : null;
                    if (pressedColumn != null)
                    {
                        SelectedRows.Clear();
                        SelectedCols.Clear();
                        SelectedCols.Add(pressedColumn.DataColumn);
                        Col = index;
                    }
                }
                else if (filterBar && e.Y < dataTop && index >= 0)
                    showFilterEditor(index);
                else
                {
                    int r = RowContaining(e.Y);
                    GroupRow group = r >= 0 ? ViewRows[r] as GroupRow : null;
                    if (group != null && e.X < dataLeft + (group.Level + 1) * GroupIndent - HorizontalScroll)
                        setExpanded(r, group.RowType == RowTypeEnum.CollapsedGroupRow);
                    else if (r >= 0)
                    {
                        Row = r;
                        Col = index;
                    }
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (resizingColumn != null)
                resizingColumn.Width = Math.Max(8, e.X - columnLeft(splits[0].DisplayColumns.Items.IndexOf(resizingColumn)));
            else if ((pressedColumn != null || pressedGroup != null) && Math.Abs(e.X - pressedAt.X) + Math.Abs(e.Y - pressedAt.Y) > 4)
                dragging = true;
            Cursor = resizingColumn != null || (e.Y >= headerTop && e.Y < filterTop && borderAt(e.X) != null) ? Cursors.VSplit : Cursors.Default;
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (resizingColumn != null)
                OnColResize(new ColResizeEventArgs(resizingColumn));
            else if (pressedColumn != null && !dragging)
                OnHeadClick(new ColEventArgs(pressedColumn));
            else if (pressedColumn != null && e.Y < groupAreaHeight && dataView == DataViewEnum.GroupBy && groupedColumns.IndexOf(pressedColumn.DataColumn) < 0)
            {
                int position = groupBoxes.Count(b => b.Right < e.X);
                OnGroupColMove(new GroupColMoveEventArgs(pressedColumn.DataColumn, position));
                groupedColumns.Items.Insert(position, pressedColumn.DataColumn);
                RowsChanged();
            }
            else if (pressedColumn != null && e.Y >= headerTop && e.Y < filterTop)
            {
                int target = ColContaining(e.X);
                List<C1DisplayColumn> display = splits[0].DisplayColumns.Items;
                if (target >= 0 && display[target] != pressedColumn)
                {
                    OnColMove(new ColMoveEventArgs(pressedColumn, target));
                    display.Remove(pressedColumn);
                    display.Insert(target, pressedColumn);
                    Invalidate();
                }
            }
            else if (pressedGroup != null && dragging && e.Y >= groupAreaHeight)
            {
                OnGroupColMove(new GroupColMoveEventArgs(pressedGroup, -1));
                groupedColumns.Items.Remove(pressedGroup);
                RowsChanged();
            }
            else if (e.Button == MouseButtons.Right && ContextMenuStrip != null && !ContextMenuStrip.Visible)
                ContextMenuStrip.Show(this, e.Location);
            resizingColumn = null;
            pressedColumn = null;
            pressedGroup = null;
            dragging = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (vScroll.Visible)
                vScroll.Value = Math.Max(0, Math.Min(vScroll.Maximum - vScroll.LargeChange + 1, vScroll.Value - Math.Sign(e.Delta) * 3));
            Invalidate();
            base.OnMouseWheel(e);
        }

        private C1DisplayColumn borderAt(int x)
        {
            for (int i = 0; i < splits[0].DisplayColumns.Count; i++)
            {
                int right = columnLeft(i + 1);
                if (Math.Abs(x - right) <= ResizeMargin) return splits[0].DisplayColumns[i];
            }
            return null;
        }

        #endregion

        /// <summary>Writes the grid, laid out as for printing, to a PDF file.</summary>
        public void ExportToPDF(string fileName)
        {
            GridPrinter.ExportToPdf(this, fileName);
        }
    }
}
