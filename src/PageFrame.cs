/*
 * Draws the fixed decoration of one report page with PdfSharp: a background fill, an accent title
 * band, a right-aligned subtitle in the top margin, a localized footer paragraph and an optional
 * page number. The texts and page number are stored through the accessors and read when Draw runs.
 * The page size is fixed at construction, and every position is derived from it and the
 * ReportStyle paddings. Draw picks by DrawContext which of these parts appear, so print and
 * preview output differ.
 */
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

internal sealed class PageFrame : DrawableElement
{
  private readonly XSize pageSize;
  private string headerText;
  private string footerText;
  /// <summary>
  /// Null means no page number is drawn.
  /// </summary>
  private int? pageNumber;

  public PageFrame(CultureInfo cultureInfo, XSize pageSize) : base(cultureInfo)
  {
    this.pageSize = pageSize;
  }

  public string GetHeaderText()
  {
    return this.headerText;
  }

  public void SetHeaderText(string value)
  {
    this.headerText = value;
  }

  public string GetFooterText()
  {
    return this.footerText;
  }

  public void SetFooterText(string value)
  {
    this.footerText = value;
  }

  public int? GetPageNumber()
  {
    return this.pageNumber;
  }

  public void SetPageNumber(int? value)
  {
    this.pageNumber = value;
  }

  /// <summary>
  /// The background is painted first so that the text drawn afterwards lies on top of it; the title
  /// band is drawn last and in every context.
  /// </summary>
  public override void Draw(XGraphics graphics, DrawContext location)
  {
    this.DrawBackground(graphics, location);

    // The subtitle, footer paragraph and page number are left out of both preview contexts.
    if(location != DrawContext.Preview && location != DrawContext.PreviewFullPage)
    {
      this.RenderTextFooter(graphics, this.GetHeaderText());
      this.RenderClinicFooter(graphics);
      this.RenderReportPageNumber(graphics);
    }

    this.RenderTextHeader(graphics, this.GetFooterText());
  }

  private void DrawBackground(XGraphics graphics, DrawContext location)
  {
    // Printed contexts get no background fill at all.
    if(location == DrawContext.PrintFullPage || location == DrawContext.Print)
      return;

    XRect rectangle;
    // Plain Preview fills the area inside the page padding, while PreviewFullPage fills the whole
    // page from its origin.
    if(location != DrawContext.PreviewFullPage)
      rectangle = new XRect(
        ReportStyle.PagePadding.Left,
        ReportStyle.PagePadding.Top,
        this.pageSize.Width - ReportStyle.PagePadding.Left - ReportStyle.PagePadding.Right,
        this.pageSize.Height - ReportStyle.PagePadding.Top - ReportStyle.PagePadding.Bottom);
    else
      rectangle = new XRect(this.pageSize);

    var background = new XSolidBrush(ReportStyle.BackgroundColor);
    graphics.DrawRectangle(background, rectangle);
  }

  private void RenderTextHeader(XGraphics graphics, string headerText)
  {
    // Null or empty text draws nothing, not even the accent band.
    if(string.IsNullOrEmpty(headerText))
      return;

    // The band spans the padded width at the top padding edge and is one LineSpacing tall; the
    // text is centered both ways on its middle.
    var reportTitleHeaderRectangle = new XRect(
      ReportStyle.PagePadding.Left,
      ReportStyle.PagePadding.Top,
      this.pageSize.Width - ReportStyle.PagePadding.Right - ReportStyle.PagePadding.Left,
      ReportStyle.LineSpacing);

    var brush = new XSolidBrush(ReportStyle.AccentColor);
    graphics.DrawRectangle(brush, reportTitleHeaderRectangle);
    GraphicsExtensions.DrawAlignedText(graphics, ReportStyle.HeaderStyle, reportTitleHeaderRectangle.Center.X, reportTitleHeaderRectangle.Center.Y, headerText, XStringAlignment.Center, XLineAlignment.Center);
  }

  private void RenderTextFooter(XGraphics graphics, string footerText)
  {
    if(string.IsNullOrEmpty(footerText))
      return;

    // Far alignment puts the text's right edge on the right padding line, and Near hangs it from
    // halfway down the top padding, so it sits in the top margin above the band.
    var rightX = this.pageSize.Width - ReportStyle.PagePadding.Right;
    var middleY = ReportStyle.PagePadding.Top / 2d;
    GraphicsExtensions.DrawAlignedText(graphics, ReportStyle.SubtitleStyle, rightX, middleY, footerText, XStringAlignment.Far, XLineAlignment.Near);
  }

  private void RenderClinicFooter(XGraphics graphics)
  {
    // The text comes from the localized resource through Localize, not from the stored footer
    // text.
    var footerText = this.Localize(() => Gallabex.Reports.Properties.Resources.BiomechReportFooter);

    // The box is SectionSpacing tall and ends half the bottom padding above the page edge; with
    // height 842, bottom padding 40 and spacing 20 it runs from 802 to 822.
    var footerRect = new XRect(
      ReportStyle.PagePadding.Left,
      this.pageSize.Height - (ReportStyle.PagePadding.Bottom / 2d) - ReportStyle.SectionSpacing,
      this.pageSize.Width - ReportStyle.PagePadding.Right - ReportStyle.PagePadding.Left,
      ReportStyle.SectionSpacing);

    GraphicsExtensions.DrawParagraph(graphics, ReportStyle.BodyStyle, footerRect, footerText, XParagraphAlignment.Center);
  }

  private void RenderReportPageNumber(XGraphics graphics)
  {
    if(!this.GetPageNumber().HasValue)
      return;

    // Formatted with the frame's culture, then placed with its right edge on the right padding
    // line and its baseline halfway down the bottom padding, level with the footer box's lower
    // edge.
    var pageNumberText = this.GetPageNumber().Value.ToString(this.Culture);
    var centerX = this.pageSize.Width - ReportStyle.PagePadding.Right;
    var centerY = this.pageSize.Height - (ReportStyle.PagePadding.Bottom / 2d);
    GraphicsExtensions.DrawAlignedText(graphics, ReportStyle.NoteStyle, centerX, centerY, pageNumberText, XStringAlignment.Far, XLineAlignment.BaseLine);
  } // RenderReportPageNumber
} // PageFrame
