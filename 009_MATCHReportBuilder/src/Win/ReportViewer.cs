/*
 * Shows a report's data in a grouping grid and keeps the grid and the report's column model in
 * step. A Report is attached through ReportSource, then LoadReport fetches a DataView from it and
 * bindGrid rebinds the grid on the UI thread. bindGrid copies aggregates, formats, grouping,
 * styles, borders and sort order from the report's Column objects, and stores each Column in its
 * grid column's Tag. Context-menu and mouse handlers act on the first selected column, write the
 * change back to that Column, and then adjust the grid directly or reload or re-sort the report.
 * An optional timer reloads the report in the background, and the page header, logo and print
 * settings come from the report and the application's registry preferences.
 */
using System;
using System.Drawing;
using C1.Win.C1TrueDBGrid;
using System.Windows.Forms;
using System.ComponentModel;
using MATCH.ReportBuilder.Engine;
using System.IO;
using System.Data;
using System.Threading;
using MATCH.ReportBuilder.Win.UI.Forms;
using Microsoft.VisualBasic.Devices;
using MATCH.ReportBuilder.Properties;

namespace MATCH.ReportBuilder.Win
{
    /// <summary>
    /// Grid control that hosts one Report. Most handlers assume each bound grid column's Tag holds
    /// the matching Column, which bindGrid sets for every column that is not hidden or filter-only.
    /// </summary>
    public class ReportViewer : C1TrueDBGrid, IReportViewer
    {
        #region Column Merge Style

        /// <summary>
        /// Merge mode applied when a column's merge is switched on. contextMenuStrip1_Opening tests
        /// for Free when it ticks the merge item, so the two must agree.
        /// </summary>
        private const ColumnMergeEnum COLUMNS_MERGE_STYLE = ColumnMergeEnum.Free;

        #endregion

        #region Properties

        /// <summary>
        /// Explicit logo file used by setLogo. When it is null or empty, setLogo fills it from the
        /// preferences and keeps that value for later calls.
        /// </summary>
        public string LogoPath
        {
            get
            {
                return this.logoPath;
            }
            set
            {
                this.logoPath = value;
            }
        }
        
