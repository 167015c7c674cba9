// Stand-in for ComponentOne's C1.Win.C1TrueDBGrid (not available here): the data columns (bound
// to the grid's DataView), display columns, the column collections, the split and its rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace C1.Win.C1TrueDBGrid
{
    /// <summary>A column of the bound data; row numbers are positions in the DataView.</summary>
    public class C1DataColumn
    {
        private string caption, footerText = string.Empty, filterText = string.Empty;
        internal C1TrueDBGrid Grid;
        internal DataColumn Field;

        internal C1DataColumn(C1TrueDBGrid grid, DataColumn field)
        {
            Grid = grid;
            Field = field;
            caption = field.ColumnName;
            GroupInfo = new GroupInfo();
            NumberFormat = string.Empty;
        }

        public object Tag { get; set; }
        public GroupInfo GroupInfo { get; private set; }
        public AggregateEnum Aggregate { get; set; }
        public string NumberFormat { get; set; }
        public bool FilterDropdown { get; set; }
        public bool FilterMultiSelect { get; set; }
        public Type DataType { get { return Field.DataType; } }

        public string Caption
        {
            get { return caption; }
            set { caption = value; Grid.Invalidate(); }
        }

        public string FooterText
        {
            get { return footerText; }
            set { footerText = value ?? string.Empty; Grid.Invalidate(); }
        }

        /// <summary>The filter bar's text for this column; setting it filters the rows.</summary>
        public string FilterText
        {
            get { return filterText; }
            set
            {
                filterText = value ?? string.Empty;
                Grid.ApplyFilter();
            }
        }

        public object CellValue(int row)
        {
            return Grid.View[row][Field.ColumnName];
        }

        /// <summary>The value as shown: formatted with NumberFormat, empty for NULL.</summary>
        public string CellText(int row)
        {
            return Format(CellValue(row));
        }

        internal string Format(object value)
        {
            if (value == null || value == DBNull.Value) return string.Empty;
            IFormattable formattable = value as IFormattable;
            if (formattable != null && !string.IsNullOrEmpty(NumberFormat))
                return formattable.ToString(NumberFormat, CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class GroupInfo
    {
        public GroupInfo()
        {
            HeaderText = "{1}: {0}";
        }

        public OutlineModeEnum OutlineMode { get; set; }
        public GroupIntervalEnum Interval { get; set; }
        public GroupPositionEnum Position { get; set; }

        /// <summary>The group row's text: {0} is the grouped value, {1} the column's caption.</summary>
        public string HeaderText { get; set; }
    }

    public class C1DisplayColumn
    {
        private readonly C1TrueDBGrid grid;
        private int width;

        internal C1DisplayColumn(C1TrueDBGrid grid, C1DataColumn column)
        {
            this.grid = grid;
            DataColumn = column;
            Style = new Style(grid.Style);
            HeadingStyle = new Style(grid.HeadingStyle);
            FooterStyle = new Style(grid.FooterStyle);
            GroupHeaderStyle = new Style(grid.GroupStyle);
            ColumnDivider = new GridLines();
            width = grid.TextWidth(column.Caption, grid.HeadingStyle.Font) + 8;
        }

        public C1DataColumn DataColumn { get; private set; }
        public Style Style { get; private set; }
        public Style HeadingStyle { get; private set; }
        public Style FooterStyle { get; private set; }
        public Style GroupHeaderStyle { get; private set; }
        public GridLines ColumnDivider { get; private set; }
        public ColumnMergeEnum Merge { get; set; }

        public int Width
        {
            get { return width; }
            set { width = Math.Max(0, value); grid.Invalidate(); }
        }

        /// <summary>Fits the width to the caption and to every value of the column.</summary>
        public void AutoSize()
        {
            int widest = grid.TextWidth(DataColumn.Caption, HeadingStyle.Font);
            if (HeadingStyle.ForegroundImage != null) widest += HeadingStyle.ForegroundImage.Width;
            for (int i = 0; i < grid.RowCount; i++)
                widest = Math.Max(widest, grid.TextWidth(DataColumn.CellText(i), Style.Font));
            Width = widest + 8;
        }
    }

    public class C1DataColumnCollection : IEnumerable<C1DataColumn>
    {
        internal readonly List<C1DataColumn> Items = new List<C1DataColumn>();
        private readonly C1TrueDBGrid grid;

        internal C1DataColumnCollection(C1TrueDBGrid grid)
        {
            this.grid = grid;
        }

        public int Count { get { return Items.Count; } }

        /// <summary>The column with this caption (or else this field name), null when none has it.</summary>
        public C1DataColumn this[string name]
        {
            get
            {
                return Items.FirstOrDefault(c => string.Equals(c.Caption, name, StringComparison.OrdinalIgnoreCase))
                    ?? Items.FirstOrDefault(c => string.Equals(c.Field.ColumnName, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public int IndexOf(C1DataColumn column) { return Items.IndexOf(column); }

        public void RemoveAt(int index)
        {
            grid.RemoveColumn(Items[index]);
        }

        public void Clear()
        {
            grid.ClearColumns();
        }

        public IEnumerator<C1DataColumn> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class C1DisplayColumnCollection : IEnumerable<C1DisplayColumn>
    {
        internal readonly List<C1DisplayColumn> Items = new List<C1DisplayColumn>();

        public int Count { get { return Items.Count; } }
        public C1DisplayColumn this[int index] { get { return Items[index]; } }
        public C1DisplayColumn this[C1DataColumn column] { get { return Items.FirstOrDefault(d => d.DataColumn == column); } }

        public C1DisplayColumn this[string caption]
        {
            get { return Items.FirstOrDefault(d => string.Equals(d.DataColumn.Caption, caption, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<C1DisplayColumn> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The columns in the group bar, outermost group first.</summary>
    public class GroupedColumnCollection : IEnumerable<C1DataColumn>
    {
        internal readonly List<C1DataColumn> Items = new List<C1DataColumn>();
        private readonly C1TrueDBGrid grid;

        internal GroupedColumnCollection(C1TrueDBGrid grid)
        {
            this.grid = grid;
        }

        public int Count { get { return Items.Count; } }
        public C1DataColumn this[int index] { get { return Items[index]; } }
        public int IndexOf(C1DataColumn column) { return Items.IndexOf(column); }

        /// <summary>Groups by the column (last in the bar) and gives its position.</summary>
        public int Add(C1DataColumn column)
        {
            Items.Add(column);
            grid.RowsChanged();
            return Items.Count - 1;
        }

        public void Clear()
        {
            Items.Clear();
            grid.RowsChanged();
        }

        public IEnumerator<C1DataColumn> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SelectedColumnCollection : IEnumerable<C1DataColumn>
    {
        private readonly List<C1DataColumn> items = new List<C1DataColumn>();
        private readonly C1TrueDBGrid grid;

        internal SelectedColumnCollection(C1TrueDBGrid grid)
        {
            this.grid = grid;
        }

        public int Count { get { return items.Count; } }
        public C1DataColumn this[int index] { get { return items[index]; } }
        public void Add(C1DataColumn column) { if (!items.Contains(column)) items.Add(column); grid.Invalidate(); }
        public void Clear() { items.Clear(); grid.Invalidate(); }
        internal void Remove(C1DataColumn column) { items.Remove(column); }
        internal bool Contains(C1DataColumn column) { return items.Contains(column); }
        public IEnumerator<C1DataColumn> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Selected rows by their index in the split's rows.</summary>
    public class SelectedRowCollection : IEnumerable<int>
    {
        private readonly List<int> items = new List<int>();
        private readonly C1TrueDBGrid grid;

        internal SelectedRowCollection(C1TrueDBGrid grid)
        {
            this.grid = grid;
        }

        public int Count { get { return items.Count; } }
        public void Clear() { items.Clear(); grid.Invalidate(); }
        internal bool Contains(int row) { return items.Contains(row); }
        public IEnumerator<int> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SplitCollection
    {
        private readonly Split split;

        internal SplitCollection(C1TrueDBGrid grid)
        {
            split = new Split(grid);
        }

        /// <summary>
        /// This stub has only one split, so any index other than 0 throws; the real grid can hold
        /// several splits side by side.
        /// </summary>
        public Split this[int index] { get { if (index != 0) throw new ArgumentOutOfRangeException("index"); return split; } }
    }

    public class Split
    {
        private readonly C1TrueDBGrid grid;

        internal Split(C1TrueDBGrid grid)
        {
            this.grid = grid;
            DisplayColumns = new C1DisplayColumnCollection();
        }

        public C1DisplayColumnCollection DisplayColumns { get; private set; }

        /// <summary>The rows as shown: group rows, and the data rows of expanded groups.</summary>
        public ViewRowList Rows { get { return grid.ViewRows; } }

        /// <summary>How far, in pixels, the columns are scrolled to the left.</summary>
        public int HorizontalOffset
        {
            get { return grid.HorizontalScroll; }
            set { grid.HorizontalScroll = value; }
        }
    }

    public class ViewRowList : IEnumerable<BaseGrid.ViewRow>
    {
        internal readonly List<BaseGrid.ViewRow> Items = new List<BaseGrid.ViewRow>();

        public int Count { get { return Items.Count; } }
        public BaseGrid.ViewRow this[int index] { get { return Items[index]; } }
        public IEnumerator<BaseGrid.ViewRow> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A group's row: its level in the group bar and its rows in the DataView.</summary>
    public class GroupRow : BaseGrid.ViewRow
    {
        internal GroupRow(int level, int start, int end, string text, string key, bool expanded)
            : base(expanded ? RowTypeEnum.ExpandedGroupRow : RowTypeEnum.CollapsedGroupRow, -1)
        {
            Level = level;
            StartIndex = start;
            EndIndex = end;
            GroupedText = text;
            Key = key;
        }

        internal readonly string Key;
        public int Level { get; private set; }
        public int StartIndex { get; private set; }
        public int EndIndex { get; private set; }
        public string GroupedText { get; private set; }
        public int Count { get { return EndIndex - StartIndex + 1; } }
    }
}

namespace C1.Win.C1TrueDBGrid.BaseGrid
{
    public class ViewRow
    {
        internal ViewRow(RowTypeEnum rowType, int dataIndex)
        {
            RowType = rowType;
            DataIndex = dataIndex;
        }

        /// <summary>The row's position in the DataView (data rows only).</summary>
        internal readonly int DataIndex;
        public RowTypeEnum RowType { get; private set; }
    }
}
