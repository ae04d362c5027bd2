using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using Gallabex.PostureAssessment.TrackingPoints;
using Xunit;
using Record = Gallabex.CapturedData.Record;

/// <summary>
/// A synthetic Kinect 2 capture: 30 frames per second, the subject 2.5 m in front of the sensor and
/// facing it, on a level floor 1 m below the sensor. Camera space as the sensor gives it: the
/// subject's left is -X, up is +Y, the subject faces -Z. Joints go into the secondary (recorded)
/// store, as a scan file holds them.
/// </summary>
internal sealed class SyntheticCapture
{
	public const double FloorY = -1.0;
	public const double Depth = 2.5;
	public const double HipHeight = 0.92;
	public const double HeadHeight = HipHeight + 0.73;

	public readonly ReportState Part;
	public readonly Record Record;

	public SyntheticCapture(PlaneEquation initialFloor)
	{
		Part = new ReportState(BodyModelDefinitions.Kinect2Descriptor);
		Part.SetModel(SensorModel.Kinect2);
		Part.SetFormat(new PixelRayCache(new Size3(64, 48), new Orientation(0, 0, 0), null));
		Part.SetFilter(initialFloor);
		Record = new Record(new PersonProfile(), Part);
	}

	public static PlaneEquation Floor => new PlaneEquation(new[] { 0.0, 1.0, 0.0, -FloorY });

	/// <summary>
	/// One frame of the body. squat runs from 0 (standing) to 1 (deep squat), lean shears the upper
	/// body sideways (tangent of the lean, positive to +X) and lift raises the foot of one leg
	/// forward (-1 the left leg, +1 the right leg). armsCrossed puts both hands on the chest.
	/// </summary>
	public static Vector32[] Pose(double squat = 0, double lean = 0, int lift = 0, bool armsCrossed = false)
	{
		double hipY = FloorY + HipHeight - 0.30 * squat;
		double hipZ = Depth + 0.15 * squat;
		var joints = new Vector32[25];

		Vector32 Upper(double x, double height, double z = 0) => new Vector32(x + lean * height, hipY + height, hipZ + z);

		joints[0] = Upper(0, 0.03);
		joints[1] = Upper(0, 0.28);
		joints[2] = Upper(0, 0.58);
		joints[3] = Upper(0, 0.73);
		joints[20] = Upper(0, 0.50);
		for (int side = -1; side <= 1; side += 2)
		{
			int arm = side < 0 ? 4 : 8;
			joints[arm] = Upper(0.18 * side, 0.50);
			joints[arm + 1] = Upper(0.22 * side, 0.23);
			joints[arm + 2] = armsCrossed ? Upper(-0.10 * side, 0.35, -0.20) : Upper(0.24 * side, -0.02);
			joints[arm + 3] = armsCrossed ? Upper(-0.14 * side, 0.37, -0.20) : Upper(0.24 * side, -0.10);
			joints[side < 0 ? 21 : 23] = Upper(0.24 * side, -0.18);
			joints[side < 0 ? 22 : 24] = Upper(0.22 * side, -0.12);

			int hip = side < 0 ? 12 : 16;
			double x = 0.10 * side;
			joints[hip] = new Vector32(x, hipY, hipZ);
			if (lift == side)
			{
				joints[hip + 1] = new Vector32(x, FloorY + 0.70, Depth - 0.30);
				joints[hip + 2] = new Vector32(x, FloorY + 0.40, Depth - 0.30);
				joints[hip + 3] = new Vector32(x, FloorY + 0.34, Depth - 0.40);
			}
			else
			{
				joints[hip + 1] = new Vector32(x, FloorY + 0.50 - 0.05 * squat, Depth - 0.20 * squat);
				joints[hip + 2] = new Vector32(x, FloorY + 0.08, Depth);
				joints[hip + 3] = new Vector32(x, FloorY + 0.02, Depth - 0.10);
			}
		}
		return joints;
	}

	/// <summary>
	/// 0 until from, ramps to 1 over ramp seconds, holds until to, ramps back.
	/// </summary>
	public static double Hold(double t, double from, double to, double ramp = 0.5)
	{
		if (t < from || t > to + ramp)
			return 0;
		if (t < from + ramp)
			return (t - from) / ramp;
		return t > to ? 1 - (t - to) / ramp : 1;
	}

