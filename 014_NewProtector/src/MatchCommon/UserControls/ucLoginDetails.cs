/*
 * A user control shows a user ID and three login-history strings next to bold captions, and closes
 * the form that hosts it when OK is clicked. Callers first set the four string properties, then
 * call PopulateControls to copy them into the value labels. Setting a property does not change
 * what is on screen by itself. All four values start as empty strings, so the value labels stay
 * blank until they are populated.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MatchCommon.UserControls
{
	public class ucLoginDetails : UserControl
	{
	
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblWelcome;		
		private System.Windows.Forms.Label lblLastSuccLogin;
		private System.Windows.Forms.Label lblLastSuccLogout;
		private System.Windows.Forms.Label lblLastFailedLogin;
		private System.Windows.Forms.Label lblWelcomeText;
		private System.Windows.Forms.Label lblLastSuccLoginText;
		private System.Windows.Forms.Label lblLastSuccLogoutText;
		private System.Windows.Forms.Label lblLastFailedLoginText;
		private System.Windows.Forms.Button BtnOK;
		
		/// <summary>
		/// These backing fields start empty, so calling PopulateControls before any property is set
		/// leaves every value label blank.
		/// </summary>
		private string s_UserID = String.Empty;
		private string s_LastSuccLogin = string.Empty;
		private string s_LastSuccLogout = string.Empty;
		private string s_LastFailedLogin = string.Empty;

		public ucLoginDetails()
		{
			// This call is required by the designer.
			InitializeComponent();
		}

		public string UserID
		{
			get
			{
				return s_UserID;
			}
			set
			{
				s_UserID = value;			
			}
		}

		public string LastSuccLogin
		{
			get
			{
				return s_LastSuccLogin;
			}
			set
			{
				s_LastSuccLogin = value;			
			}
		}
		public string LastSuccLogout
		{
			get
			{
				return s_LastSuccLogout;
			}
			set
			{
				s_LastSuccLogout = value;			
			}
		}
		public string LastFailedLogin
		{
			get
			{
				return s_LastFailedLogin;
			}
			set
			{
				s_LastFailedLogin = value;			
			}
		}


		private void ucLoginDetails_Load(object sender, System.EventArgs e)
		{
		
		}

	
		/// <summary>
		/// Call this after setting the properties, and again after any later change, because the
		/// setters do not refresh the labels.
		/// </summary>
		public void PopulateControls()
		{
			lblWelcomeText.Text= s_UserID;
			lblLastSuccLoginText.Text=s_LastSuccLogin;
			lblLastSuccLogoutText.Text=s_LastSuccLogout;
			lblLastFailedLoginText.Text=s_LastFailedLogin;
		}

		/// <summary>
		/// The OK button closes and then disposes the form hosting this control, and disposing a
		/// form disposes the controls it contains, this one included.
		/// </summary>
		private void BtnOK_Click(object sender, System.EventArgs e)
		{
			Form f = this.FindForm();
			f.Close();
			f.Dispose();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is released only on explicit disposal, not when disposing is
			// false.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblWelcome = new System.Windows.Forms.Label();
			this.lblLastSuccLogin = new System.Windows.Forms.Label();
			this.lblLastSuccLogout = new System.Windows.Forms.Label();
			this.lblLastFailedLogin = new System.Windows.Forms.Label();
			this.lblWelcomeText = new System.Windows.Forms.Label();
			this.lblLastSuccLoginText = new System.Windows.Forms.Label();
			this.lblLastSuccLogoutText = new System.Windows.Forms.Label();
			this.lblLastFailedLoginText = new System.Windows.Forms.Label();
			this.BtnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblWelcome
			// 
			this.lblWelcome.AutoSize = true;
			this.lblWelcome.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblWelcome.ForeColor = System.Drawing.Color.Black;
			this.lblWelcome.Location = new System.Drawing.Point(5, 3);
			this.lblWelcome.Name = "lblWelcome";
			this.lblWelcome.Size = new System.Drawing.Size(60, 14);
			this.lblWelcome.TabIndex = 0;
			this.lblWelcome.Text = "Welcome :";
			// 
			// lblLastSuccLogin
			// 
			this.lblLastSuccLogin.AutoSize = true;
			this.lblLastSuccLogin.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLastSuccLogin.ForeColor = System.Drawing.Color.Black;
			this.lblLastSuccLogin.Location = new System.Drawing.Point(5, 22);
			this.lblLastSuccLogin.Name = "lblLastSuccLogin";
			this.lblLastSuccLogin.Size = new System.Drawing.Size(116, 14);
			this.lblLastSuccLogin.TabIndex = 1;
			this.lblLastSuccLogin.Text = "Last Successful Login :";
			// 
			// lblLastSuccLogout
			// 
			this.lblLastSuccLogout.AutoSize = true;
			this.lblLastSuccLogout.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLastSuccLogout.ForeColor = System.Drawing.Color.Black;
			this.lblLastSuccLogout.Location = new System.Drawing.Point(5, 42);
			this.lblLastSuccLogout.Name = "lblLastSuccLogout";
			this.lblLastSuccLogout.Size = new System.Drawing.Size(123, 14);
			this.lblLastSuccLogout.TabIndex = 2;
			this.lblLastSuccLogout.Text = "Last Successful Logout :";
			// 
			// lblLastFailedLogin
			// 
			this.lblLastFailedLogin.AutoSize = true;
			this.lblLastFailedLogin.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLastFailedLogin.ForeColor = System.Drawing.Color.Red;
			this.lblLastFailedLogin.Location = new System.Drawing.Point(5, 61);
			this.lblLastFailedLogin.Name = "lblLastFailedLogin";
			this.lblLastFailedLogin.Size = new System.Drawing.Size(139, 14);
			this.lblLastFailedLogin.TabIndex = 4;
			this.lblLastFailedLogin.Text = "Last Failed Login Attempt :";
			// 
			// lblWelcomeText
			// 
			this.lblWelcomeText.AutoSize = true;
			this.lblWelcomeText.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblWelcomeText.Location = new System.Drawing.Point(68, 3);
			this.lblWelcomeText.Name = "lblWelcomeText";
			this.lblWelcomeText.Size = new System.Drawing.Size(0, 14);
			this.lblWelcomeText.TabIndex = 5;
			// 
			// lblLastSuccLoginText
			// 
			this.lblLastSuccLoginText.AutoSize = true;
			this.lblLastSuccLoginText.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLastSuccLoginText.Location = new System.Drawing.Point(124, 22);
			this.lblLastSuccLoginText.Name = "lblLastSuccLoginText";
			this.lblLastSuccLoginText.Size = new System.Drawing.Size(0, 14);
			this.lblLastSuccLoginText.TabIndex = 6;
			// 
			// lblLastSuccLogoutText
			// 
			this.lblLastSuccLogoutText.AutoSize = true;
			this.lblLastSuccLogoutText.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLastSuccLogoutText.Location = new System.Drawing.Point(131, 42);
			this.lblLastSuccLogoutText.Name = "lblLastSuccLogoutText";
			this.lblLastSuccLogoutText.Size = new System.Drawing.Size(0, 14);
			this.lblLastSuccLogoutText.TabIndex = 7;
			// 
			// lblLastFailedLoginText
			// 
			this.lblLastFailedLoginText.AutoSize = true;
			this.lblLastFailedLoginText.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLastFailedLoginText.ForeColor = System.Drawing.Color.Red;
			this.lblLastFailedLoginText.Location = new System.Drawing.Point(147, 62);
			this.lblLastFailedLoginText.Name = "lblLastFailedLoginText";
			this.lblLastFailedLoginText.Size = new System.Drawing.Size(0, 14);
			this.lblLastFailedLoginText.TabIndex = 8;
			// 
			// BtnOK
			// 
			this.BtnOK.Font = new System.Drawing.Font("Tahoma", 7.5F);
			this.BtnOK.Location = new System.Drawing.Point(323, 83);
			this.BtnOK.Name = "BtnOK";
			this.BtnOK.Size = new System.Drawing.Size(87, 27);
			this.BtnOK.TabIndex = 9;
			this.BtnOK.Text = "OK";
			this.BtnOK.UseVisualStyleBackColor = true;
			this.BtnOK.Click += new System.EventHandler(this.BtnOK_Click);
			// 
			// ucLoginDetails
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.BtnOK);
			this.Controls.Add(this.lblLastFailedLoginText);
			this.Controls.Add(this.lblLastSuccLogoutText);
			this.Controls.Add(this.lblLastSuccLoginText);
			this.Controls.Add(this.lblWelcomeText);
			this.Controls.Add(this.lblLastFailedLogin);
			this.Controls.Add(this.lblLastSuccLogout);
			this.Controls.Add(this.lblLastSuccLogin);
			this.Controls.Add(this.lblWelcome);
			this.Name = "ucLoginDetails";
			this.Size = new System.Drawing.Size(414, 115);
			this.Load += new System.EventHandler(this.ucLoginDetails_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
