/*
 * Shared enumerations and two small interfaces for the report engine. Most enums give each member
 * the character code of a letter, so casting a member to char gives back that letter, as
 * (char)SortTypes.Desc is 'D'. FigureInEnum, MergeTypes, Products, RelationTypes and DBOperation
 * use plain numbers instead. IRegistry reads and writes named settings under keys, and
 * IReportViewer exposes the Report a viewer shows.
 */
using System;

namespace MATCH.ReportBuilder.Engine
{
    /// <summary>
    /// None is 'O' and Min is 'N', so a letter need not be the member's initial; within this enum
    /// each letter is distinct.
    /// </summary>
    public enum AggregateTypes
    {
        None = ((int)('O')),
        Sum = ((int)('S')),
        Max = ((int)('X')),
        Min = ((int)('N')),
        Average = ((int)('A')),
        Count = ((int)('C'))
    }

    public enum BaseProductUserTypes
    {
        User = ((int)('U')),
        Branch = ((int)('B')),
        Region = ((int)('R')),
        Family = ((int)('F')),
        Client = ((int)('C'))
    }

    /// <summary>
    /// Char, Float and Currency share their values with String and Numeric, so Currency == Numeric
    /// is true and a switch cannot have separate cases for them.
    /// </summary>
    public enum ColumnDataTypes
    {
        String = ((int)('S')),
        Numeric = ((int)('N')),
        Integer = ((int)('I')),
        SingleDate = ((int)('D')),
        RangeDate = ((int)('R')),
        Time = ((int)('T')),
        Hidden = ((int)('H')),
        Unknown = ((int)('U')),
        // Other names of the same types (FrmColumnRebind).
        Char = String,
        Float = Numeric,
        Currency = Numeric
    }

    public enum DBOperation
    {
        Executing = 0,
        Idle = 1,
        Cancelled = 2,
    }

    public enum EntityTypeEnum
    {
        Group = ((int)('G')),
        User = ((int)('U'))
    }

    /// <summary>
    /// Plain numbers 1 to 6 in rising order of scale, with no member for 0.
    /// </summary>
    public enum FigureInEnum
    {
        Normal = 1, Thousand = 2, Lakh = 3, Crore = 4, Million = 5, Billion = 6
    }

    public enum GradientModes
    {
        None = ((int)('N')),
        Vertical = ((int)('V')),
        Horizontal = ((int)('H')),
        BackwardDiagonal = ((int)('B')),
        ForwardDiagonal = ((int)('F'))
    }

    public enum GroupingIntervals
    {
        Alphabetical = ((int)('A')),
        Month = ((int)('M')),
        Year = ((int)('Y')),
        None = ((int)('N'))
    }

    public enum GroupingTypes
    {
        None = ((int)('N')),
        GridGrouping = ((int)('Y')),
        SqlGrouping = ((int)('S')),
        Both = ((int)('B'))
    }

    public interface IRegistry
    {
        string CurrentKeyName { get; }
        /// <summary>
        /// Overload resolution picks the version by the default's type, so a string default returns
        /// a String, as ToHTML relies on.
        /// </summary>
        object GetValue(String Name, Object DefaultValue);
        Int32 GetValue(String Name, Int32 DefaultValue);
        String GetValue(String Name, String DefaultValue);
        bool GetValue(String Name, bool DefaultValue);
        void SetValue(String Name, Object Value);
        IRegistry OpenKey(String KeyPath);
        string[] GetSubkeyNames();
        void DeleteKey(String KeyPath);
        bool KeyExists(String KeyPath);
    }

    public interface IReportViewer
    {
        Report ReportSource
        {
            get;
            set;
        }
    }

    public enum MergeTypes
    { 
        None = 0,
        Free = 1,
        Restricted = 2
    }

    public enum Products
    {
        Derivatives = 0,
        Cash = 1,
        Protector = 2,
        INT = 3,
        // The products that start the WinForms report builder through single sign-on (008); the
        // first three carry the product numbers its arguments give.
        StoreWorks = 7,
        StrategicPricing = 16,
        RepriceRPM = 18,
        Promax = 19,
    }

    public enum RelationTypes
    {
        /// <summary>
        /// Value 3 is not used; the numbers run 1, 2, 4, 5.
        /// </summary>
        InnerJoinCondition = 1, FilterCondition = 2, HiddenConnectionIdJoin = 4, HavingClauseFilterCondition = 5
    }

    public enum ReportBorderStyleEnum
    {
        AllBorders = ((int)('A')),
        VerticalBorders = ((int)('V')),
        HorizontalBorders = ((int)('H')),
        NoBorder = ((int)('N')),
        /// <summary>
        /// Default is an alias of AllBorders, so both names hold 'A'.
        /// </summary>
        Default = AllBorders
    }

    public enum ReportTypes
    {
        UserReport = ((int)('A')),
        SampleReport = ((int)('G')),
        UserBaseView = ((int)('D'))
    }

    public enum RoundingTypes
    {    
        Round = ((int)('R')),
        Truncate = ((int)('T')),
        None = ((int)('N'))
    }

    public enum SortTypes
    {
        None = ((int)('N')),
        Desc = ((int)('D')),
        Asc = ((int)('A'))
    }

    /// <summary>
    /// Inside this namespace this name hides System.Drawing.StringAlignment, and its values are
    /// letters, not that enum's 0 to 2.
    /// </summary>
    public enum StringAlignment
    {
        Near = ((int)('N')),
        Center = ((int)('C')),
        Far = ((int)('F')),
        General = ((int)('G'))
    }
}
