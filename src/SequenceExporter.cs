/*
 * Writes an exercise recording to a JSON file as a minimal list of frames. Each frame's timestamp
 * is made relative to the first set's elapsed time and rounded to whole milliseconds. Its floor
 * plane and joint data are converted to export types through the base class's ConvertAll and
 * conversion helpers.
 */
using System;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;

internal sealed class SequenceExporter : JsonExportBase
{
    public SequenceExporter(Record record) : base(record)
    {
    }

    public void Export(ExerciseRecord exercise, string filePath)
    {
        FrameHolder minimalExercise = ToDeterministicMinimalExercises(exercise);
        WriteJson(minimalExercise, filePath);
    }

    private static FrameHolder ToDeterministicMinimalExercises(ExerciseRecord frames)
    {
        var sampleRecording = frames.GetSets().FirstOrDefault();
        // With no sets, the offset is zero and the frame list comes out empty.
        var firstTimestamp = sampleRecording == null
            ? TimeSpan.Zero
            : sampleRecording.GetElapsed();

        FrameHolder dE = new FrameHolder();
        dE.Frames = ConvertAll<TrackingSession, BodyTracker>(frames.GetSets(),
            z => ToDeterministicMinimalExercises(z, firstTimestamp));
        return dE;
    }

    private static BodyTracker ToDeterministicMinimalExercises(TrackingSession frame, TimeSpan firstTimestamp)
    {
        var timestamp = frame.GetElapsed() - firstTimestamp;
        BodyTracker dE = new BodyTracker();
        // Example: elapsed 1.2345 s minus a first timestamp of 1.0 s is 234.5 ms. Math.Round's
        // default midpoint rounding to even gives 234.
        dE.TimeStampMs = (int)Math.Round(timestamp.TotalMilliseconds);
        // The exported tracked flag is taken from HasPendingUpdates on the session.
        dE.IsTracked = frame.HasPendingUpdates();
        dE.RefinedInstantFloorPlane = ToQuad(frame.GetSecondLayer());
        dE.BodyState = Map(frame.GetPrimaryStore());
        return dE;
    }

    private static JointFrame Map(StateSnapshot state)
    {
        JointFrame jointFrame = new JointFrame();
        jointFrame.JointStatuses = state.GetTrackStates();
        jointFrame.JointDepthMapPositions = ConvertAll<Point2D, Point2d>(state.GetElements(), ToPoint2D);
        // Joint statuses, depth-map positions, global positions and rotations are converted
        // separately.
        jointFrame.JointGlobalPositions = ConvertAll<Vector32, JointPosition>(state.GetBlocks(), ToPoint3D);
        jointFrame.JointGlobalRotations = ConvertAll<Vector42, Vector4d>(state.GetParameters(), ToVector4);
        return jointFrame;
    }
}
