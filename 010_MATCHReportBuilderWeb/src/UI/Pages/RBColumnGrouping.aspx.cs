/*
 * Builds the grouping dialog: one table row per caption from GetGroupedColumnCaption, in that
 * order, and a drop-down of every column that is neither hidden nor filter-only. No IsPostBack
 * check guards either part, so both are rebuilt on every request.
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
    public class RBColumnGrouping : BasePage
    {
        private Report rpt;

        protected Table tbGroupColumns;
        protected DropDownList ddColumns;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.rpt = this.GetReport();            

            string[] caps = this.rpt.Columns.GetGroupedColumnCaption();            
            TableRow row;
            TableCell cell;
            Column col;
            string caption;

            for (int i = 0; i < caps.Length; i++)
            {
                caption = caps[i];

                col = this.rpt.Columns[caption];

                row = new TableRow();

                cell = new TableCell();
                cell.Text = HttpUtility.HtmlEncode(caption);
                // colIndex holds the column's index in rpt.Columns, the same index the drop-down
                // below uses as each item's value.
                cell.Attributes.Add("colIndex", this.rpt.Columns.IndexOf(col).ToString());

                row.Cells.Add(cell);

                this.tbGroupColumns.Rows.Add(row);
            }

            for (int i = 0; i < rpt.Columns.Count; i++)
            {      
                Column c = rpt.Columns[i];
                // The value is the index i in the full column list, so skipped columns leave gaps,
                // for example 0, 2, 3.
                if (!c.IsFilterOnly && !c.IsHidden)
                    ddColumns.Items.Add(new ListItem(c.Caption, i.ToString()));
            }
            
        }
    }
}
