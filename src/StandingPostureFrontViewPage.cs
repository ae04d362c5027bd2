using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;

public sealed partial class StandingPostureFrontViewPage : ReportPage // `PdfPage` describing
{                                                                      // standing posture front view
    private readonly Gender gender;

    #region Construction

    public StandingPostureFrontViewPage(AssessmentBundle reference, CultureInfo culture, string text, Gender gender)
      : base(reference, culture, text)
    {
        this.gender = gender;
    }

    #endregion
    #region Methods

    protected override string HeaderText
    {
        get
        {
            var result = mqu(() => Resources.StandingPostureFrontViewPage);

            return result;
        }
    }

    protected override void DrawCore(XGraphics graphics, DrawContext page)
    {
        // The exercise label sits 0.7 of LabelOffset above the figure's top edge.
        var background = 0.7 * ReportStyle.LabelOffset;
        
        var y0 = 40.0;
        
        var x0 = 35.0;
        
        var width = 45.0;

        // The label is drawn only in StandStill mode; the figure below is always drawn.
        if (Bundle.IsModeActive(AssessmentBundle.AssessmentMode.StandStill))
        {
            var source = new ExerciseLabelRenderer(mqt);

            // Centred over the figure column: 35 + 0.5 × 45 = 57.5.
            var point1 = new XPoint(x0 + 0.5 * width, y0 - background);

            var size1 = new XSize(ReportStyle.BottomMargin, ReportStyle.LabelOffset);

            XGraphicsExtensions.DrawCentered(source, graphics, point1, size1, true);
        }

        var source0 = new DimensionedFigure(Bundle, gender, mqt);

        var rectangle1 = new XRect(x0, y0, width, ReportStyle.ChartWidth);

        XGraphicsExtensions.DrawFitted(source0, graphics, rectangle1, true);

        // The text column starts at 95, clear of the figure column, which ends at 35 + 45 = 80.
        var x2 = 95.0;

        var y2 = 30.0;

        var rectangle2 = new XRect(x2, y2, 180.0, 10.0);

        var text0 = mqu(() => Resources.StandingPostureFrontViewPageTopText);

        GraphicsExtensions.DrawParagraph(graphics, ReportStyle.NormalLabelStyle, rectangle2, text0,
          XParagraphAlignment.Left);

        // Sections are stacked downward, each starting 8 below the previous bottom, except the
        // second, which starts 6 below.
        var height = ier(graphics, x2, 45.0);

        height = ies(graphics, x2, height.Bottom + 8.0 - 2.0);
        
        height = ieu(graphics, x2, height.Bottom + 8.0);
        
        height = iev(graphics, x2, height.Bottom + 8.0);

        height = iew(graphics, x2, height.Bottom + 8.0);
    }

    private string Degree(double value)
    {
        // Negative values, and NaN, give an empty string; zero and above are formatted with mqt.
        var s = value.ToString(mqt);
        
        var result = value >= 0.0 ? s : string.Empty;
        
        return result;
    }

    #endregion
}
