/*
 * Checks each tracking frame for whether the tracked hands sit inside a box laid out in front of
 * the torso. The box is sized from shoulder and hip positions. EvaluatePose builds a body-aligned
 * frame from those joints, moves the hands into it, and records where they fall relative to the
 * box. CheckFrame turns each result into a pass or fail through a run of tolerated misses. It
 * keeps the latest state for TakeSnapshot, and syncRoot guards the counter and that state between
 * the two.
 */
using System.Collections.Generic;
using Gallabex.BaseDataTypes;

internal sealed partial class ArmsCrossedExercise : IFrameRule
{
    /// <summary>
    /// A miss is reported on the 15th consecutive frame that is not done, and on every later one
    /// until a done frame resets the count.
    /// </summary>
    private const int MaxFailedFrames = 15;

    private readonly bool useWideBounds;
    private int failedFrames;
    private ArmsCrossedState lastState;
    /// <summary>
    /// Guards failedFrames and lastState, which CheckFrame writes and TakeSnapshot and Begin read
    /// or reset, possibly from other threads.
    /// </summary>
    private object syncRoot;
    /// <summary>Shoulders and hips (Kinect joints 4, 8, 12, 16), which span the body frame.</summary>
    private static readonly IEnumerable<int> RequiredJoints = new[] { 4, 8, 12, 16 };
    /// <summary>Left and right hand (Kinect joints 7 and 11).</summary>
    private static readonly IEnumerable<int> HandJoints = new[] { 7, 11 };

    public ArmsCrossedExercise(bool useWideBounds)
    {
        this.useWideBounds = useWideBounds;
        syncRoot = new object();
    }

    /// <summary>
    /// Returns a copy under the lock so callers never see a state that CheckFrame is half-way
    /// through replacing.
    /// </summary>
    public ArmsCrossedState TakeSnapshot()
    {
        lock (syncRoot)
        {
            return new ArmsCrossedState(lastState);
        }
    }

    /// <summary>
    /// Only the miss counter is reset; lastState keeps whatever the previous run left.
    /// </summary>
    void IFrameRule.Begin(Placement placement)
    {
        lock (syncRoot)
        {
            failedFrames = 0;
        }
    }

    /// <summary>
    /// The pose is evaluated outside the lock, and only the counter update and state swap are
    /// locked, keeping the locked section short.
    /// </summary>
    ExerciseResult IFrameRule.CheckFrame(TrackingSession session)
    {
        ArmsCrossedState state = EvaluatePose(session);
        bool passed = true;
        lock (syncRoot)
        {
            // Any done state resets the counter, including states that are marked done because
            // joints were missing or the pose was degenerate, so those frames are never counted as
            // misses.
            if (state.IsDone)
            {
                failedFrames = 0;
            }
            else if (failedFrames < MaxFailedFrames)
            {
                failedFrames++;
                // Example: after 14 misses, this frame makes 15 and fails; Progress becomes 15 /
                // 15 = 1.
                if (failedFrames >= MaxFailedFrames)
                {
                    passed = false;
                }
            }
            else
            {
                passed = false;
            }
            lastState = state;
            // Progress rises with consecutive misses, e.g. 3 misses give 3 / 15 = 0.2, and drops
            // to 0 after a done frame.
            lastState.Progress = failedFrames / (double)MaxFailedFrames;
        }
        if (!passed)
        {
            return ExerciseResult.Failure(ExerciseFailureReason.ArmsNotCrossed);
        }
        return ExerciseResult.Success;
    }

