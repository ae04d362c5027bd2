using PdfSharp;
using PdfSharp.Drawing;

static partial class PageExtensions
{
    internal static XSize GetDimensions(this PageSize a, PageOrientation o, XGraphicsUnit unit)
    {
        var pdfSharpSize = PageSizeConverter.ToSize(a);

        var width = XUnit.FromPoint(pdfSharpSize.Width);

        var height = XUnit.FromPoint(pdfSharpSize.Height);

        // Every orientation other than portrait swaps the sides, so landscape reports the long
        // side as width.
        if (o != PageOrientation.Portrait)
        {
            var temp = width;

            width = height;
            height = temp;
        }

        // Sizes arrive in points and are converted only after the swap.
        width.ConvertType(unit);

        height.ConvertType(unit);

        var size = new XSize(width.Value, height.Value);

        return size;
    }
}
