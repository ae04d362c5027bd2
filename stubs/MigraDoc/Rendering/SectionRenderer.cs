// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System;
using System.Collections.Generic;
using System.Linq;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using PdfSharp.Drawing;

namespace MigraDoc.Rendering
{
    /// <summary>
    /// Lays out one section as one page and draws it: paragraphs and tables flow down from the top
    /// margin, text frames sit at their place relative to the margins, and the footer ends at
    /// 1.25 cm above the bottom edge. Content that does not fit is drawn beyond the page body.
    /// </summary>
    internal sealed class SectionRenderer
    {
        private const string DefaultFontName = "Verdana";
        private const double DefaultFontSize = 10;
        private static readonly double DefaultTabDistance = XUnit.FromCentimeter(1.25).Point;
        private static readonly double DefaultColumnWidth = XUnit.FromCentimeter(2.5).Point;
        private static readonly double DefaultCellPadding = XUnit.FromMillimeter(1.2).Point;
        private static readonly double DefaultBorderWidth = 0.5;

        private readonly XGraphics gfx;
        private readonly Styles styles;
        private readonly FieldInfos fieldInfos;
        private readonly XPdfFontOptions fontOptions;

        internal SectionRenderer(XGraphics gfx, Styles styles, FieldInfos fieldInfos, XPdfFontOptions fontOptions)
        {
            this.gfx = gfx;
            this.styles = styles;
            this.fieldInfos = fieldInfos;
            this.fontOptions = fontOptions;
        }

        internal void Render(Section section, HeaderFooter footer)
        {
            var setup = section.PageSetup;
            var pageSize = setup.PageSize;
            var left = PageSetup.OrDefault(setup.leftMargin);
            var top = PageSetup.OrDefault(setup.topMargin);
            var bodyWidth = pageSize.Width - left - PageSetup.OrDefault(setup.rightMargin);

            var y = top;
            foreach (var element in section.elements)
            {
                if (element is TextFrame frame)
                {
                    var frameLeft = frame.Left.Point;
                    var frameWidth = frame.width.IsEmpty ? bodyWidth - frameLeft : frame.width.Point;
                    DrawBlocks(LayoutBlocks(frame.elements, frameWidth, null), left + frameLeft, top + frame.top.Point);
                    continue;
                }
                var block = Layout(element, bodyWidth, null);
                block.Draw(left, y);
                y += block.Height;
            }

            // Headers are not drawn here, unlike MigraDoc.
            if (footer != null)
            {
                var blocks = LayoutBlocks(footer.elements, bodyWidth, null);
                DrawBlocks(blocks, left, pageSize.Height - PageSetup.FooterDistance - blocks.Sum(block => block.Height));
            }
        }

        private List<Block> LayoutBlocks(List<DocumentObject> elements, double width, ParagraphFormat rowFormat)
        {
            return elements.Select(element => Layout(element, width, rowFormat)).ToList();
        }

        private static void DrawBlocks(List<Block> blocks, double x, double y)
        {
            foreach (var block in blocks)
            {
                block.Draw(x, y);
                y += block.Height;
            }
        }

        private Block Layout(DocumentObject element, double width, ParagraphFormat rowFormat)
        {
            if (element is Table table)
                return LayoutTable(table);
            // Any other element, such as an image or a page break, fails this cast here; MigraDoc
            // renders them.
            return LayoutParagraph((Paragraph)element, width, rowFormat);
        }

