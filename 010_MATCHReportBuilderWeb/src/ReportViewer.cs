/*
 * Renders a report as an HTML grid control and applies grid commands posted back from the browser.
 * LoadReportDataSource fills the private DataView either from a fresh report query, whose table it
 * also writes to a per-session temp file, or from that temp file, and then applies the report's
 * auto filter. RenderControl writes nested tables: an optional group bar, a header with an
 * optional filter row, data rows with group header rows and per-group aggregates, a footer, and a
 * side scroll column. RaisePostBackEvent parses a semicolon-separated command string, changes the
 * report's columns, paging or filter, and registers startup scripts that call client-side
 * functions. Page number and page size live in ViewState, so they survive postbacks while the
 * other settings are plain fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;
using MATCH.ReportBuilder.Engine;

using System.Drawing.Design;

using System.Configuration;
using MATCH.ReportBuilder.Web.UI.Pages;

namespace MATCH.ReportBuilder.Web
{
    /// <summary>
    /// Web control that acts as a naming container and a postback target. The Report in
    /// ReportSource and the DataView loaded by LoadReportDataSource must both be set before the
    /// control renders with data; a null view renders only an error row.
    /// </summary>
    [ToolboxData("<{0}:ReportViewer runat=\"server\" />")]
    public class ReportViewer : System.Web.UI.WebControls.WebControl, INamingContainer, IReportViewer, IPostBackEventHandler
    {
        /// <summary>
        /// Pixel allowance for a scroll bar, taken off the data area height and the grid width so
        /// the content leaves room for the side scroll column.
        /// </summary>
        const int scrollBarDimension = 16;
        /// <summary>
        /// Used as the fallback page size and also as the pixel height of the filter row:
        /// RenderControl adds it to the header height when the filter bar shows and subtracts it
        /// again for the footer.
        /// </summary>
        const int defaultPageSize = 20;

        public event EventHandler PageChanged;

        /// <summary>
        /// Rows to render, set only by LoadReportDataSource. Its Count drives TotalPages,
        /// TotalRecords and RowCount, and its Sort is synced to the report's sort string at render
        /// time.
        /// </summary>
        private DataView datasource = null;
        /// <summary>
        /// App-relative image URLs resolved in OnInit; they stay null in design mode, which is fine
        /// because rendering stops early there.
        /// </summary>
        private string ascSortImgPath, descSortImgPath, expandImgPath;
        private Report rpt;

        private bool bindBlank;
        /// <summary>
        /// When true, RenderControl outputs one blank label sized like the control instead of the
        /// report, and returns without raising RenderComplete.
        /// </summary>
        public bool BindBlank
        {
            get
            {
                return bindBlank;
            }
            set
            {
                bindBlank = value;
            }
        }

        private bool printMode = false;
        /// <summary>
        /// Print mode renders a static layout: the outer table takes the summed column width with
        /// no fixed height, and the group bar, filter row, fixed-scroll wrappers and client grid
        /// script are all left out.
        /// </summary>
        public bool PrintMode
        {
            get { return printMode; }
            set { printMode = value; }
        }

        /// <summary>
        /// Pixel heights used in the layout arithmetic in RenderControl; only their numeric Value
        /// is read, so a unit other than pixels would still be treated as pixels.
        /// </summary>
        private Unit groupBarHeight = new Unit(30, UnitType.Pixel);
        private Unit headerHeight = new Unit(22, UnitType.Pixel);
        private Unit footerHeight = new Unit(22, UnitType.Pixel);
        private string groupBarText = "No Grouping.";
        private bool showExpandCollapseImage = true;
        private bool showGroupBar = true;
        private bool keepHeaderFooterFixed = true;
        private bool showFilterBar = false;

        /// <summary>
        /// Rows per page, kept in ViewState so it survives postbacks. With nothing stored it yields
        /// 20; a stored 0 means no paging, and RenderControl then writes every row.
        /// </summary>
        public int PageSize
        {
            get
            {
                int pgSize = 0;
                if (ViewState["pageSize"] != null
                    && int.TryParse(ViewState["pageSize"].ToString(), out pgSize))
                {
                    return pgSize;
                }
                return defaultPageSize;
            }
            set
            {
                ViewState["pageSize"] = value;
            }
        }

        /// <summary>
        /// Current 1-based page, kept in ViewState. With nothing stored it yields 1, and a stored
        /// value of zero or less is read back as 1.
        /// </summary>
        public int PageNo
        {
            get
            {
                int pageNo = 1;
                if (ViewState["pageNo"] != null
                    && int.TryParse(ViewState["pageNo"].ToString(), out pageNo))
                {
                    return pageNo <= 0 ? 1 : pageNo;
                }
                return pageNo;
            }
            set
            {
                // A value of zero or less is stored as 1 without raising PageChanged; any positive
                // value raises PageChanged, even when it equals the current page.
                if (value <= 0)
                    ViewState["pageNo"] = 1;
                else
                {
                    ViewState["pageNo"] = value;

                    OnPageChange();
                }
            }
        }

        /// <summary>
        /// Page count rounded up: 45 rows with a page size of 20 gives ceil(2.25) = 3. It yields 1
        /// with no data view or a page size of 0 or less, and 0 for an empty view.
        /// </summary>
        public int TotalPages
        {
            get
            {
                if (datasource == null)
                    return 1;
                if (PageSize <= 0)
                    return 1;

                return (int)Math.Ceiling(datasource.Count / (double)PageSize);
            }
        }

        /// <summary>
        /// Rows visible through the view after its RowFilter, or 0 when nothing is loaded; RowCount
        /// below returns the same figure.
        /// </summary>
        public int TotalRecords
        {
            get
            {
                if (datasource != null)
                    return datasource.Count;
                return 0;
            }
        }

        public Unit GroupBarHeight
        {
            get { return groupBarHeight; }
            set { groupBarHeight = value; }
        }

        public Unit HeaderHeight
        {
            get { return headerHeight; }
            set { headerHeight = value; }
        }

        public Unit FooterHeight
        {
            get { return footerHeight; }
            set { footerHeight = value; }
        }

        public string GroupBarText
        {
            get { return groupBarText; }
            set { groupBarText = value; }
        }

        public bool ShowExpandCollapseImage
        {
            get { return showExpandCollapseImage; }
            set { showExpandCollapseImage = value; }
        }

        public bool ShowGroupBar
        {
            get { return showGroupBar; }
            set { showGroupBar = value; }
        }

        public bool KeepHeaderFooterFixed
        {
            get { return keepHeaderFooterFixed; }
            set { keepHeaderFooterFixed = value; }
        }

        public bool ShowFilterBar
        {
            get { return showFilterBar; }
            set { showFilterBar = value; }
        }

        public ReportViewer()
        {
        }

        public Report ReportSource
        {
            get { return rpt; }
            set { rpt = value; }
        }

        public int RowCount
        {
            get
            {
                if (datasource == null)
                    return 0;
                return datasource.Count;
            }
        }

        public event EventHandler RenderComplete;

        /// <summary>
        /// Outside the designer, resolves the sort-arrow and expand image URLs once, before
        /// rendering needs them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (DesignMode)
                return;
            ascSortImgPath = VirtualPathUtility.ToAbsolute("~/ReportBuilder/Resources/png/up.png");
            descSortImgPath = VirtualPathUtility.ToAbsolute("~/ReportBuilder/Resources/png/down.png");
            expandImgPath = VirtualPathUtility.ToAbsolute("~/ReportBuilder/Resources/png/expand.png");
        }

        /// <summary>
        /// Adds two stylesheet links to the page head, so the page needs a server-side head
        /// element. The first is the fixed viewer stylesheet. The second comes from a handler keyed
        /// by the page's ReportId, and its rules match the c0, c1 … classes that RenderControl puts
        /// on cells.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (DesignMode)
            {
                base.OnPreRender(e);
                return;
            }
            HtmlLink rptCss = new HtmlLink();
            rptCss.Href = VirtualPathUtility.ToAbsolute("~/ReportBuilder/CSS/ReportViewer.css");
            rptCss.ID = ID + IdSeparator + "RptCss";
            rptCss.Attributes.Add("type", "text/css");
            rptCss.Attributes.Add("rel", "stylesheet");
            Page.Header.Controls.Add(rptCss);

            rptCss = new HtmlLink();
            // The ReportId is URL-encoded before it goes into the query string. The t parameter is
            // the current time in binary form, so the URL differs on each request and the browser
            // fetches the handler output again.
            rptCss.Href = string.Format("{0}?ReportId={1}&t={2}", VirtualPathUtility.ToAbsolute("~/ReportBuilder/RBCssBuilder.ashx"), HttpUtility.UrlEncode(Page.Request.QueryString["ReportId"]), DateTime.Now.ToBinary());
            rptCss.ID = ID + IdSeparator + "RptColumnCss";
            rptCss.Attributes.Add("type", "text/css");
            rptCss.Attributes.Add("rel", "stylesheet");
            Page.Header.Controls.Add(rptCss);
            base.OnPreRender(e);
        }

        /// <summary>
        /// Writes the whole grid by hand instead of rendering child controls. The order matters:
        /// outer table, group bar row, a row whose first cell holds the grid div (header table,
        /// data table, footer table) and whose second cell holds the dummy scroll div, then the
        /// closing tag. Cell classes cN use the column's index in rpt.Columns, hidden ones
        /// included, so the same N marks a column in the header, filter, data and footer tables.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            if (DesignMode)
            {
                Label lbl = new Label();
                lbl.Text = "Design";
                return;
            }
            if (Visible)
            {
                // The blank label goes into Controls just before base rendering, so only that
                // label is written in place of the grid.
                if (bindBlank)
                {
                    Label lbl = new Label();
                    lbl.Text = " ";
                    lbl.Width = Width;
                    lbl.Height = Height;
                    Controls.Add(lbl);
                    base.RenderControl(writer);
                    return;
                }

                // Grows the header by 20 px for the filter row. The field itself is changed, not a
                // local copy, so the footer later takes the same 20 px off to get back to the base
                // height.
                if(!printMode && showFilterBar)
                {
                    headerHeight = Unit.Pixel((int)headerHeight.Value + defaultPageSize);
                }

                // With the group bar hidden its height counts as 0, so the data area gets that
                // space.
                double gbHeight = groupBarHeight.Value;
                if (!showGroupBar)
                {
                    gbHeight = 0;
                }

                // The RBStaticReportCSS app setting picks how header cells are styled below: "Y"
                // gives report-wide header alignment, and any other value, or a missing one, gives
                // colour marks for custom and filler columns.
                var _CustomColumnCss = System.Configuration.ConfigurationManager.AppSettings["RBStaticReportCSS"];

                // Captions of the grouped columns, outermost first, as they are used to index
                // rpt.Columns. values holds the last group text written at each level, and it
                // starts all null so the first row opens every level.
                string[] grouped = rpt.Columns.GetGroupedColumnCaption();
                string[] values = new string[grouped.Length];
                // Height left for the data rows. For example, Height 400 with group bar 30, header
                // 22, footer 22 and the 16 px scroll allowance gives 310 px; with the filter bar
                // shown the header is 42, leaving 290.
                double height = Height.Value - gbHeight - headerHeight.Value - footerHeight.Value - scrollBarDimension;
                bool toggleLine = false;
                int pageSize = PageSize;
                int startRecord = 0, endRecord = 0;
                int borderWidth = 0;
                // All borders or vertical borders add 5 px per column to each width sum below;
                // other border styles add nothing.
                if (rpt.BorderStyle == ReportBorderStyleEnum.AllBorders || rpt.BorderStyle == ReportBorderStyleEnum.VerticalBorders)
                    borderWidth = 5;

                // Inclusive bounds of the rows to write as 0-based view indexes: page 3 with size
                // 20 gives rows 40 to 59. With a page size of 0 the bounds are ignored further
                // down.
                startRecord = (PageNo - 1) * pageSize;
                endRecord = startRecord + pageSize - 1;
                int totalWidth = 0;
                // Table width for the grid: each visible column that is not grid-grouped counts
                // its own width, or 100 px when that is 0 or less, plus the border. Widths 120 and
                // 0 with all borders give 125 + 105 = 230.
                foreach (Column col in rpt.Columns)
                {
                    if (!col.IsHidden && !col.IsFilterOnly)
                    {
                        if (col.GroupingType == GroupingTypes.None || col.GroupingType == GroupingTypes.SqlGrouping)
                            totalWidth += (col.Width > 0 ? col.Width : 100) + borderWidth;
                    }
                }

                writer.WriteBeginTag("TABLE");
                writer.WriteAttribute("ID", ID);
                writer.WriteAttribute("cellpadding", "0");
                writer.WriteAttribute("cellspacing", "0");
                // In normal mode the control's Width and Height fix the outer box; in print mode
                // only the summed column width is set, so the table grows with its rows.
                if (!printMode)
                    writer.WriteAttribute("style", string.Format("width:{0}px;height:{1}px;", Width.Value, Height.Value));
                else
                    writer.WriteAttribute("style", string.Format("width:{0}px;", totalWidth));
                writer.WriteAttribute("class", "ReportViewer");
                writer.Write(HtmlTextWriter.TagRightChar);

                {
                    var d1 = datasource;
                    if (d1 != null)
                    {
                        // The group bar cell spans both outer columns, so it sits over the grid
                        // cell and the scroll cell.
                        if (!printMode && showGroupBar)
                        {
                            writer.WriteFullBeginTag("TR");
                            writer.WriteBeginTag("TD");
                            writer.WriteAttribute("style", string.Format("width:{0}px;height:{1}px", Width.Value,gbHeight));
                            writer.WriteAttribute("colspan", "2");
                            writer.Write(HtmlTextWriter.TagRightChar);
                            writer.WriteBeginTag("DIV");
                            writer.WriteAttribute("id", this.ID + this.IdSeparator + "groupBar");
                            writer.WriteAttribute("class", "groupBar");
                            writer.Write(HtmlTextWriter.TagRightChar);


                            {
                                // With no grouped columns the bar shows GroupBarText; otherwise
                                // each grouped caption gets its own HTML-encoded cell, in grouping
                                // order.
                                if (grouped.Length == 0)
                                {
                                    writer.Write(groupBarText);
                                }
                                else
                                {
                                    writer.WriteFullBeginTag("Table");
                                    writer.WriteBeginTag("TR");
                                    writer.WriteAttribute("class", "CHS");
                                    writer.Write(HtmlTextWriter.TagRightChar);
                                    foreach (string s in grouped)
                                    {
                                        writer.WriteFullBeginTag("TD");
                                        writer.Write(HttpUtility.HtmlEncode(s));
                                        // When the report shows sort direction, each grouped
                                        // caption gets an arrow that picks the ascending or
                                        // descending image from that column's SortType.
                                        if (rpt.ShowSortDirection)
                                        {
                                            writer.WriteBeginTag("IMG");
                                            var st = rpt.Columns[s].SortType;
                                            if (st == SortTypes.Asc)
                                                writer.WriteAttribute("src", ascSortImgPath);
                                            else if (st == SortTypes.Desc)
                                                writer.WriteAttribute("src", descSortImgPath);
                                            writer.Write(" />");
                                        }
                                        writer.WriteEndTag("TD");
                                    }
                                    writer.WriteEndTag("TR");
                                    writer.WriteEndTag("TABLE");
                                }
                            }
                            writer.WriteEndTag("DIV");
                            writer.WriteEndTag("TD");
                            writer.WriteEndTag("TR");
                        }

                        // First cell of this row holds the grid; the matching second cell, opened
                        // after the grid div closes, holds the side scroll bar.
                        writer.WriteFullBeginTag("TR");
                        writer.WriteFullBeginTag("TD");

                        //   Data Grid    
                        writer.WriteBeginTag("DIV");
                        writer.WriteAttribute("ID", ID + IdSeparator + "grid");
                        // In fixed mode the grid div clips vertically and scrolls only sideways,
                        // so header and footer stay in view. The dummy scroll div then drives
                        // vertical movement through the client script. The width leaves 16 px for
                        // the scroll allowance and 2 px more.
                        if (!printMode && keepHeaderFooterFixed)
                            writer.WriteAttribute("style", string.Format("overflow:hidden;overflow-x:scroll;height:{0}px;width:{1}px;", Height.Value - gbHeight, Width.Value - scrollBarDimension - 2));

                        writer.Write(HtmlTextWriter.TagRightChar);

                        writer.WriteBeginTag("TABLE");
                        writer.WriteAttribute("style", string.Format("width:{0}px;height:{1}px;vertical-align:top", totalWidth, Height.Value - gbHeight - scrollBarDimension));
                        writer.WriteAttribute("class", "grid");
                        writer.WriteAttribute("cellspacing", "0");
                        writer.WriteAttribute("cellpadding", "0");
                        writer.Write(HtmlTextWriter.TagRightChar);

                        writer.WriteFullBeginTag("TR");
                        writer.WriteFullBeginTag("TD");

                        writer.WriteBeginTag("TABLE");
                        writer.WriteAttribute("ID", this.ID + this.IdSeparator + "grid" + this.IdSeparator + "header");
                        writer.WriteAttribute("class", "gridHeader");
                        writer.WriteAttribute("style", string.Format("height:{0}px", headerHeight.Value));
                        writer.WriteAttribute("cellpadding", "0");
                        writer.WriteAttribute("cellspacing", "0");
                        writer.Write(HtmlTextWriter.TagRightChar);

                        // Header row: one cell per column that is neither hidden, filter-only nor
                        // grid-grouped. Columns that are SqlGrouping still count as ordinary
                        // columns here and in every other row loop.
                        writer.WriteBeginTag("TR");
                        writer.WriteAttribute("class", "CHS");
                        writer.Write(HtmlTextWriter.TagRightChar);

                        for (int i = 0; i < rpt.Columns.Count; i++)
                        {
                            Column col = rpt.Columns[i];
                            if (col.IsHidden || col.IsFilterOnly)
                                continue;
                            if (col.GroupingType != GroupingTypes.None && col.GroupingType != GroupingTypes.SqlGrouping)
                                continue;
                            writer.WriteBeginTag("TD");
                            // Each enum value is written as one character through a char cast,
                            // giving the client script each column's data type, row aggregate and
                            // footer aggregate.
                            writer.WriteAttribute("dataType", ((char)col.DataType).ToString());
                            writer.WriteAttribute("ca", ((char)col.AggregateType).ToString()); //  ca = columnaggregate
                            writer.WriteAttribute("fa", ((char)col.FooterAggregate).ToString()); // fa = footeraggregate

                            // Only one style attribute is written per cell. Without the static CSS
                            // setting, custom columns get red text and filler columns blue. With
                            // the setting, the report's header alignment maps Center, Far and Near
                            // to centre, right and left, and General adds no style.
                            if (_CustomColumnCss != "Y")
                            {
                                if (col.IsCustomColumn)
                                {
                                    writer.WriteAttribute("style", "color:red");
                                }
                                else if (col.IsFillerColumn)
                                {
                                    writer.WriteAttribute("style", "color:blue");
                                }
                            }
                            else
                            {
                            if (rpt.ColumnHeaderAlignment != StringAlignment.General)
                            {
                                if (rpt.ColumnHeaderAlignment == StringAlignment.Center)
                                    writer.WriteAttribute("style", "text-align:center");
                                else if (rpt.ColumnHeaderAlignment == StringAlignment.Far)
                                    writer.WriteAttribute("style", "text-align:right");
                                else if (rpt.ColumnHeaderAlignment == StringAlignment.Near)
                                    writer.WriteAttribute("style", "text-align:left");
                            }
                            }
                            if (col.IsCustomColumn)
                                writer.WriteAttribute("isCustomColumn", "true");

                            writer.WriteAttribute("class", "c" + i.ToString());

                            writer.Write(HtmlTextWriter.TagRightChar);
                            writer.Write(HttpUtility.HtmlEncode(col.Caption));
                            if (rpt.ShowSortDirection && col.SortType != SortTypes.None)
                            {
                                writer.WriteBeginTag("IMG");
                                writer.WriteAttribute("src", col.SortType == SortTypes.Asc ? ascSortImgPath : descSortImgPath);
                                writer.Write(" />");
                            }
                            writer.WriteEndTag("TD");
                        }
                        writer.WriteEndTag("TR");

                        // Filter row for live filtering: one text input per visible column, and
                        // each cell keeps the cN class so it lines up with the header cell above
                        // it.
                        if (!printMode && showFilterBar)
                        {
                            writer.WriteBeginTag("TR");
                            writer.WriteAttribute("class", "CHS");
                            writer.Write(HtmlTextWriter.TagRightChar);

                            for (int i = 0; i < rpt.Columns.Count; i++)
                            {
                                Column col = rpt.Columns[i];
                                if (col.IsHidden || col.IsFilterOnly)
                                    continue;
                                if (col.GroupingType != GroupingTypes.None && col.GroupingType != GroupingTypes.SqlGrouping)
                                    continue;


                                writer.WriteBeginTag("TD");

                                writer.WriteAttribute("dataType", ((char)col.DataType).ToString());
                                writer.WriteAttribute("ca", ((char)col.AggregateType).ToString()); //  ca = columnaggregate
                                writer.WriteAttribute("fa", ((char)col.FooterAggregate).ToString()); // fa = footeraggregate

                                writer.WriteAttribute("class", "c" + i.ToString());
                                writer.WriteAttribute("valign", "middle");

                                writer.Write(HtmlTextWriter.TagRightChar);

                                writer.WriteBeginTag("input");
                                writer.WriteAttribute("type", "textbox");
                                // The input id uses the column's index in rpt.Columns, and the
                                // columnName attribute carries the caption HTML-encoded. The keyup
                                // and focus handlers are client functions that read these
                                // attributes.
                                writer.WriteAttribute("id", "txtColAutoFilter" + i.ToString());

                                // The input is 5 px narrower than its column, which is 100 px when
                                // the column has no width set, so it fits inside the cell.
                                writer.WriteAttribute("style", string.Format("width:{0}px", (col.Width > 0 ? col.Width : 100) - 5));
                                writer.WriteAttribute("class", "autoFilterTxtBox");
                                writer.WriteAttribute("columnName", col.Caption.ToString(), true);
                                writer.WriteAttribute("onkeyup", "txtFilter_keyup(this);");
                                writer.WriteAttribute("onfocus", "showhideFilterButton(this,true);");
                                // A filter value already stored on the column is written back,
                                // encoded, so the box keeps what the user typed across postbacks.
                                if (!string.IsNullOrEmpty(col.AutoFilterValue))
                                    writer.WriteAttribute("value", col.AutoFilterValue, true);

                                writer.Write(HtmlTextWriter.TagRightChar);

                                writer.WriteEndTag("TD");
                            }
                            writer.WriteEndTag("TR");
                        }

                        writer.WriteEndTag("TABLE");
                        writer.WriteEndTag("TD");
                        writer.WriteEndTag("TR");

                        writer.WriteFullBeginTag("TR");

                        writer.WriteBeginTag("TD");
                        writer.WriteAttribute("style", string.Format("height:{0}px;vertical-align:top", height));
                        writer.Write(HtmlTextWriter.TagRightChar);
                        writer.WriteBeginTag("DIV");
                        writer.WriteAttribute("ID", this.ID + this.IdSeparator + "divGridData");
                        if (!printMode && keepHeaderFooterFixed)
                            writer.WriteAttribute("style", string.Format("height:{0}px;vertical-align:top;overflow:hidden", height));
                        else
                            writer.WriteAttribute("style", string.Format("vertical-align:top;overflow:hidden", height));
                        writer.Write(HtmlTextWriter.TagRightChar);

                        // The DataView's Sort is only assigned when the report's sort string
                        // differs, so an unchanged view keeps its current order. Group detection
                        // below compares each row only with the previous group values, so rows of
                        // one group form a single block only when this order keeps them together.
                        string s1 = rpt.Sort;
                        if (d1.Sort != s1)
                            d1.Sort = s1;

                        writer.WriteBeginTag("TABLE");
                        writer.WriteAttribute("ID", this.ID + this.IdSeparator + "grid" + this.IdSeparator + "data");
                        writer.WriteAttribute("class", "gridData");
                        writer.WriteAttribute("cellpadding", "0");
                        writer.WriteAttribute("cellspacing", "0");
                        writer.WriteAttribute("width", totalWidth + "px");
                        writer.Write(HtmlTextWriter.TagRightChar);
                        // tw will be the pixel width of the group label cell; colspan counts
                        // visible columns; firstAggColPos becomes the visible position of the
                        // first column with a row aggregate.
                        int tw = 0;
                        int colspan = 0, firstAggColPos = -1;


                        // A 1 px sizing row with one empty cell per visible column, so the data
                        // table's first row carries every cN class before group rows with colspans
                        // appear. The same pass finds firstAggColPos and sums the widths of the
                        // columns in front of it.
                        writer.WriteBeginTag("TR");
                        writer.WriteAttribute("style", "height:1px");
                        writer.Write(HtmlTextWriter.TagRightChar);
                        for (int i = 0; i < rpt.Columns.Count; i++)
                        {
                            Column col = rpt.Columns[i];
                            if (col.IsHidden || col.IsFilterOnly)
                                continue;
                            if (col.GroupingType != GroupingTypes.None && col.GroupingType != GroupingTypes.SqlGrouping)
                                continue;

                            writer.WriteBeginTag("TD");
                            writer.WriteAttribute("class", "c" + i.ToString());
                            writer.WriteAttribute("style", "padding-top:0px;padding-bottom:0px");
                            writer.Write(HtmlTextWriter.TagRightChar);
                            if (firstAggColPos == -1)
                            {
                                if (col.AggregateType != AggregateTypes.None)
                                {
                                    firstAggColPos = colspan;
                                }
                                else
                                    tw += (col.Width == 0 ? 100 : col.Width) + borderWidth;
                            }
                            colspan++;
                            writer.WriteEndTag("TD");
                        }
                        writer.WriteEndTag("TR");


                        // With no aggregate column the label spans every visible column.
                        if (firstAggColPos == -1)
                            firstAggColPos = colspan;
                        // One border width comes off, as the label cell's own border is not part
                        // of its content width: 210 − 5 = 205 in the example above.
                        tw -= borderWidth;
                        // Walks every row of the view, including rows outside the current page.
                        // The group tracking in values therefore carries over, and a group that
                        // began on an earlier page gets no new header at the top of a later page.
                        for (int r = 0; r < d1.Count; r++)
                        {
                            // DataTable filter expression that narrows Compute calls to the
                            // current group, built one level at a time as the group columns are
                            // checked.
                            string filter = string.Empty;
                            for (int g = 0; g < grouped.Length; g++)
                            {

                                // Single quotes in a value are doubled so the value stays one
                                // string literal in the expression, for example O'Neil becomes
                                // 'O''Neil'. Column names are bracketed so names with spaces still
                                // parse.
                                filter += "[" + grouped[g] + "]='" + d1[r][grouped[g]].ToString().Replace("'", "''") + "'";
                                // A change at level g opens new groups at g and every deeper
                                // level. With groups Region, City: row East/A opens both levels, a
                                // next row East/A opens none, and East/B opens City only.
                                if (getColumnText(rpt.Columns[grouped[g]], d1[r][grouped[g]]) != values[g])
                                {
                                    for (int g1 = g; g1 < grouped.Length; g1++)
                                    {
                                        filter += " AND [" + grouped[g1] + "]='" + d1[r][grouped[g1]].ToString().Replace("'", "''") + "'";
                                        // Row count of this group in the underlying DataTable,
                                        // written as the cr attribute. Repeating the level-g
                                        // condition in the filter leaves the result the same.
                                        int count = Convert.ToInt32(d1.Table.Compute("count([" + grouped[g1] + "])", filter));
                                        string grp = string.Empty;
                                        var co1 = rpt.Columns[grouped[g1]];
                                        values[g1] = getColumnText(co1, d1[r][co1.Caption]);
                                        grp = grouped[g1] + ":" + values[g1];


                                        // Group rows are only written for rows inside the page
                                        // bounds, or always when page size is 0, while values are
                                        // updated for every row.
                                        if (pageSize == 0 || (r >= startRecord && r <= endRecord))
                                        {
                                            writer.WriteBeginTag("TR");
                                            writer.WriteAttribute("class", "GRS");
                                            // cr carries the group's row count and gl its nesting
                                            // level, 0 for the outermost; GRS is the group row
                                            // class.
                                            writer.WriteAttribute("cr", count.ToString());
                                            writer.WriteAttribute("gl", g1.ToString());
                                            writer.Write(HtmlTextWriter.TagRightChar);
                                            writer.WriteBeginTag("TD");
                                            // The TD begin tag is already open, so the loop below
                                            // adds its attributes and closes it the first time a
                                            // label is written. ccNo counts visible,
                                            // non-grid-grouped columns up to and including row3.
                                            int j = 0;
                                            bool found = false;
                                            int ccNo = 0;
                                            for (int row3 = 0; row3 < rpt.Columns.Count; row3++)
                                            {
                                                Column col1 = rpt.Columns[row3];
                                                if (!col1.IsHidden && !col1.IsFilterOnly)
                                                {
                                                    if (col1.GroupingType == GroupingTypes.None || col1.GroupingType == GroupingTypes.SqlGrouping)
                                                        ccNo += 1;
                                                }

                                                // Visible columns take part normally. The second
                                                // clause lets the label be written at a hidden or
                                                // grouped column once ccNo has reached the last
                                                // visible column, so groups with no aggregate column
                                                // still get a label.
                                                if (!col1.IsHidden && !col1.IsFilterOnly && (col1.GroupingType == GroupingTypes.None || col1.GroupingType == GroupingTypes.SqlGrouping) || (!found && ccNo == colspan))
                                                {
                                                    if (!found)
                                                    {
                                                        // The label cell is closed at the first aggregate
                                                        // column, or at the last visible column when none
                                                        // has an aggregate. It spans firstAggColPos columns;
                                                        // with 0 no colspan is written.
                                                        if (col1.AggregateType != AggregateTypes.None || ccNo == colspan)
                                                        {
                                                            if (firstAggColPos > 0)
                                                                writer.WriteAttribute("colspan", firstAggColPos.ToString());
                                                            // Each nesting level indents the label text 3 px
                                                            // more, so level 2 is indented 6 px.
                                                            writer.WriteAttribute("style", string.Format("width:{0}px;text-indent:{1}px", tw, g1 * 3));
                                                            writer.Write(HtmlTextWriter.TagRightChar);
                                                            if (showExpandCollapseImage)
                                                            {
                                                                writer.WriteBeginTag("IMG");
                                                                writer.WriteAttribute("src", expandImgPath);
                                                                writer.Write(HtmlTextWriter.TagRightChar);
                                                            }
                                                            writer.Write(HttpUtility.HtmlEncode(grp));
                                                            writer.WriteEndTag("TD");
                                                            found = true;
                                                            // Without aggregate columns the label already spans
                                                            // the whole row, so no further cells are written.
                                                            if (firstAggColPos == colspan)
                                                                break;
                                                        }
                                                    }
                                                    // After the label, each remaining visible column
                                                    // gets a cell, starting with the aggregate column
                                                    // that closed the label. Columns without an
                                                    // aggregate show a blank.
                                                    if (found && ccNo <= colspan)
                                                    {
                                                        writer.WriteBeginTag("TD");
                                                        writer.WriteAttribute("class", "c" + row3);
                                                        writer.Write(HtmlTextWriter.TagRightChar);
                                                        if (col1.AggregateType == AggregateTypes.None)
                                                        {
                                                            writer.Write("&nbsp;");
                                                        }
                                                        else
                                                        {
                                                            // Aggregate over the rows matching the group filter,
                                                            // for example Sum([Amount]) for every row in Region
                                                            // East; the result is formatted like the column's
                                                            // values.
                                                            var abc = d1.Table.Compute(getAggregteExprssion(col1), filter);
                                                            writer.Write(HttpUtility.HtmlEncode(getColumnText(col1, abc)));

                                                        }
                                                        writer.WriteEndTag("TD");
                                                    }
                                                    j++;
                                                }
                                            }
                                            writer.WriteEndTag("TR");
                                        }
                                    }
                                    // Once a changed level has been handled, the deeper levels
                                    // have already been opened inside the inner loop, so checking
                                    // the remaining levels stops.
                                    break;
                                }
                                // Unchanged level: keep its condition in the filter and join the
                                // next level's condition with AND.
                                filter += " AND ";
                            }
                            // Flipped for every row, including those not written, so a row keeps
                            // the same even or odd stripe class on whichever page it appears.
                            toggleLine = !toggleLine;
                            if (pageSize == 0 || (r >= startRecord && r <= endRecord))
                            {
                                writer.WriteBeginTag("TR");
                                writer.WriteAttribute("class", toggleLine ? "ERS" : "ORS");
                                writer.Write(HtmlTextWriter.TagRightChar);
                                for (int j = 0; j < rpt.Columns.Count; j++)
                                {
                                    Column col = rpt.Columns[j];
                                    if (col.IsHidden || col.IsFilterOnly)
                                        continue;
                                    if (col.GroupingType != GroupingTypes.None && col.GroupingType != GroupingTypes.SqlGrouping)
                                        continue;
                                    writer.WriteBeginTag("TD");
                                    writer.WriteAttribute("class", "c" + j.ToString());
                                    writer.Write(HtmlTextWriter.TagRightChar);
                                    string cellValue = string.Empty;
                                    // Date, range-date and time columns are formatted with the
                                    // column's Format only when the cell actually holds a
                                    // DateTime; other values of these types fall to their default
                                    // text.
                                    if ((col.DataType == ColumnDataTypes.SingleDate || col.DataType == ColumnDataTypes.RangeDate)
                                        && d1[r][col.Caption].GetType() == typeof(DateTime))
                                    {
                                        cellValue = ((DateTime)d1[r][col.Caption]).ToString(col.Format);
                                    }
                                    else if (col.DataType == ColumnDataTypes.Time
                                        && d1[r][col.Caption].GetType() == typeof(DateTime))
                                    {
                                        cellValue = ((DateTime)d1[r][col.Caption]).ToString(col.Format);
                                    }
                                    else if (col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Integer)
                                    {
                                        var valueType = d1[r][col.Caption].GetType();
                                        if (valueType == typeof(float) || valueType == typeof(double) || valueType == typeof(decimal))
                                        {
                                            cellValue = Convert.ToDecimal(d1[r][col.Caption]).ToString(col.Format);
                                        }
                                        else if (valueType == typeof(short) || valueType == typeof(int) || valueType == typeof(long))
                                        {
                                            cellValue = Convert.ToInt64(d1[r][col.Caption]).ToString(col.Format);
                                        }
                                    }
                                    else
                                    {
                                        // Remaining types use their default text; DBNull gives an
                                        // empty string.
                                        cellValue = d1[r][col.Caption].ToString();
                                    }
                                    // Empty cells get a non-breaking space so the cell still
                                    // renders with its height and borders.
                                    if (string.IsNullOrEmpty(cellValue))
                                        writer.Write("&nbsp;");
                                    else
                                        writer.Write(HttpUtility.HtmlEncode(cellValue));

                                    writer.WriteEndTag("TD");
                                }
                                writer.WriteEndTag("TR");
                                // Stops at the last row of the page, so rows after it are neither
                                // read nor written.
                                if (pageSize != 0 && r == endRecord)
                                    break;
                            }
                        }

                        writer.WriteEndTag("TABLE");
                        writer.WriteEndTag("DIV");
                        writer.WriteEndTag("TD");
                        writer.WriteEndTag("TR");


                        // Footer table: one cell per visible column showing the column's
                        // FooterText when it has a footer aggregate, and a blank otherwise.
                        writer.WriteFullBeginTag("TR");
                        writer.WriteFullBeginTag("TD");

                        writer.WriteBeginTag("TABLE");
                        writer.WriteAttribute("id", this.ID + this.IdSeparator + "grid" + this.IdSeparator + "footer");
                        writer.WriteAttribute("class", "gridFooter");
                        // The filter-row height is taken off again so the footer keeps the base
                        // header height.
                        writer.WriteAttribute("style", string.Format("height:{0}px", showFilterBar ? headerHeight.Value - defaultPageSize : headerHeight.Value));
                        writer.WriteAttribute("cellpadding", "0");
                        writer.WriteAttribute("cellspacing", "0");
                        writer.Write(HtmlTextWriter.TagRightChar);

                        writer.WriteBeginTag("TR");
                        writer.WriteAttribute("class", "CFS");
                        writer.Write(HtmlTextWriter.TagRightChar);

                        for (int i = 0; i < rpt.Columns.Count; i++)
                        {
                            Column col = rpt.Columns[i];
                            if (col.IsHidden || col.IsFilterOnly)
                                continue;
                            if (col.GroupingType != GroupingTypes.None && col.GroupingType != GroupingTypes.SqlGrouping)
                                continue;

                            writer.WriteBeginTag("TD");
                            writer.WriteAttribute("class", "c" + i.ToString());
                            writer.Write(HtmlTextWriter.TagRightChar);
                            writer.Write(col.FooterAggregate == AggregateTypes.None ? "&nbsp" : col.FooterText);
                            writer.WriteEndTag("TD");
                        }
                        writer.WriteEndTag("TR");

                        writer.WriteEndTag("TABLE");

                        writer.WriteEndTag("TD");
                        writer.WriteEndTag("TR");

                        writer.WriteEndTag("TABLE");
                        writer.WriteEndTag("DIV");
                        writer.WriteEndTag("TD");

                        // Second cell of the grid row, holding the vertical scroll bar.
                        writer.WriteFullBeginTag("TD");

                        
                        // In fixed mode, an 18 px wide div with forced scrolling stands in for the
                        // grid's vertical scroll bar. Its inner 1 px div, with its own id, can be
                        // sized by the client script to match the data height.
                        if (!printMode && keepHeaderFooterFixed)
                        {
                            //SCROLL BAR
                            writer.WriteBeginTag("DIV");
                            writer.WriteAttribute("ID", this.ID + this.IdSeparator + "divDummy");
                            writer.WriteAttribute("style", string.Format("overflow:scroll;width:18px;height:{0}px", Height.Value - gbHeight));
                            writer.Write(HtmlTextWriter.TagRightChar);
                            writer.WriteBeginTag("DIV");
                            writer.WriteAttribute("ID", this.ID + this.IdSeparator + "divDummyScroll");
                            writer.WriteAttribute("style", string.Format("width:{0}px;",1));
                            writer.Write(HtmlTextWriter.TagRightChar);
                            writer.Write(" ");
                            writer.WriteEndTag("DIV");
                            writer.WriteEndTag("DIV");
                        }
                        writer.WriteEndTag("TD");
                        writer.WriteEndTag("TR");
                        // In interactive mode the client-side initGrid function is registered with
                        // the control's ClientID, to set up the grid once the page loads.
                        if (!printMode)
                        {
                            ScriptManager.RegisterStartupScript(this, GetType(), "key", "initGrid('" + ClientID + "');", true);
                        }
                    }

                    else if (d1 == null)
                    {
                        // Without a loaded data view only this message row is written inside the
                        // outer table.
                        writer.WriteFullBeginTag("TR");
                        writer.WriteFullBeginTag("TD");
                        writer.Write("Error occured report cannot be displayed.");
                        writer.WriteEndTag("TD");
                        writer.WriteEndTag("TR");
                    }

                    writer.WriteEndTag("TABLE");
                    writer.WriteLine();
                }
            }

            // Also reached when the control is not visible; the design-mode and blank paths return
            // before this.
            OnRenderComplete();
        }

        /// <summary>
        /// Builds the DataTable.Compute expression for a column's row aggregate, for example
        /// Avg([Price]) for Average. Callers pass only columns whose aggregate is set; any other
        /// value throws.
        /// </summary>
        private string getAggregteExprssion(Column col)
        {
            if (col.AggregateType == AggregateTypes.Average)
            {
                return "Avg([" + col.Caption + "])";
            }
            else if (col.AggregateType == AggregateTypes.Count)
            {
                return "Count([" + col.Caption + "])";
            }
            else if (col.AggregateType == AggregateTypes.Sum)
            {
                return "Sum([" + col.Caption + "])";
            }
            else if (col.AggregateType == AggregateTypes.Max)
            {
                return "Max([" + col.Caption + "])";
            }
            else if (col.AggregateType == AggregateTypes.Min)
            {
                return "Min([" + col.Caption + "])";
            }
            throw new Exception("Invalid aggregate type");
        }

        /// <summary>
        /// Text used both to detect group changes and to show aggregates. Dates are formatted when
        /// the value is a DateTime, and numbers only when it is a decimal; everything else, DBNull
        /// included, uses ToString.
        /// </summary>
        private string getColumnText(Column col, object value)
        {
            if (col.DataType == ColumnDataTypes.SingleDate || col.DataType == ColumnDataTypes.RangeDate)
            {
                if (value.GetType() == typeof(DateTime))
                {
                    return ((DateTime)value).ToString(col.Format);
                }
            }
            if (col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Integer)
            {
                if (value.GetType() == typeof(decimal))
                {
                    return ((decimal)value).ToString(col.Format);
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// Raised after rendering so the host can react to the finished output.
        /// </summary>
        protected void OnRenderComplete()
        {
            if (RenderComplete != null)
                RenderComplete(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fills the data view for the report. A forced fetch queries through the report and caches
        /// the table, schema included, as XML in a temp file named by the session key. Otherwise
        /// the view comes from the report with that same file path. Either way, a non-empty auto
        /// filter from the report becomes the view's RowFilter.
        /// </summary>
        public void LoadReportDataSource(bool ForceDBFetch, bool CallDependents)
        {
            string sessionKey, sessfilepath;
            // The page's ReportId is the report's session key (NewRpt_n for a report not saved yet).
            string reportId = Page.Request.QueryString["ReportId"];
            // The key combines the page's ReportId with the ASP.NET session id, so different
            // sessions viewing the same report use different temp files.
            sessionKey = BasePage.GetSessionKey(reportId, Page.Session.SessionID);
            sessfilepath = Path.Combine(Path.GetTempPath(), sessionKey);

            if (ForceDBFetch)
            {
                DataView ds1 = rpt.GetDataSet(CallDependents);
                // Writing the schema as well as the rows lets the cached file be read back with
                // the same column types.
                ds1.Table.WriteXml(sessfilepath, XmlWriteMode.WriteSchema, false);
                datasource = ds1;

                string sFilter = rpt.AutoFilter;
                if (!string.IsNullOrEmpty(sFilter))
                {
                    datasource.RowFilter = sFilter;
                }
                else
                {
                    // A fresh fetch with no auto filter resets to page 1, which raises
                    // PageChanged.
                    PageNo = 1;
                }
            }
            else
            {
                datasource = rpt.GetDataSet(false, sessfilepath);

                string sFilter = rpt.AutoFilter;
                if (!string.IsNullOrEmpty(sFilter))
                {
                    datasource.RowFilter = sFilter;
                }
            }
        }



        /// <summary>
        /// Runs the commands posted by the client script. The argument holds commands split by
        /// semicolons, each as name[arg1,arg2,…]; for example "gotoPage[2,50];reload[true,false]"
        /// runs two commands in turn. A command without '[' gets an empty name and matches no
        /// branch.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (string.IsNullOrEmpty(eventArgument))
                return;
            string[] args = eventArgument.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in args)
            {
                int i = s.IndexOf('[');
                string cmd = string.Empty;
                string[] par = null;
                if (i >= 0)
                {
                    cmd = s.Substring(0, i);
                    // Arguments are the text after '[' with trailing ']' removed, split on commas,
                    // so captions holding commas are split as well.
                    par = s.Substring(i + 1).TrimEnd(']').Split(',');
                }

                // group[caption,position]: marks the column as grid-grouped, or Both when it
                // already had SQL grouping. Existing groups at that position or later move down
                // one, so with orders 1 and 2, inserting at 2 makes the old second group 3.
                if (cmd == "group")
                {
                    var col = rpt.Columns[par[0]];
                    if (col.GroupingType == GroupingTypes.None || col.GroupingType == GroupingTypes.GridGrouping)
                        col.GroupingType = GroupingTypes.GridGrouping;
                    else
                        col.GroupingType = GroupingTypes.Both;

                    int pos = Convert.ToInt32(par[1]);
                    string[] grpedColumns = rpt.Columns.GetGroupedColumnCaption();
                    for (int i1 = 0; i1 < grpedColumns.Length; i1++)
                    {
                        if (rpt.Columns[grpedColumns[i1]].GroupingOrder >= pos)
                            rpt.Columns[grpedColumns[i1]].GroupingOrder = rpt.Columns[grpedColumns[i1]].GroupingOrder + 1;
                    }
                    col.GroupingOrder = pos;

                }
                else if (cmd == "ungroup")
                {
                    // ungroup[caption,position,newIndex]: drops grid grouping but keeps SQL
                    // grouping. Groups after the position move up one, the column's order is
                    // cleared, and the column moves to the given index in the column list.
                    var col = rpt.Columns[par[0]];
                    if (col.GroupingType == GroupingTypes.Both || col.GroupingType == GroupingTypes.SqlGrouping)
                        col.GroupingType = GroupingTypes.SqlGrouping;
                    else
                        col.GroupingType = GroupingTypes.None;
                    int pos = Convert.ToInt32(par[1]);
                    string[] grpedColumns = rpt.Columns.GetGroupedColumnCaption();
                    for (int i1 = 0; i1 < grpedColumns.Length; i1++)
                    {
                        if (rpt.Columns[grpedColumns[i1]].GroupingOrder > pos)
                            rpt.Columns[grpedColumns[i1]].GroupingOrder = rpt.Columns[grpedColumns[i1]].GroupingOrder - 1;
                    }
                    col.GroupingOrder = 0;
                    int pos2 = Convert.ToInt32(par[2]);
                    rpt.Columns.Move(col, pos2);
                }
                else if (cmd == "regroup")
                {
                    // The regroup command is not handled here and always throws.
                    throw new Exception("Not implemented yet");
                }
                else if (cmd == "moveCol")
                {
                    // moveCol[caption,index]: moves the column in the column list, then asks the
                    // client to reload the column stylesheet, since the cN classes follow column
                    // positions, and to hide the wait indicator.
                    var col1 = rpt.Columns[par[0]];
                    int pos1 = Convert.ToInt32(par[1]);
                    rpt.Columns.Move(col1, pos1);
                    //Hide Wait Div
                    ScriptManager.RegisterStartupScript(this, GetType(), "moveCol", "reloadReportStyleSheet();showHideWaitDiv(false);", true);
                }
                else if (cmd == "sort")
                {
                    // sort[index:dir,…]: clears every column's sort, then applies the listed
                    // columns in order. The report is then handed back to the page through
                    // SetReport, so the page must be a BasePage.
                    for (int i1 = 0; i1 < rpt.Columns.Count; i1++)
                    {
                        rpt.Columns[i1].SortType = SortTypes.None;
                        rpt.Columns[i1].SortOrder = 0;
                    }

                    int pos = 0;
                    foreach (string s1 in par)
                    {
                        string[] info = s1.Split(':');
                        int colpos = Convert.ToInt32(info[0]);
                        var col = rpt.Columns[colpos];
                        // The first character of the direction text is cast straight to SortTypes,
                        // so the client must send the character that matches the enum value.
                        col.SortType = (SortTypes)info[1][0];
                        // Only columns that are not grid-grouped get a sort position, numbered 1,
                        // 2, … in the order they are listed.
                        if (col.GroupingType != GroupingTypes.Both && col.GroupingType != GroupingTypes.GridGrouping)
                            col.SortOrder = ++pos;

                    }

                    (this.Page as BasePage).SetReport(rpt);
                    ScriptManager.RegisterStartupScript(this, GetType(), "sort", "showHideWaitDiv(false);", true);
                }
                else if (cmd == "colRemove")
                {
                    // colRemove[caption]: removes the column from the report, then reloads the
                    // column stylesheet on the client.
                    rpt.Columns.Remove(rpt.Columns[par[0]]);
                    //Hide Wait Div
                    ScriptManager.RegisterStartupScript(this, GetType(), "colRemove", "reloadReportStyleSheet();showHideWaitDiv(false);", true);
                }
                else if (cmd == "colGrouping" || cmd == "colGroupingByCaption")
                {
                    // colGrouping[index,…] or colGroupingByCaption[caption,…]: replaces all grid
                    // grouping. Every column first loses its grid grouping, keeping SQL grouping,
                    // and its order; the listed columns then get orders 1, 2, … in the order
                    // given.
                    foreach (Column col in rpt.Columns)
                    {
                        if (col.GroupingType == GroupingTypes.Both)
                            col.GroupingType = GroupingTypes.SqlGrouping;
                        else if (col.GroupingType == GroupingTypes.GridGrouping)
                            col.GroupingType = GroupingTypes.None;
                        col.GroupingOrder = 0;
                    }
                    int pos = 1;
                    foreach (string colName in par)
                    {
                        // By index, a value that does not parse as a number leaves col null, so
                        // that entry is skipped and takes no grouping order.
                        int colNo = -1;
                        Column col = null;
                        if (cmd == "colGroupingByCaption")
                            col = rpt.Columns[colName];
                        else if (int.TryParse(colName, out colNo))
                        {
                            col = rpt.Columns[colNo];
                        }
                        if (col != null)
                        {
                            col.GroupingOrder = pos++;
                            if (col.GroupingType == GroupingTypes.SqlGrouping)
                                col.GroupingType = GroupingTypes.Both;
                            else if (col.GroupingType == GroupingTypes.None)
                                col.GroupingType = GroupingTypes.GridGrouping;
                        }
                    }
                    //Hide Wait Div
                    ScriptManager.RegisterStartupScript(this, GetType(), "group", "showHideWaitDiv(false);", true);
                }
                else if (cmd == "setColAggregate")
                {
                    // setColAggregate[caption,type]: sets the column's row aggregate from the type
                    // text through RBService.
                    rpt.Columns[par[0]].AggregateType = RBService.getAggregateType(par[1]);
                    //Hide Wait Div
                    ScriptManager.RegisterStartupScript(this, GetType(), "setColAggregate", "showHideWaitDiv(false);", true);
                }
                else if (cmd == "newFillerColumn" && !string.IsNullOrEmpty(par[0]))
                {
                    // newFillerColumn[caption]: adds a string column to the loaded table whose
                    // expression is the report column's expression text wrapped in quotes, so
                    // every row shows that constant. A data view must already be loaded.
                    string val = rpt.Columns[par[0]].GetExpression();
                    datasource.Table.Columns.Add(par[0], typeof(string), "'" + val + "'");

                    //Hide Wait Div
                    ScriptManager.RegisterStartupScript(this, GetType(), "newFillerColumn", "reloadReportStyleSheet();showHideWaitDiv(false);", true);
                }
                else if (cmd == "gotoPage")
                {
                    // gotoPage[page,size]: a size that does not parse falls back to 20, and a page
                    // that does not parse falls back to 1.
                    int size = 1;
                    PageSize = int.TryParse(par[1], out size) ? size : defaultPageSize;
                    int page = 1;
                    // PageSize is set first, so PageChanged handlers raised by this assignment
                    // already see the new size.
                    PageNo = int.TryParse(par[0], out page) ? page : 1;
                    ViewState["pageSize"] = PageSize;
                    //Hide Wait Div
                    ScriptManager.RegisterStartupScript(this, GetType(), "gotoPage", "showHideWaitDiv(false);", true);
                }
                else if (cmd == "reload")
                {
                    // reload[forceFetch,callDependents]: both arguments must be "true" or "false"
                    // text, and they are passed on to LoadReportDataSource.
                    bool forceDBFech = Convert.ToBoolean(par[0]);
                    bool callDependents = Convert.ToBoolean(par[1]);
                    LoadReportDataSource(forceDBFech, callDependents);

                    //Hide Wait Div
                    ScriptManager.RegisterStartupScript(this, GetType(), "reload", "reloadReportStyleSheet();showHideWaitDiv(false);", true);
                }
                else if (cmd == "setBorders")
                {
                    // setBorders[style]: the first character's code is cast to the border style
                    // enum, then the stylesheet is reloaded because border widths change the
                    // layout.
                    var borderStyle = par[0][0];
                    rpt.BorderStyle = (ReportBorderStyleEnum)(int)borderStyle;
                    //Hide Wait Div
                    ScriptManager.RegisterStartupScript(this, GetType(), "reload", "reloadReportStyleSheet();showHideWaitDiv(false);", true);
                }
                else if (cmd == "setColumnFilter")
                {
                    // setColumnFilter[caption,value]: only a changed value reloads the data from
                    // the cached temp file rather than the database and goes back to page 1.
                    var col = rpt.Columns[par[0]];
                    if (col.AutoFilterValue != par[1])
                    {
                        col.AutoFilterValue = par[1];
                        LoadReportDataSource(false, false);
                        this.PageNo = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Raised from the PageNo setter for every positive value it is given.
        /// </summary>
        protected void OnPageChange()
        {
            if (PageChanged != null)
            {
                PageChanged(this, EventArgs.Empty);
            }
        }
    }
}
