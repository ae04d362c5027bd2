/// <summary>
/// Where a page is drawn; the previews leave out the page furniture, the print contexts the
/// background.
/// </summary>
public enum DrawContext
{
    Default,
    Pdf,
    Preview,
    PreviewFullPage,
    Print,
    PrintFullPage
}
