/*
 * Exports the posture assessments of one exercise as JSON through the base class's WriteJson.
 * WriteExerciseNote looks up the exercise record and builds an AssessmentStore from it. That store
 * holds one dictionary per assessment, and each dictionary maps record titles to plain values.
 * GetSingleAssessmentResult turns each lazily computed record into those values, using the static
 * converters at the end of the class for series, figure sets and frame ranges.
 */
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


internal sealed class AssessmentReportBuilder
    : JsonExportBase
{
    private readonly AssessmentBundle m_Assessments;
    /// <summary>
    /// The culture starts as English until a caller assigns Culture.
    /// </summary>
    private CultureInfo m_Culture = CultureExtensions.ToCultureInfo(
        Language.English);

    public AssessmentReportBuilder(
        Record recordData, AssessmentBundle assessments)
        : base(recordData)
    {
        m_Assessments = assessments;
    }

    public CultureInfo Culture { 
        get => m_Culture;
        set => m_Culture = value;
    }

    public void WriteExerciseNote(
        ExerciseId exercise, string text)
    {
        // The exercise record is looked up in the base class's source record before any assessment
        // is read.
        var assessments = ConstructExportObject(
            sourceRecord.FindExercise(exercise));

        WriteJson(assessments, text);
    }

    private AssessmentStore ConstructExportObject(
        ExerciseRecord exercise)
    {
        var result = new AssessmentStore();

        // An assessment is kept only if it belongs to this exercise and at least one of its typed
        // records holds a non-empty value.
        var assmnts = m_Assessments.GetComponents().Where(
            x => (x.GetExerciseId() == exercise.GetExerciseId()
                && x.GetTypedRecords().Any(y => !y.Value.IsEmpty())) )
                .ToArray();

        // If nothing matches, the empty store is still returned and written.
        if (!assmnts.Any())
        {
            return result;
        }

        foreach (var assessment in assmnts)
        {
            var cur = new Dictionary<string, object>();
            result.Assessments.Add(assessment.GetTitle(), cur);
            // Every record from GetRecords is written, not just the non-empty typed records used
            // in the filter above; a repeated record title makes Dictionary.Add throw.
            foreach (var massess in assessment.GetRecords())
            {
                cur.Add(massess.Title, GetSingleAssessmentResult(massess));
            }
        }

        return result;
    }

    private string GetNormalizedAssessmentName(
        ExerciseBase obj)
    {
        return obj.Title.Replace("Assessment:", string.Empty);
    }

    /// <summary>
    /// The type checks run in order and the first match wins. A null record yields null, and a
    /// record of any type not listed yields the UnknownDatum text instead of an exception.
    /// </summary>
    private object GetSingleAssessmentResult(
        ExerciseBase obj)
    {
        if (obj == null)
            return null;

        if (obj is LazyValue<int> VALUE_INT)
            return VALUE_INT.Value;

        if (obj is LazyValue<double> VALUE_DBL)
            return VALUE_DBL.Value;

        if (obj is LazyValue<Point2D> VALUE_POINT2D)
            return ToPoint2D(VALUE_POINT2D.Value);

        if (obj is LazyValue<Vector32> VALUE_VEC3)
            return ToPoint3D(VALUE_VEC3.Value);

        if (obj is LazyValue<
            IReadOnlyList<double>> VALUE_LISTDBL)
            return ConvertAll<double, double>(
                VALUE_LISTDBL.Value, x => x);

        if (obj is LazyValue<
            IReadOnlyList<Point2D>> VALUE_LISTPOINT2D)
            return ConvertAll<Point2D, Point2d>(
                VALUE_LISTPOINT2D.Value, x => ToPoint2D(x));

        if (obj is LazyValue<
            IReadOnlyList<Vector32>> VALUE_LISTVEC3)
            return ConvertAll<Vector32, JointPosition>(
                VALUE_LISTVEC3.Value, x => ToPoint3D(x));

        // Scalar series values are passed through RoundTo with 6 before export, while point series
        // are converted without rounding.
        if (obj is LazyValue<
            DataSeries<double>> VALUE_TIMEDOUBLE)
            return ToPocoTimeSeires(
                VALUE_TIMEDOUBLE.Value, x => RoundTo(x, 6));

        if (obj is LazyValue<
            DataSeries<Point2D>> VALUE_TIMEPOINT2D)
            return ToPocoTimeSeires(
                VALUE_TIMEPOINT2D.Value, x => ToPoint2D(x));

        if (obj is LazyValue<
            DataSeries<Vector32>> VALUE_TIMEVEC3)
            return ToPocoTimeSeires(
                VALUE_TIMEVEC3.Value, x => ToPoint3D(x));

        if (obj is LazyValue<FigureSet> VALUE_FIGURES)
            return FigureSetToPoco(VALUE_FIGURES.Value);

        if (obj is LazyValue<FrameRange> VALUE_RANGE)
            return RangeToPoco(VALUE_RANGE.Value);

        return Dominion.Seats.ImplementationText.UnknownDatum;
    }

    private static SidedDoubleExportObject[] ToPocoTimeSeires<
        TSrc, TDst>(
        DataSeries<TSrc> value, 
        Func<TSrc, TDst> conv) where TSrc : struct
    {
        // A null series yields an empty array, so the output never holds null here.
        if (value == null)
        {
            return Array.Empty<SidedDoubleExportObject>();
        }

        var a = new SidedDoubleExportObject[value.GetCount()];

        for (var i = 0; i < value.GetCount(); ++i)
        {
            // Each key is multiplied by 1000 and rounded to an int, so a key of 0.0126 is stored
            // as 13.
            a[i].Time = (int)Math.Round(value.GetKeys()[i] * 1000d);
            a[i].Value = conv(value.GetValues()[i]);
        }

        return a;
    }

    /// <summary>
    /// Each Bounds6 field holds the FigureSet value assigned to it here, e.g. Height carries
    /// LeftAngle. Readers must follow this mapping, not the field names.
    /// </summary>
    private static Bounds6 FigureSetToPoco(FigureSet value)
    {
        Bounds6 result = default(Bounds6);
        result.Height = value.LeftAngle;
        result.Width = value.RightAngle;
        result.Top = value.LeftDistY;
        result.Bottom = value.RightDistY;
        result.Left = value.LeftDistX;
        result.Right = value.RightDistX;
        return result;
    }

    private static GridSize RangeToPoco(FrameRange value)
    {
        // The frame range goes into a GridSize: the start frame is in Rows and the end frame is in
        // Columns.
        var x = new GridSize()
        {
            Rows = value.StartFrame,
            Columns = value.EndFrame
        };
        return x;
    }
}
