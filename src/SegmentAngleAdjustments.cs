using System.Collections.Generic;
using Gallabex.CapturedData;

/// <summary>
/// Checks the hand tips found on the depth outline against the skeleton's hand segment. A surface
/// point farther from the hand joint than twice the hand-to-tip joint distance is taken for a
/// stray edge: it is replaced by the hand tip joint and marked Inferred.
/// </summary>
internal static class SegmentAngleAdjustments
{
    public static void AdjustLeft(IList<TrackedValue> values, ExerciseRecord exercise, int offset, Placement primary, bool transformed)
    {
        Adjust(values, exercise, offset, primary, transformed, 7, 21);
    }

    public static void AdjustRight(IList<TrackedValue> values, ExerciseRecord exercise, int offset, Placement primary, bool transformed)
    {
        Adjust(values, exercise, offset, primary, transformed, 11, 23);
    }

    /// <summary>
    /// Values[i] belongs to set offset + i. When transformed is set the values are in floor space,
    /// so the joints are moved there before comparing.
    /// </summary>
    private static void Adjust(IList<TrackedValue> values, ExerciseRecord exercise, int offset, Placement primary, bool transformed, int handJoint, int tipJoint)
    {
        for (int i = 0; i < values.Count; i++)
        {
            if (values[i].Tracking == TrackingState.NotTracked)
            {
                continue;
            }

            StateSnapshot snapshot = exercise.GetSets()[offset + i].GetPrimaryStore();
            Vector32 hand = snapshot.GetBlocks()[handJoint];
            Vector32 tip = snapshot.GetBlocks()[tipJoint];
            if (transformed)
            {
                hand = primary.Apply(hand);
                tip = primary.Apply(tip);
            }

            if (Vector32.Distance(values[i].Value, hand) > 2d * Vector32.Distance(tip, hand))
            {
                values[i] = new TrackedValue(TrackingState.Inferred, tip);
            }
        }
    }
}
