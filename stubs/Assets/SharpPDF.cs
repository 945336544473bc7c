// Stands in for sharpPDF (its Unity port): the document, page, table, colour, text measure and image calls PDFCreator
// makes. Pages are in points with the origin at their bottom left; createPDF writes a real PDF through PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using sharpPDF.Enumerators;

namespace sharpPDF.Enumerators
{
    public enum predefinedFont { TIMES, TIMES_BOLD }

    public enum predefinedAlignment { ALIGN_LEFT, ALIGN_RIGHT }

    public enum predefinedColor { BLACK }
}

namespace sharpPDF
{
    public class pdfDocument
    {
        private readonly string _title, _author;
        private readonly List<pdfPage> _pages = new List<pdfPage>();

        /// <summary>
        /// The last argument is kept for the callers; the stand-in has no use for it.
        /// </summary>
        public pdfDocument(string title, string author, bool option)
        {
            _title = title;
            _author = author;
        }

        public pdfPage addPage(int height, int width)
        {
            pdfPage page = new pdfPage(height, width);
            _pages.Add(page);
            return page;
        }

        public void createPDF(string outputFile)
        {
            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = _title;
                document.Info.Author = _author;
                foreach (pdfPage page in _pages)
                {
                    PdfPage pdfPage = document.AddPage();
                    pdfPage.Width = XUnit.FromPoint(page.width);
                    pdfPage.Height = XUnit.FromPoint(page.height);
                    using (XGraphics graphics = XGraphics.FromPdfPage(pdfPage))
                    {
                        foreach (Action<XGraphics> draw in page._drawings)
                            draw(graphics);
                    }
                }
                document.Save(outputFile);
            }
        }
    }

    public class pdfPage
    {
        public readonly int height, width;
        internal readonly List<Action<XGraphics>> _drawings = new List<Action<XGraphics>>();

        internal pdfPage(int height, int width)
        {
            this.height = height;
            this.width = width;
        }

        /// <summary>
        /// Draws the table's header row with its top left corner at (x, y), the columns side by side.
        /// </summary>
        public void addTable(pdfTable table, int x, int y)
        {
            pdfTableRowStyle style = table.tableHeaderStyle;
            XFont font = PdfFonts.Get(style.font, style.fontSize);
            XColor border = table.borderColor.color;
            int borderSize = table.borderSize;
            double left = x;
            foreach (pdfTableColumn column in table.tableHeader.columns)
            {
                XRect cell = new XRect(left, height - y, column.width, font.GetHeight());
                XStringFormat format = column.alignment == predefinedAlignment.ALIGN_RIGHT ? XStringFormats.TopRight : XStringFormats.TopLeft;
                string text = column.text;
                _drawings.Add(g =>
                {
                    if (style.backgroundColor.color.A > 0)
                        g.DrawRectangle(new XSolidBrush(style.backgroundColor.color), cell);
                    g.DrawString(text, font, new XSolidBrush(style.fontColor.color), cell, format);
                    if (borderSize > 0)
                        g.DrawRectangle(new XPen(border, borderSize), cell);
                });
                left += column.width;
            }
        }

        /// <summary>
        /// Reads the image of a file:// url and places it at its pixel size, its bottom left corner at (x, y). Runs when
        /// the caller steps it, as a coroutine.
        /// </summary>
        public IEnumerator newAddImage(string url, int x, int y)
        {
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            byte[] data = File.ReadAllBytes(Path.GetFullPath(path.Replace('\\', '/')));
            _drawings.Add(g =>
            {
                XImage image = XImage.FromStream(new MemoryStream(data));
                g.DrawImage(image, x, height - y - image.PixelHeight, image.PixelWidth, image.PixelHeight);
            });
            yield break;
        }
    }

    public class pdfTable
    {
        public int borderSize;
        public pdfColor borderColor;
        public pdfTableRowStyle tableHeaderStyle;
        public readonly pdfTableHeader tableHeader = new pdfTableHeader();
    }

    public class pdfTableHeader
    {
        internal readonly List<pdfTableColumn> columns = new List<pdfTableColumn>();

        public void addColumn(pdfTableColumn column)
        {
            columns.Add(column);
        }
    }

    public class pdfTableColumn
    {
        internal readonly string text;
        internal readonly predefinedAlignment alignment;
        internal readonly int width;

        public pdfTableColumn(string columnText, predefinedAlignment columnAlign, int columnWidth)
        {
            text = columnText;
            alignment = columnAlign;
            width = columnWidth;
        }
    }

    public class pdfTableRowStyle
    {
        internal readonly predefinedFont font;
        internal readonly int fontSize;
        internal readonly pdfColor fontColor, backgroundColor;

        public pdfTableRowStyle(predefinedFont rowFont, int rowFontSize, pdfColor rowFontColor, pdfColor rowBackgroundColor)
        {
            font = rowFont;
            fontSize = rowFontSize;
            fontColor = rowFontColor;
            backgroundColor = rowBackgroundColor;
        }
    }

    public class pdfColor
    {
        internal readonly XColor color;

        public pdfColor(predefinedColor predefined)
        {
            color = XColors.Black;
        }

        /// <summary>
        /// "RRGGBB", or "RRGGBBAA" whose alpha 00 is transparent.
        /// </summary>
        public pdfColor(string hexColor)
        {
            int rgb = Convert.ToInt32(hexColor.Substring(0, 6), 16);
            int alpha = hexColor.Length >= 8 ? Convert.ToInt32(hexColor.Substring(6, 2), 16) : 255;
            color = XColor.FromArgb(alpha, (rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
        }
    }

    public static class textAdapter
    {
        private static readonly XGraphics _measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);

        /// <summary>
        /// Width of the text in points, rounded up.
        /// </summary>
        public static int wordWeight(string text, int fontSize, predefinedFont fontType)
        {
            return (int)Math.Ceiling(_measure.MeasureString(text, PdfFonts.Get(fontType, fontSize)).Width);
        }
    }

    internal static class PdfFonts
    {
        static PdfFonts()
        {
            // Where the platform has no Times font (no Windows fonts), PDFsharp's fail-safe font takes its place.
            if (GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }

        internal static XFont Get(predefinedFont font, int size)
        {
            return new XFont("Times New Roman", size, font == predefinedFont.TIMES_BOLD ? XFontStyleEx.Bold : XFontStyleEx.Regular);
        }
    }
}
