// Stand-in for PdfSharp.Xps.XpsConverter of PdfSharp.Xps (not served by NuGet): each XPS page becomes an image on a PDF page, written with PDFsharp.
using System.IO;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>The resolution the pages are drawn at; XPS measures in 1/96 inch, PDF in 1/72 inch.</summary>
        private const double RenderDpi = 192;

        /// <summary>Writes the fixed document at docIndex of xpsDocument as a PDF file.</summary>
        public static void Convert(XpsModel.XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            FixedDocument fixedDocument = xpsDocument.GetDocument(docIndex);
            DocumentPaginator paginator = fixedDocument.DocumentPaginator;
            using (PdfDocument pdf = new PdfDocument())
            {
                for (int i = 0; i < paginator.PageCount; i++)
                {
                    DocumentPage page = paginator.GetPage(i);
                    PdfPage pdfPage = pdf.AddPage();
                    pdfPage.Width = XUnit.FromPoint(page.Size.Width * 72 / 96);
                    pdfPage.Height = XUnit.FromPoint(page.Size.Height * 72 / 96);
                    using (XGraphics graphics = XGraphics.FromPdfPage(pdfPage))
                    using (XImage image = XImage.FromStream(RenderPage(page)))
                    {
                        graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                    }
                }
                pdf.Save(pdfFilename);
            }
        }

        private static Stream RenderPage(DocumentPage page)
        {
            double scale = RenderDpi / 96;
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)(page.Size.Width * scale), (int)(page.Size.Height * scale), RenderDpi, RenderDpi, PixelFormats.Pbgra32);
            // The page is drawn on white, as on paper.
            DrawingVisual background = new DrawingVisual();
            using (DrawingContext context = background.RenderOpen())
            {
                context.DrawRectangle(Brushes.White, null, new System.Windows.Rect(page.Size));
            }
            bitmap.Render(background);
            bitmap.Render(page.Visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            MemoryStream png = new MemoryStream();
            encoder.Save(png);
            png.Position = 0;
            return png;
        }
    }
}
