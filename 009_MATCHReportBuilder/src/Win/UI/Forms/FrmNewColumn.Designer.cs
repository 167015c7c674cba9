namespace MATCH.ReportBuilder.Win.UI.Forms {
	partial class FrmNewColumn {
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btnOp1;
		private System.Windows.Forms.Button btnOp2;
		private System.Windows.Forms.Button btnOp3;
		private System.Windows.Forms.Button btnOp4;
		private System.Windows.Forms.Button btnOp5;
		private System.Windows.Forms.Button btnOp6;
		private System.Windows.Forms.Button btnABS;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtBoxConstant;
		private System.Windows.Forms.Button btnConstantAdd;
		private System.Windows.Forms.TextBox txtBoxRealExpression;
		private System.Windows.Forms.GroupBox groupBox2;
		public System.Windows.Forms.TextBox txtBoxExpression;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.TextBox txtBoxColumnName;
		private System.Windows.Forms.Button btnReset;
		private System.Windows.Forms.Button btnCancel;
		public System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox gbColumns;
		private System.Windows.Forms.ListBox listBoxColumnCaptions;
		private System.Windows.Forms.GroupBox gbOperators;
		private System.Windows.Forms.GroupBox groupBoxAddConstant;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.GroupBox gbCondition;
		private System.Windows.Forms.Button btnLOp3;
		private System.Windows.Forms.Button btnLOp2;
		private System.Windows.Forms.Button btnLOp1;
		private System.Windows.Forms.Button btnIf;
		private System.Windows.Forms.Button btnLOp5;
		private System.Windows.Forms.Button btnLOp4;
		private System.Windows.Forms.Button btnSubString;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown numSubStrStart;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.NumericUpDown numSubStrlen;
		private System.Windows.Forms.GroupBox gbFunctions;
		private System.Windows.Forms.Button btnToText;
		private System.Windows.Forms.CheckBox chkBoxRemoveZeros;
		private System.Windows.Forms.DateTimePicker dtpConstant;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox cboDateDiffIn;
		private System.Windows.Forms.Button btnCurrentDate;
		private System.Windows.Forms.Button btnDateDiff;

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmNewColumn));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btnOp1 = new System.Windows.Forms.Button();
			this.btnOp2 = new System.Windows.Forms.Button();
			this.btnOp3 = new System.Windows.Forms.Button();
			this.btnOp4 = new System.Windows.Forms.Button();
			this.btnOp5 = new System.Windows.Forms.Button();
			this.btnOp6 = new System.Windows.Forms.Button();
			this.btnABS = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.txtBoxConstant = new System.Windows.Forms.TextBox();
			this.btnConstantAdd = new System.Windows.Forms.Button();
			this.txtBoxRealExpression = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.button1 = new System.Windows.Forms.Button();
			this.btnReset = new System.Windows.Forms.Button();
			this.txtBoxExpression = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.txtBoxColumnName = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.gbColumns = new System.Windows.Forms.GroupBox();
			this.listBoxColumnCaptions = new System.Windows.Forms.ListBox();
			this.gbOperators = new System.Windows.Forms.GroupBox();
			this.groupBoxAddConstant = new System.Windows.Forms.GroupBox();
			this.dtpConstant = new System.Windows.Forms.DateTimePicker();
			this.gbCondition = new System.Windows.Forms.GroupBox();
			this.btnLOp5 = new System.Windows.Forms.Button();
			this.btnLOp4 = new System.Windows.Forms.Button();
			this.btnLOp3 = new System.Windows.Forms.Button();
			this.btnLOp2 = new System.Windows.Forms.Button();
			this.btnLOp1 = new System.Windows.Forms.Button();
			this.btnIf = new System.Windows.Forms.Button();
			this.btnSubString = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.numSubStrStart = new System.Windows.Forms.NumericUpDown();
			this.label7 = new System.Windows.Forms.Label();
			this.numSubStrlen = new System.Windows.Forms.NumericUpDown();
			this.gbFunctions = new System.Windows.Forms.GroupBox();
			this.label8 = new System.Windows.Forms.Label();
			this.cboDateDiffIn = new System.Windows.Forms.ComboBox();
			this.btnCurrentDate = new System.Windows.Forms.Button();
			this.btnDateDiff = new System.Windows.Forms.Button();
			this.chkBoxRemoveZeros = new System.Windows.Forms.CheckBox();
			this.btnToText = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.gbColumns.SuspendLayout();
			this.gbOperators.SuspendLayout();
			this.groupBoxAddConstant.SuspendLayout();
			this.gbCondition.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numSubStrStart)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numSubStrlen)).BeginInit();
			this.gbFunctions.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Location = new System.Drawing.Point(221, 408);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(238, 59);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Rules";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(6, 71);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(228, 50);
			this.label4.TabIndex = 0;
			this.label4.Text = resources.GetString("label4.Text");
			// 
			// btnOp1
			// 
			this.btnOp1.Enabled = false;
			this.btnOp1.Location = new System.Drawing.Point(18, 14);
			this.btnOp1.Name = "btnOp1";
			this.btnOp1.Size = new System.Drawing.Size(22, 23);
			this.btnOp1.TabIndex = 9;
			this.btnOp1.Text = "+";
			this.btnOp1.UseVisualStyleBackColor = true;
			this.btnOp1.Click += new System.EventHandler(this.btnOp_Click);
			// 
			// btnOp2
			// 
			this.btnOp2.Enabled = false;
			this.btnOp2.Location = new System.Drawing.Point(46, 14);
			this.btnOp2.Name = "btnOp2";
			this.btnOp2.Size = new System.Drawing.Size(22, 23);
			this.btnOp2.TabIndex = 10;
			this.btnOp2.Text = "-";
			this.btnOp2.UseVisualStyleBackColor = true;
			this.btnOp2.Click += new System.EventHandler(this.btnOp_Click);
			// 
			// btnOp3
			// 
			this.btnOp3.Enabled = false;
			this.btnOp3.Location = new System.Drawing.Point(74, 14);
			this.btnOp3.Name = "btnOp3";
			this.btnOp3.Size = new System.Drawing.Size(22, 23);
			this.btnOp3.TabIndex = 11;
			this.btnOp3.Text = "*";
			this.btnOp3.UseVisualStyleBackColor = true;
			this.btnOp3.Click += new System.EventHandler(this.btnOp_Click);
			// 
			// btnOp4
			// 
			this.btnOp4.Enabled = false;
			this.btnOp4.Location = new System.Drawing.Point(102, 14);
			this.btnOp4.Name = "btnOp4";
			this.btnOp4.Size = new System.Drawing.Size(22, 23);
			this.btnOp4.TabIndex = 12;
			this.btnOp4.Text = "/";
			this.btnOp4.UseVisualStyleBackColor = true;
			this.btnOp4.Click += new System.EventHandler(this.btnOp_Click);
			// 
			// btnOp5
			// 
			this.btnOp5.Location = new System.Drawing.Point(130, 14);
			this.btnOp5.Name = "btnOp5";
			this.btnOp5.Size = new System.Drawing.Size(22, 23);
			this.btnOp5.TabIndex = 13;
			this.btnOp5.Text = "(";
			this.btnOp5.UseVisualStyleBackColor = true;
			this.btnOp5.Click += new System.EventHandler(this.btnOp5_Click);
			// 
			// btnOp6
			// 
			this.btnOp6.Location = new System.Drawing.Point(158, 14);
			this.btnOp6.Name = "btnOp6";
			this.btnOp6.Size = new System.Drawing.Size(22, 23);
			this.btnOp6.TabIndex = 14;
			this.btnOp6.Text = ")";
			this.btnOp6.UseVisualStyleBackColor = true;
			this.btnOp6.Click += new System.EventHandler(this.btnOp6_Click);
			// 
			// btnABS
			// 
			this.btnABS.Location = new System.Drawing.Point(186, 14);
			this.btnABS.Name = "btnABS";
			this.btnABS.Size = new System.Drawing.Size(36, 23);
			this.btnABS.TabIndex = 15;
			this.btnABS.Text = "ABS";
			this.btnABS.UseVisualStyleBackColor = true;
			this.btnABS.Click += new System.EventHandler(this.button6_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 22);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(71, 13);
			this.label3.TabIndex = 16;
			this.label3.Text = "Add Constant";
			// 
			// txtBoxConstant
			// 
			this.txtBoxConstant.Location = new System.Drawing.Point(78, 19);
			this.txtBoxConstant.Name = "txtBoxConstant";
			this.txtBoxConstant.Size = new System.Drawing.Size(114, 20);
			this.txtBoxConstant.TabIndex = 17;
			this.txtBoxConstant.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBoxConstant_KeyPress);
			// 
			// btnConstantAdd
			// 
			this.btnConstantAdd.Location = new System.Drawing.Point(198, 17);
			this.btnConstantAdd.Name = "btnConstantAdd";
			this.btnConstantAdd.Size = new System.Drawing.Size(36, 23);
			this.btnConstantAdd.TabIndex = 18;
			this.btnConstantAdd.Text = "A&dd";
			this.btnConstantAdd.UseVisualStyleBackColor = true;
			this.btnConstantAdd.Click += new System.EventHandler(this.btnConstantAdd_Click);
			// 
			// txtBoxRealExpression
			// 
			this.txtBoxRealExpression.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
			this.txtBoxRealExpression.Location = new System.Drawing.Point(12, 473);
			this.txtBoxRealExpression.Name = "txtBoxRealExpression";
			this.txtBoxRealExpression.ReadOnly = true;
			this.txtBoxRealExpression.Size = new System.Drawing.Size(308, 20);
			this.txtBoxRealExpression.TabIndex = 19;
			this.txtBoxRealExpression.Visible = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.button1);
			this.groupBox2.Controls.Add(this.btnReset);
			this.groupBox2.Controls.Add(this.txtBoxExpression);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.txtBoxColumnName);
			this.groupBox2.Location = new System.Drawing.Point(10, 12);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(446, 72);
			this.groupBox2.TabIndex = 21;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "New Column";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(344, 16);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(41, 23);
			this.button1.TabIndex = 26;
			this.button1.Text = "&Back";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// btnReset
			// 
			this.btnReset.Location = new System.Drawing.Point(391, 16);
			this.btnReset.Name = "btnReset";
			this.btnReset.Size = new System.Drawing.Size(40, 23);
			this.btnReset.TabIndex = 23;
			this.btnReset.Text = "&Clear";
			this.btnReset.UseVisualStyleBackColor = true;
			this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
			// 
			// txtBoxExpression
			// 
			this.txtBoxExpression.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.txtBoxExpression.HideSelection = false;
			this.txtBoxExpression.Location = new System.Drawing.Point(102, 45);
			this.txtBoxExpression.Name = "txtBoxExpression";
			this.txtBoxExpression.ReadOnly = true;
			this.txtBoxExpression.Size = new System.Drawing.Size(329, 20);
			this.txtBoxExpression.TabIndex = 7;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(38, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(58, 13);
			this.label2.TabIndex = 9;
			this.label2.Text = "Expression";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(81, 13);
			this.label1.TabIndex = 8;
			this.label1.Text = "Column Caption";
			// 
			// txtBoxColumnName
			// 
			this.txtBoxColumnName.Location = new System.Drawing.Point(102, 19);
			this.txtBoxColumnName.Name = "txtBoxColumnName";
			this.txtBoxColumnName.Size = new System.Drawing.Size(130, 20);
			this.txtBoxColumnName.TabIndex = 6;
			this.txtBoxColumnName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBoxColumnName_KeyPress);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(404, 473);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(53, 23);
			this.btnCancel.TabIndex = 22;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
			this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnAdd.Location = new System.Drawing.Point(325, 473);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(73, 23);
			this.btnAdd.TabIndex = 21;
			this.btnAdd.Text = "&Add Column";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 12);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(0, 13);
			this.label5.TabIndex = 22;
			// 
			// gbColumns
			// 
			this.gbColumns.Controls.Add(this.listBoxColumnCaptions);
			this.gbColumns.Location = new System.Drawing.Point(10, 90);
			this.gbColumns.Name = "gbColumns";
			this.gbColumns.Padding = new System.Windows.Forms.Padding(7);
			this.gbColumns.Size = new System.Drawing.Size(205, 377);
			this.gbColumns.TabIndex = 23;
			this.gbColumns.TabStop = false;
			this.gbColumns.Text = "Available Column(s)";
			// 
			// listBoxColumnCaptions
			// 
			this.listBoxColumnCaptions.DisplayMember = "Caption";
			this.listBoxColumnCaptions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBoxColumnCaptions.FormattingEnabled = true;
			this.listBoxColumnCaptions.Location = new System.Drawing.Point(7, 20);
			this.listBoxColumnCaptions.Name = "listBoxColumnCaptions";
			this.listBoxColumnCaptions.Size = new System.Drawing.Size(191, 342);
			this.listBoxColumnCaptions.TabIndex = 9;
			this.listBoxColumnCaptions.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBoxColumnCaptions_MouseDoubleClick);
			this.listBoxColumnCaptions.SelectedIndexChanged += new System.EventHandler(this.listBoxColumnCaptions_SelectedIndexChanged);
			// 
			// gbOperators
			// 
			this.gbOperators.Controls.Add(this.btnOp1);
			this.gbOperators.Controls.Add(this.btnOp2);
			this.gbOperators.Controls.Add(this.btnOp3);
			this.gbOperators.Controls.Add(this.btnOp4);
			this.gbOperators.Controls.Add(this.btnOp5);
			this.gbOperators.Controls.Add(this.btnOp6);
			this.gbOperators.Controls.Add(this.btnABS);
			this.gbOperators.Location = new System.Drawing.Point(221, 90);
			this.gbOperators.Name = "gbOperators";
			this.gbOperators.Size = new System.Drawing.Size(236, 43);
			this.gbOperators.TabIndex = 24;
			this.gbOperators.TabStop = false;
			this.gbOperators.Text = "Operators";
			// 
			// groupBoxAddConstant
			// 
			this.groupBoxAddConstant.Controls.Add(this.dtpConstant);
			this.groupBoxAddConstant.Controls.Add(this.txtBoxConstant);
			this.groupBoxAddConstant.Controls.Add(this.label3);
			this.groupBoxAddConstant.Controls.Add(this.btnConstantAdd);
			this.groupBoxAddConstant.Location = new System.Drawing.Point(221, 188);
			this.groupBoxAddConstant.Name = "groupBoxAddConstant";
			this.groupBoxAddConstant.Size = new System.Drawing.Size(238, 46);
			this.groupBoxAddConstant.TabIndex = 25;
			this.groupBoxAddConstant.TabStop = false;
			this.groupBoxAddConstant.Text = "Constants";
			// 
			// dtpConstant
			// 
			this.dtpConstant.CustomFormat = "dd-MM-yyyy";
			this.dtpConstant.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpConstant.Location = new System.Drawing.Point(78, 19);
			this.dtpConstant.Name = "dtpConstant";
			this.dtpConstant.Size = new System.Drawing.Size(114, 20);
			this.dtpConstant.TabIndex = 28;
			this.dtpConstant.Visible = false;
			// 
			// gbCondition
			// 
			this.gbCondition.Controls.Add(this.btnLOp5);
			this.gbCondition.Controls.Add(this.btnLOp4);
			this.gbCondition.Controls.Add(this.btnLOp3);
			this.gbCondition.Controls.Add(this.btnLOp2);
			this.gbCondition.Controls.Add(this.btnLOp1);
			this.gbCondition.Controls.Add(this.btnIf);
			this.gbCondition.Location = new System.Drawing.Point(221, 139);
			this.gbCondition.Name = "gbCondition";
			this.gbCondition.Size = new System.Drawing.Size(236, 43);
			this.gbCondition.TabIndex = 26;
			this.gbCondition.TabStop = false;
			this.gbCondition.Text = "Conditions";
			// 
			// btnLOp5
			// 
			this.btnLOp5.Location = new System.Drawing.Point(195, 14);
			this.btnLOp5.Name = "btnLOp5";
			this.btnLOp5.Size = new System.Drawing.Size(27, 23);
			this.btnLOp5.TabIndex = 5;
			this.btnLOp5.Text = ">=";
			this.btnLOp5.UseVisualStyleBackColor = true;
			this.btnLOp5.Click += new System.EventHandler(this.btnLOp_Click);
			// 
			// btnLOp4
			// 
			this.btnLOp4.Location = new System.Drawing.Point(162, 14);
			this.btnLOp4.Name = "btnLOp4";
			this.btnLOp4.Size = new System.Drawing.Size(27, 23);
			this.btnLOp4.TabIndex = 4;
			this.btnLOp4.Text = "<=";
			this.btnLOp4.UseVisualStyleBackColor = true;
			this.btnLOp4.Click += new System.EventHandler(this.btnLOp_Click);
			// 
			// btnLOp3
			// 
			this.btnLOp3.Location = new System.Drawing.Point(134, 14);
			this.btnLOp3.Name = "btnLOp3";
			this.btnLOp3.Size = new System.Drawing.Size(22, 23);
			this.btnLOp3.TabIndex = 3;
			this.btnLOp3.Text = "<";
			this.btnLOp3.UseVisualStyleBackColor = true;
			this.btnLOp3.Click += new System.EventHandler(this.btnLOp_Click);
			// 
			// btnLOp2
			// 
			this.btnLOp2.Location = new System.Drawing.Point(106, 14);
			this.btnLOp2.Name = "btnLOp2";
			this.btnLOp2.Size = new System.Drawing.Size(22, 23);
			this.btnLOp2.TabIndex = 2;
			this.btnLOp2.Text = ">";
			this.btnLOp2.UseVisualStyleBackColor = true;
			this.btnLOp2.Click += new System.EventHandler(this.btnLOp_Click);
			// 
			// btnLOp1
			// 
			this.btnLOp1.Location = new System.Drawing.Point(78, 14);
			this.btnLOp1.Name = "btnLOp1";
			this.btnLOp1.Size = new System.Drawing.Size(22, 23);
			this.btnLOp1.TabIndex = 1;
			this.btnLOp1.Text = "=";
			this.btnLOp1.UseVisualStyleBackColor = true;
			this.btnLOp1.Click += new System.EventHandler(this.btnLOp_Click);
			// 
			// btnIf
			// 
			this.btnIf.Location = new System.Drawing.Point(18, 14);
			this.btnIf.Name = "btnIf";
			this.btnIf.Size = new System.Drawing.Size(54, 23);
			this.btnIf.TabIndex = 0;
			this.btnIf.Text = "&If";
			this.btnIf.UseVisualStyleBackColor = true;
			this.btnIf.Click += new System.EventHandler(this.btnIf_Click);
			// 
			// btnSubString
			// 
			this.btnSubString.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSubString.Location = new System.Drawing.Point(11, 17);
			this.btnSubString.Name = "btnSubString";
			this.btnSubString.Size = new System.Drawing.Size(66, 21);
			this.btnSubString.TabIndex = 0;
			this.btnSubString.Text = "SubString";
			this.btnSubString.UseVisualStyleBackColor = true;
			this.btnSubString.Click += new System.EventHandler(this.btnSubString_Click);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(90, 21);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(30, 13);
			this.label6.TabIndex = 1;
			this.label6.Text = "From";
			// 
			// numSubStrStart
			// 
			this.numSubStrStart.Location = new System.Drawing.Point(126, 17);
			this.numSubStrStart.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numSubStrStart.Name = "numSubStrStart";
			this.numSubStrStart.Size = new System.Drawing.Size(33, 20);
			this.numSubStrStart.TabIndex = 2;
			this.numSubStrStart.ValueChanged += new System.EventHandler(this.numSubStrStart_ValueChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(159, 21);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(40, 13);
			this.label7.TabIndex = 3;
			this.label7.Text = "Length";
			// 
			// numSubStrlen
			// 
			this.numSubStrlen.Location = new System.Drawing.Point(199, 17);
			this.numSubStrlen.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numSubStrlen.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numSubStrlen.Name = "numSubStrlen";
			this.numSubStrlen.Size = new System.Drawing.Size(33, 20);
			this.numSubStrlen.TabIndex = 4;
			this.numSubStrlen.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numSubStrlen.ValueChanged += new System.EventHandler(this.numSubStrlen_ValueChanged);
			// 
			// gbFunctions
			// 
			this.gbFunctions.Controls.Add(this.label8);
			this.gbFunctions.Controls.Add(this.cboDateDiffIn);
			this.gbFunctions.Controls.Add(this.btnCurrentDate);
			this.gbFunctions.Controls.Add(this.btnDateDiff);
			this.gbFunctions.Controls.Add(this.chkBoxRemoveZeros);
			this.gbFunctions.Controls.Add(this.btnToText);
			this.gbFunctions.Controls.Add(this.numSubStrlen);
			this.gbFunctions.Controls.Add(this.label7);
			this.gbFunctions.Controls.Add(this.numSubStrStart);
			this.gbFunctions.Controls.Add(this.label6);
			this.gbFunctions.Controls.Add(this.btnSubString);
			this.gbFunctions.Location = new System.Drawing.Point(221, 240);
			this.gbFunctions.Name = "gbFunctions";
			this.gbFunctions.Size = new System.Drawing.Size(238, 146);
			this.gbFunctions.TabIndex = 27;
			this.gbFunctions.TabStop = false;
			this.gbFunctions.Text = "Functions";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(15, 115);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(68, 13);
			this.label8.TabIndex = 14;
			this.label8.Text = "Difference In";
			// 
			// cboDateDiffIn
			// 
			this.cboDateDiffIn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDateDiffIn.FormattingEnabled = true;
			this.cboDateDiffIn.Items.AddRange(new object[] {
            "Year",
            "Quarter",
            "Month",
            "Day"});
			this.cboDateDiffIn.Location = new System.Drawing.Point(96, 112);
			this.cboDateDiffIn.Name = "cboDateDiffIn";
			this.cboDateDiffIn.Size = new System.Drawing.Size(136, 21);
			this.cboDateDiffIn.TabIndex = 13;
			// 
			// btnCurrentDate
			// 
			this.btnCurrentDate.Location = new System.Drawing.Point(11, 75);
			this.btnCurrentDate.Name = "btnCurrentDate";
			this.btnCurrentDate.Size = new System.Drawing.Size(75, 21);
			this.btnCurrentDate.TabIndex = 12;
			this.btnCurrentDate.Text = "Current Date";
			this.btnCurrentDate.UseVisualStyleBackColor = true;
			this.btnCurrentDate.Click += new System.EventHandler(this.btnCurrentDate_Click);
			// 
			// btnDateDiff
			// 
			this.btnDateDiff.Location = new System.Drawing.Point(96, 76);
			this.btnDateDiff.Name = "btnDateDiff";
			this.btnDateDiff.Size = new System.Drawing.Size(91, 21);
			this.btnDateDiff.TabIndex = 11;
			this.btnDateDiff.Text = "Date Difference";
			this.btnDateDiff.UseVisualStyleBackColor = true;
			this.btnDateDiff.Click += new System.EventHandler(this.btnDateDiff_Click);
			// 
			// chkBoxRemoveZeros
			// 
			this.chkBoxRemoveZeros.AutoSize = true;
			this.chkBoxRemoveZeros.Location = new System.Drawing.Point(93, 50);
			this.chkBoxRemoveZeros.Name = "chkBoxRemoveZeros";
			this.chkBoxRemoveZeros.Size = new System.Drawing.Size(127, 17);
			this.chkBoxRemoveZeros.TabIndex = 10;
			this.chkBoxRemoveZeros.Text = "Remove trailing zeros";
			this.chkBoxRemoveZeros.UseVisualStyleBackColor = true;
			// 
			// btnToText
			// 
			this.btnToText.Location = new System.Drawing.Point(11, 46);
			this.btnToText.Name = "btnToText";
			this.btnToText.Size = new System.Drawing.Size(66, 21);
			this.btnToText.TabIndex = 5;
			this.btnToText.Text = "ToText";
			this.btnToText.UseVisualStyleBackColor = true;
			this.btnToText.Click += new System.EventHandler(this.btnToText_Click);
			// 
			// FrmNewColumn
			// 
			this.AcceptButton = this.btnAdd;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(465, 506);
			this.Controls.Add(this.gbFunctions);
			this.Controls.Add(this.gbCondition);
			this.Controls.Add(this.groupBoxAddConstant);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.gbOperators);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.gbColumns);
			this.Controls.Add(this.txtBoxRealExpression);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmNewColumn";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Custom Column";
			this.Load += new System.EventHandler(this.frmNewColumn_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.gbColumns.ResumeLayout(false);
			this.gbOperators.ResumeLayout(false);
			this.groupBoxAddConstant.ResumeLayout(false);
			this.groupBoxAddConstant.PerformLayout();
			this.gbCondition.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numSubStrStart)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numSubStrlen)).EndInit();
			this.gbFunctions.ResumeLayout(false);
			this.gbFunctions.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
