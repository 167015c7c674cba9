using System;
using System.Data;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI.Forms
{
    /// <summary>
    /// Dialog that renames the given report column. On OK the column's caption is changed (the
    /// caption rules of Column apply), and so is the name of the column in the report's fetched
    /// data, so that the data still matches the captions.
    /// </summary>
    public class FrmRenameColumn : Form
    {
        private Button btnOk;
        private Button btnCancel;
        private Label label1;
        private TextBox txtCaption;

        MATCH.ReportBuilder.Engine.Column col;

        /// <summary>
        /// The caption the column has when the dialog closes.
        /// </summary>
        public string ColumnCaption
        {
            get { return col.Caption; }
        }

        private void InitializeComponent()
        {
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.label1 = new Label();
            this.txtCaption = new TextBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.Location = new System.Drawing.Point(206, 45);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(58, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(270, 45);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(61, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Column Caption";
            // 
            // txtCaption
            // 
            this.txtCaption.Location = new System.Drawing.Point(134, 12);
            this.txtCaption.Name = "txtCaption";
            this.txtCaption.Size = new System.Drawing.Size(197, 20);
            this.txtCaption.TabIndex = 0;
            // 
            // FrmRenameColumn
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(343, 80);
            this.Controls.Add(this.txtCaption);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmRenameColumn";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Change Column Caption";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FrmRenameColumn(MATCH.ReportBuilder.Engine.Column Column)
        {
            InitializeComponent();
            col = Column;
            txtCaption.Text = col.Caption;
        }

        /// <summary>
        /// The dialog closes with OK only once the caption is accepted; a refused caption is told
        /// and the dialog stays open.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            string oldCaption = col.Caption;
            // A change of letter case only is not a rename.
            if (string.Compare(oldCaption, txtCaption.Text, true) != 0)
            {
                try
                {
                    col.Caption = txtCaption.Text;
                }
                catch (ValidationException ex)
                {
                    MessageBox.Show(ex.Message, "Change Column Caption", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    txtCaption.Focus();
                    return;
                }

                Report rpt = col.Parent.Parent as Report;
                DataTable dt = rpt != null && rpt.datasource != null ? rpt.datasource.Table : null;
                if (dt != null && dt.Columns.Contains(oldCaption))
                    dt.Columns[oldCaption].ColumnName = col.Caption;
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
