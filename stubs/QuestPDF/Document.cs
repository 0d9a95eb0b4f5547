// Stand-in for QuestPDF's document generation: composes the document, lays out each page's
// content column item by item across A4 pages (an item that does not fit in the space left goes to
// the next page whole), draws the footer on every page, and writes the PDF with PdfSharpCore.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using QuestPDF.Drawing;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements
{
    /// <summary>
    /// Generate lets the document compose itself into a DocumentContainer, where each Page call
    /// adds one PageDescriptor, then lays every descriptor's content onto fixed A4 pages and
    /// returns the saved PDF as bytes. Items are measured first and then drawn at the running
    /// offset, and the footer is drawn as soon as each page is created. This stub never splits an
    /// item across pages, unlike QuestPDF, which can carry text and columns on to the next page.
    /// Here an item taller than the page body throws DocumentLayoutException.
    /// </summary>
    internal sealed class DocumentContainer : IDocumentContainer
    {
        public readonly List<PageDescriptor> Pages = new List<PageDescriptor>();
    }

    internal static class Document
    {
        public const float PageWidth = 595.4f;
        public const float PageHeight = 842f;

        private static XGraphics _measureGraphics;

        static Document()
        {
            if (!(GlobalFontSettings.FontResolver is SystemFontResolver))
            {
                GlobalFontSettings.FontResolver = new SystemFontResolver();
            }
        }

        public static XGraphics MeasureGraphics =>
            _measureGraphics ?? (_measureGraphics = XGraphics.CreateMeasureContext(new XSize(PageWidth, PageHeight), XGraphicsUnit.Point, XPageDirection.Downwards));

        public static byte[] Generate(IDocument document)
        {
            DocumentContainer container = new DocumentContainer();
            document.Compose(container);
            using (PdfDocument pdf = new PdfDocument())
            {
                // Uncompressed, so that the text stands in the file as written.
                pdf.Options.NoCompression = true;
                pdf.Options.CompressContentStreams = false;
                foreach (PageDescriptor page in container.Pages) AddPages(pdf, page);
                using (MemoryStream stream = new MemoryStream())
                {
                    pdf.Save(stream, false);
                    return stream.ToArray();
                }
            }
        }

        private static void AddPages(PdfDocument pdf, PageDescriptor page)
        {
            float width = PageWidth - 2 * page.marginHorizontal;
            float footerHeight = page.footer.Measure(new Size(width, PageHeight), page.defaultStyle).Height;
            float bodyHeight = PageHeight - 2 * page.marginVertical - footerHeight;
            List<Container> items = page.content.Child is Column column ? column.Items : new List<Container> { page.content };
            float spacing = page.content.Child is Column c ? c.Spacing : 0;

            DrawContext context = null;
            double y = 0;
            foreach (Container item in items)
            {
                float height = item.Measure(new Size(width, bodyHeight), page.defaultStyle).Height;
                if (context == null || (y > 0 && y + height > bodyHeight))
                {
                    context = NewPage(pdf, page, width, bodyHeight, footerHeight);
                    y = 0;
                }
                if (height > bodyHeight)
                {
                    throw new DocumentLayoutException("An element of " + height + " points does not fit on a page of " + bodyHeight + " points.");
                }
                item.Draw(context, new XRect(page.marginHorizontal, page.marginVertical + y, width, height), page.defaultStyle);
                y += height + spacing;
            }
            if (context == null) NewPage(pdf, page, width, bodyHeight, footerHeight);
        }

        private static DrawContext NewPage(PdfDocument pdf, PageDescriptor page, float width, float bodyHeight, float footerHeight)
        {
            PdfPage pdfPage = pdf.AddPage();
            pdfPage.Width = XUnit.FromPoint(PageWidth);
            pdfPage.Height = XUnit.FromPoint(PageHeight);
            DrawContext context = new DrawContext { Graphics = XGraphics.FromPdfPage(pdfPage), PageNumber = pdf.PageCount };
            page.footer.Draw(context, new XRect(page.marginHorizontal, page.marginVertical + bodyHeight, width, footerHeight), page.defaultStyle);
            return context;
        }
    }

    /// <summary>Every font family is drawn with the DejaVu Sans faces installed on the system.</summary>
    internal sealed class SystemFontResolver : IFontResolver
    {
        private static readonly string[] Folders = { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) };

        public string DefaultFontName => "DejaVu Sans";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new FontResolverInfo("DejaVuSans" + (isBold ? "-Bold" : "") + (isItalic ? (isBold ? "Oblique" : "-Oblique") : ""));

        public byte[] GetFont(string faceName)
        {
            foreach (string folder in Folders)
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) continue;
                foreach (string file in Directory.EnumerateFiles(folder, faceName + ".ttf", SearchOption.AllDirectories))
                {
                    return File.ReadAllBytes(file);
                }
            }
            throw new FileNotFoundException("Font " + faceName + ".ttf not found; install the DejaVu fonts (fonts-dejavu-core).");
        }
    }
}

namespace QuestPDF.Fluent
{
    public static class GenerateExtensions
    {
        public static byte[] GeneratePdf(this IDocument document) => Document.Generate(document);
    }

    public static class DocumentContainerExtensions
    {
        public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler)
        {
            PageDescriptor page = new PageDescriptor();
            handler(page);
            ((DocumentContainer)container).Pages.Add(page);
        }
    }
}
