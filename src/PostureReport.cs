/*
 * Writes exercise report data as text columns. WriteTrackingPoints and WriteItems write the header
 * titles, WriteItemValue writes one row of record values for a line number, and WriteSlot writes
 * one row of tracking point readings for an index. Column widths must agree across these methods:
 * each record type gets the same number of columns in its header, in filled rows and in padded
 * rows, as GetColumnCount reports, and each tracking point takes three. Values and blanks all end
 * with the same resolved suffix, so a blank column is that suffix alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallabex.PostureAssessment.TrackingPoints;

internal static class PostureReport
{
    /// <summary>
    /// Format strings for double and int values; they are public and mutable, so any change applies
    /// to all later output.
    /// </summary>
    public static string DoubleLabelFormat = StringTable.Resolve(1922818146);
    public static string IntLabelFormat = StringTable.Resolve(1922818133);

    /// <summary>
    /// The string overload writes the text as it is; the number, point and vector overloads write
    /// each component through the format fields, one column each.
    /// </summary>
    private static void WriteDoubleField(string a, TextWriter s)
    {
        s.Write(a + StringTable.Resolve(1922818123));
    }

    private static void WriteDoubleField(double a, TextWriter s)
    {
        s.Write(DoubleLabelFormat + StringTable.Resolve(1922818123), a);
    }

    private static void WriteDoubleField(int a, TextWriter s)
    {
        s.Write(IntLabelFormat + StringTable.Resolve(1922818123), a);
    }

    private static void WriteDoubleField(Point2D a, TextWriter s)
    {
        s.Write(DoubleLabelFormat + StringTable.Resolve(1922818123), a.X);
        s.Write(DoubleLabelFormat + StringTable.Resolve(1922818123), a.Y);
    }

    private static void WriteDoubleField(Vector32 a, TextWriter s)
    {
        s.Write(DoubleLabelFormat + StringTable.Resolve(1922818123), a.X);
        s.Write(DoubleLabelFormat + StringTable.Resolve(1922818123), a.Y);
        s.Write(DoubleLabelFormat + StringTable.Resolve(1922818123), a.Z);
    }

    /// <summary>
    /// Pads missing values so that later columns in the row stay aligned with the header.
    /// </summary>
    private static void WriteMultiVarEmptyValues(TextWriter s, int AmountOfVariablesInStruct)
    {
        for (var i = 0; i < AmountOfVariablesInStruct; i++)
        {
            s.Write(StringTable.Resolve(1922818123));
        }
    }

    /// <summary>
    /// Writes three header titles for each visible tracking point, matching the three columns
    /// WriteSlot writes for each.
    /// </summary>
    public static void WriteTrackingPoints(this ExerciseReportBase v, TextWriter s)
    {
        foreach (var ct in v.GetVisibleTrackingPoints())
        {
            s.Write(EnumHelper.GetEnumDisplayName(ct, null) + StringTable.Resolve(1922818115));
            s.Write(EnumHelper.GetEnumDisplayName(ct, null) + StringTable.Resolve(1922818233));
            s.Write(EnumHelper.GetEnumDisplayName(ct, null) + StringTable.Resolve(1922818223));
        }
    }

    /// <summary>
    /// Writes header titles for each record. The number of titles in each branch equals
    /// GetColumnCount for that type; for example, a DataSeries&lt;Vector32&gt; gets four, matching
    /// the key and three components written in each row.
    /// </summary>
    public static void WriteItems(this ExerciseReportBase v, TextWriter s)
    {
        foreach (var machine in v.GetRecords())
        {
            if (machine is LazyValue<FrameRange>)
            {
                s.Write(StringTable.Resolve(1922818213), machine.Title);
            } else if (machine is LazyValue<DataSeries<double>>)
            {
                s.Write(machine.Title + StringTable.Resolve(1922818196));
                s.Write(machine.Title + StringTable.Resolve(1922818123));
            } else if (machine is LazyValue<DataSeries<Point2D>>)
            {
                s.Write(machine.Title + StringTable.Resolve(1922818196));
                s.Write(machine.Title + StringTable.Resolve(1922818181));
                s.Write(machine.Title + StringTable.Resolve(1922818299));
            } else if (machine is LazyValue<DataSeries<Vector32>>)
            {
                s.Write(machine.Title + StringTable.Resolve(1922818196));
                s.Write(machine.Title + StringTable.Resolve(1922818181));
                s.Write(machine.Title + StringTable.Resolve(1922818299));
                s.Write(machine.Title + StringTable.Resolve(1922818289));
            } else if (machine is LazyValue<Point2D> || machine is LazyValue<IReadOnlyList<Point2D>>)
            {
                s.Write(machine.Title + StringTable.Resolve(1922818181));
                s.Write(machine.Title + StringTable.Resolve(1922818299));
            } else if (machine is LazyValue<Vector32> || machine is LazyValue<IReadOnlyList<Vector32>>)
            {
                s.Write(machine.Title + StringTable.Resolve(1922818181));
                s.Write(machine.Title + StringTable.Resolve(1922818299));
                s.Write(machine.Title + StringTable.Resolve(1922818289));
            } else if (machine is LazyValue<FigureSet>)
            {
                s.Write(machine.Title + StringTable.Resolve(1922818279));
                s.Write(machine.Title + StringTable.Resolve(1922818252));
                s.Write(machine.Title + StringTable.Resolve(1922818866));
                s.Write(machine.Title + StringTable.Resolve(1922818839));
                s.Write(machine.Title + StringTable.Resolve(1922818941));
                s.Write(machine.Title + StringTable.Resolve(1922818915));
            } else
            {
                s.Write(machine.Title + StringTable.Resolve(1922818123));
            }
        }
    }

    /// <summary>
    /// Gives the number of rows a record fills: the element count for lists and data series, and 1
    /// for everything else, so scalars appear only in row 0.
    /// </summary>
    public static int CountValues(this ExerciseBase machine)
    {
        var doubles = machine as LazyValue<IReadOnlyList<double>>;
        if (doubles != null)
        {
            return doubles.Value.Count;
        }
        var points = machine as LazyValue<IReadOnlyList<Point2D>>;
        if (points != null)
        {
            return points.Value.Count;
        }
        var vectors = machine as LazyValue<IReadOnlyList<Vector32>>;
        if (vectors != null)
        {
            return vectors.Value.Count;
        }
        var doubleSeries = machine as LazyValue<DataSeries<double>>;
        if (doubleSeries != null)
        {
            return doubleSeries.Value.GetCount();
        }
        var pointSeries = machine as LazyValue<DataSeries<Point2D>>;
        if (pointSeries != null)
        {
            return pointSeries.Value.GetCount();
        }
        var vectorSeries = machine as LazyValue<DataSeries<Vector32>>;
        if (vectorSeries != null)
        {
            return vectorSeries.Value.GetCount();
        }
        return 1;
    }

    /// <summary>
    /// Gives the length of the longest record in the report; Max throws on a report with no
    /// records.
    /// </summary>
    public static int MaxValueCount(this ExerciseReportBase r)
    {
        return r.GetRecords().Max(m => CountValues(m));
    }

    /// <summary>
    /// Writes one row. Each record writes its value at lineNumber, or blanks once lineNumber
    /// reaches its count, so shorter records leave blanks below their last value.
    /// </summary>
    public static void WriteItemValue(this ExerciseReportBase v, TextWriter s, int lineNumber)
    {
        var maxCount = MaxValueCount(v);
        foreach (var machine in v.GetRecords())
        {
            var FinalVMCount = CountValues(machine);
            // A frame range has no element count of its own. In a SideBendExercise it follows the
            // left or right ankle series, chosen by how the title ends; elsewhere it spans the
            // full height of the report.
            if (machine is LazyValue<FrameRange>)
            {
                var sideBend = v as SideBendExercise;
                if (sideBend != null)
                {
                    FinalVMCount = machine.Title.EndsWith(StringTable.Resolve(1922818890), StringComparison.InvariantCultureIgnoreCase)
                        ? sideBend.GetLeftAnklePoint().Value.GetCount()
                        : sideBend.GetRightAnklePoint().Value.GetCount();
                } else
                {
                    FinalVMCount = maxCount;
                }
            }
            // This check also means FinalVMCount is above zero for any non-negative lineNumber
            // that reaches the frame range division below.
            if (lineNumber >= FinalVMCount)
            {
                WriteMultiVarEmptyValues(s, GetColumnCount(machine));
                continue;
            }
            if (machine is LazyValue<double>)
            {
                WriteDoubleField(((LazyValue<double>)machine).Value, s);
            } else if (machine is LazyValue<int>)
            {
                WriteDoubleField(((LazyValue<int>)machine).Value, s);
            } else if (machine is LazyValue<Point2D>)
            {
                WriteDoubleField(((LazyValue<Point2D>)machine).Value, s);
            } else if (machine is LazyValue<Vector32>)
            {
                WriteDoubleField(((LazyValue<Vector32>)machine).Value, s);
            } else if (machine is LazyValue<FrameRange>)
            {
                var range = ((LazyValue<FrameRange>)machine).Value;
                if (!range.IsEmpty())
                {
                    // Spreads the range evenly over the rows; for example, frames 100 to 199 over
                    // 50 rows give row 10 the frame 100 + 10 * 100 / 50 = 120.
                    WriteDoubleField(range.StartFrame + lineNumber * (range.EndFrame - range.StartFrame + 1) / FinalVMCount, s);
                } else
                {
                    // An empty range writes one blank, the single column its header has.
                    WriteMultiVarEmptyValues(s, 1);
                }
            } else if (machine is LazyValue<IReadOnlyList<double>>)
            {
                WriteDoubleField(((LazyValue<IReadOnlyList<double>>)machine).Value[lineNumber], s);
            } else if (machine is LazyValue<IReadOnlyList<Point2D>>)
            {
                WriteDoubleField(((LazyValue<IReadOnlyList<Point2D>>)machine).Value[lineNumber], s);
            } else if (machine is LazyValue<IReadOnlyList<Vector32>>)
            {
                WriteDoubleField(((LazyValue<IReadOnlyList<Vector32>>)machine).Value[lineNumber], s);
            } else if (machine is LazyValue<DataSeries<double>>)
            {
                var series = ((LazyValue<DataSeries<double>>)machine).Value;
                // Key and value go out as separate columns: first the key scaled to an int, then
                // the value's components.
                WriteDoubleField(mapRotationValueIntoInt(series.GetKeys()[lineNumber]), s);
                WriteDoubleField(series.GetValues()[lineNumber], s);
            } else if (machine is LazyValue<DataSeries<Point2D>>)
            {
                var series = ((LazyValue<DataSeries<Point2D>>)machine).Value;
                WriteDoubleField(mapRotationValueIntoInt(series.GetKeys()[lineNumber]), s);
                WriteDoubleField(series.GetValues()[lineNumber], s);
            } else if (machine is LazyValue<DataSeries<Vector32>>)
            {
                var series = ((LazyValue<DataSeries<Vector32>>)machine).Value;
                WriteDoubleField(mapRotationValueIntoInt(series.GetKeys()[lineNumber]), s);
                WriteDoubleField(series.GetValues()[lineNumber], s);
            } else if (machine is LazyValue<FigureSet>)
            {
                // Writes six columns, matching the six header titles and GetColumnCount.
                var machineTyped = ((LazyValue<FigureSet>)machine).Value;
                WriteDoubleField(machineTyped.LeftAngle, s);
                WriteDoubleField(machineTyped.RightAngle, s);
                WriteDoubleField(machineTyped.LeftDistY, s);
                WriteDoubleField(machineTyped.RightDistY, s);
                WriteDoubleField(machineTyped.LeftDistX, s);
                WriteDoubleField(machineTyped.RightDistX, s);
            } else
            {
                // Types not listed above write blanks, with the column count from GetColumnCount,
                // which returns 1 for them.
                WriteMultiVarEmptyValues(s, GetColumnCount(machine));
            }
        }
    }

    /// <summary>
    /// Scales by 1000 and rounds; for example, 1.2346 gives 1234.6 and then 1235.
    /// </summary>
    private static int mapRotationValueIntoInt(double rotation)
    {
        return (int)Math.Round(rotation * 1000.0);
    }

    /// <summary>
    /// True if any visible tracking point has a reading at index threshold, that is, more than
    /// threshold readings; for example, threshold 5 needs a list of at least six. Points with null
    /// readings are skipped.
    /// </summary>
    public static bool HasValueAt(this ExerciseReportBase ra, int threshold)
    {
        foreach (var ct in ra.GetVisibleTrackingPoints())
        {
            var positions = ra.GetReadings(ct);
            if (positions != null && threshold < positions.Count)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes three columns for each visible tracking point. A missing, out-of-range or untracked
    /// reading writes three blanks, so later points stay aligned.
    /// </summary>
    public static void WriteSlot(this ExerciseReportBase ra, TextWriter s, int recordId)
    {
        foreach (var ct in ra.GetVisibleTrackingPoints())
        {
            var positions = ra.GetReadings(ct);
            if (positions != null && recordId < positions.Count && positions[recordId].IsTracked())
            {
                WriteDoubleField(positions[recordId].Value, s);
            } else
            {
                WriteMultiVarEmptyValues(s, 3);
            }
        }
    }

    public static int GetTrackingPointCount(this ExerciseReportBase r)
    {
        var r2 = r;
        var output = r2.GetVisibleTrackingPoints().Count;
        return output;
    }

    /// <summary>
    /// Gives the total number of record columns in a row, summed from GetColumnCount.
    /// </summary>
    public static int CountAllValues(this ExerciseReportBase a)
    {
        return a.GetRecords().Sum(m => GetColumnCount(m));
    }

    /// <summary>
    /// Gives the column count for each record type; WriteItems and WriteItemValue must write this
    /// many columns for the same type. For example, this is 2 for a Point2D, 3 for a Vector32 and 2
    /// for a double data series (key plus value).
    /// </summary>
    private static int GetColumnCount(this ExerciseBase machine)
    {
        if (machine is LazyValue<Point2D> || machine is LazyValue<IReadOnlyList<Point2D>> || machine is LazyValue<DataSeries<double>>)
        {
            return 2;
        }
        if (machine is LazyValue<Vector32> || machine is LazyValue<IReadOnlyList<Vector32>> || machine is LazyValue<DataSeries<Point2D>>)
        {
            return 3;
        }
        if (machine is LazyValue<DataSeries<Vector32>>)
        {
            return 4;
        }
        if (machine is LazyValue<FigureSet>)
        {
            return 6;
        }
        return 1;
    }
}