	public TrackingSession Frame(Vector32[] joints, double seconds)
	{
		var session = new TrackingSession(Part);
		session.SetElapsed(TimeSpan.FromSeconds(seconds));
		session.SetFirstLayer(Floor);
		StateSnapshot snapshot = session.GetSecondaryStore();
		for (int j = 0; j < joints.Length; j++)
		{
			snapshot.GetBlocks()[j] = joints[j];
			snapshot.GetTrackStates()[j] = TrackingState.Tracked;
		}
		return session;
	}

	/// <summary>
	/// Adds an exercise whose frame i shows pose(i / 30 s).
	/// </summary>
	public ExerciseRecord Add(ExerciseId id, int frames, Func<double, Vector32[]> pose)
	{
		var exercise = new ExerciseRecord(Part);
		exercise.SetExerciseId(id);
		for (int i = 0; i < frames; i++)
			exercise.AddSet(Frame(pose(i / 30.0), i / 30.0));
		Record.AddExercise(exercise);
		return exercise;
	}

	/// <summary>
	/// Standing, a side bend to +X then -X, a squat on both legs and on each leg, and a balance on
	/// each leg.
	/// </summary>
	public static SyntheticCapture Full()
	{
		var capture = new SyntheticCapture(Floor);
		capture.Add(ExerciseId.StandStillFaceView, 90, t => Pose());
		capture.Add(ExerciseId.SideBend, 210, t => Pose(lean: 0.35 * (Hold(t, 1, 2.5) - Hold(t, 4, 5.5))));
		capture.Add(ExerciseId.Squat, 150, t => Pose(squat: Hold(t, 1, 3, 1)));
		capture.Add(ExerciseId.SquatLeft, 150, t => Pose(squat: 0.6 * Hold(t, 1, 3, 1), lift: 1));
		capture.Add(ExerciseId.SquatRight, 150, t => Pose(squat: 0.6 * Hold(t, 1, 3, 1), lift: -1));
		capture.Add(ExerciseId.BalanceLeftLeg, 150, t => Pose(lift: Hold(t, 1, 4, 0.2) > 0.5 ? 1 : 0));
		capture.Add(ExerciseId.BalanceRightLeg, 150, t => Pose(lift: Hold(t, 1, 4, 0.2) > 0.5 ? -1 : 0));
		return capture;
	}
}

public class AnalysisTests
{
	private static bool Covers(FrameRange range, int first, int last) => range.StartFrame <= first && range.EndFrame > last;

	[Fact]
	public void ACaptureIsPreparedAndItsExercisesClassified()
	{
		var capture = SyntheticCapture.Full();
		// The left knee of one standing frame is not tracked.
		StateSnapshot gapFrame = capture.Record.Exercises[0].GetSets()[45].GetSecondaryStore();
		gapFrame.GetTrackStates()[13] = TrackingState.NotTracked;
		gapFrame.GetBlocks()[13] = new Vector32(0, 0, 0);

		var processor = new CaptureProcessor(capture.Record);
		processor.EnsureExercisesAssigned();

		ExerciseRanges ranges = processor.GetResults();
		Assert.True(Covers(ranges.Squat, 60, 90), ranges.Squat.ToString());
		Assert.True(Covers(ranges.SquatLeft, 60, 90), ranges.SquatLeft.ToString());
		Assert.True(Covers(ranges.SquatRight, 60, 90), ranges.SquatRight.ToString());
		// The lean to +X comes first; a lean to +X is the minimum of the side bend angle.
		Assert.True(Covers(ranges.SideBendLeft, 45, 75) && ranges.SideBendLeft.EndFrame < 120, ranges.SideBendLeft.ToString());
		Assert.True(Covers(ranges.SideBendRight, 135, 165) && ranges.SideBendRight.StartFrame > 90, ranges.SideBendRight.ToString());
		Assert.True(Covers(ranges.BalanceLeftLeg, 40, 110), ranges.BalanceLeftLeg.ToString());
		Assert.True(Covers(ranges.BalanceRightLeg, 40, 110), ranges.BalanceRightLeg.ToString());
		// Preparing filled the working stores and replaced the arms of the squat variants.
		StateSnapshot squatFrame = capture.Record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.Squat).GetSets()[0].GetPrimaryStore();
		Assert.Equal(TrackingState.Inferred, squatFrame.GetTrackStates()[7]);
		// The untracked knee is filled in from the frames beside it.
		IReadOnlyList<TrackingSession> standing = capture.Record.Exercises[0].GetSets();
		Assert.Equal(TrackingState.Inferred, standing[45].GetPrimaryStore().GetTrackStates()[13]);
		Assert.Equal(standing[44].GetPrimaryStore().GetBlocks()[13], standing[45].GetPrimaryStore().GetBlocks()[13]);

