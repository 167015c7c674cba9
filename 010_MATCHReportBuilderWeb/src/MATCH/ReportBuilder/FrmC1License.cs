/*
 * Windows Forms form holding a C1TrueDBGrid, a C1XLBook and a label; its constructor only runs
 * InitializeComponent, and the form has no behaviour of its own.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms; 
using C1.Win.C1TrueDBGrid;
using C1.C1Excel;

namespace MATCH.ReportBuilder
{
	public class FrmC1License : System.Windows.Forms.Form 
	{
		private System.ComponentModel.IContainer components;
		private C1.Win.C1TrueDBGrid.C1TrueDBGrid c1TrueDBGrid1;
		/// <summary>
		/// Created in InitializeComponent but, unlike the grid and the label, never added to
		/// Controls.
		/// </summary>
		private C1.C1Excel.C1XLBook c1XLBook1;
		private System.Windows.Forms.Label label1;

		protected override void Dispose( bool disposing )
		{
			if( disposing ) // dispose of all componenets in container.
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{ 
            System.ComponentModel.ComponentResourceManager c = new System.ComponentModel.ComponentResourceManager(typeof(FrmC1License));
            c1TrueDBGrid1 = new C1.Win.C1TrueDBGrid.C1TrueDBGrid();
            c1XLBook1 = new C1.C1Excel.C1XLBook();
            label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(c1TrueDBGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // c1TrueDBGrid1
            // 
            this.c1TrueDBGrid1.GroupByCaption = "Drag a column header here to group by that column";
            ((C1.Win.C1TrueDBGrid.BaseGrid.Frame)(this.c1TrueDBGrid1)).Images.Add(((System.Drawing.Image)(c.GetObject("c1TrueDBGrid1.Images"))));
            this.c1TrueDBGrid1.Location = new System.Drawing.Point(12, 127);
            this.c1TrueDBGrid1.Name = "c1TrueDBGrid1";
            this.c1TrueDBGrid1.PreviewInfo.Location = new System.Drawing.Point(0, 0);
            this.c1TrueDBGrid1.PreviewInfo.Size = new System.Drawing.Size(0, 0);
            this.c1TrueDBGrid1.PreviewInfo.ZoomFactor = 75;
            this.c1TrueDBGrid1.PrintInfo.PageSettings = ((System.Drawing.Printing.PageSettings)(c.GetObject("c1TrueDBGrid1.PrintInfo.PageSettings")));
            this.c1TrueDBGrid1.Size = new System.Drawing.Size(75, 23);
            this.c1TrueDBGrid1.TabIndex = 0;
            this.c1TrueDBGrid1.Text = "c1TrueDBGrid1";
            ((C1.Win.C1TrueDBGrid.BaseGrid.Frame)(this.c1TrueDBGrid1)).PropBag = c.GetString("c1TrueDBGrid1.PropBag");
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(268, 51);
            this.label1.TabIndex = 1;
            this.label1.Text = "This Form is only for the prupose of C1 Components registration";
            // 
            // FrmC1License
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.c1TrueDBGrid1);
            this.Name = "FrmC1License";
            this.Text = "FrmC1License";
            ((System.ComponentModel.ISupportInitialize)(this.c1TrueDBGrid1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		public FrmC1License()
		{
			InitializeComponent();
		}
	}
}
