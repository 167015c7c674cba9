// Stand-in for ComponentOne's C1.Win.C1TrueDBGrid (not available here): the enums and event
// arguments of the grid, with the members this project uses. Where the project's code names a
// member by another name than the grid's own (RowTypeEnum.GroupHeader beside ExpandedGroupRow,
// AlignHorzEnum.Left beside Near), the enum carries both names for one value.
using System;

namespace C1.Win.C1TrueDBGrid
{
    public enum AggregateEnum
    {
        None, Average, Count, Max, Min, Sum,
        Avg = Average
    }

    public enum AlignHorzEnum
    {
        General, Near, Center, Far,
        Left = Near, Right = Far
    }

    public enum AlignVertEnum { Top, Center, Bottom }

    public enum BackgroundPictureDrawModeEnum { Stretch }

    public enum ColumnMergeEnum { None, Free }

    public enum DataViewEnum { Normal, GroupBy, Form }

    /// <summary>
    /// The header exporters name the positions by where the picture sits on the page: Top and
    /// RightTop above the text, Bottom and LeftTop left of it, LeftBottom and RightBottom right of
    /// it, Center alone, NoPicture none.
    /// </summary>
    public enum ForeGroundPicturePositionEnum
    {
        Near, Far, LeftOfText, RightOfText, TopOfText, BottomOfText, PictureOnly, TextOnly, Hide,
        Top = TopOfText, RightTop = Near, Bottom = BottomOfText, LeftTop = LeftOfText,
        LeftBottom = RightOfText, RightBottom = Far, Center = PictureOnly, NoPicture = TextOnly
    }

    public enum GradientModeEnum { None, Vertical, Horizontal, BackwardDiagonal, ForwardDiagonal }

    public enum GroupIntervalEnum { Default, Month, Year, Alphabetical }

    public enum GroupPositionEnum { None, HeaderAndFooter }

    public enum LineStyleEnum { None, Single }

    public enum MarqueeEnum { NoMarquee, HighlightRow, DottedRowBorder }

    public enum OutlineModeEnum { StartExpanded, StartCollapsed }

    public enum RowSizingEnum { None }

    /// <summary>
    /// A group row is expanded or collapsed. The exporters name the two kinds GroupHeader and
    /// GroupFooter, or GroupHeader and FirstGroupHeader.
    /// </summary>
    public enum RowTypeEnum
    {
        DataRow, ExpandedGroupRow, CollapsedGroupRow,
        GroupHeader = ExpandedGroupRow, GroupFooter = CollapsedGroupRow, FirstGroupHeader = CollapsedGroupRow
    }

    public class FilterEventArgs : EventArgs
    {
    }

    public class ColEventArgs : EventArgs
    {
        public ColEventArgs(C1DisplayColumn column) { Column = column; }
        public C1DisplayColumn Column { get; private set; }
    }

    public class ColMoveEventArgs : EventArgs
    {
        public ColMoveEventArgs(C1DisplayColumn column, int position) { Column = column; Position = position; }
        public C1DisplayColumn Column { get; private set; }
        public int Position { get; private set; }
    }

    /// <summary>Position is the place in the group bar; -1 when the column leaves it.</summary>
    public class GroupColMoveEventArgs : EventArgs
    {
        public GroupColMoveEventArgs(C1DataColumn dataColumn, int position) { DataColumn = dataColumn; Position = position; }
        public C1DataColumn DataColumn { get; private set; }
        public int Position { get; private set; }
    }

    public class ColResizeEventArgs : EventArgs
    {
        public ColResizeEventArgs(C1DisplayColumn column) { Column = column; }
        public C1DisplayColumn Column { get; private set; }
    }
}
