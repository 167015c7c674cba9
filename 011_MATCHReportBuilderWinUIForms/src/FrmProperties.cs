/*
 * Shows one report's details, fills the owner, category, rights and messenger controls from the
 * Application object, and writes them back in a single OK handler. The rights DataSet and the
 * messenger mapping table are bound to grids, so grid edits change them directly and the OK
 * handler saves those same tables. Selections that depend on bound lists are set in OnLoad, and
 * the dialog closes with OK only after every save has succeeded.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI
{
    /// <summary>
    /// Dialog with a report's properties: caption, type, creation date and size; its owner and
    /// category; the users' and groups' rights on it; the reports built on a user base view;
    /// and, when the messenger is integrated, whether the report is allowed in the messenger and
    /// which report column each messenger filter maps to. OK saves them and closes with OK.
    /// </summary>
    public class FrmProperties : Form
    {
        private Label lblReportCaption;
        private Label lblReportType;
        private Label lblCreated;
        private Label lblSize;
        private ComboBox cboCategory;
        private ComboBox cboOwner;
        private ComboBox cboEntityType;
        private DataGridView dgvRights;
        private DataGridView dgvDependentReports;
        private CheckBox chkAllowInMessenger;
        private DataGridView dgvMessenger;
        private Button btnOk;
        private Button btnCancel;

        private ReportInfo rptInfo;
        private MATCH.ReportBuilder.Engine.Application app;
        private DataSet dsReportRights;
        private DataTable messengerMapping;

        private void InitializeComponent()
        {
            this.lblReportCaption = new Label();
            this.lblReportType = new Label();
            this.lblCreated = new Label();
            this.lblSize = new Label();
            this.cboCategory = new ComboBox();
            this.cboOwner = new ComboBox();
            this.cboEntityType = new ComboBox();
            this.dgvRights = new DataGridView();
            this.dgvDependentReports = new DataGridView();
            this.chkAllowInMessenger = new CheckBox();
            this.dgvMessenger = new DataGridView();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            int y = 12;
            foreach (Control c in new Control[] { lblReportCaption, lblReportType, lblCreated, lblSize })
            {
                c.AutoSize = true;
                c.Location = new Point(12, y);
                y += 20;
            }
            this.cboCategory.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCategory.Location = new Point(100, 96);
            this.cboCategory.Size = new Size(220, 21);
            this.cboOwner.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboOwner.Location = new Point(100, 123);
            this.cboOwner.Size = new Size(220, 21);
            this.cboEntityType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboEntityType.Items.AddRange(new object[] { "Users", "Groups" });
            this.cboEntityType.Location = new Point(100, 150);
            this.cboEntityType.Size = new Size(120, 21);
            this.cboEntityType.SelectedIndexChanged += new EventHandler(this.cboEntityType_SelectedIndexChanged);
            this.dgvRights.AllowUserToAddRows = false;
            this.dgvRights.AllowUserToDeleteRows = false;
            this.dgvRights.Location = new Point(12, 177);
            this.dgvRights.Size = new Size(460, 140);
            this.dgvDependentReports.AllowUserToAddRows = false;
            this.dgvDependentReports.ReadOnly = true;
            this.dgvDependentReports.Location = new Point(12, 323);
            this.dgvDependentReports.Size = new Size(460, 70);
            this.chkAllowInMessenger.AutoSize = true;
            this.chkAllowInMessenger.Text = "Allow in messenger";
            this.chkAllowInMessenger.Location = new Point(12, 399);
            this.dgvMessenger.AllowUserToAddRows = false;
            this.dgvMessenger.AllowUserToDeleteRows = false;
            this.dgvMessenger.AutoGenerateColumns = false;
            this.dgvMessenger.Location = new Point(12, 422);
            this.dgvMessenger.Size = new Size(460, 90);
            this.btnOk.Location = new Point(316, 522);
            this.btnOk.Text = "Ok";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(397, 522);
            this.btnCancel.Text = "&Cancel";
            this.Controls.AddRange(new Control[] { lblReportCaption, lblReportType, lblCreated, lblSize,
                new Label { Text = "Category", Location = new Point(12, 99), AutoSize = true },
                new Label { Text = "Owner", Location = new Point(12, 126), AutoSize = true },
                new Label { Text = "Rights of", Location = new Point(12, 153), AutoSize = true },
                cboCategory, cboOwner, cboEntityType, dgvRights, dgvDependentReports, chkAllowInMessenger, dgvMessenger, btnOk, btnCancel });
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(484, 557);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmProperties";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Report Properties";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FrmProperties(ReportInfo RptInfo, MATCH.ReportBuilder.Engine.Application App)
        {
            InitializeComponent();
            rptInfo = RptInfo;
            app = App;

            lblReportCaption.Text = "Caption: " + rptInfo.Caption;
            lblReportType.Text = "Type: " + rptInfo.ReportType.ToString();
            lblCreated.Text = "Created: " + rptInfo.CreatedDate;
            // Thousands separators and up to two decimals, so 1234.5 shows as 1,234.5 and 0 shows
            // as 0.
            lblSize.Text = "Size: " + rptInfo.Size.ToString("###,###,###,##0.##") + " KB";

            cboCategory.DisplayMember = "Name";
            cboCategory.ValueMember = "Id";
            cboCategory.DataSource = app.ReportCategories;
            cboOwner.DisplayMember = "EntityCode";
            cboOwner.ValueMember = "EntityId";
            cboOwner.DataSource = app.GetEntityList(EntityTypeEnum.User, true, -1);

            // Table 0 holds user rights and table 1 group rights, matching the Users and Groups
            // entries of cboEntityType by position.
            dsReportRights = app.GetReportRights(rptInfo.Id);

            // A user base view lists the reports built on it, and its category stays.
            dgvDependentReports.Visible = rptInfo.ReportType == ReportTypes.UserBaseView;
            if (dgvDependentReports.Visible)
            {
                dgvDependentReports.DataSource = rptInfo.GetDependentReports();
                cboCategory.Enabled = false;
            }

            chkAllowInMessenger.Visible = app.IsMessengerIntegrated;
            dgvMessenger.Visible = app.IsMessengerIntegrated;
            if (app.IsMessengerIntegrated)
            {
                Report rpt = app.OpenReport(rptInfo.Id);
                // The grid binds this table directly, so its rows collect the edits that
                // SaveMessengerSetting receives.
                messengerMapping = rpt.MessengerFilterMappingTable;
                chkAllowInMessenger.Checked = rptInfo.AllowInMessenger;
                DataGridViewComboBoxColumn caption = new DataGridViewComboBoxColumn();
                caption.HeaderText = "Report Column";
                caption.DataPropertyName = "s_ColumnCaption";
                // The combo column's items are the values a cell may take; the empty item leaves a
                // messenger filter mapped to no report column.
                caption.Items.Add(string.Empty);
                foreach (Column col in rpt.Columns)
                    caption.Items.Add(col.Caption);
                dgvMessenger.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Messenger Filter", DataPropertyName = "s_FilterName", ReadOnly = true });
                dgvMessenger.Columns.Add(caption);
                dgvMessenger.DataSource = messengerMapping;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Selections are made here rather than in the constructor, because the bound combo
            // boxes have their items only once the form has a binding context.
            cboCategory.SelectedValue = rptInfo.ReportCategory.Id;
            DataTable owners = (DataTable)cboOwner.DataSource;
            // Scans the owner list for the report's owner id; with no match the current selection
            // stays.
            for (int i = 0; i < owners.Rows.Count; i++)
                if (Convert.ToInt32(owners.Rows[i]["EntityId"]) == rptInfo.Owner.Id) cboOwner.SelectedIndex = i;
            // Raises SelectedIndexChanged, which is what first binds the users' rights table to
            // dgvRights.
            cboEntityType.SelectedIndex = 0;
        }

        private void cboEntityType_SelectedIndexChanged(object sender, EventArgs e)
        {
            dgvRights.DataSource = dsReportRights.Tables[cboEntityType.SelectedIndex];
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Commits a cell still being edited into its bound table, so the saves below see
                // it.
                dgvRights.EndEdit();
                dgvMessenger.EndEdit();
                app.UpdateReportProperties(rptInfo, Convert.ToInt32(cboOwner.SelectedValue), Convert.ToInt32(cboCategory.SelectedValue));
                app.SaveReportRights(dsReportRights.Tables[0], dsReportRights.Tables[1], rptInfo.Id);
                if (app.IsMessengerIntegrated)
                    app.SaveMessengerSetting(rptInfo, chkAllowInMessenger.Checked, messengerMapping);
                // btnOk has no DialogResult of its own, so the dialog closes only when all the
                // saves above have run without throwing.
                DialogResult = DialogResult.OK;
            }
            catch (ValidationException ex)
            {
                MessageBox.Show(ex.Message, System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to save report properties.\r\nDetail: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
