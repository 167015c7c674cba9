/*
 * Edits one report column's caption, width, alignment, format, grouping interval, position and
 * rounding in a dialog. Page_Load finds the report through GetReport and the column through the
 * "col" query-string value, and fills the controls only on the first request. On postback,
 * btnOk_Click1 writes the controls back into the same column, then a startup script sets
 * window.returnValue to true and closes the window.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using MATCH.ReportBuilder.Engine;


namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public class RBColumnFormatting : BasePage
    {
        /// <summary>
        /// Both fields are set at the start of every Page_Load, postbacks included, so btnOk_Click1
        /// writes into the column that Page_Load looked up.
        /// </summary>
        private Report rpt;
        private Column col;

        protected TextBox txtColCaption;
        protected TextBox txtColWidth;
        protected TextBox txtColFormat;
        protected DropDownList cbColAlign;
        protected DropDownList cbColGroupingInterval;
        protected DropDownList cbColRoundingType;
        protected ListBox lbColPositionIndex;
        protected ListBox lbRoundingUpto;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.rpt = this.GetReport();
            this.col = this.rpt.Columns[Request.QueryString["col"]];

            if (!this.Page.IsPostBack)
            {
                txtColCaption.Text = this.col.Caption;

                // A stored width of 0 is shown as 100, so pressing OK without editing stores 100.
                if (this.col.Width == 0)
                {
                    this.txtColWidth.Text = "100";
                }
                else
                {
                    this.txtColWidth.Text = this.col.Width.ToString();
                }

                this.cbColAlign.SelectedValue = this.col.Alignment.ToString();
                this.txtColFormat.Text = this.col.Format;
                // The list always starts with None. Alphabetical is added only for strings, and
                // Year and Month only for single or range dates.
                this.cbColGroupingInterval.Items.Clear();
                this.cbColGroupingInterval.Items.Add(GroupingIntervals.None.ToString());

                // Positions are 1-based and count only columns that are shown, not filter-only and
                // not grid-grouped. For example, if the second column is hidden, the third column
                // is listed as 2.
                int itemPos = 0;
                foreach (Column c in rpt.Columns)
                {
                    if (!c.IsHidden && !c.IsFilterOnly && c.GroupingType != GroupingTypes.GridGrouping)
                    {
                        itemPos++;
                        this.lbColPositionIndex.Items.Add(itemPos.ToString());
                        if (c == col)
                            this.lbColPositionIndex.SelectedValue = itemPos.ToString();
                    }
                }

                if (this.col.DataType == ColumnDataTypes.String)
                {
                    this.cbColGroupingInterval.Items.Add(GroupingIntervals.Alphabetical.ToString());
                }
                else if (this.col.DataType == ColumnDataTypes.SingleDate || this.col.DataType == ColumnDataTypes.RangeDate)
                {
                    this.cbColGroupingInterval.Items.Add(GroupingIntervals.Year.ToString());
                    this.cbColGroupingInterval.Items.Add(GroupingIntervals.Month.ToString());
                }

                // The stored interval is selected only if the data type offered it. Otherwise the
                // drop-down keeps its first item, None.
                if (this.cbColGroupingInterval.Items.FindByValue(this.col.GroupingInterval.ToString()) != null)
                    this.cbColGroupingInterval.SelectedValue = this.col.GroupingInterval.ToString();

                // The rounding controls are enabled and filled only for numeric columns.
                if (col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Numeric)
                {
                    this.cbColRoundingType.Enabled = true;
                    this.lbRoundingUpto.Enabled = true;
                    this.cbColRoundingType.SelectedValue = col.RoundingType.ToString();
                    this.lbRoundingUpto.SelectedValue = col.RoundingOrTruncateUpto.ToString();
                }


                this.txtColFormat.Enabled = (col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Numeric ||
                    col.DataType == ColumnDataTypes.SingleDate || col.DataType == ColumnDataTypes.RangeDate ||
                    col.DataType == ColumnDataTypes.SingleDate);
            }
        }

        /// <summary>
        /// Text that does not parse as an integer leaves the stored width or position unchanged.
        /// </summary>
        protected void btnOk_Click1(object sender, EventArgs e)
        {
            int result;
            if (int.TryParse(this.txtColWidth.Text, out result))
                this.col.Width = result;

            // The position is counted among the listed columns; Move takes the index in the full
            // list, so the column goes where the listed column at that position stands.
            if (int.TryParse(this.lbColPositionIndex.Text, out result) && result > 0)
            {
                // Counting down, position 2 passes the first listed column and stops at the
                // second. A number larger than the listed count matches nothing, so the column
                // does not move.
                foreach (Column c in rpt.Columns)
                    if (!c.IsHidden && !c.IsFilterOnly && c.GroupingType != GroupingTypes.GridGrouping && --result == 0)
                    {
                        this.rpt.Columns.Move(col, rpt.Columns.IndexOf(c));
                        break;
                    }
            }

            
           
            // The interval items are the enum names written in Page_Load, so Enum.Parse gets a
            // member name here.
            this.col.GroupingInterval = (GroupingIntervals)System.Enum.Parse(typeof(GroupingIntervals), this.cbColGroupingInterval.SelectedValue);
            this.col.Alignment = (StringAlignment)System.Enum.Parse(typeof(StringAlignment), this.cbColAlign.Text);
            this.col.Format = this.txtColFormat.Text;
            if(this.col.DataType== ColumnDataTypes.Numeric || this.col.DataType== ColumnDataTypes.Numeric)
            {
                this.col.RoundingType = (RoundingTypes)System.Enum.Parse(typeof(RoundingTypes), this.cbColRoundingType.Text);
                // The digits are written only when rounding is on, and fall back to 2 when the
                // list gives no integer. With None, the previous value stays.
                if (this.col.RoundingType != RoundingTypes.None)
                {
                    if (int.TryParse(lbRoundingUpto.Text, out result))
                        this.col.RoundingOrTruncateUpto = result;
                    else
                        this.col.RoundingOrTruncateUpto = 2;

                }
            }
            ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "colFormat", "window.returnValue=true;window.close();", true);
        }
    }
}
