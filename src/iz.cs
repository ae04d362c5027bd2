using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

/// <summary>
/// Helpers for rendering posture visualizations.
/// </summary>
internal static class RenderHelpers
{
    /// <summary>
    /// Creates a playback session for the frames of an exercise, or shows its first frame when no dispatcher is available.
    /// </summary>
    public static PostureFramePlayer CreateFrameSession(PostureViewScene scene, ExerciseRecord exercise, AssessmentSession session) 
    {
        var range = session.GetDataSource().GetFrameRange(exercise); //Get the frame range of the exercise

        // Callers must handle null; an empty range yields no player and leaves the scene
        // untouched.
        if (range.IsEmpty())
        {
            // Impossible to visualize without frames.
            return null;     
        }

        // The bundle may be null, so both the tracked points and the ordered results can reach
        // Create as null.
        var trackedPoints = session.GetBundle()?.GetTrackedPoints(exercise.GetExerciseId()); //Get the tracked points of the exercise

        var sequence = PostureFrameSequence.Create(exercise, session.GetProcessor(), trackedPoints, session.GetBundle()?.GetOrderedResults(exercise.GetExerciseId()));
        var dispatcher = ServiceProviderExtensions.ResolveService<Dispatcher>(session.GetServices());

        // Without a dispatcher the first frame is still shown, yet null is returned as in the
        // empty-range case, so null does not mean nothing was displayed.
        if (dispatcher != null)
        {
            // Create the playback session
            return new PostureFramePlayer(exercise, range, scene, sequence, dispatcher);
        }
        else
        {
            // Show the first frame only
            scene.LoadSession(exercise);
            
            var snapshot = sequence.BuildFrame(range.StartFrame);

            scene.FrameToDisplay = new ChartItemInfo(exercise, range.StartFrame, snapshot);

            return null;
        }
    }

    /// <summary>
    /// Draws an image.
    /// </summary>
    public static DrawingImage CreateDrawingImage(Action<DrawingContext> draw) 
    {
        var group = new DrawingGroup();

        // Drawing commands reach the group only when the context is closed, so the group must not
        // be wrapped until the using block ends.
        using(var context = group.Open()) // Create a temporary DrawingContext that can be used to draw content into the DrawingGroup.
        { 
            draw(context);
        }
        var image = new DrawingImage(group);

        return image;
    }

    /// <summary>
    /// Draws a page layout scaled and centered into a drawing context.
    /// </summary>
    public static void DrawScaledRectangle(this DrawingContext context, IPageLayout layout, double scale) 
    {
        var size = layout.ToXSize();
        // Centres the scaled page. With a 600x800 page and scale 0.5, the target is (150, 200,
        // 300, 400); with scale 1 it is the full page.
        var target = new XRect(size.Width * (1.0 - scale) / 2.0, size.Height * (1.0 - scale) / 2.0, size.Width * scale, size.Height * scale);

        // PDFsharp 6 draws into PDF only, so the page is rasterized into the drawing; the
        // image spans the whole page size rather than only the fitted content.
        ImageWriter.DrawInto(context, size, graphics => layout.DrawFitted(graphics, target, true));
    }
}

/// <summary>
/// Draws two angle marker lines through an anchor point of a report graphic.
/// </summary>
internal sealed class AngleMarkers : GraphicElement
{
    private readonly double measuredAngle;
    private readonly double referenceAngle;

    /// <summary>
    /// Initializes a new instance of the <see cref="AngleMarkers"/> class.
    /// </summary>
    public AngleMarkers(double measuredAngle, double referenceAngle) : base(ReportStyles.ReportHeader)
    {
        this.measuredAngle = measuredAngle;
        this.referenceAngle = referenceAngle;
    }

    /// <inheritdoc/>
    protected override void ApplyLayout()
    {
        LoadTemplate(StringTable.Resolve(1922765214));
    }

    /// <inheritdoc/>
    protected override void DrawOverlay(XGraphics graphics, XMatrix transform)
    {
        var anchor = transform.Transform(GetAnchorPoint(StringTable.Resolve(1922765203)));

        // The reference line is drawn first so the measured dashed line paints over it where they
        // overlap.
        DrawMarker(graphics, anchor, referenceAngle, ReportStyle.CyanLine);
        DrawMarker(graphics, anchor, measuredAngle, ReportStyle.ThickRedDashedLine);
    }

