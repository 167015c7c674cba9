/*
 * Edits preferences through one dialog that runs in one of two modes chosen by the constructor
 * used: application-wide, or tied to a single report. In global mode the logo, email, export and
 * header/footer tabs read and write the application registry, and the style tab is removed. In
 * report mode only the style and header/footer tabs remain, and they write straight into the
 * report and its Style objects. The globalPrefernces flag, set during construction, decides which
 * branch the Load handler and the header/footer handlers take. Nothing is stored until the Save
 * button on the relevant tab is pressed, except the report's header/footer flag, which the radio
 * handler sets at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win.UI.Forms
{
    public partial class FrmPrefrences : Form
    {
        private Report rpt;
        private MATCH.ReportBuilder.Engine.Application app;
        private IRegistry exportKey;
        private IRegistry emailKey;
        private FontDialog fontDialog1;
        private bool globalPrefernces;

        /// <summary>
        /// Maps GradientModeIndex positions to modes, so its order must match the combo items:
        /// None, Vertical, Horizontal, Backward Diagonal, Forward Diagonal. For example, index 2
        /// means Horizontal.
        /// </summary>
        private readonly GradientModes[] gradients = new GradientModes[] { GradientModes.None, GradientModes.Vertical, GradientModes.Horizontal, GradientModes.BackwardDiagonal, GradientModes.ForwardDiagonal };

        public FrmPrefrences(MATCH.ReportBuilder.Engine.Application app)
          : this(app, true)
        {
        }

        /// <summary>
        /// Setup shared by both public constructors. The report constructor calls this first and
        /// then overrides globalPrefernces.
        /// </summary>
        private FrmPrefrences(MATCH.ReportBuilder.Engine.Application app, bool removeTabColorSettings)
        {
            InitializeComponent();
            fontDialog1 = new FontDialog();
            this.app = app;
            globalPrefernces = true;
            // Each No Color link keeps its swatch button in Tag, so the single noColor handler
            // knows which button to clear.
            llNoColor2.Tag = BackColor1;
            llNoColor3.Tag = BackColor2;
            exportKey = this.app.Registry.OpenKey("Preferences\\Export");
            if (removeTabColorSettings) tabControl1.TabPages.Remove(tabColourSetting);
        }

        //Report specific
        public FrmPrefrences(Report Report)
          : this(Report.Application, false)
        {
            // Set after the chained constructor has already made it true, so report mode wins.
            globalPrefernces = false;
            rpt = Report;
            // Replaces the designer's fixed strings with the report's Style objects, because the
            // style handlers cast SelectedItem to Style.
            listStyleItems.Items.Clear();
            listStyleItems.DisplayMember = "Title";
            listStyleItems.DataSource = new List<Style>(rpt.Styles.Values);
            tabControl1.TabPages.Remove(tabCompanyLogo);
            tabControl1.TabPages.Remove(tabEmail);
            tabControl1.TabPages.Remove(tabExport);
        }

        private void FrmPrefrences_Load(object sender, EventArgs e)
        {
            if (globalPrefernces)
            {
                // Opened here rather than in the constructor because only global mode has an email
                // tab, and loadEmails depends on this key.
                emailKey = app.Registry.OpenKey("Preferences\\email");


                comboLogoPosition.SelectedIndex = exportKey.GetValue("LogoPosition", 0);
                // When nothing is stored, this falls back to the bundled logo under the
                // application path.
                txtBoxLogoPath.Text = exportKey.GetValue("LogoPath", app.Connection.ApplicationPath + "Resources\\CompanyLogo.bmp");
                // These two values are read from app.Registry by a path@name string, not through
                // exportKey. btnSaveExport_Click writes them back the same way.
                chkBoxShowOptionForm.Checked = app.Registry.GetValue("Preferences\\export@ShowXLSExportOptionForm", true);
                txtTextExportLinesPerPage.Text = Convert.ToString(app.Registry.GetValue("Preferences\\export@TextExportLinesPerPage", 70));

                try
                {
                    // If the file is missing or not a readable image, the box shows its error
                    // image and no message appears.
                    pictureBox1.Image = Image.FromFile(txtBoxLogoPath.Text);
                }
                catch
                {
                    pictureBox1.Image = pictureBox1.ErrorImage;
                }


                loadEmails();

                // In global mode there is no report to choose between, so the radios are hidden
                // and the application's notes are shown.
                rbGloabalHeadFoot.Visible = false;
                rbRptHeadFoot.Visible = false;
                txtHeader.Text = app.HeadNote;
                txtFooter.Text = app.FootNote;
               
            }
            else
            {
                // Selecting the first style fires listBox1_SelectedIndexChanged, which fills the
                // font, color and gradient controls.
                listStyleItems.SelectedIndex = 0;
                // Setting Checked can fire rbGloabalHeadFoot_CheckedChanged. That handler enables
                // or disables the text boxes and writes the same flag back to the report.
                rbGloabalHeadFoot.Checked = rpt.UseGlobalHeaderFooter;
                rbRptHeadFoot.Checked = !rpt.UseGlobalHeaderFooter;
                txtHeader.Text = rpt.HeadNote;
                txtFooter.Text = rpt.FootNote;
            }
        }
        //This method loads all email accounts previously saved in this application.
        private void loadEmails()
        {

            string item;
            string[] emails;
            comboBoxEmails.Items.Clear();
            // Each email account is a subkey of emailKey whose name is the email address.
            emails = emailKey.GetSubkeyNames();

            //Load email settings list
            for (int i = 0; i < emails.Length; i++)
            {
                item = emails[i];
                comboBoxEmails.Items.Add(item);
            }

            // Selecting index 0 fires comboBoxEmails_SelectedIndexChanged, which fills the fields.
            // With no accounts, everything except New is disabled and cleared.
            if (comboBoxEmails.Items.Count > 0) comboBoxEmails.SelectedIndex = 0;
            else
            {
                comboBoxEmails.Enabled = false;
                btnDeleteEmail.Enabled = false;
                btnSaveEmail.Enabled = false;
                btnNewEmail.Enabled = true;
                txtBoxEmail.Text = "";
                txtBoxSMTPServer.Text = "";
                txtBoxSMTPUser.Text = "";
                txtBoxSMTPPassword.Text = "";
                txtBoxSMTPUser.Enabled = false;
                txtBoxSMTPPassword.Enabled = false;
                txtBoxSMTPServer.Enabled = false;
                txtBoxEmail.Enabled = false;
            }

        }

        /// <summary>
        /// Shared Click handler for the fore-color and both back-color swatches. The button's own
        /// BackColor is the stored color value.
        /// </summary>
        private void SetColor(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            ColorDialog dlgColor = new ColorDialog();
            dlgColor.FullOpen = true;
            dlgColor.Color = btn.BackColor;
            // Transparent marks "no color", so the dialog opens on White instead. If the dialog is
            // cancelled, the swatch keeps its old color.
            dlgColor.Color = dlgColor.Color == Color.Transparent ? Color.White : dlgColor.Color;
            if (dlgColor.ShowDialog() == DialogResult.OK)
            {
                btn.BackColor = dlgColor.Color;
            }
            dlgColor.Dispose();
            dlgColor = null;
        }

        private void comboBoxGradient_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A second back color only makes sense for a gradient, so it is shown for any index
            // above 0 (None).
            lblBackColor2.Visible = GradientModeIndex.SelectedIndex > 0;
            BackColor2.Visible = lblBackColor2.Visible;
            llNoColor3.Visible = lblBackColor2.Visible;
        }

        /// <summary>
        /// Copies the controls into the selected Style object in memory. The font comes from
        /// fontDialog1, which listBox1_SelectedIndexChanged or the font button keeps in step with
        /// the selection.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            Style s = (Style)listStyleItems.SelectedItem;

            s.BackColor1 = BackColor1.BackColor;
            s.BackColor2 = BackColor2.BackColor;
            s.Font = fontDialog1.Font;
            s.ForeColor = btnForeColor.BackColor;
            s.GradientMode = gradients[GradientModeIndex.SelectedIndex];
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            Style style = (Style)listStyleItems.SelectedItem;
            txtBoxFont.Text = style.Font.Name;
            btnForeColor.BackColor = style.ForeColor;
            BackColor1.BackColor = style.BackColor1;
            BackColor2.BackColor = style.BackColor2;
            fontDialog1.Font = style.Font;
            // A mode that is not in the gradients array gives -1, which is shown as None (index
            // 0).
            int index = Array.IndexOf(gradients, style.GradientMode);
            index = index < 0 ? 0 : index;
            GradientModeIndex.SelectedIndex = index;
            // This overwrites the name set earlier, so the box ends up as, for example, "Arial,
            // 10, Bold".
            txtBoxFont.Text = style.Font.Name + ", " + style.Font.Size + ", " + style.Font.Style;
        }

        //Idependant of Report Object.
        private FontStyle getFontStyle(string Style)
        {
            // Matches after trimming and lowercasing, so " Italic " gives Italic. Any other text,
            // such as "underline", falls through to Bold | Italic.
            if (Style.Trim().ToLower() == "bold") return FontStyle.Bold;
            if (Style.Trim().ToLower() == "regular") return FontStyle.Regular;
            if (Style.Trim().ToLower() == "italic") return FontStyle.Italic;
            else return FontStyle.Bold | FontStyle.Italic;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnDefault_Click(object sender, EventArgs e)
        {
            // Loads the style's default values into the controls only. The Style changes only when
            // Save is pressed.
            Style s = (Style)listStyleItems.SelectedItem;
            fontDialog1.Font = s.DefaultStyle.Font;
            btnForeColor.BackColor = s.DefaultStyle.ForeColor;
            BackColor1.BackColor = s.DefaultStyle.BackColor1;
            BackColor2.BackColor = s.DefaultStyle.BackColor2;
            int index = Array.IndexOf(gradients, s.DefaultStyle.GradientMode);
            index = index < 0 ? 0 : index;
            GradientModeIndex.SelectedIndex = index;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnFontSelect_Click_1(object sender, EventArgs e)
        {
            if (fontDialog1.ShowDialog() == DialogResult.OK)
            {
                // Shows the chosen font as family, size in points and style, for example "Arial,
                // 12pt, Bold".
                txtBoxFont.Text = fontDialog1.Font.FontFamily.Name + ", " + fontDialog1.Font.SizeInPoints.ToString() + "pt, " + fontDialog1.Font.Style.ToString();
            }
        }

        private void btnLogoSelect_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Images Files|*.bmp;*.png;*.jpeg;*.jpg;";
            dialog.FileName = "";

            if (dialog.ShowDialog() == DialogResult.OK)
            {

                try
                {
                    // The image is loaded before the path is set, so a file that fails to load
                    // leaves both the path and the preview unchanged.
                    pictureBox1.Image = Image.FromFile(dialog.FileName);
                    txtBoxLogoPath.Text = dialog.FileName;
                }
                catch
                {
                    MessageBox.Show("Unable to load Logo.", System.Windows.Forms.Application.ProductName,
                      MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
            dialog.Dispose();
            dialog = null;
        }

        private void btnSave2_Click(object sender, EventArgs e)
        {
            // Both logo settings go under Preferences\Export. The Load handler reads them back
            // with position 0 as the default.
            exportKey.SetValue("LogoPath", txtBoxLogoPath.Text);
            exportKey.SetValue("LogoPosition", comboLogoPosition.SelectedIndex);
        }

        private void btnDefault2_Click(object sender, EventArgs e)
        {
            // Resets only the controls. The defaults are not stored until btnSave2_Click runs.
            comboLogoPosition.SelectedIndex = 0;
            txtBoxLogoPath.Text = app.Connection.ApplicationPath + "Resources\\CompanyLogo.bmp";

            try
            {
                pictureBox1.Image = Image.FromFile(txtBoxLogoPath.Text);
            }
            catch
            {
                MessageBox.Show("Unable to load Logo.", System.Windows.Forms.Application.ProductName,
                  MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        private void btnCancel2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnDeleteEmail_Click(object sender, EventArgs e)
        {
            //delete email
            if (comboBoxEmails.Items.Count > 0) emailKey.DeleteKey(comboBoxEmails.SelectedItem.ToString());
            // Reloading selects the first remaining account, or disables the fields if none
            // remain.
            loadEmails();
        }

        private void btnSave3_Click(object sender, EventArgs e)
        {
            //save email
            int port;
            // A blank or non-numeric port falls back to 25.
            if (!int.TryParse(txtBoxPortNo.Text, out port)) port = 25;
            // The typed email address becomes the subkey name, so saving with an existing address
            // overwrites that account's values.
            IRegistry emailSettingsKey = emailKey.OpenKey(txtBoxEmail.Text);
            emailSettingsKey.SetValue("SMTPServer", txtBoxSMTPServer.Text);
            emailSettingsKey.SetValue("SMTPServerPort", port);
            emailSettingsKey.SetValue("SMTPUser", txtBoxSMTPUser.Text);
            emailSettingsKey.SetValue("SMTPPassword", txtBoxSMTPPassword.Text);
            emailSettingsKey.SetValue("EnableSSL", chkBoxSSL.Checked);
            btnNewEmail.Text = "&New";
            btnNewEmail.Enabled = true;
            comboBoxEmails.Enabled = true;
            btnDeleteEmail.Enabled = true;
            loadEmails();
        }


        private void btnNewEmail_Click(object sender, EventArgs e)
        {
            //add a new email
            if (btnNewEmail.Text == "&New")
            {
                btnSaveEmail.Enabled = true;
                txtBoxEmail.Enabled = true;
                txtBoxSMTPServer.Enabled = true;
                txtBoxSMTPUser.Enabled = true;
                txtBoxSMTPPassword.Enabled = true;
                btnNewEmail.Text = "C&ancel";
                comboBoxEmails.Enabled = false;
                btnDeleteEmail.Enabled = false;

                txtBoxSMTPServer.Text = "";
                txtBoxSMTPUser.Text = "";
                txtBoxSMTPPassword.Text = "";
                chkBoxSSL.Checked = false;
                txtBoxPortNo.Text = "25";

                txtBoxEmail.Focus();
            }
            else
            {
                btnNewEmail.Text = "&New";
                btnNewEmail.Enabled = true;
                comboBoxEmails.Enabled = true;
                btnDeleteEmail.Enabled = true;
                // Reselecting the first account refills the fields through
                // comboBoxEmails_SelectedIndexChanged, discarding the half-typed entry.
                if (comboBoxEmails.Items.Count > 0) comboBoxEmails.SelectedIndex = 0;
            }

        }

        private void comboBoxEmails_SelectedIndexChanged(object sender, EventArgs e)
        {
            txtBoxEmail.Text = comboBoxEmails.SelectedItem.ToString();
            IRegistry emailSettingsKey;
            emailSettingsKey = emailKey.OpenKey(comboBoxEmails.SelectedItem.ToString());
            // Missing values show placeholders: "SMTPServer", port 25 and "SMTPUser".
            txtBoxSMTPServer.Text = emailSettingsKey.GetValue("SMTPServer", "SMTPServer");
            txtBoxPortNo.Text = emailSettingsKey.GetValue("SMTPServerPort", 25).ToString();
            txtBoxSMTPUser.Text = emailSettingsKey.GetValue("SMTPUser", "SMTPUser");
            // The stored password is loaded into the box, so saving keeps it unless it is edited.
            txtBoxSMTPPassword.Text = emailSettingsKey.GetValue("SMTPPassword", "");
            chkBoxSSL.Checked = Convert.ToBoolean(emailSettingsKey.GetValue("EnableSSL", false));
        }

        private void tabEmail_Leave(object sender, EventArgs e)
        {
        }

        private void btnClose3_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnClosePaper_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FrmPrefrences_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Returns focus to the owning window after the dialog closes.
            if (Owner != null) Owner.Focus();
        }
        public Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight)
        {
             
            // Returns a new bitmap of exactly nWidth by nHeight with b stretched to fill it. The
            // caller owns both bitmaps.
            Bitmap result = new Bitmap(nWidth, nHeight);
            using (Graphics g = Graphics.FromImage(result))
                g.DrawImage(b, 0, 0, nWidth, nHeight);
            return result;
        }

     
        private void txtBoxPortNo_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and backspace (character 8) reach the port box. Every other key is
            // suppressed.
            if (char.IsDigit(e.KeyChar) || e.KeyChar == 8) e.Handled = false;
            else e.Handled = true;
        }

        /// <summary>
        /// The designer also gives this button DialogResult.OK, so a modal caller receives OK.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

    

        private void noColor(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ((Button)((LinkLabel)sender).Tag).BackColor = Color.Transparent;
        }

        private void btnSaveExport_Click(object sender, EventArgs e)
        {
            int lpp = 70;
            // On invalid input only a message is shown and neither export setting is saved. For
            // example, "60" saves 60, while "abc" saves nothing.
            if (!int.TryParse(txtTextExportLinesPerPage.Text, out lpp))
            {
                MessageBox.Show(this, "Enter a valid number of lines per page", "Exports", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                app.Registry.SetValue("Preferences\\export@ShowXLSExportOptionForm", chkBoxShowOptionForm.Checked);
                app.Registry.SetValue("Preferences\\export@TextExportLinesPerPage", lpp);
            }
        }

        private void rbGloabalHeadFoot_CheckedChanged(object sender, EventArgs e)
        {
            txtHeader.Enabled = !rbGloabalHeadFoot.Checked;
            txtFooter.Enabled = !rbGloabalHeadFoot.Checked;
            //load the header-footer if hooked to a report
            if (!globalPrefernces)
            {
                // In report mode the report's flag changes as soon as the radio changes. The boxes
                // then reload from rpt.HeadNote and rpt.FootNote, so they show what the report
                // returns under the new flag.
                rpt.UseGlobalHeaderFooter = rbGloabalHeadFoot.Checked;
                txtHeader.Text = rpt.HeadNote;
                txtFooter.Text = rpt.FootNote;
            }
        }

        private void btnSaveHeadFoot_Click(object sender, EventArgs e)
        {
            if (globalPrefernces)
            {
                app.saveHeadFoot(txtHeader.Text, txtFooter.Text);
            }
            else
            {
                rpt.UseGlobalHeaderFooter = rbGloabalHeadFoot.Checked;
                // The text is copied into the report only when it uses its own header and footer.
                // With the global option chosen, just the flag is stored.
                if (!rpt.UseGlobalHeaderFooter)
                {
                    rpt.HeadNote = txtHeader.Text;
                    rpt.FootNote = txtFooter.Text;
                }
            }
        }
    }
}
