/// <summary>
/// MigraDoc shape format info with integer edge offsets plus XUnit line width and spacing.
/// </summary>
internal sealed class ShapeOffsetInfo : MigraDoc.Rendering.ShapeFormatInfo
{
    public System.Int32 Left;
    public System.Int32 Top;
    public System.Int32 Right;
    public System.Int32 Bottom;
    public PdfSharp.Drawing.XUnit LineWidth;
    public PdfSharp.Drawing.XUnit Spacing;
}
