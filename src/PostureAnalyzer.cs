/*
 * Estimates, for every frame of the side-bend exercise, a left and a right shoulder point on the
 * depth surface and stores them per tracking session under the calibrated shoulder-surface keys.
 * AssessExercise first measures forearm lengths, hand-to-shoulder path lengths and shoulder width
 * over the stand-still face-view frames. For each side-bend frame it then works outward from each
 * hand tip along the edge of the valid tile region: a crossing at forearm length gives an arm
 * point, a crossing at the remaining reach gives a shoulder point, and up to two passes refine
 * both shoulders against each other. The per-frame results are smoothed, interior gaps are
 * interpolated and the values are written out. CalibrateSurfaces is a separate path that copies
 * the evaluator's own shoulder-surface points into the same keys without this geometry.
 */
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment.TrackingPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// Calculates the shoulder-surface trajectories through the side bend.
/// </summary>
internal static class PostureAnalyzer
{
	private enum HandSide
	{
		Left,
		Right
	}

	/// <summary>
	/// Runs the full pipeline for one record. Output entries for the side-bend sessions are added
	/// or overwritten, and any other entries are left alone.
	/// </summary>
	public static void AssessExercise(TrackingPointEvaluator evaluator, Record record, ExerciseRanges ranges, bool unfiltered, Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> output, CancellationToken cancellationToken)
	{
		// Single throws unless exactly one exercise has this id, so a record without a face-view
		// or side-bend exercise stops here with an exception.
		ExerciseRecord faceViewExercise = record.Exercises.Single(px => px.GetExerciseId() == ExerciseId.StandStillFaceView);
		FrameRange faceViewRange = ranges.StandStillFaceView;
		ExerciseRecord sideBendExercise = record.Exercises.Single(px => px.GetExerciseId() == ExerciseId.SideBend);
		// The side-bend range covers every set from 0 to the set count. Only the frame rate is
		// taken from the SideBendLeft range.
		FrameRange sideBendRange = new FrameRange(0, sideBendExercise.GetSetCount(), ranges.SideBendLeft.FrameRate);

		double leftHandToElbow;
		double rightHandToElbow;
		double leftHandToShoulder;
		double rightHandToShoulder;
		double shoulderWidth;
		// If the face view yields no usable arm lengths or shoulder width, nothing is written to
		// the output for this record.
		if (!ComputeArmLengths(evaluator, faceViewExercise, faceViewRange, out leftHandToElbow, out rightHandToElbow, out leftHandToShoulder, out rightHandToShoulder, out shoulderWidth))
		{
			return;
		}

		// Both arrays are indexed by frame minus StartFrame, so slot 0 is the first side-bend set.
		TrackedValue[] leftSurface = new TrackedValue[sideBendRange.EndFrame - sideBendRange.StartFrame];
		TrackedValue[] rightSurface = new TrackedValue[sideBendRange.EndFrame - sideBendRange.StartFrame];

		for (int time = sideBendRange.StartFrame; time < sideBendRange.EndFrame; ++time)
		{
			// Each slot is reset to NotTracked first because LocateShoulderSurfaces returns early
			// on many failures and leaves the slot untouched.
			leftSurface[time - sideBendRange.StartFrame] = new TrackedValue(TrackingState.NotTracked, Vector32.Zero);
			rightSurface[time - sideBendRange.StartFrame] = new TrackedValue(TrackingState.NotTracked, Vector32.Zero);
			LocateShoulderSurfaces(sideBendExercise.GetSets()[time], evaluator, leftHandToElbow, rightHandToElbow, leftHandToShoulder, rightHandToShoulder, shoulderWidth, unfiltered,
				ref leftSurface[time - sideBendRange.StartFrame], ref rightSurface[time - sideBendRange.StartFrame], 0);
			// Checked once per frame, so a cancelled run throws OperationCanceledException before
			// any output is written.
			cancellationToken.ThrowIfCancellationRequested();
		}

		// Smoothing runs before gap filling, so interpolation bridges only the gaps that remain
		// NotTracked after smoothing.
		Smooth(leftSurface);
		Smooth(rightSurface);
		FillGaps(leftSurface);
		FillGaps(rightSurface);
		WriteSurfaces(output, sideBendExercise, sideBendRange, leftSurface, rightSurface);
	}

	/// <summary>
	/// Smooths the trajectory in place through the kernel smoother, with the same fixed settings
	/// for both sides.
	/// </summary>
	private static void Smooth(TrackedValue[] values)
	{
		KernelSmoother.SmoothWithRobustFit(values, 4, 1d, 0.01, 2, 6, 0.25);
	}

