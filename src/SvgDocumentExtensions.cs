using PdfSharp.Drawing;
using Svg;

/// <summary>
/// Size and drawing of a whole SVG document.
/// </summary>
internal static class SvgDocumentExtensions
{
    public static void DrawDocument(XGraphics graphics, SvgDocument document)
    {
        new SvgPdfRenderer(graphics).RenderChildren(document);
    }

    /// <summary>
    /// The document's view box; without one, its width and height from the origin.
    /// </summary>
    public static XRect GetViewBoxRect(SvgDocument document)
    {
        var box = document.ViewBox;
        if (box.Width > 0 && box.Height > 0)
        {
            return new XRect(box.MinX, box.MinY, box.Width, box.Height);
        }
        return new XRect(0, 0, document.Width.Value, document.Height.Value);
    }

    /// <summary>
    /// How many view box units make one inch of the document's width and height. Sizes in user
    /// units, pixels or percent count 96 to the inch.
    /// </summary>
    public static XVector GetSizeInPoints(SvgDocument document)
    {
        var box = GetViewBoxRect(document);
        return new XVector(box.Width / ToInches(document.Width, box.Width), box.Height / ToInches(document.Height, box.Height));
    }

    private static double ToInches(SvgUnit length, double boxLength)
    {
        switch (length.Type)
        {
            case SvgUnitType.Inch:
                return length.Value;
            case SvgUnitType.Centimeter:
                return length.Value / 2.54;
            case SvgUnitType.Millimeter:
                return length.Value / 25.4;
            case SvgUnitType.Point:
                return length.Value / 72;
            case SvgUnitType.Pica:
                return length.Value / 6;
            case SvgUnitType.Percentage:
                return boxLength * length.Value / 100 / 96;
            default:
                return length.Value / 96;
        }
    }
}