        /// <summary>
        /// Turns background reloading on or off. It also copies the flag into the report, so a
        /// report must be attached before it is set.
        /// </summary>
        public bool AutoRefresh
        {
            get
            {
                return this.autoRefresh;
            }
            set
            {
                // Only a real change starts or stops the timer, so setting the same value twice
                // does not create a second timer.
                if (autoRefresh != value)
                {
                    autoRefresh = value;
                    rpt.AutoRefresh = autoRefresh;

                    if (autoRefresh)
                    {
                        // The callback runs on a thread-pool thread, which is why autoRefresher
                        // sends its work back to the UI thread with Invoke.
                        tmrAutoRefresher = new System.Threading.Timer(new TimerCallback(autoRefresher));
                        // Due time and period are both the report's AutoRefreshInterval, so the
                        // first reload comes one interval after enabling and then one per
                        // interval.
                        tmrAutoRefresher.Change(rpt.AutoRefreshInterval, rpt.AutoRefreshInterval);
                    }
                    else
                    {
                        // Disposing and nulling the timer stops further callbacks and lets a later
                        // enable start a fresh timer.
                        if (tmrAutoRefresher != null)
                        {
                            tmrAutoRefresher.Dispose();
                            tmrAutoRefresher = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised on the UI thread after each timer-driven reload.
        /// </summary>
        public event EventHandler AutoRefreshed;

        /// <summary>
        /// Attaching a report copies its caption into Text, builds the printed page header, applies
        /// its auto-refresh setting and loads the logo. It does not load data, which needs a
        /// separate LoadReport call. Assigning null only clears the field.
        /// </summary>
        public Report ReportSource
        {
            get
            {
                return this.rpt;
            }
            set
            {
                this.rpt = value;
                if (rpt != null)
                {
                    this.Text = rpt.Caption;
                    // The page header text is the application manager's string, an empty line,
                    // then the report caption.
                    base.PrintInfo.PageHeader = rpt.Application.Manager.ToString() + "\r\n\r\n" + rpt.Caption;
                    // Runs after rpt is assigned because the AutoRefresh setter reads rpt.
                    this.AutoRefresh = rpt.AutoRefresh;
                    setLogo();
                }
            }
        }

        /// <summary>
        /// Reads through rpt, so a report must be attached. setLogo and autoRefresher use it for
        /// the registry and the logger.
        /// </summary>
        public MATCH.ReportBuilder.Engine.Application Application
        {
            get
            {
                return rpt.Application;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because it creates every menu item. The Tag values
        /// set below also replace the string tags the designer gives the alignment items, which the
        /// alignment handler could not cast to AlignHorzEnum.
        /// </summary>
        public ReportViewer()
        {
            InitializeComponent();
            // Used by OnHeadClick to check whether Alt is held during a header click.
            keyb = new Microsoft.VisualBasic.Devices.Keyboard();
            printDialog = new PrintDialog();

            // Header clicks do not sort in the grid; sorting goes through the report's Column
            // settings and SortReport.
            base.AllowSort = false;                       

            // Each aggregate item's Tag is the grid's AggregateEnum, which
            // setColumnAggregate_Click assigns directly to the grid column.
            noneToolStripMenuItem.Tag = AggregateEnum.None;
            aVGToolStripMenuItem.Tag = AggregateEnum.Average;
            countToolStripMenuItem.Tag = AggregateEnum.Count;
            mAXToolStripMenuItem.Tag = AggregateEnum.Max;
            mINToolStripMenuItem.Tag = AggregateEnum.Min;
            sUMToolStripMenuItem.Tag = AggregateEnum.Sum; 

            // Footer items carry the report's AggregateTypes, which are stored in
            // Column.FooterAggregate.
            menuItemGrandNone.Tag = AggregateTypes.None;
            menuItemGrandAvg.Tag = AggregateTypes.Average;
            menuItemGrandCount.Tag = AggregateTypes.Count;
            menuItemGrandMax.Tag = AggregateTypes.Max;
            menuItemGrandMin.Tag = AggregateTypes.Min;
            menuItemGrandSum.Tag = AggregateTypes.Sum;

            // Alignment, group interval and sort items likewise carry the enum value their handler
            // casts back from Tag.
            leftToolStripMenuItem.Tag = AlignHorzEnum.Near;
            rightToolStripMenuItem.Tag = AlignHorzEnum.Far;
            centerToolStripMenuItem.Tag = AlignHorzEnum.Center;

            monthWiseToolStripMenuItem.Tag = GroupIntervalEnum.Month;
            yearWiseToolStripMenuItem.Tag = GroupIntervalEnum.Year;
            alphabeticalToolStripMenuItem.Tag = GroupIntervalEnum.Alphabetical;

            tsSortNone.Tag = SortTypes.None;
            tsSortAsc.Tag = SortTypes.Asc;
            tsSortDesc.Tag = SortTypes.Desc;

            // The single-column items have no None entry, because tsSingleSort_Click clears every
            // other sort before applying Asc or Desc.
            tsSingleSortAsc.Tag = SortTypes.Asc;
            tsSingleSortDesc.Tag = SortTypes.Desc;

            // The handlers wired here are the ones InitializeComponent does not attach; the
            // aggregate, footer, sort, figure-in and round-off items are wired there.
            tsSortColumn.DropDownOpening += new EventHandler(tsSortColumn_DropDownOpening);

            autoSizeColumnWidthToolStripMenuItem.Click += new EventHandler(autoSizeColumnWidthToolStripMenuItem_Click);
            editColumnExpressionToolStripMenuItem.Click += new EventHandler(editColumnExpressionToolStripMenuItem_Click);
            this.ContextMenuStrip = contextMenuStrip1;
            copyToolStripMenuItem.Click += new EventHandler(copyToolStripMenuItem_Click);
            changeSelectedColumnCaptionToolStripMenuItem.Click += new EventHandler(changeSelectedColumnCaptionToolStripMenuItem_Click);
            deleteColumnToolStripMenuItem.Click += new EventHandler(deleteColumnToolStripMenuItem_Click);
            contextMenuStrip1.Opening += new CancelEventHandler(contextMenuStrip1_Opening);
            mergeCellsInThisColumnToolStripMenuItem.Click += new EventHandler(mergeCellsInThisColumnToolStripMenuItem_Click);
            groupByToolStripMenuItem.Click += new EventHandler(groupByToolStripMenuItem_Click);

            // Left, center and right share one handler, which tells them apart by Tag.
            leftToolStripMenuItem.Click += new EventHandler(textAlignmentToolStripMenuItem_Click);
            centerToolStripMenuItem.Click += new EventHandler(textAlignmentToolStripMenuItem_Click);
            rightToolStripMenuItem.Click += new EventHandler(textAlignmentToolStripMenuItem_Click);

            // The interval items reuse the group-by handler, which reads the interval from the
            // sender's Tag.
            monthWiseToolStripMenuItem.Click += new EventHandler(groupByToolStripMenuItem_Click);
            yearWiseToolStripMenuItem.Click += new EventHandler(groupByToolStripMenuItem_Click);
            alphabeticalToolStripMenuItem.Click += new EventHandler(groupByToolStripMenuItem_Click);

            colFormattingToolStripMenuItem.Click += new EventHandler(colFormattingToolStripMenuItem_Click);

            // Sort arrow images that SortReport shows in column headings; their red pixels are
            // made transparent.
            bmpSortDn = Resources.SortDn;
            bmpSortDn.MakeTransparent(Color.Red);

            bmpSortUp = Resources.SortUp;
            bmpSortUp.MakeTransparent(Color.Red);

            // Start from the default printer's page settings and turn off repeated column footers,
            // overriding the designer values.
            base.PrintInfo.PageSettings = printDialog.PrinterSettings.DefaultPageSettings;
            base.PrintInfo.RepeatColumnFooters = false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Opens the expression editor for the first selected column's Column and reloads on OK so
        /// the changed expression is recomputed. The menu item is only visible for custom columns.
        /// </summary>
        private void editColumnExpressionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (base.SelectedCols.Count > 0)
            {
                Column rc = (Column)base.SelectedCols[0].Tag;
                FrmNewColumn f = new FrmNewColumn(this.rpt, rc);
                if (f.ShowDialog() == DialogResult.OK)
                {
                    this.LoadReport(false);
                }
            }
        }

        /// <summary>
        /// Configures the printed page header: it picks the logo position from preferences, sets
        /// the header height, and loads and shrinks the logo image. Called when a report is
        /// attached and from ReloadStyles; it reads Application, so rpt must be set.
        /// </summary>
        private void setLogo()
        {
            // In the order of the preferences' list: Left Align, Right Align, After Text, Before
            // Text, Above Text, Below Text, Logo Only, No Logo.
            C1.Win.C1TrueDBGrid.ForeGroundPicturePositionEnum[] LogoPositions = 
            { 
                ForeGroundPicturePositionEnum.Near, 
                ForeGroundPicturePositionEnum.Far, 
                ForeGroundPicturePositionEnum.RightOfText, 
                ForeGroundPicturePositionEnum.LeftOfText,
                ForeGroundPicturePositionEnum.TopOfText, 
                ForeGroundPicturePositionEnum.BottomOfText, 
                ForeGroundPicturePositionEnum.PictureOnly, 
                C1.Win.C1TrueDBGrid.ForeGroundPicturePositionEnum.Hide
            };
            // The stored LogoPosition is used as an index into LogoPositions, and it defaults to 0
            // (Near). The value must be between 0 and 7, or indexing the array throws.
            base.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition = LogoPositions[
                this.Application.Registry.GetValue("Preferences\\export@LogoPosition", 0)];
            // Base height is seven font heights; e.g. a FontHeight of 13 gives 91 before the
            // position-specific changes below.
            base.PrintInfo.PageHeaderHeight = 7 * base.FontHeight;
            if (base.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition != ForeGroundPicturePositionEnum.Hide)
            {
                // When no preference is stored, defaults of 170 by 70 cap the logo size.
                int LogoMaxWidth = Application.Registry.GetValue("Preferences\\export@LogoMaxWidth", 170);
                int LogoMaxHeight = Application.Registry.GetValue("Preferences\\export@LogoMaxHeight", 70);
                Image img = null;
                string LogoPath = string.Empty;
                try
                {
                    // A path set through LogoPath wins. Otherwise the preference is read, with a
                    // default under the application path, and cached in logoPath so the registry
                    // is read only once.
                    if (string.IsNullOrEmpty(this.logoPath))
                    {
                        LogoPath = Application.Registry.GetValue("Preferences\\export@LogoPath", Application.Connection.ApplicationPath + "Resources\\CompanyLogo.bmp");
                        this.logoPath = LogoPath;
                    }
                    else
                    {
                        LogoPath = this.logoPath;
                    }
                    // A missing file leaves img null, so no logo is drawn and no error is shown.
                    if (!string.IsNullOrEmpty(LogoPath) && File.Exists(LogoPath))
                    {
                        img = Image.FromFile(LogoPath);
                    }
                }
                catch (FileNotFoundException)
                {
                    // If the file vanishes between the check and the load, the system error icon
                    // is used instead.
                    img = SystemIcons.Error.ToBitmap();
                }
                if (img != null)
                {
                    // Each side is clamped to its maximum separately, so the aspect ratio is not
                    // kept. A 400 by 100 image with the 170 by 70 defaults becomes 170 by 70,
                    // while a 100 by 50 image stays 100 by 50.
                    int w = ((img.Width > LogoMaxWidth) ? LogoMaxWidth : img.Width);
                    int h = ((img.Height > LogoMaxHeight) ? LogoMaxHeight : img.Height);
                    // Drawing into a new bitmap produces the resized copy that becomes the header
                    // image.
                    Bitmap bmp = new Bitmap(w, h);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.DrawImage(img, 0, 0, w, h);
                    }
                    base.PrintInfo.PageHeaderStyle.ForegroundImage = bmp;
                }
                // Near and picture-only positions add 70 to the height; e.g. 91 becomes 161.
                if ((base.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.PictureOnly)
                    || (base.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.Near))
                {
                    base.PrintInfo.PageHeaderHeight += 70;
                }
                else if (base.PrintInfo.PageHeaderStyle.ForeGroundPicturePosition == ForeGroundPicturePositionEnum.Far && img != null)
                {
                    // For the far position the height becomes the loaded image's own height, not
                    // the clamped one, and replaces the font-based value.
                    base.PrintInfo.PageHeaderHeight = img.Height;
                }
            }
        }

        /// <summary>
        /// Auto-sizes the first selected column in the first split; does nothing when nothing is
        /// selected.
        /// </summary>
        private void autoSizeColumnWidthToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (base.SelectedCols.Count > 0)
            {
                base.Splits[0].DisplayColumns[base.SelectedCols[0]].AutoSize();
            }
        }

        /// <summary>
        /// Edits the Column in a dialog. On OK the format, footer text, width and alignment are
        /// copied from the Column to the grid, because the dialog changes only the Column.
        /// </summary>
        private void colFormattingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (base.SelectedCols.Count > 0)
            {
                C1DisplayColumn dc = base.Splits[0].DisplayColumns[base.SelectedCols[0]];
                Column c = (Column)dc.DataColumn.Tag;

                FrmColumnFormatting frm = new FrmColumnFormatting(c);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    dc.DataColumn.NumberFormat = c.Format;
                    dc.DataColumn.FooterText = c.FooterText;
                    dc.Width = c.Width;
                    // Converts the report alignment to the grid enum by name.
                    dc.Style.HorizontalAlignment = this.getAlignment(c.Alignment);
                }
            }
        }

        /// <summary>
        /// Handles both the plain group-by item and the month, year and alphabetical items, and
        /// expects a column to be selected.
        /// </summary>
        private void groupByToolStripMenuItem_Click(object sender, EventArgs e)
        {
            base.SelectedCols[0].GroupInfo.OutlineMode = OutlineModeEnum.StartCollapsed;
            // Plain group-by uses the default interval; the interval items supply theirs through
            // Tag.
            if (sender != groupByToolStripMenuItem)
            {
                base.SelectedCols[0].GroupInfo.Interval = (GroupIntervalEnum)((ToolStripMenuItem)sender).Tag;
            }
            else
            {
                base.SelectedCols[0].GroupInfo.Interval = GroupIntervalEnum.Default;
            }
            // Called before Add, with the current count as position, so the column's order becomes
            // count plus one; e.g. with two grouped columns it gets order 3.
            onColumnGrouped(base.SelectedCols[0], base.GroupedColumns.Count);
            base.GroupedColumns.Add(base.SelectedCols[0]);
        }

        /// <summary>
        /// Applies one alignment to the cell, heading, footer and group header styles of the first
        /// selected column, and records it on the Column so a reload keeps it.
        /// </summary>
        private void textAlignmentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            if (base.SelectedCols.Count > 0)
            {
                AlignHorzEnum align = (AlignHorzEnum)mi.Tag;
                base.Splits[0].DisplayColumns[base.SelectedCols[0]].Style.HorizontalAlignment = align;
                base.Splits[0].DisplayColumns[base.SelectedCols[0]].HeadingStyle.HorizontalAlignment = align;
                base.Splits[0].DisplayColumns[base.SelectedCols[0]].FooterStyle.HorizontalAlignment = align;
                base.Splits[0].DisplayColumns[base.SelectedCols[0]].GroupHeaderStyle.HorizontalAlignment = align;
                ((Column)base.SelectedCols[0].Tag).Alignment = this.getAlignment(align);
            }
        }

        /// <summary>
        /// Maps grid alignment to report alignment. Anything other than Center, Far and Near, such
        /// as General, becomes General.
        /// </summary>
        private Engine.StringAlignment getAlignment(AlignHorzEnum align)
        {
            if (align == AlignHorzEnum.Center)
            {
                return Engine.StringAlignment.Center;
            }
            else if (align == AlignHorzEnum.Far)
            {
                return Engine.StringAlignment.Far;
            }
            else if (align == AlignHorzEnum.Near)
            {
                return Engine.StringAlignment.Near;
            }
            else
            {
                return Engine.StringAlignment.General;
            }
        }

        /// <summary>
        /// Converts by enum name, so each report alignment name must also be an AlignHorzEnum name;
        /// otherwise Enum.Parse throws ArgumentException.
        /// </summary>
        private AlignHorzEnum getAlignment(Engine.StringAlignment align)
        {
            return (AlignHorzEnum)Enum.Parse(typeof(AlignHorzEnum), align.ToString());
        }

        /// <summary>
        /// Toggles merging on the selected column. Checked was set from the current merge state
        /// when the menu opened, so clicking a checked item turns merging off.
        /// </summary>
        private void mergeCellsInThisColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (mergeCellsInThisColumnToolStripMenuItem.Checked)
            {
                base.Splits[0].DisplayColumns[base.SelectedCols[0]].Merge = ColumnMergeEnum.None;
            }
            else
            {
                base.Splits[0].DisplayColumns[base.SelectedCols[0]].Merge = ReportViewer.COLUMNS_MERGE_STYLE;
            }
        }

        /// <summary>
        /// Maps the grid aggregate to the report's type; any value not listed gives None.
        /// </summary>
        private MATCH.ReportBuilder.Engine.AggregateTypes getAggregateType(AggregateEnum Aggregate)
        {
            if (Aggregate == AggregateEnum.None)
            {
                return Engine.AggregateTypes.None;
            }
            else if (Aggregate == AggregateEnum.Average)
            {
                return Engine.AggregateTypes.Average;
            }
            else if (Aggregate == AggregateEnum.Count)
            {
                return Engine.AggregateTypes.Count;
            }
            else if (Aggregate == AggregateEnum.Max)
            {
                return Engine.AggregateTypes.Max;
            }
            else if (Aggregate == AggregateEnum.Min)
            {
                return Engine.AggregateTypes.Min;
            }
            else if (Aggregate == AggregateEnum.Sum)
            {
                return Engine.AggregateTypes.Sum;
            }
            else
            {
                return Engine.AggregateTypes.None;
            }
        }

        /// <summary>
        /// Reverse of the mapping above, again falling back to None.
        /// </summary>
        private AggregateEnum getAggregateType(Engine.AggregateTypes Aggregate)
        {
            if (Aggregate == Engine.AggregateTypes.None)
            {
                return AggregateEnum.None;
            }
            else if (Aggregate == Engine.AggregateTypes.Average)
            {
                return AggregateEnum.Average;
            }
            else if (Aggregate == Engine.AggregateTypes.Count)
            {
                return AggregateEnum.Count;
            }
            else if (Aggregate == Engine.AggregateTypes.Max)
            {
                return AggregateEnum.Max;
            }
            else if (Aggregate == Engine.AggregateTypes.Min)
            {
                return AggregateEnum.Min;
            }
            else if (Aggregate == Engine.AggregateTypes.Sum)
            {
                return AggregateEnum.Sum;
            }
            else
            {
                return AggregateEnum.None;
            }
        }

        /// <summary>
        /// Shared by both aggregate submenus, which are told apart by the parent item. The footer
        /// submenu sets the Column's footer aggregate and lets the report compute the footer text.
        /// The column submenu sets the grid's group aggregate and records it on the Column.
        /// </summary>
        private void setColumnAggregate_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
            if (tsi.OwnerItem == this.grandTotalToolStripMenuItem)
            {
                Column col = (Column)base.SelectedCols[0].Tag;
                col.FooterAggregate = (Engine.AggregateTypes)tsi.Tag;
                // The report computes the footer value; the grid only shows the text it produces.
                this.rpt.ComputeFooterAggregates(col);
                base.SelectedCols[0].FooterText = col.FooterText;
            }
            else if (tsi.OwnerItem == aggregateToolStripMenuItem)
            {
                base.SelectedCols[0].Aggregate = (AggregateEnum)tsi.Tag;
                tsi.Checked = true;
                // Refresh redraws the group rows with the new aggregate.
                this.Refresh();
                Column col = (Column)base.SelectedCols[0].Tag;
                col.AggregateType = this.getAggregateType(base.SelectedCols[0].Aggregate);
            }
        }

