/*
 * Lets the user pick an exchange and set two folder paths for it, one for auto and one for manual
 * export of pending trades, then stores them through the sp_ExchangeMaster procedure. On load, the
 * exchange rows are fetched into dt and bound to the combo box. Each selection change copies that
 * row's two paths into the read-only text boxes, which only the browse buttons can change. Save
 * sends the selected exchange number, both paths and UserNo, then reloads dt.
 */
using System;
using System.Data;
using System.Windows.Forms;
using NewProtector;

namespace ProtectorBase.GenericForms
{
    ///	<summary>
    ///	Summary description for FrmRMSExportPath.
    ///	</summary>
    public class FrmRMSExportPath : System.Windows.Forms.Form
    {
        #region DataMembers

        /// <summary>
        /// Rows from FetchData, shared by Load, Save and the selection handler.
        /// cboExchange_SelectedIndexChanged reads it by the combo's position, so its row order has
        /// to match the list the combo shows.
        /// </summary>
        DataTable dt;
        int   iUserNo;

        #endregion

        #region Properties
        public int UserNo
        {
            get { return this.iUserNo; }
            set { this.iUserNo = value; }
        }
        #endregion

        ///	<summary>
        ///	Required designer variable.
        ///	</summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private Button btnSave;
        private Button btnClose;
        private Label lblcboExchange;
        private ComboBox cboExchange;
        private TextBox txtAutoExportPath;
        private Button btnAutoExportPathBrowse;
        private Label lblAutoExportPath;
        private Label lblManualExportPath;
        private TextBox txtManualExportPath;
        private Button btnManualExportPathBrowse;
        public FrmRMSExportPath()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        private void btnAutoExportPathBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens inside My Computer at the application path. The text box changes
            // only when the user confirms with OK, so Cancel keeps the previous path.
            folderBrowserDialog1.RootFolder=Environment.SpecialFolder.MyComputer;
            folderBrowserDialog1.SelectedPath = GlobalVariables.Connection.ApplicationPath;
            folderBrowserDialog1.Description = "Select the path to auto export the pending trades";
            if (this.folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
            {
                this.txtAutoExportPath.Text = this.folderBrowserDialog1.SelectedPath;
            }
        }