        private Block LayoutTable(Table table)
        {
            var widths = table.columns.items.Select(column => column.width.IsEmpty ? DefaultColumnWidth : column.width.Point).ToArray();
            var paddingLeft = table.leftPadding.IsEmpty ? DefaultCellPadding : table.leftPadding.Point;
            var paddingRight = table.rightPadding.IsEmpty ? DefaultCellPadding : table.rightPadding.Point;
            var paddingTop = table.topPadding.Point;
            var paddingBottom = table.bottomPadding.Point;

            var rows = new List<RowLayout>();
            foreach (var row in table.rows.items)
            {
                var layout = new RowLayout { Row = row, Cells = new List<Block>[widths.Length], ContentHeights = new double[widths.Length] };
                for (var i = 0; i < widths.Length; i++)
                {
                    var elements = i < row.cells.items.Count ? row.cells.items[i].elements : new List<DocumentObject>();
                    layout.Cells[i] = LayoutBlocks(elements, widths[i] - paddingLeft - paddingRight, row.format);
                    layout.ContentHeights[i] = paddingTop + layout.Cells[i].Sum(block => block.Height) + paddingBottom;
                }
                var content = layout.ContentHeights.DefaultIfEmpty(0).Max();
                layout.Height = row.HeightRule == RowHeightRule.Exactly && !row.height.IsEmpty
                    ? row.height.Point
                    : Math.Max(row.height.Point, content);
                rows.Add(layout);
            }

            return new Block(rows.Sum(row => row.Height), (x, y) =>
            {
                foreach (var row in rows)
                {
                    var cellX = x;
                    for (var i = 0; i < widths.Length; i++)
                    {
                        var free = row.Height - row.ContentHeights[i];
                        var offset = row.Row.VerticalAlignment == VerticalAlignment.Bottom ? free
                            : row.Row.VerticalAlignment == VerticalAlignment.Center ? free / 2
                            : 0;
                        DrawBlocks(row.Cells[i], cellX + paddingLeft, y + paddingTop + offset);
                        cellX += widths[i];
                    }
                    // Only the row's bottom border is drawn here; MigraDoc also draws cell borders
                    // on the other sides, and shading.
                    var border = row.Row.borders.bottom;
                    if (border.Visible)
                    {
                        var pen = new XPen(border.color.IsEmpty ? XColors.Black : border.color.ToXColor(),
                            border.width.IsEmpty ? DefaultBorderWidth : border.width.Point);
                        gfx.DrawLine(pen, x, y + row.Height, cellX, y + row.Height);
                    }
                    y += row.Height;
                }
            });
        }

