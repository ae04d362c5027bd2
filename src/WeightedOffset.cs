/*
 * Describes a camera position as weights along three directions tied to the floor plane: its
 * normal, an across direction and an along direction. ApplyDirectionalOffset adds the weighted
 * offset to a target point taken from the exercise and makes the scene camera look back along the
 * negated offset. The static fields are fixed weight presets.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Weighted viewpoint offset relative to the floor plane
/// </summary>
public sealed class WeightedOffset
{
    private readonly double acrossWeight;

    private readonly double alongWeight;

    private readonly double normalWeight;

    public WeightedOffset(double acrossWeight, double alongWeight, double normalWeight)
    {
        this.acrossWeight = acrossWeight;
        this.alongWeight = alongWeight;
        this.normalWeight = normalWeight;
    }

    /// <summary>
    /// Example: NegX gives offset = -2 times the across direction, so the camera sits two units
    /// along the negative across direction from the target, facing back toward it.
    /// </summary>
    public static readonly WeightedOffset NegX = new WeightedOffset(-2d, 0d, 0d);
    public static readonly WeightedOffset NegXTilt = new WeightedOffset(-2d, 0d, 0.5);
    public static readonly WeightedOffset PosY = new WeightedOffset(0d, 2d, 0d);
    public static readonly WeightedOffset NegY = new WeightedOffset(0d, -2d, 0d);
    public static readonly WeightedOffset NegXPosZ = new WeightedOffset(-1d, 0d, 2d);
    public static readonly WeightedOffset NegXNegZ = new WeightedOffset(-1d, 0d, -2d);

    /// <summary>
    /// Moves the scene camera to the weighted offset and lets it look at the exercise
    /// </summary>
    public void ApplyDirectionalOffset(PostureViewScene scene, ExerciseRecord exercise)
    {
        PlaneEquation floor = scene.Floor;
        Vector32 target = GetTargetPoint(exercise);
        Vector32 floorNormal = scene.Floor.GetNormal();
        // The across direction is the cross product of the floor normal with the world X axis.
        Vector32 acrossFloor = Vector32.Cross(floorNormal, Vector32.UnitX);
        // The along direction points from the world image of the plane's local X unit point toward
        // the world image of its local origin.
        Vector32 alongFloor = Vector32.Normalize(floor.ToWorld(Vector32.Zero) - floor.ToWorld(Vector32.UnitX));
        Vector32 offset = floorNormal * normalWeight + acrossFloor * acrossWeight + alongFloor * alongWeight;
        // The view direction is the offset reversed and normalized, so the camera placed at target
        // + offset faces the target.
        Vector32 viewDirection = -Vector32.Normalize(offset);
        scene.SetCameraLookAtPoints(target + offset, viewDirection);
    }

    private static Vector32 GetTargetPoint(ExerciseRecord exercise)
    {
        IReadOnlyList<TrackingSession> sets = exercise.GetSets();
        // Uses the first set that reports pending updates. Its snapshot's block at the source's
        // range-end index becomes the target, and without such a set or snapshot the target is the
        // origin.
        TrackingSession session = sets.FirstOrDefault(set => set.HasPendingUpdates());
        if (session != null)
        {
            StateSnapshot snapshot = session.GetPrimaryStore();
            if (snapshot != null)
            {
                return snapshot.GetBlocks()[snapshot.GetSource().GetRangeEnd()];
            }
        }

        return Vector32.Zero;
    }
}
