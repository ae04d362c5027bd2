using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;

// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable ParameterHidesMember
// ReSharper disable SuggestBaseTypeForParameter

internal static class ExerciseSegmenter
{
    /// <summary>
    /// Runs the detectors in a fixed order and threads lastView through them, so each exercise
    /// starts from the placement the previous one ended with. Reordering these calls changes the
    /// placement every later classifier starts from.
    /// </summary>
    public static void ProcessRecord(Record record, ref Placement lastView)
    {
        // detect the stand still face view exercise when it has no failures
        DetectStandStillFaceView(record);

        // analyze all "move down and move up" squat exercises
        AnalyzeSquat(record, ref lastView, ExerciseId.Squat);
        AnalyzeSquat(record, ref lastView, ExerciseId.SquatLeft);
        AnalyzeSquat(record, ref lastView, ExerciseId.SquatRight);

        // analyze the side bend exercise
        AnalyzeSideBend(record, ref lastView);

        // analyze all "balance" exercises
        AnalyzeBalance(record, ref lastView, ExerciseId.BalanceLeftLeg);
        AnalyzeBalance(record, ref lastView, ExerciseId.BalanceRightLeg);
    }

    /// <summary>
    /// Detect the stand still face view exercise if it has no failures.
    /// </summary>
    private static void DetectStandStillFaceView(Record record)
    {
        // get the relevant exercise
        var exercise = record.Exercises
            .SingleOrDefault(p => p.GetExerciseId() == ExerciseId.StandStillFaceView);
        if (exercise == null || exercise.GetFailureReasons().Count != 0)
            return; // not available or with failures

        // detect the still region in the exercise
        // and store it in the record

        // determine number of values to compare with
        double k = exercise.ComputeRate() != null
            ? (double)exercise.ComputeRate().Value
            : exercise.Weight;
        // All lengths scale with k. Example: k = 30 with 500 sets gives length 350, and the part
        // kept runs from set 30 to set 330 (30 + 300).
        var dataPointsToCompare = (int)System.Math.Round(k);
        // k of 0.5 or less rounds to zero (Math.Round rounds halves to even), and the record is
        // then left unchanged.
        if (dataPointsToCompare <= 0)
            return;

        // determine the first and last data point to use
        int firstDataPointToUse = (int)System.Math.Round(5 * k);
        var length = exercise.GetSetCount() - firstDataPointToUse;
        // With no more sets than round(5 * k), nothing is kept.
        if (length <= 0)
            return;
        // Keeps the start inside the exercise. Example: k = 30 with 170 sets gives length 20, so
        // the part runs from set 20 to set 170.
        if (dataPointsToCompare > length)
            dataPointsToCompare = length;
        var numDataPointsRequired = (int)System.Math.Round(10 * k);
        var endDataPoint = exercise.GetSetCount();
        if (dataPointsToCompare + numDataPointsRequired < endDataPoint)
            endDataPoint = dataPointsToCompare + numDataPointsRequired;

        AddSubExercise(
            record, exercise, dataPointsToCompare, endDataPoint);
    }

    /// <summary>
    /// analyze a balance exercise
    /// </summary>
    /// <param name="record">The capture record.</param>
    /// <param name="lastView">The placement to start with, and which will hold the last placement after this exercise.</param>
    /// <param name="exerciseId">ExerciseId of the balance exercise.</param>
    private static void AnalyzeBalance(Record record, ref Placement lastView, ExerciseId exerciseId)
    {
        AnalyzeExercise(
            record, ref lastView, exerciseId,
            ExerciseEvaluator.HasNoBalanceBlockers,
            ExerciseEvaluator.BalanceJointIds,
            ExerciseEvaluator.ClassifyBalanceWindow);
    }

    /// <summary>
    /// analyze a squat exercise
    /// </summary>
    /// <param name="record">The capture record.</param>
    /// <param name="lastView">The placement to start with, and which will hold the last placement after this exercise.</param>
    /// <param name="exerciseId">ExerciseId of the squat exercise.</param>
    private static void AnalyzeSquat(Record record, ref Placement lastView, ExerciseId exerciseId)
    {
        AnalyzeExercise(
            record, ref lastView, exerciseId,
            ExerciseEvaluator.HasNoSquatBlockers,
            ExerciseEvaluator.SquatJointIds,
            ExerciseEvaluator.ClassifySquatSeries);
    }

