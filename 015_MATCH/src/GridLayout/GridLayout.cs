/*
 * Parses an XML layout into two ordered lists, grouped columns and plain columns, and hands the
 * layout and a DataTable to the Excel exporter. GridLayout selects the GroupColumn and Column
 * nodes and builds one GroupedColumn or Column per node. Each of those reads its attributes
 * through XmlUtility, which falls back to a default when an attribute is missing. Document order
 * matters: ToExcel treats the first GroupColumn as the outermost grouping level and writes the
 * Column entries left to right in that order.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Xml;

namespace MATCH.GridLayout
{
    /// <summary>
    /// Provide Feature for having nested and subtotal features like Excel Format
    /// </summary>
    public class GridLayout
    {
        XmlDocument xDocLayout;
        List<GroupedColumn> groupedColumns;
        List<Column> columns;

        /// <summary>
        /// Returns the live list, so callers can add, remove or reorder grouping levels after
        /// construction and before exporting.
        /// </summary>
        public List<GroupedColumn> GroupedColumns
        {
            get { return groupedColumns; }
        }

        public List<Column> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Create New Grid Layout
        /// </summary>
        /// <param name="xml"></param>
        public GridLayout(string xml)
        {
            // LoadXml throws on malformed XML. A well-formed document without these paths leaves
            // both lists empty, and an export then writes only an empty Report sheet.
            xDocLayout = new XmlDocument();
            xDocLayout.LoadXml(xml);

            columns = new List<Column>();
            groupedColumns = new List<GroupedColumn>();
            // The paths are absolute and case-sensitive, so the root must be GridLayout and the
            // element names must match exactly.
            XmlNodeList xNodeCols = xDocLayout.SelectNodes("/GridLayout/GroupedColumns/GroupColumn");
            foreach (XmlNode xNodeCol in xNodeCols)
            {
                groupedColumns.Add(new GroupedColumn(xNodeCol));
            }

            xNodeCols = xDocLayout.SelectNodes("/GridLayout/Columns/Column");
            foreach (XmlNode xNodeCol in xNodeCols)
            {
                columns.Add(new Column(xNodeCol));
            }
        }

        /// <summary>
        /// Each call builds a fresh exporter with its own workbook, so repeated exports do not
        /// share sheets.
        /// </summary>
        public void ExportToExcel(string filepath, System.Data.DataTable dtSource)
        {
            Export.ToExcel export = new Export.ToExcel(this, dtSource);
            export.Export(filepath);
        }
    }

    /// <summary>
    /// Grid Configuration for Columns
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Name is the DataTable column that ToExcel reads for this column. It has no setter, so it
        /// is fixed by the XML.
        /// </summary>
        string name;
        string caption;
        string format;
        AggregateEnum aggregate;
        Unit width;
        System.Drawing.StringAlignment align;

        public string Name
        {
            get { return name; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string Format
        {
            get { return format; }
            set { format = value; }
        }

        public AggregateEnum Aggregate
        {
            get { return aggregate; }
            set { aggregate = value; }
        }

        public Unit Width
        {
            get { return width; }
            set { width = value; }
        }

        public System.Drawing.StringAlignment Align
        {
            get { return align; }
            set { align = value; }
        }

        internal Column(XmlNode xNodeCol)
        {
            name = XmlUtility.getAttributeValue(xNodeCol, "name", string.Empty);
            caption = XmlUtility.getAttributeValue(xNodeCol, "caption", string.Empty);
            format = XmlUtility.getAttributeValue(xNodeCol, "format", string.Empty);
            // Alignment defaults to Near. Only center and right, compared without case, change it,
            // so left or any unknown text stays Near.
            string al = XmlUtility.getAttributeValue(xNodeCol, "align", "Near");
            align = System.Drawing.StringAlignment.Near;
            // Aggregate is parsed ignoring case. A name that is not an AggregateEnum member makes
            // Enum.Parse throw, and the whole layout fails to load.
            aggregate = (AggregateEnum)Enum.Parse(typeof(AggregateEnum), XmlUtility.getAttributeValue(xNodeCol, "aggregate", "None"), true);
            if (string.Compare(al, "center", true) == 0)
            {
                align = System.Drawing.StringAlignment.Center;
            }
            else if (string.Compare(al, "right", true) == 0)
            {
                align = System.Drawing.StringAlignment.Far;
            }
            string w = XmlUtility.getAttributeValue(xNodeCol, "width", "0px");
            // Unit.Parse reads strings such as 120px. A missing width gives 0px, which ToExcel
            // passes on as a column width of 0.
            width = Unit.Parse(w);
        }
    }

    /// <summary>
    /// Grid Configuration for Grouped Columns
    /// </summary>
    public class GroupedColumn
    {
        string name;
        string caption;
        string format;
        GroupedRowPosition position;
        Unit width;
        string headerText;
        string footerText;

        public string Name
        {
            get { return name; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string Format
        {
            get { return format; }
            set { format = value; }
        }

        public GroupedRowPosition Position
        {
            get { return position; }
            set { position = value; }
        }

        public Unit Width
        {
            get { return width; }
            set { width = value; }
        }

        public string HeaderText
        {
            get { return headerText; }
            set { headerText = value; }
        }

        public string FooterText
        {
            get { return footerText; }
            set { footerText = value; }
        }

        /// <summary>
        /// Unlike Column, width defaults to 100px and position to HeaderAndFooter, so a bare
        /// GroupColumn gets both a header and a footer row. Position is parsed ignoring case, and
        /// ToExcel tests it as flags.
        /// </summary>
        internal GroupedColumn(XmlNode xNodeGCol)
        {
            caption = XmlUtility.getAttributeValue(xNodeGCol, "caption", string.Empty);
            name = XmlUtility.getAttributeValue(xNodeGCol, "name", string.Empty);
            format = XmlUtility.getAttributeValue(xNodeGCol, "format", string.Empty);
            width = Unit.Parse(XmlUtility.getAttributeValue(xNodeGCol, "width", "100px"));
            // Header and footer texts are format strings in which ToExcel puts the group value in
            // {0} and the caption in {1}. A placeholder such as {2} makes string.Format throw
            // during export.
            footerText = XmlUtility.getAttributeValue(xNodeGCol, "footerText", string.Empty);
            headerText = XmlUtility.getAttributeValue(xNodeGCol, "headerText", string.Empty);
            position = (GroupedRowPosition)Enum.Parse(typeof(GroupedRowPosition), XmlUtility.getAttributeValue(xNodeGCol, "position", "HeaderAndFooter"), true);
        }

    }

    /// <summary>
    /// Attribute helpers: each getter returns the default when the node, its attribute collection
    /// or the named attribute is null. The int, char and bool getters also return it when the text
    /// does not parse.
    /// </summary>
    static class XmlUtility
    {
        internal static void setAttributeValue(XmlNode Node, string AttributeName, bool Value)
        {
            // A bool is written as 1 or 0, which the bool getter below reads back.
            setAttributeValue(Node, AttributeName, Value ? 1 : 0);
        }

        internal static void setAttributeValue(XmlNode Node, string AttributeName, object Value)
        {
            // Creates the attribute on first write and overwrites it afterwards, so the node never
            // gets a second attribute of the same name.
            if (Node.Attributes[AttributeName] == null)
            {
                Node.Attributes.Append(Node.OwnerDocument.CreateAttribute(AttributeName)).Value = Value.ToString();
            }
            else
            {
                Node.Attributes[AttributeName].Value = Value.ToString();
            }
        }

        internal static string getAttributeValue(XmlNode Node, string AttributeName, string DefaultValue)
        {
            if (Node != null && Node.Attributes != null && Node.Attributes[AttributeName] != null)
            {
                return Node.Attributes[AttributeName].Value;
            }
            else
            {
                return DefaultValue;
            }
        }

        internal static int getAttributeValue(XmlNode Node, string AttributeName, int DefaultValue)
        {
            // TryParse sets tmpValue to 0 on failure, which is why the default is returned
            // explicitly instead of tmpValue.
            int tmpValue = DefaultValue;

            if (Node != null && Node.Attributes != null && Node.Attributes[AttributeName] != null)
            {
                if (Int32.TryParse(Node.Attributes[AttributeName].Value, out tmpValue))
                {
                    return tmpValue;
                }
                else
                {
                    return DefaultValue;
                }
            }
            else
            {
                return DefaultValue;
            }
        }

        internal static char getAttributeValue(XmlNode Node, string AttributeName, char DefaultValue)
        {
            char tmpValue = DefaultValue;

            if (Node != null && Node.Attributes != null && Node.Attributes[AttributeName] != null)
            {
                // Char.TryParse succeeds only for text of exactly one character, so a value like
                // ab or an empty value returns the default.
                if (Char.TryParse(Node.Attributes[AttributeName].Value, out tmpValue))
                {
                    return tmpValue;
                }
                else
                {
                    return DefaultValue;
                }
            }
            else
            {
                return DefaultValue;
            }
        }

        internal static bool getAttributeValue(XmlNode Node, string AttributeName, bool DefaultValue)
        {
            if (Node != null && Node.Attributes != null && Node.Attributes[AttributeName] != null)
            {
                // Matching ignores case through ToLower: 1, true and on give true; 0, false and
                // off give false; anything else, such as yes, gives the default.
                var value = Node.Attributes[AttributeName].Value.ToLower();

                if (value == "1" || value == "true" || value == "on")
                {
                    return true;
                }
                else {
                    if (value == "0" || value == "false" || value == "off")
                    {
                        return false;
                    }
                    else {
                        return DefaultValue;
                    }
                }
            }
            else
            {
                return DefaultValue;
            }
        }
    }

}
