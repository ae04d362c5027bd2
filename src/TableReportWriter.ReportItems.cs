/*
 * Turns each exercise value into a report item that produces one header label and one or more
 * separator-joined cells, so TableReportWriter can lay values out without knowing their types.
 * Single values are marked scalar and become label/value lines. Lists and keyed series are
 * non-scalar and become side-by-side columns, read row by row through FormatCell(index) up to
 * GetCount(). All formatting, separators and padding come from the owning writer, so every item of
 * a report shares one number style and delimiter. For column items, the number of fields in the
 * label must match the number of fields in every cell.
 */
using System.Collections.Generic;

internal sealed partial class TableReportWriter
{
    /// <summary>
    /// One integer rendered through the owner's integer formatting as a single field.
    /// </summary>
    private sealed class IntItem : ValueItem<int>
    {
        public IntItem(LazyValue<int> value, TableReportWriter owner) : base(value, owner)
        {
        }

        public override string FormatCell(int index = 0)
        {
            return Owner.FormatInt(Value.Value);
        }
    }

    private sealed class DoubleItem : ValueItem<double>
    {
        public DoubleItem(LazyValue<double> value, TableReportWriter owner) : base(value, owner)
        {
        }

        public override string FormatCell(int index = 0)
        {
            return Owner.FormatDouble(Value.Value);
        }
    }

    /// <summary>
    /// The label gets an extra resolved suffix, and the cell spans two fields, X then Y, so a
    /// scalar line for this item has one more field than a plain number.
    /// </summary>
    private sealed class ComplexItem : ValueItem<Point2D>
    {
        public ComplexItem(LazyValue<Point2D> value, TableReportWriter owner) : base(value, owner)
        {
        }

        public override string GetLabel()
        {
            return base.GetLabel() + StringTable.Resolve(1922818669);
        }

        public override string FormatCell(int index = 0)
        {
            return Owner.CreateCoordinateString(Value.Value);
        }
    }

    /// <summary>
    /// Like ComplexItem but with three fields, X, Y and Z, after the label.
    /// </summary>
    private sealed class Vector3Item : ValueItem<Vector32>
    {
        public Vector3Item(LazyValue<Vector32> value, TableReportWriter owner) : base(value, owner)
        {
        }

        public override string GetLabel()
        {
            return base.GetLabel() + StringTable.Resolve(1922818656);
        }

        public override string FormatCell(int index = 0)
        {
            return Owner.CreateVectorString(Value.Value);
        }
    }

    /// <summary>
    /// Writes the start frame and then the end frame as two integer fields.
    /// </summary>
    private sealed class PairItem : ValueItem<FrameRange>
    {
        public PairItem(LazyValue<FrameRange> value, TableReportWriter owner) : base(value, owner)
        {
        }

        public override string GetLabel()
        {
            return base.GetLabel() + StringTable.Resolve(1922818597);
        }

        public override string FormatCell(int index = 0)
        {
            return Owner.CreateFrameRangeString(Value.Value);
        }
    }

    /// <summary>
    /// The cell holds six decimal fields in a fixed order: left angle, right angle, left Y
    /// distance, right Y distance, left X distance, right X distance.
    /// </summary>
    private sealed class MatrixItem : ValueItem<FigureSet>
    {
        public MatrixItem(LazyValue<FigureSet> value, TableReportWriter owner) : base(value, owner)
        {
        }

        public override string GetLabel()
        {
            return base.GetLabel() + StringTable.Resolve(1922818947);
        }

        public override string FormatCell(int index = 0)
        {
            return Owner.CreateFigureSetString(Value.Value);
        }
    }

    private sealed class DoubleListItem : ListItem<double>
    {
        public DoubleListItem(LazyValue<IReadOnlyList<double>> values, TableReportWriter owner) : base(values, owner)
        {
        }

        /// <summary>
        /// Rows past the end of the list return an empty string, which is one blank field, so the
        /// columns to the right stay aligned when this list is shorter than others.
        /// </summary>
        public override string FormatCell(int index = 0)
        {
            if (index < GetCount())
            {
                return Owner.CreateDecimalString(Values.Value[index]);
            }

            return string.Empty;
        }
    }

    private sealed class ComplexListItem : ListItem<Point2D>
    {
        public ComplexListItem(LazyValue<IReadOnlyList<Point2D>> values, TableReportWriter owner) : base(values, owner)
        {
        }

        public override string GetLabel()
        {
            return Owner.CreateTwoColumnTitle(base.GetLabel());
        }

        /// <summary>
        /// Past the end, CreateEmptyCells(2) yields a single separator, which makes the two blank
        /// fields that match the two-column header.
        /// </summary>
        public override string FormatCell(int index = 0)
        {
            if (index < GetCount())
            {
                return Owner.CreateCoordinateString(Values.Value[index]);
            }

            return Owner.CreateEmptyCells(2);
        }
    }

    private sealed class Vector3ListItem : ListItem<Vector32>
    {
        public Vector3ListItem(LazyValue<IReadOnlyList<Vector32>> values, TableReportWriter owner) : base(values, owner)
        {
        }

        public override string GetLabel()
        {
            return Owner.CreateThreeColumnTitle(base.GetLabel());
        }

        public override string FormatCell(int index = 0)
        {
            if (index < GetCount())
            {
                return Owner.CreateVectorString(Values.Value[index]);
            }

            return Owner.CreateEmptyCells(3);
        }
    }

    private sealed class DoubleSeriesItem : SeriesItem<double>
    {
        public DoubleSeriesItem(LazyValue<DataSeries<double>> values, TableReportWriter owner) : base(values, owner)
        {
        }

        public override string GetLabel()
        {
            return base.GetLabel() + SeriesSuffix();
        }

