/*
 * Reconstructs per-frame centre and tip points for the left and right foot from depth frames.
 * TrackFeet picks the feet to follow from the exercise id, then SetupSolePoints copies joints 14
 * and 18 from every set and gap-fills them. For each frame in the range, CalculateVertices scans a
 * depth-tile window below those joints and keeps valid points near the plane and inside a depth
 * band per foot. It splits the points between the feet at the middle column, then fits and rates a
 * cluster for each foot. Results are cached on each session and reported through the callback, and
 * the buffers and per-set arrays are instance state that each call overwrites.
 */
using System;
using System.Collections.Generic;

using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

internal sealed class FootTrackingProcessor
{
	/// <summary>
	/// Reused point lists, cleared at the start of every CalculateVertices call; they hold the
	/// accepted world points per foot for the fit and the later reassignment.
	/// </summary>
	private List<Vector32> _leftVertexBuffer;
	private List<Vector32> _rightVertexBuffer;

	private readonly double _pxToMmFactor;
	/// <summary>
	/// Horizontal pixel margin around the joints, recomputed by SetupSolePoints on every TrackFeet
	/// call.
	/// </summary>
	private double _distanceEpsilon;

	/// <summary>
	/// Per-set joint copies indexed by set number, so cameraCount must be at least the recording's
	/// set count and must exceed every frame index in the range.
	/// </summary>
	private Point2D[] _pixelLefts;
	private Vector32[] _worldLefts;
	private TrackingState[] _heelFlagsLefts;

	private Point2D[] _pixelRights;
	private Vector32[] _worldRights;
	private TrackingState[] _heelFlagsRights;

	private GapFiller _multifilter;

	private const double FradeRangeExpansionFactor = 1.4;
	private const double CloudRadiusMmForRangeLimit = 0.07;
	private const double MmCloudSurfaceRange = 0.04;
	private const ushort SqrtInitialWorldRangeForMaxPixelInv = 500;
	private const ushort SqrtWorldRangeConst = 50;
	private const int MinimumNumberPointsForConclusion = 5000;

	public FootTrackingProcessor(double pxToMmFactor, int cameraCount)
	{
		_leftVertexBuffer = new List<Vector32>(MinimumNumberPointsForConclusion);
		_rightVertexBuffer = new List<Vector32>(MinimumNumberPointsForConclusion);

		_pxToMmFactor = pxToMmFactor;
		_multifilter = new GapFiller(30, 5);

		_pixelLefts = new Point2D[cameraCount];
		_worldLefts = new Vector32[cameraCount];
		_heelFlagsLefts = new TrackingState[cameraCount];

		_pixelRights = new Point2D[cameraCount];
		_worldRights = new Vector32[cameraCount];
		_heelFlagsRights = new TrackingState[cameraCount];
	}

	/// <summary>
	/// Frames skipped here keep default TrackedValue entries, and the callback runs twice per
	/// enabled foot, once for the centre and once for the tip.
	/// </summary>
	public void TrackFeet(ExerciseRecord rec, FrameRange sr, PlaneEquation camera, Action<TrackedValue[], TrackingPointType> pointsReconstructedEvent)
	{
		var trackLeft = false;
		var trackRight = false;
		this.SetTrackFeetEnum(rec.GetExerciseId(), out trackLeft, out trackRight);

		this.SetupSolePoints(rec);

		var pointsLeft = new TrackedValue[sr.FrameCount()];
		var pointsRight = new TrackedValue[sr.FrameCount()];
		var pointsTipLeft = new TrackedValue[sr.FrameCount()];
		var pointsTipRight = new TrackedValue[sr.FrameCount()];

		for (var x = sr.StartFrame; x < sr.EndFrame; x++)
		{
			// A foot is scanned only if it is enabled for the exercise and its gap-filled joint
			// state is not NotTracked.
			var isTrackingLeft = this._heelFlagsLefts[x] != TrackingState.NotTracked && trackLeft;
			var isTrackingRight = this._heelFlagsRights[x] != TrackingState.NotTracked && trackRight;

			var frameByFrameVertices = new List<StatusPair>();

			var session = rec.GetSets()[x];

			if (isTrackingLeft || isTrackingRight)
			{
				StatusPair? leftVertex;
				StatusPair? rightVertex;
				CalculateVertices(x, session, camera, isTrackingLeft, isTrackingRight, out leftVertex, out rightVertex);

				// Output arrays are range-relative, so frame StartFrame maps to slot 0.
				var idx = x - sr.StartFrame;

				if (leftVertex.HasValue)
				{
					frameByFrameVertices.Add(leftVertex.Value);
					CalculateHeelPosition(leftVertex.Value, ref pointsLeft[idx], ref pointsTipLeft[idx]);
				}
				else
				{
					// A failed fit marks the joint NotTracked in the shared state array.
					_heelFlagsLefts[x] = TrackingState.NotTracked;
				}

				if (rightVertex.HasValue)
				{
					frameByFrameVertices.Add(rightVertex.Value);
					CalculateHeelPosition(rightVertex.Value, ref pointsRight[idx], ref pointsTipRight[idx]);
				}
				else
				{
					_heelFlagsRights[x] = TrackingState.NotTracked;
				}
			}

			// Runs for every frame in the range, storing an empty list when no foot was fitted.
			CapturedDataExtensions.SetCachedItems(session, frameByFrameVertices);
		}

		if (trackLeft)
		{
			pointsReconstructedEvent(pointsLeft, TrackingPointType.TechnicalFootCenterLeft);
			pointsReconstructedEvent(pointsTipLeft, TrackingPointType.TechnicalFootTipLeft);
		}

		if (trackRight)
		{
			pointsReconstructedEvent(pointsRight, TrackingPointType.TechnicalFootCenterRight);
			pointsReconstructedEvent(pointsTipRight, TrackingPointType.TechnicalFootTipRight);
		}
	}

