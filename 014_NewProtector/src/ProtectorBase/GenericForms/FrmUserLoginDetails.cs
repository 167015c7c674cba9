/*
 * Shows a user's last successful login, last logout and last failed login in a ucLoginDetails
 * control, and remembers where the window was placed. The constructor reads the first row of each
 * of two tables into formatted strings. Load pushes these into the control and restores the saved
 * position, and FormClosing stores the position again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using NewProtector;
using MatchCommon;
using System.Transactions;


namespace ProtectorBase.GenericForms
{
	/// <summary>
	/// Summary description for frmUserLoginDetails.
	/// </summary>
	public class FrmUserLoginDetails : System.Windows.Forms.Form
	{
		
		private string UserId = string.Empty;
		private string AttemptLoginTime = string.Empty;
		private string IPAddress = string.Empty;
		private string LogoutTime = string.Empty;
		private string LastFailedLogin = string.Empty;
		private string FailedIPAddress = string.Empty;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel pnlSearch;
		private MatchCommon.UserControls.ucLoginDetails ucLoginDetails1;

		public FrmUserLoginDetails(DataTable ds_UserInfo,DataTable ds_UserInfo1)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// An empty table leaves the user, time and IP fields as empty strings, which Load
			// shows as blanks.
			if(ds_UserInfo.Rows.Count>0)
			{
				UserId = ds_UserInfo.Rows[0][2].ToString();
				// Column 0 is the login time, column 2 the user and column 3 the IP. The format
				// puts the day first and uses a 12-hour clock with AM or PM.
				AttemptLoginTime = Convert.ToDateTime(ds_UserInfo.Rows[0][0]).ToString("dd-MM-yyyy hh:mm:ss tt");
			    IPAddress = ds_UserInfo.Rows[0][3].ToString();
				if (ds_UserInfo.Rows[0][1] != DBNull.Value)
				{
					LogoutTime = Convert.ToDateTime(ds_UserInfo.Rows[0][1]).ToString("dd-MM-yyyy hh:mm:ss tt");
				}
			}

			if(ds_UserInfo1.Rows.Count>0)
			{
				// A null failure time leaves LastFailedLogin empty, while column 5 is still read
				// as the IP. Load then shows neither.
				if (ds_UserInfo1.Rows[0][4] != DBNull.Value)
				{
					LastFailedLogin  = Convert.ToDateTime(ds_UserInfo1.Rows[0][4]).ToString("dd-MM-yyyy hh:mm:ss tt");
				}
				FailedIPAddress = ds_UserInfo1.Rows[0][5].ToString();
			}
		}

		private void frmUserLoginDetails_Load(object sender, System.EventArgs e)
		{
			ucLoginDetails1.UserID  = this.UserId;
			// The IP is added in braces only when a time exists, so a missing login gives an empty
			// line rather than a bare IP label.
			if(AttemptLoginTime=="")
			{
				ucLoginDetails1.LastSuccLogin =""; 
			}
			else
			{
				ucLoginDetails1.LastSuccLogin = AttemptLoginTime +" {IP : "+IPAddress+"}"; 
			}
			ucLoginDetails1.LastSuccLogout = LogoutTime;
			if(LastFailedLogin=="")
			{
				ucLoginDetails1.LastFailedLogin =""; 
			}
			else
			{
				ucLoginDetails1.LastFailedLogin = LastFailedLogin+" {IP : "+FailedIPAddress+"}"; 
			}
			// Called after all four properties are set, so the control shows the final values.
			ucLoginDetails1.PopulateControls();
			string Location = MatchCommon.CLocalConfigHelper.Instance.GetConfig("frmUserLoginDetails_location");
			if(!string.IsNullOrEmpty(Location))
			{
				this.StartPosition = FormStartPosition.Manual;
				// The setting holds "X,Y"; for example "120,80" puts the window 120 from the left
				// and 80 from the top. StartPosition must be Manual, or the designer's
				// CenterScreen would override it.
				string[] arrLocation = Location.Split(',');
				this.Location = new Point(Convert.ToInt32(arrLocation[0]),Convert.ToInt32(arrLocation[1]));
			}

		}

		private void frmUserLoginDetails_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Saves the current position in the same "X,Y" form that Load reads.
			MatchCommon.CLocalConfigHelper.Instance.UpdateConfig("frmUserLoginDetails_location",this.Location.X + "," + this.Location.Y);
		}

		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.pnlSearch = new System.Windows.Forms.Panel();
            this.ucLoginDetails1 = new MatchCommon.UserControls.ucLoginDetails();
            this.pnlSearch.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlSearch
            // 
            this.pnlSearch.Controls.Add(this.ucLoginDetails1);
            this.pnlSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSearch.Location = new System.Drawing.Point(0, 0);
            this.pnlSearch.Name = "pnlSearch";
            this.pnlSearch.Size = new System.Drawing.Size(436, 136);
            this.pnlSearch.TabIndex = 3;
            // 
            // ucLoginDetails1
            // 
            this.ucLoginDetails1.LastFailedLogin = "";
            this.ucLoginDetails1.LastSuccLogin = "";
            this.ucLoginDetails1.LastSuccLogout = "";
            this.ucLoginDetails1.Location = new System.Drawing.Point(9, 9);
            this.ucLoginDetails1.Name = "ucLoginDetails1";
            this.ucLoginDetails1.Size = new System.Drawing.Size(417, 117);
            this.ucLoginDetails1.TabIndex = 0;
            this.ucLoginDetails1.UserID = "";
            // 
            // frmUserLoginDetails
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(436, 136);
            this.Controls.Add(this.pnlSearch);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUserLoginDetails";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Login Details";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmUserLoginDetails_FormClosing);
            this.Load += new System.EventHandler(this.frmUserLoginDetails_Load);
            this.pnlSearch.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
