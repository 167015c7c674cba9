/*
 * Shows the reports returned by the engine Application in a Windows Forms MDI child window,
 * grouped by report category. From here the user can open, save to disk, rename in place, copy,
 * delete, view properties of and refresh reports. The constructor receives the Application and the
 * MDI parent. The parent is cast to IFrmMDIMain so that opens, deletes, renames, copies and
 * refreshes are passed on to the main window's report menu. loadReports rebuilds every item and
 * group, and the copy handler builds one item the same way, so both must keep the same sub-item
 * order. Renaming is split between renameReport_Click and listView1_AfterLabelEdit, which share
 * the oldName and lblEdit fields.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using MATCH.ReportBuilder;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI.Forms
{
    public class FrmManageReports : System.Windows.Forms.Form
    {
        #region designer code
        private System.Windows.Forms.ListView lvReports;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ColumnHeader rptCaption;
        private System.Windows.Forms.ColumnHeader rptOwner;
        private System.Windows.Forms.ColumnHeader rptCreationDate;
        private System.Windows.Forms.ColumnHeader rptSize;
        private System.Windows.Forms.ToolStripButton toolStripButton6;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem saveOnDiskToolStripMenuItem;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ColumnHeader rptAllowForMessanger;
        private ToolStripMenuItem propertiesToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        
        /// <summary>
        /// Caption of the selected item when a rename starts; AfterLabelEdit compares the typed
        /// label against it, ignoring case, to skip renames that change nothing.
        /// </summary>
        private string oldName;
        /// <summary>
        /// Set when a rename starts, so the Return key that ends the label edit clears the flag
        /// instead of opening the report.
        /// </summary>
        private bool lblEdit;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose (disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewGroup listViewGroup1 = new System.Windows.Forms.ListViewGroup("Public Reports", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup listViewGroup2 = new System.Windows.Forms.ListViewGroup("Private Reports", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup listViewGroup3 = new System.Windows.Forms.ListViewGroup("Sample Reports", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup listViewGroup4 = new System.Windows.Forms.ListViewGroup("User Base Views", System.Windows.Forms.HorizontalAlignment.Left);
            this.lvReports = new System.Windows.Forms.ListView();
            this.rptCaption = new System.Windows.Forms.ColumnHeader();
            this.rptOwner = new System.Windows.Forms.ColumnHeader();
            this.rptCreationDate = new System.Windows.Forms.ColumnHeader();
            this.rptSize = new System.Windows.Forms.ColumnHeader();
            this.rptAllowForMessanger = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveOnDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.contextMenuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvReports
            // 
            this.lvReports.AllowColumnReorder = true;
            this.lvReports.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.rptCaption,
            this.rptOwner,
            this.rptCreationDate,
            this.rptSize,
            this.rptAllowForMessanger});
            this.lvReports.ContextMenuStrip = this.contextMenuStrip1;
            this.lvReports.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvReports.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvReports.FullRowSelect = true;
            listViewGroup1.Header = "Public Reports";
            listViewGroup1.Name = "lvgPublicReports";
            listViewGroup2.Header = "Private Reports";
            listViewGroup2.Name = "lvgPrivateReports";
            listViewGroup3.Header = "Sample Reports";
            listViewGroup3.Name = "lvgSampleReports";
            listViewGroup4.Header = "User Base Views";
            listViewGroup4.Name = "lvgUserBaseViews";
            this.lvReports.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            listViewGroup1,
            listViewGroup2,
            listViewGroup3,
            listViewGroup4});
            this.lvReports.Location = new System.Drawing.Point(0, 25);
            this.lvReports.MultiSelect = false;
            this.lvReports.Name = "lvReports";
            this.lvReports.Size = new System.Drawing.Size(1028, 585);
            this.lvReports.TabIndex = 0;
            this.lvReports.UseCompatibleStateImageBehavior = false;
            this.lvReports.View = System.Windows.Forms.View.Tile;
            this.lvReports.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView1_AfterLabelEdit);
            this.lvReports.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.lvReports.DoubleClick += new System.EventHandler(this.openReport_Click);
            this.lvReports.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvReports_ColumnClick);
            this.lvReports.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyUp);
            // 
            // rptCaption
            // 
            this.rptCaption.Text = "Report Caption";
            this.rptCaption.Width = 400;
            // 
            // rptOwner
            // 
            this.rptOwner.Text = "Owner";
            this.rptOwner.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.rptOwner.Width = 100;
            // 
            // rptCreationDate
            // 
            this.rptCreationDate.Text = "Creation Date";
            this.rptCreationDate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.rptCreationDate.Width = 150;
            // 
            // rptSize
            // 
            this.rptSize.Text = "Size";
            this.rptSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.rptSize.Width = 150;
            // 
            // rptAllowForMessanger
            // 
            this.rptAllowForMessanger.Text = "Allow In Messenger";
            this.rptAllowForMessanger.Width = 150;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveOnDiskToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.renameToolStripMenuItem,
            this.toolStripMenuItem1,
            this.deleteToolStripMenuItem,
            this.propertiesToolStripMenuItem,
            this.newToolStripMenuItem,
            this.refreshToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(136, 186);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openReport_Click);
            // 
            // saveOnDiskToolStripMenuItem
            // 
            this.saveOnDiskToolStripMenuItem.Name = "saveOnDiskToolStripMenuItem";
            this.saveOnDiskToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.saveOnDiskToolStripMenuItem.Text = "Save on Disk";
            this.saveOnDiskToolStripMenuItem.Click += new System.EventHandler(this.saveOnDisk_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.copyToolStripMenuItem.Text = "&Create Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Image = global::MATCH.ReportBuilder.Win.Properties.Resources.Edit;
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.renameToolStripMenuItem.Text = "Rename";
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameReport_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(132, 6);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = global::MATCH.ReportBuilder.Win.Properties.Resources.Remove;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteReport_Click);
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.propertiesToolStripMenuItem.Text = "Properties";
            this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.newToolStripMenuItem.Text = "New Report";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newReport_Click);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Image = global::MATCH.ReportBuilder.Win.Properties.Resources.refresh;
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.refreshToolStripMenuItem.Text = "Refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refresh_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton4,
            this.toolStripButton3,
            this.toolStripButton2,
            this.toolStripButton1,
            this.toolStripButton6});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1028, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new System.Drawing.Size(37, 22);
            this.toolStripButton4.Text = "Open";
            this.toolStripButton4.Click += new System.EventHandler(this.openReport_Click);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Image = global::MATCH.ReportBuilder.Win.Properties.Resources.save;
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(89, 22);
            this.toolStripButton3.Text = "Save On disk";
            this.toolStripButton3.Click += new System.EventHandler(this.saveOnDisk_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = global::MATCH.ReportBuilder.Win.Properties.Resources.Edit;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(66, 22);
            this.toolStripButton2.Text = "Rename";
            this.toolStripButton2.ToolTipText = "Rename (F2)";
            this.toolStripButton2.Click += new System.EventHandler(this.renameReport_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = global::MATCH.ReportBuilder.Win.Properties.Resources.Remove;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(58, 22);
            this.toolStripButton1.Text = "Delete";
            this.toolStripButton1.Click += new System.EventHandler(this.deleteReport_Click);
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.Image = global::MATCH.ReportBuilder.Win.Properties.Resources.refresh;
            this.toolStripButton6.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Size = new System.Drawing.Size(65, 22);
            this.toolStripButton6.Text = "Refresh";
            this.toolStripButton6.ToolTipText = "Refresh (F5)";
            this.toolStripButton6.Click += new System.EventHandler(this.refresh_Click);
            // 
            // FrmManageReports
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1028, 610);
            this.Controls.Add(this.lvReports);
            this.Controls.Add(this.toolStrip1);
            this.KeyPreview = true;
            this.Name = "FrmManageReports";
            this.Text = "Reports Manager";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FrmManageReports_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FrmManageReports_KeyUp);
            this.contextMenuStrip1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion


        /// <summary>
        /// Engine object used for every report operation (list, delete, save, rename, copy, load
        /// base views).
        /// </summary>
        private MATCH.ReportBuilder.Engine.Application app;
        /// <summary>
        /// Shared sorter; its subItemIndex is changed on each header click before the list is
        /// re-sorted.
        /// </summary>
        private ReportItemComparer comparer;

        /// <summary>
        /// Takes the engine application and the MDI parent; the parent must implement IFrmMDIMain,
        /// because later handlers cast it without a check.
        /// </summary>
        public FrmManageReports(MATCH.ReportBuilder.Engine.Application app,System.Windows.Forms.Form mdiParent)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // No label edit is in progress at startup.
            lblEdit = false;
            // Setting MdiParent makes this form a child window of the passed main form.
            this.MdiParent = mdiParent;
            this.app = app;
            // The comparer is installed as the ListViewItemSorter, so later Sort calls order items
            // through it.
            comparer = new ReportItemComparer();
            //set columnsorter
            lvReports.ListViewItemSorter = comparer;
            //remove Allowed for messengerColumn if messenger integration is removed
            if (! this.app.IsMessengerIntegrated)
                lvReports.Columns.Remove( this.rptAllowForMessanger );
        }

        /// <summary>
        /// Enables Delete, Rename, Save and Open only while an item is selected; the Refresh button
        /// is never disabled here.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            toolStripButton1.Enabled = lvReports.SelectedItems.Count > 0;
            toolStripButton2.Enabled = lvReports.SelectedItems.Count > 0;
            toolStripButton3.Enabled = lvReports.SelectedItems.Count > 0;
            toolStripButton4.Enabled = lvReports.SelectedItems.Count > 0;
        }

        private void FrmManageReports_Load(object sender, System.EventArgs e)
        {
            // Maximizes the window again, in addition to the designer's setting.
            this.WindowState = FormWindowState.Maximized;
            // The designer starts in Tile view; Details is needed to show the column headers that
            // sorting and the arrow markers rely on.
            lvReports.View = View.Details;

            // Fills the list first; the next call then finds no selection and disables the
            // selection-only buttons.
            loadReports();
            listView1_SelectedIndexChanged(null,null);
        }

        /// <summary>
        /// Rebuilds the list from scratch: both items and groups are cleared, which also drops the
        /// four groups created by the designer.
        /// </summary>
        private void loadReports()
        {
            // Wait cursor covers the engine calls and the list rebuild.
            this.UseWaitCursor = true;
            ReportInfo[] reports = app.GetReports();

            this.lvReports.Items.Clear();
            this.lvReports.Groups.Clear();
            // create groups
            ReportCategory[] categories = app.ReportCategories;
            for (int i = 0; i < categories.Length; ++i) 
            {
                // Each group is keyed by the category Id as a string; each report later finds its
                // group by the same key.
                lvReports.Groups.Add( categories[i].Id.ToString(), categories[i].Name );
            }

            // add items to list-view
            foreach (ReportInfo r in reports)
            {
                // Tag keeps the ReportInfo, which every other handler reads back from the selected
                // item.
                ListViewItem item = new ListViewItem();
                item.Text = r.Caption;
                item.Tag = r;
                item.Name = r.Name;
                // Sub-items must follow the header order: owner code, creation date, size and,
                // only with messenger integration, the messenger flag.
                item.SubItems.Add( new ListViewItem.ListViewSubItem() ).Text = r.Owner.Code;
                ListViewItem.ListViewSubItem dateSubItem = item.SubItems.Add( new ListViewItem.ListViewSubItem() );
                dateSubItem.Text =  r.CreatedDate;
                // The raw creation date is kept in Tag beside the display text.
                dateSubItem.Tag = r.CreationDateTime;
                ListViewItem.ListViewSubItem sizeSubItem = item.SubItems.Add( new ListViewItem.ListViewSubItem() );
                // With comma grouping, a size of 1234.5 shows as "1,234.5 KB" and a size of 0
                // shows as "0 KB".
                sizeSubItem.Text = r.Size.ToString("###,###,###,##0.##") + " KB";
                sizeSubItem.Tag = r.Size;
                
                // Added only when messenger integration is on, matching the column the constructor
                // removes otherwise.
                if( app.IsMessengerIntegrated )
                    item.SubItems.Add( new ListViewItem.ListViewSubItem() ).Text = r.AllowInMessenger ? "Yes":"No";
                
                item.Group = lvReports.Groups[r.ReportCategory.Id.ToString()];
                lvReports.Items.Add(item);

            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Deletes the selected report after a Yes/No question whose default button is No.
        /// </summary>
        private void deleteReport_Click(object sender, System.EventArgs e)
        {
            this.UseWaitCursor = true;
            if (lvReports.SelectedItems.Count <= 0) return;

            try{
                if(MessageBox.Show("Are you sure you want to delete '" + 
                    lvReports.SelectedItems[0].Text + "' report?",
                    "Delete report",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    // The engine delete runs first; the main menu entry and the list item are
                    // removed only if it did not throw.
                    app.DeleteReport((ReportInfo) lvReports.SelectedItems[0].Tag);
                    ((IFrmMDIMain) this.MdiParent).DeleteReportMenuItem((ReportInfo) lvReports.SelectedItems[0].Tag);
                    lvReports.Items.Remove(lvReports.SelectedItems[0]);
                }
            }
            catch( ValidationException vex )
            {
                // Validation errors show their own message; other errors get an "Unable to delete"
                // prefix.
                MessageBox.Show(vex.Message,System.Windows.Forms.Application.ProductName,
                    MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
            }
            catch(Exception ex)
            {
                MessageBox.Show("Unable to delete report. \r\n" + ex.Message,this.Text,
                    MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1);
            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Exports the selected report to a file the user picks; the dialog offers only .dat files
        /// and suggests the caption as the file name.
        /// </summary>
        private void saveOnDisk_Click(object sender, System.EventArgs e)
        {
            this.UseWaitCursor = true;
            if(lvReports.SelectedItems.Count <= 0) return;

            try{
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "MATCH Dat file.|*.dat";
                dlg.FileName = ((ReportInfo) lvReports.SelectedItems[0].Tag).Caption;
                if(dlg.ShowDialog() == DialogResult.OK)
                {
                    // The engine receives the report Id and the full path chosen in the dialog.
                    this.app.SaveOnDisk(((ReportInfo) lvReports.SelectedItems[0].Tag).Id,dlg.FileName);
                    MessageBox.Show("Report saved successfully.",this.Text,
                        MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Unable to save report.\r\n" + ex.Message,this.Text,
                    MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1);
            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Shared by the Open button, the Open menu item, double click and Return; opening itself
        /// is done by the main window, using the report Id.
        /// </summary>
        private void openReport_Click(object sender, System.EventArgs e)
        {
            if(lvReports.SelectedItems.Count <= 0) return;
            ((IFrmMDIMain) this.MdiParent).OpenReport(((ReportInfo) lvReports.SelectedItems[0].Tag).Id);
        }

        private void newReport_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Turns LabelEdit on only for this edit; every exit path of AfterLabelEdit turns it off
        /// again.
        /// </summary>
        private void renameReport_Click(object sender, System.EventArgs e)
        {
            if(lvReports.SelectedItems.Count <= 0) return;
            lvReports.LabelEdit = true;
            lblEdit = true;
            oldName = lvReports.SelectedItems[0].Text;
            lvReports.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// Runs when a label edit ends. Setting CancelEdit puts the old caption back on each
        /// rejected or failed path.
        /// </summary>
        private void listView1_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
        {
            // An empty label is rejected with a message.
            if(e.Label == string.Empty)
            {
                MessageBox.Show("Enter a valid report name.","Rename report",
                    MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
                e.CancelEdit = true;
                lvReports.LabelEdit = false;
                return;
            }
            // A null label is what the list view passes when the edit is cancelled, so it is
            // dropped without a message.
            if(e.Label == null)
            {
                e.CancelEdit = true;
                lvReports.LabelEdit = false;
                return;				
            }
            string label = e.Label;
            // A change in case only, such as "Sales" to "SALES", counts as no change and is not
            // sent to the engine.
            if (string.Compare(label, oldName, true) == 0) 
            {
                e.CancelEdit = true;
                lvReports.LabelEdit = false;
                return;
            }
            this.UseWaitCursor = true;

            try
            {
                // The engine rename runs first; the main window's menu entry is renamed only if it
                // succeeded.
                this.app.RenameReport((ReportInfo) lvReports.SelectedItems[0].Tag,label);
                ((IFrmMDIMain) this.MdiParent).RenameReportMenuItem((ReportInfo) lvReports.SelectedItems[0].Tag, label);
                lvReports.LabelEdit = false;
            }
            catch(ValidationException vex)
            {
                e.CancelEdit = true;
                lvReports.LabelEdit = false;
                MessageBox.Show(vex.Message,System.Windows.Forms.Application.ProductName,
                    MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
            }
            catch(Exception ex)
            {
                e.CancelEdit = true;
                lvReports.LabelEdit = false;
                MessageBox.Show("Unable to Rename report.\r\n" + ex.Message,this.Text,
                    MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Reloads the main window's report menu before rebuilding this list, so both show the same
        /// reports.
        /// </summary>
        private void refresh_Click(object sender, System.EventArgs e)
        {
            ((IFrmMDIMain) this.MdiParent).LoadReports();
            this.loadReports();
        }

        /// <summary>
        /// Wired to KeyDown. Return opens the selected report unless a rename is in progress, in
        /// which case it only clears lblEdit; F2 starts a rename.
        /// </summary>
        private void listView1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return)
            {
                if(!lblEdit)
                    openReport_Click(toolStripButton4,null);
                else
                    lblEdit = !lblEdit;
            } 
            else if(e.KeyCode == Keys.F2)
                renameReport_Click(null,null);
        }

        /// <summary>
        /// Rebuilds the menu each time it opens: with a selection it shows the report actions,
        /// otherwise only Refresh.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(lvReports.SelectedItems.Count > 0)
            {
                contextMenuStrip1.Items.Clear();
                contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                 this.openToolStripMenuItem,
                this.saveOnDiskToolStripMenuItem,
                  this.renameToolStripMenuItem,
                  this.copyToolStripMenuItem,
                  this.toolStripMenuItem1,
                  this.deleteToolStripMenuItem,
                  this.propertiesToolStripMenuItem
                  });
            }
            else
            {
                contextMenuStrip1.Items.Clear();
                contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                   this.refreshToolStripMenuItem});
            }
        }

        /// <summary>
        /// Because KeyPreview is on, the form sees these keys before the list.
        /// </summary>
        private void FrmManageReports_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // F5 refreshes, Delete removes the selected report, and Ctrl+Shift+Alt+L reloads the
            // base views.
            if(e.KeyCode == Keys.F5)
                refresh_Click(refreshToolStripMenuItem,EventArgs.Empty);
            else if(e.KeyCode == Keys.Delete && lvReports.SelectedItems.Count > 0)
                deleteReport_Click(deleteToolStripMenuItem,EventArgs.Empty);
            else if(e.KeyCode == Keys.L && e.Shift && e.Alt && e.Control)
            {
                ((IFrmMDIMain) this.MdiParent).SetStatusBarText("Loading baseviews...");
                MdiParent.UseWaitCursor = true;
                // DoEvents lets the status text and wait cursor repaint before the blocking
                // LoadBaseViews call.
                System.Windows.Forms.Application.DoEvents();
                app.LoadBaseViews();
                MdiParent.UseWaitCursor = false;
                ((IFrmMDIMain) this.MdiParent).SetStatusBarText("Idle");
            }
        }

        /// <summary>
        /// Reads the first selected item without checking; the context menu offers Properties only
        /// when an item is selected.
        /// </summary>
        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ReportInfo rptInfo = (ReportInfo) lvReports.SelectedItems[0].Tag;
            Win.UI.FrmProperties dlg = new Win.UI.FrmProperties(rptInfo,this.app);
            if( DialogResult.OK == dlg.ShowDialog() )
            {
                // After OK, the whole list and the main menu are reloaded so that any edited
                // values show.
                this.refresh_Click(null,null);
            }
        }

        /// <summary>
        /// Asks the engine to copy the report by Id and receives the new ReportInfo. The new item
        /// is built exactly as in loadReports and appended to the list. The copy is then added to
        /// the main menu.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                ReportInfo rptInfo = (ReportInfo) lvReports.SelectedItems[0].Tag;
                ReportInfo copyInfo = this.app.CopyReport(rptInfo.Id);
                ListViewItem item = new ListViewItem();
                item.Text = copyInfo.Caption;
                item.Tag = copyInfo;
                item.Name = copyInfo.Name;
                item.SubItems.Add( new ListViewItem.ListViewSubItem() ).Text = copyInfo.Owner.Code;
                ListViewItem.ListViewSubItem dateSubItem = item.SubItems.Add( new ListViewItem.ListViewSubItem() );
                dateSubItem.Text = copyInfo.CreatedDate;
                dateSubItem.Tag = copyInfo.CreationDateTime;
                ListViewItem.ListViewSubItem sizeSubItem = item.SubItems.Add( new ListViewItem.ListViewSubItem() );
                sizeSubItem.Text = copyInfo.Size.ToString("###,###,###,##0.##") + " KB";
                sizeSubItem.Tag = copyInfo.Size;
    
                if( app.IsMessengerIntegrated )
                    item.SubItems.Add( new ListViewItem.ListViewSubItem() ).Text = copyInfo.AllowInMessenger ? "Yes":"No";

                item.Group = lvReports.Groups[copyInfo.ReportCategory.Id.ToString()];
                lvReports.Items.Add( item );

                ((IFrmMDIMain) this.MdiParent).AddReportMenuItem(copyInfo);
            }
            catch(ValidationException)
            {
                // Every ValidationException is reported as missing rights, whatever its message.
                MessageBox.Show("Insufficient rights", System.Windows.Forms.Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch(Exception ex)
            {
                MessageBox.Show("Unable to copy report." + "Detail: " + ex.Message, System.Windows.Forms.Application.ProductName,
                    MessageBoxButtons.OK,MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Sorts by the clicked column and marks the header with an arrow.
        /// </summary>
        private void lvReports_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            char[] trimChars = new char[]{'▲','▼'};
            // Clears the ▲ or ▼ marker from every header first, so at most one header shows an
            // arrow.
            for( int i = 0; i < lvReports.Columns.Count; ++i )
            {
                string s = lvReports.Columns[i].Text;
                s = s.TrimEnd(trimChars);
                lvReports.Columns[i].Text = s;
            }
            this.SuspendLayout();
            // e.Column is the index in the Columns collection, not the on-screen position, so it
            // still matches the sub-item index when columns are reordered.
            comparer.subItemIndex = e.Column;
            // The sort direction is toggled for the whole list, not per column. From None or
            // Descending the first click gives Ascending; clicking another column then gives
            // Descending.
            lvReports.Sorting = (lvReports.Sorting == System.Windows.Forms.SortOrder.Ascending) ? System.Windows.Forms.SortOrder.Descending : System.Windows.Forms.SortOrder.Ascending;
            string text = lvReports.Columns[e.Column].Text;

            if( lvReports.Sorting == System.Windows.Forms.SortOrder.Ascending )
                text += trimChars[0];
            else if( lvReports.Sorting == System.Windows.Forms.SortOrder.Descending )
                text += trimChars[1];

            lvReports.Columns[e.Column].Text = text;
            // Re-orders the items through the comparer, using the new index and direction.
            lvReports.Sort();
            this.ResumeLayout(false);
        }
    
    }
}
