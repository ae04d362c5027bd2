using PdfSharp.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

/// <summary>
/// Plots the points of the side bend.
/// </summary>
internal sealed class ImagePainter : PlotSeriesBase
{
    public ImagePainter(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.ReportHeader)
    {
    }

/// <inheritdoc/>
    protected override void DrawContent(XGraphics graphics)
    {
        DrawPoints(graphics, GetBundle().GetSideBend().GetLeftAnklePoint().Value.GetValues());
    }
}
