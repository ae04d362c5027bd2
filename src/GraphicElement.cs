using PdfSharp.Drawing;
using Svg;

/// <summary>
/// A figure drawn from an SVG template that is embedded in the program. The template is loaded
/// and prepared (<see cref="ApplyLayout"/>) when it is first needed; subclasses then draw over it
/// in template coordinates (<see cref="DrawContent"/>) and in page coordinates
/// (<see cref="DrawOverlay"/>).
/// </summary>
internal class GraphicElement : IPageLayout
{
    private readonly string templateName;
    private SvgDocument document;
    private XRect viewBox;
    private XVector unitsPerInch;
    private string message;

    public GraphicElement(string templateName)
    {
        this.templateName = templateName;
    }

    /// <summary>
    /// Prepares the template once it is loaded, before anything reads it.
    /// </summary>
    protected virtual void ApplyLayout()
    {
    }

    /// <summary>
    /// Draws over the template, in template coordinates.
    /// </summary>
    protected virtual void DrawContent(XGraphics graphics)
    {
    }

    /// <summary>
    /// Draws after the template, in the page coordinates of the graphics; the transform maps
    /// template coordinates to them.
    /// </summary>
    protected virtual void DrawOverlay(XGraphics graphics, XMatrix transform)
    {
    }

    public SvgDocument GetSvgDocument()
    {
        ApplyTemplate();
        return document;
    }

    /// <summary>
    /// Loads the template and prepares it, the first time only.
    /// </summary>
    protected void ApplyTemplate()
    {
        if (document != null)
        {
            return;
        }

        using (var stream = EmbeddedResources.GetResourceStream(templateName))
        {
            document = SvgDocument.Open<SvgDocument>(stream);
        }
        viewBox = SvgDocumentExtensions.GetViewBoxRect(document);
        unitsPerInch = SvgDocumentExtensions.GetSizeInPoints(document);
        ApplyLayout();
    }

    public T GetSvgElementByID<T>(string id) where T : SvgElement
    {
        return GetSvgDocument().GetElementById<T>(id);
    }

    /// <summary>
    /// Shows the template's element with this id (template elements may be hidden).
    /// </summary>
    protected void LoadTemplate(string id)
    {
        var element = GetSvgElementByID<SvgElement>(id) as SvgVisualElement;
        if (element != null)
        {
            element.Display = "inline";
            element.Visibility = "visible";
        }
    }

    /// <summary>
    /// The centre of the element with this id, in template coordinates.
    /// </summary>
    protected XPoint GetAnchorPoint(string id)
    {
        var bounds = GetSvgElementByID<SvgVisualElement>(id).Bounds;
        return new XPoint(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
    }

    /// <summary>
    /// The size of the element with this id, in template units: a circle's radius, or else the
    /// width of its bounds.
    /// </summary>
    protected double GetAnchorValue(string id)
    {
        var element = GetSvgElementByID<SvgVisualElement>(id);
        if (element is SvgCircle circle)
        {
            return circle.Radius.Value;
        }
        return element.Bounds.Width;
    }

    /// <summary>
    /// The template's view box, in template coordinates.
    /// </summary>
    public XRect GetViewBox()
    {
        ApplyTemplate();
        return viewBox;
    }

    /// <summary>
    /// Changes the part of the template that is drawn, and so the figure's size.
    /// </summary>
    public void SetViewBox(XRect value)
    {
        ApplyTemplate();
        viewBox = value;
    }

    /// <summary>
    /// Puts a text in the middle of the figure, over its content.
    /// </summary>
    protected void ShowMessage(string text)
    {
        message = text;
    }

    /// <summary>
    /// The figure's natural size in points.
    /// </summary>
    public void GetMargins(out XUnit horizontal, out XUnit vertical)
    {
        var box = GetViewBox();
        horizontal = XUnit.FromInch(box.Width / unitsPerInch.X);
        vertical = XUnit.FromInch(box.Height / unitsPerInch.Y);
    }

    /// <summary>
    /// Draws the figure so that the source rectangle (points, as from <see cref="GetMargins"/>)
    /// fills the target rectangle.
    /// </summary>
    public void DrawLayout(XGraphics graphics, XRect pageRect, XRect contentRect)
    {
        var box = GetViewBox();
        GetMargins(out var width, out var height);
        var transform = XMatrix.Identity;
        transform.TranslateAppend(-box.X, -box.Y);
        transform.ScaleAppend(width.Point / box.Width, height.Point / box.Height);
        transform.TranslateAppend(-pageRect.X, -pageRect.Y);
        transform.ScaleAppend(contentRect.Width / pageRect.Width, contentRect.Height / pageRect.Height);
        transform.TranslateAppend(contentRect.X, contentRect.Y);

        var state = graphics.Save();
        try
        {
            graphics.MultiplyTransform(transform);
            SvgDocumentExtensions.DrawDocument(graphics, document);
            DrawContent(graphics);
            if (message != null)
            {
                GraphicsExtensions.DrawAlignedText(graphics, ReportStyles.CreateGridStyle(1.0), box.Center.X, box.Center.Y, message, XStringAlignment.Center, XLineAlignment.Center);
            }
        }
        finally
        {
            graphics.Restore(state);
        }

        DrawOverlay(graphics, transform);
    }
}
