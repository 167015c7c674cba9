/*
 * Edits one Column object in place: the constructor shows its rounding type and digits, and only
 * the OK handler writes them back, so Cancel leaves the column unchanged. The roundingTypes array
 * maps combo box positions to RoundingTypes values both ways.
 */
using System;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI.Forms
{
    /// <summary>
    /// Dialog that sets how the given numeric column is rounded in the report's SQL: rounded or
    /// truncated to a number of digits between Column.MinRounding and Column.MaxRounding, or left
    /// as it is. The digits are kept as they were when None is chosen.
    /// </summary>
    public class FrmRoundOff : Form
    {
        private Button btnOk;
        private Button btnCancel;
        private Label label1;
        private Label label2;
        private ComboBox cboRoundingType;
        private NumericUpDown numDigits;

        MATCH.ReportBuilder.Engine.Column col;
        /// <summary>
        /// The order must match the "Round|Truncate|None" items added in the constructor.
        /// </summary>
        RoundingTypes[] roundingTypes = { RoundingTypes.Round, RoundingTypes.Truncate, RoundingTypes.None };

        private void InitializeComponent()
        {
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.cboRoundingType = new ComboBox();
            this.numDigits = new NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numDigits)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(126, 72);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(58, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(190, 72);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(61, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Type";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(21, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Digits";
            // 
            // cboRoundingType
            // 
            this.cboRoundingType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboRoundingType.Location = new System.Drawing.Point(100, 12);
            this.cboRoundingType.Name = "cboRoundingType";
            this.cboRoundingType.Size = new System.Drawing.Size(151, 21);
            this.cboRoundingType.TabIndex = 0;
            // 
            // numDigits
            // 
            this.numDigits.Location = new System.Drawing.Point(100, 40);
            this.numDigits.Name = "numDigits";
            this.numDigits.Size = new System.Drawing.Size(60, 20);
            this.numDigits.TabIndex = 1;
            // 
            // FrmRoundOff
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(263, 107);
            this.Controls.Add(this.numDigits);
            this.Controls.Add(this.cboRoundingType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmRoundOff";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Round Off";
            ((System.ComponentModel.ISupportInitialize)(this.numDigits)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FrmRoundOff(MATCH.ReportBuilder.Engine.Column Column)
        {
            InitializeComponent();
            col = Column;

            cboRoundingType.Items.AddRange("Round|Truncate|None".Split('|'));
            // Index of the column's current type in roundingTypes, which is also its position in
            // the combo box.
            cboRoundingType.SelectedIndex = Array.IndexOf<RoundingTypes>(roundingTypes, col.RoundingType);

            // The limits are set before Value because NumericUpDown throws on a Value outside
            // them; the clamp keeps a stored count in range, so with limits 0 and 4 a stored 6
            // shows as 4.
            numDigits.Minimum = MATCH.ReportBuilder.Engine.Column.MinRounding;
            numDigits.Maximum = MATCH.ReportBuilder.Engine.Column.MaxRounding;
            numDigits.Value = Math.Max(numDigits.Minimum, Math.Min(numDigits.Maximum, col.RoundingOrTruncateUpto));
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            col.RoundingType = roundingTypes[cboRoundingType.SelectedIndex];
            if (col.RoundingType != RoundingTypes.None)
                col.RoundingOrTruncateUpto = (int)numDigits.Value;
        }
    }
}
