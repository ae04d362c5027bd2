/// <summary>
/// Draws a layout with PdfSharp given the full page rectangle and the content rectangle, and
/// reports horizontal and vertical margins through out parameters.
/// </summary>
public interface IPageLayout
{
    void DrawLayout(
        PdfSharp.Drawing.XGraphics graphics,
        PdfSharp.Drawing.XRect pageRect,
        PdfSharp.Drawing.XRect contentRect);
    void GetMargins(
        out PdfSharp.Drawing.XUnit horizontal,
        out PdfSharp.Drawing.XUnit vertical);
}
