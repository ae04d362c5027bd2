using PdfSharp.Drawing;

/// <summary>
/// A filled dot: its colour and radius.
/// </summary>
internal struct DotStyle
{
    public XColor Color;
    public double Radius;
}
