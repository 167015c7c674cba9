/*
 * Represents one condition of a report query and renders it as SQL text through ToString. A
 * condition is an inner join between two columns, a filter built from a column's filter operator
 * and value, a pair of strings with a type the caller gives, or the hidden join that ties a
 * baseview's connection-id column to the session id. Aggregated filters are placed in HAVING.
 * RelationCollection stores these relations and uses their sides and type to detect duplicates and
 * to remove joins or filters.
 */
using System;
using System.Globalization;

namespace MATCH.ReportBuilder.Engine
{
    public class Relation
    {
        #region Fields...
        /// <summary>
        /// These are typed object because the sides differ by kind. Joins and a filter's left side
        /// hold a Column, a filter's right side holds the filter value string, and the string and
        /// hidden-join constructors store plain strings. ToString casts each side according to the
        /// relation type.
        /// </summary>
        private object leftColumn, rightColumn;
        private RelationTypes type;
        private bool saveFilterCondition = false;
        private RelationCollection parent = null;
        /// <summary>
        /// The filter constructor sets this from the column's FilterOperator. The string and date
        /// branch of ToString compares this field, while the numeric and time branches read the
        /// column's FilterOperator again.
        /// </summary>
        public string Operator = "=";
        #endregion

        #region Properties...
        public object LeftColumn
        {
            get { return leftColumn; }
        }

        public object RightColumn
        {
            get { return rightColumn; }
        }

        public RelationTypes Type
        {
            get { return type; }
        }

        public bool SaveFilterContion
        {
            get { return saveFilterCondition; }
            set { saveFilterCondition = value; }
        }

        public Application Application
        {
            get { return parent.Application; }
        }
        #endregion

        public Relation(Column LHS, Column RHS, RelationCollection Parent)
        {
            leftColumn = LHS;
            rightColumn = RHS;
            type = RelationTypes.InnerJoinCondition;
            parent = Parent;
        }
        public Relation(Column Column, RelationCollection Parent)
        {
            parent = Parent;
            leftColumn = Column;
            this.Operator = Column.FilterOperator;
            rightColumn = Column.FilterValue;
            // A column with a SQL aggregate can only be filtered after grouping, so it gets the
            // having-clause type.
            if (Column.SqlAggregateType != AggregateTypes.None)
            {
                this.type = RelationTypes.HavingClauseFilterCondition;
            }
            else
            {
                this.type = RelationTypes.FilterCondition;
            }
            // The filter is marked for saving only on user baseview reports and only when the
            // column asks for it. This reads parent.Parent, so the collection must belong to a
            // report.
            saveFilterCondition = (parent.Parent.Type == ReportTypes.UserBaseView)
                                            && Column.SaveFilterValue;
        }
        public Relation(string LHS, string RHS, RelationTypes Type, RelationCollection Parent)
        {
            leftColumn = LHS;
            rightColumn = RHS;
            type = Type;
            parent = Parent;
        }

