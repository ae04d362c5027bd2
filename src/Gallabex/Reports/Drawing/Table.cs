/*
 * Draws a grid-based table onto a PdfSharp XGraphics surface from an origin point plus per-column
 * widths and per-row heights. Each position is derived on demand by summing the sizes before a
 * given index, so rules and cell text always line up with the current sizes. The setters store
 * style, padding, alignment and background, and return the same instance so calls can be chained.
 * Sizes and the line style must be set before any Draw method runs, because drawing reads them at
 * call time.
 */
using System;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

namespace Gallabex.Reports.Drawing
{
    /// <summary>
    /// Represent a very simple table.
    /// </summary>
    internal sealed class Table
    {
        private readonly XGraphics graphics;

        /// <summary>
        /// Origin of the grid; every column X and row Y is offset from this and top.
        /// </summary>
        private readonly double left; // margin left

        private readonly double top; // margin top

        /// <summary>
        /// Column and row counts are fixed by these arrays' lengths, and every size starts at zero
        /// until a setter fills it.
        /// </summary>
        private readonly double[] columnWidths; // column width

        private readonly double[] rowHeights; // row heights

        private DashedStroke lineStyle;

        private ColorLabelStyle textStyle;

        private CellAlignment alignment;

        private XSize cellPadding; // margin

        private XBrush background; // background color

        public Table(XGraphics graphics, double left, double top, int columnCount, int rowCount)
        {
            this.graphics = graphics;
            this.left = left;
            this.top = top;
            columnWidths = new double[columnCount];
            rowHeights = new double[rowCount];
        }

        /// <summary>
        /// Width of table in columns.
        /// </summary>
        public int GetColumnCount()
        {
            return columnWidths.Length;
        }

        /// <summary>
        /// Height of table in rows.
        /// </summary>
        public int GetRowCount()
        {
            return rowHeights.Length;
        }

        /// <summary>
        /// Set wide of columns.
        /// </summary>
        public Table SetColumnWidths(double width)
        {
            for (int i = 0; i < columnWidths.Length; i++)
            {
                columnWidths[i] = width;
            }

            return this;
        }

        /// <summary>
        /// Set wide of columns.
        /// </summary>
        public Table SetColumnWidths(double[] widths)
        {
            for (int i = 0; i < columnWidths.Length; i++)
            {
                columnWidths[i] = widths[i];
            }

            return this;
        }

        /// <summary>
        /// Set heights of rows.
        /// </summary>
        public Table SetRowHeights(double height)
        {
            for (int i = 0; i < rowHeights.Length; i++)
            {
                rowHeights[i] = height;
            }

            return this;
        }

        /// <summary>
        /// Set heights of rows.
        /// </summary>
        public Table SetRowHeights(double[] heights)
        {
            for (int i = 0; i < rowHeights.Length; i++)
            {
                rowHeights[i] = heights[i];
            }

            return this;
        }

        public Table SetRowHeight(int row, double height)
        {
            rowHeights[row] = height;
            return this;
        }

        public Table SetLineStyle(DashedStroke style)
        {
            lineStyle = style;
            return this;
        }

        public Table SetTextStyle(ColorLabelStyle style)
        {
            textStyle = style;
            return this;
        }

        public Table SetAlignment(CellAlignment value)
        {
            alignment = value;
            return this;
        }

        /// <summary>
        /// Set tabel cell <b>width</b> and <b>height</b> margin.
        /// </summary>
        public Table SetCellPadding(double width, double height)
        {
            cellPadding = new XSize(width, height);
            return this;
        }

        public Table SetBackground(XColor? color)
        {
            // Passing null clears the brush, so DrawCellText then leaves cells unfilled.
            background = color is XColor value ? new XSolidBrush(value) : null;
            return this;
        }

        /// <summary>
        /// Draw horizontal lines.
        /// </summary>
        /// <param name="row">Row of the line.</param>
        /// <param name="firstColumn">First column.</param>
        /// <param name="lastColumn">Last column.</param>
        public Table DrawHorizontalRules(int row, int firstColumn, int lastColumn)
        {
            var result = DrawHorizontalRulesInRange(row, row, firstColumn, lastColumn);
            return result;
        }

