/*
 * Abstract base for one report page. It keeps the assessment bundle and caption, reports a fixed
 * page size, orientation and unit from ReportStyle, and holds a page number and preview image set
 * from outside. Draw renders a page frame, then the subclass body, then the page image.
 * DrawValueTable gives subclasses a ready two-column table.
 */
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

    public PageSize GetPageSize()
    {
        return ReportStyle.DefaultPageSize;
    }

    public PageOrientation GetPageOrientation()
    {
        return ReportStyle.DefaultOrientation;
    }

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
        // The frame is sized from this page's own dimensions in millimetres. The subclass
        // HeaderText goes to the frame's footer and the caption to its header.
        PageFrame page = new PageFrame(Culture, PageExtensions.GetDimensions(this, XGraphicsUnit.Millimeter));
        page.SetFooterText(HeaderText);
        page.SetHeaderText(Caption);
        page.SetPageNumber(GetPageNumber());
        // Order matters here: the body draws over the frame, and the image is drawn last, on top
        // of both.
        page.Draw(g, context);
        DrawBody(g, context);
        PageExtensions.DrawImage(this, g);
    }

    public XGraphicsUnit GetUnit()
    {
        return ReportStyle.DefaultUnit;
    }

    /// <summary>
    /// A two-column table: a caption across both columns, one row per label with its value, then
    /// the note across both columns when there is one. Returns its bounds.
    /// </summary>
    protected XRect DrawValueTable(XGraphics graphics, double x, double y, double[] columnWidths, string caption, string[] labels, string[] values, string note = null)
    {
        // The caption is row 0, the labels are rows 1 to last, and the note is row last + 1. Three
        // labels with a note make five rows; without a note they make four.
        int last = labels.Length;
        var table = new Gallabex.Reports.Drawing.Table(graphics, x, y, 2, note == null ? last + 1 : last + 2)
            .SetColumnWidths(columnWidths)
            .SetRowHeights(ReportStyle.SmallTextSize)
            .SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
            .SetAlignment(CellAlignment.Left)
            .SetTextStyle(ReportStyle.InverseBoldStyle)
            .SetBackground(ReportStyle.PrimaryColor)
            .DrawCellText(0, 0, caption, 2, 1)
            .SetBackground(null)
            .SetTextStyle(ReportStyle.NormalLabelStyle);
        for (int i = 0; i < labels.Length; i++)
        {
            table.DrawCellText(0, i + 1, labels[i], 1, 1);
        }
        if (note != null)
        {
            table.DrawCellText(0, last + 1, note, 2, 1);
        }
        // Alignment is set after the labels and note are drawn, so only the values are centered.
        table.SetAlignment(CellAlignment.Center);
        for (int i = 0; i < values.Length; i++)
        {
            table.DrawCellText(1, i + 1, values[i], 1, 1);
        }
        // The middle vertical rule starts at row 1, which leaves the caption row undivided across
        // both columns.
        return table.SetLineStyle(ReportStyle.GridLine)
            .DrawHorizontalRulesInRange(0, last + 1, 0, 2)
            .DrawVerticalRules(0, 0, last)
            .DrawVerticalRules(1, 1, last)
            .DrawVerticalRules(2, 0, last)
            .GetTableBounds();
    }
}
