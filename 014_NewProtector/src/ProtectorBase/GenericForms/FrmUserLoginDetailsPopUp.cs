/*
 * Shows a faint tool-window pop-up with a user's last login, logout and failed login, and closes
 * it on a timer unless the mouse moves over it. The constructor reads the two tables, sets the
 * timer interval and starts the timer. Load fills the ucLoginDetails control, with or without IP
 * addresses. The mouse-enter handler, hooked to the form, panel and control, stops the timer for
 * good.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using NewProtector;
using MatchCommon;
using System.Transactions;

namespace ProtectorBase.GenericForms
{
	/// <summary>
	/// Summary description for FrmUserLoginDetailsPopUp.
	/// </summary>
	public class FrmUserLoginDetailsPopUp : System.Windows.Forms.Form
	{
		private string UserId = string.Empty;
        private string AttemptLoginTime = string.Empty;
		private string IPAddress = string.Empty;
		private string LogoutTime = string.Empty;
		private string LastFailedLogin = string.Empty;
		private string FailedIPAddress = string.Empty;
        /// <summary>
        /// Taken from the constructor argument only when the first table has rows; otherwise it
        /// stays false and no IPs are shown.
        /// </summary>
        private bool ShowIPAddress;
        /// <summary>
        /// Set once the mouse has stopped the timer. Nothing clears it, so the pop-up then stays
        /// open until it is closed by hand.
        /// </summary>
        private bool m_TimperStopped;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Timer timerCloser;
		private MatchCommon.UserControls.ucLoginDetails ucLoginDetails1;
		private System.Windows.Forms.Panel pnlSearch;

		public FrmUserLoginDetailsPopUp(DataTable ds_UserInfo , DataTable ds_UserInfo1, int secondTS, bool showIPAddress , string UserName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // The passed user name is kept when the first table is empty; a row replaces it with
            // column 2.
            UserId = UserName;
            if (ds_UserInfo.Rows.Count > 0)
            {
                ShowIPAddress = showIPAddress;
                UserId = ds_UserInfo.Rows[0][2].ToString();
                AttemptLoginTime = Convert.ToDateTime(ds_UserInfo.Rows[0][0]).ToString("dd-MM-yyyy hh:mm:ss tt");
                IPAddress = ds_UserInfo.Rows[0][3].ToString();
                if (ds_UserInfo.Rows[0][1] != DBNull.Value)
                {
                    LogoutTime = Convert.ToDateTime(ds_UserInfo.Rows[0][1]).ToString("dd-MM-yyyy hh:mm:ss tt");
                }
            }

			if (ds_UserInfo1.Rows.Count>0)
			{
                if (ds_UserInfo1.Rows[0][4] != DBNull.Value)
                {
                    LastFailedLogin = Convert.ToDateTime(ds_UserInfo1.Rows[0][4]).ToString("dd-MM-yyyy hh:mm:ss tt");
                }
				FailedIPAddress = ds_UserInfo1.Rows[0][5].ToString();
			}

			// MouseEnter fires only on the control under the pointer, so the panel and the user
			// control are hooked as well. The form's own handler is wired in InitializeComponent.
			this.pnlSearch.MouseEnter += new EventHandler(FrmUserLoginDetailsPopUp_MouseEnter);
			this.ucLoginDetails1.MouseEnter +=new EventHandler(FrmUserLoginDetailsPopUp_MouseEnter);


			// secondTS is in seconds, so 5 gives 5000 ms. Zero or a negative value keeps the
			// designer's 10000 ms.
			if(secondTS>0)
			{
				this.timerCloser.Interval = secondTS * 1000;
			}

			this.timerCloser.Enabled = true;
			this.timerCloser.Start();
		}

		private void FrmUserLoginDetailsPopUp_Load(object sender, System.EventArgs e)
		{
			ucLoginDetails1.UserID  = UserId;
            // Without IPs the plain times are shown, so a missing time stays empty either way.
            if (ShowIPAddress)
            {
                if (AttemptLoginTime == "")
                {
                    ucLoginDetails1.LastSuccLogin = "";
                }
                else
                {
                    ucLoginDetails1.LastSuccLogin = AttemptLoginTime + " {IP : " + IPAddress + "}";
                }
                if (LastFailedLogin == "")
                {
                    ucLoginDetails1.LastFailedLogin = "";
                }
                else
                {
                    ucLoginDetails1.LastFailedLogin = LastFailedLogin + " {IP : " + FailedIPAddress + "}";
                }
            }
            else
            {
                ucLoginDetails1.LastSuccLogin = AttemptLoginTime;
                ucLoginDetails1.LastFailedLogin = LastFailedLogin;
            }
			ucLoginDetails1.LastSuccLogout = LogoutTime;
			ucLoginDetails1.PopulateControls();
		}

		/// <summary>
		/// The first tick closes the form; the timer is not stopped beforehand.
		/// </summary>
		private void timerCloser_Tick(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void FrmUserLoginDetailsPopUp_MouseEnter(object sender, EventArgs e)
		{
			// The flag keeps later mouse entries from calling Stop again.
			if(!m_TimperStopped)
			{
				this.timerCloser.Stop();
				m_TimperStopped = true;
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.components = new System.ComponentModel.Container();
            this.timerCloser = new System.Windows.Forms.Timer(this.components);
			this.pnlSearch = new System.Windows.Forms.Panel();
			this.ucLoginDetails1 = new MatchCommon.UserControls.ucLoginDetails();
			this.pnlSearch.SuspendLayout();
			this.SuspendLayout();
			// 
			// timerCloser
			// 
			this.timerCloser.Interval = 10000;
			this.timerCloser.Tick += new System.EventHandler(this.timerCloser_Tick);
			// 
			// pnlSearch
			// 
			this.pnlSearch.Controls.Add(this.ucLoginDetails1);
			this.pnlSearch.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlSearch.Location = new System.Drawing.Point(0, 0);
			this.pnlSearch.Name = "pnlSearch";
			this.pnlSearch.Size = new System.Drawing.Size(426, 98);
			this.pnlSearch.TabIndex = 4;
			// 
			// ucLoginDetails1
			// 
			this.ucLoginDetails1.LastFailedLogin = "";
			this.ucLoginDetails1.LastSuccLogin = "";
			this.ucLoginDetails1.LastSuccLogout = "";
			this.ucLoginDetails1.Location = new System.Drawing.Point(10, 10);
			this.ucLoginDetails1.Name = "ucLoginDetails1";
			this.ucLoginDetails1.Size = new System.Drawing.Size(414, 78);
			this.ucLoginDetails1.TabIndex = 0;
			this.ucLoginDetails1.UserID = "";
			// 
			// FrmUserLoginDetailsPopUp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(426, 90);
			this.Controls.Add(this.pnlSearch);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmUserLoginDetailsPopUp";
			this.Opacity = 0.2D;
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Load += new System.EventHandler(this.FrmUserLoginDetailsPopUp_Load);
			this.MouseEnter += new System.EventHandler(this.FrmUserLoginDetailsPopUp_MouseEnter);
			this.pnlSearch.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
