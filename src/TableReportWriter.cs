/*
 * Writes an assessment as delimited text, one titled section per report component. Within a
 * section, each record is wrapped in a report item. Scalar items are written first as label/value
 * lines, then non-scalar items as a header row and data rows laid side by side. The private
 * Create* helpers build the field strings the items return, joining multi-part values with the
 * same separator the writer places between columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed partial class TableReportWriter : ReportWriterBase
{
    public TableReportWriter(Gallabex.CapturedData.Record data, Gallabex.PostureAssessment.AssessmentBundle dataAssessment, string applicationName)
        : base(data, dataAssessment, applicationName)
    {
    }

    /// <summary>
    /// Each report from the assessment becomes one titled section, in the order GetComponents
    /// returns them.
    /// </summary>
    protected override void WriteBody(TextWriter writer)
    {
        foreach (var record in Assessment.GetComponents())
        {
            WriteRecord(writer, record);
        }
    }

    /// <summary>
    /// Writes the section title, then at most two blocks, each followed by a blank line, and skips
    /// a block that has no items.
    /// </summary>
    private void WriteRecord(TextWriter writer, ExerciseReportBase record)
    {
        WriteSection(writer, record.GetTitle());

        // Items keep the order GetRecords returns, and that order sets both the line order and the
        // column order.
        var items = record.GetRecords()
            .Select(CreateReportItem)
            .ToList();

        var scalarItems = items
            .Where(i => i.IsScalar())
            .ToArray();

        if (ArrayUtil.IsNotEmpty(scalarItems))
        {
            WriteScalarItems(writer, scalarItems);
            writer.WriteLine();
        }

        var valueLists = items
            .Where(i => !i.IsScalar())
            .ToArray();

        if (ArrayUtil.IsNotEmpty(valueLists))
        {
            WriteValueLists(writer, valueLists);
            writer.WriteLine();
        }
    }

    /// <summary>
    /// Each line is the label, a separator and FormatCell(0). Multi-field values such as
    /// coordinates extend the line across extra fields.
    /// </summary>
    private void WriteScalarItems(TextWriter writer, ReportItem[] items)
    {
        foreach (var item in items)
        {
            writer.Write(item.GetLabel());
            writer.Write(GetSeparator());
            writer.Write(item.FormatCell(0));
            writer.WriteLine();
        }
    }

    private void WriteValueLists(TextWriter writer, ReportItem[] items)
    {
        WriteValueListHeaders(writer, items);
        WriteValueListRows(writer, items);
    }

    /// <summary>
    /// Places a separator between labels but not before the first, so the header fields line up
    /// with the row fields written by WriteValueListRows.
    /// </summary>
    private void WriteValueListHeaders(TextWriter writer, ReportItem[] items)
    {
        var isFirst = true;

        foreach (var item in items)
        {
            if (isFirst)
            {
                isFirst = false;
            }
            else
            {
                writer.Write(GetSeparator());
            }

            writer.Write(item.GetLabel());
        }

        writer.WriteLine();
    }

    private void WriteValueListRows(TextWriter writer, ReportItem[] items)
    {
        // The row count is that of the longest item. Max only runs on a non-empty array because
        // WriteRecord checks first. For example, a 3-item list beside a 5-entry series gives 5
        // rows, and the list pads rows 3 and 4 with blank fields.
        var rowCount = items.Max(x => x.GetCount());

        for (var rowNumber = 0; rowNumber < rowCount; rowNumber++)
        {
            var isFirst = true;

            foreach (var item in items)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    writer.Write(GetSeparator());
                }

                writer.Write(item.FormatCell(rowNumber));
            }

            writer.WriteLine();
        }
    }

    /// <summary>
    /// Chooses the item class from the runtime LazyValue type. A null exercise yields null, and any
    /// other unmatched exercise becomes a PlaceholderItem.
    /// </summary>
    private ReportItem CreateReportItem(ExerciseBase exercise)
    {
        return exercise switch
        {
            null => null,
            LazyValue<int> intValue => new IntItem(intValue, this),
            LazyValue<double> doubleValue => new DoubleItem(doubleValue, this),
            LazyValue<Point2D> pointValue => new ComplexItem(pointValue, this),
            LazyValue<Vector32> vectorValue => new Vector3Item(vectorValue, this),
            LazyValue<FrameRange> rangeValue => new PairItem(rangeValue, this),
            LazyValue<FigureSet> figureValue => new MatrixItem(figureValue, this),
            LazyValue<IReadOnlyList<double>> doubleList => new DoubleListItem(doubleList, this),
            LazyValue<IReadOnlyList<Point2D>> pointList => new ComplexListItem(pointList, this),
            LazyValue<IReadOnlyList<Vector32>> vectorList => new Vector3ListItem(vectorList, this),
            LazyValue<DataSeries<double>> doubleSeries => new DoubleSeriesItem(doubleSeries, this),
            LazyValue<DataSeries<Point2D>> pointSeries => new ComplexSeriesItem(pointSeries, this),
            LazyValue<DataSeries<Vector32>> vectorSeries => new Vector3SeriesItem(vectorSeries, this),
            _ => new PlaceholderItem(exercise, this)
        };
    }

    /// <summary>
    /// Rounds to six decimal places before formatting with the resolved format and Culture, so
    /// 0.12345678 becomes 0.123457 before formatting.
    /// </summary>
    private string CreateDecimalString(double value)
    {
        return Math.Round(value, 6).ToString(StringTable.Resolve(1922818073), Culture);
    }

    private string CreateCoordinateString(Point2D value)
    {
        return CreateDecimalString(value.X) + GetSeparator() + CreateDecimalString(value.Y);
    }

    private string CreateVectorString(Vector32 value)
    {
        return CreateDecimalString(value.X) + GetSeparator() + CreateDecimalString(value.Y) + GetSeparator() + CreateDecimalString(value.Z);
    }

    private string CreateFrameRangeString(FrameRange value)
    {
        return FormatInt(value.StartFrame) + GetSeparator() + FormatInt(value.EndFrame);
    }

    private string CreateFigureSetString(FigureSet value)
    {
        return CreateDecimalString(value.LeftAngle) + GetSeparator()
            + CreateDecimalString(value.RightAngle) + GetSeparator()
            + CreateDecimalString(value.LeftDistY) + GetSeparator()
            + CreateDecimalString(value.RightDistY) + GetSeparator()
            + CreateDecimalString(value.LeftDistX) + GetSeparator()
            + CreateDecimalString(value.RightDistX);
    }

    /// <summary>
    /// Multiplies by 1000 and rounds to an integer, so 1.25 becomes 1250. Math.Round rounds exact
    /// midpoints to the even neighbour.
    /// </summary>
    private string CreateTimeStampString(double value)
    {
        return FormatInt((int)Math.Round(value * 1000));
    }

    /// <summary>
    /// Repeats the title with two different resolved suffixes to give two header fields, matching
    /// the two-field coordinate cells.
    /// </summary>
    private string CreateTwoColumnTitle(string title)
    {
        return title + StringTable.Resolve(1922818641) + GetSeparator() + title + StringTable.Resolve(1922818630);
    }

    private string CreateThreeColumnTitle(string title)
    {
        return title + StringTable.Resolve(1922818641) + GetSeparator() + title + StringTable.Resolve(1922818630) + GetSeparator() + title + StringTable.Resolve(1922818747);
    }

    /// <summary>
    /// Writes count minus one separators, giving count blank fields: a count of 3 yields two
    /// separators. A count below 1 gives a negative length, which the string constructor rejects
    /// with an exception.
    /// </summary>
    private string CreateEmptyCells(int count)
    {
        return new string(GetSeparator(), count - 1);
    }
}
