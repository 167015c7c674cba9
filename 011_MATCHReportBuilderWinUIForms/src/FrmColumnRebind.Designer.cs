namespace MATCH.ReportBuilder.Win.UI.Forms {
    partial class FrmColumnRebind {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.dgvErrorCols = new System.Windows.Forms.DataGridView();
            this.txtErrorColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.txtNewColum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cboAllColumns = new System.Windows.Forms.ComboBox();
            this.dgvCustomErrorCols = new System.Windows.Forms.DataGridView();
            this.txtCustomErrorColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.txtCustomNewColum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.cboCustomCol = new System.Windows.Forms.ComboBox();
            this.cboChildCustomCol = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvErrorCols)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCustomErrorCols)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(339, 44);
            this.label1.TabIndex = 1;
            this.label1.Text = "Following column(s) were not found in the  base view. Remove them or select an al" +
    "ternate column.  \r\nDouble click on a column and select appropriate column.\r\n";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(236, 367);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(57, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "&Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(299, 367);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(52, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // dgvErrorCols
            // 
            this.dgvErrorCols.AllowUserToAddRows = false;
            this.dgvErrorCols.AllowUserToDeleteRows = false;
            this.dgvErrorCols.AllowUserToResizeColumns = false;
            this.dgvErrorCols.AllowUserToResizeRows = false;
            this.dgvErrorCols.ColumnHeadersHeight = 20;
            this.dgvErrorCols.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvErrorCols.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.txtErrorColumn,
            this.txtNewColum});
            this.dgvErrorCols.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvErrorCols.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgvErrorCols.Location = new System.Drawing.Point(0, 0);
            this.dgvErrorCols.MultiSelect = false;
            this.dgvErrorCols.Name = "dgvErrorCols";
            this.dgvErrorCols.RowHeadersVisible = false;
            this.dgvErrorCols.RowHeadersWidth = 10;
            this.dgvErrorCols.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvErrorCols.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvErrorCols.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvErrorCols.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvErrorCols.ShowCellErrors = false;
            this.dgvErrorCols.ShowCellToolTips = false;
            this.dgvErrorCols.ShowEditingIcon = false;
            this.dgvErrorCols.ShowRowErrors = false;
            this.dgvErrorCols.Size = new System.Drawing.Size(339, 158);
            this.dgvErrorCols.TabIndex = 16;
            this.dgvErrorCols.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dgvErrorCols_Scroll);
            this.dgvErrorCols.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvErrorCols_CellDoubleClick);
            this.dgvErrorCols.SelectionChanged += new System.EventHandler(this.dgvErrorCols_SelectionChanged);
            // 
            // txtErrorColumn
            // 
            this.txtErrorColumn.HeaderText = "Column Caption";
            this.txtErrorColumn.Name = "txtErrorColumn";
            this.txtErrorColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.txtErrorColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.txtErrorColumn.Width = 155;
            // 
            // txtNewColum
            // 
            this.txtNewColum.HeaderText = "New Column";
            this.txtNewColum.Name = "txtNewColum";
            this.txtNewColum.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.txtNewColum.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.txtNewColum.Width = 160;
            // 
            // cboAllColumns
            // 
            this.cboAllColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAllColumns.FormattingEnabled = true;
            this.cboAllColumns.Location = new System.Drawing.Point(12, 369);
            this.cboAllColumns.Name = "cboAllColumns";
            this.cboAllColumns.Size = new System.Drawing.Size(127, 21);
            this.cboAllColumns.TabIndex = 17;
            this.cboAllColumns.Visible = false;
            this.cboAllColumns.Leave += new System.EventHandler(this.cboAllColumns_Leave);
            // 
            // dgvCustomErrorCols
            // 
            this.dgvCustomErrorCols.AllowUserToAddRows = false;
            this.dgvCustomErrorCols.AllowUserToDeleteRows = false;
            this.dgvCustomErrorCols.AllowUserToResizeColumns = false;
            this.dgvCustomErrorCols.AllowUserToResizeRows = false;
            this.dgvCustomErrorCols.ColumnHeadersHeight = 20;
            this.dgvCustomErrorCols.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvCustomErrorCols.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.txtCustomErrorColumn,
            this.txtCustomNewColum});
            this.dgvCustomErrorCols.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.dgvCustomErrorCols.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgvCustomErrorCols.Location = new System.Drawing.Point(0, 178);
            this.dgvCustomErrorCols.MultiSelect = false;
            this.dgvCustomErrorCols.Name = "dgvCustomErrorCols";
            this.dgvCustomErrorCols.RowHeadersVisible = false;
            this.dgvCustomErrorCols.RowHeadersWidth = 10;
            this.dgvCustomErrorCols.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvCustomErrorCols.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvCustomErrorCols.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvCustomErrorCols.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvCustomErrorCols.ShowCellErrors = false;
            this.dgvCustomErrorCols.ShowCellToolTips = false;
            this.dgvCustomErrorCols.ShowEditingIcon = false;
            this.dgvCustomErrorCols.ShowRowErrors = false;
            this.dgvCustomErrorCols.Size = new System.Drawing.Size(339, 116);
            this.dgvCustomErrorCols.TabIndex = 18;
            this.dgvCustomErrorCols.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvErrorCols_CellDoubleClick);
            // 
            // txtCustomErrorColumn
            // 
            this.txtCustomErrorColumn.HeaderText = "Column Caption";
            this.txtCustomErrorColumn.Name = "txtCustomErrorColumn";
            this.txtCustomErrorColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.txtCustomErrorColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.txtCustomErrorColumn.Width = 155;
            // 
            // txtCustomNewColum
            // 
            this.txtCustomNewColum.HeaderText = "New Column";
            this.txtCustomNewColum.Name = "txtCustomNewColum";
            this.txtCustomNewColum.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.txtCustomNewColum.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.txtCustomNewColum.Width = 160;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.dgvErrorCols);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.dgvCustomErrorCols);
            this.panel1.Location = new System.Drawing.Point(12, 56);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(339, 294);
            this.panel1.TabIndex = 19;
            // 
            // label4
            // 
            this.label4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label4.Location = new System.Drawing.Point(0, 158);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(339, 20);
            this.label4.TabIndex = 19;
            this.label4.Text = "Custom Column Child";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboCustomCol
            // 
            this.cboCustomCol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCustomCol.FormattingEnabled = true;
            this.cboCustomCol.Items.AddRange(new object[] {
            "<Bind Child Columns>",
            "<Remove>"});
            this.cboCustomCol.Location = new System.Drawing.Point(13, 369);
            this.cboCustomCol.Name = "cboCustomCol";
            this.cboCustomCol.Size = new System.Drawing.Size(127, 21);
            this.cboCustomCol.TabIndex = 20;
            this.cboCustomCol.Visible = false;
            this.cboCustomCol.SelectedIndexChanged += new System.EventHandler(this.cboCustomCol_SelectedIndexChanged);
            this.cboCustomCol.Leave += new System.EventHandler(this.cboCustomCol_Leave);
            // 
            // cboChildCustomCol
            // 
            this.cboChildCustomCol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboChildCustomCol.FormattingEnabled = true;
            this.cboChildCustomCol.Location = new System.Drawing.Point(13, 369);
            this.cboChildCustomCol.Name = "cboChildCustomCol";
            this.cboChildCustomCol.Size = new System.Drawing.Size(127, 21);
            this.cboChildCustomCol.TabIndex = 22;
            this.cboChildCustomCol.Visible = false;
            this.cboChildCustomCol.Leave += new System.EventHandler(this.cboAllColumns_Leave);
            // 
            // FrmColumnRebind
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(363, 402);
            this.Controls.Add(this.cboChildCustomCol);
            this.Controls.Add(this.cboCustomCol);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.cboAllColumns);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmColumnRebind";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Column binding";
            this.Load += new System.EventHandler(this.FrmColumnRebind_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvErrorCols)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCustomErrorCols)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion Windows Form Designer generated code

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.DataGridView dgvErrorCols;
        private System.Windows.Forms.DataGridViewTextBoxColumn txtErrorColumn;
        private System.Windows.Forms.ComboBox cboAllColumns;
        private System.Windows.Forms.DataGridViewTextBoxColumn txtNewColum;
        private System.Windows.Forms.DataGridView dgvCustomErrorCols;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DataGridViewTextBoxColumn txtCustomErrorColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn txtCustomNewColum;
        private System.Windows.Forms.ComboBox cboCustomCol;
        private System.Windows.Forms.ComboBox cboChildCustomCol;
    }
}
