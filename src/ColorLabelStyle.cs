/// <summary>
/// Groups a PdfSharp color with a text label, a numeric size and a visibility flag.
/// </summary>
internal struct ColorLabelStyle
{
    public PdfSharp.Drawing.XColor Color;
    public System.String Label;
    public System.Double Size;
    public System.Boolean IsVisible;
}
