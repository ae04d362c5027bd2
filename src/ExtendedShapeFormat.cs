/// <summary>
/// Extends MigraDoc's ShapeFormatInfo with double edge positions plus XUnit line width and spacing.
/// </summary>
internal sealed class ExtendedShapeFormat : MigraDoc.Rendering.ShapeFormatInfo
{
    public System.Double Left;
    public System.Double Top;
    public System.Double Right;
    public System.Double Bottom;
    public PdfSharp.Drawing.XUnit LineWidth;
    public PdfSharp.Drawing.XUnit Spacing;
}