        /// <summary>
        /// Draw horizontal lines.
        /// </summary>
        /// <param name="firstRow">First row.</param>
        /// <param name="lastRow">Last row.</param>
        /// <param name="firstColumn">First column.</param>
        /// <param name="lastColumn">Last column.</param>
        public Table DrawHorizontalRulesInRange(int firstRow, int lastRow, int firstColumn, int lastColumn)
        {
            // Rows clamp to the last grid line, while columns clamp to the last cell, because endX
            // below reads that cell's right edge.
            lastRow = Math.Min(lastRow, GetRowCount());
            lastColumn = Math.Min(lastColumn, GetColumnCount() - 1);
            // Extending each end by a bit under half the stroke width makes rules overlap vertical
            // rules at corners. For example, a 2.1-wide stroke extends 1 unit on each side.
            double startX = GetColumnX(firstColumn) - lineStyle.Width / 2.1;
            double endX = GetColumnX(lastColumn + 1) + lineStyle.Width / 2.1;
            for (int row = firstRow; row <= lastRow; row++)
            {
                double y = GetRowY(row);
                GraphicsExtensions.DrawStyledLine(graphics, lineStyle, startX, y, endX, y);
            }

            return this;
        }

        /// <summary>
        /// Draw vertical lines.
        /// </summary>
        /// <param name="column">Column of the line.</param>
        /// <param name="firstRow">First row.</param>
        /// <param name="lastRow">Last row.</param>
        public Table DrawVerticalRules(int column, int firstRow, int lastRow)
        {
            var result = DrawVerticalRulesInRange(column, column, firstRow, lastRow);
            return result;
        }

        /// <summary>
        /// Draw vertical lines.
        /// </summary>
        /// <param name="firstColumn">First column.</param>
        /// <param name="lastColumn">Last column.</param>
        /// <param name="firstRow">First row.</param>
        /// <param name="lastRow">Last row.</param>
        public Table DrawVerticalRulesInRange(int firstColumn, int lastColumn, int firstRow, int lastRow)
        {
            lastColumn = Math.Min(lastColumn, GetColumnCount());
            lastRow = Math.Min(lastRow, GetRowCount() - 1);
            double startY = GetRowY(firstRow) - lineStyle.Width / 2.1;
            double endY = GetRowY(lastRow + 1) + lineStyle.Width / 2.1;
            for (int column = firstColumn; column <= lastColumn; column++)
            {
                double x = GetColumnX(column);
                GraphicsExtensions.DrawStyledLine(graphics, lineStyle, x, startY, x, endY);
            }

            return this;
        }

        /// <summary>
        /// The span counts cells, so columnSpan 2 from column 1 covers the area from the left edge
        /// of column 1 to the right edge of column 2.
        /// </summary>
        public Table DrawCellText(int column, int row, string text, int columnSpan, int rowSpan)
        {
            double x1 = GetColumnX(column);
            double x2 = GetColumnX(column + columnSpan);
            double y1 = GetRowY(row);
            double y2 = GetRowY(row + rowSpan);
            // The background is painted first so the text is drawn on top of it.
            if (background is XBrush brush)
            {
                graphics.DrawRectangle(brush, x1, y1, x2 - x1, y2 - y1);
            }

            // Padding insets every side. For example, a 80 by 20 span with padding (4, 2) gives a
            // 72 by 16 text box starting at (x1+4, y1+2).
            var textRect = new XRect(x1 + cellPadding.Width, y1 + cellPadding.Height, (x2 - x1) - 2 * cellPadding.Width, (y2 - y1) - 2 * cellPadding.Height);
            GraphicsExtensions.DrawParagraph(graphics, textStyle, textRect, text, GetParagraphAlignment());
            return this;
        }

        public XRect GetTableBounds()
        {
            // Take with the full count keeps every entry, so this is the total of all widths and
            // heights, placed at the origin.
            return new XRect(left, top, columnWidths.Take(GetColumnCount()).Sum(), rowHeights.Take(GetRowCount()).Sum());
        }

        private XParagraphAlignment GetParagraphAlignment()
        {
            switch (alignment)
            {
                case CellAlignment.Left:
                    return XParagraphAlignment.Left;
                case CellAlignment.Right:
                    return XParagraphAlignment.Right;
                case CellAlignment.Center:
                    return XParagraphAlignment.Center;
                // Any CellAlignment value other than these three, including an unset field, makes
                // DrawCellText throw.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sums the widths of the columns before the index. With left 10 and widths [50, 30],
        /// indices 0, 1 and 2 give 10, 60 and 90. Take stops at the array end, so indices past the
        /// count also return the right edge.
        /// </summary>
        private double GetColumnX(int column)
        {
            double x = left + columnWidths.Take(column).Sum();
            return x;
        }

        /// <summary>
        /// Works the same way over rowHeights and returns the top edge of the row. An index equal
        /// to the row count gives the bottom of the table.
        /// </summary>
        private double GetRowY(int row)
        {
            double y = top + rowHeights.Take(row).Sum();
            return y;
        }
    }
}
