/*
 * Lets the user repair report columns flagged with errors by choosing a base-view column, removing
 * them, or rebinding a custom column's child columns. Load fills the error grid and opens an
 * editor on its first row. Double-clicking a cell lays a hidden combo box over the "New Column"
 * cell and stores the row in the combo's Tag. The combo's Leave handler writes the choice back
 * into the row and, for columns, into the ErrorColumn entries. OK applies every row to the report
 * and keeps the dialog open if a row has no choice or a change throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI.Forms {
    public partial class FrmColumnRebind : Form {

        #region Constructors

        /// <summary>
        /// The report is edited in place. It is stored after InitializeComponent, but before the
        /// Load handler reads it.
        /// </summary>
        public FrmColumnRebind(Report Report) {
            InitializeComponent();
            rpt = Report;
        }

        #endregion Constructors

        #region Methods

        private void FrmColumnRebind_Load(object sender, EventArgs e) {
            bindAllColumns();
            // Only columns with HasError get a row. Cell 0 holds the Column object itself, so
            // later handlers can cast it back.
            for (int i = 0; i < rpt.Columns.Count; i++) {
                if (!rpt.Columns[i].HasError) continue;
                int idx = dgvErrorCols.Rows.Add();
                DataGridViewRow row = dgvErrorCols.Rows[idx];
                row.Cells[0].Value = rpt.Columns[i];
                //If the base caption is found, then bind to new column
                int bidx = cboAllColumns.FindStringExact(rpt.Columns[i].BaseColumnCaption);
                // The check is ">= 1" rather than ">= 0" because index 0 is the "<Remove>" entry.
                // A match there must not count as an automatic binding.
                if (bidx >= 1) row.Cells[1].Value = cboAllColumns.Items[bidx];
                else row.Cells[1].Value = null;
            }
            // Runs the selection handler by hand so the child grid's visibility fits the first
            // row. The double-click then opens its editor at once.
            if (dgvErrorCols.Rows.Count > 0) {
                dgvErrorCols_SelectionChanged(dgvErrorCols, EventArgs.Empty);
                //Auto click the first item for binding
                DataGridViewCellEventArgs ev = new DataGridViewCellEventArgs(this.txtNewColum.Index, 0);
                dgvErrorCols_CellDoubleClick(dgvErrorCols, ev);
            }
        }

        private void bindAllColumns() {
            //If traditional column is chosen then add <Remove> item
            bindAllColumns(cboAllColumns, ColumnDataTypes.Unknown);
        }

        /// <summary>
        /// Unknown means any type is accepted, and it also adds "&lt;Remove&gt;" as item 0. Char
        /// and Integer are treated as interchangeable, and so are Float and Currency. Custom and
        /// filler columns are never offered.
        /// </summary>
        private void bindAllColumns(ComboBox cbo, ColumnDataTypes datatype) {
            cbo.Items.Clear();
            if (datatype == ColumnDataTypes.Unknown) cbo.Items.Add("<Remove>");
            foreach (string s in rpt.BaseViews) {
                foreach (Column col in rpt.Application.BaseViews[s].Columns) {
                    if (col.IsCustomColumn || col.IsFillerColumn) continue;
                    // Compatible datatypes
                    bool compatible = datatype == ColumnDataTypes.Unknown
                        || datatype == col.DataType
                        || (col.DataType == ColumnDataTypes.Char && datatype == ColumnDataTypes.Integer)
                        || (col.DataType == ColumnDataTypes.Integer && datatype == ColumnDataTypes.Char)
                        || (col.DataType == ColumnDataTypes.Float && datatype == ColumnDataTypes.Currency)
                        || (col.DataType == ColumnDataTypes.Currency && datatype == ColumnDataTypes.Float);
                    if (!compatible) continue;
                    //Skip if same caption column from base view is already added
                    if (cbo.FindStringExact(col.Caption) >= 0) continue;
                    cbo.Items.Add(col);
                }
            }
        }

        //Bind the actual custom columns that actually caused failure
        //Their respective error columns will be listed
        private void bindCustomColErrorGrid(Column col) {
            // Rebuilt each time a custom column is selected, so its rows always belong to the
            // current column.
            dgvCustomErrorCols.Rows.Clear();
            foreach (Column.ErrorColumn er in col.ErrorColNames) {
                int idx = dgvCustomErrorCols.Rows.Add();
                DataGridViewRow row = dgvCustomErrorCols.Rows[idx];
                // Only the text after the last underscore is shown, so "X_Amount" displays as
                // "Amount". Names without an underscore leave an empty row with no Tag.
                int bidx = er.errorColName.LastIndexOf('_');
                if (bidx >= 0) {
                    row.Tag = er;
                    row.Cells["txtCustomErrorColumn"].Value = er.errorColName.Substring(bidx + 1);
                    // The row Tag holds the ErrorColumn and this cell's Tag holds the owning
                    // Column. The Leave handler and double-click handler read both back.
                    row.Cells["txtCustomErrorColumn"].Tag = col;
                    if (er.newColumn != null) row.Cells["txtCustomNewColum"].Value = er.newColumn.Caption;
                }
            }
        }

        /// <summary>
        /// Two passes: every row must first have a value, and only then are changes applied. A
        /// single empty row leaves the report untouched.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            foreach (DataGridViewRow row in dgvErrorCols.Rows) {
                if (row.Cells[1].Value == null) {
                    MessageBox.Show("Select a column or remove it", this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DataGridViewCellEventArgs ev = new DataGridViewCellEventArgs(this.txtNewColum.Index, row.Index);
                    dgvErrorCols_CellDoubleClick(dgvErrorCols, ev);
                    // btnOk has DialogResult OK; resetting it to None keeps the dialog open so the
                    // user can finish that row.
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }
            foreach (DataGridViewRow row in dgvErrorCols.Rows) {
                try {
                    Column col = (Column)row.Cells["txtErrorColumn"].Value;
                    // A string cell is one of the markers "<Remove>" or "<Bind Child Columns>". A
                    // Column cell means a replacement was chosen, which RebindColumn then applies.
                    if (row.Cells["txtNewColum"].Value is string) {
                        if (row.Cells["txtNewColum"].Value.ToString() == "<Remove>")
                            rpt.Columns.Remove(col);
                        else if (row.Cells["txtNewColum"].Value.ToString() == "<Bind Child Columns>")
                            col.RebindColumn();
                    } else if (row.Cells["txtNewColum"].Value is Column) col.RebindColumn();
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // A failed row reports its error and keeps the dialog open, but the loop still
                    // goes on to the rows after it.
                    DialogResult = DialogResult.None;
                }
            }
        }

        private void dgvErrorCols_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            // A row index of -1 is the header, so it is ignored.
            if (e.RowIndex >= 0) {
                DataGridView dgv = (DataGridView)sender;
                string col1 = "txtNewColum";
                if (dgv == dgvCustomErrorCols) col1 = "txtCustomNewColum";
                DataGridViewCell cell = dgv.Rows[e.RowIndex].Cells[col1];
                Rectangle rc = dgv.GetRowDisplayRectangle(e.RowIndex, true);
                // Determine whether it is custom column. Index 0 is not visible for error column grid so we need
                //special case
                Column c = null;
                // The main grid carries the Column in its first cell's Value. The child grid
                // carries it in that cell's Tag instead.
                if (dgv == dgvErrorCols) c = (Column)dgv.Rows[e.RowIndex].Cells[0].Value;
                else c = (Column)dgv.Rows[e.RowIndex].Cells[0].Tag;
                // All three combos share one spot, so all are hidden before one of them is shown.
                cboCustomCol.Visible = false;
                cboAllColumns.Visible = false;
                cboChildCustomCol.Visible = false;
                ComboBox cbo = null;
                if (dgv == dgvCustomErrorCols) {
                    cbo = cboChildCustomCol;
                    Column.ErrorColumn er = ((Column.ErrorColumn)dgv.Rows[e.RowIndex].Tag);
                    ColumnDataTypes type = ColumnDataTypes.Unknown;
                    // Check the first character for type
                    if (er.errorColName.Length > 0) type = (ColumnDataTypes)er.errorColName[0];
                    bindAllColumns(cbo, type);
                } else {
                    if (c.IsCustomColumn && dgv == dgvErrorCols) cbo = cboCustomCol;
                    else if (!c.IsCustomColumn && dgv == dgvErrorCols) cbo = cboAllColumns;
                }
                // Moves the combo over the "New Column" cell: panel offset plus grid offset plus
                // the row's top within the grid. The left edge adds the row header width when
                // shown plus the first column's width.
                cbo.Top = panel1.Top + dgv.Top + rc.Top + dgv.RowTemplate.DividerHeight;
                cbo.Left = panel1.Left + dgv.Left 
                    + (dgv.RowHeadersVisible ? dgv.RowHeadersWidth : 0) + txtErrorColumn.Width;
                cbo.Width = txtNewColum.Width;
                cbo.Height = dgv.RowTemplate.Height;
                cbo.Visible = true;
                cbo.BringToFront();
                cbo.Focus();
                // The Leave handlers find the row to update through this Tag.
                cbo.Tag = dgv.Rows[e.RowIndex];
                if (dgv.Rows[e.RowIndex].Cells[col1].Value != null) cbo.Text = dgv.Rows[e.RowIndex].Cells[col1].Value.ToString();
            }
        }

        /// <summary>
        /// Serves both cboAllColumns and cboChildCustomCol, and tells them apart by the grid that
        /// owns the stored row.
        /// </summary>
        private void cboAllColumns_Leave(object sender, EventArgs e) {
            ComboBox cbo = (ComboBox)sender;
            cbo.Visible = false;
            DataGridViewRow row = (DataGridViewRow)cbo.Tag;
            if (row.DataGridView == dgvCustomErrorCols) {
                Column c = (Column)row.Cells["txtCustomErrorColumn"].Tag;
                if (c != null) {
                    Column.ErrorColumn er = (Column.ErrorColumn)row.Tag;
                    if (er != null) er.newColumn = (Column)cbo.SelectedItem;
                    row.Cells["txtCustomNewColum"].Value = cbo.SelectedItem;
                }
            } else {
                Column c = (Column)row.Cells["txtErrorColumn"].Value;
                if (c != null) {
                    // Only a real Column is stored into the first ErrorColumn. A "<Remove>" choice
                    // stays only in the cell, where the OK handler reads it.
                    if (cbo.SelectedItem is Column)
                        c.ErrorColNames[0].newColumn = (Column)cbo.SelectedItem;
                    row.Cells["txtNewColum"].Value = cbo.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Stores the marker string chosen for a custom column. The OK handler and selection
        /// handler compare it as text.
        /// </summary>
        private void cboCustomCol_Leave(object sender, EventArgs e) {
            cboCustomCol.Visible = false;
            DataGridViewRow row = (DataGridViewRow)cboCustomCol.Tag;
            row.Cells["txtNewColum"].Value = cboCustomCol.SelectedItem;
        }

        private void dgvErrorCols_Scroll(object sender, ScrollEventArgs e) {
            // After a vertical scroll the overlay no longer lines up with its row, so the choice
            // is committed and the combo hidden.
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll
                && cboAllColumns.Visible) cboAllColumns_Leave(cboAllColumns, EventArgs.Empty);
        }

        private void dgvErrorCols_SelectionChanged(object sender, EventArgs e) {
            if (dgvErrorCols.SelectedRows.Count > 0 && dgvErrorCols.SelectedRows[0].Index >= 0) {
                Column c = (Column)dgvErrorCols.SelectedRows[0].Cells[0].Value;
                if (c == null) return;
                // The child grid is rebuilt for every custom column. It is shown only when the
                // row's choice is "<Bind Child Columns>".
                if (c.IsCustomColumn) {
                    bindCustomColErrorGrid(c);
                    if (dgvErrorCols.SelectedRows[0].Cells["txtNewColum"].Value is string
                        && dgvErrorCols.SelectedRows[0].Cells["txtNewColum"].Value.ToString() == "<Bind Child Columns>") {
                        label4.Visible = true;
                        dgvCustomErrorCols.Visible = true;
                    } else {
                        label4.Visible = false;
                        dgvCustomErrorCols.Visible = false;
                    }
                } else {
                    label4.Visible = false;
                    dgvCustomErrorCols.Visible = false;
                }
            }
        }

        private void cboCustomCol_SelectedIndexChanged(object sender, EventArgs e) {
            // Item 0 is "<Bind Child Columns>", so choosing it shows the child grid at once,
            // before the combo loses focus.
            label4.Visible = cboCustomCol.SelectedIndex == 0;
            dgvCustomErrorCols.Visible = label4.Visible;
        }

        #endregion Methods
        private Report rpt;
    }
}
