using System.Globalization;
using System.Windows.Media.Imaging;
using PdfSharp;
using PdfSharp.Drawing;
using Gallabex.PostureAssessment;

public abstract class ReportPage : ChartBase, IPageSource, IPrintable
{
    protected readonly AssessmentBundle Bundle;
    protected readonly string Caption;
    private int? pageNumber;
    private BitmapSource pagePreview;

    protected abstract string HeaderText { get; }

    protected abstract void DrawBody(XGraphics g, DrawContext context);

    public ReportPage(AssessmentBundle bundle, CultureInfo culture, string caption)
        : base(culture)
    {
        Bundle = bundle;
        Caption = caption;
    }

    public int? GetPageNumber()
    {
        return pageNumber;
    }

    public void SetPageNumber(int? value)
    {
        pageNumber = value;
    }

    /// <summary>
    /// Every page uses the shared ReportStyle size and orientation.
    /// </summary>
    public PageSize GetPageSize()
    {
        return ReportStyle.DefaultPageSize;
    }

    public PageOrientation GetPageOrientation()
    {
        return ReportStyle.DefaultOrientation;
    }

    /// <summary>
    /// Cached only; null until SetPagePreview is called.
    /// </summary>
    public BitmapSource GetPagePreview()
    {
        return pagePreview;
    }

    public void SetPagePreview(BitmapSource value)
    {
        pagePreview = value;
    }

    public void Draw(XGraphics g, DrawContext context)
    {
        // The frame is sized from this page's own dimensions in millimetres.
        ReportPage2 page = new ReportPage2(Culture, PageExtensions.GetDimensions(this, XGraphicsUnit.Millimeter));
        page.SetFooterText(HeaderText);
        page.SetHeaderText(Caption);
        // Passes null when no number was set.
        page.SetPageNumber(GetPageNumber());
        // Frame first, then body, then image: each later layer draws over the earlier ones.
        page.Draw(g, context);
        DrawBody(g, context);
        PageExtensions.DrawImage(this, g);
    }

    public XGraphicsUnit GetUnit()
    {
        return ReportStyle.DefaultUnit;
    }
}
