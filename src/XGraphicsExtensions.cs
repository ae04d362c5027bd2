using PdfSharp.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

/// <summary>
/// Extensions for XGraphics.
/// </summary>
public static class XGraphicsExtensions
{
    /// <summary>
    /// Gets the temporary drawing size of the image.
    /// </summary>
    public static XSize ToXSize(this IPageLayout layout)
    {
        layout.GetMargins(out var width, out var height); // Units are converted to points

        // XUnit.Point gives the values in points, matching the point unit used by the drawing
        // code.
        var size = new XSize(width.Point, height.Point);
        return size;
    }

    /// <summary>
    /// Gets the area that would fit the drawing with origin in the upper left corner.
    /// </summary>
    public static XRect ToXRect(this IPageLayout layout)
    {
        var rect = new XRect(new XPoint(0.0, 0.0), layout.ToXSize());
        return rect;
    }

    /// <summary>
    /// Places the drawing centered on the given point.
    /// </summary>
    public static void DrawCentered(this IPageLayout layout, XGraphics graphics, XPoint center, XSize size, bool uniform)
    {
        // With center (100, 50) and size 40x20, the target is (80, 40, 40, 20).
        var target = new XRect(center.X - size.Width / 2.0, center.Y - size.Height / 2.0, size.Width, size.Height);
        layout.DrawFitted(graphics, target, uniform);
    }

    /// <summary>
    /// Draws the drawing place in the given position.
    /// </summary>
    public static void DrawFitted(this IPageLayout layout, XGraphics graphics, XRect target, bool uniform)
    {
        var source = layout.ToXRect();

        // Without uniform the drawing is stretched to the full target and may distort.
        if(uniform) // Stretch uniformly
        { 
            FitUniformly(source.Size, ref target);
        }

        layout.DrawLayout(graphics, source, target);
    }

    private static void FitUniformly(XSize source, ref XRect target)
    {
        // A zero or negative size on either side would divide by zero or flip the rectangle, so
        // the target is left as given and the drawing is stretched.
        if (source.Width <= 0.0 || source.Height <= 0.0 || target.Width <= 0.0 || target.Height <= 0.0)
        {
            return;
        }

        var sourceRatio = source.Width / source.Height;
        var targetRatio = target.Width / target.Height;

        // The target shrinks along one axis to the source ratio and stays centred. With a 200x100
        // source and a 100x100 target, height becomes 100 / 2 = 50 and Y moves down by 25.
        if (sourceRatio > targetRatio) // Adjust height
        { 
            var height = target.Width / sourceRatio;

            target.Y += (target.Height - height) / 2.0;
            target.Height = height;
        }
        else // Adjust width
        { 
            var width = target.Height * sourceRatio;

            target.X += (target.Width - width) / 2.0;
            target.Width = width;
        }
    }
}