    private void DrawMarker(XGraphics graphics, XPoint anchor, double angle, DashedStroke stroke)
    {
        // Only the anchor goes through the transform; this half length does not, so the marker
        // stays 30 units long whatever the scale. Angles are in radians: 0 draws from (X-15, Y) to
        // (X+15, Y).
        double halfLength = 15.0;
        GraphicsExtensions.DrawStyledLine(graphics, stroke, anchor.X - halfLength * Math.Cos(angle), anchor.Y - halfLength * Math.Sin(angle), anchor.X + halfLength * Math.Cos(angle), anchor.Y + halfLength * Math.Sin(angle));
    }
}

/// <summary>
/// Represents an encapsulated binary stream.
/// </summary>
internal sealed class EmbeddedStream
{
    private readonly Stream stream;
    private readonly long length;
    private readonly string name;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmbeddedStream"/> class.
    /// </summary>
    public EmbeddedStream(Stream stream, long length, string name = null)
    {
        this.stream = stream;
        this.length = length;
        this.name = name;
    }

    /// <summary>
    /// Gets a stream with the binary content.
    /// </summary>
    public Stream GetStream()
    {
        // The same stream instance is returned on every call; this class never disposes it, and
        // the length is stored separately rather than read from the stream.
        return stream;
    }

    /// <summary>
    /// Gets the length of the binary content.
    /// </summary>
    public long GetLength()
    {
        return length;
    }

    /// <summary>
    /// Gets the name of the binary content.
    /// </summary>
    public string GetName()
    {
        return name;
    }
}

/// <summary>
/// Plots the points of the pose settings.
/// </summary>
internal sealed class ImagePainter : PlotSeriesBase
{
    public ImagePainter(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.ReportHeader)
    {
    }

/// <inheritdoc/>
    protected override void DrawContent(XGraphics graphics)
    {
        DrawPoints(graphics, GetBundle().GetPoseSettings().GetLeftAnklePoint().Value.GetValues());
    }
}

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

/// <summary>
/// Access to embedded resources.
/// </summary>
internal static class EmbeddedResources
{
    /// <summary>
    /// Opens a stream from an embedded resource.
    /// </summary>
    public static Stream GetResourceStream(string resourceName)
    {
        Stream stream;

        if (!TryGetResourceStream(resourceName, out stream))
        {
            // The throwing variant is for resources that must exist; use TryGetResourceStream when
            // absence is expected.
            throw new ArgumentException(StringTable.Resolve(1922786056));
        }

        return stream;
    }

    /// <summary>
    /// Opens a stream from an embedded resource.
    /// </summary>
    public static bool TryGetResourceStream(string resourceName, out Stream stream)
    {
        var fullName = StringTable.Resolve(1922786165) + resourceName;
        // The lookup is limited to this assembly; a missing resource yields null rather than an
        // exception, which is turned into the false result.
        stream = typeof(EmbeddedResources).Assembly.GetManifestResourceStream(fullName);

        return stream != null;
    }

    /// <summary>
    /// Loads an application stock image.
    /// </summary>
    /// <param name="imageName">Name of the stock image.</param>
    /// <returns>A frozen bitmap source.</returns>
    public static BitmapSource LoadBitmapSource(string imageName)
    {
        var image = new BitmapImage();   

        image.BeginInit();

        Stream stream;

        if (TryGetResourceStream(imageName, out stream))
        {
            image.StreamSource = stream;
        }
        else 
        { 
            // When no embedded resource matches, the name is resolved through a URI prefix instead
            // of failing.
            var uri = new Uri(StringTable.Resolve(1922786129) + imageName);
            image.UriSource = uri;
        }

        image.EndInit();
        // Freezing makes the bitmap read-only and usable from threads other than the one that
        // created it.
        image.Freeze();

        var source = image as BitmapSource;

        return source;
    }
}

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

/// <summary>
/// Stored visualization settings with a name, a description and a scan identity.
/// </summary>
internal sealed class VisualizationSettings : OrgUnitSettingsCache
{
    private string settingName;
    private string settingDescription;
    private string identity;

    public VisualizationSettings(SettingsStore store, Func<ISettingsClient> clientFactory)
        : base(store, clientFactory)
    {
    }