        /// <summary>
        /// Sets which menu items are enabled, visible and checked for the current selection, just
        /// before the menu shows.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // With no column selected, every item is disabled and the two column-specific items
            // are hidden.
            if (base.SelectedCols.Count == 0)
            {
                this.editColumnExpressionToolStripMenuItem.Visible = false;
                this.baseColumnCaptionMenuItem.Visible = false;
                foreach (ToolStripItem x in contextMenuStrip1.Items)
                {
                    x.Enabled = false;
                }
            }
            else if (base.SelectedCols.Count > 0)
            {
                foreach (ToolStripItem x in contextMenuStrip1.Items)
                {
                    x.Enabled = true;
                }
                // With only columns selected, the items are set from the first selected Column.
                if (base.SelectedRows.Count == 0)
                {
                    // Column aggregates only apply to group rows, so they are enabled only when
                    // something is grouped; numeric and integer types enable them again below.
                    this.aggregateToolStripMenuItem.Enabled = base.GroupedColumns.Count > 0;

                    editColumnExpressionToolStripMenuItem.Visible = ((Column)base.SelectedCols[0].Tag).IsCustomColumn;
                    // The base column caption line is shown only for columns that are neither
                    // custom nor filler.
                    bool isCustomOrFillerColumn = ((Column)base.SelectedCols[0].Tag).IsCustomColumn || ((Column)base.SelectedCols[0].Tag).IsFillerColumn;
                    if (!isCustomOrFillerColumn)
                    {
                        this.baseColumnCaptionMenuItem.Visible = true;
                        this.baseColumnCaptionMenuItem.Text = "BaseColumn: " + ((Column)base.SelectedCols[0].Tag).BaseColumnCaption;
                    }
                    else
                    {
                        this.baseColumnCaptionMenuItem.Visible = false;
                    }

                    // Removal is disabled when the Column's IsFilterCompulsary is set.
                    deleteColumnToolStripMenuItem.Enabled = !((Column)base.SelectedCols[0].Tag).IsFilterCompulsary;
                    groupByToolStripMenuItem.Checked = base.GroupedColumns.IndexOf(base.SelectedCols[0]) >= 0;
                    // The merge item is ticked when the column's merge is Free, the value
                    // COLUMNS_MERGE_STYLE turns on.
                    mergeCellsInThisColumnToolStripMenuItem.Checked = base.Splits[0].DisplayColumns[base.SelectedCols[0]].Merge == ColumnMergeEnum.Free;

                    ColumnDataTypes DataType = ((Column)base.SelectedCols[0].Tag).DataType;
                    colFormattingToolStripMenuItem.Visible = true;

                    // Figure-in scaling is offered only for numeric and integer columns.
                    tsFigureIn.Visible = (DataType == ColumnDataTypes.Numeric || DataType == ColumnDataTypes.Integer);

                    // Renaming is allowed for every column of a user report, and for custom or
                    // filler columns in other report types.
                    changeSelectedColumnCaptionToolStripMenuItem.Enabled = rpt.Type == ReportTypes.UserReport || ((Column)base.SelectedCols[0].Tag).IsCustomColumn || ((Column)base.SelectedCols[0].Tag).IsFillerColumn;
                    // Date columns get month and year grouping and string columns get alphabetical
                    // grouping; neither gets rounding or aggregates.
                    if (DataType == ColumnDataTypes.SingleDate || DataType == ColumnDataTypes.RangeDate)
                    {
                        specialGroupingToolStripMenuItem.Visible = true;
                        monthWiseToolStripMenuItem.Visible = true;
                        yearWiseToolStripMenuItem.Visible = true;
                        alphabeticalToolStripMenuItem.Visible = false;
                        roundOffByToolStripMenuItem.Visible = false;
                        aggregateToolStripMenuItem.Visible = false;
                        grandTotalToolStripMenuItem.Visible = false;
                    }
                    else if (DataType == ColumnDataTypes.String)
                    {
                        specialGroupingToolStripMenuItem.Visible = true;
                        alphabeticalToolStripMenuItem.Visible = true;
                        monthWiseToolStripMenuItem.Visible = false;
                        yearWiseToolStripMenuItem.Visible = false;
                        roundOffByToolStripMenuItem.Visible = false;
                        aggregateToolStripMenuItem.Visible = false;
                        grandTotalToolStripMenuItem.Visible = false;
                    }
                    else if (DataType == ColumnDataTypes.Numeric)
                    {
                        // Numeric columns get rounding and integer columns do not; neither gets
                        // special grouping.
                        aggregateToolStripMenuItem.Enabled = true;
                        specialGroupingToolStripMenuItem.Visible = false;
                        roundOffByToolStripMenuItem.Visible = true;
                    }
                    else if (DataType == ColumnDataTypes.Integer)
                    {
                        aggregateToolStripMenuItem.Enabled = true;
                        specialGroupingToolStripMenuItem.Visible = false;
                        roundOffByToolStripMenuItem.Visible = false;
                    }
                    // Both number types show both aggregate submenus. They tick the items that
                    // match the grid's group aggregate, the Column's footer aggregate and its
                    // figure-in scale.
                    if (DataType == ColumnDataTypes.Numeric || DataType == ColumnDataTypes.Integer)
                    {
                        aggregateToolStripMenuItem.Visible = true;
                        grandTotalToolStripMenuItem.Visible = true;
                        AggregateEnum colAggregate = base.SelectedCols[0].Aggregate;
                        noneToolStripMenuItem.Checked = colAggregate == AggregateEnum.None;
                        sUMToolStripMenuItem.Checked = colAggregate == AggregateEnum.Sum;
                        mAXToolStripMenuItem.Checked = colAggregate == AggregateEnum.Max;
                        mINToolStripMenuItem.Checked = colAggregate == AggregateEnum.Min;
                        countToolStripMenuItem.Checked = colAggregate == AggregateEnum.Count;
                        aVGToolStripMenuItem.Checked = colAggregate == AggregateEnum.Average;

                        AggregateTypes FooterAgg = ((Column)base.SelectedCols[0].Tag).FooterAggregate;
                        this.menuItemGrandNone.Checked = FooterAgg == AggregateTypes.None;
                        this.menuItemGrandAvg.Checked = FooterAgg == AggregateTypes.Average;
                        this.menuItemGrandCount.Checked = FooterAgg == AggregateTypes.Count;
                        this.menuItemGrandMax.Checked = FooterAgg == AggregateTypes.Max;
                        this.menuItemGrandMin.Checked = FooterAgg == AggregateTypes.Min;
                        this.menuItemGrandSum.Checked = FooterAgg == AggregateTypes.Sum;

                        FigureInEnum figureIn = ((Column)base.SelectedCols[0].Tag).FigureIn;
                        this.tsFigureIn_Normal.Checked = (figureIn == FigureInEnum.Normal);
                        this.tsFigureIn_Thousand.Checked = (figureIn == FigureInEnum.Thousand);
                        this.tsFigureIn_Lakh.Checked = (figureIn == FigureInEnum.Lakh);
                        this.tsFigureIn_Crore.Checked = (figureIn == FigureInEnum.Crore);
                        this.tsFigureIn_Million.Checked = (figureIn == FigureInEnum.Million);
                        this.tsFigureIn_Billion.Checked = (figureIn == FigureInEnum.Billion);
                    }
                }
                else
                {
                    // When rows are selected, only copy stays available.
                    foreach (ToolStripItem x in contextMenuStrip1.Items)
                    {
                        x.Enabled = false;
                    }
                    copyToolStripMenuItem.Enabled = true;
                    copyToolStripMenuItem.Visible = true;
                }
            }
            // Final rule for copy, applied after every branch: it is enabled whenever any column
            // or row is selected.
            copyToolStripMenuItem.Enabled = ((base.SelectedCols.Count > 0) || (base.SelectedRows.Count > 0)) ? true : false;
        }