    /// <summary>
    /// analyze an exercise with the given classifier and add the trimmed part to the record
    /// </summary>
    /// <param name="record">The capture record.</param>
    /// <param name="lastView">The placement to start with, and which will hold the last placement after this exercise.</param>
    /// <param name="exerciseId">ExerciseId of the exercise.</param>
    /// <param name="isAnalyzable">Tells whether the exercise may be analyzed.</param>
    /// <param name="jointIds">The relevant joints.</param>
    /// <param name="classify">The classifier for a series of frames.</param>
    private static void AnalyzeExercise(
        Record record, ref Placement lastView, ExerciseId exerciseId,
        ExercisePredicate isAnalyzable, IEnumerable<int> jointIds, SeriesClassifier classify)
    {
        // get the relevant exercise
        var exercise = record.Exercises
            .SingleOrDefault(p => p.GetExerciseId() == exerciseId);
        if (exercise == null || !isAnalyzable(exercise))
            return; // not available or not analyzable

        // extract the relevant body parts
        var frames = ExerciseEvaluator.GetFrameLandmarks(exercise, jointIds);
        // ComputeRate wins when it has a value, otherwise Weight is used; the other detectors in
        // this class follow the same rule.
        double rate = exercise.ComputeRate() != null
            ? (double)exercise.ComputeRate().Value
            : exercise.Weight;

        // only keep an exercise which is recognized as the expected one
        if (classify(frames, ref lastView, rate, out var range) != exerciseId)
            return;

        // The tests classify with this local placement, so placements they assign land here and
        // not in lastView. Because it is captured, the value carries over from one test call to
        // the next.
        var placement = lastView;
        TrimAndAdd(record, exercise, (start, end) =>
        {
            // Window index i holds frames[start + i]; this needs start <= end.
            var window = new Dictionary<int, Vector32>[end - start];
            for (int i = start; i < end; i++)
                window[i - start] = frames[i];
            if (classify(window, ref placement, rate, out var found) != exerciseId)
                return false;
            // A window passes only when it is recognized as the same exercise and, shifted back by
            // start, both ends lie within 2 frames of the range found on the whole series.
            return Math.Abs(start + found.StartFrame - range.StartFrame) <= 2
                && Math.Abs(start + found.EndFrame - range.EndFrame) <= 2;
        }, ref range);
    }

    /// <summary>
    /// analyze the side bend exercise
    /// </summary>
    /// <param name="record">The capture record.</param>
    /// <param name="lastView">The placement to start with, and which will hold the last placement after this exercise.</param>
    private static void AnalyzeSideBend(Record record, ref Placement lastView)
    {
        // get the relevant exercise
        var exercise = record.Exercises
            .SingleOrDefault(p => p.GetExerciseId() == ExerciseId.SideBend);
        if (exercise == null || exercise.GetFailureReasons().Count != 0)
            return; // not available or with failures

        // extract the relevant body parts
        var frames = ExerciseEvaluator.GetFrameLandmarks(exercise, ExerciseEvaluator.SideBendJointIds);
        double rate = exercise.ComputeRate() != null
            ? (double)exercise.ComputeRate().Value
            : exercise.Weight;

        // detect the bending to both sides
        if (!ExerciseEvaluator.TryDetectSideBendExtremes(frames, ref lastView, rate, out var first, out var second, out _, out _))
            return;

        // The side bend range spans both bends, from the earlier start to the later end.
        var range = CombineRanges(ref first, ref second, rate);
        var placement = lastView;
        TrimAndAdd(record, exercise, (start, end) =>
        {
            var window = new Dictionary<int, Vector32>[end - start];
            for (int i = start; i < end; i++)
                window[i - start] = frames[i];
            if (!ExerciseEvaluator.TryDetectSideBendExtremes(window, ref placement, rate, out var firstFound, out var secondFound, out _, out _))
                return false;
            var found = CombineRanges(ref firstFound, ref secondFound, rate);
            return Math.Abs(start + found.StartFrame - range.StartFrame) <= 2
                && Math.Abs(start + found.EndFrame - range.EndFrame) <= 2;
        }, ref range);
    }

