// Stand-in for a PDFsharp 1.x (WPF build) member that PDFsharp 6.2.4 lacks, written against PDFsharp 6.2.4.

using System;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

public static class XTextFormatterCompat
{
    /// <summary>
    /// Measures the text as the formatter lays it out: broken into lines at blanks and line feeds
    /// within the rectangle's width, one font height per line, placed at the rectangle's top and
    /// aligned by the formatter's alignment. The format is top-left, the formatter's only one.
    /// realSize is the box of the laid-out lines; stringDidNotFit tells whether they are taller
    /// than the rectangle.
    /// </summary>
    public static void MeasureString(this XTextFormatter formatter, string text, XFont font, XRect layoutRectangle, XStringFormat format,
        out XRect realSize, out bool stringDidNotFit)
    {
        var lineCount = 0;
        var maxWidth = 0.0;
        // Text widths come from the font alone, so a measure context of any size will do.
        using (var gfx = XGraphics.CreateMeasureContext(new XSize(1, 1), XGraphicsUnit.Point, XPageDirection.Downwards))
        {
            foreach (var paragraph in text.Replace("\r", "").Split('\n'))
            {
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    if (word.Length == 0)
                        continue;
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && gfx.MeasureString(candidate, font).Width > layoutRectangle.Width)
                    {
                        maxWidth = Math.Max(maxWidth, gfx.MeasureString(line, font).Width);
                        lineCount++;
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                maxWidth = Math.Max(maxWidth, gfx.MeasureString(line, font).Width);
                lineCount++;
            }
        }

        var x = layoutRectangle.X;
        if (formatter.Alignment == XParagraphAlignment.Center)
            x += (layoutRectangle.Width - maxWidth) / 2;
        else if (formatter.Alignment == XParagraphAlignment.Right)
            x += layoutRectangle.Width - maxWidth;
        var height = lineCount * font.GetHeight();
        realSize = new XRect(x, layoutRectangle.Y, maxWidth, height);
        stringDidNotFit = height > layoutRectangle.Height;
    }
}
