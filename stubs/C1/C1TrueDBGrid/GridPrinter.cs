// Stand-in for ComponentOne's C1.Win.C1TrueDBGrid (not available here): printing and PDF export
// of the grid. Both lay the grid out alike, in hundredths of an inch on the paper and margins
// of PrintInfo.PageSettings: on each page the page header (its lines, and the header style's
// foreground image as the logo, placed as ForeGroundPicturePosition says), the column headings,
// the rows as shown (group rows with their aggregates), the column footers and the page footer.
// Columns wider than the page are narrowed to fit. Printing draws through a PrintDocument on the
// printer given; the PDF is written with PDFsharp (fonts resolved from the machine's DejaVu Sans
// where PDFsharp finds no fonts of its own).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace C1.Win.C1TrueDBGrid
{
    internal sealed class GridPrinter
    {
        private const float PixelsToPage = 100f / 96f;

        private readonly C1TrueDBGrid grid;
        private readonly PrintInfo info;
        private readonly RectangleF area;
        private readonly SizeF paper;
        private readonly float[] widths;
        private readonly float rowHeight, headerHeight, footerHeight;
        private readonly List<List<BaseGrid.ViewRow>> pages = new List<List<BaseGrid.ViewRow>>();

        private GridPrinter(C1TrueDBGrid grid)
        {
            this.grid = grid;
            info = grid.PrintInfo;
            PageSettings settings = info.PageSettings;
            paper = new SizeF(827, 1169);
            Margins margins = new Margins(50, 50, 50, 50);
            if (settings != null)
            {
                paper = new SizeF(settings.PaperSize.Width, settings.PaperSize.Height);
                if (settings.Landscape) paper = new SizeF(paper.Height, paper.Width);
                margins = settings.Margins;
            }
            area = new RectangleF(margins.Left, margins.Top, paper.Width - margins.Left - margins.Right, paper.Height - margins.Top - margins.Bottom);

            C1DisplayColumnCollection display = grid.Splits[0].DisplayColumns;
            widths = display.Select(d => d.Width * PixelsToPage).ToArray();
            float total = widths.Sum();
            if (total > area.Width)
                for (int i = 0; i < widths.Length; i++) widths[i] *= area.Width / total;

            rowHeight = lineHeight(grid.EvenRowStyle.Font) + 6;
            headerHeight = Math.Max(info.PageHeaderHeight, blockHeight(info.PageHeader, info.PageHeaderStyle));
            footerHeight = Math.Max(info.PageFooterHeight, blockHeight(info.PageFooter, info.PageFooterStyle));

            float room = area.Height - headerHeight - footerHeight - rowHeight * (grid.ColumnFooters ? 2 : 1);
            int perPage = Math.Max(1, (int)(room / rowHeight));
            List<BaseGrid.ViewRow> rows = grid.Splits[0].Rows.ToList();
            for (int i = 0; i < rows.Count; i += perPage)
                pages.Add(rows.Skip(i).Take(perPage).ToList());
            if (pages.Count == 0 && info.PrintEmptyGrid)
                pages.Add(new List<BaseGrid.ViewRow>());
        }

        internal static void Print(C1TrueDBGrid grid, PrinterSettings printer)
        {
            GridPrinter layout = new GridPrinter(grid);
            using (PrintDocument document = new PrintDocument())
            {
                document.DocumentName = grid.Text;
                document.PrinterSettings = printer;
                if (grid.PrintInfo.PageSettings != null)
                {
                    document.DefaultPageSettings = (PageSettings)grid.PrintInfo.PageSettings.Clone();
                    document.DefaultPageSettings.PrinterSettings = printer;
                }
                int page = 0;
                document.PrintPage += (sender, e) =>
                {
                    e.Graphics.PageUnit = GraphicsUnit.Display;
                    layout.drawPage(new GraphicsCanvas(e.Graphics), page++);
                    e.HasMorePages = page < layout.pages.Count;
                };
                if (layout.pages.Count > 0)
                    document.Print();
            }
        }

        internal static void ExportToPdf(C1TrueDBGrid grid, string fileName)
        {
            PdfFonts.Register();
            GridPrinter layout = new GridPrinter(grid);
            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = grid.Text;
                for (int i = 0; i < Math.Max(1, layout.pages.Count); i++)
                {
                    PdfPage page = document.AddPage();
                    page.Width = XUnit.FromPoint(layout.paper.Width * 0.72);
                    page.Height = XUnit.FromPoint(layout.paper.Height * 0.72);
                    using (XGraphics graphics = XGraphics.FromPdfPage(page))
                    {
                        graphics.ScaleTransform(0.72);
                        if (i < layout.pages.Count)
                            layout.drawPage(new PdfCanvas(graphics), i);
                    }
                }
                document.Save(fileName);
            }
        }

        private static float lineHeight(Font font)
        {
            return font.GetHeight(100);
        }

        private float blockHeight(string text, Style style)
        {
            string[] lines = splitLines(text);
            float height = lines.Length * lineHeight(style.Font);
            Image image = style == info.PageHeaderStyle ? logo : null;
            if (image == null) return height;
            float imageHeight = image.Height * PixelsToPage;
            ForeGroundPicturePositionEnum position = style.ForeGroundPicturePosition;
            if (position == ForeGroundPicturePositionEnum.TopOfText || position == ForeGroundPicturePositionEnum.BottomOfText)
                return height + imageHeight;
            return position == ForeGroundPicturePositionEnum.PictureOnly ? imageHeight : Math.Max(height, imageHeight);
        }

        private Image logo
        {
            get
            {
                ForeGroundPicturePositionEnum position = info.PageHeaderStyle.ForeGroundPicturePosition;
                return position == ForeGroundPicturePositionEnum.Hide || position == ForeGroundPicturePositionEnum.TextOnly ? null : info.PageHeaderStyle.ForegroundImage;
            }
        }

        private static string[] splitLines(string text)
        {
            return string.IsNullOrEmpty(text) ? new string[0] : text.Replace("\r", "").Split('\n');
        }

        private Color fore(Style style) { return info.UseGridColors ? style.ForeColor : Color.Black; }
        private Color back(Style style) { return info.UseGridColors ? style.BackColor : Color.White; }

        private void drawPage(ICanvas canvas, int index)
        {
            float y = area.Top;
            drawBlock(canvas, info.PageHeader, info.PageHeaderStyle, logo, new RectangleF(area.Left, y, area.Width, headerHeight));
            y += headerHeight;
            C1DisplayColumnCollection display = grid.Splits[0].DisplayColumns;
            float x = area.Left;
            for (int i = 0; i < display.Count; i++)
            {
                RectangleF cell = new RectangleF(x, y, widths[i], rowHeight);
                canvas.Fill(info.UseGridColors ? display[i].HeadingStyle.BackColor : Color.LightGray, cell);
                canvas.Text(display[i].DataColumn.Caption, display[i].HeadingStyle.Font, fore(display[i].HeadingStyle), cell, display[i].HeadingStyle.HorizontalAlignment);
                canvas.Frame(Color.Gray, cell);
                x += widths[i];
            }
            y += rowHeight;
            foreach (BaseGrid.ViewRow row in pages[index])
            {
                drawRow(canvas, row, y);
                y += rowHeight;
            }
            if (grid.ColumnFooters && (index == pages.Count - 1 || info.RepeatColumnFooters))
            {
                x = area.Left;
                for (int i = 0; i < display.Count; i++)
                {
                    RectangleF cell = new RectangleF(x, y, widths[i], rowHeight);
                    canvas.Fill(back(display[i].FooterStyle), cell);
                    canvas.Text(display[i].DataColumn.FooterText, display[i].FooterStyle.Font, fore(display[i].FooterStyle), cell, display[i].FooterStyle.HorizontalAlignment);
                    canvas.Frame(Color.Gray, cell);
                    x += widths[i];
                }
            }
            drawBlock(canvas, info.PageFooter, info.PageFooterStyle, null, new RectangleF(area.Left, area.Bottom - footerHeight, area.Width, footerHeight));
        }

        private void drawRow(ICanvas canvas, BaseGrid.ViewRow row, float y)
        {
            C1DisplayColumnCollection display = grid.Splits[0].DisplayColumns;
            GroupRow group = row as GroupRow;
            float x = area.Left;
            if (group != null)
            {
                C1DataColumn grouped = grid.GroupedColumns[group.Level];
                Style style = display[grouped] != null ? display[grouped].GroupHeaderStyle : grid.GroupStyle;
                RectangleF line = new RectangleF(x, y, widths.Sum(), rowHeight);
                canvas.Fill(back(style), line);
                float textRight = line.Right;
                for (int i = 0; i < display.Count; i++)
                {
                    string aggregate = grid.GroupAggregate(display[i].DataColumn, group);
                    if (aggregate.Length > 0)
                    {
                        textRight = Math.Min(textRight, x);
                        canvas.Text(aggregate, display[i].GroupHeaderStyle.Font, fore(display[i].GroupHeaderStyle), new RectangleF(x, y, widths[i], rowHeight), display[i].GroupHeaderStyle.HorizontalAlignment);
                    }
                    x += widths[i];
                }
                float indent = group.Level * 16 * PixelsToPage;
                string text = string.Format(grouped.GroupInfo.HeaderText, group.GroupedText, grouped.Caption);
                canvas.Text(text, style.Font, fore(style), new RectangleF(line.Left + indent, y, Math.Max(0, textRight - line.Left - indent), rowHeight), AlignHorzEnum.Near);
                canvas.Frame(Color.Gray, line);
                return;
            }
            Style rowStyle = grid.AlternatingRows && row.DataIndex % 2 == 1 ? grid.OddRowStyle : grid.EvenRowStyle;
            for (int i = 0; i < display.Count; i++)
            {
                RectangleF cell = new RectangleF(x, y, widths[i], rowHeight);
                canvas.Fill(back(rowStyle), cell);
                canvas.Text(display[i].DataColumn.CellText(row.DataIndex), rowStyle.Font, fore(rowStyle), cell, display[i].Style.HorizontalAlignment);
                if (grid.RowDivider.Style != LineStyleEnum.None) canvas.Line(Color.Gray, cell.Left, cell.Bottom, cell.Right, cell.Bottom);
                if (display[i].ColumnDivider.Style != LineStyleEnum.None) canvas.Line(Color.Gray, cell.Right, cell.Top, cell.Right, cell.Bottom);
                x += widths[i];
            }
        }

        private void drawBlock(ICanvas canvas, string text, Style style, Image image, RectangleF block)
        {
            if (block.Height <= 0) return;
            RectangleF textArea = block;
            if (image != null)
            {
                SizeF size = new SizeF(image.Width * PixelsToPage, image.Height * PixelsToPage);
                RectangleF place;
                switch (style.ForeGroundPicturePosition)
                {
                    case ForeGroundPicturePositionEnum.RightOfText:
                    case ForeGroundPicturePositionEnum.Far:
                        place = new RectangleF(block.Right - size.Width, block.Top, size.Width, size.Height);
                        textArea = new RectangleF(block.Left, block.Top, block.Width - size.Width, block.Height);
                        break;
                    case ForeGroundPicturePositionEnum.TopOfText:
                        place = new RectangleF(block.Left, block.Top, size.Width, size.Height);
                        textArea = new RectangleF(block.Left, block.Top + size.Height, block.Width, block.Height - size.Height);
                        break;
                    case ForeGroundPicturePositionEnum.BottomOfText:
                        place = new RectangleF(block.Left, block.Bottom - size.Height, size.Width, size.Height);
                        textArea = new RectangleF(block.Left, block.Top, block.Width, block.Height - size.Height);
                        break;
                    case ForeGroundPicturePositionEnum.PictureOnly:
                        place = new RectangleF(block.Left, block.Top, size.Width, size.Height);
                        textArea = RectangleF.Empty;
                        break;
                    default:
                        place = new RectangleF(block.Left, block.Top, size.Width, size.Height);
                        textArea = new RectangleF(block.Left + size.Width + 10, block.Top, block.Width - size.Width - 10, block.Height);
                        break;
                }
                canvas.Image(image, place);
            }
            float y = textArea.Top, height = lineHeight(style.Font);
            foreach (string line in splitLines(text))
            {
                if (textArea.Height <= 0) break;
                canvas.Text(line, style.Font, fore(style), new RectangleF(textArea.Left, y, textArea.Width, height), style.HorizontalAlignment);
                y += height;
            }
        }

        private interface ICanvas
        {
            void Fill(Color color, RectangleF r);
            void Frame(Color color, RectangleF r);
            void Line(Color color, float x1, float y1, float x2, float y2);
            void Text(string text, Font font, Color color, RectangleF r, AlignHorzEnum align);
            void Image(Image image, RectangleF r);
        }

        /// <summary>
        /// Draws on a printer's page. Text is placed at a point (Mono's printing draws no text
        /// laid out in a rectangle), cut to the cell's width.
        /// </summary>
        private sealed class GraphicsCanvas : ICanvas
        {
            private readonly Graphics g;

            public GraphicsCanvas(Graphics g)
            {
                this.g = g;
            }

            public void Fill(Color color, RectangleF r)
            {
                using (Brush brush = new SolidBrush(color)) g.FillRectangle(brush, r);
            }

            public void Frame(Color color, RectangleF r)
            {
                using (Pen pen = new Pen(color)) g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }

            public void Line(Color color, float x1, float y1, float x2, float y2)
            {
                using (Pen pen = new Pen(color)) g.DrawLine(pen, x1, y1, x2, y2);
            }

            public void Text(string text, Font font, Color color, RectangleF r, AlignHorzEnum align)
            {
                if (string.IsNullOrEmpty(text) || r.Width <= 4) return;
                SizeF size = g.MeasureString(text, font);
                while (text.Length > 1 && size.Width > r.Width - 4)
                    size = g.MeasureString(text = text.Substring(0, text.Length - 1), font);
                float x = align == AlignHorzEnum.Center ? r.X + (r.Width - size.Width) / 2 : align == AlignHorzEnum.Far ? r.Right - 2 - size.Width : r.X + 2;
                using (Brush brush = new SolidBrush(color))
                    g.DrawString(text, font, brush, x, r.Y + (r.Height - size.Height) / 2);
            }

            public void Image(Image image, RectangleF r)
            {
                g.DrawImage(image, r);
            }
        }

        /// <summary>Draws in hundredths of an inch on a page scaled to PDF points.</summary>
        private sealed class PdfCanvas : ICanvas
        {
            private readonly XGraphics g;

            public PdfCanvas(XGraphics g)
            {
                this.g = g;
            }

            private static XRect rect(RectangleF r) { return new XRect(r.X, r.Y, r.Width, r.Height); }
            private static XColor color(Color c) { return XColor.FromArgb(c.A, c.R, c.G, c.B); }

            public void Fill(Color c, RectangleF r)
            {
                g.DrawRectangle(new XSolidBrush(color(c)), rect(r));
            }

            public void Frame(Color c, RectangleF r)
            {
                g.DrawRectangle(new XPen(color(c), 1), rect(r));
            }

            public void Line(Color c, float x1, float y1, float x2, float y2)
            {
                g.DrawLine(new XPen(color(c), 1), x1, y1, x2, y2);
            }

            public void Text(string text, Font font, Color c, RectangleF r, AlignHorzEnum align)
            {
                if (string.IsNullOrEmpty(text) || r.Width <= 4) return;
                XFontStyleEx style = (font.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (font.Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular);
                XFont xfont = new XFont(font.FontFamily.Name, font.SizeInPoints * 100 / 72, style);
                XRect inner = new XRect(r.X + 2, r.Y, r.Width - 4, r.Height);
                while (text.Length > 1 && g.MeasureString(text, xfont).Width > inner.Width)
                    text = text.Substring(0, text.Length - 1);
                XStringFormat format = new XStringFormat
                {
                    LineAlignment = XLineAlignment.Center,
                    Alignment = align == AlignHorzEnum.Center ? XStringAlignment.Center : align == AlignHorzEnum.Far ? XStringAlignment.Far : XStringAlignment.Near
                };
                g.DrawString(text, xfont, new XSolidBrush(color(c)), inner, format);
            }

            public void Image(Image image, RectangleF r)
            {
                using (MemoryStream png = new MemoryStream())
                {
                    image.Save(png, ImageFormat.Png);
                    png.Position = 0;
                    using (XImage ximage = XImage.FromStream(png))
                        g.DrawImage(ximage, rect(r));
                }
            }
        }

        /// <summary>Fonts for PDFsharp where it finds none itself: DejaVu Sans for every family.</summary>
        private sealed class PdfFonts : IFontResolver
        {
            private static readonly string[] Faces = { "DejaVuSans", "DejaVuSans-Bold", "DejaVuSans-Oblique", "DejaVuSans-BoldOblique" };

            internal static void Register()
            {
                if (GlobalFontSettings.FontResolver != null) return;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                else
                    GlobalFontSettings.FontResolver = new PdfFonts();
            }

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return new FontResolverInfo(Faces[(bold ? 1 : 0) + (italic ? 2 : 0)]);
            }

            public byte[] GetFont(string faceName)
            {
                foreach (string folder in new[] { "/usr/share/fonts", "/usr/local/share/fonts" })
                {
                    if (!Directory.Exists(folder)) continue;
                    string file = Directory.GetFiles(folder, faceName + ".ttf", SearchOption.AllDirectories).FirstOrDefault();
                    if (file != null) return File.ReadAllBytes(file);
                }
                throw new FileNotFoundException("Font " + faceName + ".ttf not found (Debian package fonts-dejavu-core).");
            }
        }
    }
}