		// Joint states stored from set 15 of the side bend on narrow its window, and the side bends
		// found in it keep the exercise's own frame numbers.
		var stored = SyntheticCapture.Full();
		ExerciseRecord sideBend = stored.Record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.SideBend);
		stored.Record.SetJointStates(sideBend.GetSets().Skip(15).ToDictionary(set => set, set => new Dictionary<TrackingPointType, TrackedValue>()));
		var narrowed = new CaptureProcessor(stored.Record);
		narrowed.EnsureExercisesAssigned();
		Assert.Equal(ranges.SideBendLeft, narrowed.GetResults().SideBendLeft);
		Assert.Equal(ranges.SideBendRight, narrowed.GetResults().SideBendRight);
	}

	[Theory]
	[InlineData(ExerciseId.Squat)]
	[InlineData(ExerciseId.SideBend)]
	public void ACaptureThatDoesNotClassifyIsRejected(ExerciseId standingOnly)
	{
		var capture = new SyntheticCapture(SyntheticCapture.Floor);
		capture.Add(ExerciseId.StandStillFaceView, 60, t => SyntheticCapture.Pose());
		capture.Add(ExerciseId.Squat, 150, t => SyntheticCapture.Pose(squat: standingOnly == ExerciseId.Squat ? 0 : SyntheticCapture.Hold(t, 1, 3, 1)));
		// A side bend to one side only is no side bend.
		capture.Add(ExerciseId.SideBend, 210, t => SyntheticCapture.Pose(lean: 0.35 * (standingOnly == ExerciseId.SideBend ? SyntheticCapture.Hold(t, 1, 2.5) : SyntheticCapture.Hold(t, 1, 2.5) - SyntheticCapture.Hold(t, 4, 5.5))));

		var processor = new CaptureProcessor(capture.Record);

		Assert.Throws<ApplicationException>(() => processor.EnsureExercisesAssigned());
	}

	[Fact]
	public void TheAssessmentMeasuresComeFromTheFrames()
	{
		var capture = SyntheticCapture.Full();
		var processor = new CaptureProcessor(capture.Record);
		processor.EnsureExercisesAssigned();
		processor.RunPipeline(CancellationToken.None);

		var bundle = new AssessmentBundle(capture.Record, processor.GetContext(), processor.GetResults());
		bundle.ExecuteAll();

		// Heights above the floor the capture stands on, averaged over the standing frames.
		PostureAnalyzer2 standing = bundle.GetStandStill();
		Assert.Equal(SyntheticCapture.HeadHeight, standing.GetHeadTopValue().Value, 6);
		Assert.Equal(SyntheticCapture.HipHeight, standing.GetHipsMiddleValue().Value, 6);
		Assert.True(bundle.HasBalanceLeft() && bundle.HasBalanceRight() && bundle.HasSquatLeft() && bundle.HasSquatRight());
		Assert.Equal(new[] { processor.GetResults().SideBendLeft, processor.GetResults().SideBendRight }, bundle.GetOrderedResults(ExerciseId.SideBend));
		Assert.Null(bundle.GetBalanceLeftFailures());

		// The synthetic capture has no depth, so no shoulder surface point is tracked: a side bend
		// window shorter than ten frames then measures 0, as a longer one does.
		ExerciseRanges shortBend = processor.GetResults();
		shortBend.SideBendLeft = new FrameRange(shortBend.SideBendLeft.StartFrame, shortBend.SideBendLeft.StartFrame + 6, shortBend.SideBendLeft.FrameRate);
		var shortBundle = new AssessmentBundle(capture.Record, processor.GetContext(), shortBend);
		shortBundle.ExecuteAll();
		Assert.Equal(0, shortBundle.GetSideBend().GetLeftHipAngle().Value);
	}

	[Fact]
	public void TheFloorIsTheOneTheFeetStandOn()
	{
		// The floor the sensor first reported is level like the floor seen in every frame, but lies
		// 12 cm below the feet, while the floor of the frames is under them.
		var initial = new PlaneEquation(new[] { 0.0, 1.0, 0.0, -(SyntheticCapture.FloorY - 0.12) });
		var capture = new SyntheticCapture(initial);
		capture.Add(ExerciseId.StandStillFaceView, 60, t => SyntheticCapture.Pose());

		PlaneEquation floor = new CaptureProcessor(capture.Record).GetContext().GetFloorPlane();

		Assert.Equal(-SyntheticCapture.FloorY, floor.W, 9);
		// At the hips, the first reported floor lies 12 cm below the floor of the frames.
		Assert.True(floor.TryMeasureFromExercise(initial, capture.Record.Exercises[0], out double distance, out double angle));
		Assert.Equal(-0.12, distance, 9);
		Assert.Equal(0, angle, 9);
	}

	[Fact]
	public void AConfiguredMeasureReachesItsHandler()
	{
		var configs = new ExerciseTrackingBase[]
		{
			PostureConfig.Defaults, PostureConfig.HandTipLeft,
			PostureConfig.CreateBasePoint(TrackingPointType.HeadTopAnatomic),
			PostureConfig.CreateFlaggedPoint(TrackingPointType.CenterOfMass),
			PostureConfig.CreateOffsetPoint(TrackingPointType.CenterOfMass),
			PostureConfig.CreateJointPair(TrackingPointType.KneeLeftAnatomic, TrackingPointType.HipLeftAnatomic),
			PostureConfig.CreateInvertedPair(TrackingPointType.KneeLeftAnatomic, TrackingPointType.HipLeftAnatomic),
			PostureConfig.CreateForwardPair(TrackingPointType.KneeLeftAnatomic, TrackingPointType.HipLeftAnatomic),
			PostureConfig.CreateBackwardPair(TrackingPointType.KneeLeftAnatomic, TrackingPointType.HipLeftAnatomic),
			PostureConfig.CreateAngleDefinition(TrackingPointType.HipRightJoint, TrackingPointType.HipLeftJoint, TrackingPointType.ShankRightJoint, TrackingPointType.ShankLeftJoint),
			PostureConfig.CreateDirection(ExerciseId.Squat, true),
			PostureConfig.CreateFootSpec(ExerciseId.Squat),
		};
		Assert.All(configs, config => Assert.True(HandlerRegistry<double>.Handlers.ContainsKey(config.pointSource), config.GetType().Name));

		// The pelvis is tilted by 7.8 degrees: the left hip (joint 12), 0.2 m from the right one, is
		// the higher.
		double tilt = 7.8 * Math.PI / 180;
		var capture = new SyntheticCapture(SyntheticCapture.Floor);
		capture.Add(ExerciseId.StandStillFaceView, 30, t =>
		{
			Vector32[] joints = SyntheticCapture.Pose();
			joints[12].Y += 0.2 * Math.Tan(tilt);
			return joints;
		});
		var processor = new CaptureProcessor(capture.Record);
		// Seen from above, the hip line turns by nothing against the parallel ankle line; seen from
		// the front, it reads the tilt in radians. On a level floor the frames are only moved, so
		// the angle is exact to rounding.
		var change = new ExerciseSource<double>("change", configs[9]);
		var angle = new ExerciseSource<double>("angle", PostureConfig.CreateBackwardPair(TrackingPointType.HipRightJoint, TrackingPointType.HipLeftJoint));
		var cache = new ExerciseDataCache();
		cache.AddItems(new ExerciseBase[] { change, angle });
		cache.SetExerciseWindow(ExerciseId.StandStillFaceView, new FrameRange(0, 30, 30));
		cache.ApplyRecord(capture.Record, processor.GetContext());

		Assert.Equal(0, change.Value, 9);
		Assert.Equal(tilt, angle.Value, 9);
	}

	[Fact]
	public void TheSegmenterTrimsAnExerciseToItsMovement()
	{
		var capture = new SyntheticCapture(SyntheticCapture.Floor);
		ExerciseRecord squat = capture.Add(ExerciseId.Squat, 240, t => SyntheticCapture.Pose(squat: SyntheticCapture.Hold(t, 3, 4, 1)));
		foreach (TrackingSession session in squat.GetSets())
			RecordInterpolator.SyncPose(session);
		var placement = Placement.Identity;

		ExerciseSegmenter.ProcessRecord(capture.Record, ref placement);

		ExerciseRecord part = capture.Record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.Squat);
		int first = squat.GetSets().ToList().IndexOf(part.GetSets()[0]);
		Assert.True(first > 10 && first < 90, first.ToString());
		Assert.True(first + part.GetSetCount() > 150 && first + part.GetSetCount() < 230, part.GetSetCount().ToString());
	}

	private static TrackingSession LiveFrame(SyntheticCapture capture, Vector32[] joints)
	{
		TrackingSession session = capture.Frame(joints, 0);
		RecordInterpolator.SyncPose(session);
		return session;
	}

	[Fact]
	public void AShallowSquatIsNotDeepEnough()
	{
		var capture = new SyntheticCapture(SyntheticCapture.Floor);
		IFrameRule check = new SquatTracker(SquatSide.Both);
		check.Begin(Placement.Identity);

		// A front view standing start is accepted without a failure.
		for (int i = 0; i < 12; i++)
			Assert.True(check.CheckFrame(LiveFrame(capture, SyntheticCapture.Pose())).IsSuccess(), i.ToString());
		for (int i = 0; i <= 40; i++)
			check.CheckFrame(LiveFrame(capture, SyntheticCapture.Pose(squat: 0.3 * Math.Min(1, i / 20.0))));

		Assert.Equal(ExerciseFailureReason.SquatNotDeepEnough, check.GetFinalResult().GetFailureReason());
	}

	/// <summary>
	/// A live frame whose legs the sensor sees upright: the left leg's image line at x 37, the right
	/// leg's at x 23, hips at y 10, knees 25, ankles 40 and feet 42. depth gives the depth tile's
	/// column values in mm from x 20 to 40, over rows 5 to 45 (0 where nothing is seen).
	/// </summary>
	private static TrackingSession LegFrame(SyntheticCapture capture, int lift, Func<int, ushort> depth)
	{
		TrackingSession session = LiveFrame(capture, SyntheticCapture.Pose(lift: lift));
		Point2D[] image = session.GetPrimaryStore().GetElements();
		for (int joint = 12; joint < 20; joint++)
			image[joint] = new Point2D(joint < 16 ? 37 : 23, new[] { 10, 25, 40, 42 }[joint % 4]);
		var values = new ushort[64 * 48];
		var labels = new byte[64 * 48];
		for (int y = 5; y <= 45; y++)
		{
			for (int x = 20; x <= 40; x++)
			{
				values[y * 64 + x] = depth(x);
				labels[y * 64 + x] = 1;
			}
		}
		session.GetMetricsTracker().Rebuild(values, labels, 1, false);
		return session;
	}

	[Fact]
	public void ALegThatCoversTheOtherFailsFromTheThirdFrame()
	{
		var capture = new SyntheticCapture(SyntheticCapture.Floor);
		List<ExerciseResult> Run(int lift, Func<int, ushort> depth)
		{
			IFrameRule check = new LegPositionValidator(LegPositionValidator.LegViewMode.LeftOrRight);
			check.Begin(Placement.Identity);
			return Enumerable.Range(0, 4).Select(i => check.CheckFrame(LegFrame(capture, lift, depth))).ToList();
		}
		// The nearer leg, at 2.3 m, covers the image past the other leg's line, and the farther leg
		// shows beyond it at 2.4 m.
		Func<int, ushort> rightCovers = x => (ushort)(x < 35 ? 2300 : 2400);
		Func<int, ushort> leftCovers = x => (ushort)(x > 25 ? 2300 : 2400);

		// The right foot forward is the classifier's Left.
		List<ExerciseResult> results = Run(1, rightCovers);
		Assert.All(results.Take(2), r => Assert.True(r.IsSuccess()));
		Assert.All(results.Skip(2), r => Assert.Equal(ExerciseFailureReason.RightLegHidesLeftLeg, r.GetFailureReason()));
		Assert.Equal(ExerciseFailureReason.LeftLegHidesRightLeg, Run(-1, leftCovers)[2].GetFailureReason());
		// A gap between the legs passes, and so do feet side by side (Both), which are not checked.
		Assert.All(Run(1, x => (ushort)(x < 30 ? 2300 : x < 32 ? 0 : 2400)), r => Assert.True(r.IsSuccess()));
		Assert.All(Run(0, rightCovers), r => Assert.True(r.IsSuccess()));
	}

	[Fact]
	public void ArmsThatAreNotCrossedFailAfterFifteenFrames()
	{
		var capture = new SyntheticCapture(SyntheticCapture.Floor);
		IFrameRule check = new ArmsCrossedExercise(false);
		check.Begin(Placement.Identity);

		Assert.True(check.CheckFrame(LiveFrame(capture, SyntheticCapture.Pose(armsCrossed: true))).IsSuccess());
		var results = Enumerable.Range(0, 15).Select(i => check.CheckFrame(LiveFrame(capture, SyntheticCapture.Pose()))).ToList();

		Assert.All(results.Take(14), r => Assert.True(r.IsSuccess()));
		Assert.Equal(ExerciseFailureReason.ArmsNotCrossed, results[14].GetFailureReason());
	}
}