        /// <summary>
        /// Breaks the paragraph into lines at blanks. All its text is in one font. A tab moves to
        /// the next tab stop (left, centred or right aligned), or to the next multiple of 1.25 cm.
        /// An inline custom shape is formatted here by its renderer and stands on the line's bottom.
        /// </summary>
        private Block LayoutParagraph(Paragraph paragraph, double width, ParagraphFormat rowFormat)
        {
            // Paragraph indents are not applied here, unlike MigraDoc.
            var formats = FormatChain(paragraph, rowFormat);
            var font = CreateFont(formats);
            var brush = new XSolidBrush(formats.Select(format => format.font.color).Where(color => !color.IsEmpty)
                .Select(color => color.ToXColor()).DefaultIfEmpty(XColors.Black).First());
            var alignment = First(formats, format => format.alignment) ?? ParagraphAlignment.Left;
            var lineSpacing = FirstUnit(formats, format => format.lineSpacing);
            // Only exact line spacing is used here; at-least, multiple, 1.5 and double spacing
            // give the font height instead, unlike MigraDoc.
            var exactLineHeight = First(formats, format => format.lineSpacingRule) == LineSpacingRule.Exactly ? lineSpacing : null;
            var spaceBefore = FirstUnit(formats, format => format.spaceBefore) ?? 0;
            var spaceAfter = FirstUnit(formats, format => format.spaceAfter) ?? 0;
            var tabStops = formats.Select(format => format.tabStops).FirstOrDefault(stops => stops.Count > 0) ?? new List<TabStop>();
            var fontHeight = font.GetHeight();

            var lines = new List<Line>();
            var line = new Line();
            var x = 0.0;
            var pendingSpace = false;
            TabStop segmentStop = null;
            var segmentStart = 0;
            var segmentX = 0.0;

            void CloseSegment()
            {
                if (segmentStop == null)
                    return;
                var end = line.Items.Count > segmentStart ? line.Items[line.Items.Count - 1].Right : segmentX;
                // A decimal tab is placed like a centred one here; MigraDoc aligns it at the
                // decimal separator.
                var start = segmentStop.Alignment == TabAlignment.Right
                    ? segmentStop.Position.Point - (end - segmentX)
                    : segmentStop.Position.Point - (end - segmentX) / 2;
                var shift = Math.Max(0, start - segmentX);
                for (var i = segmentStart; i < line.Items.Count; i++)
                    line.Items[i].X += shift;
                x += shift;
                segmentStop = null;
            }

            void EndLine()
            {
                CloseSegment();
                var lineWidth = line.Items.Count > 0 ? line.Items.Max(item => item.Right) : 0;
                line.Height = exactLineHeight ?? Math.Max(fontHeight, line.Items.Select(item => item.Height).DefaultIfEmpty(0).Max());
                // Right-aligned and justified paragraphs stay left aligned here; MigraDoc moves
                // right-aligned lines to the right edge and spreads justified ones.
                line.Offset = alignment == ParagraphAlignment.Center ? (width - lineWidth) / 2 : 0;
                lines.Add(line);
                line = new Line();
                x = 0;
                pendingSpace = false;
            }

            // Places an item; it goes to a new line when it would cross the right edge.
            void Place(Item item, Func<bool, double> measure)
            {
                var leadingSpace = pendingSpace && line.Items.Count > 0;
                item.Width = measure(leadingSpace);
                if (x + item.Width > width && line.Items.Count > 0 && segmentStop == null)
                {
                    EndLine();
                    leadingSpace = false;
                    item.Width = measure(false);
                }
                if (leadingSpace && item.Shape != null)
                    x += gfx.MeasureString(" ", font).Width;
                else if (leadingSpace)
                    item.Text = " " + item.Text;
                item.X = x;
                line.Items.Add(item);
                x += item.Width;
                pendingSpace = false;
            }

            void AddWord(string word)
            {
                Place(new Item { Text = word }, withSpace => gfx.MeasureString(withSpace ? " " + word : word, font).Width);
            }

            void AddText(string text)
            {
                var start = 0;
                for (var i = 0; i <= text.Length; i++)
                {
                    var c = i < text.Length ? text[i] : ' ';
                    if (c != ' ' && c != '\n' && c != '\r')
                        continue;
                    if (i > start)
                        AddWord(text.Substring(start, i - start));
                    start = i + 1;
                    if (c == '\n')
                        EndLine();
                    else if (i < text.Length && c == ' ')
                        pendingSpace = true;
                }
            }

            void AddTab()
            {
                CloseSegment();
                pendingSpace = false;
                var stop = tabStops.Where(tabStop => tabStop.Position.Point > x).OrderBy(tabStop => tabStop.Position.Point).FirstOrDefault();
                if (stop == null)
                {
                    x = (Math.Floor(x / DefaultTabDistance) + 1) * DefaultTabDistance;
                }
                else if (stop.Alignment == TabAlignment.Left)
                {
                    x = stop.Position.Point;
                }
                else
                {
                    segmentStop = stop;
                    segmentStart = line.Items.Count;
                    segmentX = x;
                }
            }

            void AddShape(CustomShape shape)
            {
                var formatter = CustomShapeRenderer.Create(gfx, shape, null, fieldInfos);
                if (formatter == null)
                    return;
                formatter.Format(new Area(0, 0, width, 0), null);
                var area = formatter.RenderInfo.LayoutInfo.ContentArea;
                Place(new Item { Shape = shape, RenderInfo = formatter.RenderInfo, Height = area.Height.Point }, withSpace => area.Width.Point);
            }

            foreach (var element in paragraph.elements)
            {
                if (element is string text)
                    AddText(text);
                else if (element is CustomShape shape)
                    AddShape(shape);
                else if ((ParagraphField)element == ParagraphField.Tab)
                    AddTab();
                else if ((ParagraphField)element == ParagraphField.PageNumber)
                    AddWord(fieldInfos.PageNumber.ToString());
                else
                    AddWord(fieldInfos.NumPages.ToString());
            }
            EndLine();

            var height = spaceBefore + lines.Sum(each => each.Height) + spaceAfter;
            return new Block(height, (left, top) =>
            {
                var y = top + spaceBefore;
                foreach (var each in lines)
                {
                    var bottom = y + each.Height;
                    foreach (var item in each.Items)
                    {
                        var itemX = left + each.Offset + item.X;
                        if (item.Shape == null)
                        {
                            gfx.DrawString(item.Text, font, brush, itemX, bottom, XStringFormats.BottomLeft);
                            continue;
                        }
                        item.RenderInfo.LayoutInfo.ContentArea = new Area(itemX, bottom - item.Height, item.Width, item.Height);
                        CustomShapeRenderer.Create(gfx, item.Shape, item.RenderInfo, fieldInfos)?.Render();
                    }
                    y = bottom;
                }
            });
        }

