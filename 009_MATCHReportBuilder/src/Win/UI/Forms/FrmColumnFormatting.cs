/*
 * Modal dialog that edits the width, alignment, grouping interval and format of one report Column.
 * The constructor loads the column's current values into the controls and offers only the grouping
 * intervals and format patterns that suit the column's data type. Only the OK handler writes
 * anything back, directly onto the same Column instance the caller passed in, so closing with
 * Cancel leaves the column unchanged. A width that does not parse keeps the dialog open and writes
 * nothing.
 */
using System;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;
using System.Collections.Generic;

namespace MATCH.ReportBuilder.Win.UI.Forms
{
    public class FrmColumnFormatting : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button btnOk;
        private Button btnCancel;
        private Label label1;
        private TextBox txtCaption;
        private TextBox txtWidth;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label9;
        private ComboBox cboAlignment;
        private ComboBox cboGroupingInterval;
        private ComboBox cboFormat;

        MATCH.ReportBuilder.Engine.Column col;
        /// <summary>
        /// The order must match the captions added to cboAlignment (General, Left, Center, Right),
        /// because the combo index maps in both directions: Center sits at index 2 in both.
        /// </summary>
        MATCH.ReportBuilder.Engine.StringAlignment[] aligns = { Engine.StringAlignment.General, Engine.StringAlignment.Near, Engine.StringAlignment.Center, Engine.StringAlignment.Far };

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK is the AcceptButton and Cancel the CancelButton, so Enter runs the width check in
        /// btnOk_Click and Escape closes with Cancel. The caption box is read-only.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.label1 = new Label();
            this.txtCaption = new TextBox();
            this.txtWidth = new TextBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label9 = new Label();
            this.cboAlignment = new ComboBox();
            this.cboGroupingInterval = new ComboBox();
            this.cboFormat = new ComboBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(206, 147);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(58, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(270, 147);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(61, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Column Caption";
            // 
            // txtCaption
            // 
            this.txtCaption.Location = new System.Drawing.Point(134, 12);
            this.txtCaption.Name = "txtCaption";
            this.txtCaption.ReadOnly = true;
            this.txtCaption.Size = new System.Drawing.Size(187, 20);
            this.txtCaption.TabIndex = 3;
            // 
            // txtWidth
            // 
            this.txtWidth.Location = new System.Drawing.Point(134, 65);
            this.txtWidth.Name = "txtWidth";
            this.txtWidth.Size = new System.Drawing.Size(136, 20);
            this.txtWidth.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(21, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Width";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(21, 94);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Grouping Interval";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(21, 121);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(39, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Format";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(21, 41);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(53, 13);
            this.label9.TabIndex = 10;
            this.label9.Text = "Alignment";
            // 
            // cboAlignment
            // 
            this.cboAlignment.FormattingEnabled = true;
            this.cboAlignment.Location = new System.Drawing.Point(134, 38);
            this.cboAlignment.Name = "cboAlignment";
            this.cboAlignment.Size = new System.Drawing.Size(136, 21);
            this.cboAlignment.TabIndex = 11;
            // 
            // cboGroupingInterval
            // 
            this.cboGroupingInterval.FormattingEnabled = true;
            this.cboGroupingInterval.Location = new System.Drawing.Point(134, 91);
            this.cboGroupingInterval.Name = "cboGroupingInterval";
            this.cboGroupingInterval.Size = new System.Drawing.Size(136, 21);
            this.cboGroupingInterval.TabIndex = 12;
            // 
            // cboFormat
            // 
            this.cboFormat.FormattingEnabled = true;
            this.cboFormat.Location = new System.Drawing.Point(134, 118);
            this.cboFormat.Name = "cboFormat";
            this.cboFormat.Size = new System.Drawing.Size(187, 21);
            this.cboFormat.TabIndex = 15;
            // 
            // FrmColumnFormatting
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(343, 182);
            this.Controls.Add(this.cboFormat);
            this.Controls.Add(this.cboGroupingInterval);
            this.Controls.Add(this.cboAlignment);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtWidth);
            this.Controls.Add(this.txtCaption);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmColumnFormatting";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Format Column";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FrmColumnFormatting(MATCH.ReportBuilder.Engine.Column Column)
        {
            InitializeComponent();
            col = Column;

            txtCaption.Text = col.Caption;
            txtWidth.Text = col.Width.ToString();
            cboAlignment.Items.AddRange("General|Left|Center|Right".Split('|'));

            // If the column's alignment is not in aligns, IndexOf returns -1 and nothing is
            // selected. btnOk_Click then leaves Alignment as it was.
            cboAlignment.SelectedIndex = Array.IndexOf<MATCH.ReportBuilder.Engine.StringAlignment>(aligns,col.Alignment);
            
            cboGroupingInterval.Enabled = true;
            cboGroupingInterval.Items.Clear();

            // None is always the first item, so a column of any data type can be left ungrouped.
            cboGroupingInterval.Items.Add(GroupingIntervals.None);

            if (col.DataType == Engine.ColumnDataTypes.String)
            {
                cboGroupingInterval.Items.Add(GroupingIntervals.Alphabetical);
            }
            else if (col.DataType == Engine.ColumnDataTypes.RangeDate || col.DataType == Engine.ColumnDataTypes.SingleDate)
            {
                cboGroupingInterval.Items.Add(GroupingIntervals.Month);
                cboGroupingInterval.Items.Add(GroupingIntervals.Year);
            }
            else
            {
                // Every other data type, such as Numeric or Integer, is offered only None, and the
                // list is disabled.
                cboGroupingInterval.Enabled = false;
                cboGroupingInterval.SelectedIndex = 0;
            }

            // The items are boxed GroupingIntervals values, so the column's current interval is
            // matched by value among the items offered.
            cboGroupingInterval.SelectedItem = col.GroupingInterval;

            // String columns get no format choices. For the other types, DisplayMember shows the
            // Key label while ValueMember names the pattern that gets stored on the column.
            cboFormat.Enabled = (col.DataType != Engine.ColumnDataTypes.String);

            if (cboFormat.Enabled)
            {
                cboFormat.Items.Clear();
                cboFormat.DisplayMember = "Key";
                cboFormat.ValueMember = "Value";

                if (col.DataType == Engine.ColumnDataTypes.Numeric)
                {
                    cboFormat.Items.Add(new KeyValuePair<string, string>("General", "####################0.00"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("Currency Formatted", "###,###,###,###,###,###,##0.00"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("Custom", ""));
                }
                else if (col.DataType == Engine.ColumnDataTypes.Integer)
                {
                    cboFormat.Items.Add(new KeyValuePair<string, string>("General", "####################0"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("Currency Formatted", "###,###,###,###,###,###,##0"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("Custom", ""));
                }
                else if (col.DataType == Engine.ColumnDataTypes.RangeDate || col.DataType == Engine.ColumnDataTypes.SingleDate)
                {
                    // Each label is a sample rendering of one fixed date. Default and the first
                    // sample share the same pattern.
                    cboFormat.Items.Add(new KeyValuePair<string, string>("Default", "dd/MM/yyyy"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("24-03-1985", "dd/MM/yyyy"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("1985-03-24", "yyyy-MM-dd"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("1985-24-03", "yyyy-dd-MM"));

                    cboFormat.Items.Add(new KeyValuePair<string, string>("24-03-85", "dd/MM/yy"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("85-03-24", "yy-MM-dd"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("85-24-03", "yy-dd-MM"));

                    cboFormat.Items.Add(new KeyValuePair<string, string>("24-03", "dd-MM"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("03-24", "MM-dd"));

                    cboFormat.Items.Add(new KeyValuePair<string, string>("24-March-1985", "dd-MMMM-yyyy"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("24-Mar-1985", "dd-MMM-yyyy"));

                    cboFormat.Items.Add(new KeyValuePair<string, string>("Sunday, 24-Mar-1985", "dddd, dd-MMM-yyyy"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("Sun, 24-Mar-1985", "ddd, dd-MMM-yyyy"));
                    cboFormat.Items.Add(new KeyValuePair<string, string>("Custom", ""));
                }
            }

            // The stored format string goes into the editable text, so a pattern that is not in
            // the list still shows and can be kept or edited.
            cboFormat.Text = col.Format;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            int w = col.Width;

            if (!int.TryParse(txtWidth.Text,out w))
            {
                MessageBox.Show("Invalid Width specified.", "Column Formatting", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtWidth.Focus();
                // Setting DialogResult to None cancels the close that the button's OK result would
                // otherwise cause. The user can then correct input such as "12px" while nothing on
                // the column has changed yet.
                this.DialogResult = DialogResult.None;
                return;
            }
            col.Width = w;

            if (cboAlignment.SelectedIndex >= 0)
            {
                col.Alignment = aligns[cboAlignment.SelectedIndex];
            }

            if (cboGroupingInterval.SelectedItem != null)
            {
                col.GroupingInterval = (GroupingIntervals)cboGroupingInterval.SelectedItem;
            }

            // With no list item selected, the typed text becomes the format. Otherwise the item's
            // Value pattern is stored; for example, Currency Formatted on a Numeric column stores
            // ###,###,###,###,###,###,##0.00.
            if (cboFormat.SelectedIndex == -1)
            {
                col.Format = cboFormat.Text;
            }
            else
            {
                col.Format =((KeyValuePair<string,string>)cboFormat.SelectedItem).Value;
            }
        }
    }
}