	/// <summary>
	/// Linearly fills every run of NotTracked entries lying between two non-NotTracked entries.
	/// Leading and trailing runs stay NotTracked, and an all-NotTracked array is left unchanged.
	/// </summary>
	private static void FillGaps(TrackedValue[] values)
	{
		int lastTracked = -1;
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i].Tracking != TrackingState.NotTracked)
			{
				lastTracked = i;
				break;
			}
		}

		// No entry has any tracking, so there is nothing to interpolate from.
		if (lastTracked == -1)
		{
			return;
		}

		// lastTracked always holds the most recent non-NotTracked index, so each gap is filled
		// between its two nearest valid neighbours.
		for (int i = lastTracked + 1; i < values.Length; i++)
		{
			if (values[i].Tracking != TrackingState.NotTracked)
			{
				if (i > lastTracked + 1)
				{
					Interpolate(values, lastTracked, i);
				}
				lastTracked = i;
			}
		}
	}

	/// <summary>
	/// Overwrites the entries strictly between from and to with points on the straight line between
	/// their values, marked Inferred. For example, with from 2 and to 5 the span is 3: index 3 gets
	/// weight 1/3 and index 4 gets weight 2/3 of the end value.
	/// </summary>
	private static void Interpolate(TrackedValue[] values, int from, int to)
	{
		Vector32 start = values[from].Value;
		Vector32 end = values[to].Value;
		int span = to - from;
		for (int i = 1; i < span; i++)
		{
			double weight = (double)i / (double)span;
			Vector32 point = start * (1d - weight) + end * weight;
			values[from + i] = new TrackedValue(TrackingState.Inferred, point);
		}
	}

	/// <summary>
	/// Copies the per-frame arrays into the output, keeping the same frame-minus-StartFrame
	/// indexing used when they were built.
	/// </summary>
	private static void WriteSurfaces(Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> output, ExerciseRecord exercise, FrameRange range, TrackedValue[] leftSurface, TrackedValue[] rightSurface)
	{
		for (int time = range.StartFrame; time < range.EndFrame; time++)
		{
			TrackingSession session = exercise.GetSets()[time];
			Dictionary<TrackingPointType, TrackedValue> samples;
			// A session dictionary is created only when missing, so points that other steps stored
			// for the same session survive.
			if (!output.TryGetValue(session, out samples))
			{
				samples = new Dictionary<TrackingPointType, TrackedValue>();
				output[session] = samples;
			}

			samples[TrackingPointType.ShoulderLeftSurfaceCalibrated] = leftSurface[time - range.StartFrame];
			samples[TrackingPointType.ShoulderRightSurfaceCalibrated] = rightSurface[time - range.StartFrame];
		}
	}

	/// <summary>
	/// Fills the calibrated keys for every side-bend set straight from the evaluator's surface
	/// points, with no arm-length geometry, smoothing or gap filling. It writes the same keys as
	/// WriteSurfaces, so whichever of the two runs later wins.
	/// </summary>
	public static void CalibrateSurfaces(TrackingPointEvaluator evaluator, Record record, ExerciseRanges ranges, Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> output, CancellationToken cancellationToken)
	{
		ExerciseRecord sideBendExercise = record.Exercises.Single(px => px.GetExerciseId() == ExerciseId.SideBend);
		FrameRange range = new FrameRange(0, sideBendExercise.GetSetCount(), ranges.SideBendLeft.FrameRate);

		for (int time = range.StartFrame; time < range.EndFrame; time++)
		{
			cancellationToken.ThrowIfCancellationRequested();

			TrackingSession session = sideBendExercise.GetSets()[time];
			Dictionary<TrackingPointType, TrackedValue> samples;
			if (!output.TryGetValue(session, out samples))
			{
				samples = new Dictionary<TrackingPointType, TrackedValue>();
				output[session] = samples;
			}

			samples[TrackingPointType.ShoulderLeftSurfaceCalibrated] = evaluator.Evaluate(TrackingPointType.ShoulderLeftSurface, session, true);
			samples[TrackingPointType.ShoulderRightSurfaceCalibrated] = evaluator.Evaluate(TrackingPointType.ShoulderRightSurface, session, true);
		}
	}

	/// <summary>
	/// Collects per-frame arm measurements over the given range and reduces them to one value each.
	/// Tracked samples are preferred over inferred ones, each per-side list is averaged with
	/// TrimmedMean, and shoulder width is a plain mean. Returns false when either side has no
	/// sample at all or no frame gave a width.
	/// </summary>
	private static bool ComputeArmLengths(TrackingPointEvaluator evaluator, ExerciseRecord exercise, FrameRange range, out double leftHandToElbow, out double rightHandToElbow, out double leftHandToShoulder, out double rightHandToShoulder, out double shoulderWidth)
	{
		List<double> leftElbowTracked = new List<double>();
		List<double> leftElbowInferred = new List<double>();
		List<double> rightElbowTracked = new List<double>();
		List<double> rightElbowInferred = new List<double>();
		List<double> leftShoulderTracked = new List<double>();
		List<double> leftShoulderInferred = new List<double>();
		List<double> rightShoulderTracked = new List<double>();
		List<double> rightShoulderInferred = new List<double>();

		shoulderWidth = 0d;
		double widthSum = 0d;
		int widthCount = 0;

		for (int i = range.StartFrame; i < range.EndFrame; i++)
		{
			TrackingSession session = exercise.GetSets()[i];
			TrackingState leftState;
			TrackingState rightState;
			double leftElbow;
			double rightElbow;
			double leftShoulder;
			double rightShoulder;
			double width;
			// A side's elbow and shoulder lengths are added to a list together, so the elbow and
			// shoulder lists for one side and state always have equal counts.
			MeasureArms(evaluator, session, out leftState, out rightState, out leftElbow, out rightElbow, out leftShoulder, out rightShoulder, out width);

			if (leftState == TrackingState.Inferred)
			{
				leftElbowInferred.Add(leftElbow);
				leftShoulderInferred.Add(leftShoulder);
			}
			else if (leftState == TrackingState.Tracked)
			{
				leftElbowTracked.Add(leftElbow);
				leftShoulderTracked.Add(leftShoulder);
			}

			if (rightState == TrackingState.Inferred)
			{
				rightElbowInferred.Add(rightElbow);
				rightShoulderInferred.Add(rightShoulder);
			}
			else if (rightState == TrackingState.Tracked)
			{
				rightElbowTracked.Add(rightElbow);
				rightShoulderTracked.Add(rightShoulder);
			}

			// MeasureArms reports a width of 0 when either shoulder is missing, so only frames
			// with both shoulders count toward the mean.
			if (width > 0d)
			{
				widthSum += width;
				widthCount++;
			}
		}

		// Inferred samples are used only when the side has no tracked sample at all. They are
		// never mixed with tracked ones.
		if (leftShoulderTracked.Count > 0)
		{
			leftHandToElbow = TrimmedMean(leftElbowTracked);
			leftHandToShoulder = TrimmedMean(leftShoulderTracked);
		}
		else if (leftShoulderInferred.Count > 0)
		{
			leftHandToElbow = TrimmedMean(leftElbowInferred);
			leftHandToShoulder = TrimmedMean(leftShoulderInferred);
		}
		else
		{
			leftHandToElbow = 0d;
			rightHandToElbow = 0d;
			leftHandToShoulder = 0d;
			rightHandToShoulder = 0d;
			return false;
		}

		if (rightShoulderTracked.Count > 0)
		{
			rightHandToElbow = TrimmedMean(rightElbowTracked);
			rightHandToShoulder = TrimmedMean(rightShoulderTracked);
		}
		else if (rightShoulderInferred.Count > 0)
		{
			rightHandToElbow = TrimmedMean(rightElbowInferred);
			rightHandToShoulder = TrimmedMean(rightShoulderInferred);
		}
		else
		{
			leftHandToElbow = 0d;
			rightHandToElbow = 0d;
			leftHandToShoulder = 0d;
			rightHandToShoulder = 0d;
			return false;
		}

		// Reached with both sides' lengths set, yet the method still fails when no frame produced
		// a shoulder width.
		if (widthCount == 0)
		{
			return false;
		}

		shoulderWidth = widthSum / widthCount;
		return true;
	}

	/// <summary>
	/// Averages the values after dropping the lowest and highest tenth, rounded down. For 25 values
	/// trim is 2, so after sorting the mean is taken over the middle 21. Fewer than 10 values are
	/// averaged unsorted and untrimmed, and an empty list gives 0.
	/// </summary>
	private static double TrimmedMean(List<double> values)
	{
		double[] sorted = values.ToArray();
		int trim = sorted.Length / 10;
		IEnumerable<double> kept;
		if (trim > 0)
		{
			Array.Sort(sorted);
			kept = sorted.Skip(trim).Take(sorted.Length - 2 * trim);
		}
		else
		{
			kept = sorted;
		}

		// Guards Average, which throws on an empty sequence.
		if (!kept.Any())
		{
			return 0d;
		}

		return kept.Average();
	}

	/// <summary>
	/// Measures both arms for one session and the distance between the two anatomic shoulders. The
	/// shoulder points come back from MeasureArm even when that arm's measurement fails, so the
	/// width can still be measured.
	/// </summary>
	private static bool MeasureArms(TrackingPointEvaluator evaluator, TrackingSession session, out TrackingState leftState, out TrackingState rightState, out double leftHandToElbow, out double rightHandToElbow, out double leftHandToShoulder, out double rightHandToShoulder, out double shoulderWidth)
	{
		TrackedValue leftShoulder;
		MeasureArm(evaluator, session, HandSide.Left, out leftState, out leftHandToElbow, out leftHandToShoulder, out leftShoulder);
		TrackedValue rightShoulder;
		MeasureArm(evaluator, session, HandSide.Right, out rightState, out rightHandToElbow, out rightHandToShoulder, out rightShoulder);

		if (leftShoulder.Tracking != TrackingState.NotTracked && rightShoulder.Tracking != TrackingState.NotTracked)
		{
			shoulderWidth = Vector32.Distance(leftShoulder.Value, rightShoulder.Value);
		}
		else
		{
			shoulderWidth = 0d;
		}

		return true;
	}

	/// <summary>
	/// Measures one arm's hand-tip-to-elbow distance and the bent path hand to elbow to shoulder.
	/// State stays NotTracked unless the hand tip, the anatomic shoulder and the elbow entry are
	/// all tracked or inferred. It becomes Inferred if any of them was inferred.
	/// </summary>
	private static void MeasureArm(TrackingPointEvaluator evaluator, TrackingSession session, HandSide side, out TrackingState state, out double handToElbow, out double handToShoulder, out TrackedValue shoulder)
	{
		state = TrackingState.NotTracked;
		handToElbow = 0d;
		handToShoulder = 0d;

		bool inferred = false;
		TrackedValue handTip = EvaluateHandTip(evaluator, session, side, ref inferred);
		TrackedValue shoulderPoint = evaluator.Evaluate(side == HandSide.Left ? TrackingPointType.ShoulderLeftAnatomic : TrackingPointType.ShoulderRightAnatomic, session, true);
		// Assigned before the checks below so the caller always receives the shoulder, even when
		// the arm is rejected.
		shoulder = shoulderPoint;

		if (!Accept(handTip.Tracking, ref inferred) || !Accept(shoulderPoint.Tracking, ref inferred))
		{
			return;
		}

		// Fixed indices into the primary store's track states and blocks that this method reads as
		// the elbow for each side.
		int elbowIndex = side == HandSide.Left ? 5 : 9;
		if (!Accept(session.GetPrimaryStore().GetTrackStates()[elbowIndex], ref inferred))
		{
			return;
		}

		Vector32 elbow = session.GetPrimaryStore().GetBlocks()[elbowIndex];
		handToElbow = Vector32.Distance(handTip.Value, elbow);
		// The sum of two segments, not the straight hand-to-shoulder line. For example, 0.30 hand
		// to elbow plus 0.28 elbow to shoulder gives 0.58.
		handToShoulder = Vector32.Distance(handTip.Value, elbow) + Vector32.Distance(elbow, shoulderPoint.Value);
		state = inferred ? TrackingState.Inferred : TrackingState.Tracked;
	}

	/// <summary>
	/// Finds one frame's left and right shoulder surface points and writes them through the ref
	/// parameters only on success. It needs the two anatomic shoulders, the hip middle and the
	/// shoulder middle, and it stops early if any is missing or the body axes are too short. Each
	/// later stage needs the previous one: hand tip, then arm point, then remaining reach, then
	/// shoulder point, then refinement.
	/// </summary>
	private static void LocateShoulderSurfaces(TrackingSession session, TrackingPointEvaluator evaluator, double leftHandToElbow, double rightHandToElbow, double leftHandToShoulder, double rightHandToShoulder, double shoulderWidth, bool unfiltered, ref TrackedValue leftSurface, ref TrackedValue rightSurface, int traceIndex)
	{
		TileView view = session.GetMetricsTracker();
		FixedValue[] tiles = view.GetTiles();
		// The unfiltered flag chooses between the raw tiles and the exporter's filtered tiles. The
		// grid size and offsets below come from the view either way.
		if (!unfiltered)
		{
			tiles = PostureExporter.FilterTiles(view);
		}

		bool leftInferred = false;
		bool rightInferred = false;
		bool anatomicInferred = false;

		TrackedValue leftShoulder = evaluator.Evaluate(TrackingPointType.ShoulderLeftAnatomic, session, true);
		// anatomicInferred is shared by all four anatomic checks and stays set once any of them is
		// inferred. It is later OR-ed into both sides' result states.
		if (!Accept(leftShoulder.Tracking, ref anatomicInferred))
		{
			return;
		}

		TrackedValue rightShoulder = evaluator.Evaluate(TrackingPointType.ShoulderRightAnatomic, session, true);
		if (!Accept(rightShoulder.Tracking, ref anatomicInferred))
		{
			return;
		}

		TrackedValue hipsMiddle = evaluator.Evaluate(TrackingPointType.HipsMiddleAnatomic, session, true);
		if (!Accept(hipsMiddle.Tracking, ref anatomicInferred))
		{
			return;
		}

		// A shoulder separation below 0.1 is treated as unusable and the frame is skipped.
		Vector32 shoulderAxis = leftShoulder.Value - rightShoulder.Value;
		if (shoulderAxis.Length() < 0.1)
		{
			return;
		}

		TrackedValue shouldersMiddle = evaluator.Evaluate(TrackingPointType.ShouldersMiddleAnatomic, session, true);
		if (!Accept(shouldersMiddle.Tracking, ref anatomicInferred))
		{
			return;
		}

		// upperAxis runs from the hip middle to the left shoulder and lowerAxis from the hip
		// middle to the right shoulder. Their cross product gives the normal of the plane through
		// all three points.
		Vector32 upperAxis = leftShoulder.Value - hipsMiddle.Value;
		Vector32 lowerAxis = rightShoulder.Value - hipsMiddle.Value;
		if (upperAxis.Length() < 0.1 || lowerAxis.Length() < 0.1)
		{
			return;
		}

		Vector32 normal = Vector32.Normalize(Vector32.Cross(upperAxis, lowerAxis));

		int left = view.Left;
		int top = view.Top;
		Size3 size = view.GetCellGrid();
		PixelRayCache projector = view.GetSource();
		// Every per-cell array uses this grid padded by one cell on each side. Source cell (x, y)
		// maps to padded (x + 1, y + 1), and the padding cells stay false, which lets
		// FindCrossings probe all eight neighbours without bounds checks.
		Size3 grid = new Size3(size.GetWidth() + 2, size.Height + 2);

		bool hasLeft;
		Vector32 leftDepth;
		GetHandTip(HandSide.Left, session, evaluator, ref leftInferred, out hasLeft, out leftDepth, traceIndex);
		bool hasRight;
		Vector32 rightDepth;
		GetHandTip(HandSide.Right, session, evaluator, ref rightInferred, out hasRight, out rightDepth, traceIndex);

		bool[] leftValid = new bool[grid.Area()];
		double[] leftDistances = new double[grid.Area()];
		bool[] rightValid = new bool[grid.Area()];
		double[] rightDistances = new double[grid.Area()];

		// First pass: every border cell gets its 3D distance to each hand tip that was found.
		// Later passes read only cells marked valid here.
		ForEachBorderCell(tiles, size, (x, y, value) =>
		{
			int cellIndex = grid.ToIndex(x + 1, y + 1);
			Vector32 cellPoint = projector.GetRay(x + left, y + top, value);
			if (hasLeft)
			{
				double leftDistance = Vector32.Distance(leftDepth, cellPoint);
				leftValid[cellIndex] = true;
				leftDistances[cellIndex] = leftDistance;
			}
			if (hasRight)
			{
				double rightDistance = Vector32.Distance(rightDepth, cellPoint);
				rightValid[cellIndex] = true;
				rightDistances[cellIndex] = rightDistance;
			}
		});

		GridPoint leftPixel = new GridPoint(-1, -1);
		GridPoint rightPixel = new GridPoint(-1, -1);

		TrackedValue leftArmPoint = default(TrackedValue);
		if (hasLeft)
		{
			// The arm point is the edge crossing at forearm length from the hand tip. Its frame is
			// built from the shoulder middle and hip middle.
			FindArmPoint(ref leftArmPoint, ref leftPixel, tiles, left, top, size, projector, leftValid, leftDistances, leftHandToElbow, leftDepth, shouldersMiddle, hipsMiddle, leftInferred | anatomicInferred, traceIndex, 2690687072u, 4278239232u, 4278206464u);
		}

		TrackedValue rightArmPoint = default(TrackedValue);
		if (hasRight)
		{
			FindArmPoint(ref rightArmPoint, ref rightPixel, tiles, left, top, size, projector, rightValid, rightDistances, rightHandToElbow, rightDepth, shouldersMiddle, hipsMiddle, rightInferred | anatomicInferred, traceIndex, 2690687072u, 4278239232u, 4278206464u);
		}

		bool hasUpper;
		double upperRadius;
		Vector32 upperRef;
		// The remaining reach is the hand-to-shoulder path length minus the distance already
		// covered from the hand to the arm point. It fails when the hand tip or arm point is
		// missing.
		ComputeRemainingReach(HandSide.Left, session, evaluator, leftHandToShoulder, leftArmPoint, ref leftInferred, out hasUpper, out upperRadius, out upperRef, traceIndex);
		bool hasLower;
		double lowerRadius;
		Vector32 lowerRef;
		ComputeRemainingReach(HandSide.Right, session, evaluator, rightHandToShoulder, rightArmPoint, ref rightInferred, out hasLower, out lowerRadius, out lowerRef, traceIndex);

		bool[] upperValid = new bool[grid.Area()];
		double[] upperDistances = new double[grid.Area()];
		bool[] lowerValid = new bool[grid.Area()];
		double[] lowerDistances = new double[grid.Area()];

		// Second pass: a border cell is kept for a side only if its projection into the body
		// plane, taken from the hip middle, lies beyond a quarter of that side's axis length. For
		// example, an axis of length 0.5 needs a projection above 0.125, because the dot product
		// is compared with 0.25 times the squared length.
		ForEachBorderCell(tiles, size, (x, y, value) =>
		{
			int cellIndex = grid.ToIndex(x + 1, y + 1);
			Vector32 cellPoint = projector.GetRay(x + left, y + top, value);
			Vector32 relative = cellPoint - hipsMiddle.Value;
			Vector32 inPlane = relative - normal * Vector32.Dot(relative, normal);
			if (hasUpper && Vector32.Dot(inPlane, upperAxis) > 0.25 * upperAxis.LengthSquared())
			{
				double upperDistance = Vector32.Distance(upperRef, cellPoint);
				upperValid[cellIndex] = true;
				upperDistances[cellIndex] = upperDistance;
			}
			if (hasLower && Vector32.Dot(inPlane, lowerAxis) > 0.25 * lowerAxis.LengthSquared())
			{
				double lowerDistance = Vector32.Distance(lowerRef, cellPoint);
				lowerValid[cellIndex] = true;
				lowerDistances[cellIndex] = lowerDistance;
			}
		});

		Point2D leftShoulderPixel = Point2D.Invalid;
		Point2D rightShoulderPixel = Point2D.Invalid;

		if (hasUpper)
		{
			// Each shoulder point is the edge crossing at the remaining reach around the arm
			// point, chosen in a frame aimed at that side's anatomic shoulder.
			FindShoulderPoint(ref leftSurface, ref leftShoulderPixel, tiles, left, top, size, projector, upperValid, upperDistances, upperRadius, upperRef, leftShoulder, hipsMiddle, leftInferred | anatomicInferred, traceIndex, 2696970368u, 4294901760u, 8388800u);
		}

		if (hasLower)
		{
			FindShoulderPoint(ref rightSurface, ref rightShoulderPixel, tiles, left, top, size, projector, lowerValid, lowerDistances, lowerRadius, lowerRef, rightShoulder, hipsMiddle, rightInferred | anatomicInferred, traceIndex, 2692776128u, 4278190335u, 12583040u);
		}

		// Refinement needs both shoulders, because each one is searched for at a distance from the
		// other.
		if (leftSurface.IsTracked() && rightSurface.IsTracked())
		{
			int[] leftSteps;
			// Step counts run from each arm point's pixel through the first-pass border cells and
			// rank refinement candidates. ComputeStepDistances throws if that pixel is not a valid
			// cell.
			ComputeStepDistances(out leftSteps, left, top, size, leftValid, leftPixel);
			int[] rightSteps;
			ComputeStepDistances(out rightSteps, left, top, size, rightValid, rightPixel);

			// At most two passes. The loop stops early once neither shoulder moves by 0.01 or
			// more.
			for (int pass = 0; pass < 2; pass++)
			{
				TrackedValue refinedLeft;
				TrackedValue refinedRight;
				Point2D refinedLeftPixel;
				Point2D refinedRightPixel;
				// The last argument only sets a trace alpha: 96 on the first pass (192 × 1 / 2)
				// and 255 on the second.
				RefineShoulderPoints(out refinedLeft, out refinedRight, out refinedLeftPixel, out refinedRightPixel, leftSurface, rightSurface, leftShoulderPixel, rightShoulderPixel,
					tiles, left, top, size, projector, upperValid, lowerValid, leftSteps, rightSteps, shoulderWidth, upperRef, upperRadius, leftShoulder.Value,
					lowerRef, lowerRadius, rightShoulder.Value, hipsMiddle.Value, traceIndex, (uint)(pass == 1 ? 255 : 192 * (pass + 1) / 2));

				bool changed = false;
				if (refinedLeft.IsTracked())
				{
					if (Vector32.Distance(refinedLeft.Value, leftSurface.Value) >= 0.01)
					{
						changed = true;
					}
					// A tracked refinement always replaces the current point, even a small move.
					// Only the stop decision uses the 0.01 threshold.
					leftSurface = refinedLeft;
					leftShoulderPixel = refinedLeftPixel;
				}

				if (refinedRight.IsTracked())
				{
					if (Vector32.Distance(refinedRight.Value, rightSurface.Value) >= 0.01)
					{
						changed = true;
					}
					rightSurface = refinedRight;
					rightShoulderPixel = refinedRightPixel;
				}

				if (!changed)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns the hand tip position and sets found only when the tip is tracked or inferred. If it
	/// is inferred, the caller's flag is set through Accept.
	/// </summary>
	private static void GetHandTip(HandSide side, TrackingSession session, TrackingPointEvaluator evaluator, ref bool inferred, out bool found, out Vector32 position, int traceIndex)
	{
		found = false;
		position = Vector32.Zero;
		TrackedValue handTip = EvaluateHandTip(evaluator, session, side, ref inferred);
		if (!Accept(handTip.Tracking, ref inferred))
		{
			return;
		}

		position = handTip.Value;
		found = true;
	}

	/// <summary>
	/// Picks the edge crossing at the given radius from the hand tip that has the largest angle in
	/// a frame turned a quarter turn about its Z axis. The point is then rotated a further 0.1
	/// radian about the hand tip. result and pixel are left unchanged when no crossing qualifies.
	/// </summary>
	private static void FindArmPoint(ref TrackedValue result, ref GridPoint pixel, FixedValue[] tiles, int left, int top, Size3 size, PixelRayCache projector, bool[] valid, double[] distances, double radius, Vector32 origin, TrackedValue upper, TrackedValue lower, bool inferred, int traceIndex, uint crossingColor, uint selectionColor, uint resultColor)
	{
		GridPoint[] pixels;
		Vector32[] candidates = FindCrossings(out pixels, tiles, left, top, size, projector, valid, distances, radius, origin, traceIndex, crossingColor, null);
		Matrix3 rotation = CreateFrame(origin, upper.Value, lower.Value);
		// This quarter turn changes where MeasureAngle puts zero, and so which crossing
		// SelectWidest prefers.
		rotation = new Matrix3(0d, 1d, 0d, -1d, 0d, 0d, 0d, 0d, 1d) * rotation;

		Vector32 best;
		GridPoint bestPixel;
		if (SelectWidest(out best, candidates, out bestPixel, pixels, p => MeasureAngle(p, ref origin, ref rotation), traceIndex, selectionColor))
		{
			pixel = bestPixel;
			// The chosen crossing is taken into the frame relative to the hand tip. It is turned
			// about the frame's Z axis (sin 0.1 ≈ 0.0998, cos 0.1 ≈ 0.995) and mapped back.
			Vector32 local = rotation * (best - origin);
			double sin = Math.Sin(0.09999999999999999);
			double cos = Math.Cos(0.09999999999999999);
			Vector32 turned = new Matrix3(cos, -sin, 0d, sin, cos, 0d, 0d, 0d, 1d) * local;
			// The transpose undoes the rotation because both factors are orthonormal: CreateFrame
			// builds unit, mutually perpendicular axes. The offset keeps its length from the hand
			// tip.
			Vector32 offset = rotation.Transpose() * turned;
			result = new TrackedValue(ToState(inferred), origin + offset);
		}
	}

	/// <summary>
	/// Returns the candidate with the largest measured angle. Ties keep the earlier index.
	/// </summary>
	private static bool SelectWidest(out Vector32 result, Vector32[] candidates, out GridPoint pixel, GridPoint[] pixels, Func<Vector32, double> measure, int traceIndex, uint traceColor)
	{
		if (candidates.Length == 0)
		{
			result = Vector32.Zero;
			pixel = default(GridPoint);
			return false;
		}

		int bestIndex = -1;
		// The search starts at -π/2, so a candidate with an angle of -π/2 or less is never chosen.
		// If every candidate is like that, the method fails.
		double bestAngle = -1.5707963267948966;
		for (int i = 0; i < candidates.Length; i++)
		{
			double angle = measure(candidates[i]);
			if (angle > bestAngle)
			{
				bestAngle = angle;
				bestIndex = i;
			}
		}

		if (bestIndex == -1)
		{
			result = Vector32.Zero;
			pixel = default(GridPoint);
			return false;
		}

		Vector32 best = candidates[bestIndex];
		pixel = pixels[bestIndex];
		result = best;
		return true;
	}

	/// <summary>
	/// Computes how much of the hand-to-shoulder path is left after reaching the arm point, centred
	/// on the arm point. A negative value is passed on unchanged.
	/// </summary>
	private static void ComputeRemainingReach(HandSide side, TrackingSession session, TrackingPointEvaluator evaluator, double handToShoulder, TrackedValue armPoint, ref bool inferred, out bool found, out double remaining, out Vector32 reference, int traceIndex)
	{
		found = false;
		remaining = 0d;
		reference = Vector32.Zero;
		TrackedValue handTip = EvaluateHandTip(evaluator, session, side, ref inferred);
		if (!Accept(handTip.Tracking, ref inferred))
		{
			return;
		}

		if (!Accept(armPoint.Tracking, ref inferred))
		{
			return;
		}

		Vector32 armPosition = armPoint.Value;
		// For example, a path of 0.58 with the hand 0.31 from the arm point leaves a radius of
		// 0.27 around the arm point.
		remaining = handToShoulder - Vector32.Distance(handTip.Value, armPosition);
		reference = armPosition;
		found = true;
	}

	/// <summary>
	/// Picks the crossing at the given radius from the arm point whose angle is closest to the
	/// frame's axis toward upper. It writes result and pixel only when there is at least one
	/// candidate.
	/// </summary>
	private static void FindShoulderPoint(ref TrackedValue result, ref Point2D pixel, FixedValue[] tiles, int left, int top, Size3 size, PixelRayCache projector, bool[] valid, double[] distances, double radius, Vector32 origin, TrackedValue upper, TrackedValue lower, bool inferred, int traceIndex, uint crossingColor, uint selectionColor, uint resultColor)
	{
		GridPoint[] pixels;
		Vector32[] candidates = FindCrossings(out pixels, tiles, left, top, size, projector, valid, distances, radius, origin, traceIndex, crossingColor, null);
		Matrix3 rotation = CreateFrame(origin, upper.Value, lower.Value);

		Vector32 best;
		if (SelectClosestToAxis(out best, candidates, out pixel, pixels, p => MeasureAngle(p, ref origin, ref rotation), traceIndex, selectionColor))
		{
			result = new TrackedValue(ToState(inferred), best);
		}
	}

	/// <summary>
	/// Re-searches each shoulder at a distance from the other shoulder's current point. That
	/// distance is the mean of their current separation and the measured shoulder width. Candidates
	/// are limited by a contour-side test, ranked by step count from the arm point, and rejected
	/// beyond 1.5 times the reach radius. Results stay NotTracked when nothing qualifies.
	/// </summary>
	private static void RefineShoulderPoints(out TrackedValue leftResult, out TrackedValue rightResult, out Point2D leftPixel, out Point2D rightPixel, TrackedValue leftCurrent, TrackedValue rightCurrent, Point2D leftCurrentPixel, Point2D rightCurrentPixel,
		FixedValue[] cells, int originX, int originY, Size3 sourceSize, PixelRayCache projector, bool[] valid, bool[] lowerValid, int[] leftSteps, int[] rightSteps, double shoulderWidth,
		Vector32 upperRef, double upperRadius, Vector32 leftShoulder, Vector32 lowerRef, double lowerRadius, Vector32 rightShoulder, Vector32 hipsMiddle, int traceIndex, uint alpha)
	{
		leftResult = new TrackedValue { Tracking = TrackingState.NotTracked };
		rightResult = new TrackedValue { Tracking = TrackingState.NotTracked };
		leftPixel = leftCurrentPixel;
		rightPixel = rightCurrentPixel;

		// Coincident points give no usable distance, so both results stay NotTracked.
		double separation = Vector32.Distance(leftCurrent.Value, rightCurrent.Value);
		if (separation == 0d)
		{
			return;
		}

		// For example, a current separation of 0.36 and a measured width of 0.40 give 0.38.
		double halfWidth = 0.5 * (separation + shoulderWidth);
		Size3 expandedSize = new Size3(sourceSize.GetWidth() + 2, sourceSize.Height + 2);
		double[] primaryDistances = new double[expandedSize.Area()];
		double[] secondaryDistances = new double[expandedSize.Area()];
		// The left result is searched around the right point using the upper cells, and the right
		// result around the left point using the lower cells.
		Vector32 secondaryAnchor = leftCurrent.Value;
		Vector32 primaryAnchor = rightCurrent.Value;

		// Stores the anchor distance only for cells already flagged in that mask. The result is
		// indexed in the padded grid, while the source cell is read with unpadded indexing.
		void AccumulateDistance(int x, int y, bool[] flags, Vector32 anchor, double[] distances)
		{
			int cellIndex = expandedSize.ToIndex(x + 1, y + 1);
			if (!flags[cellIndex])
			{
				return;
			}

			Vector32 cellPoint = projector.GetRay(originX + x, originY + y, cells[sourceSize.ToIndex(x, y)]);
			distances[cellIndex] = Vector32.Distance(anchor, cellPoint);
		}

		// Sums the offsets of the valid source neighbours around a pixel, which gives a vector
		// pointing into the valid region. It then tests the sign of the 2D cross product between
		// the pixel's offset from the bound point and that vector. For example, bound (10, 10),
		// pixel (12, 10) and sum (0, 1) give side = 2, which passes for sign 1 and fails for sign
		// -1.
		bool IsOnContour(int sign, double boundX, double boundY, int x, int y)
		{
			int sumX = 0;
			int sumY = 0;
			int localX = x - originX;
			int localY = y - originY;
			for (int dy = -1; dy <= 1; dy++)
			{
				if (localY + dy >= 0 && localY + dy < sourceSize.Height)
				{
					for (int dx = -1; dx <= 1; dx++)
					{
						if (dx != 0 || dy != 0)
						{
							if (localX + dx >= 0 && localX + dx < sourceSize.GetWidth() && cells[sourceSize.ToIndex(localX + dx, localY + dy)].IsValid)
							{
								sumX += dx;
								sumY += dy;
							}
						}
					}
				}
			}

			double side = (x - boundX) * sumY - (y - boundY) * sumX;
			if (sign < 0)
			{
				return side <= 0d;
			}
			return side >= 0d;
		}

		// Refills the distances against the current shoulder anchors, because the first-pass
		// distances were measured from the hand tips.
		ForEachValidCell(cells, sourceSize, (x, y) =>
		{
			AccumulateDistance(x, y, valid, primaryAnchor, primaryDistances);
			AccumulateDistance(x, y, lowerValid, secondaryAnchor, secondaryDistances);
		});

		GridPoint[] primaryPixels;
		// The contour filter receives absolute pixel coordinates (left + x, top + y), matching the
		// coordinates stored in the current pixels.
		Vector32[] primaryCandidates = FindCrossings(out primaryPixels, cells, originX, originY, sourceSize, projector, valid, primaryDistances, halfWidth, primaryAnchor, traceIndex, 2160066688u,
			(x, y) => IsOnContour(1, rightCurrentPixel.X, rightCurrentPixel.Y, x, y));
		GridPoint[] secondaryPixels;
		Vector32[] secondaryCandidates = FindCrossings(out secondaryPixels, cells, originX, originY, sourceSize, projector, lowerValid, secondaryDistances, halfWidth, secondaryAnchor, traceIndex, 2155872448u,
			(x, y) => IsOnContour(-1, leftCurrentPixel.X, leftCurrentPixel.Y, x, y));

		// The alpha is shifted into the top byte of each trace colour.
		uint primaryColor = 12583040u | alpha << 24;
		uint secondaryColor = 8388800u | alpha << 24;

		Vector32 leftPoint;
		// Subtracting originX - 1 in SelectNearest turns an absolute pixel into its padded index:
		// pixel X = originX + x becomes x + 1.
		if (SelectNearest(out leftPoint, primaryCandidates, out leftPixel, primaryPixels, leftSteps, originX - 1, originY - 1, expandedSize, upperRef, upperRadius * 1.5, traceIndex, primaryColor))
		{
			leftResult.Tracking = leftCurrent.Tracking;
			leftResult.Value = leftPoint;
		}

		Vector32 rightPoint;
		if (SelectNearest(out rightPoint, secondaryCandidates, out rightPixel, secondaryPixels, rightSteps, originX - 1, originY - 1, expandedSize, lowerRef, lowerRadius * 1.5, traceIndex, secondaryColor))
		{
			rightResult.Tracking = rightCurrent.Tracking;
			rightResult.Value = rightPoint;
		}
	}

	/// <summary>
	/// Breadth-first search over eight-connected valid cells of the padded grid, starting from
	/// start. It gives each cell its minimum step count; unreachable cells stay int.MaxValue. It
	/// throws when start falls outside the grid or on an invalid cell.
	/// </summary>
	private static void ComputeStepDistances(out int[] steps, int left, int top, Size3 size, bool[] valid, GridPoint start)
	{
		Size3 grid = new Size3(size.GetWidth() + 2, size.Height + 2);
		GridPoint origin = new GridPoint(start.X - left + 1, start.Y - top + 1);
		// start is an absolute pixel. Subtracting left and top and adding 1 converts it to padded
		// grid coordinates.
		if (!grid.Contains(origin) || !valid[grid.ToIndex(origin)])
		{
			throw new ApplicationException(StringTable.Resolve(1922775355));
		}

		int[] result = new int[grid.Area()];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = int.MaxValue;
		}

		GridPoint[] neighbours = new GridPoint[] { new GridPoint(-1, -1), new GridPoint(0, -1), new GridPoint(1, -1), new GridPoint(-1, 0), new GridPoint(1, 0), new GridPoint(-1, 1), new GridPoint(0, 1), new GridPoint(1, 1) };
		int step = 0;
		result[grid.ToIndex(origin)] = step;
		List<GridPoint> front = new List<GridPoint>();
		front.Add(origin);

		// Each round grows the front by one step. A cell is re-added only when a smaller count
		// reaches it, so the loop ends once a round adds nothing.
		while (true)
		{
			step++;
			List<GridPoint> next = new List<GridPoint>();
			foreach (GridPoint cell in front)
			{
				foreach (GridPoint offset in neighbours)
				{
					GridPoint candidate = new GridPoint(cell.X + offset.X, cell.Y + offset.Y);
					if (grid.Contains(candidate))
					{
						int index = grid.ToIndex(candidate);
						if (valid[index] && result[index] > step)
						{
							result[index] = step;
							next.Add(candidate);
						}
					}
				}
			}

			if (next.Count == 0)
			{
				break;
			}
			front = next;
		}

		steps = result;
	}

	/// <summary>
	/// Returns the angle of the point around origin in the given frame, measured from the local Y
	/// axis toward the local X axis, in the range (-π, π].
	/// </summary>
	private static double MeasureAngle(Vector32 point, ref Vector32 origin, ref Matrix3 rotation)
	{
		Vector32 relative = point - origin;
		Vector32 local = rotation * relative;
		return Math.Atan2(local.X, local.Y);
	}

	/// <summary>
	/// Builds a frame whose Y axis points from origin to upper, whose Z axis is perpendicular to
	/// both Y and upper minus lower, and whose X axis completes the set. All three are normalised,
	/// and they are packed in X, Y, Z order for the matrix products above.
	/// </summary>
	private static Matrix3 CreateFrame(Vector32 origin, Vector32 upper, Vector32 lower)
	{
		Vector32 axisY = upper - origin;
		axisY.Normalize();
		Vector32 axisZ = Vector32.Cross(upper - lower, axisY);
		axisZ.Normalize();
		Vector32 axisX = Vector32.Cross(axisY, axisZ);
		return new Matrix3(axisX.X, axisX.Y, axisX.Z, axisY.X, axisY.Y, axisY.Z, axisZ.X, axisZ.Y, axisZ.Z);
	}

	private static TrackingState ToState(bool inferred)
	{
		if (inferred)
		{
			return TrackingState.Inferred;
		}
		return TrackingState.Tracked;
	}

	/// <summary>
	/// Prefers the candidate with the smallest non-negative angle below π/2. Failing that, it takes
	/// the candidate with the smallest absolute angle. A non-empty candidate list therefore always
	/// succeeds.
	/// </summary>
	private static bool SelectClosestToAxis(out Vector32 result, Vector32[] candidates, out Point2D pixel, GridPoint[] pixels, Func<Vector32, double> measure, int traceIndex, uint traceColor)
	{
		if (candidates.Length == 0)
		{
			result = Vector32.Zero;
			pixel = Point2D.Invalid;
			return false;
		}

		int bestIndex = -1;
		double bestAngle = 1.5707963267948966;
		for (int i = 0; i < candidates.Length; i++)
		{
			double angle = measure(candidates[i]);
			if (angle >= 0d && angle < bestAngle)
			{
				bestAngle = angle;
				bestIndex = i;
			}
		}

		// Used when every angle is negative or at least π/2. Index 0 seeds the search, so ties
		// keep the earliest candidate.
		if (bestIndex == -1)
		{
			bestIndex = 0;
			bestAngle = Math.Abs(measure(candidates[0]));
			for (int i = 1; i < candidates.Length; i++)
			{
				double angle = Math.Abs(measure(candidates[i]));
				if (angle < bestAngle)
				{
					bestAngle = angle;
					bestIndex = i;
				}
			}
		}

		Vector32 best = candidates[bestIndex];
		pixel = (Point2D)pixels[bestIndex];
		result = best;
		return true;
	}

	/// <summary>
	/// Chooses the candidate with the fewest steps from the step map's start, keeping the earliest
	/// on ties. It fails when no candidate is reachable or the chosen one lies more than
	/// maxDistance from reference.
	/// </summary>
	private static bool SelectNearest(out Vector32 result, Vector32[] candidates, out Point2D pixel, GridPoint[] pixels, int[] steps, int offsetX, int offsetY, Size3 size, Vector32 reference, double maxDistance, int traceIndex, uint traceColor)
	{
		if (candidates.Length == 0)
		{
			result = Vector32.Zero;
			pixel = Point2D.Invalid;
			return false;
		}

		int bestIndex = 0;
		int bestSteps = int.MaxValue;
		for (int i = 0; i < candidates.Length; i++)
		{
			GridPoint cell = pixels[i];
			// Pixels are absolute coordinates, and subtracting the offsets converts them to the
			// padded step-map grid.
			cell.X -= offsetX;
			cell.Y -= offsetY;
			int cellSteps = steps[size.ToIndex(cell)];
			if (cellSteps < bestSteps)
			{
				bestSteps = cellSteps;
				bestIndex = i;
			}
		}

		// Every candidate had int.MaxValue steps, so none is connected to the start.
		if (bestSteps == int.MaxValue)
		{
			result = Vector32.Zero;
			pixel = Point2D.Invalid;
			return false;
		}

		Vector32 best = candidates[bestIndex];
		// Only the step-nearest candidate is tested against the distance limit. A farther-stepped
		// candidate within range is not tried instead.
		if (Vector32.Distance(best, reference) > maxDistance)
		{
			result = Vector32.Zero;
			pixel = Point2D.Invalid;
			return false;
		}

		pixel = (Point2D)pixels[bestIndex];
		result = best;
		return true;
	}

	/// <summary>
	/// Maps a side to its hand-tip surface point and evaluates it. Any other side value throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	private static TrackedValue EvaluateHandTip(TrackingPointEvaluator evaluator, TrackingSession session, HandSide side, ref bool inferred)
	{
		TrackingPointType pointType;
		switch (side)
		{
			case HandSide.Left:
				pointType = TrackingPointType.HandTipLeftSurface;
				break;
			case HandSide.Right:
				pointType = TrackingPointType.HandTipRightSurface;
				break;
			default:
				throw new ArgumentOutOfRangeException(StringTable.Resolve(1922775309));
		}

		return evaluator.Evaluate(pointType, session, true);
	}

	/// <summary>
	/// Calls action for every valid cell that sits on the grid edge or has an invalid left, right,
	/// upper or lower neighbour.
	/// </summary>
	private static void ForEachBorderCell(FixedValue[] tiles, Size3 size, Action<int, int, FixedValue> action)
	{
		for (int y = 0; y < size.Height; y++)
		{
			for (int x = 0; x < size.GetWidth(); x++)
			{
				int index = size.ToIndex(x, y);
				FixedValue value = tiles[index];
				if (value.IsValid)
				{
					// Each edge test comes before its neighbour lookup, and the || short-circuits,
					// so the lookup never leaves the array.
					if (x == 0 || !tiles[index - 1].IsValid || x == size.GetWidth() - 1 || !tiles[index + 1].IsValid
						|| y == 0 || !tiles[index - size.GetWidth()].IsValid || y == size.Height - 1 || !tiles[index + size.GetWidth()].IsValid)
					{
						action(x, y, value);
					}
				}
			}
		}
	}

	/// <summary>
	/// Calls action for every valid cell in row-major order, with unpadded coordinates.
	/// </summary>
	private static void ForEachValidCell(FixedValue[] tiles, Size3 size, Action<int, int> action)
	{
		for (int y = 0; y < size.Height; y++)
		{
			for (int x = 0; x < size.GetWidth(); x++)
			{
				int index = size.ToIndex(x, y);
				if (tiles[index].IsValid)
				{
					action(x, y);
				}
			}
		}
	}

	/// <summary>
	/// Returns the 3D points, and their absolute pixels, of valid cells whose distance is at or
	/// above threshold and that have a valid eight-neighbour at or below it. For example, with
	/// threshold 0.3, a cell at 0.32 next to a cell at 0.28 is a crossing. A non-null filter can
	/// reject a crossing by its absolute pixel.
	/// </summary>
	private static Vector32[] FindCrossings(out GridPoint[] pixels, FixedValue[] tiles, int left, int top, Size3 size, PixelRayCache projector, bool[] valid, double[] distances, double threshold, Vector32 anchor, int traceIndex, uint traceColor, Func<int, int, bool> filter)
	{
		Size3 grid = new Size3(size.GetWidth() + 2, size.Height + 2);
		int width = grid.GetWidth();
		// Neighbour offsets are in padded-grid indices, so they stay in range for every real cell
		// and reach only padding cells, which are never valid.
		int[] offsets = new int[] { -width - 1, -width, -width + 1, -1, 1, width - 1, width, width + 1 };
		List<Vector32> points = new List<Vector32>();
		List<GridPoint> cells = new List<GridPoint>();

		for (int y = 0; y < size.Height; y++)
		{
			for (int x = 0; x < size.GetWidth(); x++)
			{
				int index = grid.ToIndex(x + 1, y + 1);
				if (valid[index])
				{
					bool crossing = false;
					if (distances[index] >= threshold)
					{
						foreach (int offset in offsets)
						{
							if (valid[index + offset] && distances[index + offset] <= threshold)
							{
								crossing = true;
								break;
							}
						}
					}

					if (crossing)
					{
						if (filter == null || filter(left + x, top + y))
						{
							Vector32 point = projector.GetRay(left + x, top + y, tiles[size.ToIndex(x, y)]);
							points.Add(point);
							cells.Add(new GridPoint(left + x, top + y));
						}
					}
				}
			}
		}

		pixels = cells.ToArray();
		return points.ToArray();
	}

	/// <summary>
	/// Returns true for Tracked or Inferred and false for anything else. Inferred also sets the
	/// flag, which is never cleared here, so several checks can share one flag.
	/// </summary>
	private static bool Accept(TrackingState state, ref bool inferred)
	{
		if (state == TrackingState.Inferred)
		{
			inferred = true;
			return true;
		}

		return state == TrackingState.Tracked;
	}
}
