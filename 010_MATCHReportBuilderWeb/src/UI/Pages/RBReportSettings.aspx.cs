/*
 * Lets a user edit the font and colors of a report's named styles, one style at a time. On first
 * load the list box is filled from the report's styles and the first style is shown. Each
 * selection change writes the controls back into the style shown before, whose name is kept in a
 * hidden field, and only then loads the new one. Colors pass between server and browser as
 * six-digit hex strings in hidden fields that the client color picker binds to.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

using MATCH.ReportBuilder.Engine;
using MATCH.ReportBuilder.Web;

using Style = MATCH.ReportBuilder.Engine.Style;


namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public class RBReportSettings : BasePage
    {
        /// <summary>
        /// Fetched again on every request in Page_Load, so every handler below relies on Page_Load
        /// having run first.
        /// </summary>
        private Report rpt;

        protected TextBox txtFontSize;
        protected TextBox txtFontName;
        protected TextBox txtForeColor;
        protected TextBox txtBackColor;
        protected CheckBox cbItalic;
        protected CheckBox cbBold;
        protected CheckBox cbUnderline;
        protected ListBox ListBox1;
        /// <summary>
        /// Holds the name of the style the controls currently show, so saveStyle writes to it and
        /// not to the newly selected style.
        /// </summary>
        protected HiddenField lastSelectedStyle;
        protected HiddenField hdnForeColor;
        protected HiddenField hdnBackColor;

        protected void Page_Load(object sender, EventArgs e)
        {
			rpt = GetReport();

			if (!IsPostBack)
			{
				foreach (Style style in new System.Collections.Generic.List<Style>(rpt.Styles.Values))
				{
                    ListBox1.Items.Add(new ListItem(style.Title, style.Name));
				}

                //init
                ListBox1.SelectedIndex = 0;
                lastSelectedStyle.Value = ListBox1.SelectedValue;
                setStyle(rpt.Styles[ListBox1.SelectedValue]);
			}

            if (this.Page.IsPostBack)
            {
                // Binds the client color picker to the hidden color fields again after each
                // postback.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "installColorPicker", "hdnBackColor = document.getElementById('hdnBackColor');hdnForeColor = document.getElementById('hdnForeColor');jscolor.bind();", true);
            }
        }

        protected void ListBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Must run before setStyle, which overwrites the controls; in the other order the
            // edits to the previous style would be lost.
            saveStyle();

            setStyle(rpt.Styles[ListBox1.SelectedValue]);

            //update last selected style
            lastSelectedStyle.Value = ListBox1.SelectedValue;
        }

        protected void saveStyle()
        {
            Style style = rpt.Styles[lastSelectedStyle.Value];
            // Non-numeric text makes the conversion throw.
            float fontSize = (float)Convert.ToDecimal(txtFontSize.Text);
            // Flags combine, so Bold and Underline checked give Bold | Underline.
            FontStyle fontStyle = FontStyle.Regular;

            if (cbBold.Checked)
                fontStyle |= FontStyle.Bold;

            if (cbItalic.Checked)
                fontStyle |= FontStyle.Italic;

            if (cbUnderline.Checked)
                fontStyle |= FontStyle.Underline;

            style.Font = new Font(txtFontName.Text, fontSize, fontStyle, GraphicsUnit.Point);
            style.ForeColor = fromHexNotation(hdnForeColor.Value);
            style.BackColor1 = fromHexNotation(hdnBackColor.Value);
        }

        protected void btnClose_Click(object sender, System.EventArgs e)
        {
            // remember last style change (for example:with user selection)
            saveStyle();

            ScriptManager.RegisterStartupScript(this, this.GetType(), "close", "window.close();", true);
        }

        private void setStyle(Style style)
        {
            txtFontName.Text = style.Font.FontFamily.Name;
            txtFontSize.Text = style.Font.SizeInPoints.ToString();
            cbBold.Checked = style.Font.Bold;
            cbItalic.Checked = style.Font.Italic;
            cbUnderline.Checked = style.Font.Underline;
            hdnForeColor.Value = toHexNotation(style.ForeColor);
            hdnBackColor.Value = toHexNotation(style.BackColor1);
        }

        /// <summary>
        /// Writes each channel as two uppercase hex digits and drops alpha and '#', so R=10, G=255,
        /// B=0 gives "0AFF00".
        /// </summary>
        private string toHexNotation(Color c)
        {
            string r = string.Format("{0:X}", c.R);
            r = (r.Length == 1) ? "0" + r : r;
            string g = string.Format("{0:X}", c.G);
            g = (g.Length == 1) ? "0" + g : g;
            string b = string.Format("{0:X}", c.B);
            b = (b.Length == 1) ? "0" + b : b;

            return r + g + b;
        }

        private Color fromHexNotation(string hex)
        {
            //Remove # if present
            string _hex = hex.TrimStart('#'); 

            //Convert RGB Chars to Ints 
            int R; 
            R = (int.TryParse(_hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out R)) ? R : 0; 

            int G; 
            G = (int.TryParse(_hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out G)) ? G : 0;

            int B; 
            B = (int.TryParse(_hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out B)) ? B : 0;

            return Color.FromArgb(R, G, B); 
        }

        private Color getColorPickerValue(string ColorPickerId)
        {
            int red = 0, green = 0, blue = 0;
            // Reads the form fields named id_red, id_green and id_blue. A missing or non-numeric
            // value counts as 0.
            red = (int.TryParse(Request.Form[ColorPickerId + "_red"], out red)) ? red : 0;            
            green = (int.TryParse(Request.Form[ColorPickerId + "_green"], out green)) ? green : 0;
            blue = (int.TryParse(Request.Form[ColorPickerId + "_blue"], out blue)) ? blue : 0;
            
            return Color.FromArgb(255, red, green, blue);
        }

        private string getColorPickerScript(string id, string container, Color c)
        {
            // For id "fc", container "box" and pure red this gives "var fc = new
            // jsf.Controls.ColorPicker('fc','box',255,0,0);".
            return string.Format("var {0} = new jsf.Controls.ColorPicker('{0}','{1}',{2},{3},{4});", id, container, c.R, c.G, c.B);
        }



        protected void btnDefault_Click(object sender, EventArgs e)
        {
            // Only loads the default values into the controls. They reach the style when saveStyle
            // next runs.
            setStyle(rpt.Styles[ListBox1.SelectedValue].DefaultStyle);
        }

    }
}
