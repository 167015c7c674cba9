/*
 * Describes the look of one part of a report, namely font, text color, two background colors and a
 * gradient mode. It stores these as attributes of a named style node in the report XML. The
 * built-in defaults are static instances, and a style read from XML falls back attribute by
 * attribute to a given default style. SaveToReportXmlDoc writes the same attributes back.
 */
using System;
using System.Drawing;
using MATCH.ReportBuilder.Engine;
using System.Xml;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace MATCH.ReportBuilder.Engine
{
    public class Style
    {
        private string name;
        private Style defaultStyle;
        private Color foreColor, backColor1, backColor2;
        private GradientModes gradientMode;
        private Font font;
        private string title;

        public string Name
        {
            get { return name; }
        }
        public Style DefaultStyle
        {
            get { return defaultStyle; }
        }
        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }
        public Color BackColor1
        {
            get { return backColor1; }
            set { backColor1 = value; }
        }
        public Color BackColor2
        {
            get { return backColor2; }
            set { backColor2 = value; }
        }
        public GradientModes GradientMode
        {
            get { return gradientMode; }
            set { gradientMode = value; }
        }
        public Font Font
        {
            get { return font; }
            set { font = value; }
        }
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// This must be declared before the static styles that use it, because static fields
        /// initialize in text order; moved below them, it would still be null when they are built.
        /// </summary>
        static Font defaultFont = new Font(new FontFamily("Arial"), 8.5f, FontStyle.Regular);
        public static Style DefaultGroupedRowStyle = new Style(new Font(new FontFamily("Arial"), 8.5f, FontStyle.Bold),
                                    Color.Lavender, Color.White);
        public static Style DefaultEvenRowStyle = new Style(defaultFont, Color.White, Color.Black);
        public static Style DefaultOddRowStyle = new Style(defaultFont, Color.LightGray, Color.Black);
        public static Style DefaultHeaderRowStyle = new Style(defaultFont, Color.Brown, Color.White);
        public static Style DefaultFooterRowStyle = new Style(defaultFont, Color.Brown, Color.White);

        /// <summary>
        /// The argument order differs from the five-argument constructor: the background color
        /// comes second and fills both background colors with no gradient, which gives a solid
        /// fill.
        /// </summary>
        private Style(Font Font, Color BackColor1, Color ForeColor)
            : this(Font, ForeColor, BackColor1, BackColor1, GradientModes.None)
        {
        }
        private Style(Font Font, Color ForeColor, Color BackColor1, Color BackColor2, GradientModes GradientMode)
        {
            this.font = Font;
            this.foreColor = ForeColor;
            this.backColor1 = BackColor1;
            this.backColor2 = BackColor2;
            this.gradientMode = GradientMode;
        }
        /// <summary>
        /// DefaultStyle must not be null, since every missing attribute takes its value from it.
        /// Colors are stored as ARGB integers and the gradient mode as a single character.
        /// </summary>
        public Style(XmlDocument ReportXmlDoc, string StyleName, Style DefaultStyle)
        {
            XmlNode n = Report.GetStyleNode(ReportXmlDoc, StyleName);
            name = StyleName;
            defaultStyle = DefaultStyle;
            font = TextToFont(Utility.getAttributeValue(n, "f", FontToText(DefaultStyle.Font)));
            foreColor = Color.FromArgb(Utility.getAttributeValue(n, "fc", DefaultStyle.ForeColor.ToArgb()));
            backColor1 = Color.FromArgb(Utility.getAttributeValue(n, "b1", DefaultStyle.BackColor1.ToArgb()));
            backColor2 = Color.FromArgb(Utility.getAttributeValue(n, "b2", DefaultStyle.BackColor2.ToArgb()));
            gradientMode = (GradientModes)Utility.getAttributeValue(n, "g", (char)DefaultStyle.GradientMode);
        }

        public void SaveToReportXmlDoc(XmlDocument ReportXmlDoc)
        {
            XmlNode n = Report.GetStyleNode(ReportXmlDoc, name);
            Utility.setAttributeValue(n, "f", FontToText(font));
            Utility.setAttributeValue(n, "fc", foreColor.ToArgb());
            Utility.setAttributeValue(n, "b1", backColor1.ToArgb());
            Utility.setAttributeValue(n, "b2", backColor2.ToArgb());
            Utility.setAttributeValue(n, "g", (char)gradientMode);
        }

        /// <summary>
        /// Writes "name;size;style", for example "Arial;8.5;Bold", and combined styles appear as
        /// "Bold, Italic".
        /// </summary>
        private static String FontToText(Font f)
        {
            return String.Format("{0};{1};{2}", f.Name, f.SizeInPoints, f.Style);
        }

        private static Font TextToFont(String FontText)
        {
            String Fonttext = FontText;
            // The text needs at least three parts separated by ;, or the indexing below throws.
            String[] fa = Fonttext.Split(new Char[] { ';' });
            float size = 8.5f;
            float parsed;
            // SizeInPoints is written with the current culture's decimal separator; a period or
            // a comma is read as one, whichever culture wrote it. If parsing fails, size stays 8.5.
            if (float.TryParse(fa[1].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                size = parsed;
            FontStyle fstyle = FontStyle.Regular;
            // Enum.Parse reads names such as "Bold" or the comma list "Bold, Italic", and throws
            // on any other text.
            fstyle = (FontStyle)Enum.Parse(typeof(FontStyle), fa[2]);
            return new Font(fa[0], size, fstyle);
        }
    }
}
