/*
 * Base for printable chart elements: subclasses implement Draw onto PdfSharp graphics, and all
 * report ReportStyle's default unit.
 */
using PdfSharp.Drawing;

internal abstract class DrawableElement : ChartBase, IPrintable
{
    protected DrawableElement(System.Globalization.CultureInfo culture) : base(culture)
    {
    }

    public abstract void Draw(XGraphics graphics, DrawContext context);

    public XGraphicsUnit GetUnit()
    {
        return ReportStyle.DefaultUnit;
    }
}