        /// <summary>
        /// Removes the first selected column from the report model, the data table and the grid,
        /// then rebinds. Doing all three keeps them in step.
        /// </summary>
        private void deleteColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataTable dt = ((DataView)base.DataSource).Table;
            // DataColumnCollection.CanRemove is false when the column cannot leave the table, for
            // example when another column's expression uses it. In that case only a message is
            // shown.
            if (dt.Columns.CanRemove(dt.Columns[base.SelectedCols[0].Caption]))
            {
                // Rebinding resets horizontal scroll, so the offset is saved and restored to keep
                // the view where it was.
                int offset = base.Splits[0].HorizontalOffset;
                rpt.Columns.Remove((Column)base.SelectedCols[0].Tag);
                dt.Columns.Remove(base.SelectedCols[0].Caption);
                base.Columns.RemoveAt(base.Columns.IndexOf(base.SelectedCols[0]));
                base.Rebind(true);
                base.Splits[0].HorizontalOffset = offset;
            }
            else
            {
                MessageBox.Show("Cannot remove this column because other column value depends on this", System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Renames the column through a dialog, then auto-sizes it and adds 15 pixels, matching the
        /// padding used when columns are first bound.
        /// </summary>
        private void changeSelectedColumnCaptionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (base.SelectedCols.Count > 0)
            {
                Column rc = (Column)base.SelectedCols[0].Tag;
                FrmRenameColumn f = new FrmRenameColumn(rc);
                if (f.ShowDialog() == DialogResult.OK)
                {
                    base.SelectedCols[0].Caption = f.ColumnCaption;
                    base.Splits[0].DisplayColumns[base.SelectedCols[0]].AutoSize();
                    base.Splits[0].DisplayColumns[base.SelectedCols[0]].Width += 15;
                }
            }
        }

        /// <summary>
        /// Copies the selection to the clipboard as text. A selected column on its own gives every
        /// row's value on its own line. Selected rows give the tab-separated values of the selected
        /// columns.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form F = FindForm();
            F.UseWaitCursor = true;
            // DoEvents lets the wait cursor show before the work starts.
            System.Windows.Forms.Application.DoEvents();

            string s = "";
            if (base.SelectedCols.Count > 0 && base.SelectedRows.Count == 0)
            {
                // Walks every grid row, so the column's full contents are copied, not just the
                // visible part.
                for (int x = 0; x < base.RowCount; x++)
                {
                    s += base.SelectedCols[0].CellText(x) + "\n";
                }
            }
            else
            {
                foreach (int Row in base.SelectedRows)
                {
                    // Selected row indexes count group rows, but CellText uses data-row indexes,
                    // so one is taken off for each non-data row before the selected row. E.g. row
                    // 5, with two group rows among rows 0 to 4, reads data row 3.
                    int RowNum = Row;
                    for (int i = 0; i < Row; i++)
                    {
                        if (base.Splits[0].Rows[i].RowType != RowTypeEnum.DataRow) { RowNum--; }
                    }
                    foreach (C1DataColumn dc in base.SelectedCols)
                    {
                        s += dc.CellText(RowNum) + "\t";
                    }
                    // The trailing tab is removed before the line ends.
                    s = s.TrimEnd(new char[] { '\t' }) + "\n";
                }
            }
            // The final newline is trimmed so pasting adds no empty last line.
            Clipboard.SetDataObject(s.TrimEnd(new char[] { '\n' }));

            // The selection is cleared after copying.
            base.SelectedCols.Clear();
            base.SelectedRows.Clear();
            F.UseWaitCursor = false;
        }

        /// <summary>
        /// Filtering changes the rows, so the report recomputes all footer aggregates and the new
        /// text is copied to each column that has one.
        /// </summary>
        protected override void OnAfterFilter(FilterEventArgs e)
        {
            base.OnAfterFilter(e);
            rpt.ComputeFooterAggregates();
            foreach (C1DataColumn c in base.Columns)
            {
                if (((Column)c.Tag).FooterAggregate != AggregateTypes.None)
                {
                    c.FooterText = ((Column)c.Tag).FooterText;
                }
            }
        }

        /// <summary>
        /// Alt plus a header click toggles a single-column sort: Asc becomes Desc, and Desc or None
        /// becomes Asc. All other sorts are cleared.
        /// </summary>
        protected override void OnHeadClick(ColEventArgs e)
        {
            base.OnHeadClick(e);
            if (this.keyb.AltKeyDown)
            {
                Column c = (Column)e.Column.DataColumn.Tag;
                if (c != null)
                {
                    SortTypes s = (SortTypes)((c.SortType == SortTypes.Asc) ? SortTypes.Desc : SortTypes.Asc);
                    setSingleColSort(c, s);
                }
            }
        }

        /// <summary>
        /// Ticks the sort items that match the first selected column's current sort type before the
        /// submenu shows.
        /// </summary>
        private void tsSortColumn_DropDownOpening(object sender, EventArgs e)
        {
            if (base.SelectedCols != null && base.SelectedCols.Count > 0)
            {
                Column c = (Column)base.SelectedCols[0].Tag;
                this.tsSortNone.Checked = c.SortType == SortTypes.None;
                this.tsSortAsc.Checked = c.SortType == SortTypes.Asc;
                this.tsSortDesc.Checked = c.SortType == SortTypes.Desc;

                this.tsSingleSortDesc.Checked = c.SortType == SortTypes.Desc;
                this.tsSingleSortAsc.Checked = c.SortType == SortTypes.Asc;
            }
        }

        /// <summary>
        /// Applies the Asc or Desc value from the item's Tag as the only sort.
        /// </summary>
        private void tsSingleSort_Click(object sender, EventArgs e)
        {
            if (base.SelectedCols != null && base.SelectedCols.Count > 0)
            {
                Column c = (Column)base.SelectedCols[0].Tag;
                SortTypes s = (SortTypes)((ToolStripMenuItem)sender).Tag;
                this.setSingleColSort(c, s);
            }
        }

        /// <summary>
        /// Clears every column's sort, makes this column the first and only sort key, then rebuilds
        /// the view's sort.
        /// </summary>
        private void setSingleColSort(Column col, SortTypes sortType)
        {
            this.rpt.Columns.ClearSorting();
            col.SortType = sortType;
            col.SortOrder = 1;
            SortReport();
        }

        /// <summary>
        /// Keeps the report's column order the same as the grid's after the user drags a column.
        /// </summary>
        protected override void OnColMove(ColMoveEventArgs e)
        {
            base.OnColMove(e);
            this.rpt.Columns.Move((Column)e.Column.DataColumn.Tag, e.Position);
        }

        /// <summary>
        /// Right-clicking a column heading selects that column alone so the context menu works on
        /// it. Left-clicking a data row clears the column and row selections and moves to that row.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Right)
            {
                // A column hit with no row hit means the click was on the heading area.
                if (base.ColContaining(e.X) >= 0 && base.RowContaining(e.Y) < 0)
                {
                    base.Col = base.ColContaining(e.X);
                    base.MarqueeStyle = MarqueeEnum.NoMarquee;
                    base.SelectedRows.Clear();
                    base.SelectedCols.Clear();
                    base.SelectedCols.Add(base.Splits[0].DisplayColumns[base.Col].DataColumn);
                    base.Refresh();
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // A left-click outside any row only removes the marquee.
                if (base.RowContaining(e.Y) < 0)
                {
                    base.MarqueeStyle = MarqueeEnum.NoMarquee;
                }
                else
                {
                    base.SelectedCols.Clear();
                    base.SelectedRows.Clear();
                    base.Row = base.RowContaining(e.Y);
                    base.MarqueeStyle = MarqueeEnum.DottedRowBorder;
                    base.Refresh();
                }
            }
        }

        /// <summary>
        /// Dragging a column to or from the group bar goes through the same bookkeeping as the
        /// group-by menu.
        /// </summary>
        protected override void OnGroupColMove(GroupColMoveEventArgs e)
        {
            base.OnGroupColMove(e);
            this.onColumnGrouped(e.DataColumn, e.Position);
        }

        /// <summary>
        /// Records grouping on the Column, renumbers GroupingOrder for all grouped columns, then
        /// re-sorts. A position of zero or more means the column is being grouped at that position;
        /// a negative position means it is being ungrouped.
        /// </summary>
        private void onColumnGrouped(C1DataColumn DataColumn, int Position)
        {
            Column rc = (Column)DataColumn.Tag;
            if (Position >= 0)
            {
                DataColumn.GroupInfo.OutlineMode = OutlineModeEnum.StartCollapsed;
                // Grid grouping is added to any SQL grouping already there: Both stays Both,
                // SqlGrouping becomes Both, and anything else becomes GridGrouping.
                if (rc.GroupingType == GroupingTypes.Both)
                {
                    rc.GroupingType = GroupingTypes.Both;
                }
                else if (rc.GroupingType == GroupingTypes.SqlGrouping)
                {
                    rc.GroupingType = GroupingTypes.Both;
                }
                else
                {
                    rc.GroupingType = GroupingTypes.GridGrouping;
                }

                // The grid interval is translated to the report's; Default and any other value
                // give None.
                if (DataColumn.GroupInfo.Interval == C1.Win.C1TrueDBGrid.GroupIntervalEnum.Alphabetical)
                {
                    rc.GroupingInterval = GroupingIntervals.Alphabetical;
                }
                else if (DataColumn.GroupInfo.Interval == C1.Win.C1TrueDBGrid.GroupIntervalEnum.Month)
                {
                    rc.GroupingInterval = GroupingIntervals.Month;
                }
                else if (DataColumn.GroupInfo.Interval == C1.Win.C1TrueDBGrid.GroupIntervalEnum.Year)
                {
                    rc.GroupingInterval = GroupingIntervals.Year;
                }
                else
                {
                    rc.GroupingInterval = GroupingIntervals.None;
                }

                // Columns before the position keep orders 1 to Position, the new column takes
                // Position plus one, and columns from the position on move up by one. E.g.
                // grouping at 1 with [A, B] gives A 1, new 2, B 3.
                for (int i = 0; i < Position; i++)
                {
                    ((Column)base.GroupedColumns[i].Tag).GroupingOrder = i + 1;
                }
                rc.GroupingOrder = Position + 1;

                for (int i = Position; i < base.GroupedColumns.Count; i++)
                {
                    ((Column)base.GroupedColumns[i].Tag).GroupingOrder = i + 2;
                }

                // The new group header takes the report's group header style.
                C1DisplayColumn c = base.Splits[0].DisplayColumns[DataColumn];
                loadStyle(c.GroupHeaderStyle, (MATCH.ReportBuilder.Engine.Style)rpt.Styles["GRS"]);
            }
            else
            {
                // When ungrouping, the grid interval is reset and only the SQL part of the
                // grouping is kept.
                DataColumn.GroupInfo.Interval = GroupIntervalEnum.Default;
                if (rc.GroupingType == GroupingTypes.Both)
                {
                    rc.GroupingType = GroupingTypes.SqlGrouping;
                }
                else
                {
                    rc.GroupingType = GroupingTypes.None;
                }
                // Columns before the removed one keep their order, it gets 0, and later ones move
                // down by one. E.g. removing B from [A, B, C] gives A 1, B 0, C 2.
                int i = base.GroupedColumns.IndexOf(DataColumn);
                for (int j = 0; j < i; j++)
                {
                    ((Column)base.GroupedColumns[j].Tag).GroupingOrder = j + 1;
                }
                rc.GroupingOrder = 0;

                for (int j = i + 1; j < base.GroupedColumns.Count; j++)
                {
                    ((Column)base.GroupedColumns[j].Tag).GroupingOrder = j;
                }
            }
            // The view is re-sorted after every grouping change.
            SortReport();
        }

