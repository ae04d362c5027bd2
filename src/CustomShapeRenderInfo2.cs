using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

/// <summary>
/// Represents information about the forthcoming rendering of a shape on a document.
/// </summary>
internal sealed class CustomShapeRenderInfo2 : ShapeRenderInfo
{
    private ExtendedShapeFormat formatInfo;

    public CustomShapeRenderInfo2(Shape shape) : base(shape)
    {
    }

    /// <inheritdoc/>
    public override FormatInfo FormatInfo
    {
        get
        {
            // Created once on first access; later reads return the same instance.
            if (formatInfo == null)
            {
                formatInfo = new ExtendedShapeFormat();
            }

            return formatInfo;
        }
    }
}