	private void CalculateHeelPosition(StatusPair vertex, ref TrackedValue center, ref TrackedValue tip)
	{
		center.Value = vertex.Source.Center;
		center.Tracking = vertex.State;

		// The tip projects 3.5 major spreads along the cluster direction. Example: centre at the
		// origin, direction (0,0,1) and spread 0.03 give a tip at z 0.105.
		tip.Value = vertex.Source.Center + vertex.Source.Direction * vertex.Source.MajorSpread * 3.5;
		tip.Tracking = vertex.State;
	}

	private void SetupSolePoints(ExerciseRecord rec)
	{
		_distanceEpsilon = 0;
		// Joints 14 and 18 are read as the left and right heels. Their positions, pixels and
		// states are stored per set index.
		var framesLength = rec.GetSetCount();
		for (var c = 0; c < framesLength; c++)
		{
			var session = rec.GetSets()[c];
			var worldPoints = session.GetPrimaryStore().GetBlocks();
			var pixelPoints = session.GetPrimaryStore().GetElements();

			_worldLefts[c] = worldPoints[14];
			_pixelLefts[c] = pixelPoints[14];
			_heelFlagsLefts[c] = session.GetPrimaryStore().GetTrackStates()[14];

			_worldRights[c] = worldPoints[18];
			_pixelRights[c] = pixelPoints[18];
			_heelFlagsRights[c] = session.GetPrimaryStore().GetTrackStates()[18];

			// Adds the rounded horizontal pixel gap between joints 12 and 16 for this set.
			_distanceEpsilon += (int)System.Math.Round(System.Math.Abs(pixelPoints[12].X - pixelPoints[16].X));
		}

		// Turns the sum into a mean and widens it by 1.4. Example: gaps averaging 100 px give a
		// 140 px margin.
		_distanceEpsilon *= FradeRangeExpansionFactor / rec.GetSetCount();

		var cameraCount = (double)rec.GetSetCount();
		var timeSpan = rec.GetSets()[rec.GetSetCount() - 1].GetElapsed() - rec.GetSets()[0].GetElapsed();
		// Sets per second over the recording, for example 90 sets over 3 s gives 30. The last set
		// is indexed, so there must be at least one set.
		var filterStrength = cameraCount / timeSpan.TotalSeconds;

		// left foot
		this._multifilter.Fill(rec.GetSetCount(), 14, this._worldLefts, this._pixelLefts, this._worldLefts, this._pixelLefts, this._heelFlagsLefts, filterStrength);

		this._multifilter.Fill(rec.GetSetCount(), 18, _worldRights, _pixelRights, _worldRights, _pixelRights, _heelFlagsRights, filterStrength);
	}

