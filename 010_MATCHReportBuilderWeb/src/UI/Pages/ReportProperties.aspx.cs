/*
 * Properties dialog for a saved report whose id comes from the "reportId" query value. On first
 * load it shows caption, type, creation date, size, owner and category, and lists dependent
 * reports for base views. When messenger integration is on, it also builds a filter-to-column
 * mapping table. Entity rights are held in a DataSet cached in Session["dsReportRights"], and
 * ddEntityType's index chooses which table the rights grid shows. Grid edits change only the
 * cached rows, btnAdd writes properties and rights to the engine, and both btnAdd and btnCancel
 * clear the cache before closing.
 */
using System;
using MATCH.ReportBuilder.Engine;
using MATCH.ReportBuilder.Web.UI.Pages;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebAppSettingsHelper;
using ICSharpCode.SharpZipLib.Zip;
namespace MATCH.ReportBuilder.Web.UI.Pages
{
	public class ReportProperties : BasePage
	{
        #region Page Methods
        #region Page_Load
        protected System.Web.UI.WebControls.DropDownList ddlReportCategory;
		protected System.Web.UI.WebControls.DropDownList ddlOwner;
        protected System.Web.UI.WebControls.DropDownList ddlReportCaption;
        protected System.Web.UI.WebControls.DropDownList ddEntityType;
		protected System.Web.UI.WebControls.Label lblCreated;
		protected System.Web.UI.WebControls.Label lblSize;
		protected System.Web.UI.WebControls.Label lblReportCaption;
		protected System.Web.UI.WebControls.Label lblReportType;
        protected System.Web.UI.HtmlControls.HtmlTableCell td1;
		protected System.Web.UI.WebControls.GridView dgDependentReports;
		protected System.Web.UI.WebControls.GridView dgvRights;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divMessengerSetting;
		protected System.Web.UI.HtmlControls.HtmlButton btnMessengerSetting;
		/// <summary>
		/// Loads the rights lazily on first read after a reset. The setter only clears the entry,
		/// so assigning a non-null value does nothing. The session key doesn't include the report
		/// id, which is why first load resets it before showing another report.
		/// </summary>
		private DataSet dsReportRights{
			get{
				if(Session["dsReportRights"] == null)
				{
					Session["dsReportRights"] = ReportBuilder.GetReportRights(reportId);
				}
				return (DataSet)Session["dsReportRights"];
			}
			set{
				if(value == null && Session["dsReportRights"] != null)
				{
					Session.Remove("dsReportRights");
				}
			}
		}
		/// <summary>
		/// Re-read from the query string on every request, postbacks included, because the event
		/// handlers use it.
		/// </summary>
		private int reportId = 0;
		protected void Page_Load(object sender, EventArgs e)
        {
            #region Check Report Owner
            // A missing value converts to 0; values above 32767 make Convert.ToInt16 throw
            // OverflowException.
            reportId = Convert.ToInt16(Request.QueryString["reportId"]);

            if (!IsPostBack)
            {
                dsReportRights = null;
                ReportInfo _reportInfo = ReportBuilder.GetReports(reportId)[0];
                lblReportCaption.Text = Server.HtmlEncode(_reportInfo.Caption);
                lblReportType.Text = _reportInfo.ReportType.ToString();
                ddlReportCategory.DataSource = this.ReportBuilder.ReportCategories;
                ddlReportCategory.DataValueField = "Id";
                ddlReportCategory.DataTextField = "Name";
                ddlReportCategory.DataBind();
                // Selection is cleared first, then set by value; a category id missing from the
                // bound list makes SelectedValue throw.
                ddlReportCategory.SelectedIndex = -1;
                ddlReportCategory.SelectedValue = _reportInfo.ReportCategory.Id.ToString();
                lblCreated.Text = _reportInfo.CreatedDate;
                // Shown in KB with group separators, e.g. 2048 becomes "2,048 KB".
                lblSize.Text = _reportInfo.Size.ToString("###,###,###,##0.##") + " KB";
                ddlOwner.DataValueField = "EntityId";
                ddlOwner.DataTextField = "EntityCode";
                ddlOwner.DataSource = this.ReportBuilder.GetEntityList(EntityTypeEnum.User, true, -1);
                ddlOwner.DataBind();
                ddlOwner.SelectedValue = _reportInfo.Owner.Id.ToString();

                ddlReportCategory.Enabled = true;
                // Base views show the reports that depend on them and lock the category; the null
                // check lets markup without the dependent-reports grid still load.
                if (_reportInfo.ReportType == ReportTypes.UserBaseView && dgDependentReports != null)
                {
                    dgDependentReports.DataSource = _reportInfo.GetDependentReports();
                    dgDependentReports.DataBind();
                    ddlReportCategory.Enabled = false;
                }
                #region *** MESSENGER ***
                // Opens the full report to read its messenger mapping table. The table gets a
                // header row and one row per mapping, each tagged with its index in rowNumber and
                // a double-click handler. The report's column captions fill ddlReportCaption.
                if (this.ReportBuilder.IsMessengerIntegrated)
                {
                    Report rpt = ReportBuilder.OpenReport(_reportInfo.Id);

                    #region Build Header Grid
                    Table tblMapping = new Table();
                    tblMapping.Attributes.CssStyle.Add(HtmlTextWriterStyle.BorderWidth,"1px");
                    tblMapping.Attributes.Add("border","1");
                    tblMapping.Attributes.Add("rules","all");

                    TableRow _header = new TableRow();

                    TableCell _headerFilterName = new TableCell();
                    _headerFilterName.Style.Add(HtmlTextWriterStyle.Width, "200px");

                    TableCell _headerColumnCaption = new TableCell();
                    _headerColumnCaption.Style.Add(HtmlTextWriterStyle.Width, "200px");

                    _header.Attributes.Add("class", "GridHeader");

                    _headerFilterName.Text = "Messenger Filter";
                    _headerFilterName.HorizontalAlign = HorizontalAlign.Left;
                    _headerColumnCaption.HorizontalAlign = HorizontalAlign.Left;
                    _headerColumnCaption.Text = "Report Column";

                    _header.Cells.Add(_headerFilterName);
                    _header.Cells.Add(_headerColumnCaption);
                    tblMapping.Rows.Add(_header);

                    #endregion
                    #region Row Binding
                    DataRow _dr;
                    for (int _i = 0; _i < rpt.MessengerFilterMappingTable.Rows.Count; _i++)
                    {
                        _dr = rpt.MessengerFilterMappingTable.Rows[_i];
                        TableRow _row = new TableRow();
                        _row.Attributes.Add("class", "GridNormal");
                        _row.Attributes.Add("ondblclick", "showDropDown()");
                        _row.Attributes.Add("rowNumber", _i.ToString());
                        _row.Height = 240;
                        TableCell _filterName = new TableCell();
                        TableCell _columnCaption = new TableCell();
                        // TableCell.Text is rendered as-is, so the mapping values are
                        // HTML-encoded.
                        _filterName.Text = Server.HtmlEncode(_dr["s_FilterName"].ToString());
                        _columnCaption.Text = Server.HtmlEncode(_dr["s_ColumnCaption"].ToString());
                        _filterName.Style.Add(HtmlTextWriterStyle.Display, "inline-block");

                        _row.Cells.Add(_filterName);
                        _row.Cells.Add(_columnCaption);
                            
                        _row.Attributes.CssStyle.Add("height", "22px");

                        tblMapping.Rows.Add(_row);
                    }
                    td1.Controls.Add(tblMapping);

                    #endregion
                    #region Dropdown Binding.

                    foreach (Column _col in rpt.Columns)
                        ddlReportCaption.Items.Add(_col.Caption);
                    #endregion

                }
                else
                {
                    btnMessengerSetting.Visible = false;
                    divMessengerSetting.Visible = false;
                }
                #endregion
                // Binds the rights grid for the entity type selected initially.
                ddEntityType_SelectedIndexChanged(ddEntityType, EventArgs.Empty);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Non-header rows get the same double-click handler as the rows of the mapping table built
        /// in Page_Load.
        /// </summary>
        protected void gridMessengersetting_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.Header)
            {
                e.Row.Attributes.Add("ondblclick", "showDropDown()");
            }
        }