        /// <summary>
        /// The formats a paragraph's values are looked up in, nearest first: its own format, the
        /// row's format, then its style and the style's bases (Normal when it has no style).
        /// </summary>
        private List<ParagraphFormat> FormatChain(Paragraph paragraph, ParagraphFormat rowFormat)
        {
            var result = new List<ParagraphFormat> { paragraph.format };
            if (rowFormat != null)
                result.Add(rowFormat);
            var style = styles.Find(paragraph.Style ?? Styles.NormalName) ?? styles.Find(Styles.NormalName);
            while (style != null)
            {
                result.Add(style.paragraphFormat);
                style = style.baseStyleName == null ? null : styles.Find(style.baseStyleName);
            }
            return result;
        }

        private XFont CreateFont(List<ParagraphFormat> formats)
        {
            var name = formats.Select(format => format.font.name).FirstOrDefault(each => !string.IsNullOrEmpty(each)) ?? DefaultFontName;
            var size = FirstUnit(formats, format => format.font.size) ?? DefaultFontSize;
            // Italic, and underline kinds other than single, are ignored here, unlike MigraDoc,
            // which applies them.
            var style = First(formats, format => format.font.bold) == true ? XFontStyleEx.Bold : XFontStyleEx.Regular;
            if (First(formats, format => format.font.underline) == Underline.Single)
                style |= XFontStyleEx.Underline;
            return new XFont(name, size, style, fontOptions);
        }

        private static T? First<T>(List<ParagraphFormat> formats, Func<ParagraphFormat, T?> value) where T : struct
        {
            return formats.Select(value).FirstOrDefault(each => each.HasValue);
        }

        private static double? FirstUnit(List<ParagraphFormat> formats, Func<ParagraphFormat, Unit> value)
        {
            return formats.Select(value).Where(unit => !unit.IsEmpty).Select(unit => (double?)unit.Point).FirstOrDefault();
        }

        private sealed class Block
        {
            internal Block(double height, Action<double, double> draw)
            {
                Height = height;
                Draw = draw;
            }

            internal double Height { get; }

            /// <summary>
            /// Draws the block with its top left corner at the given point.
            /// </summary>
            internal Action<double, double> Draw { get; }
        }

        private sealed class RowLayout
        {
            internal Row Row;
            internal List<Block>[] Cells;
            internal double[] ContentHeights;
            internal double Height;
        }

        private sealed class Line
        {
            internal readonly List<Item> Items = new List<Item>();
            internal double Height;
            internal double Offset;
        }

        private sealed class Item
        {
            internal string Text;
            internal CustomShape Shape;
            internal RenderInfo RenderInfo;
            internal double X;
            internal double Width;
            internal double Height;

            internal double Right => X + Width;
        }
    }
}
