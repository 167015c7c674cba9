/*
 * Models one report or base view column whose settings live partly in ordinary fields and partly
 * in a compact alias string. The alias's first six characters hold the data type, filter flags,
 * grouping type, a combined grid/SQL aggregate code, the sort type and a
 * custom/filler/nullable-join marker, and the caption follows the first underscore. Most
 * properties read or rewrite one character of that alias, so it is the shared state that
 * SaveToReportXmlDoc persists under "name". The XML constructor rebuilds a column from an alias, a
 * SQL expression and saved attributes, and can strip aggregate and rounding wrappers that
 * GetExpression puts back when the query is built. Sorting, grouping and filter setters keep
 * sibling columns in the parent collection, and the owning report's relations and modified flag,
 * in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;

namespace MATCH.ReportBuilder.Engine
{
    /// <summary>
    /// Represents a column in the report. 
    /// This can be a database column or a calulcated column.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// The format constants are .NET custom numeric and date/time patterns.
        /// DefaultIntegerFormat is also the base that getColumnNumberFormat extends with decimal
        /// places, and the date, integer, numeric and time defaults are what the constructor falls
        /// back on when saved XML has no format.
        /// </summary>
        public const int MinRounding = 2;
        public const int MaxRounding = 8;
        public const int DefaultColumnWidth = 100;
        public const string DefaultDateFormat = "dd/MM/yyyy";
        public const string DefaultNumericFormat = "###,###,###,###,###,###,###,##0.00";
        public const string DefaultIntegerFormat = "##########################0";
        public const string DefaultTimeFormat = "HH:mm:ss";

        /// <summary>
        /// Alignment is loaded from XML only for visible columns; hidden columns keep the field's
        /// default value.
        /// </summary>
        StringAlignment align;
        /// <summary>
        /// Position among grid-grouped columns; SaveToReportXmlDoc writes it as go only when
        /// GroupingType is grid or both.
        /// </summary>
        int groupingOrder;
        GroupingIntervals groupingInterval;
        bool showFilter;
        string autoFilterValue;
        /// <summary>
        /// comes from tables
        /// </summary>
        bool isParameter;
        /// <summary>
        /// Rank among sorted columns, with 0 meaning unranked. RemoveSorting closes the gap a
        /// removed rank leaves, and getNextSortOrder appends after the highest rank.
        /// </summary>
        int sortOrder;
        FigureInEnum figureIn;
        string format;
        Style headerStyle;
        string filterValue;
        /// <summary>
        /// Operator text such as "=", or the keywords blank and nonblank, which are compared
        /// case-insensitively and make a filter count even when the value is empty.
        /// </summary>
        string filterOperator;
        RoundingTypes roundingType;
        int roundingOrTruncateUpto;
        bool hasGrandTotal;
        bool saveFilterValue;
        int width;
        MergeTypes mergeType;
        /// <summary>
        /// Aggregated footer figure assigned from outside this class and rendered by FooterText
        /// using format.
        /// </summary>
        internal double footerValue;
        AggregateTypes footerAggregate;
        object tag;
        /// <summary>
        /// Null until filled elsewhere; each entry names a referenced column that could not be
        /// resolved and may carry a replacement that RebindColumn applies.
        /// </summary>
        internal List<ErrorColumn> errorColNames;
        ColumnCollection parent;
        /// <summary>
        /// SQL expression, normally view.column for base view columns. The constructor strips
        /// aggregate and, for older reports, rounding wrappers from it so that GetExpression can
        /// reapply them.
        /// </summary>
        string expression;
        /// <summary>
        /// Getters index this string directly and setters use Remove/Insert at fixed positions, so
        /// an alias shorter than six characters makes those members throw.
        /// </summary>
        string alias;
        /// <summary>
        /// Pairs the name of a column that could not be resolved with the column chosen to replace
        /// it; newColumn stays null until RebindColumn(Column) assigns it.
        /// </summary>
        public class ErrorColumn
        {
            public string errorColName;
            public Column newColumn;
            public ErrorColumn(string colName)
            {
                errorColName = colName;
            }
        }

        /// <summary>
        /// Decoded from the alias's first character. Any other character, including a lowercase
        /// one, throws, and an empty alias throws IndexOutOfRangeException. The custom-column
        /// constructor writes (char)DataType into this slot, so the enum values double as these
        /// codes.
        /// </summary>
        public ColumnDataTypes DataType
        {
            get
            {
                switch (alias[0])
                {
                    case 'S':
                        return ColumnDataTypes.String;
                    case 'I':
                        return ColumnDataTypes.Integer;
                    case 'N':
                        return ColumnDataTypes.Numeric;
                    case 'R':
                        return ColumnDataTypes.RangeDate;
                    case 'D':
                        return ColumnDataTypes.SingleDate;
                    case 'T':
                        return ColumnDataTypes.Time;
                    case 'H':
                        return ColumnDataTypes.Hidden;
                    default:
                        throw new Exception(string.Format("Unkown column data type encoutered. [{0}]", alias));
                }
            }
        }
        /// <summary>
        /// Index 3 packs two independent settings, this grid aggregate and SqlAggregateType, into
        /// one of 36 characters laid out as a 6x6 table. This getter groups the characters by grid
        /// aggregate. Each case list holds one code per SQL aggregate, in the order None, Average,
        /// Count, Max, Min, Sum. Unknown characters read as None.
        /// </summary>
        public AggregateTypes AggregateType
        {
            get
            {
                switch (char.ToUpper(alias[3]))
                {
                    case 'A':
                    case 'D':
                    case 'J':
                    case 'R':
                    case 'Z':
                    case '6':
                        return AggregateTypes.Average;
                    case 'C':
                    case 'E':
                    case 'K':
                    case 'U':
                    case '1':
                    case '7':
                        return AggregateTypes.Count;
                    case 'X':
                    case 'F':
                    case 'L':
                    case 'V':
                    case '2':
                    case '8':
                        return AggregateTypes.Max;
                    case 'N':
                    case 'G':
                    case 'M':
                    case 'W':
                    case '3':
                    case '9':
                        return AggregateTypes.Min;
                    case 'S':
                    case 'H':
                    case 'P':
                    case 'T':
                    case '4':
                    case '0':
                        return AggregateTypes.Sum;
                    case 'O':
                    case 'B':
                    case 'I':
                    case 'Q':
                    case 'Y':
                    case '5':
                    default:
                        return AggregateTypes.None;
                }
            }
            // Picks the row for the new grid aggregate and the entry for the current
            // SqlAggregateType, so the SQL half survives. Example: 'D' (Average/Average) set to
            // Sum becomes 'H', which reads back as Sum here and as Average in SqlAggregateType.
            // SqlAggregateType reports None for hidden columns, so on a hidden column this setter
            // also resets the SQL half. An out-of-range value writes 'O'.
            set
            {
                if (value == AggregateTypes.None)
                {
                    char colCode = 'O';

                    if (SqlAggregateType == AggregateTypes.None)
                        colCode = 'O';
                    else if (SqlAggregateType == AggregateTypes.Average)
                        colCode = 'B';
                    else if (SqlAggregateType == AggregateTypes.Count)
                        colCode = 'I';
                    else if (SqlAggregateType == AggregateTypes.Max)
                        colCode = 'Q';
                    else if (SqlAggregateType == AggregateTypes.Min)
                        colCode = 'Y';
                    else if (SqlAggregateType == AggregateTypes.Sum)
                        colCode = '5';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Average)
                {
                    char colCode = 'A';

                    if (SqlAggregateType == AggregateTypes.None)
                        colCode = 'A';
                    else if (SqlAggregateType == AggregateTypes.Average)
                        colCode = 'D';
                    else if (SqlAggregateType == AggregateTypes.Count)
                        colCode = 'J';
                    else if (SqlAggregateType == AggregateTypes.Max)
                        colCode = 'R';
                    else if (SqlAggregateType == AggregateTypes.Min)
                        colCode = 'Z';
                    else if (SqlAggregateType == AggregateTypes.Sum)
                        colCode = '6';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Count)
                {
                    char colCode = 'C';

                    if (SqlAggregateType == AggregateTypes.None)
                        colCode = 'C';
                    else if (SqlAggregateType == AggregateTypes.Average)
                        colCode = 'E';
                    else if (SqlAggregateType == AggregateTypes.Count)
                        colCode = 'K';
                    else if (SqlAggregateType == AggregateTypes.Max)
                        colCode = 'U';
                    else if (SqlAggregateType == AggregateTypes.Min)
                        colCode = '1';
                    else if (SqlAggregateType == AggregateTypes.Sum)
                        colCode = '7';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Max)
                {
                    char colCode = 'X';

                    if (SqlAggregateType == AggregateTypes.None)
                        colCode = 'X';
                    else if (SqlAggregateType == AggregateTypes.Average)
                        colCode = 'F';
                    else if (SqlAggregateType == AggregateTypes.Count)
                        colCode = 'L';
                    else if (SqlAggregateType == AggregateTypes.Max)
                        colCode = 'V';
                    else if (SqlAggregateType == AggregateTypes.Min)
                        colCode = '2';
                    else if (SqlAggregateType == AggregateTypes.Sum)
                        colCode = '8';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Min)
                {
                    char colCode = 'N';

                    if (SqlAggregateType == AggregateTypes.None)
                        colCode = 'N';
                    else if (SqlAggregateType == AggregateTypes.Average)
                        colCode = 'G';
                    else if (SqlAggregateType == AggregateTypes.Count)
                        colCode = 'M';
                    else if (SqlAggregateType == AggregateTypes.Max)
                        colCode = 'W';
                    else if (SqlAggregateType == AggregateTypes.Min)
                        colCode = '3';
                    else if (SqlAggregateType == AggregateTypes.Sum)
                        colCode = '9';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Sum)
                {
                    char colCode = 'S';

                    if (SqlAggregateType == AggregateTypes.None)
                        colCode = 'S';
                    else if (SqlAggregateType == AggregateTypes.Average)
                        colCode = 'H';
                    else if (SqlAggregateType == AggregateTypes.Count)
                        colCode = 'P';
                    else if (SqlAggregateType == AggregateTypes.Max)
                        colCode = 'T';
                    else if (SqlAggregateType == AggregateTypes.Min)
                        colCode = '4';
                    else if (SqlAggregateType == AggregateTypes.Sum)
                        colCode = '0';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else
                    this.alias = this.alias.Remove(3, 1).Insert(3, "O");
            }
        }
        /// <summary>
        /// Reads the SQL half of the index-3 code. Each case list holds one code per grid
        /// aggregate, in the order None, Average, Count, Max, Min, Sum. Hidden columns always
        /// report None, whatever the code.
        /// </summary>
        public AggregateTypes SqlAggregateType
        {
            get
            {
                char code = char.ToUpper(alias[3]);
                if (IsHidden)
                    return AggregateTypes.None;

                switch (code)
                {
                    case 'B':
                    case 'D':
                    case 'E':
                    case 'F':
                    case 'G':
                    case 'H':
                        return AggregateTypes.Average;
                    case 'I':
                    case 'J':
                    case 'K':
                    case 'L':
                    case 'M':
                    case 'P':
                        return AggregateTypes.Count;
                    case 'Q':
                    case 'R':
                    case 'U':
                    case 'V':
                    case 'W':
                    case 'T':
                        return AggregateTypes.Max;
                    case 'Y':
                    case 'Z':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                        return AggregateTypes.Min;
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case '0':
                        return AggregateTypes.Sum;
                    case 'O':
                    case 'A':
                    case 'C':
                    case 'X':
                    case 'N':
                    case 'S':
                    default:
                        return AggregateTypes.None;
                }
            }
            // Mirror of the AggregateType setter: it chooses the code for the new SQL aggregate
            // within the row of the current grid aggregate. Example: 'A' (grid Average, SQL None)
            // set to Count becomes 'J', which still reads as Average in AggregateType.
            set
            {
                if (value == AggregateTypes.None)
                {
                    char colCode = 'O';

                    if (AggregateType == AggregateTypes.None)
                        colCode = 'O';
                    else if (AggregateType == AggregateTypes.Average)
                        colCode = 'A';
                    else if (AggregateType == AggregateTypes.Count)
                        colCode = 'C';
                    else if (AggregateType == AggregateTypes.Max)
                        colCode = 'X';
                    else if (AggregateType == AggregateTypes.Min)
                        colCode = 'N';
                    else if (AggregateType == AggregateTypes.Sum)
                        colCode = 'S';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Average)
                {
                    char colCode = 'B';

                    if (AggregateType == AggregateTypes.None)
                        colCode = 'B';
                    else if (AggregateType == AggregateTypes.Average)
                        colCode = 'D';
                    else if (AggregateType == AggregateTypes.Count)
                        colCode = 'E';
                    else if (AggregateType == AggregateTypes.Max)
                        colCode = 'F';
                    else if (AggregateType == AggregateTypes.Min)
                        colCode = 'G';
                    else if (AggregateType == AggregateTypes.Sum)
                        colCode = 'H';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Count)
                {
                    char colCode = 'I';

                    if (AggregateType == AggregateTypes.None)
                        colCode = 'I';
                    else if (AggregateType == AggregateTypes.Average)
                        colCode = 'J';
                    else if (AggregateType == AggregateTypes.Count)
                        colCode = 'K';
                    else if (AggregateType == AggregateTypes.Max)
                        colCode = 'L';
                    else if (AggregateType == AggregateTypes.Min)
                        colCode = 'M';
                    else if (AggregateType == AggregateTypes.Sum)
                        colCode = 'P';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Max)
                {
                    char colCode = 'Q';

                    if (AggregateType == AggregateTypes.None)
                        colCode = 'Q';
                    else if (AggregateType == AggregateTypes.Average)
                        colCode = 'R';
                    else if (AggregateType == AggregateTypes.Count)
                        colCode = 'U';
                    else if (AggregateType == AggregateTypes.Max)
                        colCode = 'V';
                    else if (AggregateType == AggregateTypes.Min)
                        colCode = 'W';
                    else if (AggregateType == AggregateTypes.Sum)
                        colCode = 'T';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Min)
                {
                    char colCode = 'Y';

                    if (AggregateType == AggregateTypes.None)
                        colCode = 'Y';
                    else if (AggregateType == AggregateTypes.Average)
                        colCode = 'Z';
                    else if (AggregateType == AggregateTypes.Count)
                        colCode = '1';
                    else if (AggregateType == AggregateTypes.Max)
                        colCode = '2';
                    else if (AggregateType == AggregateTypes.Min)
                        colCode = '3';
                    else if (AggregateType == AggregateTypes.Sum)
                        colCode = '4';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else if (value == AggregateTypes.Sum)
                {
                    char colCode = '5';

                    if (AggregateType == AggregateTypes.None)
                        colCode = '5';
                    else if (AggregateType == AggregateTypes.Average)
                        colCode = '6';
                    else if (AggregateType == AggregateTypes.Count)
                        colCode = '7';
                    else if (AggregateType == AggregateTypes.Max)
                        colCode = '8';
                    else if (AggregateType == AggregateTypes.Min)
                        colCode = '9';
                    else if (AggregateType == AggregateTypes.Sum)
                        colCode = '0';

                    this.alias = this.alias.Remove(3, 1).Insert(3, colCode.ToString());
                }
                else
                    this.alias = this.alias.Remove(3, 1).Insert(3, "O");
            }
        }
        public StringAlignment Alignment
        {
            get
            {
                return align;
            }
            set
            {
                align = value;
            }
        }
        /// <summary>
        /// The getter returns the text after the first underscore. With no underscore, IndexOf
        /// gives -1 and the whole alias is returned.
        /// </summary>
        public string Caption
        {
            get
            {
                return alias.Substring(alias.IndexOf('_') + 1);
            }
            // Only columns owned by a Report are validated and renamed. Base view columns throw,
            // and columns under any other owner ignore the assignment.
            set
            {
                if (parent.Parent is Report)
                {
                    if (!this.IsCustomColumn && !this.IsFillerColumn && ((Report)this.parent.Parent).Type == ReportTypes.UserBaseView)
                    {
                        throw new Exception("Column caption for user created base view cannot be changed");
                    }
                    string charnotallow = "_[].,";
                    if (value.Length == 0 || value.Trim().Length == 0)
                    {
                        throw new ValidationException("Caption should not be blank.", "Caption");
                    }

                    if (Utility.ContainsAnyChar(value, charnotallow))
                    {
                        throw new ValidationException("Column caption should not contain " + charnotallow, "Caption");
                    }

                    if (((Report)this.parent.Parent).Type == ReportTypes.UserBaseView)
                    {
                        if (value.IndexOf(' ') > 0)
                        {
                            throw new ValidationException("UserBaseView column caption should not contains space.", "Caption");
                        }
                    }

                    // The duplicate check is skipped when only the letter case changes, so
                    // renaming "age" to "Age" does not collide with the column itself.
                    if (string.Compare(Caption, value, true) != 0 && this.parent.Contains(value))
                    {
                        throw new ValidationException("A column with same caption already exists.", "Caption");
                    }

                    // A set that keeps the same caption (ignoring case) leaves isModified as it
                    // was, so the constructor's self-assignment does not mark the report.
                    bool captionChanged = string.Compare(Caption, value, true) != 0;
                    // Keeps the code prefix up to and including the first underscore and replaces
                    // only the caption. Example: "NONN0_Age" set to "Years" becomes "NONN0_Years".
                    alias = alias.Substring(0, alias.IndexOf('_') + 1) + value;
                    ((Report)this.parent.Parent).isModified |= captionChanged;
                }
                else if (parent.Parent is BaseView)
                {
                    throw new Exception("Baseview Column caption cannot be modfied.");
                }
            }

        }
        /// <summary>
        /// Index 2 holds the grouping code, and the setter writes (char)value there, so
        /// GroupingTypes values are these characters. Unknown codes read as None.
        /// </summary>
        public GroupingTypes GroupingType
        {
            get
            {
                switch (char.ToUpper(alias[2]))
                {
                    case 'Y':
                        return GroupingTypes.GridGrouping;
                    case 'N':
                        return GroupingTypes.None;
                    case 'S':
                        return GroupingTypes.SqlGrouping;
                    case 'B':
                        return GroupingTypes.Both;
                    default:
                        return GroupingTypes.None;
                }
            }
            // Grid grouping needs a sort. Moving into grid or both grouping from none or SQL on an
            // unsorted column first drops any leftover rank through RemoveSorting, then sorts
            // ascending. Moving out of grid grouping clears the sort type and rank. The alias is
            // written last, so both checks compare against the old grouping.
            set
            {
                if ((this.GroupingType == GroupingTypes.None || GroupingType == GroupingTypes.SqlGrouping) && (value == GroupingTypes.GridGrouping || value == GroupingTypes.Both) && this.SortType == SortTypes.None)
                {
                    RemoveSorting();
                    this.SortType = SortTypes.Asc;
                }
                if ((this.GroupingType == GroupingTypes.GridGrouping || GroupingType == GroupingTypes.Both) && (value == GroupingTypes.None || value == GroupingTypes.SqlGrouping) && this.SortType != SortTypes.None)
                {
                    this.SortType = SortTypes.None;
                    sortOrder = 0;
                }
                alias = alias.Remove(2, 1).Insert(2, ((char)value).ToString());
            }
        }
        /// <summary>
        /// Clearing a positive grouping order to 0 also clears the sort type, while the sortOrder
        /// field is left as it is.
        /// </summary>
        public int GroupingOrder
        {
            get
            {
                return groupingOrder;
            }
            set
            {
                //this is a grouping property. If user removes groupign we need to remove sorting also
                if (groupingOrder > 0 && value == 0)
                {
                    this.SortType = SortTypes.None;
                }
                groupingOrder = value;
            }
        }
        public GroupingIntervals GroupingInterval
        {
            get
            {
                return groupingInterval;
            }
            set
            {
                groupingInterval = value;
            }
        }
        /// <summary>
        /// Index 1 packs three flags (compulsory, filter-only and help) into one of eight letters:
        /// O none, H help, A only, B only+help, C compulsory, S compulsory+help, D compulsory+only,
        /// E all three. This getter is true for the four letters that include help.
        /// </summary>
        public bool HasFilterHelp
        {
            get
            {
                char ch = char.ToUpper(alias[1]);
                return ch == 'H' || ch == 'B' || ch == 'S' || ch == 'E';
            }
        }
        public bool IsHidden
        {
            get
            {
                return this.alias.ToUpper()[0] == 'H';
            }
        }
        /// <summary>
        /// Index 5 is shared by the custom ('Y'), filler ('F') and nullable-join ('A') markers, so
        /// at most one can hold. Setting any of them to false writes '0', which also clears
        /// whichever other marker was there.
        /// </summary>
        public bool IsCustomColumn
        {
            get
            {
                return (char.ToUpper(this.alias[5]) == 'Y');
            }
            set
            {
                alias = alias.Remove(5, 1).Insert(5, value ? "Y" : "0");
            }
        }
        /// <summary>
        /// Uses the same index-5 slot as IsCustomColumn; setting true replaces a custom or
        /// nullable-join marker with 'F'.
        /// </summary>
        public bool IsFillerColumn
        {
            get
            {
                return (char.ToUpper(this.alias[5]) == 'F');
            }
            set
            {
                alias = alias.Remove(5, 1).Insert(5, value ? "F" : "0");
            }
        }
        /// <summary>
        /// True for the four letters carrying the compulsory bit. It is read-only here, and the
        /// IsFilterOnly setter preserves its current value.
        /// </summary>
        public bool IsFilterCompulsary
        {
            get
            {
                return (char.ToUpper(alias[1]) == 'C' || char.ToUpper(alias[1]) == 'S' ||
                    char.ToUpper(alias[1]) == 'D' || char.ToUpper(alias[1]) == 'E');
            }
        }
        /// <summary>
        /// Loaded from sf with a default of true, and saved only when false.
        /// </summary>
        public bool ShowFilter
        {
            get
            {
                return showFilter;
            }
            set
            {
                showFilter = value;
            }
        }
        public string AutoFilterValue
        {
            get
            {
                return autoFilterValue;
            }
            set
            {
                autoFilterValue = value;
            }
        }
        /// <summary>
        /// True for A, B, D and E.
        /// </summary>
        public bool IsFilterOnly
        {
            get
            {
                char ch = char.ToUpper(alias[1]);
                return ch == 'A' || ch == 'B' || ch == 'D' || ch == 'E';
            }
            // Rewrites index 1 from the new filter-only value and the current compulsory and help
            // flags, so only the filter-only bit changes. Example: 'S' (compulsory, help) set to
            // true becomes 'E', and 'E' set to false returns to 'S'.
            set
            {
                if (!IsFilterCompulsary && !value && !HasFilterHelp)
                    alias = alias.Remove(1, 1).Insert(1, "O");
                else if (!IsFilterCompulsary && !value && HasFilterHelp)
                    alias = alias.Remove(1, 1).Insert(1, "H");
                else if (!IsFilterCompulsary && value && !HasFilterHelp)
                    alias = alias.Remove(1, 1).Insert(1, "A");
                else if (!IsFilterCompulsary && value && HasFilterHelp)
                    alias = alias.Remove(1, 1).Insert(1, "B");
                else if (IsFilterCompulsary && !value && !HasFilterHelp)
                    alias = alias.Remove(1, 1).Insert(1, "C");
                else if (IsFilterCompulsary && !value && HasFilterHelp)
                    alias = alias.Remove(1, 1).Insert(1, "S");
                else if (IsFilterCompulsary && value && !HasFilterHelp)
                    alias = alias.Remove(1, 1).Insert(1, "D");
                else if (IsFilterCompulsary && value && HasFilterHelp)
                    alias = alias.Remove(1, 1).Insert(1, "E");
            }
        }
        /// <summary>
        /// Read-only view of index 5 being 'A'; no member shown here writes that letter.
        /// </summary>
        public bool UseNullableJoin
        {
            get
            {
                return (char.ToUpper(alias[5]) == 'A');
            }
        }
        /// <summary>
        /// Drops the first seven characters of BaseViewName; a name shorter than seven characters
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public virtual string BaseViewCaption
        {
            get
            {
                return this.BaseViewName.Substring(7);
            }
        }
        /// <summary>
        /// For base view columns, drops the first seven characters of BaseColumnName, like
        /// BaseViewCaption does. Custom and filler columns use Caption instead, because their
        /// BaseColumnName is their whole expression.
        /// </summary>
        public string BaseColumnCaption
        {
            get
            {
                if (this.IsCustomColumn == false && this.IsFillerColumn == false)
                {
                    return this.BaseColumnName.Substring(7);
                }
                else
                {
                    return this.Caption;
                }
            }
        }
        /// <summary>
        /// For base view columns, returns the part of the expression after the last dot, so "v.col"
        /// gives "col"; with no dot, the whole expression. Custom and filler columns return the
        /// expression unchanged.
        /// </summary>
        public string BaseColumnName
        {
            get
            {
                if (this.IsCustomColumn == false && this.IsFillerColumn == false)
                {
                    return expression.Substring(expression.LastIndexOf('.') + 1);
                }
                else
                {
                    return this.expression;
                }
            }
        }
        /// <summary>
        /// For base view columns, returns the part before the first dot, and an expression without
        /// a dot makes Substring throw. Custom and filler columns instead report the name of the
        /// owning report or base view, and throw when the owner is neither.
        /// </summary>
        public virtual string BaseViewName
        {
            get
            {
                if (this.IsCustomColumn == false && this.IsFillerColumn == false)
                {
                    return expression.Substring(0, expression.IndexOf('.'));
                }
                else
                {
                    if (this.parent.Parent is Report)
                    {
                        return ((Report)this.parent.Parent).Name;
                    }

                    else if (this.parent.Parent is BaseView)
                    {
                        return ((BaseView)this.parent.Parent).Name;
                    }

                    throw new Exception("Column BaseViewName cannnot be determined");
                }
            }
        }
        public string Alias
        {
            get
            {
                return alias;
            }
        }
        public bool IsParameter
        {
            get
            {
                return isParameter;
            }
        }
        /// <summary>
        /// Returns the current expression, after any wrappers the constructor stripped, not the
        /// caption.
        /// </summary>
        public string Name
        {
            get
            {
                return expression;
            }
        }
        /// <summary>
        /// Index 4: 'A' is ascending, 'D' descending, and 'N' or anything else means none. The
        /// setter ignores values outside the three handled cases.
        /// </summary>
        public SortTypes SortType
        {
            get
            {
                switch (char.ToUpper(alias[4]))
                {
                    case 'N':
                        return SortTypes.None;
                    case 'A':
                        return SortTypes.Asc;
                    case 'D':
                        return SortTypes.Desc;
                    default:
                        return SortTypes.None;
                }
            }
            set
            {
                if (value == SortTypes.Asc)
                    alias = alias.Remove(4, 1).Insert(4, "A");
                else if (value == SortTypes.Desc)
                    alias = alias.Remove(4, 1).Insert(4, "D");
                else if (value == SortTypes.None)
                    alias = alias.Remove(4, 1).Insert(4, "N");
            }
        }
        /// <summary>
        /// The check reads the current GroupingType, so a rank assigned before a column switches to
        /// grid grouping is kept, and one assigned afterwards stores 0. RemoveSorting's renumbering
        /// of siblings also passes through here.
        /// </summary>
        public int SortOrder
        {
            get
            {
                return sortOrder;
            }
            set
            {
                //for grouping columns sort columauto generated
                if (this.GroupingType == GroupingTypes.Both || this.GroupingType == GroupingTypes.GridGrouping)
                    sortOrder = 0;
                else
                    sortOrder = value;
            }
        }
        /// <summary>
        /// Numeric and integer columns accept a new value only when it differs and the owner is a
        /// Report, which is then marked modified; under any other owner the value stays as it was.
        /// Every other data type is forced to Normal, whatever is assigned.
        /// </summary>
        public FigureInEnum FigureIn
        {
            get
            {
                return figureIn;
            }
            set
            {
                if (this.DataType == ColumnDataTypes.Numeric || this.DataType == ColumnDataTypes.Integer)
                {
                    if (figureIn != value && parent.Parent is Report)
                    {
                        ((Report)parent.Parent).isModified = true;
                        figureIn = value;
                    }
                }
                else
                {
                    figureIn = FigureInEnum.Normal;
                }
            }
        }
        /// <summary>
        /// Set by the constructor according to data type and report version, used by FooterText,
        /// and saved as the format attribute.
        /// </summary>
        public string Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
            }
        }
        public Style HeaderStyle
        {
            get
            {
                return headerStyle;
            }
            set
            {
                headerStyle = value;
            }
        }
        /// <summary>
        /// Does nothing unless the owner is a Report. A single quote anywhere in the value is
        /// rejected. For Time columns the value is one HH:mm:ss time, or two joined by '|', parsed
        /// with the invariant culture: "08:00:00|17:30:00" passes, while "8:00" fails.
        /// </summary>
        public string FilterValue
        {
            get
            {
                return filterValue;
            }
            set
            {
                if (parent.Parent is Report)
                {
                    if (!string.IsNullOrEmpty(value) && value.IndexOf("'") >= 0)
                    {
                        throw new ValidationException("Invalid charater ' (single quote) entered in the filter", this.Caption);
                    }


                    if (this.DataType == ColumnDataTypes.Time && !string.IsNullOrEmpty(value))
                    {
                        string[] timearr = value.Split('|');
                        DateTime time = DateTime.Now;

                        if (timearr.Length == 2)
                        {
                            if (!DateTime.TryParseExact(timearr[0], "HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out time) || !DateTime.TryParseExact(timearr[1], "HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out time))
                            {
                                throw new ValidationException(string.Format("Incorrect time or time format in '{0}' filter value. Time format must be hh:mm:ss.", this.Caption), this.Name);
                            }
                        }

                        if (!DateTime.TryParseExact(timearr[0], "HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out time))
                        {
                            throw new ValidationException(string.Format("Incorrect time or time format in '{0}' filter value. Time format must be hh:mm:ss.", this.Caption), this.Name);
                        }
                    }

                    filterValue = value;
                    // Any non-empty value, or a blank/nonblank operator with an empty value, adds
                    // a new Relation for this column to the report's Relations. Because the
                    // operator is checked here, it must be assigned before the value, as the
                    // constructor does.
                    if (!string.IsNullOrEmpty(value) || string.Compare(filterOperator, "blank", true) == 0 || string.Compare(filterOperator, "nonblank", true) == 0)
                    {
                        Report rpt = (Report)this.parent.Parent;
                        Relation relation = new Relation(this, rpt.Relations);
                        rpt.Relations.Add(relation);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the readable filter text. Blank and nonblank operators come first, even with an
        /// empty value; then an empty value gives "", and help-list columns give "Caption:value".
        /// Numbers join without spaces, so Age, "&gt;" and "30" give "Age&gt;30". Ranges, and Time
        /// with "between", split the value on '|' and quote both ends. Other text, single-date and
        /// time values are quoted after the operator, so Status, "=", "Open" gives "Status =
        /// 'Open'". A range value without '|' makes vals[1] throw.
        /// </summary>
        public string FilterText
        {
            get
            {
                if (string.Compare(this.filterOperator, "blank", true) == 0)
                {
                    return string.Format("{0} is Blank", this.Caption);
                }
                else if (string.Compare(this.filterOperator, "nonblank", true) == 0)
                {
                    return string.Format("{0} not Blank", this.Caption);
                }
                else if (string.IsNullOrEmpty(filterValue))
                {
                    return string.Empty;
                }
                else if (HasFilterHelp)
                {
                    return string.Format("{0}:{1}", Caption, filterValue);
                }
                else if (DataType == ColumnDataTypes.Integer || DataType == ColumnDataTypes.Numeric)
                {
                    return string.Format("{0}{1}{2}", Caption, filterOperator, filterValue);
                }
                else if (DataType == ColumnDataTypes.RangeDate || (DataType == ColumnDataTypes.Time && string.Compare(this.FilterOperator, "between", true) == 0))
                {
                    string[] vals;
                    vals = this.filterValue.Split('|');
                    return string.Format("{0} between '{1}' and '{2}'", Caption, vals[0], vals[1]);
                }
                else if (DataType == ColumnDataTypes.String || DataType == ColumnDataTypes.SingleDate || DataType == ColumnDataTypes.Time)
                {
                    return string.Format("{0} {1} '{2}'", Caption, filterOperator, filterValue);
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Plain store; FilterValue and FilterText interpret it, and changing it does not
        /// revalidate a value already stored.
        /// </summary>
        public string FilterOperator
        {
            get
            {
                return filterOperator;
            }
            set
            {
                filterOperator = value;
            }
        }
        /// <summary>
        /// GetExpression applies it only to numeric and integer columns. SaveToReportXmlDoc writes
        /// rt and ru only when it is not None.
        /// </summary>
        public RoundingTypes RoundingType
        {
            get
            {
                return roundingType;
            }
            set
            {
                roundingType = value;
            }
        }
        /// <summary>
        /// Decimal places used by the SQL rounding or truncation in GetExpression and by
        /// getColumnNumberFormat.
        /// </summary>
        public int RoundingOrTruncateUpto
        {
            get
            {
                return roundingOrTruncateUpto;
            }
            set
            {
                roundingOrTruncateUpto = value;
            }
        }
        public bool HasGrandTotal
        {
            get
            {
                return hasGrandTotal;
            }
            set
            {
                hasGrandTotal = value;
            }
        }
        /// <summary>
        /// Controls whether SaveToReportXmlDoc writes fv and fo; the constructor sets it when a
        /// value or a blank/nonblank operator was loaded.
        /// </summary>
        public bool SaveFilterValue
        {
            get
            {
                return saveFilterValue;
            }
            set
            {
                saveFilterValue = value;
            }
        }
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }
        public MergeTypes MergeType
        {
            get
            {
                return mergeType;
            }
            set
            {
                mergeType = value;
            }
        }
        /// <summary>
        /// Empty when FooterAggregate is None; otherwise footerValue formatted with format. For
        /// example, 1234.5 with DefaultNumericFormat gives "1,234.50" in a culture that uses comma
        /// grouping and a dot decimal separator.
        /// </summary>
        public string FooterText
        {
            get
            {
                if (this.FooterAggregate == AggregateTypes.None)
                {
                    return "";
                }
                return footerValue.ToString(format);
            }
        }
        /// <summary>
        /// Saved as fa only when it is not None; for version 1 reports the constructor derives it
        /// from AggregateType.
        /// </summary>
        public AggregateTypes FooterAggregate
        {
            get
            {
                return footerAggregate;
            }
            set
            {
                footerAggregate = value;
            }
        }
        /// <summary>
        /// Resolved through the parent collection on every read, so a column without a parent
        /// throws.
        /// </summary>
        public Application Application
        { get { return this.parent.Application; } }
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }
        /// <summary>
        /// True only when the error list exists and has at least one entry.
        /// </summary>
        public bool HasError
        {
            get
            {
                return (errorColNames != null && errorColNames.Count > 0);
            }
        }
        public List<ErrorColumn> ErrorColNames
        {
            get
            {
                return errorColNames;
            }
        }
        /// <summary>
        /// Returns the first entry whose name matches in a case-sensitive comparison, or null when
        /// nothing matches or the list was never created.
        /// </summary>
        public ErrorColumn getErrorColumnByColumnName(string name)
        {
            if (errorColNames != null)
            {
                for (int i = 0; i < errorColNames.Count; i++)
                {
                    if (string.Compare(errorColNames[i].errorColName, name) == 0)
                        return errorColNames[i];
                }
            }
            return null;
        }
        public ColumnCollection Parent
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// For Loading From Xml
        /// Build the Column object from the Xml document.
        /// </summary>
        internal Column(string Expression, string Alias, XmlDocument ReportXmlDoc, ColumnCollection Parent)
        {
            // Loading runs in a fixed order. The alias comes first, because DataType, Caption and
            // the flag getters read it; then the caption is revalidated, saved attributes are
            // found by caption, older-format rounding wrappers are removed, and attributes are
            // applied by report version. Finally the aggregate wrapper is removed and isParameter
            // is copied from the base view. Parent must be non-null, since later steps read
            // parent.Parent without a check.
            this.parent = Parent;
            this.ShowFilter = true;
            this.isParameter = false;       //is params are set from the base colums
            this.filterOperator = "=";
            // Surrounding spaces and brackets are removed, so "[NONN0_Age]" is stored as
            // "NONN0_Age".
            this.alias = Alias.Trim().Trim('[', ']');
            if (parent != null && parent.Parent != null && parent.Parent is Report && ((Report)parent.Parent).Type != ReportTypes.UserBaseView)
            {
                // The self-assignment runs the Caption setter's validation on the loaded caption.
                // User base views skip it, because their setter rejects non-custom columns.
                this.Caption = this.Caption;
            }
            this.expression = Expression.Trim();
            this.roundingType = RoundingTypes.None;

            XmlNode colXml = null;
            if (ReportXmlDoc != null)
            {
                // Finds the saved settings by caption, quoted so that any permitted character
                // matches.
                colXml = ReportXmlDoc.SelectSingleNode("/Report/columns/column[@caption=" + toXPathLiteral(this.Caption) + "]");
            }

            // Base view columns and version 1 reports can carry rounding written into the
            // expression. Both wrapper forms are recognised and removed, leaving the inner
            // expression and setting roundingType and the number of places, which defaults to 2.
            if (parent.Parent is BaseView || (parent.Parent is Report && ((Report)parent.Parent).Version.Major == 1))
            {
                this.roundingOrTruncateUpto = 2;
                int pos = expression.IndexOf("convert(numeric(28,", StringComparison.CurrentCultureIgnoreCase);
                int lastpos = -1;
                if (pos >= 0)
                {
                    this.roundingType = RoundingTypes.Round;
                    lastpos = expression.LastIndexOf(")");
                    this.roundingOrTruncateUpto = 2;
                    // Reads the single character after "convert(numeric(28," as the scale;
                    // int.TryParse writes 0 into the field when that character is not a digit.
                    // Example: "convert(numeric(28,2),V.Amt)" gives 2, and the start pos+22 with
                    // length lastpos-pos-22 cuts out "V.Amt".
                    int.TryParse(expression[pos + "convert(numeric(28,".Length].ToString(), out this.roundingOrTruncateUpto);
                    expression = expression.Substring(pos + "convert(numeric(28,,2),".Length - 1, lastpos - pos - "convert(numeric(28,,2),".Length + 1);
                }
                pos = expression.IndexOf("dbo.TruncateNumber(", StringComparison.CurrentCultureIgnoreCase);
                if (pos >= 0)
                {
                    this.roundingType = RoundingTypes.Truncate;
                    lastpos = expression.LastIndexOf(')');
                    this.roundingOrTruncateUpto = 2;
                    // The digit just before the last ')' gives the truncation places. For
                    // "dbo.TruncateNumber(V.Amt,2)" that yields 2, and the substring from after
                    // the opening parenthesis to just before ",2)" is "V.Amt". Only single-digit
                    // places fit this layout.
                    int.TryParse(expression[lastpos - 1].ToString(), out this.roundingOrTruncateUpto);
                    expression = expression.Substring(pos + "dbo.TruncateNumber(".Length, lastpos - pos - "dbo.TruncateNumber(".Length - ",2)".Length + 1);
                }
            }

            // Width defaults to DefaultColumnWidth. mergeType parses the enum name that
            // SaveToReportXmlDoc writes, so an unrecognised saved name makes Enum.Parse throw.
            this.width = Utility.getAttributeValue(colXml, "width", Column.DefaultColumnWidth);
            this.mergeType = (MergeTypes)Enum.Parse(typeof(MergeTypes), Utility.getAttributeValue(colXml, "merge", MergeTypes.None.ToString()));

            // Visible numeric and integer columns default to Far, and every other visible column
            // to Near.
            if (IsHidden == false)
            {
                if ((this.DataType == ColumnDataTypes.Integer || this.DataType == ColumnDataTypes.Numeric))
                {
                    this.align = (StringAlignment)Enum.Parse(typeof(StringAlignment), Utility.getAttributeValue(colXml, "align", StringAlignment.Far.ToString()));
                }
                else
                {
                    this.align = (StringAlignment)Enum.Parse(typeof(StringAlignment), Utility.getAttributeValue(colXml, "align", StringAlignment.Near.ToString()));
                }
            }

            this.hasGrandTotal = Utility.getAttributeValue(colXml, "gt", false);

            // gi, and later rt and fa, are stored as single characters and cast straight to their
            // enums, matching the (char) casts SaveToReportXmlDoc writes.
            this.groupingInterval = (GroupingIntervals)Utility.getAttributeValue(colXml, "gi", 'N');

            // The operator goes into the field before FilterValue is assigned, so the setter's
            // blank/nonblank check sees the loaded operator. Loading a value or such an operator
            // therefore also registers a Relation with the report.
            this.filterOperator = Utility.getAttributeValue(colXml, "fo", string.Empty);
            this.FilterValue = Utility.getAttributeValue(colXml, "fv", string.Empty);
            // True exactly when something filter-related was loaded, so the next save writes fv
            // and fo back.
            this.saveFilterValue = !string.IsNullOrEmpty(filterValue) || string.Compare(this.filterOperator, "blank", true) == 0 || string.Compare(this.filterOperator, "nonblank", true) == 0;
            this.figureIn = (FigureInEnum)Utility.getAttributeValue(colXml, "figIn", 1);

            this.format = string.Empty;
            this.ShowFilter = Utility.getAttributeValue(colXml, "sf", true);

            if (parent.Parent is Report)
            {
                Report rpt = (Report)parent.Parent;

                if (rpt.Version.Major == 1)
                {
                    // Version 1 reports have no go or so attributes, so ordering is derived.
                    // Grid-grouped columns get a groupingOrder one past the current column count
                    // and an ascending sort if unsorted. Every sorted column, grouped or not, then
                    // receives the next free sort rank.
                    if (this.GroupingType == GroupingTypes.Both || this.GroupingType == GroupingTypes.GridGrouping)  //needed for the sorting on datagrid.
                    {
                        this.groupingOrder = this.parent.Count + 1;
                        if (this.SortType == SortTypes.None)
                            this.SortType = SortTypes.Asc;
                        this.sortOrder = 0;
                    }
                    if (this.SortType != SortTypes.None)
                    {
                        this.sortOrder = getNextSortOrder();
                    }

                    // Version 1 formats: integers use the default, numerics get
                    // DefaultIntegerFormat plus one zero per decimal place from the rounding step
                    // above, and dates may take a saved format.
                    if (this.DataType == ColumnDataTypes.Integer)
                    {
                        this.format = Column.DefaultIntegerFormat;
                    }
                    else if (this.DataType == ColumnDataTypes.Numeric)
                    {
                        this.format = getColumnNumberFormat();
                    }
                    else if (this.DataType == ColumnDataTypes.RangeDate || this.DataType == ColumnDataTypes.SingleDate)
                    {
                        this.format = Utility.getAttributeValue(colXml, "format", Column.DefaultDateFormat);
                    }

                    // In version 1 the footer shows a sum only for columns whose grid aggregate is
                    // Sum.
                    if (AggregateType == AggregateTypes.Sum)
                    {
                        this.FooterAggregate = AggregateTypes.Sum;
                    }
                    else
                    {
                        this.FooterAggregate = AggregateTypes.None;
                    }
                }
                else if (rpt.Version.Major == 2)
                {
                    // Version 2 reads these settings from attributes, with fallbacks of 0 places,
                    // rounding 'N', no grouping or sort rank and footer 'O'. The format falls back
                    // to the default for the data type.
                    this.roundingOrTruncateUpto = Utility.getAttributeValue(colXml, "ru", 0);
                    this.RoundingType = (RoundingTypes)Utility.getAttributeValue(colXml, "rt", 'N');
                    this.groupingOrder = Utility.getAttributeValue(colXml, "go", 0);
                    this.sortOrder = Utility.getAttributeValue(colXml, "so", 0);
                    this.footerAggregate = (AggregateTypes)Utility.getAttributeValue(colXml, "fa", 'O');

                    if (this.DataType == ColumnDataTypes.RangeDate || this.DataType == ColumnDataTypes.SingleDate)
                    {
                        this.format = Utility.getAttributeValue(colXml, "format", Column.DefaultDateFormat);
                    }
                    else if (this.DataType == ColumnDataTypes.Integer)
                    {
                        this.format = Utility.getAttributeValue(colXml, "format", Column.DefaultIntegerFormat);
                    }
                    else if (this.DataType == ColumnDataTypes.Numeric)
                    {
                        this.format = Utility.getAttributeValue(colXml, "format", Column.DefaultNumericFormat);
                    }
                    else if (this.DataType == ColumnDataTypes.Time)
                    {
                        this.format = Utility.getAttributeValue(colXml, "format", Column.DefaultTimeFormat);
                    }
                    else
                    {
                        this.format = string.Empty;
                    }
                }
            }

            if (this.SqlAggregateType != AggregateTypes.None)
            {
                //At this point the column will be sum(hn8ar2_INpatient_Age) or somehting. We need to set the expresion to hn8ar2_Inpatient_Age
                int i1 = expression.IndexOf('(') + 1;
                // i1 is one past the first '(' and i2 is the last ')', so "sum(V.Age)" becomes
                // "V.Age". With no parentheses, i1 is 0 and i2 is -1, and nothing is cut.
                int i2 = expression.LastIndexOf(')');
                if (i1 >= 0 && i2 - i1 >= 0)
                {
                    this.expression = this.expression.Substring(i1, i2 - i1);
                }
            }

            //setting the isParameter from the BaseView to support the special condition in 
            //Insured demographics BaseView - Version (date of birth).
            if (parent.Parent is Report && this.IsCustomColumn == false && this.IsFillerColumn == false && this.Application.BaseViews.ContainsKey(this.BaseViewName))
            {
                // The base view column key is the expression text after its last underscore. If
                // the base view has no such column, isParameter stays false.
                string bvcol = this.expression.Substring(this.expression.LastIndexOf('_') + 1);
                this.isParameter = this.Application.BaseViews[this.BaseViewName].Columns[bvcol] == null ? false : this.Application.BaseViews[this.BaseViewName].Columns[bvcol].isParameter;
            }
        }

      
        /// <summary>
        /// For Baseview Only.
        /// Create a new column on the base view with the data type determined from its column code.
        /// </summary>
        internal Column(string ColumnName, string BaseViewName, ColumnCollection Parent)
            : this(BaseViewName + "." + ColumnName, ColumnName, (XmlDocument)null, Parent)
        {
            // The chained call builds the expression as BaseViewName.ColumnName and uses
            // ColumnName itself as the alias, so that name must carry the code prefix. Width is
            // then reset to 0, replacing the default the chained constructor set.
            this.width = 0;
        }

        /// <summary>
        /// For custom columns
        /// Create a new custom colum, not associated to any base view.
        /// </summary>
        internal Column(string Caption, string Expression, ColumnDataTypes DataType, ColumnCollection Parent)
            : this(Expression, (char)DataType + "ONONY_" + Caption, (XmlDocument)null, Parent)
        {
            // The chained alias is the data type character followed by ONONY_ and the caption: no
            // filter flags, no grouping, no aggregates, no sort, and the custom marker at index 5.
            // Width is reset to 0 afterwards.
            this.width = 0;
        }

        /// <summary>
        /// Runs the help-list stored procedure for this column and returns its rows in a new
        /// DataTable on every read. It works only for columns owned by a Report, because the owner
        /// is cast without a check. The report's WebState is switched on before the query and off
        /// after it.
        /// </summary>
        public DataTable HelpDataSource
        {
            get
            {
                Report rpt = (Report)this.parent.Parent;
                DataTable dt = new DataTable();

                rpt.WebState(true);

                SqlDataAdapter da = new SqlDataAdapter("sp_CRGetHelpDataSource", rpt.sqlcon);

                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                da.SelectCommand.Parameters.Clear();

                // The base view caption, and the current user's type as a one-character code, are
                // sent only for the product value checked here.
                if (this.Application.Product == Products.Protector)
                {
                    da.SelectCommand.Parameters.Add("@Ps_BaseViewCaption", SqlDbType.VarChar, 255);
                    da.SelectCommand.Parameters["@Ps_BaseViewCaption"].Value = this.BaseViewCaption;

                    da.SelectCommand.Parameters.Add("@Ps_EntityType", SqlDbType.Char, 1);
                    da.SelectCommand.Parameters["@Ps_EntityType"].Value = (char)this.Application.CurrentUser.Type;
                }

                da.SelectCommand.Parameters.Add("@Ps_ColumnCaption", SqlDbType.VarChar, 255);

                string strExchangeAvailability = this.Application.GetSystemParamValue(125);

                // When system parameter 125 is "Y", the column whose base caption is EXCHANGE
                // sends the fixed caption shown here and adds the report Id as @Pn_MenuNo. Every
                // other case sends BaseColumnCaption.
                if (strExchangeAvailability == "Y")
                {
                    if (this.Application.Product.ToString().Trim().ToUpper() == "PROTECTOR" && this.BaseColumnCaption.ToUpper() == "EXCHANGE")
                    {
                        da.SelectCommand.Parameters["@Ps_ColumnCaption"].Value = "USERWISEREPORTWISEEXCHANGE";
                        if (rpt != null)
                        {
                            da.SelectCommand.Parameters.Add("@Pn_MenuNo", SqlDbType.Int);
                            da.SelectCommand.Parameters["@Pn_MenuNo"].Value = rpt.Id;
                        }
                    }
                    else
                    {
                        da.SelectCommand.Parameters["@Ps_ColumnCaption"].Value = this.BaseColumnCaption;
                    }
                }
                else
                {
                    da.SelectCommand.Parameters["@Ps_ColumnCaption"].Value = this.BaseColumnCaption;
                }

                da.SelectCommand.Parameters.Add("@Pn_UserNo", SqlDbType.Int);
                da.SelectCommand.Parameters["@Pn_UserNo"].Value = this.Application.CurrentUser.Id;

                // Fill opens the adapter's connection if it is closed and closes it again
                // afterwards; the adapter is disposed once the table is filled.
                da.Fill(dt);
                da.Dispose();
                rpt.WebState(false);
                return dt;
            }
        }

        /// <summary>
        /// Insert all the column information into the XML document at the end of the columns element.
        /// </summary>
        public void SaveToReportXmlDoc(XmlDocument xml)
        {
            // The attribute names match those the loading constructor reads. name carries the full
            // alias, so data type, filter flags, grouping, aggregates, sort type and marker travel
            // in it, while caption is the value the constructor's XPath matches on.
            XmlNode colElement = xml.CreateNode("element", "column", "");

            colElement.Attributes.Append(xml.CreateAttribute("name")).Value = this.alias;
            colElement.Attributes.Append(xml.CreateAttribute("caption")).Value = this.Caption;
            colElement.Attributes.Append(xml.CreateAttribute("width")).Value = this.width.ToString();
            colElement.Attributes.Append(xml.CreateAttribute("format")).Value = this.format;
            // Optional attributes are written only when they differ from the constructor's
            // defaults; alignment is omitted when it is General.
            if (this.align != StringAlignment.General)
            {
                colElement.Attributes.Append(xml.CreateAttribute("align")).Value = this.align.ToString();
            }
            if (this.roundingType != RoundingTypes.None)
            {
                colElement.Attributes.Append(xml.CreateAttribute("ru")).Value = this.roundingOrTruncateUpto.ToString();
                colElement.Attributes.Append(xml.CreateAttribute("rt")).Value = ((char)this.roundingType).ToString();
            }
            colElement.Attributes.Append(xml.CreateAttribute("merge")).Value = this.mergeType.ToString();

            if (this.groupingInterval != GroupingIntervals.None)
                Utility.setAttributeValue(colElement, "gi", ((char)this.groupingInterval));

            // The sort rank is saved only for sorted columns, and the grouping order only for
            // grid-grouped ones.
            if (this.SortType != SortTypes.None)
            {
                Utility.setAttributeValue(colElement, "so", this.SortOrder);
                Utility.setAttributeValue(colElement, "st", ((char)this.SortType));
            }

            if (this.GroupingType == GroupingTypes.Both || this.GroupingType == GroupingTypes.GridGrouping)
            {
                Utility.setAttributeValue(colElement, "go", this.groupingOrder);
            }

            if (this.saveFilterValue == true)
            {
                Utility.setAttributeValue(colElement, "fv", this.filterValue);
                Utility.setAttributeValue(colElement, "fo", this.filterOperator);
            }

            if (this.ShowFilter == false)
                Utility.setAttributeValue(colElement, "sf", this.showFilter);

            if (this.footerAggregate != AggregateTypes.None)
                Utility.setAttributeValue(colElement, "fa", ((char)this.footerAggregate));

            if (this.figureIn != FigureInEnum.Normal)
            {
                Utility.setAttributeValue(colElement, "figIn", ((int)this.figureIn));
            }

            // The document must already contain a Report element with a columns child; otherwise
            // the indexer returns null and AppendChild throws NullReferenceException.
            xml["Report"]["columns"].AppendChild(colElement);
        }

        internal void SetIsParameter(bool value)
        {
            // Internal write access to isParameter, which is otherwise exposed only through a
            // getter.
            this.isParameter = value;
        }

        // Move the current column up by one
        public void MoveUp()
        {
            // A column that is already first, or is not found (IndexOf gives -1), stays where it
            // is.
            int currentIndex = parent.IndexOf(this);
            if (currentIndex > 0)
            {
                parent.Move(this, currentIndex - 1);
            }
        }

        // Move the current column down by one
        public void MoveDown()
        {
            int currentIndex = parent.IndexOf(this);
            // The last column stays where it is.
            if (currentIndex + 1 < parent.Count)
            {
                parent.Move(this, currentIndex + 1);
            }
        }

        /// <summary>
        /// Returns one more than the highest SortOrder in the parent collection, and at least 1.
        /// Ranks 0, 2 and 3 give 4, and all zeros give 1.
        /// </summary>
        private int getNextSortOrder()
        {
            int maxSortOrder = 1;
            foreach (Column c in parent)
            {
                if (c.SortOrder >= maxSortOrder)
                {
                    maxSortOrder = c.SortOrder + 1;
                }
            }
            return maxSortOrder;
        }

        /// <summary>
        /// Returns the caption, the text after the alias's first underscore.
        /// </summary>
        public override string ToString()
        {
            return Caption;
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape for quotes, so the value is wrapped in
        /// whichever quote it lacks. When it holds both kinds, concat joins double-quoted pieces
        /// with '"' literals, so a"b'c becomes concat("a",'"',"b'c").
        /// </summary>
        private static string toXPathLiteral(string value)
        {
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            return "concat(\"" + value.Replace("\"", "\",'\"',\"") + "\")";
        }

        /// <summary>
        /// Appends a point and one zero per decimal place to DefaultIntegerFormat. Three places end
        /// in "0.000", while 0 or a negative count returns the integer format unchanged.
        /// </summary>
        private string getColumnNumberFormat()
        {
            string format = Column.DefaultIntegerFormat;
            if (this.roundingOrTruncateUpto > 0)
            {
                format = format + ".";
                for (int i = 0; i < this.roundingOrTruncateUpto; i++)
                {
                    format = format + "0";
                }
            }
            return format;
        }

        /// <summary>
        /// Takes this column out of the ranking and closes the gap: with ranks 1, 2 and 3, removing
        /// rank 2 turns 3 into 2. The shift goes through the SortOrder setter, so a grid-grouped
        /// sibling ends at 0 instead. Nothing happens when the column has no positive rank, even if
        /// its SortType is set.
        /// </summary>
        public void RemoveSorting()
        {
            if (this.sortOrder > 0)
            {
                foreach (Column c in this.parent)
                {
                    if (c.SortOrder > this.sortOrder)
                    {
                        c.SortOrder = c.SortOrder - 1;
                    }
                }
                this.sortOrder = 0;
                this.SortType = SortTypes.None;
            }
        }

        /// <summary>
        /// Rebuilds the SQL select expression from Name for numeric and integer columns, with the
        /// SQL aggregate inside and the rounding outside; the constructor removes them outer first.
        /// Example: Name "V.Amt" with Sum and Round to 2 gives a tab followed by
        /// convert(numeric(28,2),sum(V.Amt)). Truncation calls TruncateNumber in the application's
        /// SchemaName. Other data types return Name unchanged.
        /// </summary>
        public string GetExpression()
        {
            string expr = this.Name;
            if (this.DataType == ColumnDataTypes.Numeric || this.DataType == ColumnDataTypes.Integer)
            {
                if (this.SqlAggregateType == AggregateTypes.Average)
                {
                    expr = string.Format("avg({0})", expr);
                }
                else if (this.SqlAggregateType == AggregateTypes.Count)
                {
                    expr = string.Format("count({0})", expr);
                }
                else if (this.SqlAggregateType == AggregateTypes.Max)
                {
                    expr = string.Format("max({0})", expr);
                }
                else if (this.SqlAggregateType == AggregateTypes.Min)
                {
                    expr = string.Format("min({0})", expr);
                }
                else if (this.SqlAggregateType == AggregateTypes.Sum)
                {
                    expr = string.Format("sum({0})", expr);
                }

                if (this.RoundingType == RoundingTypes.Round)
                {
                    expr =
                        string.Format("\tconvert(numeric(28,{1}),{0})", expr, RoundingOrTruncateUpto);
                }
                else if (this.RoundingType == RoundingTypes.Truncate)
                {
                    expr =
                        string.Format("\t{2}.TruncateNumber({0},{1})", expr, RoundingOrTruncateUpto, this.Application.SchemaName);
                }
            }
            return expr;
        }

        /// <summary>
        /// Records the replacement on the first error entry only; with no entries, the call does
        /// nothing.
        /// </summary>
        public void RebindColumn(Column newcol)
        {
            if (this.errorColNames != null && this.errorColNames.Count > 0)
            {
                this.errorColNames[0].newColumn = newcol;
            }
        }

        /// <summary>
        /// Applies the recorded replacements and skips entries without one. Custom columns splice
        /// each replacement's expression into their own. Other columns take the replacement's
        /// expression outright, plus its first two alias characters (data type and filter flags),
        /// and keep their own grouping, aggregate, sort, marker and caption. When several entries
        /// have replacements, the last one wins for non-custom columns.
        /// </summary>
        public void RebindColumn()
        {
            if (errorColNames != null)
            {
                if (this.IsCustomColumn == true)
                {
                    for (int i = 0; i < errorColNames.Count; i++)
                    {
                        if (errorColNames[i].newColumn != null)
                        {
                            int pos = -1;
                            int strtPos = -1;
                            // Each occurrence is treated as a six-character code, an underscore
                            // and the error name: the span starts six characters before the last
                            // underscore preceding the match and is replaced as a whole. In
                            // "abcdef_Old*2" with error name Old, "abcdef_Old" is swapped for the
                            // new expression, and the search then restarts from the beginning.
                            pos = this.expression.IndexOf(errorColNames[i].errorColName);
                            while (pos >= 0)
                            {
                                strtPos = this.expression.LastIndexOf('_', pos);
                                if (strtPos >= 6)
                                {
                                    strtPos = strtPos - 6;
                                    string newexpr = this.expression.Remove(strtPos, pos - strtPos + errorColNames[i].errorColName.Length);
                                    newexpr = newexpr.Insert(strtPos, errorColNames[i].newColumn.expression);
                                    this.expression = newexpr;
                                }
                                pos = this.expression.IndexOf(errorColNames[i].errorColName);
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < errorColNames.Count; i++)
                    {
                        if (errorColNames[i].newColumn != null)
                        {
                            this.expression = errorColNames[i].newColumn.expression;
                            this.alias = errorColNames[i].newColumn.alias.Substring(0, 2) + this.alias.Remove(0, 2);
                        }
                    }
                }
            }
        }
    }
}
