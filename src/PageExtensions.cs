/*
 * Works out a page source's physical size in a chosen unit and uses it to render the page, either
 * as a pixel image written to a stream or as a preview drawn onto a PdfSharp graphics surface.
 * GetDimensions starts from the page size in points, swaps the sides for any orientation other
 * than portrait, and then converts both sides to the requested unit. The image and drawing helpers
 * both build on that result.
 */
using System;
using System.IO;
using PdfSharp;
using PdfSharp.Drawing;

public static partial class PageExtensions
{
    /// <summary>
    /// Gets the page dimensions in the given unit
    /// </summary>
    public static XSize GetDimensions(this IPageSource a,
        XGraphicsUnit unit)
    {
        var size = GetDimensions(a.GetPageSize(), a.GetPageOrientation(), unit);

        return size;
    }

    internal static XSize GetDimensions(this PageSize a, PageOrientation o, XGraphicsUnit unit)
    {
        var pdfSharpSize = PageSizeConverter.ToSize(a);

        var width = XUnit.FromPoint(pdfSharpSize.Width);

        var height = XUnit.FromPoint(pdfSharpSize.Height);

        // Any orientation other than Portrait is treated as rotated, so width and height are
        // swapped while both are still in points, before the unit conversion.
        if (o != PageOrientation.Portrait)
        {
            var temp = width;

            width = height;
            height = temp;
        }

        width.ConvertType(unit);

        height.ConvertType(unit);

        var size = new XSize(width.Value, height.Value);

        return size;
    }

    /// <summary>
    /// Writes the image to the supplied stream
    /// </summary>
    public static void WriteScaledImage(this IPageSource a, Stream s,
        int dpi)
    {
        var size = a.GetDimensions(XGraphicsUnit.Inch);

        // The pixel count is inches times dpi, rounded to the nearest pixel. For example, 8.5 in
        // at 96 dpi gives 816 pixels.
        var width = (int) Math.Round(size.Width * dpi);

        var height = (int) Math.Round(size.Height * dpi);

        ImageWriter.Write(a, s, width, height, dpi);
    }

    internal static void DrawImage(this IPageSource a,
        XGraphics xGraphics)
    {
        // Nothing is drawn when there is no preview. The rect keeps its 0,0 origin and takes only
        // its size from the page dimensions in the source's own unit.
        if (a.GetPagePreview() != null)
        {
            var size = a.GetDimensions(a.GetUnit());

            var image = XImage.FromBitmapSource(a.GetPagePreview());

            var rect = new XRect();

            rect.Size = size;

            xGraphics.DrawImage(image, rect);
        }
    }
}