        #region ddEntityType_SelectedIndexChanged
        /// <summary>
        /// The dropdown's SelectedIndex is used as the table index, so its item order must match
        /// the order of tables in the rights DataSet.
        /// </summary>
        protected void ddEntityType_SelectedIndexChanged(object sender, EventArgs e)
		{
			dgvRights.DataSource = dsReportRights.Tables[ddEntityType.SelectedIndex];
			dgvRights.DataBind();  
		}
		#endregion
		#region btnAdd_Click
		/// <summary>
		/// Report lookup and dropdown conversions run before the try, so their exceptions are not
		/// turned into a message box. Only tables 0 and 1 of the cached rights are passed to
		/// SaveReportRights.
		/// </summary>
		protected void btnAdd_Click(object sender, EventArgs e)
		{
			    ReportInfo _reportInfo = ReportBuilder.GetReports(reportId)[0];
			    int _intOwnerId = Convert.ToInt32(ddlOwner.SelectedValue);
			    int _intReportCategoryId = Convert.ToInt32(ddlReportCategory.SelectedValue);
			    try
			    {
				    ReportBuilder.UpdateReportProperties(_reportInfo,_intOwnerId, _intReportCategoryId);
				    ReportBuilder.SaveReportRights(dsReportRights.Tables[0],dsReportRights.Tables[1],reportId);
				    // The cache is cleared only after both saves succeed; on a failure the cached
				    // edits stay so the user can retry.
				    dsReportRights = null;
				    Close();
			    }
			    catch( ValidationException ex )
			    {
				    ShowMessageBox( ex.Message );
			    }
			    catch( Exception ex )
			    {
				    ShowMessageBox( "Unable to save report properties.\r\nDetail: " + ex.Message );
			    }
		}
		#endregion
		#region dgv_RowEditing
		/// <summary>
		/// Switching the grid into edit mode needs a rebind so the row renders with its edit
		/// template.
		/// </summary>
		protected void dgvRights_RowEditing(object sender, GridViewEditEventArgs e)
		{
			dgvRights.EditIndex = e.NewEditIndex;
			dgvRights.SelectedIndex = e.NewEditIndex;
			ddEntityType_SelectedIndexChanged(ddEntityType, EventArgs.Empty);
			ScriptManager.RegisterStartupScript(this, this.GetType(), "scrollPos", "resetScrollPosition();", true);
		}
		#endregion
		#region dgv_RowUpdating
		protected void dgvRights_RowUpdating(object sender, GridViewUpdateEventArgs e)
		{
			if(dgvRights.EditIndex >= 0)
			{
				dgvRights.EditIndex = -1;
				dgvRights.SelectedIndex = -1;
				// The edited row is found by its EntityId and EntityType data keys; its checkboxes
				// can still be read after EditIndex is reset because the rows aren't rebuilt until
				// the rebind below. Only a single matching row is updated, storing 1 or 0 per
				// right, and only in the cached DataSet.
				DataRow[] _drs = dsReportRights.Tables[ddEntityType.SelectedIndex].Select(string.Format("EntityId={0} AND EntityType='{1}'", dgvRights.DataKeys[e.RowIndex]["EntityId"].ToString(), dgvRights.DataKeys[e.RowIndex]["EntityType"].ToString()));
				if(_drs.Length == 1)
				{
					_drs[0]["n_AllowView"] = ((CheckBox)dgvRights.Rows[e.RowIndex].FindControl("chkAllowView")).Checked ? 1 : 0;
					_drs[0]["n_AllowModify"] = ((CheckBox)dgvRights.Rows[e.RowIndex].FindControl("chkAllowModify")).Checked ? 1 : 0;
					_drs[0]["n_AllowDelete"] = ((CheckBox)dgvRights.Rows[e.RowIndex].FindControl("chkAllowDelete")).Checked ? 1 : 0;
				}
				ddEntityType_SelectedIndexChanged(ddEntityType, EventArgs.Empty);            
				ShowMessageBox("Entity rights saved.");
				ScriptManager.RegisterStartupScript(this, this.GetType(), "scrollPos", "resetScrollPosition();", true);
			}
		}
		#endregion
		#region dgv_RowCancelingEdit
		/// <summary>
		/// Leaves edit mode without touching the cached rows.
		/// </summary>
		protected void dgvRights_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
		{
			dgvRights.EditIndex = -1;
			dgvRights.SelectedIndex = -1;
			ddEntityType_SelectedIndexChanged(ddEntityType, EventArgs.Empty);            
		}
		#endregion
		#region btnCancel_Click
		/// <summary>
		/// Clearing the cache discards any rights edited in the grid but not saved with btnAdd.
		/// </summary>
		protected void btnCancel_Click(object sender, EventArgs e)
		{
			dsReportRights = null;
			Close();
		}
		#endregion
		#endregion
	}
}