        private void btnManualExportPathBrowse_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.RootFolder = Environment.SpecialFolder.MyComputer;
            folderBrowserDialog1.SelectedPath = GlobalVariables.Connection.ApplicationPath;
            folderBrowserDialog1.Description = "Select the path to manually export the pending trades";
            if (this.folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
            {
                this.txtManualExportPath.Text = this.folderBrowserDialog1.SelectedPath;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Both paths are sent together with the flags "U" and "Y", so a save writes both
            // columns for the selected exchange even when only one was browsed.
            ProtectorConnection connection = GlobalVariables.Connection.Clone(false, true);
            StoredProcedure storedProcedure = new StoredProcedure("sp_ExchangeMaster");
            storedProcedure.AddParameter("@Pn_ExNo",SqlDbType.TinyInt,this.cboExchange.SelectedValue);
            storedProcedure.AddParameter("@Ps_Query",SqlDbType.VarChar,"U");
            storedProcedure.AddParameter("@Ps_RMSExportPath", SqlDbType.VarChar, this.txtAutoExportPath.Text);
            storedProcedure.AddParameter("@Ps_ExportPathUpdate",SqlDbType.VarChar,"Y");
            storedProcedure.AddParameter("@Pn_UserNo", SqlDbType.Int, this.iUserNo);
            storedProcedure.AddParameter("@Ps_RMSExportPathManual", SqlDbType.VarChar, this.txtManualExportPath.Text);
            connection.ExecuteNonQuery(storedProcedure);
            MessageBox.Show(this , "Export Path saved successfully.","RMS Export Details",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
            // dt is replaced with fresh rows so later selection changes read the stored paths. The
            // combo itself stays bound to the earlier table.
            this.dt = FrmRMSExportPath.FetchData();
        }

        private void FrmRMSExportPath_Load(object sender, EventArgs e)
        {
            // Setting DataSource selects the first row and raises SelectedIndexChanged, whose
            // handler reads dt, so dt has to be assigned first.
            this.dt = FetchData();
            this.cboExchange.DataSource = dt;
            this.cboExchange.DisplayMember="s_Name";
            this.cboExchange.ValueMember="n_ExNo";
            
        }

        public static DataTable FetchData()
        {
            // Runs the named inline query on a cloned connection and returns its rows as a table
            // named tb_Exchange. It is static, so it needs no form instance.
            return GlobalVariables.Connection.Clone().GetDataTable("exec sp_GetInlineQueryData 'GetRMSExportPathDetails'", "tb_Exchange");
        }

        private void cboExchange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An empty stored path falls back to the application path minus its last character;
            // for example "C:\Trade\" becomes "C:\Trade". The row is taken from dt at the combo's
            // SelectedIndex.
            this.txtAutoExportPath.Text = dt.Rows[this.cboExchange.SelectedIndex]["s_RMSExportPath"].ToString() != "" ? dt.Rows[this.cboExchange.SelectedIndex]["s_RMSExportPath"].ToString() : GlobalVariables.Connection.ApplicationPath.Substring(0, GlobalVariables.Connection.ApplicationPath.Length - 1);
            this.txtManualExportPath.Text = dt.Rows[this.cboExchange.SelectedIndex]["s_RMSExportPathManual"].ToString() != "" ? dt.Rows[this.cboExchange.SelectedIndex]["s_RMSExportPathManual"].ToString() : GlobalVariables.Connection.ApplicationPath.Substring(0, GlobalVariables.Connection.ApplicationPath.Length - 1);
            
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblcboExchange = new System.Windows.Forms.Label();
            this.cboExchange = new System.Windows.Forms.ComboBox();
            this.txtAutoExportPath = new System.Windows.Forms.TextBox();
            this.btnAutoExportPathBrowse = new System.Windows.Forms.Button();
            this.lblAutoExportPath = new System.Windows.Forms.Label();
            this.lblManualExportPath = new System.Windows.Forms.Label();
            this.txtManualExportPath = new System.Windows.Forms.TextBox();
            this.btnManualExportPathBrowse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(241, 122);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(58, 23);
            this.btnSave.TabIndex = 57;
            this.btnSave.Text = "&Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(305, 122);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(63, 23);
            this.btnClose.TabIndex = 58;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblcboExchange
            // 
            this.lblcboExchange.AutoSize = true;
            this.lblcboExchange.Location = new System.Drawing.Point(17, 22);
            this.lblcboExchange.Name = "lblcboExchange";
            this.lblcboExchange.Size = new System.Drawing.Size(61, 13);
            this.lblcboExchange.TabIndex = 59;
            this.lblcboExchange.Text = "Exchange :";
            // 
            // cboExchange
            // 
            this.cboExchange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboExchange.FormattingEnabled = true;
            this.cboExchange.Location = new System.Drawing.Point(147, 22);
            this.cboExchange.Name = "cboExchange";
            this.cboExchange.Size = new System.Drawing.Size(190, 21);
            this.cboExchange.TabIndex = 60;
            this.cboExchange.SelectedIndexChanged += new System.EventHandler(this.cboExchange_SelectedIndexChanged);
            // 
            // txtAutoExportPath
            // 
            this.txtAutoExportPath.Enabled = false;
            this.txtAutoExportPath.Location = new System.Drawing.Point(147, 56);
            this.txtAutoExportPath.Name = "txtAutoExportPath";
            this.txtAutoExportPath.Size = new System.Drawing.Size(190, 20);
            this.txtAutoExportPath.TabIndex = 62;
            // 
            // btnAutoExportPathBrowse
            // 
            this.btnAutoExportPathBrowse.Location = new System.Drawing.Point(343, 55);
            this.btnAutoExportPathBrowse.Name = "btnAutoExportPathBrowse";
            this.btnAutoExportPathBrowse.Size = new System.Drawing.Size(25, 23);
            this.btnAutoExportPathBrowse.TabIndex = 61;
            this.btnAutoExportPathBrowse.Text = "...";
            this.btnAutoExportPathBrowse.UseVisualStyleBackColor = true;
            this.btnAutoExportPathBrowse.Click += new System.EventHandler(this.btnAutoExportPathBrowse_Click);
            // 
            // lblAutoExportPath
            // 
            this.lblAutoExportPath.AutoSize = true;
            this.lblAutoExportPath.Location = new System.Drawing.Point(17, 59);
            this.lblAutoExportPath.Name = "lblAutoExportPath";
            this.lblAutoExportPath.Size = new System.Drawing.Size(124, 13);
            this.lblAutoExportPath.TabIndex = 63;
            this.lblAutoExportPath.Text = "Auto Trade Export Path ";
            // 
            // lblManualExportPath
            // 
            this.lblManualExportPath.AccessibleDescription = "";
            this.lblManualExportPath.AutoSize = true;
            this.lblManualExportPath.Location = new System.Drawing.Point(17, 93);
            this.lblManualExportPath.Name = "lblManualExportPath";
            this.lblManualExportPath.Size = new System.Drawing.Size(134, 13);
            this.lblManualExportPath.TabIndex = 64;
            this.lblManualExportPath.Text = "Manual Trade Export Path ";
            // 
            // txtManualExportPath
            // 
            this.txtManualExportPath.Enabled = false;
            this.txtManualExportPath.Location = new System.Drawing.Point(147, 90);
            this.txtManualExportPath.Name = "txtManualExportPath";
            this.txtManualExportPath.Size = new System.Drawing.Size(190, 20);
            this.txtManualExportPath.TabIndex = 65;
            // 
            // btnManualExportPathBrowse
            // 
            this.btnManualExportPathBrowse.Location = new System.Drawing.Point(343, 88);
            this.btnManualExportPathBrowse.Name = "btnManualExportPathBrowse";
            this.btnManualExportPathBrowse.Size = new System.Drawing.Size(25, 23);
            this.btnManualExportPathBrowse.TabIndex = 66;
            this.btnManualExportPathBrowse.Text = "...";
            this.btnManualExportPathBrowse.UseVisualStyleBackColor = true;
            this.btnManualExportPathBrowse.Click += new System.EventHandler(this.btnManualExportPathBrowse_Click);
            // 
            // FrmRMSExportPath
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 157);
            this.Controls.Add(this.btnManualExportPathBrowse);
            this.Controls.Add(this.txtManualExportPath);
            this.Controls.Add(this.lblManualExportPath);
            this.Controls.Add(this.txtAutoExportPath);
            this.Controls.Add(this.btnAutoExportPathBrowse);
            this.Controls.Add(this.lblAutoExportPath);
            this.Controls.Add(this.cboExchange);
            this.Controls.Add(this.lblcboExchange);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmRMSExportPath";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RMS Export Detail";
            this.Load += new System.EventHandler(this.FrmRMSExportPath_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
