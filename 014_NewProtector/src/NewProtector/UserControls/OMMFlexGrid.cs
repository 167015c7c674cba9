/*
 * Presets a grid control as a read-only list that selects whole rows. After designer
 * initialization, the parameterless constructor applies a style string and a set of behaviour
 * properties. The container constructor only registers the grid with the container and runs
 * InitializeComponent, so grids built that way keep the base defaults. Dispose releases the
 * designer container before the base grid.
 */
using System.ComponentModel;

namespace NewProtector.UserControls
{
    public class OMMFlexGrid : C1.Win.C1FlexGrid.C1FlexGrid
    {
        // Required designer variable.
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The StyleInfo string holds tab-separated named styles, such as Normal, Fixed, Highlight
        /// and Subtotal0 to Subtotal5, each followed by its property list.
        /// </summary>
        public OMMFlexGrid() : base()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            //INITIALIZE C1FlexGrid Style
            this.StyleInfo = "Normal{Font:Microsoft Sans Serif, 8.25pt;Border:Flat,1,Silver,Both;}\tAlternate{}\tFixed{BackColor:Control;ForeColor:ControlText;BackgroundImage:AAEAAAD/////AQAAAAAAAAAMAgAAAFFTeXN0ZW0uRHJhd2luZywgVmVyc2lvbj0yLjAuMC4wLCBDdWx0dXJlPW5ldXRyYWwsIFB1YmxpY0tleVRva2VuPWIwM2Y1ZjdmMTFkNTBhM2EFAQAAABVTeXN0ZW0uRHJhd2luZy5CaXRtYXABAAAABERhdGEHAgIAAAAJAwAAAA8DAAAAuwAAAAKJUE5HDQoaCgAAAA1JSERSAAAACAAAABAIAgAAAKToqSoAAAABc1JHQgCuzhzpAAAABGdBTUEAALGPC/xhBQAAACBjSFJNAAB6JgAAgIQAAPoAAACA6AAAdTAAAOpgAAA6mAAAF3CculE8AAAAOUlEQVQoU3XBUQqAIBQAwe3+p5RQUZLQKN6nF2hnjojg1yd4BY9gCabgFgzBJeiCJqiCIsiCU5DEBlmdTqmV5MX5AAAAAElFTkSuQmCCCw==;BackgroundImageLayout:TileStretch;}\tHighlight{BackColor:AliceBlue;ForeColor:Black;}\tFocus{BackColor:AliceBlue;ForeColor:Black;TextEffect:Flat;}\tEditor{}\tSearch{BackColor:AliceBlue;ForeColor:Black;}\tFrozen{BackColor:Beige;}\tNewRow{}\tEmptyArea{BackColor:AppWorkspace;Border:Flat,1,ControlDarkDark,Both;}\tSelectedColumnHeader{}\tSelectedRowHeader{Border:Flat,1,MidnightBlue,Both;}\tGrandTotal{BackColor:Black;ForeColor:White;}\tSubtotal0{BackColor:ControlDarkDark;ForeColor:White;}\tSubtotal1{BackColor:ControlDarkDark;ForeColor:White;}\tSubtotal2{BackColor:ControlDarkDark;ForeColor:White;}\tSubtotal3{BackColor:ControlDarkDark;ForeColor:White;}\tSubtotal4{BackColor:ControlDarkDark;ForeColor:White;}\tSubtotal5{BackColor:ControlDarkDark;ForeColor:White;}\t";

            //Default Properties
            this.Rows.Count = 3;
            // No fixed column, so no header column appears at the left.
            this.Cols.Fixed = 0;
            // Editing, adding and deleting are all off, which makes the grid display-only;
            // EditOptions below clears the remaining edit behaviours.
            this.AllowEditing = false;
            this.FocusRect = C1.Win.C1FlexGrid.FocusRectEnum.None;
            this.AllowAddNew = false;
            this.AllowDelete = false;
            // Users may resize columns but not rows, and may sort by one column at a time.
            this.AllowResizing = C1.Win.C1FlexGrid.AllowResizingEnum.Columns;
            this.AllowSorting = C1.Win.C1FlexGrid.AllowSortingEnum.SingleColumn;
            this.AllowFreezing = C1.Win.C1FlexGrid.AllowFreezingEnum.Both;
            this.AutoSearch = C1.Win.C1FlexGrid.AutoSearchEnum.FromTop;
            this.EditOptions = C1.Win.C1FlexGrid.EditFlags.None;
            this.KeyActionTab = C1.Win.C1FlexGrid.KeyActionEnum.MoveAcross;
            // Clicking selects whole rows, which fits with the FocusRect of None that hides the
            // single-cell focus box.
            this.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.Row;
            // Custom leaves the appearance to the styles defined in StyleInfo rather than a
            // built-in theme.
            this.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
        }    

        /// <summary>
        /// Gets none of the presets above; a grid created this way shows the base control's
        /// defaults.
        /// </summary>
        public OMMFlexGrid(IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose call releases the container; a finalizer pass goes straight
            // to the base.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {            
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
