/*
 * Builds the column sort editor. Every load adds one table row per sorted column, and the first
 * load also fills a drop-down with the columns that are neither hidden nor filter-only.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MATCH.ReportBuilder;            

using MATCH.ReportBuilder.Web.UI.Pages;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
	/// <summary>
	/// Summary description for RBColumnSorting.
	/// </summary>
	public class RBColumnSorting : BasePage
	{
		protected System.Web.UI.WebControls.Table tbColumnSort;
		Report rpt;
		protected System.Web.UI.WebControls.DropDownList ddColumns;

		protected void Page_Load(object sender, System.EventArgs e)
		{

            rpt = GetReport();
			string[] SortedCaption = rpt.Columns.GetSortedColumnCaption();
			
			
			// Rows are rebuilt on every request, postbacks included, since table rows added in
			// code are not kept in view state. Each row carries colIndex and sortType attributes
			// and an ondblclick call to row_DblClick for the page script.
			foreach (string s in SortedCaption)
			{
				Column col = rpt.Columns[s];
				TableRow row = new TableRow();
				TableCell cell;

				cell = new TableCell();
				cell.Text=HttpUtility.HtmlEncode(s);
				cell.Attributes.Add("colIndex", rpt.Columns.IndexOf(col).ToString());

				row.Cells.Add(cell);

				cell = new TableCell();
				cell.Text = (col.SortType == SortTypes.Asc ? "Ascending" : "Descending");
				// The sortType attribute holds the SortType value cast to a char.
				cell.Attributes.Add("sortType",((char) col.SortType).ToString() );

				// Columns grouped in the grid are flagged with an attribute and shaded gray.
				if (col.GroupingType == GroupingTypes.GridGrouping || col.GroupingType == GroupingTypes.Both)
				{
					row.Attributes.Add("isGroupedColumn", "true");
					row.Attributes.CssStyle.Add(HtmlTextWriterStyle.BackgroundColor, "Gray");
				}

				row.Attributes.Add("ondblclick", "row_DblClick()");

				row.Cells.Add(cell);

				tbColumnSort.Rows.Add(row);
			}

			// The loop is the body of this if; items added on the first load survive postbacks
			// through view state. Each item value is the column's index in the full Columns list.
			if (!IsPostBack)
			for (int i=0;i<rpt.Columns.Count;i++)
			{
				Column col = rpt.Columns[i];
				if (!(col.IsFilterOnly || col.IsHidden))
				{
                    ddColumns.Items.Add(new ListItem(col.Caption, i.ToString()));
				}
			}

		}

        protected void btnAdd_Click(object sender, System.EventArgs e)
        {

        }
    }
}
