using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PDFtoImage;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using RenderOptions = PDFtoImage.RenderOptions;

/// <summary>
/// Rasterizes a page: it is drawn with PDFsharp into a one-page PDF document, which PDFium
/// renders to pixels.
/// </summary>
internal static class ImageWriter
{
    /// <summary>
    /// Writes the page as a PNG image of the given pixel size.
    /// </summary>
    public static void Write(IPageSource page, Stream stream, int width, int height, int dpi)
    {
        using (var pdf = DrawToPdf(page.GetDimensions(XGraphicsUnit.Point), page.GetUnit(), graphics => page.Draw(graphics, DrawContext.Default)))
        {
            Conversion.SavePng(stream, pdf, 0, true, null, new RenderOptions(Dpi: dpi, Width: width, Height: height));
        }
    }

    /// <summary>
    /// Draws the page into a WPF drawing, its size in device-independent units (1/96 inch).
    /// </summary>
    public static void DrawRecursive(IPageSource page, DrawingContext context, DrawContext drawContext)
    {
        var size = page.GetDimensions(XGraphicsUnit.Presentation);
        using (var pdf = DrawToPdf(page.GetDimensions(XGraphicsUnit.Point), page.GetUnit(), graphics => page.Draw(graphics, drawContext)))
        {
            context.DrawImage(Rasterize(pdf), new Rect(0, 0, size.Width, size.Height));
        }
    }

    /// <summary>
    /// Draws a page of the given size in points into a WPF drawing, one point to one unit.
    /// </summary>
    public static void DrawInto(DrawingContext context, XSize size, Action<XGraphics> draw)
    {
        using (var pdf = DrawToPdf(size, XGraphicsUnit.Point, draw))
        {
            context.DrawImage(Rasterize(pdf), new Rect(0, 0, size.Width, size.Height));
        }
    }

    /// <summary>
    /// Renders the PDF's page at 96 dpi.
    /// </summary>
    private static BitmapImage Rasterize(Stream pdf)
    {
        var image = new BitmapImage();
        using (var png = new MemoryStream())
        {
            Conversion.SavePng(png, pdf, 0, true, null, new RenderOptions(Dpi: 96));
            png.Position = 0;
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = png;
            image.EndInit();
        }
        return image;
    }

    /// <summary>
    /// A one-page PDF of the given size in points, drawn in the given unit.
    /// </summary>
    private static MemoryStream DrawToPdf(XSize size, XGraphicsUnit unit, Action<XGraphics> draw)
    {
        var stream = new MemoryStream();
        using (var document = new PdfDocument())
        {
            var pdfPage = document.AddPage();
            pdfPage.Width = XUnit.FromPoint(size.Width);
            pdfPage.Height = XUnit.FromPoint(size.Height);
            using (var graphics = XGraphics.FromPdfPage(pdfPage, unit))
            {
                draw(graphics);
            }
            document.Save(stream, false);
        }
        stream.Position = 0;
        return stream;
    }
}