    private ArmsCrossedState EvaluatePose(TrackingSession session)
    {
        ArmsCrossedState state = new ArmsCrossedState { IsDone = false };
        // Without both shoulders and hips no body frame can be built, so the frame is treated as
        // done rather than as a miss.
        if (!TrackingPointChecks.AllTrackedIn(session, RequiredJoints))
        {
            state.IsDone = true;
            state.Reason = ArmsCrossedState.ScanStatus.JointsMissing;
            return state;
        }

        StateSnapshot snapshot = session.GetPrimaryStore();
        Vector32 lowerLeft = snapshot.GetBlocks()[12];
        Vector32 lowerRight = snapshot.GetBlocks()[16];
        Vector32 upperLeft = snapshot.GetBlocks()[4];
        Vector32 upperRight = snapshot.GetBlocks()[8];

        List<Vector32> handPoints = new List<Vector32>();
        // Only hands in the Tracked state are checked; a hand that is inferred or not tracked is
        // left out, so one visible hand is enough.
        foreach (int joint in HandJoints)
        {
            if (snapshot.GetTrackStates()[joint] == TrackingState.Tracked)
            {
                handPoints.Add(snapshot.GetBlocks()[joint]);
            }
        }
        if (handPoints.Count == 0)
        {
            state.IsDone = true;
            state.Reason = ArmsCrossedState.ScanStatus.HandsMissing;
            return state;
        }

        // The midpoints of the hips and of the shoulders give the torso axis, which becomes the
        // local up direction.
        Vector32 lowerCenter = 0.5 * (lowerLeft + lowerRight);
        Vector32 upperCenter = 0.5 * (upperLeft + upperRight);
        Vector32 up = upperCenter - lowerCenter;
        if (up.Length() == 0d)
        {
            state.IsDone = true;
            state.Reason = ArmsCrossedState.ScanStatus.InvalidPose;
            return state;
        }
        up.Normalize();

        // Points from the right shoulder to the left, so in local coordinates the left shoulder
        // has the larger X, which the bounds below rely on.
        Vector32 side = upperLeft - upperRight;
        if (side.Length() == 0d)
        {
            state.IsDone = true;
            state.Reason = ArmsCrossedState.ScanStatus.InvalidPose;
            return state;
        }
        // Forward is perpendicular to both the shoulder line and up. Recomputing side from up and
        // forward then makes the three axes mutually perpendicular unit vectors, even if the
        // shoulders are not level.
        Vector32 forward = Vector32.Cross(ref side, ref up);
        forward.Normalize();
        side = Vector32.Cross(ref up, ref forward);
        // The rows are the local axes, so multiplying a point gives its coordinates along side
        // (X), up (Y) and forward (Z).
        Matrix3 rotation = new Matrix3(side.X, side.Y, side.Z, up.X, up.Y, up.Z, forward.X, forward.Y, forward.Z);

        Vector32 lowerLocal = rotation * lowerCenter;
        Vector32 upperLocal = rotation * upperCenter;
        // A zero or negative height means the shoulders are not above the hips in this frame,
        // which would invert the vertical bounds.
        double torsoHeight = upperLocal.Y - lowerLocal.Y;
        if (torsoHeight <= 0d)
        {
            state.IsDone = true;
            state.Reason = ArmsCrossedState.ScanStatus.InvalidPose;
            return state;
        }

        Vector32 leftLocal = rotation * upperLeft;
        Vector32 rightLocal = rotation * upperRight;
        double width;
        // When this extra joint is usable, the width runs through it as two segments, which is
        // never shorter than the direct shoulder-to-shoulder distance.
        if (TrackingPointChecks.IsValidState(snapshot.GetTrackStates()[20]))
        {
            Vector32 middleLocal = rotation * snapshot.GetBlocks()[20];
            width = Vector32.Distance(leftLocal, middleLocal) + Vector32.Distance(middleLocal, rightLocal);
        }
        else
        {
            width = Vector32.Distance(leftLocal, rightLocal);
        }
        if (width <= 0d)
        {
            state.IsDone = true;
            state.Reason = ArmsCrossedState.ScanStatus.InvalidPose;
            return state;
        }

        // The box is measured in shoulder widths and torso heights. With narrow bounds and width
        // 0.4, X runs from 0.2 beyond the right shoulder to 0.2 beyond the left. Wide bounds
        // shrink the right margin but widen the depth range and drop the lower vertical margin.
        double minX = rightLocal.X - (useWideBounds ? 0.3 : 0.5) * width;
        double maxX = leftLocal.X + 0.5 * width;
        double minY = lowerLocal.Y + (useWideBounds ? 0d : 0.1) * torsoHeight;
        double maxY = upperLocal.Y + 0.25 * torsoHeight;
        double minZ = upperLocal.Z + (useWideBounds ? -1.25 : -0.25) * width;
        double maxZ = upperLocal.Z + (useWideBounds ? 1.25 : 1d) * width;

        bool inside = true;
        bool first = true;
        foreach (Vector32 point in handPoints)
        {
            Vector32 local = rotation * point;
            // In wide mode a hand below minY fails only if it also lies outside the span between
            // the shoulders; narrow mode fails any hand below minY.
            if (local.X < minX || local.X > maxX
                || (local.Y < minY && (!useWideBounds || local.X < rightLocal.X || local.X > leftLocal.X))
                || local.Y > maxY || local.Z < minZ || local.Z > maxZ)
            {
                inside = false;
            }

            // Positions are scaled so the box spans 0 to 1 on each axis. For example, a hand a
            // quarter of the way across in X gives 0.25, and values outside 0 to 1 show how far a
            // hand is off.
            double relativeX = (local.X - minX) / (maxX - minX);
            double relativeY = (local.Y - minY) / (maxY - minY);
            double relativeZ = (local.Z - minZ) / (maxZ - minZ);
            // The first hand seeds both corners, and later hands only widen them, so MinBounds and
            // MaxBounds enclose every tracked hand.
            if (first)
            {
                first = false;
                state.MinBounds.X = state.MaxBounds.X = relativeX;
                state.MinBounds.Y = state.MaxBounds.Y = relativeY;
                state.MinBounds.Z = state.MaxBounds.Z = relativeZ;
            }
            else
            {
                if (relativeX < state.MinBounds.X)
                {
                    state.MinBounds.X = relativeX;
                }
                if (relativeX > state.MaxBounds.X)
                {
                    state.MaxBounds.X = relativeX;
                }
                if (relativeY < state.MinBounds.Y)
                {
                    state.MinBounds.Y = relativeY;
                }
                if (relativeY > state.MaxBounds.Y)
                {
                    state.MaxBounds.Y = relativeY;
                }
                if (relativeZ < state.MinBounds.Z)
                {
                    state.MinBounds.Z = relativeZ;
                }
                if (relativeZ > state.MaxBounds.Z)
                {
                    state.MaxBounds.Z = relativeZ;
                }
            }
        }

        // The frame is done only if every tracked hand is inside the box; one hand outside is
        // enough to mark it not done.
        state.IsDone = inside;
        state.Reason = inside ? ArmsCrossedState.ScanStatus.ArmsInside : ArmsCrossedState.ScanStatus.ArmsOutside;
        return state;
    }

    /// <summary>
    /// Misses are reported frame by frame from CheckFrame, so the final result adds no further
    /// check.
    /// </summary>
    ExerciseResult IFrameRule.GetFinalResult()
    {
        return ExerciseResult.Success;
    }

    public sealed partial class ArmsCrossedState
    {
        public bool IsDone;
        public ScanStatus Reason;
        public double Progress;
        public Vector32 MinBounds;
        public Vector32 MaxBounds;

        public ArmsCrossedState()
        {
        }

        /// <summary>
        /// Copies every field; the two bounds are copied by assignment, as value copies if Vector32
        /// is a struct.
        /// </summary>
        public ArmsCrossedState(ArmsCrossedState other)
        {
            IsDone = other.IsDone;
            Reason = other.Reason;
            Progress = other.Progress;
            MinBounds = other.MinBounds;
            MaxBounds = other.MaxBounds;
        }
    }
}