        /// <summary>
        /// Stores the new width on the Column so reloads and SortReport keep it.
        /// </summary>
        protected override void OnColResize(ColResizeEventArgs e)
        {
            base.OnColResize(e);
            ((Column)e.Column.DataColumn.Tag).Width = e.Column.Width;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Rebinds the grid to a fresh DataView and copies the report's column settings onto it. It
        /// does nothing unless IsFetchingData is Idle.
        /// </summary>
        private void bindGrid(DataView dv)
        {
            if (rpt.IsFetchingData == Engine.DBOperation.Idle)
            {
                // The filter bar is switched off while columns are cleared, then restored to its
                // earlier state.
                bool au = base.FilterBar;
                base.FilterBar = false;

                base.GroupedColumns.Clear();
                base.Columns.Clear();
                base.FilterBar = au;

                // After binding, base.Columns holds the columns of the new view.
                base.SetDataBinding(dv, "", false);

                // Every column starts collapsed, with a group header and footer, a single-select
                // filter dropdown and 15 extra pixels of width.
                foreach (C1DataColumn c in base.Columns)
                {
                    c.GroupInfo.Position = GroupPositionEnum.HeaderAndFooter;
                    c.GroupInfo.OutlineMode = OutlineModeEnum.StartCollapsed;
                    c.FilterDropdown = true;
                    c.FilterMultiSelect = false;
                    base.Splits[0].DisplayColumns[c].Width += 15;
                }

                // Report columns are matched to grid columns by caption. Filter-only and hidden
                // columns are skipped, and a visible column with no grid column throws.
                foreach (Column rc in rpt.Columns)
                {
                    if (!rc.IsFilterOnly && !rc.IsHidden)
                    {
                        C1DataColumn c = base.Columns[rc.Caption];
                        if (c == null) throw new Exception("Column not found");
                        c.Tag = rc;
                        // The report aggregate is mapped to the grid's, and footer text is shown
                        // only where a footer aggregate is set.
                        if (rc.AggregateType == AggregateTypes.Average)
                        {
                            c.Aggregate = AggregateEnum.Average;
                        }
                        else if (rc.AggregateType == AggregateTypes.Count)
                        {
                            c.Aggregate = AggregateEnum.Count;
                        }
                        else if (rc.AggregateType == AggregateTypes.Max)
                        {
                            c.Aggregate = AggregateEnum.Max;
                        }
                        else if (rc.AggregateType == AggregateTypes.Min)
                        {
                            c.Aggregate = AggregateEnum.Min;
                        }
                        else if (rc.AggregateType == AggregateTypes.Sum)
                        {
                            c.Aggregate = AggregateEnum.Sum;
                        }
                        else if (rc.AggregateType == AggregateTypes.None)
                        {
                            c.Aggregate = AggregateEnum.None;
                        }
                        c.NumberFormat = rc.Format;
                        if (rc.FooterAggregate != AggregateTypes.None)
                        {
                            c.FooterText = rc.FooterText;
                        }
                    }
                }

                // Grouped columns are re-added to the group bar, with their interval, in the order
                // the report returns them.
                string[] gc = rpt.Columns.GetGroupedColumnCaption();
                foreach (string s in gc)
                {
                    C1DataColumn dc = base.Columns[s];
                    Column rc = rpt.Columns[s];
                    if (rc.GroupingInterval == GroupingIntervals.Alphabetical)
                    {
                        dc.GroupInfo.Interval = GroupIntervalEnum.Alphabetical;
                    }
                    else if (rc.GroupingInterval == GroupingIntervals.Month)
                    {
                        dc.GroupInfo.Interval = GroupIntervalEnum.Month;
                    }
                    else if (rc.GroupingInterval == GroupingIntervals.Year)
                    {
                        dc.GroupInfo.Interval = GroupIntervalEnum.Year;
                    }
                    else
                    {
                        dc.GroupInfo.Interval = GroupIntervalEnum.Default;
                    }
                    base.GroupedColumns.Add(dc);
                }
                // Styles, borders and sort come last because they act on the columns just bound.
                loadStyles();
                this.SetReportBorderStyle(rpt.BorderStyle);
                SortReport();
            }
        }

        /// <summary>
        /// Fetches data and then binds it, under a lock on this control so a timer reload and a
        /// user reload do not interleave. Invoke runs bindGrid on the UI thread. CallDependentSP is
        /// passed on to GetDataSet.
        /// </summary>
        private void loadReport(bool CallDependentSP)
        {
            DataView dv;
            lock (this)
            {
                dv = this.rpt.GetDataSet(CallDependentSP);
                this.Invoke(new bindGrid(bindGrid), dv);
            }
        }

        /// <summary>
        /// Copies the report's styles to the grid and sets each column's width, heading color and
        /// alignment.
        /// </summary>
        private void loadStyles()
        {
            loadStyle(base.OddRowStyle, rpt.Styles["ORS"]);
            loadStyle(base.EvenRowStyle, rpt.Styles["ERS"]);
            loadStyle(base.PrintInfo.PageHeaderStyle, rpt.Styles["RHS"]);
            loadStyle(base.PrintInfo.PageFooterStyle, rpt.Styles["RFS"]);
            loadStyle(base.HeadingStyle, rpt.Styles["CHS"]);
            loadStyle(base.FooterStyle, rpt.Styles["CFS"]);
            foreach (C1DisplayColumn dc in base.Splits[0].DisplayColumns)
            {
                // Looks up the Column by its grid caption.
                Column rc = rpt.Columns[dc.DataColumn.Caption];
                dc.Style.Padding.Right = 0;
                loadStyle(dc.GroupHeaderStyle, rpt.Styles["GRS"]);
                // A width of zero or less means automatic, giving auto-size plus 15 pixels;
                // otherwise the stored width is used.
                if (rc.Width <= 0)
                {
                    dc.AutoSize();
                    dc.Width += 15;
                }
                else
                {
                    dc.Width = rc.Width;
                }
                // Sort arrows are cleared here, and SortReport puts them back.
                dc.HeadingStyle.ForeGroundPicturePosition = ForeGroundPicturePositionEnum.RightOfText;
                dc.HeadingStyle.ForegroundImage = null;
                // With legend colors on, custom column headings are red and filler column headings
                // are blue.
                if (rpt.UseLegendForeColor)
                {
                    if (rc.IsCustomColumn)
                    {
                        dc.HeadingStyle.ForeColor = Color.Red;
                    }
                    else if (rc.IsFillerColumn)
                    {
                        dc.HeadingStyle.ForeColor = Color.Blue;
                    }
                }

                dc.Style.HorizontalAlignment = this.getC1HorzAlign(rc.Alignment);
                // A report-wide heading alignment other than General wins; otherwise headings
                // follow the cell alignment. Footers and group headers always follow the cells.
                if (rpt.ColumnHeaderAlignment != Engine.StringAlignment.General)
                {
                    dc.HeadingStyle.HorizontalAlignment = this.getAlignment(rpt.ColumnHeaderAlignment);
                }
                else
                {
                    dc.HeadingStyle.HorizontalAlignment = dc.Style.HorizontalAlignment;
                }
                dc.FooterStyle.HorizontalAlignment = dc.Style.HorizontalAlignment;
                dc.GroupHeaderStyle.HorizontalAlignment = dc.Style.HorizontalAlignment;
            }

            // The printed header and footer are left aligned.
            base.PrintInfo.PageHeaderStyle.HorizontalAlignment = AlignHorzEnum.Near;
            base.PrintInfo.PageFooterStyle.HorizontalAlignment = AlignHorzEnum.Near;
        }

        /// <summary>
        /// Sync styles from Report to Grid.
        /// </summary>
        private void loadStyle(C1.Win.C1TrueDBGrid.Style C1Style, Engine.Style Style)
        {
            // Copies colors, gradient mode and font. Gradient mode is converted by enum name, so
            // the two enums must share names.
            if(C1Style==null) C1Style = new C1.Win.C1TrueDBGrid.Style();
            C1Style.ForeColor = Style.ForeColor;
            C1Style.BackColor = Style.BackColor1;
            C1Style.BackColor2 = Style.BackColor2;
            C1Style.GradientMode = (C1.Win.C1TrueDBGrid.GradientModeEnum)Enum.Parse(typeof(C1.Win.C1TrueDBGrid.GradientModeEnum),Style.GradientMode.ToString());
            C1Style.Font = Style.Font;
        }

        /// <summary>
        /// Maps report alignment to grid alignment; unknown values become General.
        /// </summary>
        private C1.Win.C1TrueDBGrid.AlignHorzEnum getC1HorzAlign(Engine.StringAlignment Align)
        {
            if (Align == Engine.StringAlignment.Center)
            {
                return AlignHorzEnum.Center;
            }
            else if (Align == Engine.StringAlignment.Far)
            {
                return AlignHorzEnum.Far;
            }
            else if (Align == Engine.StringAlignment.General)
            {
                return AlignHorzEnum.General;
            }
            else if (Align == Engine.StringAlignment.Near)
            {
                return AlignHorzEnum.Near;
            }
            else
            {
                return AlignHorzEnum.General;
            }
        }
        #endregion

        #region IReportViewer Members

        /// <summary>
        /// Public entry point from IReportViewer; same as loadReport.
        /// </summary>
        public void LoadReport(bool CallDependentSP)
        {
            loadReport(CallDependentSP);
        }

        #endregion

        #region Variable Declaration

        private IContainer components;

        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem deleteColumnToolStripMenuItem;
        private ToolStripMenuItem aggregateToolStripMenuItem;
        private ToolStripMenuItem noneToolStripMenuItem;
        private ToolStripMenuItem aVGToolStripMenuItem;
        private ToolStripMenuItem countToolStripMenuItem;
        private ToolStripMenuItem mAXToolStripMenuItem;
        private ToolStripMenuItem mINToolStripMenuItem;
        private ToolStripMenuItem sUMToolStripMenuItem;
        private ToolStripMenuItem groupByToolStripMenuItem;
        private ToolStripMenuItem mergeCellsInThisColumnToolStripMenuItem;
        private ToolStripMenuItem editColumnExpressionToolStripMenuItem;
        private ToolStripMenuItem textAlignmentToolStripMenuItem;
        private ToolStripMenuItem leftToolStripMenuItem;
        private ToolStripMenuItem centerToolStripMenuItem;
        private ToolStripMenuItem rightToolStripMenuItem;
        private ToolStripMenuItem changeSelectedColumnCaptionToolStripMenuItem;
        private ToolStripMenuItem roundOffByToolStripMenuItem;
        private ToolStripMenuItem grandTotalToolStripMenuItem;
        private ToolStripMenuItem specialGroupingToolStripMenuItem;
        private ToolStripMenuItem monthWiseToolStripMenuItem;
        private ToolStripMenuItem yearWiseToolStripMenuItem;
        private ToolStripMenuItem alphabeticalToolStripMenuItem;
        private ToolStripMenuItem colFormattingToolStripMenuItem;
        private ToolStripMenuItem autoSizeColumnWidthToolStripMenuItem;
        /// <summary>
        /// The attached report, set through ReportSource and read by most handlers.
        /// </summary>
        private Report rpt;

        private Bitmap bmpSortDn;
        private Bitmap bmpSortUp;
        private ToolStripMenuItem tsSortNone;
        private ToolStripMenuItem tsSortColumn;
        private ToolStripMenuItem menuItemGrandNone;
        private ToolStripMenuItem menuItemGrandAvg;
        private ToolStripMenuItem menuItemGrandCount;
        private ToolStripMenuItem menuItemGrandMax;
        private ToolStripMenuItem menuItemGrandMin;
        private ToolStripMenuItem menuItemGrandSum;
        private PrintDialog printDialog;
        /// <summary>
        /// Logo path cached by setLogo or set through LogoPath.
        /// </summary>
        private string logoPath;
        private ToolStripMenuItem tsFigureIn;
        private ToolStripMenuItem tsFigureIn_Normal;
        private ToolStripMenuItem tsFigureIn_Thousand;
        private ToolStripMenuItem tsFigureIn_Lakh;
        private ToolStripMenuItem tsFigureIn_Crore;
        private Thread thrdAutoRefresher;
        /// <summary>
        /// Non-null only while AutoRefresh is on.
        /// </summary>
        private System.Threading.Timer tmrAutoRefresher;
        private ToolStripMenuItem tsFigureIn_Million;
        private ToolStripMenuItem tsFigureIn_Billion;
        private Keyboard keyb;
        private ToolStripMenuItem tsMulitColSort;
        private ToolStripMenuItem tsSingleColSort;
        private ToolStripMenuItem tsSortAsc;
        private ToolStripMenuItem tsSortDesc;
        private ToolStripMenuItem tsSingleSortAsc;
        private ToolStripMenuItem tsSingleSortDesc;
        private ToolStripMenuItem baseColumnCaptionMenuItem;
        /// <summary>
        /// Backing field for AutoRefresh. It starts false, so the first assignment of true starts
        /// the timer.
        /// </summary>
        private bool autoRefresh = false;
        #endregion

        #region Auto Refresh
        /// <summary>
        /// Timer callback, run off the UI thread. It reloads the report through Invoke with
        /// CallDependentSP true, then raises AutoRefreshed on the UI thread. Exceptions are logged
        /// rather than rethrown, because an exception escaping a timer callback ends the process.
        /// </summary>
        private void autoRefresher(Object o)
        {
            try
            {
                // Created guards against calling Invoke before the handle exists or after the
                // control is gone.
                if (rpt != null && this.Created)
                {
                    autoLoadReport d = new autoLoadReport(loadReport);
                    if (rpt.IsFetchingData == 0) return;
                    this.Invoke(d, (object)true);

                    if (AutoRefreshed != null && this.Created)
                    {
                        this.Invoke(AutoRefreshed, this, EventArgs.Empty);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                //Do Nothing
            }
            catch (Exception ex)
            {
                Application.Logger.Write(ex);
            }
        }   
        #endregion

        #region InitializeComponent

        /// <summary>
        /// Designer setup: builds the context menu tree and wires the Click handlers for the
        /// aggregate, footer, round-off, sort and figure-in items. It also makes the grid read-only
        /// and docked, with alternating rows, column footers and the group-by view.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportViewer));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aggregateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.noneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aVGToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.countToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mAXToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mINToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sUMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupByToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mergeCellsInThisColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editColumnExpressionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textAlignmentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.leftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.centerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeSelectedColumnCaptionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.roundOffByToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.grandTotalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemGrandNone = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemGrandAvg = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemGrandCount = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemGrandMax = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemGrandMin = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemGrandSum = new System.Windows.Forms.ToolStripMenuItem();
            this.specialGroupingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.monthWiseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.yearWiseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alphabeticalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.colFormattingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoSizeColumnWidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSortColumn = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSortNone = new System.Windows.Forms.ToolStripMenuItem();
            this.tsMulitColSort = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSortAsc = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSortDesc = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSingleColSort = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSingleSortAsc = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSingleSortDesc = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFigureIn = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFigureIn_Normal = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFigureIn_Thousand = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFigureIn_Lakh = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFigureIn_Crore = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFigureIn_Million = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFigureIn_Billion = new System.Windows.Forms.ToolStripMenuItem();
            this.baseColumnCaptionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.deleteColumnToolStripMenuItem,
            this.aggregateToolStripMenuItem,
            this.groupByToolStripMenuItem,
            this.mergeCellsInThisColumnToolStripMenuItem,
            this.editColumnExpressionToolStripMenuItem,
            this.textAlignmentToolStripMenuItem,
            this.changeSelectedColumnCaptionToolStripMenuItem,
            this.roundOffByToolStripMenuItem,
            this.grandTotalToolStripMenuItem,
            this.specialGroupingToolStripMenuItem,
            this.colFormattingToolStripMenuItem,
            this.autoSizeColumnWidthToolStripMenuItem,
            this.tsSortColumn,
            this.tsFigureIn,
            this.baseColumnCaptionMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(231, 334);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            // 
            // deleteColumnToolStripMenuItem
            // 
            this.deleteColumnToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteColumnToolStripMenuItem.Image")));
            this.deleteColumnToolStripMenuItem.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.deleteColumnToolStripMenuItem.Name = "deleteColumnToolStripMenuItem";
            this.deleteColumnToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.deleteColumnToolStripMenuItem.Text = "Remove selected Column";
            this.deleteColumnToolStripMenuItem.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            // 
            // aggregateToolStripMenuItem
            // 
            this.aggregateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem,
            this.aVGToolStripMenuItem,
            this.countToolStripMenuItem,
            this.mAXToolStripMenuItem,
            this.mINToolStripMenuItem,
            this.sUMToolStripMenuItem});
            this.aggregateToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("aggregateToolStripMenuItem.Image")));
            this.aggregateToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.aggregateToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Black;
            this.aggregateToolStripMenuItem.Name = "aggregateToolStripMenuItem";
            this.aggregateToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.aggregateToolStripMenuItem.Text = "Column Aggregate";
            this.aggregateToolStripMenuItem.Visible = false;
            // 
            // noneToolStripMenuItem
            // 
            this.noneToolStripMenuItem.Name = "noneToolStripMenuItem";
            this.noneToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.noneToolStripMenuItem.Text = "None";
            this.noneToolStripMenuItem.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // aVGToolStripMenuItem
            // 
            this.aVGToolStripMenuItem.Name = "aVGToolStripMenuItem";
            this.aVGToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.aVGToolStripMenuItem.Text = "Average";
            this.aVGToolStripMenuItem.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // countToolStripMenuItem
            // 
            this.countToolStripMenuItem.Name = "countToolStripMenuItem";
            this.countToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.countToolStripMenuItem.Text = "Count";
            this.countToolStripMenuItem.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // mAXToolStripMenuItem
            // 
            this.mAXToolStripMenuItem.Name = "mAXToolStripMenuItem";
            this.mAXToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.mAXToolStripMenuItem.Text = "Maximum";
            this.mAXToolStripMenuItem.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // mINToolStripMenuItem
            // 
            this.mINToolStripMenuItem.Name = "mINToolStripMenuItem";
            this.mINToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.mINToolStripMenuItem.Text = "Minimum";
            this.mINToolStripMenuItem.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // sUMToolStripMenuItem
            // 
            this.sUMToolStripMenuItem.Name = "sUMToolStripMenuItem";
            this.sUMToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.sUMToolStripMenuItem.Text = "Sum";
            this.sUMToolStripMenuItem.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // groupByToolStripMenuItem
            // 
            this.groupByToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("groupByToolStripMenuItem.Image")));
            this.groupByToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Silver;
            this.groupByToolStripMenuItem.Name = "groupByToolStripMenuItem";
            this.groupByToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.groupByToolStripMenuItem.Text = "Group by selected column";
            // 
            // mergeCellsInThisColumnToolStripMenuItem
            // 
            this.mergeCellsInThisColumnToolStripMenuItem.Name = "mergeCellsInThisColumnToolStripMenuItem";
            this.mergeCellsInThisColumnToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.mergeCellsInThisColumnToolStripMenuItem.Text = "Merge Cells in selected column";
            // 
            // editColumnExpressionToolStripMenuItem
            // 
            this.editColumnExpressionToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("editColumnExpressionToolStripMenuItem.Image")));
            this.editColumnExpressionToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Black;
            this.editColumnExpressionToolStripMenuItem.Name = "editColumnExpressionToolStripMenuItem";
            this.editColumnExpressionToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.editColumnExpressionToolStripMenuItem.Text = "Edit Column Expression";
            this.editColumnExpressionToolStripMenuItem.Visible = false;
            // 
            // textAlignmentToolStripMenuItem
            // 
            this.textAlignmentToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.leftToolStripMenuItem,
            this.centerToolStripMenuItem,
            this.rightToolStripMenuItem});
            this.textAlignmentToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("textAlignmentToolStripMenuItem.Image")));
            this.textAlignmentToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Silver;
            this.textAlignmentToolStripMenuItem.Name = "textAlignmentToolStripMenuItem";
            this.textAlignmentToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.textAlignmentToolStripMenuItem.Text = "Text Alignment";
            // 
            // leftToolStripMenuItem
            // 
            this.leftToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("leftToolStripMenuItem.Image")));
            this.leftToolStripMenuItem.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.leftToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Silver;
            this.leftToolStripMenuItem.Name = "leftToolStripMenuItem";
            this.leftToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.leftToolStripMenuItem.Tag = "0";
            this.leftToolStripMenuItem.Text = "Left";
            // 
            // centerToolStripMenuItem
            // 
            this.centerToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("centerToolStripMenuItem.Image")));
            this.centerToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Silver;
            this.centerToolStripMenuItem.Name = "centerToolStripMenuItem";
            this.centerToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.centerToolStripMenuItem.Tag = "1";
            this.centerToolStripMenuItem.Text = "Center";
            // 
            // rightToolStripMenuItem
            // 
            this.rightToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("rightToolStripMenuItem.Image")));
            this.rightToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Silver;
            this.rightToolStripMenuItem.Name = "rightToolStripMenuItem";
            this.rightToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.rightToolStripMenuItem.Tag = "2";
            this.rightToolStripMenuItem.Text = "Right";
            // 
            // changeSelectedColumnCaptionToolStripMenuItem
            // 
            this.changeSelectedColumnCaptionToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("changeSelectedColumnCaptionToolStripMenuItem.Image")));
            this.changeSelectedColumnCaptionToolStripMenuItem.Name = "changeSelectedColumnCaptionToolStripMenuItem";
            this.changeSelectedColumnCaptionToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.changeSelectedColumnCaptionToolStripMenuItem.Text = "Change selected column Caption";
            // 
            // roundOffByToolStripMenuItem
            // 
            this.roundOffByToolStripMenuItem.Name = "roundOffByToolStripMenuItem";
            this.roundOffByToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.roundOffByToolStripMenuItem.Text = "Set Round Off Digits";
            this.roundOffByToolStripMenuItem.Click += new System.EventHandler(this.roundOffByToolStripMenuItem_Click);
            // 
            // grandTotalToolStripMenuItem
            // 
            this.grandTotalToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemGrandNone,
            this.menuItemGrandAvg,
            this.menuItemGrandCount,
            this.menuItemGrandMax,
            this.menuItemGrandMin,
            this.menuItemGrandSum});
            this.grandTotalToolStripMenuItem.Name = "grandTotalToolStripMenuItem";
            this.grandTotalToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.grandTotalToolStripMenuItem.Text = "Footer Aggregate";
            // 
            // menuItemGrandNone
            // 
            this.menuItemGrandNone.Name = "menuItemGrandNone";
            this.menuItemGrandNone.Size = new System.Drawing.Size(118, 22);
            this.menuItemGrandNone.Text = "&None";
            this.menuItemGrandNone.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // menuItemGrandAvg
            // 
            this.menuItemGrandAvg.Name = "menuItemGrandAvg";
            this.menuItemGrandAvg.Size = new System.Drawing.Size(118, 22);
            this.menuItemGrandAvg.Text = "&Average";
            this.menuItemGrandAvg.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // menuItemGrandCount
            // 
            this.menuItemGrandCount.Name = "menuItemGrandCount";
            this.menuItemGrandCount.Size = new System.Drawing.Size(118, 22);
            this.menuItemGrandCount.Text = "&Count";
            this.menuItemGrandCount.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // menuItemGrandMax
            // 
            this.menuItemGrandMax.Name = "menuItemGrandMax";
            this.menuItemGrandMax.Size = new System.Drawing.Size(118, 22);
            this.menuItemGrandMax.Text = "&Maximum";
            this.menuItemGrandMax.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // menuItemGrandMin
            // 
            this.menuItemGrandMin.Name = "menuItemGrandMin";
            this.menuItemGrandMin.Size = new System.Drawing.Size(118, 22);
            this.menuItemGrandMin.Text = "M&inimum";
            this.menuItemGrandMin.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // menuItemGrandSum
            // 
            this.menuItemGrandSum.Name = "menuItemGrandSum";
            this.menuItemGrandSum.Size = new System.Drawing.Size(118, 22);
            this.menuItemGrandSum.Text = "&Sum";
            this.menuItemGrandSum.Click += new System.EventHandler(this.setColumnAggregate_Click);
            // 
            // specialGroupingToolStripMenuItem
            // 
            this.specialGroupingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.monthWiseToolStripMenuItem,
            this.yearWiseToolStripMenuItem,
            this.alphabeticalToolStripMenuItem});
            this.specialGroupingToolStripMenuItem.Name = "specialGroupingToolStripMenuItem";
            this.specialGroupingToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.specialGroupingToolStripMenuItem.Text = "Special Grouping";
            // 
            // monthWiseToolStripMenuItem
            // 
            this.monthWiseToolStripMenuItem.Name = "monthWiseToolStripMenuItem";
            this.monthWiseToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.monthWiseToolStripMenuItem.Text = "Month Wise";
            // 
            // yearWiseToolStripMenuItem
            // 
            this.yearWiseToolStripMenuItem.Name = "yearWiseToolStripMenuItem";
            this.yearWiseToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.yearWiseToolStripMenuItem.Text = "Year Wise";
            // 
            // alphabeticalToolStripMenuItem
            // 
            this.alphabeticalToolStripMenuItem.Name = "alphabeticalToolStripMenuItem";
            this.alphabeticalToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.alphabeticalToolStripMenuItem.Text = "Alphabetical";
            // 
            // colFormattingToolStripMenuItem
            // 
            this.colFormattingToolStripMenuItem.Name = "colFormattingToolStripMenuItem";
            this.colFormattingToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.colFormattingToolStripMenuItem.Text = "Column Formatting";
            // 
            // autoSizeColumnWidthToolStripMenuItem
            // 
            this.autoSizeColumnWidthToolStripMenuItem.Name = "autoSizeColumnWidthToolStripMenuItem";
            this.autoSizeColumnWidthToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.autoSizeColumnWidthToolStripMenuItem.Text = "Auto size column width ";
            // 
            // tsSortColumn
            // 
            this.tsSortColumn.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsSortNone,
            this.tsMulitColSort,
            this.tsSingleColSort});
            this.tsSortColumn.Name = "tsSortColumn";
            this.tsSortColumn.Size = new System.Drawing.Size(230, 22);
            this.tsSortColumn.Text = "&Sort Column";
            // 
            // tsSortNone
            // 
            this.tsSortNone.Name = "tsSortNone";
            this.tsSortNone.Size = new System.Drawing.Size(140, 22);
            this.tsSortNone.Text = "&None";
            this.tsSortNone.Click += new System.EventHandler(this.setColumnSorting);
            // 
            // tsMulitColSort
            // 
            this.tsMulitColSort.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsSortAsc,
            this.tsSortDesc});
            this.tsMulitColSort.Name = "tsMulitColSort";
            this.tsMulitColSort.Size = new System.Drawing.Size(140, 22);
            this.tsMulitColSort.Text = "Multi Column";
            // 
            // tsSortAsc
            // 
            this.tsSortAsc.Name = "tsSortAsc";
            this.tsSortAsc.Size = new System.Drawing.Size(129, 22);
            this.tsSortAsc.Text = "&Ascending";
            this.tsSortAsc.Click += new System.EventHandler(this.setColumnSorting);
            // 
            // tsSortDesc
            // 
            this.tsSortDesc.Name = "tsSortDesc";
            this.tsSortDesc.Size = new System.Drawing.Size(129, 22);
            this.tsSortDesc.Text = "&Descending";
            this.tsSortDesc.Click += new System.EventHandler(this.setColumnSorting);
            // 
            // tsSingleColSort
            // 
            this.tsSingleColSort.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsSingleSortAsc,
            this.tsSingleSortDesc});
            this.tsSingleColSort.Name = "tsSingleColSort";
            this.tsSingleColSort.Size = new System.Drawing.Size(140, 22);
            this.tsSingleColSort.Text = "Single Column";
            // 
            // tsSingleSortAsc
            // 
            this.tsSingleSortAsc.Name = "tsSingleSortAsc";
            this.tsSingleSortAsc.Size = new System.Drawing.Size(129, 22);
            this.tsSingleSortAsc.Text = "&Ascending";
            this.tsSingleSortAsc.Click += new System.EventHandler(this.tsSingleSort_Click);
            // 
            // tsSingleSortDesc
            // 
            this.tsSingleSortDesc.Name = "tsSingleSortDesc";
            this.tsSingleSortDesc.Size = new System.Drawing.Size(129, 22);
            this.tsSingleSortDesc.Text = "&Descending";
            this.tsSingleSortDesc.Click += new System.EventHandler(this.tsSingleSort_Click);
            // 
            // tsFigureIn
            // 
            this.tsFigureIn.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsFigureIn_Normal,
            this.tsFigureIn_Thousand,
            this.tsFigureIn_Lakh,
            this.tsFigureIn_Crore,
            this.tsFigureIn_Million,
            this.tsFigureIn_Billion});
            this.tsFigureIn.Name = "tsFigureIn";
            this.tsFigureIn.Size = new System.Drawing.Size(230, 22);
            this.tsFigureIn.Text = "Figure In";
            // 
            // tsFigureIn_Normal
            // 
            this.tsFigureIn_Normal.CheckOnClick = true;
            this.tsFigureIn_Normal.Name = "tsFigureIn_Normal";
            this.tsFigureIn_Normal.Size = new System.Drawing.Size(121, 22);
            this.tsFigureIn_Normal.Tag = MATCH.ReportBuilder.Engine.FigureInEnum.Normal;
            this.tsFigureIn_Normal.Text = "&Normal";
            this.tsFigureIn_Normal.Click += new System.EventHandler(this.tsFigureIn_Click);
            // 
            // tsFigureIn_Thousand
            // 
            this.tsFigureIn_Thousand.CheckOnClick = true;
            this.tsFigureIn_Thousand.Name = "tsFigureIn_Thousand";
            this.tsFigureIn_Thousand.Size = new System.Drawing.Size(121, 22);
            this.tsFigureIn_Thousand.Tag = MATCH.ReportBuilder.Engine.FigureInEnum.Thousand;
            this.tsFigureIn_Thousand.Text = "&Thousand";
            this.tsFigureIn_Thousand.Click += new System.EventHandler(this.tsFigureIn_Click);
            // 
            // tsFigureIn_Lakh
            // 
            this.tsFigureIn_Lakh.CheckOnClick = true;
            this.tsFigureIn_Lakh.Name = "tsFigureIn_Lakh";
            this.tsFigureIn_Lakh.Size = new System.Drawing.Size(121, 22);
            this.tsFigureIn_Lakh.Tag = MATCH.ReportBuilder.Engine.FigureInEnum.Lakh;
            this.tsFigureIn_Lakh.Text = "&Lakh";
            this.tsFigureIn_Lakh.Click += new System.EventHandler(this.tsFigureIn_Click);
            // 
            // tsFigureIn_Crore
            // 
            this.tsFigureIn_Crore.CheckOnClick = true;
            this.tsFigureIn_Crore.Name = "tsFigureIn_Crore";
            this.tsFigureIn_Crore.Size = new System.Drawing.Size(121, 22);
            this.tsFigureIn_Crore.Tag = MATCH.ReportBuilder.Engine.FigureInEnum.Crore;
            this.tsFigureIn_Crore.Text = "&Crore";
            this.tsFigureIn_Crore.Click += new System.EventHandler(this.tsFigureIn_Click);
            // 
            // tsFigureIn_Million
            // 
            this.tsFigureIn_Million.CheckOnClick = true;
            this.tsFigureIn_Million.Name = "tsFigureIn_Million";
            this.tsFigureIn_Million.Size = new System.Drawing.Size(121, 22);
            this.tsFigureIn_Million.Tag = MATCH.ReportBuilder.Engine.FigureInEnum.Million;
            this.tsFigureIn_Million.Text = "&Million";
            this.tsFigureIn_Million.Click += new System.EventHandler(this.tsFigureIn_Click);
            // 
            // tsFigureIn_Billion
            // 
            this.tsFigureIn_Billion.CheckOnClick = true;
            this.tsFigureIn_Billion.Name = "tsFigureIn_Billion";
            this.tsFigureIn_Billion.Size = new System.Drawing.Size(121, 22);
            this.tsFigureIn_Billion.Tag = MATCH.ReportBuilder.Engine.FigureInEnum.Billion;
            this.tsFigureIn_Billion.Text = "&Billion";
            this.tsFigureIn_Billion.Click += new System.EventHandler(this.tsFigureIn_Click);
            // 
            // baseColumnCaptionMenuItem
            // 
            this.baseColumnCaptionMenuItem.BackColor = System.Drawing.SystemColors.Info;
            this.baseColumnCaptionMenuItem.Name = "baseColumnCaptionMenuItem";
            this.baseColumnCaptionMenuItem.Size = new System.Drawing.Size(230, 22);
            this.baseColumnCaptionMenuItem.Text = "toolStripMenuItem1";
            // 
            // ReportViewer
            // 
            this.AllowRowSizing = C1.Win.C1TrueDBGrid.RowSizingEnum.None;
            this.AllowUpdate = false;
            this.AlternatingRows = true;
            this.ColumnFooters = true;
            this.DataView = C1.Win.C1TrueDBGrid.DataViewEnum.GroupBy;
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupByCaption = "Group Bar: Drag a column header here to group by that column";
            this.Images.Add(((System.Drawing.Image)(resources.GetObject("$this.Images"))));
            this.MarqueeStyle = C1.Win.C1TrueDBGrid.MarqueeEnum.HighlightRow;
            this.PreviewInfo.Location = new System.Drawing.Point(0, 0);
            this.PreviewInfo.Size = new System.Drawing.Size(0, 0);
            this.PreviewInfo.ZoomFactor = 75D;
            this.PrintInfo.PageSettings = ((System.Drawing.Printing.PageSettings)(resources.GetObject("ReportViewer.PrintInfo.PageSettings")));
            this.PrintInfo.PrintEmptyGrid = true;
            this.PrintInfo.RepeatColumnFooters = true;
            this.PrintInfo.ShowSelection = false;
            this.RecordSelectors = false;
            this.Size = new System.Drawing.Size(434, 310);
            this.TabIndex = 34;
            this.Text = "dataGrid";
            this.PropBag = resources.GetString("$this.PropBag");
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region Utility Methods
        /// <summary>
        /// Makes the figure-in items exclusive by unchecking every other item in the same menu. It
        /// then stores the scale on the first selected Column and reloads the report so the values
        /// are scaled.
        /// </summary>
        private void tsFigureIn_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem ssender = (ToolStripMenuItem)sender;
            FigureInEnum value = (FigureInEnum)ssender.Tag;
            // Every item in the owning menu is cast to ToolStripMenuItem, so that menu must hold
            // only menu items.
            for (int i = 0; i < ssender.Owner.Items.Count; i++)
            {
                if (ssender.Owner.Items[i] != ssender)
                {
                    ((ToolStripMenuItem)ssender.Owner.Items[i]).Checked = false;
                }
            }

            Column c = (Column)base.SelectedCols[0].Tag;
            if (c != null)
            {
                c.FigureIn = value;
                this.loadReport(false);
            }
        }
        /// <summary>
        /// Multi-column sort: sets the chosen sort on the first selected Column. A newly sorted
        /// column gets the next order after the highest in use, e.g. 3 when orders 1 and 2 exist.
        /// Choosing None on a sorted column removes its sorting. The view is re-sorted even when
        /// nothing is selected.
        /// </summary>
        private void setColumnSorting(object sender, EventArgs e)
        {
            if (this.SelectedCols.Count > 0)
            {
                ToolStripMenuItem cms = (ToolStripMenuItem)sender;
                Column dc = (Column)this.SelectedCols[0].Tag;
                dc.SortType = (SortTypes)cms.Tag;
                if (dc.SortType != SortTypes.None && dc.SortOrder == 0)
                {
                    int MaxVal = 0;
                    foreach (Column rc in this.rpt.Columns)
                    {
                        if (rc.SortOrder > MaxVal) { MaxVal = rc.SortOrder; }
                    }
                    MaxVal++;
                    dc.SortOrder = MaxVal;
                }
                else if (dc.SortType == SortTypes.None && dc.SortOrder > 0)
                {
                    dc.RemoveSorting();
                }
            }
            this.SortReport();
        }
        /// <summary>
        /// Reapplies the report's styles and the logo, for use after style or preference changes.
        /// </summary>
        public void ReloadStyles()
        {
            loadStyles();
            setLogo();
        }
        /// <summary>
        /// With AllGroupedRows true, every expanded group row is collapsed. Otherwise only group
        /// rows directly above a data row, the innermost level, are collapsed.
        /// </summary>
        public void CollapseAll(bool AllGroupedRows)
        {
            if (AllGroupedRows)
            {
                for (int i = 0; i < base.Splits[0].Rows.Count; i++)
                {
                    if (base.Splits[0].Rows[i].RowType == RowTypeEnum.ExpandedGroupRow)
                    {
                        CollapseGroupRow(i);
                    }
                }
            }
            else
            {
                for (int i = 0; i < base.Splits[0].Rows.Count; i++)
                {
                    if ((base.Splits[0].Rows[i].RowType == RowTypeEnum.DataRow && i > 0) && (base.Splits[0].Rows[i - 1].RowType == RowTypeEnum.ExpandedGroupRow))
                    {
                        CollapseGroupRow(i - 1);
                    }
                }
            }
        }
        /// <summary>
        /// Expands each collapsed group row found while walking the rows.
        /// </summary>
        public void ExpandAll()
        {
            for (int i = 0; i < base.Splits[0].Rows.Count; i++)
            {
                if (base.Splits[0].Rows[i].RowType == RowTypeEnum.CollapsedGroupRow)
                {
                    ExpandGroupRow(i);
                }
            }
        }
        /// <summary>
        /// Single lines are the default. Horizontal borders keep only row dividers, vertical
        /// borders keep only column dividers, and no border removes both. The style is saved on the
        /// report.
        /// </summary>
        public void SetReportBorderStyle(ReportBorderStyleEnum BorderStyle)
        {
            LineStyleEnum hor = LineStyleEnum.Single;
            LineStyleEnum ver = LineStyleEnum.Single;
            if (BorderStyle == ReportBorderStyleEnum.HorizontalBorders)
            {
                ver = LineStyleEnum.None;
            }
            else if (BorderStyle == ReportBorderStyleEnum.VerticalBorders)
            {
                hor = LineStyleEnum.None;
            }
            else if (BorderStyle == ReportBorderStyleEnum.NoBorder)
            {
                ver = LineStyleEnum.None;
                hor = LineStyleEnum.None;
            }
            base.RowDivider.Style = hor;
            foreach (C1DisplayColumn dc in base.Splits[0].DisplayColumns)
            {
                dc.ColumnDivider.Style = ver;
            }
            rpt.BorderStyle = BorderStyle;
        }
        /// <summary>
        /// Rebuilds the DataView sort from the report's sorted columns and sets heading arrows and
        /// widths; e.g. A ascending then B descending gives "A ASC,B DESC". Any sort type other
        /// than Asc is written as DESC.
        /// </summary>
        public void SortReport()
        {
            DataView dv = (DataView)base.DataSource;
            string sortExpression = string.Empty;

            // All arrows are cleared first so columns that are no longer sorted lose theirs.
            foreach (C1DisplayColumn dc in base.Splits[0].DisplayColumns)
            {
                dc.HeadingStyle.ForegroundImage = null;
            }

            string[] sortColumns = rpt.Columns.GetSortedColumnCaption();
            foreach (string s in sortColumns)
            {
                Column c = rpt.Columns[s];
                C1DisplayColumn dc = base.Splits[0].DisplayColumns[s];

                // With arrows shown, the width is the stored width plus the arrow bitmap's width
                // so the arrow fits; otherwise the stored width is restored.
                if (rpt.ShowSortDirection)
                {
                    if (c.SortType == SortTypes.Asc)
                    {
                        dc.HeadingStyle.ForegroundImage = (Image)this.bmpSortUp;
                        dc.Width = c.Width + this.bmpSortDn.Width;
                    }
                    else if (c.SortType == SortTypes.Desc)
                    {
                        dc.HeadingStyle.ForegroundImage = (Image)this.bmpSortDn;
                        dc.Width = c.Width + this.bmpSortUp.Width;
                    }
                }
                else
                {
                    dc.Width = c.Width;
                }

                sortExpression = sortExpression + s + " " + (rpt.Columns[s].SortType == SortTypes.Asc ? "ASC" : "DESC") + ",";
            }

            // The trailing comma is removed; with no sorted columns the sort is empty.
            sortExpression = sortExpression.TrimEnd(new char[] { ',' });
            dv.Sort = sortExpression;

            this.Cursor = Cursors.Arrow;
            this.UseWaitCursor = false;
        }
        /// <summary>
        /// Empties every column's filter text.
        /// </summary>
        public void ClearFilters()
        {
            foreach (C1DataColumn dc in base.Columns)
            {
                dc.FilterText = "";
            }
        }

        /// <summary>
        /// Edits rounding in a dialog and reloads on OK so the values are rounded again.
        /// </summary>
        private void roundOffByToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (base.SelectedCols.Count > 0)
            {
                Column rc = (Column)base.SelectedCols[0].Tag;
                FrmRoundOff f = new FrmRoundOff(rc);
                if (f.ShowDialog() == DialogResult.OK)
                {
                    this.LoadReport(false);
                }
            }
        }

        /// <summary>
        /// Shows a print dialog without print-to-file and refreshes the header and footer from the
        /// report when one is attached. On OK it prints with the chosen printer settings.
        /// </summary>
        public void Print()
        {
            printDialog.Reset();
            printDialog.AllowPrintToFile = false;
            if(rpt != null) rpt.SetViewerHeaderFooter(this);

            if (printDialog.ShowDialog() == DialogResult.OK)
            {
                base.PrintInfo.Print(printDialog.PrinterSettings);
            }
        }
        #endregion
    }
}