    /// <summary>
    /// Get the range covering both given ranges.
    /// </summary>
    private static FrameRange CombineRanges(ref FrameRange first, ref FrameRange second, double rate)
    {
        return new FrameRange(
            Math.Min(first.StartFrame, second.StartFrame),
            Math.Max(first.EndFrame, second.EndFrame),
            rate);
    }

    /// <summary>
    /// Find the smallest part around the given range which still passes the test,
    /// and add it to the record when it is shorter than the exercise.
    /// </summary>
    private static void TrimAndAdd(Record record, ExerciseRecord exercise, RangeTest test, ref FrameRange range)
    {
        // Start is searched in [0, range start - 10] and end in [range end + 10, set count], so at
        // least 10 frames of margin stay around the range. Example: range 40..70 in 120 sets
        // searches start in 0..30 and end in 80..120.
        FindBounds(
            test,
            0,
            Math.Max(range.StartFrame - 10, 0),
            Math.Min(range.EndFrame + 10, exercise.GetSetCount()),
            exercise.GetSetCount(),
            out var start,
            out var end);
        // A part is stored only when it cuts more than 2 sets off either side.
        if (start > 2 || end < exercise.GetSetCount() - 2)
            AddSubExercise(record, exercise, start, end);
    }

    /// <summary>
    /// Add the part from <paramref name="start"/> to <paramref name="end"/> of the exercise to the record.
    /// </summary>
    private static void AddSubExercise(Record record, ExerciseRecord exercise, int start, int end)
    {
        // Sets start to end - 1 are copied. The exercise id is taken over too, so the part is
        // upserted under the same id as its source.
        var part = new ExerciseRecord(exercise.GetSource(), end - start);
        part.SetExerciseId(exercise.GetExerciseId());
        part.Weight = exercise.Weight;
        part.AddSets(exercise.GetSets().Skip(start).Take(end - start));
        part.SetRepeatCount(exercise.GetRepeatCount());
        part.GetFailureReasons().UnionWith(exercise.GetFailureReasons());
        part.SetExerciseMode(exercise.GetExerciseMode());
        record.UpsertExercise(part);
    }

    /// <summary>
    /// Binary search for the latest start and the earliest end which still pass the test.
    /// </summary>
    private static void FindBounds(
        RangeTest test, int startLow, int startHigh, int endLow, int endHigh,
        out int start, out int end)
    {
        // Both searches assume a monotone test: if a start passes, every earlier start passes, and
        // if an end passes, every later end passes. test(startLow, endHigh) is never called. If no
        // tried start passes, s ends at the initial startLow.
        int s = startHigh;
        while (s != startLow)
        {
            if (!test(s, endHigh))
            {
                startHigh = s;
                // Integer division rounds down, so s moves toward startLow and the loop stops when
                // it meets it. Example: startLow 0, startHigh 30: 30 fails, so 15 is tried; 15
                // passes, so 22 is tried next.
                s = (startLow + s) / 2;
            }
            else
            {
                startLow = s;
                s = (s + startHigh) / 2;
            }
        }

        // The end search uses the start just found. Rounding up lets e reach endHigh. If no tried
        // end passes, e ends at the initial endHigh.
        int e = endLow;
        while (e != endHigh)
        {
            if (!test(s, e))
            {
                endLow = e;
                e = (e + 1 + endHigh) / 2;
            }
            else
            {
                endHigh = e;
                e = (endLow + e + 1) / 2;
            }
        }

        start = s;
        end = e;
    }

    private delegate bool ExercisePredicate(ExerciseRecord exercise);

    /// <summary>
    /// start is inclusive and end exclusive, both as set indexes of the exercise.
    /// </summary>
    private delegate bool RangeTest(int start, int end);

    /// <summary>
    /// Returns the exercise recognized in the frames, with range given as indexes into the array
    /// passed in.
    /// </summary>
    private delegate ExerciseId SeriesClassifier(
        Dictionary<int, Vector32>[] frames, ref Placement placement, double rate, out FrameRange range);
}
