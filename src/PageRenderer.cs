using System.Windows.Media.Imaging;
using MigraDoc.Rendering;
using PdfSharp;
using PdfSharp.Drawing;

/// <summary>
/// One page of a MigraDoc document, drawn in points on a portrait A4 page. The previews draw it
/// from the document without footer, every other context from the one with footer; the user's
/// drawing (the page preview) goes over it, as on a ReportPage.
/// </summary>
internal sealed class PageRenderer : IPageSource
{
    private readonly DocumentRenderer mainRenderer;
    private readonly DocumentRenderer footeredRenderer;
    private readonly int pageIndex;
    private BitmapSource pagePreview;

    public PageRenderer(DocumentRenderer mainRenderer, DocumentRenderer footeredRenderer, int pageIndex)
    {
        this.mainRenderer = mainRenderer;
        this.footeredRenderer = footeredRenderer;
        this.pageIndex = pageIndex;
    }

    public XGraphicsUnit GetUnit()
    {
        return XGraphicsUnit.Point;
    }

    public void Draw(XGraphics graphics, DrawContext context)
    {
        var renderer = context == DrawContext.Preview || context == DrawContext.PreviewFullPage ? mainRenderer : footeredRenderer;
        renderer.RenderPage(graphics, pageIndex + 1);
        PageExtensions.DrawImage(this, graphics);
    }

    public PageSize GetPageSize()
    {
        return PageSize.A4;
    }

    public PageOrientation GetPageOrientation()
    {
        return PageOrientation.Portrait;
    }

    public BitmapSource GetPagePreview()
    {
        return pagePreview;
    }

    public void SetPagePreview(BitmapSource preview)
    {
        pagePreview = preview;
    }
}