	private ScanBounds GetNextPixelSet(
		Point2D pixelLeft,
		Point2D pixelRight,
		bool trackLeft,
		bool trackRight,
		TileView frame)
	{
		// The window spans both joints when both feet are tracked, otherwise only the tracked one.
		// Columns are clamped to the frame width, and rows run from 0.07 of the frame height above
		// the lower joint to the bottom. Example: X values 300 and 360, margin 40 and Left 100
		// give columns 160 to 300.
		var trackBoth = trackLeft & trackRight;

		var minX = trackBoth ? Math.Min(pixelLeft.X, pixelRight.X) : trackLeft ? pixelLeft.X : pixelRight.X;
		var maxX = trackBoth ? Math.Max(pixelLeft.X, pixelRight.X) : trackLeft ? pixelLeft.X : pixelRight.X;
		var maxY = trackBoth ? Math.Max(pixelLeft.Y, pixelRight.Y) : trackLeft ? pixelLeft.Y : pixelRight.Y;

		return new ScanBounds
		{
			minH = (int)Math.Round(Math.Min(Math.Max(0d, minX - _distanceEpsilon - frame.Left), (double)frame.GetWidth())),
			maxH = (int)Math.Round(Math.Max(0d, Math.Min((double)frame.GetWidth(), maxX + _distanceEpsilon - frame.Left))),
			minV = (int)Math.Round(Math.Min((double)frame.Height, Math.Max(0d, maxY - CloudRadiusMmForRangeLimit * frame.Height - frame.Top))),
			maxV = frame.Height,
		};
	}

	private void CalculateVertices(
		int frameIndex,
		TrackingSession session,
		PlaneEquation camera,
		bool trackLeft,
		bool trackRight,
		out StatusPair? leftVertex,
		out StatusPair? rightVertex)
	{
		leftVertex = null;
		rightVertex = null;
		_leftVertexBuffer.Clear();
		_rightVertexBuffer.Clear();

		var frame = session.GetMetricsTracker();
		// Points farther than pxToMmFactor × 0.04 above the plane are rejected.
		var errorDetectionValue = _pxToMmFactor * MmCloudSurfaceRange;

		var leftState = _heelFlagsLefts[frameIndex];
		var leftWorld = _worldLefts[frameIndex];
		var leftPixel = _pixelLefts[frameIndex];
		var leftCell = frame.GetCellAt((int)Math.Round(leftPixel.X), (int)Math.Round(leftPixel.Y));
		var leftReference = leftCell.HasValue ? leftCell.Value : leftWorld;
		// The depth band is read from the depth cell under the joint, or from the joint's world
		// position when that cell is empty. Example: Z of −2.0 gives a max of 2050 and a min of
		// 1550 thousandths.
		var leftMaxDepth = (ushort)(-leftReference.Z * 1000d + SqrtWorldRangeConst);
		var leftMinDepth = (ushort)(leftMaxDepth - SqrtInitialWorldRangeForMaxPixelInv);

		var rightState = _heelFlagsRights[frameIndex];
		var rightWorld = _worldRights[frameIndex];
		var rightPixel = _pixelRights[frameIndex];
		var rightCell = frame.GetCellAt((int)Math.Round(rightPixel.X), (int)Math.Round(rightPixel.Y));
		var rightReference = rightCell.HasValue ? rightCell.Value : rightWorld;
		var rightMaxDepth = (ushort)(-rightReference.Z * 1000d + SqrtWorldRangeConst);
		var rightMinDepth = (ushort)(rightMaxDepth - SqrtInitialWorldRangeForMaxPixelInv);

		// Frame-local column between the joints. Columns at or left of it feed the right buffer,
		// and columns right of it feed the left buffer.
		var middleColumn = (int)Math.Round((leftPixel.X + rightPixel.X) / 2d) - frame.Left;

		var pixelSet = GetNextPixelSet(leftPixel, rightPixel, trackLeft, trackRight, frame);

		for (var row = pixelSet.minV; row < pixelSet.maxV; row++)
		{
			var rowOffset = row * frame.GetWidth();
			for (var col = pixelSet.minH; col < pixelSet.maxH; col++)
			{
				var cachedValidFlagAndDepth = frame.GetTiles()[rowOffset + col];
				if (cachedValidFlagAndDepth.IsValid)
				{
					var wrldPos = frame.GetSource().GetRay(col + frame.Left, row + frame.Top, cachedValidFlagAndDepth);
					// The negated comparison also keeps points whose distance is NaN.
					if (!(camera.GetSignedDistance(wrldPos) > errorDetectionValue))
					{
						if (col <= middleColumn)
						{
							if (trackRight && cachedValidFlagAndDepth.Thousandths >= rightMinDepth && cachedValidFlagAndDepth.Thousandths <= rightMaxDepth)
							{
								_rightVertexBuffer.Add(wrldPos);
							}
						}
						else if (trackLeft && cachedValidFlagAndDepth.Thousandths >= leftMinDepth && cachedValidFlagAndDepth.Thousandths <= leftMaxDepth)
						{
							this._leftVertexBuffer.Add(wrldPos);
						}
					}
				}
			}
		}

		// More than 70 points are needed before a fit is tried.
		if (trackRight && this._rightVertexBuffer.Count > 70)
		{
			rightVertex = CalculateVertexBasedOnConditions(frameIndex, _rightVertexBuffer, ref camera, rightState, false);
		}

		if (trackLeft && this._leftVertexBuffer.Count > 70)
		{
			leftVertex = CalculateVertexBasedOnConditions(frameIndex, _leftVertexBuffer, ref camera, leftState, true);
		}

		// Points nearer in X to the other foot's centre are moved across, and if any move, both
		// feet are refitted. A refit can now return null or see fewer than 70 points.
		if (leftVertex.HasValue && rightVertex.HasValue)
		{
			var leftCenter = leftVertex.Value.Source.Center;
			var rightCenter = rightVertex.Value.Source.Center;

			var movedFromLeft = ReassignCloserPoints(_leftVertexBuffer, leftCenter, _rightVertexBuffer, rightCenter);
			var movedFromRight = ReassignCloserPoints(_rightVertexBuffer, rightCenter, _leftVertexBuffer, leftCenter);
			if (movedFromLeft | movedFromRight)
			{
				rightVertex = CalculateVertexBasedOnConditions(frameIndex, _rightVertexBuffer, ref camera, rightState, false);
				leftVertex = CalculateVertexBasedOnConditions(frameIndex, _leftVertexBuffer, ref camera, leftState, true);
			}
		}
	}