        /// <summary>
        /// A row holds the value field and then the key field from SeriesCell, so the padding of 2
        /// matches those two fields and the two-column header from GetLabel.
        /// </summary>
        public override string FormatCell(int index = 0)
        {
            if (index < GetCount())
            {
                return Owner.CreateDecimalString(Values.Value.GetValues()[index]) + SeriesCell(index);
            }

            return Owner.CreateEmptyCells(2);
        }
    }

    private sealed class ComplexSeriesItem : SeriesItem<Point2D>
    {
        public ComplexSeriesItem(LazyValue<DataSeries<Point2D>> values, TableReportWriter owner) : base(values, owner)
        {
        }

        public override string GetLabel()
        {
            return Owner.CreateTwoColumnTitle(base.GetLabel()) + SeriesSuffix();
        }

        /// <summary>
        /// Two coordinate fields plus one key field give three, which is the width used for padding
        /// past the end.
        /// </summary>
        public override string FormatCell(int index = 0)
        {
            if (index < GetCount())
            {
                return Owner.CreateCoordinateString(Values.Value.GetValues()[index]) + SeriesCell(index);
            }

            return Owner.CreateEmptyCells(3);
        }
    }

    private sealed class Vector3SeriesItem : SeriesItem<Vector32>
    {
        public Vector3SeriesItem(LazyValue<DataSeries<Vector32>> values, TableReportWriter owner) : base(values, owner)
        {
        }

        public override string GetLabel()
        {
            return Owner.CreateThreeColumnTitle(base.GetLabel()) + SeriesSuffix();
        }

        /// <summary>
        /// Three vector fields plus the key field give four, which matches the padding of 4.
        /// </summary>
        public override string FormatCell(int index = 0)
        {
            if (index < GetCount())
            {
                return Owner.CreateVectorString(Values.Value.GetValues()[index]) + SeriesCell(index);
            }

            return Owner.CreateEmptyCells(4);
        }
    }

    /// <summary>
    /// Fallback for any exercise that matches none of the typed cases. It is scalar, so it appears
    /// in the label/value block with the exercise title and a fixed resolved text.
    /// </summary>
    private sealed class PlaceholderItem : ReportItem
    {
        private readonly ExerciseBase _exercise;

        public PlaceholderItem(ExerciseBase exercise, TableReportWriter owner) : base(owner)
        {
            _exercise = exercise;
        }

        public override bool IsScalar()
        {
            return true;
        }

        public override string GetLabel()
        {
            return _exercise.Title;
        }

        public override string FormatCell(int index = 0)
        {
            return StringTable.Resolve(1922818980);
        }

        public override int GetCount()
        {
            return 1;
        }
    }

    /// <summary>
    /// Base for single values. Every subclass is scalar with a count of 1, and its label defaults
    /// to the value's Title.
    /// </summary>
    private abstract class ValueItem<T> : ReportItem
    {
        protected readonly LazyValue<T> Value;

        protected ValueItem(LazyValue<T> value, TableReportWriter owner) : base(owner)
        {
            Value = value;
        }

        public override bool IsScalar()
        {
            return true;
        }

        public override string GetLabel()
        {
            return Value.Title;
        }

        public override int GetCount()
        {
            return 1;
        }
    }

    /// <summary>
    /// Base for list values. The row count is the list length, read from Values.Value each time
    /// GetCount is called.
    /// </summary>
    private abstract class ListItem<T> : ReportItem
    {
        protected readonly LazyValue<IReadOnlyList<T>> Values;

        protected ListItem(LazyValue<IReadOnlyList<T>> values, TableReportWriter owner) : base(owner)
        {
            Values = values;
        }

        public override bool IsScalar()
        {
            return false;
        }

        public override string GetLabel()
        {
            return Values.Title;
        }

        public override int GetCount()
        {
            return Values.Value.Count;
        }
    }

    /// <summary>
    /// Base for keyed series. Each row pairs GetValues()[index] with GetKeys()[index], so the code
    /// expects the keys and values to line up by index.
    /// </summary>
    private abstract class SeriesItem<T> : ReportItem
    {
        protected readonly LazyValue<DataSeries<T>> Values;

        protected SeriesItem(LazyValue<DataSeries<T>> values, TableReportWriter owner) : base(owner)
        {
            Values = values;
        }

        public override bool IsScalar()
        {
            return false;
        }

        public override string GetLabel()
        {
            return Values.Title;
        }

        public override int GetCount()
        {
            return Values.Value.GetCount();
        }

        /// <summary>
        /// Header for the trailing key column: a separator, then the series title and a resolved
        /// suffix, appended after the value headers.
        /// </summary>
        protected string SeriesSuffix()
        {
            return Owner.GetSeparator().ToString() + Values.Title + StringTable.Resolve(1922818562);
        }

        /// <summary>
        /// Starts with a separator so it can be appended directly after the value fields of the
        /// same row.
        /// </summary>
        protected string SeriesCell(int index)
        {
            return Owner.GetSeparator().ToString() + Owner.CreateTimeStampString(Values.Value.GetKeys()[index]);
        }
    }

    /// <summary>
    /// Shared contract for the writer. IsScalar chooses the block, GetLabel gives the header,
    /// GetCount the number of rows, and FormatCell the fields of one row.
    /// </summary>
    private abstract class ReportItem
    {
        protected readonly TableReportWriter Owner;

        protected ReportItem(TableReportWriter owner)
        {
            Owner = owner;
        }

        public abstract bool IsScalar();

        public abstract string GetLabel();

        /// <summary>
        /// For non-scalar items, this must return as many separator-joined fields as GetLabel has
        /// columns, including when index is past GetCount, or the later columns shift.
        /// </summary>
        public abstract string FormatCell(int index);

        public abstract int GetCount();
    }
}
