/// <summary>
/// PdfSharp stroke color and width; DashStyle is nullable, so it may be left without a dash style.
/// </summary>
internal struct DashedStroke
{
    public PdfSharp.Drawing.XColor Color;
    public System.Double Width;
    public System.Nullable<PdfSharp.Drawing.XDashStyle> DashStyle;
}
