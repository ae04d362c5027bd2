using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.CapturedData;

/// <summary>
/// Repairs gaps in recorded exercise data in place, working one exercise at a time. First, each
/// set's primary pose store is rebuilt from a copy of its secondary store. Then zero parameter
/// values are filled by spherical interpolation. Next, a pass over the sets fills joints and
/// progress data that were missing, interpolating between the known sets on either side or copying
/// the nearest known values at the ends. Every joint value filled this way is marked Inferred.
/// ProcessRecord additionally hands the record to RecordAligner after all exercises are filled.
/// </summary>
internal static class RecordInterpolator
{
    private static Logger log = new Logger(StringTable.Resolve(1922772490));

    public static bool HasFirstKeyframe(Record record)
    {
        // Looks only at the first set of the first exercise; an empty record or exercise makes the
        // indexing throw.
        return record.Exercises[0].GetSets()[0].GetPrimaryStore() != null;
    }

    public static void ProcessRecord(Record record)
    {
        foreach (ExerciseRecord exercise in record.Exercises)
        {
            InterpolateExercise(exercise);
        }
        // Alignment runs only after every exercise has been interpolated; ProcessExercises is the
        // same pass without this step.
        RecordAligner.ProcessRecord(record);
    }

    public static void ProcessExercises(Record record)
    {
        foreach (ExerciseRecord exercise in record.Exercises)
        {
            InterpolateExercise(exercise);
        }
    }

    public static void SyncPose(TrackingSession session)
    {
        // Replaces the primary store with a copy of the secondary, so later edits to the primary
        // leave the secondary untouched.
        session.SetPrimaryStore(session.GetSecondaryStore().CopyState());
    }

    private static void InterpolateExercise(ExerciseRecord exercise)
    {
        IReadOnlyList<TrackingSession> sets = exercise.GetSets();
        // Resetting the primary stores first means interpolation always starts from the secondary
        // data, so running the pass twice does not build on earlier filled values.
        AsyncEnumerableExtensions.ForEachPrevious(sets, session => RestorePrimary(session));
        InterpolateParameters(exercise);

        // GetRangeStart of the current key serves as the joint count. lastTracked holds each
        // joint's last tracked set index, with -1 meaning none yet, and pending marks a joint
        // whose gap is still open.
        int[] lastTracked = Enumerable.Repeat(-1, exercise.GetCurrentKey().GetRangeStart()).ToArray();
        bool[] pending = Enumerable.Repeat(false, exercise.GetCurrentKey().GetRangeStart()).ToArray();
        int lastValid = -1;
        bool gapOpen = false;

        for (int i = 0; i < exercise.GetSetCount(); i++)
        {
            TrackingSession session = exercise.GetSets()[i];
            StateSnapshot snapshot = session.GetPrimaryStore();
            // When this check is true, the whole set is treated as a gap: every joint becomes
            // pending, the progress gap opens, and the set number is logged 1-based.
            if (PoseRangeChecker.HasTrackedRange(session.GetPrimaryStore()))
            {
                Fill(pending, true);
                gapOpen = true;
                log.Info(StringTable.Resolve(1922772589), new object[] { exercise.GetExerciseId().ToString(), i + 1 });
            }
            else
            {
                for (int joint = 0; joint < exercise.GetCurrentKey().GetRangeStart(); joint++)
                {
                    // Both Tracked and Inferred count as known here; only NotTracked opens a gap
                    // for the joint.
                    if (snapshot.GetTrackStates()[joint] != TrackingState.NotTracked)
                    {
                        if (pending[joint])
                        {
                            int previous = lastTracked[joint];
                            if (previous >= 0)
                            {
                                // Closes an interior gap by interpolating between the last tracked
                                // set and this one. A gap at the start has nothing earlier, so
                                // this set's values are copied back over sets 0 to i-1.
                                InterpolateJoint(exercise, previous, i, joint);
                            }
                            else
                            {
                                FillJoint(exercise, 0, i, snapshot, joint);
                            }
                            pending[joint] = false;
                        }
                        lastTracked[joint] = i;
                    }
                    else
                    {
                        pending[joint] = true;
                    }
                }

                // Progress and extras use one shared gap for the whole set, not one per joint, and
                // close at the first set that is not treated as a gap.
                if (gapOpen)
                {
                    if (lastValid >= 0)
                    {
                        InterpolateProgress(exercise, lastValid, i);
                    }
                    else
                    {
                        FillProgress(exercise, 0, i, snapshot);
                    }
                    gapOpen = false;
                }
                lastValid = i;
            }
        }

        // A joint still pending at the end holds its last tracked values through the final set. A
        // joint never tracked in any set is left as it was.
        for (int joint = 0; joint < exercise.GetCurrentKey().GetRangeStart(); joint++)
        {
            if (pending[joint] && lastTracked[joint] >= 0)
            {
                int from = lastTracked[joint];
                FillJoint(exercise, from, exercise.GetSetCount(), exercise.GetSets()[from].GetPrimaryStore(), joint);
            }
        }

        // Trailing progress data is held at the last valid set; if no set was valid, nothing is
        // filled.
        if (gapOpen && lastValid >= 0)
        {
            FillProgress(exercise, lastValid, exercise.GetSetCount(), exercise.GetSets()[lastValid].GetPrimaryStore());
        }
    }

