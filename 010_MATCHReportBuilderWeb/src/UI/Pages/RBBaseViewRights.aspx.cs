/*
 * Edits which base views a group, or a user within a group, may see, with the mode chosen by the
 * EntityType query value. Page_Init builds the selector controls in code and Page_Load binds the
 * group list once. The selection handlers then refetch the rights DataSet into session before
 * buildTreeView reads it back and draws a two-level checkbox tree. On save, the checked states are
 * copied onto a fresh fetch of the same DataSet, filtered down to the allowed rows and passed to
 * ReportBuilder.SaveMenuRights. The entity type field is recomputed on every request, while the
 * DataSet is kept in session between postbacks.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using MATCH.ReportBuilder.Web.UI.Pages;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public class RBBaseViewRights : BasePage
    {
        /// <summary>
        /// Set at the start of every request in Page_Init and read by every handler to choose
        /// between group and user behaviour; it is not kept in view state.
        /// </summary>
        MATCH.ReportBuilder.Engine.EntityTypeEnum entityType;

        protected DropDownList ddGroups;
        protected DropDownList ddUserCode;
        protected CheckBox chkOverrideRights;
        protected TextBox txtEntityName;
        protected Table tbMain;
        protected TreeView tvBaseViewRights;
        protected Button btnSave;

        #region "Private methods..."
        /// <summary>
        /// Returns the session-cached rights DataSet and reloads it only when forceFetch is set or
        /// nothing is cached. The code here reads table 0 for the entity name, table 1 for the
        /// rights rows and table 2 for the user override flag. If the type is neither Group nor
        /// User, nothing is loaded and the cached value, possibly null, is returned.
        /// </summary>
        private DataSet getBaseViewRightsDS(string EntityCode, bool forceFetch)
        {
            // The DataSet is cached in session and shared by every view-rights page in that
            // session; callers pass forceFetch when the selected entity changes or on save. EntityCode
            // is not used; the key comes from the dropdowns.
            if (forceFetch || Session["dsBaseViewRights"] == null)
            {
                if (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.Group)
                {
                    Session["dsBaseViewRights"] = ReportBuilder.GetMenuRightsTable(ddGroups.SelectedItem.Text, entityType);
                }
                else if (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.User)
                {
                    Session["dsBaseViewRights"] = ReportBuilder.GetMenuRightsTable(ddUserCode.SelectedItem.Text, entityType);
                }
            }

            return (DataSet)Session["dsBaseViewRights"];
        }
        #endregion
        #region "Event Handlers..."

        #region "Page Event Handlers..."
        protected void Page_Init(object sender, EventArgs e)
        {
            // Requires EntityType in the query string; the character code of its first character
            // becomes the enum value, with no number parsing.
            entityType = (MATCH.ReportBuilder.Engine.EntityTypeEnum)(Request.QueryString["EntityType"][0]);
            // Created in Init rather than Load so the dynamic controls exist before ASP.NET
            // restores view state and raises their change events on postback; this group dropdown
            // is used in both modes.
            ddGroups = new DropDownList();
            ddGroups.DataTextField = "EntityCode";
            ddGroups.DataValueField = "EntityId";
            ddGroups.AutoPostBack = true;
            ddGroups.Width = new Unit(105, UnitType.Pixel);
            ddGroups.SelectedIndexChanged += new EventHandler(ddGroups_SelectedIndexChanged);

            if (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.Group)
            {
                // Assumes tbMain already has a first row with at least three cells; group mode
                // fills only that row.
                tbMain.Rows[0].Cells[0].Text = "Group Code";
                tbMain.Rows[0].Cells[1].Controls.Add(ddGroups);
                tbMain.Rows[0].Cells[2].Text = "Group Name";
            }
            else if (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.User)
            {
                #region "User rights..."
                ddUserCode = new DropDownList();
                ddUserCode.DataTextField = "EntityCode";
                ddUserCode.DataValueField = "EntityId";
                ddUserCode.AutoPostBack = true;
                ddUserCode.Width = new Unit(105, UnitType.Pixel);
                ddUserCode.SelectedIndexChanged += new EventHandler(ddUserCode_SelectedIndexChanged);

                tbMain.Rows[0].Cells[0].Text = "User Code";
                tbMain.Rows[0].Cells[1].Controls.Add(ddUserCode);
                tbMain.Rows[0].Cells[2].Text = "User Name";

                // User mode inserts a second row below the user selector, holding the group filter
                // and the override checkbox, so the user list depends on the chosen group.
                TableRow row = new TableRow();
                TableCell cell = new TableCell();
                cell.Text = "Group";
                row.Cells.Add(cell);
                cell = new TableCell();
                cell.Controls.Add(ddGroups);
                row.Cells.Add(cell);
                cell = new TableCell();
                cell.ColumnSpan = 2;
                chkOverrideRights = new CheckBox();
                chkOverrideRights.Text = "Override group rights";
                chkOverrideRights.AutoPostBack = true;
                chkOverrideRights.CheckedChanged += new EventHandler(chkOverrideRights_CheckedChanged);
                cell.Controls.Add(chkOverrideRights);
                row.Cells.Add(cell);
                tbMain.Rows.AddAt(1, row);
                #endregion
            }
        }

        private void chkOverrideRights_CheckedChanged(object sender, EventArgs e)
        {
            // The tree can be edited only while the user overrides group rights; group mode never
            // creates the checkbox and never calls this.
            tvBaseViewRights.Enabled = chkOverrideRights.Checked;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Bound only on the first request, and later postbacks keep the list from view state.
            // A data bind raises no SelectedIndexChanged, so the handler is called by hand to load
            // the first group's users or tree.
            if (!Page.IsPostBack)
            {

                //one time fetch is sufficient
                ddGroups.DataSource = ReportBuilder.GetEntityList(MATCH.ReportBuilder.Engine.EntityTypeEnum.Group);
                ddGroups.DataBind();
                ddGroups_SelectedIndexChanged(this, new EventArgs());
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Nothing is saved unless the dropdown for the current mode has a selection.
            if ((entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.Group && ddGroups.SelectedItem != null) || (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.User && ddUserCode.SelectedItem != null))
            {
                // Refetches for the entity selected on this page, since the session cache may hold
                // rows loaded by another page in the same session.
                DataSet ds = getBaseViewRightsDS("", true);
                // Table 1 holds one row per object with s_ObjectType, n_ObjectId and s_Allowed,
                // the same rows the tree was built from.
                DataTable dt = ds.Tables[1];
                if ((entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.User && chkOverrideRights.Checked == true) || (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.Group))
                {
                    // Only the second tree level is read back, meaning the checkable children of
                    // each group node; the group nodes themselves are never written.
                    foreach (TreeNode node in tvBaseViewRights.Nodes[0].ChildNodes)
                    {
                        foreach (TreeNode childNode in node.ChildNodes)
                        {
                            string[] values = childNode.Value.Split(',');
                            // For a node value of "B,17" the filter becomes s_ObjectType='B' AND
                            // n_ObjectId=17. A row is updated only on exactly one match, so
                            // missing or duplicate rows keep their fetched value.
                            DataRow[] dr = dt.Select(string.Format("s_ObjectType='{0}' AND n_ObjectId={1}", values[0], values[1]));
                            if (dr.Length == 1)
                            {
                                dr[0]["s_Allowed"] = (childNode.Checked ? 1 : 0);
                            }
                        }
                    }
                    // Only allowed rows of type M or B go to the save, so unchecked items are left
                    // out rather than sent with a zero.
                    dt.DefaultView.RowFilter = "s_ObjectType IN ('M','B') AND s_Allowed='1'";
                }
                else
                {
                    // A user who does not override group rights gets a filter that matches
                    // nothing, so SaveMenuRights receives a table with the same columns and no
                    // rows.
                    dt.DefaultView.RowFilter = "1=2";
                }

                // Copies only the rows passing the filter into a new table, which is what gets
                // saved.
                dt = dt.DefaultView.ToTable();

                if (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.User)
                {
                    ReportBuilder.SaveMenuRights(dt, ddUserCode.SelectedItem.Text, MATCH.ReportBuilder.Engine.EntityTypeEnum.User);
                    ShowMessageBox(string.Format("Base view rights for the user '{0}' saved successfully.", ddUserCode.SelectedItem.Text));
                }
                else if (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.Group)
                {
                    ReportBuilder.SaveMenuRights(dt, ddGroups.SelectedItem.Text, MATCH.ReportBuilder.Engine.EntityTypeEnum.Group);
                    ShowMessageBox(string.Format("Base view rights for the group '{0}' saved successfully.", ddGroups.SelectedItem.Text));
                }
            }
        }

        protected void btnClose_Click(object sender, EventArgs e)
        {

        }

        protected void ddGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.User)
            {
                // In user mode a group change clears the tree and rebinds the user list to the
                // users returned for the newly chosen group.
                int groupId = -1;
                tvBaseViewRights.Nodes.Clear();
                ddUserCode.DataSource = null;

                // A non-numeric group value leaves the tree empty and does not change btnSave.
                if (int.TryParse(ddGroups.SelectedValue, out groupId))
                {
                    ddUserCode.DataTextField = "EntityCode";
                    ddUserCode.DataValueField = "EntityId";
                    ddUserCode.DataSource = ReportBuilder.GetEntityList(MATCH.ReportBuilder.Engine.EntityTypeEnum.User, false, groupId);
                    ddUserCode.DataBind();
                    if (ddUserCode.Items.Count > 0)
                    {
                       // Selecting the first user shows that user's rights at once; with no users
                       // the save button is disabled.
                       ddUserCode.SelectedIndex = 0;
                    }

                    if (ddUserCode.SelectedItem != null)
                    {
                        btnSave.Enabled = true;
                        // The forced fetch must come before buildTreeView, which reads the cache
                        // without refetching and would otherwise show the previous entity's
                        // rights.
                        getBaseViewRightsDS(ddUserCode.SelectedItem.Text, true);
                        buildTreeView(ddUserCode.SelectedItem.Text, MATCH.ReportBuilder.Engine.EntityTypeEnum.User);
                    }
                    else
                    {
                        btnSave.Enabled = false;
                    }
                }
            }
            else if (entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.Group)
            {
                int groupId = -1;
                tvBaseViewRights.Nodes.Clear();

                // Group mode never changes btnSave; a non-numeric value just leaves the tree
                // empty.
                if (int.TryParse(ddGroups.SelectedValue, out groupId))
                {
                    getBaseViewRightsDS(ddGroups.SelectedItem.Text, true);
                    buildTreeView(ddGroups.SelectedItem.Text, MATCH.ReportBuilder.Engine.EntityTypeEnum.Group);
                }
            }
        }

        protected void ddUserCode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refetches before building for the same reason as in ddGroups_SelectedIndexChanged.
            getBaseViewRightsDS(ddUserCode.SelectedItem.Text, true);
            buildTreeView(ddUserCode.SelectedItem.Text, MATCH.ReportBuilder.Engine.EntityTypeEnum.User);
        }

        /// <summary>
        /// Rebuilds the tree from table 1 of the cached set. Level-two rows not of type M become
        /// group nodes, and level-three rows whose n_ParentObjectId equals a group's n_ObjectId
        /// become its checkable children.
        /// </summary>
        private void buildTreeView(string entityCode, MATCH.ReportBuilder.Engine.EntityTypeEnum entityType)
        {
            tvBaseViewRights.Nodes.Clear();
            // The root's value is never read by btnSave_Click, which starts from the root's
            // children.
            tvBaseViewRights.Nodes.Add(new TreeNode("Base Views", "302"));
            TreeNode treeNode = tvBaseViewRights.Nodes[0];
            treeNode.ImageUrl = "~/ReportBuilder/Resources/bmp/folder.bmp";

            DataSet ds = getBaseViewRightsDS(entityCode, false);
            // Setting RowFilter changes the table's shared DefaultView, so later readers of
            // DefaultView see this filter until they set their own, as btnSave_Click does.
            ds.Tables[1].DefaultView.RowFilter = "s_ObjectType<>'M' AND n_Index=2";
            DataView dv = ds.Tables[1].DefaultView;

            for (int i = 0; i < dv.Count; i++)
            {
                // Node values are "type,id" pairs, the format btnSave_Click splits to find the
                // matching row.
                TreeNode groupNode = new TreeNode(dv[i]["s_Name"].ToString(), dv[i]["s_ObjectType"].ToString() + "," + dv[i]["n_ObjectId"].ToString());
                groupNode.SelectAction = TreeNodeSelectAction.Select;
                groupNode.ShowCheckBox = false;
                groupNode.Checked = Convert.ToBoolean(dv[i]["s_Allowed"]);
                groupNode.ImageUrl = "~/ReportBuilder/Resources/bmp/folder.bmp";
                tvBaseViewRights.Nodes[0].ChildNodes.Add(groupNode);
                // A separate DataView keeps the child filter from replacing the filter on dv while
                // dv is being iterated.
                DataView dv1 = new DataView(dv.Table);
                dv1.RowFilter = string.Format("s_ObjectType<>'M' AND n_Index=3 AND n_ParentObjectId={0}", dv[i]["n_ObjectId"]);
                for (int j = 0; j < dv1.Count; j++)
                {
                    TreeNode baseViewNode = new TreeNode(dv1[j]["s_Name"].ToString(), dv1[j]["s_ObjectType"].ToString() + "," + dv1[j]["n_ObjectId"].ToString());
                    baseViewNode.Checked = Convert.ToBoolean(dv1[j]["s_Allowed"]);
                    baseViewNode.ShowCheckBox = true;
                    baseViewNode.ImageUrl = "~/ReportBuilder/Resources/png/BaseView.png";
                    baseViewNode.SelectAction = TreeNodeSelectAction.None;
                    groupNode.ChildNodes.Add(baseViewNode);
                }
            }
            tvBaseViewRights.ExpandAll();
            if (this.entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.User)
            {
                // Tables 0 and 2 must each have at least one row; the first column of table 2
                // holds the user's override flag.
                txtEntityName.Text = ds.Tables[0].Rows[0]["s_UserName"].ToString();
                chkOverrideRights.Checked = Convert.ToBoolean(ds.Tables[2].Rows[0][0]);
                // Setting Checked in code raises no CheckedChanged event, so the handler is called
                // directly to enable or disable the tree to match.
                chkOverrideRights_CheckedChanged(chkOverrideRights, EventArgs.Empty);
            }
            else if (this.entityType == MATCH.ReportBuilder.Engine.EntityTypeEnum.Group)
            {
                txtEntityName.Text = ds.Tables[0].Rows[0]["s_GroupName"].ToString();
            }
        }
        #endregion
        #endregion

        protected void tvBaseViewRights_TreeNodeCheckChanged(object sender, TreeNodeEventArgs e)
        {
        }

        protected void updPanel1_Init(object sender, EventArgs e)
        {
        }
    }
}
