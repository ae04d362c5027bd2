using PdfSharp.Drawing;

/// <summary>
/// Something drawn onto an XGraphics whose coordinates are in the unit it names.
/// </summary>
public interface IPrintable
{
    XGraphicsUnit GetUnit();

    void Draw(XGraphics graphics, DrawContext context);
}
