namespace NewProtector
{
    partial class FrmProxySettings
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.gbServers = new System.Windows.Forms.GroupBox();
            this.txtFtp = new System.Windows.Forms.TextBox();
            this.txtHttp = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.chkSameProxy = new System.Windows.Forms.CheckBox();
            this.nbFtpPort = new NewProtector.UserControls.NumericBox();
            this.nbHttpPort = new NewProtector.UserControls.NumericBox();
            this.lblFtp = new System.Windows.Forms.Label();
            this.lblHttp = new System.Windows.Forms.Label();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblProxyAdd = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.gbExceptions = new System.Windows.Forms.GroupBox();
            this.txtBypassServerList = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.chkBypass = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblUserId = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUserId = new System.Windows.Forms.TextBox();
            this.gbProxyAuthentication = new System.Windows.Forms.GroupBox();
            this.chkProxyAuthentication = new System.Windows.Forms.CheckBox();
            this.rbAutoDetectSettings = new System.Windows.Forms.RadioButton();
            this.rbUseProxy = new System.Windows.Forms.RadioButton();
            this.gbServers.SuspendLayout();
            this.gbExceptions.SuspendLayout();
            this.gbProxyAuthentication.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbServers
            // 
            this.gbServers.Controls.Add(this.txtFtp);
            this.gbServers.Controls.Add(this.txtHttp);
            this.gbServers.Controls.Add(this.label2);
            this.gbServers.Controls.Add(this.label1);
            this.gbServers.Controls.Add(this.chkSameProxy);
            this.gbServers.Controls.Add(this.nbFtpPort);
            this.gbServers.Controls.Add(this.nbHttpPort);
            this.gbServers.Controls.Add(this.lblFtp);
            this.gbServers.Controls.Add(this.lblHttp);
            this.gbServers.Controls.Add(this.lblPort);
            this.gbServers.Controls.Add(this.lblProxyAdd);
            this.gbServers.Controls.Add(this.lblType);
            this.gbServers.Location = new System.Drawing.Point(13, 141);
            this.gbServers.Name = "gbServers";
            this.gbServers.Size = new System.Drawing.Size(303, 122);
            this.gbServers.TabIndex = 3;
            this.gbServers.TabStop = false;
            this.gbServers.Text = "Servers";
            // 
            // txtFtp
            // 
            this.txtFtp.Location = new System.Drawing.Point(83, 70);
            this.txtFtp.Name = "txtFtp";
            this.txtFtp.Size = new System.Drawing.Size(147, 20);
            this.txtFtp.TabIndex = 7;
            // 
            // txtHttp
            // 
            this.txtHttp.Location = new System.Drawing.Point(83, 46);
            this.txtHttp.Name = "txtHttp";
            this.txtHttp.Size = new System.Drawing.Size(147, 20);
            this.txtHttp.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(232, 73);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(10, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = ":";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(232, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(10, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = ":";
            // 
            // chkSameProxy
            // 
            this.chkSameProxy.AutoSize = true;
            this.chkSameProxy.Location = new System.Drawing.Point(19, 96);
            this.chkSameProxy.Name = "chkSameProxy";
            this.chkSameProxy.Size = new System.Drawing.Size(178, 17);
            this.chkSameProxy.TabIndex = 9;
            this.chkSameProxy.Text = "Use same proxy for all protocols.";
            this.chkSameProxy.UseVisualStyleBackColor = true;
            this.chkSameProxy.CheckedChanged += new System.EventHandler(this.chkSameProxy_CheckedChanged);
            // 
            // nbFtpPort
            // 
            this.nbFtpPort.AllowNegative = false;
            this.nbFtpPort.Location = new System.Drawing.Point(243, 70);
            this.nbFtpPort.MaxLength = 10;
            this.nbFtpPort.Name = "nbFtpPort";
            this.nbFtpPort.Size = new System.Drawing.Size(47, 20);
            this.nbFtpPort.TabIndex = 8;
            this.nbFtpPort.Text = "0";
            this.nbFtpPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nbFtpPort.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // nbHttpPort
            // 
            this.nbHttpPort.AllowNegative = false;
            this.nbHttpPort.Location = new System.Drawing.Point(243, 46);
            this.nbHttpPort.MaxLength = 10;
            this.nbHttpPort.Name = "nbHttpPort";
            this.nbHttpPort.Size = new System.Drawing.Size(47, 20);
            this.nbHttpPort.TabIndex = 7;
            this.nbHttpPort.Text = "0";
            this.nbHttpPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nbHttpPort.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // lblFtp
            // 
            this.lblFtp.AutoSize = true;
            this.lblFtp.Location = new System.Drawing.Point(16, 73);
            this.lblFtp.Name = "lblFtp";
            this.lblFtp.Size = new System.Drawing.Size(27, 13);
            this.lblFtp.TabIndex = 6;
            this.lblFtp.Text = "&FTP";
            // 
            // lblHttp
            // 
            this.lblHttp.AutoSize = true;
            this.lblHttp.Location = new System.Drawing.Point(16, 48);
            this.lblHttp.Name = "lblHttp";
            this.lblHttp.Size = new System.Drawing.Size(39, 13);
            this.lblHttp.TabIndex = 3;
            this.lblHttp.Text = "&HTTP ";
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(242, 24);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(26, 13);
            this.lblPort.TabIndex = 2;
            this.lblPort.Text = "Port";
            // 
            // lblProxyAdd
            // 
            this.lblProxyAdd.AutoSize = true;
            this.lblProxyAdd.Location = new System.Drawing.Point(80, 24);
            this.lblProxyAdd.Name = "lblProxyAdd";
            this.lblProxyAdd.Size = new System.Drawing.Size(74, 13);
            this.lblProxyAdd.TabIndex = 1;
            this.lblProxyAdd.Text = "Proxy Address";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(16, 24);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(31, 13);
            this.lblType.TabIndex = 0;
            this.lblType.Text = "Type";
            // 
            // gbExceptions
            // 
            this.gbExceptions.Controls.Add(this.txtBypassServerList);
            this.gbExceptions.Controls.Add(this.label4);
            this.gbExceptions.Controls.Add(this.chkBypass);
            this.gbExceptions.Controls.Add(this.label3);
            this.gbExceptions.Location = new System.Drawing.Point(13, 270);
            this.gbExceptions.Name = "gbExceptions";
            this.gbExceptions.Size = new System.Drawing.Size(303, 120);
            this.gbExceptions.TabIndex = 4;
            this.gbExceptions.TabStop = false;
            this.gbExceptions.Text = "Exceptions";
            // 
            // txtBypassServerList
            // 
            this.txtBypassServerList.Location = new System.Drawing.Point(19, 39);
            this.txtBypassServerList.Multiline = true;
            this.txtBypassServerList.Name = "txtBypassServerList";
            this.txtBypassServerList.Size = new System.Drawing.Size(271, 30);
            this.txtBypassServerList.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(16, 72);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(186, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Use semicolons (;) to seperate entries.";
            // 
            // chkBypass
            // 
            this.chkBypass.AutoSize = true;
            this.chkBypass.Location = new System.Drawing.Point(18, 94);
            this.chkBypass.Name = "chkBypass";
            this.chkBypass.Size = new System.Drawing.Size(214, 17);
            this.chkBypass.TabIndex = 2;
            this.chkBypass.Text = "&Bypass proxy server for local addresses.";
            this.chkBypass.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 23);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(258, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Do not use poxy servers for addresses beginning with";
            // 
            // btnSave
            // 
            this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSave.Location = new System.Drawing.Point(201, 396);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(59, 23);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "&Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(262, 396);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(54, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblUserId
            // 
            this.lblUserId.AutoSize = true;
            this.lblUserId.Location = new System.Drawing.Point(16, 25);
            this.lblUserId.Name = "lblUserId";
            this.lblUserId.Size = new System.Drawing.Size(46, 13);
            this.lblUserId.TabIndex = 0;
            this.lblUserId.Text = "&User ID ";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(16, 48);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(53, 13);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "&Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(83, 45);
            this.txtPassword.MaxLength = 100;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(147, 20);
            this.txtPassword.TabIndex = 3;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // txtUserId
            // 
            this.txtUserId.Location = new System.Drawing.Point(83, 22);
            this.txtUserId.MaxLength = 100;
            this.txtUserId.Name = "txtUserId";
            this.txtUserId.Size = new System.Drawing.Size(147, 20);
            this.txtUserId.TabIndex = 1;
            // 
            // gbProxyAuthentication
            // 
            this.gbProxyAuthentication.Controls.Add(this.chkProxyAuthentication);
            this.gbProxyAuthentication.Controls.Add(this.txtPassword);
            this.gbProxyAuthentication.Controls.Add(this.txtUserId);
            this.gbProxyAuthentication.Controls.Add(this.lblUserId);
            this.gbProxyAuthentication.Controls.Add(this.lblPassword);
            this.gbProxyAuthentication.Location = new System.Drawing.Point(12, 60);
            this.gbProxyAuthentication.Name = "gbProxyAuthentication";
            this.gbProxyAuthentication.Size = new System.Drawing.Size(303, 75);
            this.gbProxyAuthentication.TabIndex = 2;
            this.gbProxyAuthentication.TabStop = false;
            // 
            // chkProxyAuthentication
            // 
            this.chkProxyAuthentication.AutoSize = true;
            this.chkProxyAuthentication.Location = new System.Drawing.Point(9, 0);
            this.chkProxyAuthentication.Name = "chkProxyAuthentication";
            this.chkProxyAuthentication.Size = new System.Drawing.Size(123, 17);
            this.chkProxyAuthentication.TabIndex = 7;
            this.chkProxyAuthentication.Text = "Proxy &Authentication";
            this.chkProxyAuthentication.UseVisualStyleBackColor = true;
            this.chkProxyAuthentication.CheckedChanged += new System.EventHandler(this.chkProxyAuthentication_CheckedChanged);
            // 
            // rbAutoDetectSettings
            // 
            this.rbAutoDetectSettings.AutoSize = true;
            this.rbAutoDetectSettings.Location = new System.Drawing.Point(13, 14);
            this.rbAutoDetectSettings.Name = "rbAutoDetectSettings";
            this.rbAutoDetectSettings.Size = new System.Drawing.Size(195, 17);
            this.rbAutoDetectSettings.TabIndex = 0;
            this.rbAutoDetectSettings.TabStop = true;
            this.rbAutoDetectSettings.Text = "&Automatically Detect Proxy Settings.";
            this.rbAutoDetectSettings.UseVisualStyleBackColor = true;
            this.rbAutoDetectSettings.CheckedChanged += new System.EventHandler(this.rbAutoDetectSettings_CheckedChanged);
            // 
            // rbUseProxy
            // 
            this.rbUseProxy.AutoSize = true;
            this.rbUseProxy.Location = new System.Drawing.Point(13, 37);
            this.rbUseProxy.Name = "rbUseProxy";
            this.rbUseProxy.Size = new System.Drawing.Size(178, 17);
            this.rbUseProxy.TabIndex = 1;
            this.rbUseProxy.TabStop = true;
            this.rbUseProxy.Text = "Use a &proxy server for your LAN.";
            this.rbUseProxy.UseVisualStyleBackColor = true;
            this.rbUseProxy.CheckedChanged += new System.EventHandler(this.rbUseProxy_CheckedChanged);
            // 
            // FrmProxySettings
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(326, 427);
            this.Controls.Add(this.rbUseProxy);
            this.Controls.Add(this.rbAutoDetectSettings);
            this.Controls.Add(this.gbProxyAuthentication);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.gbExceptions);
            this.Controls.Add(this.gbServers);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmProxySettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Proxy Settings";
            this.Load += new System.EventHandler(this.FrmProxySettings_Load);
            this.gbServers.ResumeLayout(false);
            this.gbServers.PerformLayout();
            this.gbExceptions.ResumeLayout(false);
            this.gbExceptions.PerformLayout();
            this.gbProxyAuthentication.ResumeLayout(false);
            this.gbProxyAuthentication.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gbServers;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblProxyAdd;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.GroupBox gbExceptions;
        private NewProtector.UserControls.NumericBox nbFtpPort;
        private NewProtector.UserControls.NumericBox nbHttpPort;
        private System.Windows.Forms.Label lblFtp;
        private System.Windows.Forms.Label lblHttp;
        private System.Windows.Forms.CheckBox chkSameProxy;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtFtp;
        private System.Windows.Forms.TextBox txtHttp;
        private System.Windows.Forms.TextBox txtBypassServerList;
        private System.Windows.Forms.Label lblUserId;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUserId;
        private System.Windows.Forms.GroupBox gbProxyAuthentication;
        private System.Windows.Forms.CheckBox chkBypass;
        private System.Windows.Forms.RadioButton rbAutoDetectSettings;
        private System.Windows.Forms.RadioButton rbUseProxy;
        private System.Windows.Forms.CheckBox chkProxyAuthentication;
    }
}