    private static void InterpolateJoint(ExerciseRecord exercise, int from, int to, int joint)
    {
        StateSnapshot start = exercise.GetSets()[from].GetPrimaryStore();
        StateSnapshot end = exercise.GetSets()[to].GetPrimaryStore();
        Vector32 blockDelta = end.GetBlocks()[joint] - start.GetBlocks()[joint];
        Point2D elementDelta = end.GetElements()[joint] - start.GetElements()[joint];
        Vector42 endParameter = end.GetParameters()[joint];
        Vector42 startParameter = start.GetParameters()[joint];

        // Only the sets strictly between the two ends change. For from 2 and to 5, set 3 gets one
        // third of the way and set 4 gets two thirds; positions move linearly and parameters by
        // Slerp.
        for (int i = from + 1; i < to; i++)
        {
            StateSnapshot target = exercise.GetSets()[i].GetPrimaryStore();
            target.GetBlocks()[joint] = start.GetBlocks()[joint] + blockDelta * (double)(i - from) / (double)(to - from);
            target.GetElements()[joint] = start.GetElements()[joint] + elementDelta * (double)(i - from) / (double)(to - from);
            target.GetParameters()[joint] = Vector42.Slerp(startParameter, endParameter, (double)(i - from) / (double)(to - from));
            target.GetTrackStates()[joint] = TrackingState.Inferred;
        }
    }

    private static void FillJoint(ExerciseRecord exercise, int start, int end, StateSnapshot source, int joint)
    {
        // The start index is included. When called from the end of InterpolateExercise, that set
        // copies onto itself and is marked Inferred.
        for (int i = start; i < end; i++)
        {
            StateSnapshot target = exercise.GetSets()[i].GetPrimaryStore();
            target.GetBlocks()[joint] = source.GetBlocks()[joint];
            target.GetElements()[joint] = source.GetElements()[joint];
            target.GetParameters()[joint] = source.GetParameters()[joint];
            target.GetTrackStates()[joint] = TrackingState.Inferred;
        }
    }

    private static void InterpolateProgress(ExerciseRecord exercise, int from, int to)
    {
        StateSnapshot start = exercise.GetSets()[from].GetPrimaryStore();
        StateSnapshot end = exercise.GetSets()[to].GetPrimaryStore();

        // Each progress slot in the gap gets one combined value from both ends, not a blend that
        // changes across the gap.
        for (int k = 0; k < exercise.GetCurrentKey().GetCount(); k++)
        {
            JointState combined = CombineStates(start.GetProgresses()[k], end.GetProgresses()[k]);
            for (int i = from + 1; i < to; i++)
            {
                exercise.GetSets()[i].GetPrimaryStore().GetProgresses()[k] = combined;
            }
        }

        // The bounds come from the end set's metrics tracker and are used to test both endpoints.
        Size3 bounds = exercise.GetSets()[to].GetMetricsTracker().GetBounds();
        for (int k = 0; k < exercise.GetCurrentKey().GetDefaultValue(); k++)
        {
            Point2D startPoint = start.GetExtras()[k];
            Point2D endPoint = end.GetExtras()[k];
            // Extras move linearly only when both ends are inside the bounds. Otherwise the gap is
            // filled with a constant: the start point if it is outside, and the end point if only
            // the end is outside.
            if (IsInside(startPoint, bounds) && IsInside(endPoint, bounds))
            {
                Point2D delta = end.GetExtras()[k] - start.GetExtras()[k];
                for (int i = from + 1; i < to; i++)
                {
                    exercise.GetSets()[i].GetPrimaryStore().GetExtras()[k] = start.GetExtras()[k] + delta * (double)(i - from) / (double)(to - from);
                }
            }
            else
            {
                Point2D fill = !IsInside(startPoint, bounds) ? startPoint : endPoint;
                for (int i = from + 1; i < to; i++)
                {
                    exercise.GetSets()[i].GetPrimaryStore().GetExtras()[k] = fill;
                }
            }
        }
    }

