/*
 * Exports the report grid's first split to files: ToText writes a fixed-width, paged text layout
 * for a printer, and ToCSV writes delimited rows, with CSVExportOptions carrying the CSV settings
 * to and from the report's XML. ToText does its measuring in the constructor, sizing each column
 * to its widest caption or cell text and building a nine-line header block. Its Export then walks
 * the grid's view rows, writing group label lines, data lines and group totals, and repeats the
 * header after each page break. ToCSV.Export writes an optional caption line and one line per grid
 * row, removing commas and the separator from cell text so they cannot split a field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MATCH.ReportBuilder.Win;
using C1.Win.C1TrueDBGrid;
using System.Windows.Forms;
using System.IO;
using System.Data;

namespace MATCH.ReportBuilder.Engine.Export
{
    #region ToText Class
    /// <summary>
    /// Must be constructed after the grid is filled and grouped, because the column widths and the
    /// header are fixed in the constructor and Export reuses them unchanged.
    /// </summary>
    class ToText
    {
        #region Private Mambers
        /// <summary>
        /// Column separator drawn at both edges of a row and between columns; rDivider is the
        /// character repeated for horizontal rules.
        /// </summary>
        private char cDivider;
        private char rDivider;
        /// <summary>
        /// Holds only the caption row while the constructor runs, then the whole nine-line block
        /// that Export writes at the top of each page.
        /// </summary>
        private string header;
        private string reportName;
        private ReportViewer grid;
        private int linesPerPage;
        /// <summary>
        /// Width of the caption row, 1 plus each ungrouped column's width plus 1; rules and totals
        /// lines are drawn to this width.
        /// </summary>
        private int rowLength;
        //Store HeaderLine's,FooterLine's,DataLine's & GroupLine's Text
        Dictionary<string, int> ColCharWidth = new Dictionary<string, int>();                
        /// <summary>
        /// One pending totals line for a group: the text built from its aggregates, its nesting
        /// level, and the group's last row index, after which the footer copy is printed.
        /// </summary>
        struct GroupRowAggregateText
        {
            public int AfterRowIndex;
            public int Level;
            public string Text;
        }
        /// <summary>
        /// Filled as group rows are met and drained, in the footer modes, as matching data rows are
        /// written.
        /// </summary>
        List<GroupRowAggregateText> groupedRowText = new List<GroupRowAggregateText>();

        //PrinitingSettings
        private string DOSChars;
        /// <summary>
        /// All of these are empty when UsePrinitingChars is false, so the file then holds plain
        /// text only.
        /// </summary>
        private string EndOfPage;
        private string StartCondensedMode;
        private string EndCondensedMode;
        //FilePath
        private string filePath;
        //ShowAggregateValueIn
        private ShowAggregateValueInEnum showAggregateValueIn;
        #endregion

        #region Constant
        /// <summary>
        /// Must equal the number of lines in the constructor's header block, because Export counts
        /// the header as this many lines toward the page length.
        /// </summary>
        private const int HeaderLines = 9;
        #endregion

        #region Public Properties
        /// <summary>
        /// Get/Set Number of Lines Per Page
        /// </summary>
        public int LinesPerPage
        {
            // Read only by Export, so a change after construction takes effect on the next Export.
            get { return this.linesPerPage; }
            set { this.linesPerPage = value; }
        }
        /// <summary>
        /// Returns Row Length
        /// </summary>
        public int RowLength
        {
            get 
            {
                return rowLength;
            }
        }
        /// <summary>
        /// Set/Get FilePath
        /// </summary>
        public string FilePath
        {
            set { this.filePath = value; }
            get { return filePath; }
        }
        /// <summary>
        /// Get/Set ShowAggregatevalueIn
        /// </summary>
        public ShowAggregateValueInEnum ShowAggregateValueIn
        {
            // HeaderRowOnly by default; decides whether group totals appear on the group label
            // line, after the group's last data row, or in both places.
            get { return this.showAggregateValueIn; }
            set { this.showAggregateValueIn = value; }
        }
        /// <summary>
        /// Get/Set UsePrinitingChars
        /// </summary>
        public bool UsePrinitingChars
        {
            get
            {
                // True only while DOSChars holds the prefix that the setter and the constructor
                // assign.
                return DOSChars == "\x1b\x43\x30";
            }
            set
            {
                // Turning this off also clears the condensed strings and turning it on sets them
                // again, so set CondensedMode afterwards if a different condensed state is wanted.
                if (value)
                {
                    DOSChars = "\x1b\x43\x30";
                    EndOfPage = "\r\f";
                    StartCondensedMode = "\x0f";
                    EndCondensedMode = "\x12";
                }
                else
                {
                    DOSChars = "";
                    EndOfPage = "";
                    StartCondensedMode = "";
                    EndCondensedMode = "";
                }
            }
        }
        public bool CondensedMode
        {
            get
            {
                // Reflects only the start string; it leaves DOSChars and EndOfPage untouched.
                return StartCondensedMode == "\x0f";
            }
            set
            {
                if (value)
                {
                    //\x0f - SI (shift in)
                    StartCondensedMode = "\x0f";
                    //\x12 - DC2
                    EndCondensedMode = "\x12";
                }
                else
                {
                    StartCondensedMode = "";
                    EndCondensedMode = "";
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor which does processing
        /// </summary>
        public ToText(string FilePath, ReportViewer DataGrid, int LinesPerPage)
        {
            // The grid's Text becomes the report title line; nothing is written to the file until
            // Export.
            grid = DataGrid;
            reportName = grid.Text;
            this.linesPerPage = LinesPerPage;
            cDivider = '|';
            rDivider = '-';
            //Set Default DosCharacter Set Option

            this.DOSChars = "\x1b\x43\x30";
            this.EndOfPage = "\r\f";
            this.StartCondensedMode = "\x0f";
            this.EndCondensedMode = "\x12";

            showAggregateValueIn = ShowAggregateValueInEnum.HeaderRowOnly;

            filePath = FilePath;
            //Temperory Header, We have to append header Title Block on this
            StringBuilder headerBlock = new StringBuilder();
            // ColCharWidth gets an entry for every display column, grouped ones included, keyed by
            // caption, so two columns with the same caption make Add throw.
            ColCharWidth.Clear();
            header = cDivider.ToString();
            foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
            {               
                ColCharWidth.Add(dc.DataColumn.Caption, getColumnWidthInChars(dc));
                //Header.Length = row.Length(data grid) minus total columns(n) plus (n+1)
                if (grid.GroupedColumns.IndexOf(dc.DataColumn) < 0)
                {
                    // Grouped columns get no cell in the caption row, matching the data lines that
                    // also skip them, e.g. widths 5 and 3 give '|' + 5 chars + '|' + 3 chars +
                    // '|', 11 characters.
                    header += AlignText(dc.DataColumn.Caption, ColCharWidth[dc.DataColumn.Caption], dc.Style.HorizontalAlignment) + cDivider;                    
                }
            }
            // Taken before the title lines are added, so rowLength is the caption row's width
            // alone.
            rowLength = header.Length;
            // The manager name and the four address lines are centered over the row width; text
            // longer than the row is left whole and runs past it.
            headerBlock.AppendLine(AlignText(this.grid.Application .Manager .Name , rowLength, AlignHorzEnum.Center));
            headerBlock.AppendLine(AlignText(this.grid.Application.Manager.Address1, rowLength, AlignHorzEnum.Center));
            headerBlock.AppendLine(AlignText(this.grid.Application.Manager.Address2, rowLength, AlignHorzEnum.Center));
            headerBlock.AppendLine(AlignText(this.grid.Application.Manager.Address3, rowLength, AlignHorzEnum.Center));
            headerBlock.AppendLine(AlignText(this.grid.Application.Manager.Address4, rowLength, AlignHorzEnum.Center));
            //ReportTitle
            headerBlock.AppendLine(reportName);    //Header Title
            //Divider        
            headerBlock.AppendLine(rDivider.ToString().PadRight(header.Length, rDivider));   //Divider    
            //Column Header+Divider
            headerBlock.AppendLine(header);
            //Divider        
            headerBlock.AppendLine(rDivider.ToString().PadRight(header.Length, rDivider));   //Divider    

            // From here header holds the full block ending with a line break, ready to be written
            // as is.
            header = headerBlock.ToString();
        }
        #endregion

        /// <summary>
        /// Export/Write into File
        /// </summary>
        public void Export()
        {
            // rowIndex counts written data rows and serves both as the cell index and as the key
            // for pending totals; currentLine counts lines on the current page.
            string dataLine="";
            string txt = "";
            int rowIndex = 0;
            int currentLine = 0;
            filePath = FilePath;
            // Opens in append mode with the system default code page, so an existing file keeps
            // its content and this report is added after it.
            TextWriter tw = new StreamWriter(filePath, true,System.Text.Encoding.Default );
            groupedRowText.Clear();
            // The first page gets the printer prefix, then the header block wrapped in the
            // condensed start and end strings.
            tw.Write(DOSChars + StartCondensedMode + header+ EndCondensedMode);
            currentLine+=HeaderLines;

            //Process Data in exportFile
            foreach (C1.Win.C1TrueDBGrid.BaseGrid.ViewRow row in grid.Splits[0].Rows)
            {
                // Each group row, expanded or collapsed, produces one label line and queues one
                // totals line.
                if (row.RowType == RowTypeEnum.ExpandedGroupRow || row.RowType == RowTypeEnum.CollapsedGroupRow)
                {
                    //(DivisionName : 1   )
                    GroupRow GR = (GroupRow)row;                    
                    dataLine = "";                                        
                    dataLine += cDivider;       //0th Col Divider
                    // Each nesting level indents the label by four spaces after the leading
                    // divider.
                    for (int i = 0; i < GR.Level; i++)
                    {
                        dataLine += "    ";
                    }
                    // The grouped column's HeaderText is used as a format string: {0} receives the
                    // trimmed group value and {1} the column caption.
                    dataLine += string.Format(grid.GroupedColumns[GR.Level].GroupInfo.HeaderText, GR.GroupedText.Trim(), grid.GroupedColumns[GR.Level].Caption);

                    GroupRowAggregateText gra = new GroupRowAggregateText();
                    gra.Text = cDivider.ToString();
                    gra.Level = GR.Level;
                    // Tied to the group's last row index so the data branch can print the totals
                    // right after that row.
                    gra.AfterRowIndex = GR.EndIndex;
                    //Aggregating Data                   
                    foreach (C1DisplayColumn col in grid.Splits[0].DisplayColumns)
                    {                        
                        // Grouped columns contribute nothing, so the totals line has the same
                        // columns as the data lines.
                        if (grid.GroupedColumns.IndexOf(col.DataColumn) < 0)
                        {
                            gra.Text += getAggregateText(col, GR.StartIndex, GR.EndIndex) + " ";
                        }

                    }
                    // Each aggregate is padded to its column width and followed by a space, and
                    // the final space becomes the closing divider, e.g. widths 5 and 3 give '|' +
                    // 5 + ' ' + 3 + '|', 11 characters, the same as rowLength.
                    gra.Text = gra.Text.Substring(0, gra.Text.Length - 1) + cDivider; //Last Divider; removed the last blank space char
                    // Queued in every mode, but only the footer modes read the queue back.
                    groupedRowText.Add(gra);
                    if ((showAggregateValueIn == ShowAggregateValueInEnum.BothHeaderAndFooterRow || showAggregateValueIn == ShowAggregateValueInEnum.HeaderRowOnly)
                        && dataLine.Length < gra.Text.Length)
                    {
                        // The label covers the start of the totals line: one space follows it and
                        // the totals continue from that position, so the line keeps its length,
                        // e.g. a 10-character label on a 40-character totals line keeps the totals
                        // from position 11 onward.
                        dataLine = (dataLine + " " + gra.Text.Substring(dataLine.Length + 1));
                    }
                    else
                    {
                        // Without header totals, or with a label that reaches past them, the label
                        // is padded to the row width and closed with a divider.
                        dataLine = dataLine.PadRight(this.rowLength ) + cDivider;
                    }
                    tw.Write(this.StartCondensedMode + dataLine + this.EndCondensedMode + "\r\n");
                    currentLine++;

                }
                else if (row.RowType == RowTypeEnum.DataRow && Utility.bExpand)//For those rows whose rowType is other than GroupHeaderRow Only
                {
                    // Data rows are written only while Utility.bExpand is set; otherwise they are
                    // skipped with rowIndex unchanged and no footer totals are printed. Here the
                    // condensed start is part of the line itself.
                    dataLine = this.StartCondensedMode;
                    dataLine += cDivider;
                    foreach (C1DisplayColumn col in grid.Splits[0].DisplayColumns)
                    {
                        if (grid.GroupedColumns.IndexOf(col.DataColumn) < 0)
                        {
                            // rowIndex is the underlying row index, so the data rows in the view
                            // must come in the grid's row order.
                            txt = col.DataColumn.CellText(rowIndex);
                            dataLine = dataLine +
                            AlignText(txt, ColCharWidth[col.DataColumn.Caption], col.Style.HorizontalAlignment) + cDivider;
                        }
                    }
                    tw.Write(dataLine + EndCondensedMode + "\r\n");                    
                    // In the footer modes, every queued total whose group ends on this row is
                    // printed after the row.
                    if (this.showAggregateValueIn == ShowAggregateValueInEnum.FooterRowOnly ||
                        this.showAggregateValueIn == ShowAggregateValueInEnum.BothHeaderAndFooterRow)
                    {
                        //Print Subset Totals in between of the data.
                        GroupRowAggregateText lrGRAT;
                        // Each pass picks the deepest level still pending for this row, so nested
                        // groups ending on the same row print innermost first, e.g. level 2, then
                        // 1, then 0; the loop stops when a pass finds none.
                        do
                        {
                            lrGRAT = new GroupRowAggregateText();
                            lrGRAT.Text = ""; lrGRAT.Level = -1;
                            foreach (GroupRowAggregateText gra in groupedRowText)
                            {
                                if (gra.AfterRowIndex == rowIndex && lrGRAT.Level < gra.Level)
                                {
                                    lrGRAT = gra;
                                }
                            }
                            if (lrGRAT.Text != "")
                            {
                                tw.Write(this.StartCondensedMode + lrGRAT.Text + this.EndCondensedMode + "\r\n");
                                // Remove compares the struct's field values and drops the first
                                // equal entry, so the same total is not printed twice.
                                groupedRowText.Remove(lrGRAT);
                                currentLine++;
                            }
                        }
                        while (lrGRAT.Text != "" );
                    } 
                    rowIndex++;
                    // Every written line advances currentLine, including group and total lines.
                    currentLine++;
                }


                if (currentLine >= linesPerPage -2)
                {
                    tw.Write(this.StartCondensedMode + rDivider.ToString().PadLeft(this.rowLength, rDivider) + this.EndCondensedMode + "\r\n");
                    tw.Write(this.StartCondensedMode + this.grid.ReportSource.FilterText + this.EndCondensedMode + "\r\n");
                    // EndOfPage ends the page and the header block starts the next, so the count
                    // restarts at the header's nine lines.
                    tw.Write(this.EndOfPage + this.header);
                    currentLine = 0;
                    currentLine += HeaderLines;
                }
            }
            //Down Side Divider            
            tw.Write(this.StartCondensedMode + rDivider.ToString().PadRight(this.rowLength, rDivider) + this.EndCondensedMode + "\r\n");
            tw.Flush();
            tw.Close();
            tw.Dispose();
        }
        /// <summary>
        /// Returns Required Col Width( based on caption and item length )
        /// </summary>
        private int getColumnWidthInChars(C1DisplayColumn dc)
        {             
            // Starts from the caption length and keeps the longest CellText over rows 0 to
            // RowCount - 1, e.g. caption 'Qty' with cells '12' and '1500' gives 4.
            int len = dc.DataColumn.Caption.Length;
            int len1;            
            for (int i = 0; i < grid.RowCount; i++)
            {
                len1 = dc.DataColumn.CellText(i).Length;
                if (len < len1)
                {
                    len = len1;
                }
        }
            return len;
        }
        /// <summary>
        /// Returns Aggregated result Text
        /// </summary>
        private string getAggregateText(C1DisplayColumn dc, int startIndex, int endIndex)
        {
            // Each branch pads its result to the column width with the column's alignment so
            // totals line up under the data; NumberFormat is passed to double.ToString as the
            // format string.
            if (dc.DataColumn.Aggregate == AggregateEnum.Count)
            {
                // Count is the number of rows from start to end inclusive; e.g. rows 3 to 7 give 5.
                double items = (endIndex - startIndex + 1);                
                return AlignText(items.ToString(dc.DataColumn.NumberFormat), ColCharWidth[dc.DataColumn.Caption], dc.Style.HorizontalAlignment);
            }
            else if (dc.DataColumn.Aggregate == AggregateEnum.Sum)
            {   
                double items = 0;
                // Null cells are skipped, so a group whose cells are all null sums to 0.
                for (int i = startIndex; i <= endIndex; i++)
                {
                    if (!Convert.IsDBNull(dc.DataColumn.CellValue(i)))
                    {
                        items = items + Convert.ToDouble(dc.DataColumn.CellValue(i));
                    }
                }                
                return AlignText(items.ToString(dc.DataColumn.NumberFormat), ColCharWidth[dc.DataColumn.Caption], dc.Style.HorizontalAlignment);
            }
            else if (dc.DataColumn.Aggregate == AggregateEnum.Average)
            {
                double items = 0;
                // A single-row group returns its own value, padded to the column width.
                if (endIndex == startIndex)
                {
                    return AlignText(Convert.ToDouble(grid[startIndex, dc.DataColumn.Caption]).ToString(dc.DataColumn.NumberFormat), ColCharWidth[dc.DataColumn.Caption], dc.Style.HorizontalAlignment);
                }
                // Reads values through the grid indexer by caption rather than CellValue and
                // divides by the row count, e.g. 2, 4 and 9 over rows 0 to 2 give 5.
                for (int i = startIndex; i <= endIndex; i++)
                {
                    items = items + Convert.ToDouble(grid[i, dc.DataColumn.Caption]);
                }
                items = items / (endIndex - startIndex + 1);                
                return AlignText(items.ToString(dc.DataColumn.NumberFormat), ColCharWidth[dc.DataColumn.Caption], dc.Style.HorizontalAlignment);
            }
            else if (dc.DataColumn.Aggregate == AggregateEnum.Max)
            {
                // Starts from the group's first value and compares the rest, e.g. 7, 12, 3 give
                // 12.
                double items = Convert.ToDouble(dc.DataColumn.CellValue(startIndex));
                double temp;
                for (int i = startIndex + 1; i <= endIndex; i++)
                {
                    temp = Convert.ToDouble(dc.DataColumn.CellValue(i));
                    if (items < temp)
                    {
                        items = temp;
                    }
                }                
                return AlignText(items.ToString(dc.DataColumn.NumberFormat), ColCharWidth[dc.DataColumn.Caption], dc.Style.HorizontalAlignment);
            }
            else if (dc.DataColumn.Aggregate == AggregateEnum.Min)
            {
                // Mirror of Max with the comparison reversed, e.g. 7, 12, 3 give 3.
                double items = Convert.ToDouble(dc.DataColumn.CellValue(startIndex));
                double temp;
                for (int i = startIndex + 1; i <= endIndex; i++)
                {
                    temp = Convert.ToDouble(dc.DataColumn.CellValue(i));
                    if (items > temp)
                    {
                        items = temp;
                    }
                }
                return AlignText(items.ToString(dc.DataColumn.NumberFormat), ColCharWidth[dc.DataColumn.Caption], dc.Style.HorizontalAlignment);
            }
            // Any other aggregate type yields blanks of the column width, so the totals columns
            // stay aligned.
            return AlignText("", ColCharWidth[dc.DataColumn.Caption], dc.Style.HorizontalAlignment);
        }
        /// <summary>
        /// Returns Alligned Text as provided alignment
        /// </summary>
        private string AlignText(string Text, int length,AlignHorzEnum Alignment)
        {
            // Text longer than length is never cut, so one long value widens only its own line;
            // Near pads on the right, and every alignment other than Near and Center pads on the
            // left.
            if (Alignment == AlignHorzEnum.Near)
            {
                return Text.PadRight(length, ' ');
            }
            else if (Alignment == AlignHorzEnum.Center)
            {
                // Center puts the extra space of an odd difference on the left, e.g. length 10 and
                // 'abc' give 4 spaces, the text, then 3 spaces; a difference of 1 gets its single
                // space on the left only.
                int div = (length - Text.Length);
                if (div < 0) return Text;
                int pl = ( div % 2 == 0 ? div / 2 : (div + 1) / 2);
                Text = "".PadLeft(pl) + Text;
                if (div > 1)
                {
                    int pr = (div % 2 == 0 ? div / 2 : (div - 1) / 2);
                    Text = Text + " ".PadRight(pr);
                }
                return Text;
            }
            else
            {
                return Text.PadLeft(length, ' ');
            }
        }        
    }
    #endregion     


    #region CSVExportOptions
    /// <summary>
    /// Carries the two CSV settings stored as the 'ch' and 'cs' attributes of the report XML's CSV
    /// export option node.
    /// </summary>
    public class CSVExportOptions
    {
        #region Private Members
        private bool colHeader;
        private string colSeprator;
        #endregion

        #region Public Properties

        public bool ExportColumnHeader
        {
            get { return this.colHeader; }
            set { this.colHeader=value; }
        }
        public string ColumnSperator
        {
            get { return this.colSeprator; }
            set { this.colSeprator = value; }
        }

        #endregion

        #region Constructor
        public CSVExportOptions(System.Xml.XmlDocument ReportXmlDoc)
        { 
            //Provide the Relative XML Node Value to CSVExportOption Class
            System.Xml.XmlNode exportOptionNode = Report.GetExportOptionNode(ReportXmlDoc, "CSV");
            // ToCSV's defaults, a caption line and a comma, are passed as the fallback arguments.
            colHeader = Utility.getAttributeValue(exportOptionNode, "ch",ToCSV.DefaultExportColumnHeader );
            colSeprator = Utility.getAttributeValue(exportOptionNode, "cs", ToCSV.DefaultColumnSeprator);
        }
        /// <summary>
        /// Writes both values back under the same attribute names the constructor reads, so a load
        /// followed by a save round-trips.
        /// </summary>
        public void SaveToReportXmlDoc(System.Xml.XmlDocument ReportXmlDoc)
        {
            System.Xml.XmlNode exportOptionNode = Report.GetExportOptionNode(ReportXmlDoc, "CSV");
            Utility.setAttributeValue(exportOptionNode, "ch", this.colHeader);
            Utility.setAttributeValue(exportOptionNode, "cs",this.colSeprator );
        }
        #endregion
    }
    #endregion

    #region ToCSV Class

    /// <summary>
    /// Writes the file in one pass over the grid's RowCount rows, using CellText so values appear
    /// as the grid formats them.
    /// </summary>
    class ToCSV
    {
        #region Constant
        internal const bool DefaultExportColumnHeader = true;
        internal const string DefaultColumnSeprator=",";
        #endregion

        #region Private  Members/Variables
        private string filepath;
        private C1.Win.C1TrueDBGrid.C1TrueDBGrid grid;
        private string seprator = ",";        
        /// <summary>
        /// True writes every display column; false leaves out the columns the grid is grouped by.
        /// </summary>
        private bool exportGroupedCols;//xml column -- for selecting the group columns
        private bool colHeader;
        #endregion
        
        #region Constructor
        /// <summary>
        /// Takes the caption-line flag and the separator from the report's saved CSV options and
        /// always includes grouped columns.
        /// </summary>
        public ToCSV( string FileName, ReportViewer DataGrid)
        {
            //grid set
            this.grid = DataGrid;
            this.filepath = FileName;
            colHeader = DataGrid.ReportSource.CSVExportOption.ExportColumnHeader;
            this.seprator = DataGrid.ReportSource.CSVExportOption.ColumnSperator;
            exportGroupedCols = true;
        }

        public ToCSV(C1.Win.C1TrueDBGrid.C1TrueDBGrid DataGrid, string FileName, string Seprator,bool ExportColumnHeader,bool ExportGroupedColumn)
        {
            this.filepath = FileName;
            this.seprator = Seprator;
            this.grid = DataGrid;
            colHeader = ExportColumnHeader;
            exportGroupedCols = ExportGroupedColumn;
        }
        #endregion

        /// <summary>
        /// Export/Write into File
        /// </summary>
        public void Export()
        {
            try
            {
                // Opens without append, so an existing file is replaced.
                StreamWriter sw =new StreamWriter(filepath );
                string Writetext = "";
                // The two branches differ only in cleaning: with a comma separator only commas are
                // removed from cell text, with any other separator both commas and the separator
                // are removed; captions are written unchanged in both.
                if (this.seprator == ",")
                {
                    if (exportGroupedCols)  //export with group option
                    {
                        //write the column header here
                        if (this.colHeader)
                        {
                            foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                            {
                                Writetext += dc.DataColumn.Caption + this.seprator;
                            }
                            // Remove drops the trailing separator before the line break, e.g.
                            // 'Name,Qty,' becomes 'Name,Qty'.
                            Writetext = Writetext.Remove(Writetext.Length - 1) + "\r\n";
                            sw.Write(Writetext);
                            Writetext = "";
                        }
                        for (int i = 0; i < grid.RowCount; i++)
                        {
                            foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                            {
                                // Commas are removed rather than quoted, so '1,500' is written as
                                // 1500.
                                Writetext += dc.DataColumn.CellText(i).Replace(",", "") + this.seprator;
                            }
                            Writetext = Writetext.Remove( Writetext.Length - 1 )+ "\r\n";
                            sw.Write(Writetext);
                            Writetext = "";
                        }
                    }
                    else
                    {
                        int k = 0;
                        C1DataColumn[] dataColumn;
                        // Holds the display columns that are not grouped, in display order, sized
                        // from the difference between the display and grouped column counts.
                        if (grid.GroupedColumns.Count > grid.Splits[0].DisplayColumns.Count)
                        {
                            dataColumn = new C1DataColumn[grid.GroupedColumns.Count - grid.Splits[0].DisplayColumns.Count];
                        }
                        else
                        {
                            dataColumn = new C1DataColumn[grid.Splits[0].DisplayColumns.Count - grid.GroupedColumns.Count];
                        }
                        
                        //write the column header here
                        foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                        {
                            if (grid.GroupedColumns.IndexOf(dc.DataColumn) < 0)
                            {
                                if (this.colHeader)
                                {
                                    Writetext += dc.DataColumn.Caption + this.seprator;
                                }
                                // Collected even when no caption line is written, so the row loop
                                // below walks only these columns.
                                dataColumn[k++] = dc.DataColumn;
                            }
                        }
                        if (this.colHeader)
                        {
                            Writetext = Writetext.Remove(Writetext.Length - 1) + "\r\n";
                            sw.Write(Writetext);
                            Writetext = "";
                        }
                        for (int i = 0; i < grid.RowCount; i++)
                        {
                            foreach (C1DataColumn dc in dataColumn)
                            {
                                Writetext += dc.CellText(i).Replace(",", "") + this.seprator;

                            }
                            Writetext = Writetext.Remove(Writetext.Length - 1) + "\r\n";
                            sw.Write(Writetext);
                            Writetext = "";
                        }

                    }
                }
                else
                {
                    if (exportGroupedCols)  //export with group option
                    {
                        //write the column header here
                        if (this.colHeader)
                        {
                            foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                            {
                                Writetext += dc.DataColumn.Caption + this.seprator;
                            }
                            Writetext = Writetext.Remove(Writetext.Length - 1) + "\r\n";
                            sw.Write(Writetext);
                            Writetext = "";
                        }
                        for (int i = 0; i < grid.RowCount; i++)
                        {
                            foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                            {
                                // With a separator such as ';', a cell 'a;b,c' is written as
                                // 'abc'.
                                Writetext += dc.DataColumn.CellText(i).Replace(",", "").Replace(seprator, "") + this.seprator;
                            }
                            Writetext = Writetext.Remove(Writetext.Length - 1) + "\r\n";
                            sw.Write(Writetext);
                            Writetext = "";
                        }
                    }
                    else
                    {
                        // Same collection of ungrouped columns as in the comma branch.
                        int k = 0;
                        C1DataColumn[] dataColumn;
                        if (grid.GroupedColumns.Count > grid.Splits[0].DisplayColumns.Count)
                        {
                            dataColumn = new C1DataColumn[grid.GroupedColumns.Count - grid.Splits[0].DisplayColumns.Count];
                        }
                        else
                        {
                            dataColumn = new C1DataColumn[grid.Splits[0].DisplayColumns.Count - grid.GroupedColumns.Count];
                        }
                        
                        //write the column header here
                        foreach (C1DisplayColumn dc in grid.Splits[0].DisplayColumns)
                        {
                            if (grid.GroupedColumns.IndexOf(dc.DataColumn) < 0)
                            {
                                if (this.colHeader)
                                {
                                    Writetext += dc.DataColumn.Caption +this.seprator;
                                }
                                dataColumn[k++] = dc.DataColumn;
                            }
                        }
                        if (this.colHeader)
                        {
                            Writetext = Writetext.Remove(Writetext.Length - 1) + "\r\n";
                            sw.Write(Writetext);
                            Writetext = "";
                        }
                        for (int i = 0; i < grid.RowCount; i++)
                        {
                            foreach (C1DataColumn dc in dataColumn)
                            {
                                Writetext += dc.CellText(i).Replace(",", "").Replace(seprator, "") + this.seprator;

                            }
                            Writetext = Writetext.Remove(Writetext.Length - 1) + "\r\n";
                            sw.Write(Writetext);
                            Writetext = "";
                        }
                    }
                }
                // Closing writes out any rows still buffered in the writer.
                sw.Close();
                sw.Dispose();
            }
            catch (IOException ex) { throw ex; }
        }
    }
    #endregion
}
