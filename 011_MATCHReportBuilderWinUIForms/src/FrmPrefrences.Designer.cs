namespace MATCH.ReportBuilder.Win.UI.Forms
{
    partial class FrmPrefrences
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tabEmail = new System.Windows.Forms.TabPage();
            label13 = new System.Windows.Forms.Label();
            comboBoxEmails = new System.Windows.Forms.ComboBox();
            groupBox3 = new System.Windows.Forms.GroupBox();
            txtBoxPortNo = new System.Windows.Forms.TextBox();
            label7 = new System.Windows.Forms.Label();
            chkBoxSSL = new System.Windows.Forms.CheckBox();
            label11 = new System.Windows.Forms.Label();
            btnNewEmail = new System.Windows.Forms.Button();
            txtBoxEmail = new System.Windows.Forms.TextBox();
            txtBoxSMTPServer = new System.Windows.Forms.TextBox();
            txtBoxSMTPUser = new System.Windows.Forms.TextBox();
            txtBoxSMTPPassword = new System.Windows.Forms.TextBox();
            btnSaveEmail = new System.Windows.Forms.Button();
            btnDeleteEmail = new System.Windows.Forms.Button();
            label10 = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            tabCompanyLogo = new System.Windows.Forms.TabPage();
            groupBox2 = new System.Windows.Forms.GroupBox();
            label12 = new System.Windows.Forms.Label();
            lblPreview = new System.Windows.Forms.Label();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            txtBoxLogoPath = new System.Windows.Forms.TextBox();
            btnSave2 = new System.Windows.Forms.Button();
            btnDefault2 = new System.Windows.Forms.Button();
            label5 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            btnLogoSelect = new System.Windows.Forms.Button();
            comboLogoPosition = new System.Windows.Forms.ComboBox();
            tabColourSetting = new System.Windows.Forms.TabPage();
            label4 = new System.Windows.Forms.Label();
            groupBox1 = new System.Windows.Forms.GroupBox();
            llNoColor3 = new System.Windows.Forms.LinkLabel();
            llNoColor2 = new System.Windows.Forms.LinkLabel();
            btnFontSelect = new System.Windows.Forms.Button();
            btnForeColor = new System.Windows.Forms.Button();
            BackColor1 = new System.Windows.Forms.Button();
            BackColor2 = new System.Windows.Forms.Button();
            btnDefault1 = new System.Windows.Forms.Button();
            lblForeColor = new System.Windows.Forms.Label();
            btnSave1 = new System.Windows.Forms.Button();
            label3 = new System.Windows.Forms.Label();
            GradientModeIndex = new System.Windows.Forms.ComboBox();
            txtBoxFont = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            lblBackColor1 = new System.Windows.Forms.Label();
            lblBackColor2 = new System.Windows.Forms.Label();
            listStyleItems = new System.Windows.Forms.ListBox();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabExport = new System.Windows.Forms.TabPage();
            btnSaveExport = new System.Windows.Forms.Button();
            label14 = new System.Windows.Forms.Label();
            txtTextExportLinesPerPage = new System.Windows.Forms.TextBox();
            chkBoxShowOptionForm = new System.Windows.Forms.CheckBox();
            button1 = new System.Windows.Forms.Button();
            tabHeadFoot = new System.Windows.Forms.TabPage();
            label16 = new System.Windows.Forms.Label();
            label17 = new System.Windows.Forms.Label();
            txtHeader = new System.Windows.Forms.TextBox();
            txtFooter = new System.Windows.Forms.TextBox();
            btnSaveHeadFoot = new System.Windows.Forms.Button();
            label18 = new System.Windows.Forms.Label();
            rbGloabalHeadFoot = new System.Windows.Forms.RadioButton();
            rbRptHeadFoot = new System.Windows.Forms.RadioButton();
            tabEmail.SuspendLayout();
            groupBox3.SuspendLayout();
            tabCompanyLogo.SuspendLayout();
            groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            tabColourSetting.SuspendLayout();
            groupBox1.SuspendLayout();
            tabControl1.SuspendLayout();
            tabExport.SuspendLayout();
            tabHeadFoot.SuspendLayout();
            SuspendLayout();
            // 
            // tabEmail
            // 
            tabEmail.Controls.Add(label13);
            tabEmail.Controls.Add(comboBoxEmails);
            tabEmail.Controls.Add(groupBox3);
            tabEmail.Location = new System.Drawing.Point(4, 22);
            tabEmail.Name = "tabEmail";
            tabEmail.Padding = new System.Windows.Forms.Padding(3);
            tabEmail.Size = new System.Drawing.Size(451, 296);
            tabEmail.TabIndex = 2;
            tabEmail.Text = "Email";
            tabEmail.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new System.Drawing.Point(15, 14);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(126, 13);
            label13.TabIndex = 0;
            label13.Text = "&Available Email Accounts";
            label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxEmails
            // 
            comboBoxEmails.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxEmails.FormattingEnabled = true;
            comboBoxEmails.Location = new System.Drawing.Point(17, 33);
            comboBoxEmails.Name = "comboBoxEmails";
            comboBoxEmails.Size = new System.Drawing.Size(424, 21);
            comboBoxEmails.TabIndex = 1;
            comboBoxEmails.SelectedIndexChanged += new System.EventHandler(comboBoxEmails_SelectedIndexChanged);
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(txtBoxPortNo);
            groupBox3.Controls.Add(label7);
            groupBox3.Controls.Add(chkBoxSSL);
            groupBox3.Controls.Add(label11);
            groupBox3.Controls.Add(btnNewEmail);
            groupBox3.Controls.Add(txtBoxEmail);
            groupBox3.Controls.Add(txtBoxSMTPServer);
            groupBox3.Controls.Add(txtBoxSMTPUser);
            groupBox3.Controls.Add(txtBoxSMTPPassword);
            groupBox3.Controls.Add(btnSaveEmail);
            groupBox3.Controls.Add(btnDeleteEmail);
            groupBox3.Controls.Add(label10);
            groupBox3.Controls.Add(label8);
            groupBox3.Controls.Add(label9);
            groupBox3.Location = new System.Drawing.Point(10, 60);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(431, 229);
            groupBox3.TabIndex = 13;
            groupBox3.TabStop = false;
            groupBox3.Text = "SMTP Details";
            // 
            // txtBoxPortNo
            // 
            txtBoxPortNo.Location = new System.Drawing.Point(277, 47);
            txtBoxPortNo.Name = "txtBoxPortNo";
            txtBoxPortNo.Size = new System.Drawing.Size(41, 20);
            txtBoxPortNo.TabIndex = 5;
            txtBoxPortNo.Text = "25";
            txtBoxPortNo.KeyPress += txtBoxPortNo_KeyPress;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(245, 50);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(26, 13);
            label7.TabIndex = 4;
            label7.Text = "P&ort";
            // 
            // chkBoxSSL
            // 
            chkBoxSSL.AutoSize = true;
            chkBoxSSL.Location = new System.Drawing.Point(94, 125);
            chkBoxSSL.Name = "chkBoxSSL";
            chkBoxSSL.Size = new System.Drawing.Size(199, 17);
            chkBoxSSL.TabIndex = 10;
            chkBoxSSL.Text = "This server reqiures encryption (SSL)";
            chkBoxSSL.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(16, 22);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(73, 13);
            label11.TabIndex = 0;
            label11.Text = "&Email Address";
            // 
            // btnNewEmail
            // 
            btnNewEmail.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnNewEmail.Location = new System.Drawing.Point(263, 200);
            btnNewEmail.Name = "btnNewEmail";
            btnNewEmail.Size = new System.Drawing.Size(55, 23);
            btnNewEmail.TabIndex = 11;
            btnNewEmail.Text = "&New";
            btnNewEmail.UseVisualStyleBackColor = true;
            btnNewEmail.Click += btnNewEmail_Click;
            // 
            // txtBoxEmail
            // 
            txtBoxEmail.Location = new System.Drawing.Point(94, 19);
            txtBoxEmail.Name = "txtBoxEmail";
            txtBoxEmail.Size = new System.Drawing.Size(311, 20);
            txtBoxEmail.TabIndex = 1;
            // 
            // txtBoxSMTPServer
            // 
            txtBoxSMTPServer.Location = new System.Drawing.Point(95, 47);
            txtBoxSMTPServer.Name = "txtBoxSMTPServer";
            txtBoxSMTPServer.Size = new System.Drawing.Size(144, 20);
            txtBoxSMTPServer.TabIndex = 3;
            // 
            // txtBoxSMTPUser
            // 
            txtBoxSMTPUser.Location = new System.Drawing.Point(95, 73);
            txtBoxSMTPUser.Name = "txtBoxSMTPUser";
            txtBoxSMTPUser.Size = new System.Drawing.Size(144, 20);
            txtBoxSMTPUser.TabIndex = 7;
            // 
            // txtBoxSMTPPassword
            // 
            txtBoxSMTPPassword.Location = new System.Drawing.Point(95, 99);
            txtBoxSMTPPassword.Name = "txtBoxSMTPPassword";
            txtBoxSMTPPassword.PasswordChar = '*';
            txtBoxSMTPPassword.Size = new System.Drawing.Size(144, 20);
            txtBoxSMTPPassword.TabIndex = 9;
            // 
            // btnSaveEmail
            // 
            btnSaveEmail.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnSaveEmail.Location = new System.Drawing.Point(377, 200);
            btnSaveEmail.Name = "btnSaveEmail";
            btnSaveEmail.Size = new System.Drawing.Size(41, 23);
            btnSaveEmail.TabIndex = 13;
            btnSaveEmail.Text = "&Save";
            btnSaveEmail.UseVisualStyleBackColor = true;
            btnSaveEmail.Click += btnSave3_Click;
            // 
            // btnDeleteEmail
            // 
            btnDeleteEmail.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnDeleteEmail.Location = new System.Drawing.Point(324, 200);
            btnDeleteEmail.Name = "btnDeleteEmail";
            btnDeleteEmail.Size = new System.Drawing.Size(47, 23);
            btnDeleteEmail.TabIndex = 12;
            btnDeleteEmail.Text = "&Delete";
            btnDeleteEmail.UseVisualStyleBackColor = true;
            btnDeleteEmail.Click += btnDeleteEmail_Click;
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(4, 102);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(86, 13);
            label10.TabIndex = 8;
            label10.Text = "SMTP &Password";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(18, 50);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(71, 13);
            label8.TabIndex = 2;
            label8.Text = "SMTP &Server";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(27, 76);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(62, 13);
            label9.TabIndex = 6;
            label9.Text = "SMTP &User";
            // 
            // tabCompanyLogo
            // 
            tabCompanyLogo.Controls.Add(groupBox2);
            tabCompanyLogo.Location = new System.Drawing.Point(4, 22);
            tabCompanyLogo.Name = "tabCompanyLogo";
            tabCompanyLogo.Padding = new System.Windows.Forms.Padding(3);
            tabCompanyLogo.Size = new System.Drawing.Size(451, 296);
            tabCompanyLogo.TabIndex = 1;
            tabCompanyLogo.Text = "Company Logo";
            tabCompanyLogo.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(label12);
            groupBox2.Controls.Add(lblPreview);
            groupBox2.Controls.Add(pictureBox1);
            groupBox2.Controls.Add(txtBoxLogoPath);
            groupBox2.Controls.Add(btnSave2);
            groupBox2.Controls.Add(btnDefault2);
            groupBox2.Controls.Add(label5);
            groupBox2.Controls.Add(label6);
            groupBox2.Controls.Add(btnLogoSelect);
            groupBox2.Controls.Add(comboLogoPosition);
            groupBox2.Location = new System.Drawing.Point(8, 6);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(437, 284);
            groupBox2.TabIndex = 20;
            groupBox2.TabStop = false;
            groupBox2.Text = "Company Logo";
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Location = new System.Drawing.Point(129, 217);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(178, 13);
            label12.TabIndex = 1;
            label12.Text = "(Maximum allowed logo size 170x70)";
            // 
            // lblPreview
            // 
            lblPreview.AutoSize = true;
            lblPreview.Location = new System.Drawing.Point(6, 81);
            lblPreview.Name = "lblPreview";
            lblPreview.Size = new System.Drawing.Size(72, 13);
            lblPreview.TabIndex = 5;
            lblPreview.Text = "Logo Preview";
            // 
            // pictureBox1
            // 
            pictureBox1.BackColor = System.Drawing.Color.White;
            pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pictureBox1.Location = new System.Drawing.Point(122, 124);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Padding = new System.Windows.Forms.Padding(10);
            pictureBox1.Size = new System.Drawing.Size(193, 90);
            pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 20;
            pictureBox1.TabStop = false;
            // 
            // txtBoxLogoPath
            // 
            txtBoxLogoPath.BackColor = System.Drawing.SystemColors.Window;
            txtBoxLogoPath.Location = new System.Drawing.Point(83, 20);
            txtBoxLogoPath.Name = "txtBoxLogoPath";
            txtBoxLogoPath.ReadOnly = true;
            txtBoxLogoPath.Size = new System.Drawing.Size(314, 20);
            txtBoxLogoPath.TabIndex = 1;
            // 
            // btnSave2
            // 
            btnSave2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnSave2.Location = new System.Drawing.Point(376, 255);
            btnSave2.Name = "btnSave2";
            btnSave2.Size = new System.Drawing.Size(52, 23);
            btnSave2.TabIndex = 7;
            btnSave2.Text = "&Save";
            btnSave2.UseVisualStyleBackColor = true;
            btnSave2.Click += btnSave2_Click;
            // 
            // btnDefault2
            // 
            btnDefault2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            btnDefault2.Location = new System.Drawing.Point(6, 255);
            btnDefault2.Name = "btnDefault2";
            btnDefault2.Size = new System.Drawing.Size(54, 23);
            btnDefault2.TabIndex = 6;
            btnDefault2.Text = "&Default";
            btnDefault2.UseVisualStyleBackColor = true;
            btnDefault2.Click += btnDefault2_Click;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(21, 23);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(56, 13);
            label5.TabIndex = 0;
            label5.Text = "Logo &Path";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(6, 48);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(71, 13);
            label6.TabIndex = 3;
            label6.Text = "Logo P&osition";
            // 
            // btnLogoSelect
            // 
            btnLogoSelect.Location = new System.Drawing.Point(403, 18);
            btnLogoSelect.Name = "btnLogoSelect";
            btnLogoSelect.Size = new System.Drawing.Size(25, 23);
            btnLogoSelect.TabIndex = 2;
            btnLogoSelect.Text = "...";
            btnLogoSelect.UseVisualStyleBackColor = true;
            btnLogoSelect.Click += btnLogoSelect_Click;
            // 
            // comboLogoPosition
            // 
            comboLogoPosition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboLogoPosition.FormattingEnabled = true;
            comboLogoPosition.Items.AddRange(new object[] { "Left Align", "Right Align", "After Text", "Before Text", "Above Text", "Below Text", "Logo Only", "No Logo" });
            comboLogoPosition.Location = new System.Drawing.Point(83, 45);
            comboLogoPosition.Name = "comboLogoPosition";
            comboLogoPosition.Size = new System.Drawing.Size(107, 21);
            comboLogoPosition.TabIndex = 4;
            // 
            // tabColourSetting
            // 
            tabColourSetting.Controls.Add(label4);
            tabColourSetting.Controls.Add(groupBox1);
            tabColourSetting.Controls.Add(listStyleItems);
            tabColourSetting.Location = new System.Drawing.Point(4, 22);
            tabColourSetting.Name = "tabColourSetting";
            tabColourSetting.Padding = new System.Windows.Forms.Padding(3);
            tabColourSetting.Size = new System.Drawing.Size(451, 296);
            tabColourSetting.TabIndex = 0;
            tabColourSetting.Text = "Color Setting";
            tabColourSetting.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(3, 16);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(75, 13);
            label4.TabIndex = 0;
            label4.Text = "Select an &Item";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(llNoColor3);
            groupBox1.Controls.Add(llNoColor2);
            groupBox1.Controls.Add(btnFontSelect);
            groupBox1.Controls.Add(btnForeColor);
            groupBox1.Controls.Add(BackColor1);
            groupBox1.Controls.Add(BackColor2);
            groupBox1.Controls.Add(btnDefault1);
            groupBox1.Controls.Add(lblForeColor);
            groupBox1.Controls.Add(btnSave1);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(GradientModeIndex);
            groupBox1.Controls.Add(txtBoxFont);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(lblBackColor1);
            groupBox1.Controls.Add(lblBackColor2);
            groupBox1.Location = new System.Drawing.Point(141, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(301, 275);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Style";
            // 
            // llNoColor3
            // 
            llNoColor3.AutoSize = true;
            llNoColor3.Location = new System.Drawing.Point(112, 131);
            llNoColor3.Name = "llNoColor3";
            llNoColor3.Size = new System.Drawing.Size(48, 13);
            llNoColor3.TabIndex = 14;
            llNoColor3.TabStop = true;
            llNoColor3.Text = "No Color";
            llNoColor3.LinkClicked += noColor;
            // 
            // llNoColor2
            // 
            llNoColor2.AutoSize = true;
            llNoColor2.Location = new System.Drawing.Point(112, 108);
            llNoColor2.Name = "llNoColor2";
            llNoColor2.Size = new System.Drawing.Size(48, 13);
            llNoColor2.TabIndex = 11;
            llNoColor2.TabStop = true;
            llNoColor2.Text = "No Color";
            llNoColor2.LinkClicked += noColor;
            // 
            // btnFontSelect
            // 
            btnFontSelect.Location = new System.Drawing.Point(226, 21);
            btnFontSelect.Name = "btnFontSelect";
            btnFontSelect.Size = new System.Drawing.Size(69, 23);
            btnFontSelect.TabIndex = 3;
            btnFontSelect.Text = "Select &Font";
            btnFontSelect.UseVisualStyleBackColor = true;
            btnFontSelect.Click += btnFontSelect_Click_1;
            // 
            // btnForeColor
            // 
            btnForeColor.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnForeColor.Location = new System.Drawing.Point(90, 51);
            btnForeColor.Name = "btnForeColor";
            btnForeColor.Size = new System.Drawing.Size(16, 16);
            btnForeColor.TabIndex = 5;
            btnForeColor.TabStop = false;
            btnForeColor.UseVisualStyleBackColor = true;
            btnForeColor.Click += SetColor;
            // 
            // BackColor1
            // 
            BackColor1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            BackColor1.Location = new System.Drawing.Point(90, 106);
            BackColor1.Name = "BackColor1";
            BackColor1.Size = new System.Drawing.Size(16, 16);
            BackColor1.TabIndex = 10;
            BackColor1.TabStop = false;
            BackColor1.UseVisualStyleBackColor = true;
            BackColor1.Click += SetColor;
            // 
            // BackColor2
            // 
            BackColor2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            BackColor2.Location = new System.Drawing.Point(90, 129);
            BackColor2.Name = "BackColor2";
            BackColor2.Size = new System.Drawing.Size(16, 16);
            BackColor2.TabIndex = 13;
            BackColor2.TabStop = false;
            BackColor2.UseVisualStyleBackColor = true;
            BackColor2.Click += SetColor;
            // 
            // btnDefault1
            // 
            btnDefault1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnDefault1.Location = new System.Drawing.Point(6, 246);
            btnDefault1.Name = "btnDefault1";
            btnDefault1.Size = new System.Drawing.Size(49, 23);
            btnDefault1.TabIndex = 15;
            btnDefault1.Text = "&Default";
            btnDefault1.UseVisualStyleBackColor = true;
            btnDefault1.Click += btnDefault_Click;
            // 
            // lblForeColor
            // 
            lblForeColor.AutoSize = true;
            lblForeColor.Location = new System.Drawing.Point(29, 53);
            lblForeColor.Name = "lblForeColor";
            lblForeColor.Size = new System.Drawing.Size(55, 13);
            lblForeColor.TabIndex = 4;
            lblForeColor.Text = "Fore Color";
            // 
            // btnSave1
            // 
            btnSave1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnSave1.Location = new System.Drawing.Point(248, 246);
            btnSave1.Name = "btnSave1";
            btnSave1.Size = new System.Drawing.Size(47, 23);
            btnSave1.TabIndex = 16;
            btnSave1.Text = "&Save";
            btnSave1.UseVisualStyleBackColor = true;
            btnSave1.Click += btnSave_Click;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(10, 79);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(74, 13);
            label3.TabIndex = 7;
            label3.Text = "&Gradient Type";
            // 
            // GradientModeIndex
            // 
            GradientModeIndex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            GradientModeIndex.FormattingEnabled = true;
            GradientModeIndex.ItemHeight = 13;
            GradientModeIndex.Items.AddRange(new object[] { "None", "Vertical", "Horizontal", "Backward Diagonal", "Forward Diagonal" });
            GradientModeIndex.Location = new System.Drawing.Point(90, 75);
            GradientModeIndex.Name = "GradientModeIndex";
            GradientModeIndex.Size = new System.Drawing.Size(130, 21);
            GradientModeIndex.TabIndex = 8;
            GradientModeIndex.SelectedIndexChanged += comboBoxGradient_SelectedIndexChanged;
            // 
            // txtBoxFont
            // 
            txtBoxFont.BackColor = System.Drawing.Color.White;
            txtBoxFont.Location = new System.Drawing.Point(90, 23);
            txtBoxFont.Name = "txtBoxFont";
            txtBoxFont.ReadOnly = true;
            txtBoxFont.Size = new System.Drawing.Size(130, 20);
            txtBoxFont.TabIndex = 2;
            txtBoxFont.TabStop = false;
            txtBoxFont.Text = "Sample Text";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(6, 16);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 0;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(56, 27);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(28, 13);
            label2.TabIndex = 1;
            label2.Text = "Font";
            // 
            // lblBackColor1
            // 
            lblBackColor1.AutoSize = true;
            lblBackColor1.Location = new System.Drawing.Point(16, 108);
            lblBackColor1.Name = "lblBackColor1";
            lblBackColor1.Size = new System.Drawing.Size(68, 13);
            lblBackColor1.TabIndex = 9;
            lblBackColor1.Text = "Back Color 1";
            // 
            // lblBackColor2
            // 
            lblBackColor2.AutoSize = true;
            lblBackColor2.Location = new System.Drawing.Point(16, 131);
            lblBackColor2.Name = "lblBackColor2";
            lblBackColor2.Size = new System.Drawing.Size(68, 13);
            lblBackColor2.TabIndex = 12;
            lblBackColor2.Text = "Back Color 2";
            // 
            // listStyleItems
            // 
            listStyleItems.FormattingEnabled = true;
            listStyleItems.Items.AddRange(new object[] { "Group Bar", "Column Heading", "Column Footer", "Even Row", "Odd Row", "Grouped Row Header", "Report Header" });
            listStyleItems.Location = new System.Drawing.Point(6, 32);
            listStyleItems.Name = "listStyleItems";
            listStyleItems.Size = new System.Drawing.Size(129, 251);
            listStyleItems.TabIndex = 1;
            listStyleItems.SelectedIndexChanged += listBox1_SelectedIndexChanged;
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabColourSetting);
            tabControl1.Controls.Add(tabCompanyLogo);
            tabControl1.Controls.Add(tabEmail);
            tabControl1.Controls.Add(tabExport);
            tabControl1.Controls.Add(tabHeadFoot);
            tabControl1.Location = new System.Drawing.Point(12, 12);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(459, 322);
            tabControl1.TabIndex = 0;
            // 
            // tabExport
            // 
            tabExport.Controls.Add(btnSaveExport);
            tabExport.Controls.Add(label14);
            tabExport.Controls.Add(txtTextExportLinesPerPage);
            tabExport.Controls.Add(chkBoxShowOptionForm);
            tabExport.Location = new System.Drawing.Point(4, 22);
            tabExport.Name = "tabExport";
            tabExport.Padding = new System.Windows.Forms.Padding(3);
            tabExport.Size = new System.Drawing.Size(451, 296);
            tabExport.TabIndex = 3;
            tabExport.Text = "Export";
            tabExport.UseVisualStyleBackColor = true;
            // 
            // btnSaveExport
            // 
            btnSaveExport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnSaveExport.Location = new System.Drawing.Point(382, 257);
            btnSaveExport.Name = "btnSaveExport";
            btnSaveExport.Size = new System.Drawing.Size(52, 23);
            btnSaveExport.TabIndex = 8;
            btnSaveExport.Text = "&Save";
            btnSaveExport.UseVisualStyleBackColor = true;
            btnSaveExport.Click += btnSaveExport_Click;
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Location = new System.Drawing.Point(22, 63);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(233, 13);
            label14.TabIndex = 2;
            label14.Text = "&Lines per page for Text Export (default 70 Lines)";
            // 
            // txtTextExportLinesPerPage
            // 
            txtTextExportLinesPerPage.Location = new System.Drawing.Point(309, 60);
            txtTextExportLinesPerPage.Name = "txtTextExportLinesPerPage";
            txtTextExportLinesPerPage.Size = new System.Drawing.Size(37, 20);
            txtTextExportLinesPerPage.TabIndex = 1;
            // 
            // chkBoxShowOptionForm
            // 
            chkBoxShowOptionForm.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkBoxShowOptionForm.Location = new System.Drawing.Point(20, 30);
            chkBoxShowOptionForm.Name = "chkBoxShowOptionForm";
            chkBoxShowOptionForm.Size = new System.Drawing.Size(304, 24);
            chkBoxShowOptionForm.TabIndex = 0;
            chkBoxShowOptionForm.Text = "Show &Excel export options window.";
            chkBoxShowOptionForm.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            button1.Location = new System.Drawing.Point(411, 340);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(50, 23);
            button1.TabIndex = 15;
            button1.Text = "&Close";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // tabHeadFoot
            // 
            tabHeadFoot.Controls.Add(rbRptHeadFoot);
            tabHeadFoot.Controls.Add(rbGloabalHeadFoot);
            tabHeadFoot.Controls.Add(label18);
            tabHeadFoot.Controls.Add(btnSaveHeadFoot);
            tabHeadFoot.Controls.Add(txtFooter);
            tabHeadFoot.Controls.Add(txtHeader);
            tabHeadFoot.Controls.Add(label17);
            tabHeadFoot.Controls.Add(label16);
            tabHeadFoot.Location = new System.Drawing.Point(4, 22);
            tabHeadFoot.Name = "tabHeadFoot";
            tabHeadFoot.Padding = new System.Windows.Forms.Padding(3);
            tabHeadFoot.Size = new System.Drawing.Size(451, 296);
            tabHeadFoot.TabIndex = 4;
            tabHeadFoot.Text = "Header / Footer";
            tabHeadFoot.UseVisualStyleBackColor = true;
            // 
            // label16
            // 
            label16.AutoSize = true;
            label16.Location = new System.Drawing.Point(11, 42);
            label16.Name = "label16";
            label16.Size = new System.Drawing.Size(42, 13);
            label16.TabIndex = 1;
            label16.Text = "&Header";
            // 
            // label17
            // 
            label17.AutoSize = true;
            label17.Location = new System.Drawing.Point(11, 131);
            label17.Name = "label17";
            label17.Size = new System.Drawing.Size(37, 13);
            label17.TabIndex = 2;
            label17.Text = "&Footer";
            // 
            // txtHeader
            // 
            txtHeader.Location = new System.Drawing.Point(14, 58);
            txtHeader.MaxLength = 5000;
            txtHeader.Multiline = true;
            txtHeader.Name = "txtHeader";
            txtHeader.Size = new System.Drawing.Size(421, 66);
            txtHeader.TabIndex = 3;
            // 
            // txtFooter
            // 
            txtFooter.Location = new System.Drawing.Point(14, 147);
            txtFooter.MaxLength = 5000;
            txtFooter.Multiline = true;
            txtFooter.Name = "txtFooter";
            txtFooter.Size = new System.Drawing.Size(421, 66);
            txtFooter.TabIndex = 4;
            // 
            // btnSaveHeadFoot
            // 
            btnSaveHeadFoot.Location = new System.Drawing.Point(380, 267);
            btnSaveHeadFoot.Name = "btnSaveHeadFoot";
            btnSaveHeadFoot.Size = new System.Drawing.Size(55, 23);
            btnSaveHeadFoot.TabIndex = 6;
            btnSaveHeadFoot.Text = "&Save";
            btnSaveHeadFoot.UseVisualStyleBackColor = true;
            btnSaveHeadFoot.Click += btnSaveHeadFoot_Click;
            // 
            // label18
            // 
            label18.AutoSize = true;
            label18.Location = new System.Drawing.Point(11, 216);
            label18.Name = "label18";
            label18.Size = new System.Drawing.Size(316, 13);
            label18.TabIndex = 7;
            label18.Text = "Maximum 5000 characters are allowed in header and footer each.";
            // 
            // rbGloabalHeadFoot
            // 
            rbGloabalHeadFoot.AutoSize = true;
            rbGloabalHeadFoot.Location = new System.Drawing.Point(14, 16);
            rbGloabalHeadFoot.Name = "rbGloabalHeadFoot";
            rbGloabalHeadFoot.Size = new System.Drawing.Size(146, 17);
            rbGloabalHeadFoot.TabIndex = 8;
            rbGloabalHeadFoot.TabStop = true;
            rbGloabalHeadFoot.Text = "Use global header-footers";
            rbGloabalHeadFoot.UseVisualStyleBackColor = true;
            rbGloabalHeadFoot.CheckedChanged += rbGloabalHeadFoot_CheckedChanged;
            // 
            // rbRptHeadFoot
            // 
            rbRptHeadFoot.AutoSize = true;
            rbRptHeadFoot.Location = new System.Drawing.Point(246, 16);
            rbRptHeadFoot.Name = "rbRptHeadFoot";
            rbRptHeadFoot.Size = new System.Drawing.Size(189, 17);
            rbRptHeadFoot.TabIndex = 9;
            rbRptHeadFoot.TabStop = true;
            rbRptHeadFoot.Text = "Use Report specific header-footers";
            rbRptHeadFoot.UseVisualStyleBackColor = true;
            // 
            // FrmPrefrences
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(478, 372);
            Controls.Add(button1);
            Controls.Add(tabControl1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmPrefrences";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Settings";
            Load += FrmPrefrences_Load;
            FormClosed += FrmPrefrences_FormClosed;
            tabEmail.ResumeLayout(false);
            tabEmail.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            tabCompanyLogo.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            tabColourSetting.ResumeLayout(false);
            tabColourSetting.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            tabControl1.ResumeLayout(false);
            tabExport.ResumeLayout(false);
            tabExport.PerformLayout();
            tabHeadFoot.ResumeLayout(false);
            tabHeadFoot.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabPage tabEmail;
        private System.Windows.Forms.ComboBox comboBoxEmails;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button btnNewEmail;
        private System.Windows.Forms.TextBox txtBoxEmail;
        private System.Windows.Forms.TextBox txtBoxSMTPServer;
        private System.Windows.Forms.TextBox txtBoxSMTPUser;
        private System.Windows.Forms.TextBox txtBoxSMTPPassword;
        private System.Windows.Forms.Button btnSaveEmail;
        private System.Windows.Forms.Button btnDeleteEmail;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TabPage tabCompanyLogo;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblPreview;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox txtBoxLogoPath;
        private System.Windows.Forms.Button btnSave2;
        private System.Windows.Forms.Button btnDefault2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnLogoSelect;
        private System.Windows.Forms.ComboBox comboLogoPosition;
        private System.Windows.Forms.TabPage tabColourSetting;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnFontSelect;
        private System.Windows.Forms.Button btnForeColor;
        private System.Windows.Forms.Button BackColor1;
        private System.Windows.Forms.Button BackColor2;
        private System.Windows.Forms.Button btnDefault1;
        private System.Windows.Forms.Label lblForeColor;
        private System.Windows.Forms.Button btnSave1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox GradientModeIndex;
        private System.Windows.Forms.TextBox txtBoxFont;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblBackColor1;
        private System.Windows.Forms.Label lblBackColor2;
        private System.Windows.Forms.ListBox listStyleItems;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.CheckBox chkBoxSSL;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtBoxPortNo;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.LinkLabel llNoColor3;
        private System.Windows.Forms.LinkLabel llNoColor2;
        private System.Windows.Forms.TabPage tabExport;
        private System.Windows.Forms.CheckBox chkBoxShowOptionForm;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txtTextExportLinesPerPage;
        private System.Windows.Forms.Button btnSaveExport;
        private System.Windows.Forms.TabPage tabHeadFoot;
        private System.Windows.Forms.TextBox txtFooter;
        private System.Windows.Forms.TextBox txtHeader;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Button btnSaveHeadFoot;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.RadioButton rbRptHeadFoot;
        private System.Windows.Forms.RadioButton rbGloabalHeadFoot;
    }
}