    private static void FillProgress(ExerciseRecord exercise, int from, int to, StateSnapshot source)
    {
        // Fills only the sets strictly between from and to, so neither end is overwritten; with
        // from 0, set 0 stays unchanged.
        for (int i = from + 1; i < to; i++)
        {
            StateSnapshot target = exercise.GetSets()[i].GetPrimaryStore();
            for (int k = 0; k < exercise.GetCurrentKey().GetCount(); k++)
            {
                target.GetProgresses()[k] = source.GetProgresses()[k];
            }
            for (int k = 0; k < exercise.GetCurrentKey().GetDefaultValue(); k++)
            {
                target.GetExtras()[k] = source.GetExtras()[k];
            }
        }
    }

    private static bool IsInside(Point2D point, Size3 bounds)
    {
        // The default point, and any point with an infinite coordinate, counts as outside, which
        // the extras interpolation reads as a point that is not usable.
        if (point == default(Point2D))
        {
            return false;
        }
        if (double.IsInfinity(point.X))
        {
            return false;
        }
        // Coordinates are rounded to the nearest integer before the bounds test; Math.Round sends
        // midpoints to even, so 2.5 becomes 2.
        return !double.IsInfinity(point.Y) && bounds.Contains((int)Math.Round(point.X), (int)Math.Round(point.Y));
    }

    private static JointState CombineStates(JointState first, JointState second)
    {
        // Gives the weaker of the two states, ranked None below Partial below Full; for example,
        // Full and Partial give Partial.
        if (first == JointState.None || second == JointState.None)
        {
            return JointState.None;
        }
        if (first == JointState.Partial || second == JointState.Partial)
        {
            return JointState.Partial;
        }
        return JointState.Full;
    }

    private static void InterpolateParameters(ExerciseRecord exercise)
    {
        int[] lastKnown = Enumerable.Repeat(-1, exercise.GetCurrentKey().GetRangeStart()).ToArray();
        bool[] missing = Enumerable.Repeat(false, exercise.GetCurrentKey().GetRangeStart()).ToArray();

        for (int i = 0; i < exercise.GetSetCount(); i++)
        {
            Vector42[] parameters = exercise.GetSets()[i].GetPrimaryStore().GetParameters();
            for (int joint = 0; joint < exercise.GetCurrentKey().GetRangeStart(); joint++)
            {
                // A parameter equal to Vector42.Zero is treated as missing for this joint.
                if (parameters[joint] == Vector42.Zero)
                {
                    missing[joint] = true;
                }
                else
                {
                    if (missing[joint])
                    {
                        int previous = lastKnown[joint];
                        if (previous < 0)
                        {
                            // A leading gap has no earlier known value, so every earlier set takes
                            // this first known parameter.
                            for (int k = 0; k < i; k++)
                            {
                                exercise.GetSets()[k].GetPrimaryStore().GetParameters()[joint] = parameters[joint];
                            }
                        }
                        else
                        {
                            Vector42 start = exercise.GetSets()[previous].GetPrimaryStore().GetParameters()[joint];
                            Vector42 end = parameters[joint];
                            for (int k = previous + 1; k < i; k++)
                            {
                                // For previous 1 and i 4, sets 2 and 3 get Slerp fractions 1/3 and
                                // 2/3 between the two known parameters.
                                exercise.GetSets()[k].GetPrimaryStore().GetParameters()[joint] = Vector42.Slerp(start, end, (double)(k - previous) / (double)(i - previous));
                            }
                        }
                        missing[joint] = false;
                    }
                    lastKnown[joint] = i;
                }
            }
        }

        // A trailing gap holds the last known parameter through the final set; a joint never known
        // stays at zero.
        for (int joint = 0; joint < exercise.GetCurrentKey().GetRangeStart(); joint++)
        {
            if (missing[joint])
            {
                int previous = lastKnown[joint];
                if (previous >= 0)
                {
                    Vector42 last = exercise.GetSets()[previous].GetPrimaryStore().GetParameters()[joint];
                    for (int k = previous + 1; k < exercise.GetSetCount(); k++)
                    {
                        exercise.GetSets()[k].GetPrimaryStore().GetParameters()[joint] = last;
                    }
                }
            }
        }
    }

    private static void RestorePrimary(TrackingSession session)
    {
        session.SetPrimaryStore(session.GetSecondaryStore().CopyState());
    }

    /// <summary>
    /// Overwrites every element, and is used to mark all joints pending at once.
    /// </summary>
    private static void Fill<T>(this T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }
    }
}