        public Relation(string BaseViweName, RelationCollection Parent)
        {
            leftColumn = BaseViweName + ".HON000_ConnectionID";
            rightColumn = "@@SPID";
            type = RelationTypes.HiddenConnectionIdJoin;
            parent = Parent;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside one quoted SQL literal; for example,
        /// it's becomes it''s. A null value is returned as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Accepts text that parses as a decimal in the invariant culture with float style, which
        /// allows a sign, a decimal point and an exponent. The original text is returned unchanged.
        /// "1.5" and "-2e3" pass, while "1,5" and null throw a ValidationException carrying the
        /// column's caption and name.
        /// </summary>
        private static string NumericLiteral(string value, Column c)
        {
            decimal parsed;
            if (value == null || !Decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                throw new ValidationException(String.Format(
                    "Incorrect numeric value in '{0}' filter value.", c.Caption), c.Name);
            return value;
        }

        /// <summary>
        /// The trimmed operator must be non-empty and made only of the characters &lt;, &gt;, = and
        /// !. "&gt;=" and "&lt;&gt;" pass, "like" throws, and the untrimmed operator is what gets
        /// returned.
        /// </summary>
        private static string ComparisonOperator(Column c)
        {
            string op = c.FilterOperator == null ? String.Empty : c.FilterOperator.Trim();
            if (op.Length == 0 || op.Trim("<>=!".ToCharArray()).Length != 0)
                throw new ValidationException(String.Format(
                    "Incorrect filter operator in '{0}' filter.", c.Caption), c.Name);
            return c.FilterOperator;
        }

        public override string ToString()
        {
            if (type == RelationTypes.InnerJoinCondition)
            {
                // When the left column uses a nullable join, columns A.x and B.y render as
                // "ISNULL(A.x,B.y)=B.y", so a null on that side still matches. The left side is
                // checked before the right.
                if (((Column)leftColumn).UseNullableJoin)
                {
                    return String.Format("ISNULL({0},{1})={1}", (((Column)leftColumn).Name), (((Column)rightColumn).Name));
                }
                if (((Column)rightColumn).UseNullableJoin)
                {
                    return String.Format("ISNULL({0},{1})={1}", (((Column)rightColumn).Name), (((Column)leftColumn).Name));
                }
                return String.Format("{0}={1}", (((Column)leftColumn).Name), (((Column)rightColumn).Name));
            }
            else if (type == RelationTypes.FilterCondition || type == RelationTypes.HavingClauseFilterCondition)
            {
                Column c = (Column)leftColumn;
                // BaseView marks a column as a parameter when its dependent exec refers to it, so
                // the value goes into that exec rather than into a condition. The empty string
                // means no condition.
                if (c.IsParameter)
                    return String.Empty;
                if (c.DataType == ColumnDataTypes.String || c.DataType == ColumnDataTypes.SingleDate)
                {
                    
                    if (parent != null && parent.Parent != null && parent.Parent.Application.Product == Products.Protector)
                    {
                        // For the product checked above, a column that is neither custom nor
                        // filler and whose base caption is FamilyCode adds no condition on user
                        // and sample reports.
                        if (!c.IsCustomColumn && !c.IsFillerColumn && c.BaseColumnCaption == "FamilyCode")
                        {
                            if (parent.Parent.Type == ReportTypes.UserReport || parent.Parent.Type == ReportTypes.SampleReport)
                            {
                                return String.Empty;
                            }
                        }
                    }
                    
                    
                    // Operators are compared case-insensitively. Like and not like append %, so
                    // the value "ab" gives "col like 'ab%'", which is a prefix match.
                    if (String.Compare(Operator, "equals", true) == 0)
                        return String.Format("{0}='{1}'", c.Name, EscapeLiteral(c.FilterValue));
                    else if (String.Compare(Operator, "not equals", true) == 0)
                        return String.Format("{0}<>'{1}'", c.Name, EscapeLiteral(c.FilterValue));
                    else if (String.Compare(Operator, "like", true) == 0)
                        return String.Format("{0} like '{1}%'", c.Name, EscapeLiteral(c.FilterValue));
                    else if (String.Compare(Operator, "not like", true) == 0)
                        return String.Format("{0} not like '{1}%'", c.Name, EscapeLiteral(c.FilterValue));
                    else if (String.Compare(Operator, "between", true) == 0)
                    {
                        // Escaping happens before the split. Exactly two comma-separated parts are
                        // needed, and any other count yields no condition.
                        String[] val = EscapeLiteral(c.FilterValue).Split(new char[] { ',' });
                        if (val.Length == 2)
                            return String.Format("{0} between '{1}' and '{2}'", c.Name, val[0], val[1]);
                        else return String.Empty;
                    }
                    else if (String.Compare(Operator, "in", true) == 0 || String.Compare(Operator, "not in", true) == 0)
                    {
                        String[] val = EscapeLiteral(c.FilterValue).Split(new char[] { ',' });
                        // The value "a,b" becomes "'a','b'", which gives "col in ('a','b')".
                        String v = "'" + String.Join("','", val) + "'";
                        if (String.Compare(Operator, "in", true) == 0)
                            return String.Format("{0} in ({1})", c.Name, v);
                        else
                            return String.Format("{0} not in ({1})", c.Name, v);
                    }
                    else if (String.Compare(Operator, "blank", true) == 0)
                        return String.Format("ISNULL({0},'')=''", c.Name);
                    else if (String.Compare(Operator, "nonblank", true) == 0)
                        return String.Format("ISNULL({0},'')<>''", c.Name);
                    else return String.Format("{0}='{1}'", c.Name, EscapeLiteral(c.FilterValue));
                }
                else if (c.DataType == ColumnDataTypes.Integer || c.DataType == ColumnDataTypes.Numeric)
                {
                    // Numeric filters use the column's expression rather than its name. Between is
                    // inclusive, so "1,10" gives "expr >= 1 and expr <= 10", and any other number
                    // of parts yields no condition.
                    if (String.Compare(Operator, "between", true) == 0)
                    {
                        String[] val = c.FilterValue.Split(new char[] { ',' });
                        if (val.Length == 2)
                            return String.Format("{0} >= {1} and {0} <= {2}", c.GetExpression(),
                                NumericLiteral(val[0], c), NumericLiteral(val[1], c));
                        else return String.Empty;
                    }
                    else
                        return String.Format("{0}{1}{2}", c.GetExpression(), ComparisonOperator(c), NumericLiteral(c.FilterValue, c));
                }
                else if (c.DataType == ColumnDataTypes.RangeDate)
                {
                    // The value holds two dd-MM-yyyy dates separated by |. Equal dates give an
                    // equality test and different dates give a between test, with each date
                    // rewritten as yyyy-MM-dd. A value without | or in another format throws.
                    String[] vals = c.FilterValue.Split(new char[] { '|' });
                    if (vals[0] == vals[1])
                        return String.Format("\tConvert(datetime,{0},105)='{1}'", c.Name, DateTime.ParseExact(vals[0], "dd-MM-yyyy", null).ToString("yyyy-MM-dd"));
                    else
                        return String.Format("\tconvert(datetime,{0},105) between '{1}' and '{2}'", c.Name,
                            DateTime.ParseExact(vals[0], "dd-MM-yyyy", null).ToString("yyyy-MM-dd"),
                            DateTime.ParseExact(vals[1], "dd-MM-yyyy", null).ToString("yyyy-MM-dd"));
                }
                else if (c.DataType == ColumnDataTypes.Time)
                {
                    String[] vals = c.FilterValue.Split(new char[] { '|' });
                    DateTime parsed = DateTime.Now;
                    // Time values must be in HH:mm:ss form. The column is converted with style 8
                    // so that only its time of day is compared, and between needs exactly two such
                    // values.
                    if (String.Compare(c.FilterOperator, "between", true) == 0)
                    {
                        // "HH" is a 24-hour format, so hours 00 to 23 parse. A value like
                        // 13:00:00 is accepted.
                        if (vals.Length != 2 ||
                            !DateTime.TryParseExact(vals[0], "HH:mm:ss",
                                    DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out parsed) ||
                            !DateTime.TryParseExact(vals[1], "HH:mm:ss",
                                    DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out parsed))
                            throw new ValidationException(String.Format(
                                "Incorrect time format in '{0}' filter value. Time format must be hh:mm:ss.", c.Caption),
                                c.Name);
                        return String.Format("convert(datetime,convert(varchar,{0},8),8) between convert(datetime,'{1}',8) and convert(datetime,'{2}',8)",
                            c.Name, vals[0], vals[1]);
                    }
                    else
                    {
                        // Any other operator checks only the first value and takes the operator
                        // from ComparisonOperator.
                        if (!DateTime.TryParseExact(vals[0], "HH:mm:ss",
                                DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out parsed))
                            throw new ValidationException(String.Format(
                                        "Incorrect time format in '{0}' filter value. Time format must be hh:mm:ss.", c.Caption),
                                        c.Name);
                        return String.Format("convert(datetime,convert(varchar,{0},8),8) {1} convert(datetime,'{2}',8)",
                            c.Name, ComparisonOperator(c), vals[0]);
                    }
                }
                // Data types not handled above, such as Hidden, reach this throw.
                throw new Exception("Filter condition cannot be created. Unknown datatype uncountered.");
            }
            else if (type == RelationTypes.HiddenConnectionIdJoin)
            {
                return String.Format("{0}={1}", leftColumn, rightColumn);
            }
            else
            {
                throw new Exception("Unkown relation type encountered");
            }
        }
    }
}