    /// <inheritdoc/>
    protected override void OnKeyChanged()
    {
        base.OnKeyChanged();

        // An empty key clears every cached value so nothing from a previous key survives.
        if (string.IsNullOrEmpty(GetKey()))
        {
            settingName = null;
            settingDescription = null;
            identity = null;            
            return;
        }

        // A failed read always leaves the field null instead of whatever the out parameter held.
        if (!GetStore().TryGetSetting<string>(GetKey(), StringTable.Resolve(1922769426), out settingName))
        {
            settingName = null;
        }

        if (!GetStore().TryGetSetting<string>(GetKey(), StringTable.Resolve(1922769533), out settingDescription))
        {
            settingDescription = null;
        }

        if (!GetStore().TryGetSetting<string>(GetKey(), StringTable.Resolve(1922769510), out identity))
        {
            identity = null;
        }   
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    public string GetSettingName()
    {
        return settingName;
    }

    /// <summary>
    /// Sets the name.
    /// </summary>
    public void SetSettingName(string value)
    {
        settingName = value;

        // The cached value always changes, but it is persisted only while a key is set.
        if (!string.IsNullOrEmpty(GetKey()))
        {
            GetStore().SetValue(GetKey(), StringTable.Resolve(1922769426), value);
        }
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    public string GetSettingDescription()
    {
        return settingDescription;
    }

    /// <summary>
    /// Sets the description.
    /// </summary>
    public void SetSettingDescription(string value)
    {
        settingDescription = value;

        if (!string.IsNullOrEmpty(GetKey()))
        {
            GetStore().SetValue(GetKey(), StringTable.Resolve(1922769533), value);
        }
    }

    /// <summary>
    /// Gets the identity code of the scan.
    /// </summary>
    public ScanIdentity GetIdentity()
    {
        // Parsing happens on every call; a missing or unparsable stored text gives null.
        if (ScanIdentity.TryParse(identity, out var parsed))
        { 
            return parsed;
        }
        else
        { 
            return null;
        }
    }

    /// <summary>
    /// Sets the identity code of the scan.
    /// </summary>
    public void SetIdentity(ScanIdentity value)
    {
        identity = value?.ToString(StringTable.Resolve(1922795172));

        if (!string.IsNullOrEmpty(GetKey()))
        {
            GetStore().SetValue(GetKey(), StringTable.Resolve(1922769510), identity);
        }
    }

    /// <summary>
    /// Obtains the visualization settings for 3D motion analysis.
    /// </summary>
    public async System.Threading.Tasks.Task<VisualizationStyleSettings> LoadVisualizationAsync()
    {
        var settings = new VisualizationStyleSettings();

        // The four reads run one after another, and with ConfigureAwait(false) the rest of the
        // method may continue off the calling thread.
        settings.SetPrimarySmoothing(await GetValueAsync<VisualizationSmoothing>(SettingCode.VisualizationSpatialSmoothing).ConfigureAwait(false));
        settings.SetSecondarySmoothing(await GetValueAsync<VisualizationSmoothing>(SettingCode.VisualizationTemporalAveraging).ConfigureAwait(false));
        settings.SetSecondaryColor(await GetValueAsync<VisualizationColor>(SettingCode.VisualizationFloorColor).ConfigureAwait(false));
        settings.SetPrimaryColor(await GetValueAsync<VisualizationColor>(SettingCode.VisualizationWallColor).ConfigureAwait(false));

        return settings;
    }
}

/// <summary>
/// Generates a section of a posture report.
/// </summary>
internal sealed class PostureReportBuilder3 : DrawableElement 
{
    private readonly PostureExerciseBase analyzer;
    private ReportKind2 kind;

    private PostureReportBuilder3(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture, ReportKind2 reportKind) : base(culture) 
    {
        kind = reportKind;

        // Any kind outside these three leaves analyzer null.
        switch (reportKind)
        {
            case ReportKind2.Body:
                analyzer = bundle.GetBodyAnalyzer();
                break;
            case ReportKind2.Trunk:
                analyzer = bundle.GetTrunkAnalyzer();
                break;
            case ReportKind2.Stillness:
                analyzer = bundle.GetStillnessAnalyzer();
                break;
        }
    }

    /// <summary>
    /// Prepares a new report based on the body analysis.
    /// </summary>
    public static PostureReportBuilder3 CreateSummary(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture)
    {
        return new PostureReportBuilder3(bundle, culture, ReportKind2.Body);
    }

    /// <summary>
    /// Prepares a new report based on the trunk analysis.
    /// </summary>
    public static PostureReportBuilder3 CreateDetails(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture)
    {
        return new PostureReportBuilder3(bundle, culture, ReportKind2.Trunk);
    }

    /// <summary>
    /// Prepares a new report based on the stillness analysis.
    /// </summary>
    public static PostureReportBuilder3 CreateRisk(Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture)
    {
        return new PostureReportBuilder3(bundle, culture, ReportKind2.Stillness);
    }

    /// <summary>
    /// A table with two rows each for the hips and the two shoulders, their angles and offsets
    /// relative to the centre of mass; the right squat's rows are mirrored.
    /// </summary>
    public override void Draw(XGraphics graphics, DrawContext context)
    {
        var table = new Table(graphics, 0, 0, 7, 6)
            .SetColumnWidths(new double[] { 20, 2, 10, 10, 10, 10, 10 })
            .SetRowHeights(ReportStyle.SmallTextSize)
            .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
            .SetTextStyle(ReportStyle.NormalLabelStyle)
            .SetAlignment(CellAlignment.Left)
            .DrawCellText(0, 0, Localize(() => Gallabex.Reports.Properties.Resources.Hips), 1, 2)
            .DrawCellText(0, 2, Localize(() => Gallabex.Reports.Properties.Resources.LeftShoulder), 1, 2)
            .DrawCellText(0, 4, Localize(() => Gallabex.Reports.Properties.Resources.RightShoulder), 1, 2)
            .SetAlignment(CellAlignment.Center);
        var mirrored = kind == ReportKind2.Stillness;
        FillAngleRows(table, analyzer.HipsToCenterAngle().Value, 0, mirrored);
        FillAngleRows(table, analyzer.ShoulderLeftToCenterAngle().Value, 2, mirrored);
        FillAngleRows(table, analyzer.ShoulderRightToCenterAngle().Value, 4, mirrored);
        table.SetLineStyle(ReportStyle.GridLine)
            .DrawHorizontalRulesInRange(0, 6, 0, 7);
    }

    private void FillAngleRows(Table table, FigureSet figures, int row, bool mirrored)
    {
        var sign = mirrored ? -1 : 1;

        var firstAngle = sign * ToDisplayAngle(figures.LeftAngle, false);
        var secondAngle = sign * ToDisplayAngle(figures.RightAngle, true);

        var maxSpan = Math.Max(Math.Abs(figures.LeftDistY), Math.Abs(figures.RightDistY));
        // |LeftDistY| and |RightDistY| never exceed maxSpan, so balance stays within -200..200. When both are
        // zero it is 0, not a division by zero. With LeftDistY = 0.2 and RightDistY = -0.1: maxSpan 0.2, (-0.2
        // + 0.1) * 100 / 0.2 = -50.
        var balance = (int)Math.Round(maxSpan != 0.0 ? (-figures.LeftDistY - figures.RightDistY) * 100.0 / maxSpan : 0.0);

        // firstAngle and secondAngle already carry sign, so multiplying their difference by sign
        // again cancels it and column 6 reads the same for mirrored and unmirrored rows. Columns
        // 2, 3 and 4 do flip with mirroring. Only the two cells drawn with 1, 2 get the larger
        // padding, which is then put back to BorderWidth, Tolerance for whatever is drawn next.
        table.DrawCellText(5, row, firstAngle.ToString(Culture), 1, 1)
         .DrawCellText(5, row + 1, (-secondAngle).ToString(Culture), 1, 1)
         .DrawCellText(4, row, (sign * figures.LeftDistX * 100.0).ToString(StringTable.Resolve(1922765301), Culture), 1, 1)
         .DrawCellText(4, row + 1, (sign * figures.RightDistX * 100.0).ToString(StringTable.Resolve(1922765301), Culture), 1, 1)
         .DrawCellText(2, row, (-figures.LeftDistY * 100.0).ToString(StringTable.Resolve(1922765301), Culture), 1, 1)
         .DrawCellText(2, row + 1, (figures.RightDistY * 100.0).ToString(StringTable.Resolve(1922765301), Culture), 1, 1)
         .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance + ReportStyle.SmallTextSize / 2.0)
         .DrawCellText(6, row, (sign * (firstAngle - secondAngle)).ToString(Culture), 1, 2)
         .DrawCellText(3, row, NumberFormatting.FormatWhole(sign * balance, Culture), 1, 2)
         .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance);
    }

    private int ToDisplayAngle(double angle, bool upper)
    {
        var negated = -angle;
        // The upper angle is only negated; the other is negated and shifted by pi before rounding.
        // With angle 0, the upper one passes 0 and the other passes -pi.
        return NumberFormatting.ToRoundedInt(upper ? negated : negated - Math.PI);
    }

    private enum ReportKind2 
    { 
        Body,
        Trunk,
        Stillness
    }
}
