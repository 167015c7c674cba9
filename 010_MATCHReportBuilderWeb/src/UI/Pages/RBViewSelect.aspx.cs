/*
 * Wizard step that chooses the base views a report draws on. Page_Load shows the report caption
 * and builds a tree of base-view categories, each holding the base views from UserBaseViews that
 * belong to it. When returning with Back=Y, it also refills the selected list from rpt.BaseViews.
 * Add and Remove change the list box and rpt.BaseViews together. Next hands ReportId, plus
 * ProductInstance when present, to the column page through Server.Transfer.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;



using MATCH.ReportBuilder.Engine;



namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public class RBViewSelect : BasePage
    {
        private Report rpt;

        protected Label lblReportCaption;
        protected ListBox lstSelectedViews;
        protected Button btnRemove;
        protected Button btnadd;
        protected TreeView tvViews;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.lblReportCaption = (Label)this.Page.FindControl("lblReportCaption");
            this.rpt = this.GetReport();
            if (!this.Page.IsPostBack)
            {
                this.lblReportCaption.Text = HttpUtility.HtmlEncode(this.rpt.Caption);

                // Only a return with Back=Y refills the list, using each base view's caption as
                // the text and its name as the value. Resetting SelectedIndex in the loop leaves
                // nothing selected.
                if (Request.QueryString["Back"] == "Y")
                {

                    foreach (string bvName in this.rpt.BaseViews)
                    {
                        ListItem item = new ListItem(this.ReportBuilder.BaseViews[bvName].Caption, this.ReportBuilder.BaseViews[bvName].Name);
                        this.lstSelectedViews.Items.Add(item);
                        this.lstSelectedViews.SelectedIndex = -1;
                        this.btnRemove.Enabled = true;
                    }
                }

                
                TreeNode tvCategory;
                TreeNode tvBaseView;

                foreach (BaseViewCategory category in ReportBuilder.BaseViewCategories)
                {

                    tvCategory = new TreeNode(category.Name, category.Id.ToString());
                    tvCategory.ImageUrl = "~/ReportBuilder/Resources/bmp/folder.bmp";


                    this.tvViews.Nodes.Add(tvCategory);


                    foreach (BaseView baseView in ReportBuilder.UserBaseViews.Values)
                    {
                        // The category id is compared as a string with the node value. Base views
                        // whose category id is 1008 are also placed under the category whose id is
                        // 68.
                        if (baseView.CategoryId.ToString() == tvCategory.Value || (baseView.CategoryId == 1008 && category.Id == 68))
                        {
                            tvBaseView = new TreeNode(baseView.Caption, baseView.Name);
                            tvBaseView.ImageUrl = "~/ReportBuilder/Resources/png/BaseView.png";
                            tvCategory.ChildNodes.Add(tvBaseView);
                        }
                    }


                }
            }
        }

        protected void tvViews_SelectedNodeChanged(object sender, EventArgs e)
        {
            this.tvViews.SelectedNode.Select();
            // Only leaves, which are base-view nodes, enable Add. Category folders disable it.
            if (tvViews.SelectedNode.ChildNodes.Count == 0)
            {
                this.btnadd.Enabled = true;
            }
            else
            {
                this.btnadd.Enabled = false;
            }
        }

        protected void btnadd_Click(object sender, EventArgs e)
        {
            // Duplicates are caught by name in rpt.BaseViews. The list item and the report entry
            // are added together so the two stay in step.
            if (!this.rpt.BaseViews.Contains(this.tvViews.SelectedNode.Value))
            {
                ListItem item = new ListItem(this.tvViews.SelectedNode.Text, this.tvViews.SelectedNode.Value);
                this.lstSelectedViews.Items.Add(item);
                this.lstSelectedViews.SelectedIndex = -1;
                this.lstSelectedViews.Items.FindByText(this.tvViews.SelectedNode.Text).Selected = true;
                this.btnRemove.Enabled = true;
                this.rpt.BaseViews.Add(this.tvViews.SelectedNode.Value);
            }
            else this.ShowMessageBox("Base view already exists in report.");
        }

        protected void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // The count check uses the list box, so it relies on the list matching
                // rpt.BaseViews.
                if (this.lstSelectedViews.Items.Count == 0)
                    ShowMessageBox("Selected atleast on baseview.");
                else if (String.IsNullOrEmpty(Request.QueryString["ProductInstance"]))
                    Server.Transfer("RBColumnSelect.aspx?ReportId=" + Request.QueryString["ReportId"]);
                else
                    Server.Transfer("RBColumnSelect.aspx?ReportId=" + Request.QueryString["ReportId"] + "&ProductInstance=" + Request.QueryString["ProductInstance"]);
            }
            catch (Exception ex) { this.ShowMessageBox(ex.Message); }
        }
        protected void btnRemove_Click(object sender, EventArgs e)
        {
            // The selected value is the base view name, the same key that btnadd_Click added to
            // rpt.BaseViews.
            if (this.lstSelectedViews.SelectedItem != null)
            {
                this.rpt.BaseViews.Remove(this.lstSelectedViews.SelectedValue);
                this.lstSelectedViews.Items.Remove(this.lstSelectedViews.SelectedItem);
            }
        }
        
    }
}