	/// <summary>
	/// Compares X only, and ties stay in the source list. The index steps back after each removal
	/// so the next element is not skipped.
	/// </summary>
	private static bool ReassignCloserPoints(List<Vector32> source, Vector32 sourceCenter, List<Vector32> target, Vector32 targetCenter)
	{
		var result = false;
		for (var i = 0; i < source.Count; i++)
		{
			var vertex = source[i];
			if (Math.Abs(vertex.X - targetCenter.X) < Math.Abs(vertex.X - sourceCenter.X))
			{
				source.RemoveAt(i);
				i--;
				target.Add(vertex);
				result = true;
			}
		}

		return result;
	}

	private static StatusPair? CalculateVertexBasedOnConditions(
		int frameIndex,
		List<Vector32> points,
		ref PlaneEquation camera,
		TrackingState state,
		bool isLeft)
	{
		StatusPair? result = null;
		var cluster = FootClusterFactory.Create(points.ToArray());
		var rating = RateCluster(ref cluster, ref camera, points.Count, state);
		if (rating != TrackingState.NotTracked)
		{
			result = new StatusPair
			{
				State = rating,
				Source = cluster,
			};
		}

		return result;
	}

	private static TrackingState RateCluster(ref FootClusterFactory.FootCluster cluster, ref PlaneEquation camera, int pointCount, TrackingState state)
	{
		// Example: ratio 1.5 with a 20° tilt gives Inferred, and any minor spread of 0 gives ratio
		// 0, so NotTracked. Only a cluster passing every check keeps the joint's own state.
		var angle = Math.Abs(camera.GetTiltAngle(cluster.Direction));
		var ratio = cluster.MinorSpread > 0d ? cluster.MajorSpread / cluster.MinorSpread : 0d;

		if (ratio < 1.4 || angle > 40d)
		{
			return TrackingState.NotTracked;
		}

		if (pointCount < 70 || ratio < 1.6 || angle > 33d)
		{
			return TrackingState.Inferred;
		}

		return state;
	}

	/// <summary>
	/// Exercises outside these cases track neither foot, so TrackFeet reports nothing.
	/// </summary>
	private void SetTrackFeetEnum(ExerciseId exerciseId, out bool trackLeft, out bool trackRight)
	{
		switch (exerciseId)
		{
			case ExerciseId.StandStillFaceView:
			case ExerciseId.SideBend:
			case ExerciseId.Squat:
				trackLeft = true;
				trackRight = true;
				break;
			case ExerciseId.BalanceLeftLeg:
			case ExerciseId.SquatLeft:
				trackLeft = true;
				trackRight = false;
				break;
			case ExerciseId.BalanceRightLeg:
			case ExerciseId.SquatRight:
				trackLeft = false;
				trackRight = true;
				break;
			default:
				trackLeft = false;
				trackRight = false;
				break;
		}
	}

	private struct ScanBounds
	{
		public int minH;
		public int maxH;
		public int minV;
		public int maxV;
	}
}
