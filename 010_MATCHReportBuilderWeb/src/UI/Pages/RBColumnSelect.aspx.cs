/*
 * Wizard step that picks report columns from the base views already chosen. On the first load it
 * lists the report's current columns and builds a tree with a folder per base view and a leaf per
 * visible column; columns flagged IsFilterCompulsary are added automatically. The add, add-all,
 * remove and remove-all handlers keep the list box and rpt.Columns in step, matching list items by
 * caption. Compulsory columns are shaded light gray and cannot be removed. Next and Back redirect
 * with the same ReportId.
 */
using System;
using System.Drawing.Drawing2D;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using MATCH.ReportBuilder.Engine;
using System.Data;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public class RBColumnSelect : BasePage
    {
        private Report rpt;

        protected TreeView tvColumns;
        protected ListBox lstSelectedColumns;
        protected Button btnadd;
        protected Button btnRemoveAll;
        protected Button btnRemove;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.rpt = this.GetReport();

            if (!this.Page.IsPostBack)
            {
                foreach (Column c in this.rpt.Columns)
                {
                    this.addColumn(c);
                }
                foreach (string baseViewName in this.rpt.BaseViews)
                {
                    // A folder node's value is the base view name, which btnadd_Click later reads
                    // through the leaf's Parent.Value.
                    TreeNode bvTreeNode = new TreeNode(this.ReportBuilder.BaseViews[baseViewName].Caption,
                        this.ReportBuilder.BaseViews[baseViewName].Name);

                    bvTreeNode.ImageUrl = "~/ReportBuilder/Resources/bmp/folder.bmp";
                    this.tvColumns.Nodes.Add(bvTreeNode);

                    foreach (Column column in this.ReportBuilder.BaseViews[baseViewName].Columns)
                    {
                        if (!column.IsHidden)
                        {
                            TreeNode colTreeNode = new TreeNode(column.Caption);
                            colTreeNode.Value = column.Name;
                            colTreeNode.ImageUrl = "~/ReportBuilder/Resources/png/column.png";
                            bvTreeNode.ChildNodes.Add(colTreeNode);

                            // A compulsory column is added even if the user never picks it. The
                            // caption check skips columns already in the list.
                            if (column.IsFilterCompulsary && this.lstSelectedColumns.Items.FindByText(column.Caption) == null)
                                addColumn(column);
                        }
                    }
                }
            }

            // List item attributes are not kept in view state, so the gray shading is reapplied on
            // every request, postbacks included.
            foreach (ListItem li in this.lstSelectedColumns.Items)
            {
                Column col = rpt.Columns[li.Text];

                if (col != null && col.IsFilterCompulsary)
                    li.Attributes.CssStyle.Add(HtmlTextWriterStyle.BackgroundColor, "lightgray");
            }

        }

        protected void tvColumns_SelectedNodeChanged(object sender, EventArgs e)
        {
            this.tvColumns.SelectedNode.Select();
            // Only nodes without children, which are the column leaves, enable Add.
            if (this.tvColumns.SelectedNode.ChildNodes.Count == 0)
            {
                this.btnadd.Enabled = true;
            }
            else
            {
                this.btnadd.Enabled = false;
            }

            this.reloadControlsMetaInfo();
        }

        protected void btnadd_Click(object sender, EventArgs e)
        {
            // The leaf's text is the column caption, and that caption is what indexes the base
            // view's columns.
            Column col = this.rpt.Application.BaseViews[this.tvColumns.SelectedNode.Parent.Value].Columns[this.tvColumns.SelectedNode.Text];
            if (col != null)
            {
                this.addColumn(col);
            }

            this.reloadControlsMetaInfo();
        }

        /// <summary>
        /// The list and the report are checked separately: the list by caption, and the report by
        /// Contains on the caption. Repeating the call for a column already present changes
        /// nothing.
        /// </summary>
        private void addColumn(Column col)
        {
            if (this.lstSelectedColumns.Items.FindByText(col.Caption) == null)
            {
                ListItem item = new ListItem(col.Caption, col.Name);
                
                if (col.IsFilterCompulsary)
                    item.Attributes.CssStyle.Add(HtmlTextWriterStyle.BackgroundColor, "lightgray");
                
                this.lstSelectedColumns.Items.Add(item);
                // Clearing the selection first leaves the new item as the only selected one.
                this.lstSelectedColumns.SelectedIndex = -1;
                this.lstSelectedColumns.Items.FindByText(col.Caption).Selected = true;
                this.btnRemove.Enabled = true;
                this.btnRemoveAll.Enabled = true;
            }

            if (!rpt.Columns.Contains(col.Caption))
                rpt.Columns.Add(col.Name, col.BaseViewName);
        }

        protected void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                Redirect("RBReportFilter.aspx?ReportId=" + Request.QueryString["ReportId"], true);
            }
            catch (Exception ex) { ShowMessageBox(ex.Message); }
        }

        protected void btnBack_Click(object sender, EventArgs e)
        {
            try
            {
                Redirect("RBViewSelect.aspx?Back=Y&ReportId=" + Request.QueryString["ReportId"], false);
            }
            catch (Exception ex) { ShowMessageBox(ex.Message); }
        }       

        /// <summary>
        /// Does nothing when nothing is selected. A compulsory column only produces a message and
        /// stays in both the report and the list.
        /// </summary>
        protected void btnRemove_Click(object sender, EventArgs e)
        {
            if (this.lstSelectedColumns.SelectedItem == null)
                return;
            Column col = rpt.Columns[this.lstSelectedColumns.SelectedItem.Text];
            if (col != null)
            {
                if (col.IsFilterCompulsary)
                {
                    ShowMessageBox("Compulsary column cannot be removed.");
                }
                else
                {
                    rpt.Columns.Remove(col);
                    ListItem item = new ListItem(this.lstSelectedColumns.SelectedItem.Text, this.lstSelectedColumns.SelectedValue);
                    this.lstSelectedColumns.Items.Remove(item);
                }
            }

            this.reloadControlsMetaInfo();
        }

        private void reloadControlsMetaInfo()
        {
            // Asks client script to restore the scrollTop of the tree container and of the
            // selected list after the partial postback.
            ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "reloadControlMetaInfos", "loadMetaInfo('divColumnsTreeViewContainer','scrollTop');" +
                    "loadMetaInfo('lstSelectedColumns','scrollTop');", true);
        }

        protected void btnAddAll_Click(object sender, EventArgs e)
        {
            foreach (string baseViewName in this.rpt.BaseViews)
            {
                // Every visible column of every chosen base view is added. Compulsory ones are
                // already present from Page_Load, so the caption check skips them.
                foreach (Column column in this.rpt.Application.BaseViews[baseViewName].Columns)
                {
                    if (!column.IsHidden && this.lstSelectedColumns.Items.FindByText(column.Caption) == null )
                        this.addColumn(column);
                }
            }

            this.reloadControlsMetaInfo();

            // Both remove buttons follow the list count, so an empty list leaves them disabled.
            this.btnRemove.Enabled = lstSelectedColumns.Items.Count > 0;
            this.btnRemoveAll.Enabled = lstSelectedColumns.Items.Count > 0;
        }

        protected void btnRemoveAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstSelectedColumns.Items.Count; i++)
            {
                Column col = rpt.Columns[lstSelectedColumns.Items[i].Text];
                if (col != null && !col.IsFilterCompulsary)
                {
                    rpt.Columns.Remove(col);
                    lstSelectedColumns.Items.RemoveAt(i);
                    // i is stepped back because the next item shifts into slot i. For example,
                    // removing item 0 of [A, B] moves B to 0, and i-- with the loop's i++ checks 0
                    // again. Compulsory items are skipped and kept.
                    i--;
                }
            }

            this.reloadControlsMetaInfo();
        }
    }
}
