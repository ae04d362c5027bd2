/*
 * Builds the configuration objects that describe posture measurements. The static constructor
 * fills Defaults and the two hand-tip sources once. Each factory method returns a new object
 * pre-filled with a metric key, an exercise id, tracking points and axis choices. Most factories
 * fix the exercise to StandStillFaceView, while the start-point, exercise, direction and foot
 * factories take it from the caller. The angle and point-selection factories differ mainly in axis
 * order and the inversion or smoothing flag.
 */
using System;
using System.Collections.Generic;
using Gallabex.PostureAssessment.TrackingPoints;
using Gallabex.BaseDataTypes;

internal static class PostureConfig
{
	/// <summary>
	/// Shared instances built once by the static constructor; every caller sees the same objects.
	/// </summary>
	public static TrackingPointSelector Defaults;
	public static TrackingPointSource HandTipLeft;
	public static TrackingPointSource HandTipRight;

	static PostureConfig()
	{
		// Five midline points from the ankles up to the head top, read in the face view.
		Defaults = new TrackingPointSelector
		{
			pointSource = MetricKey.PointSet,
			exerciseId = ExerciseId.StandStillFaceView,
			TrackingPoints = new List<TrackingPointType>
			{
				TrackingPointType.AnklesMiddleAnatomic,
				TrackingPointType.KneesMiddleAnatomic,
				TrackingPointType.HipsMiddleAnatomic,
				TrackingPointType.ShouldersMiddleAnatomic,
				TrackingPointType.HeadTopAnatomic
			}
		};

		// The two hand-tip sources differ only in which side's surface point they name; both read
		// single points from the SideBend exercise.
		HandTipLeft = new TrackingPointSource
		{
			pointSource = MetricKey.Point,
			exerciseId = ExerciseId.SideBend,
			PointType = TrackingPointType.HandTipLeftSurface
		};
		HandTipRight = new TrackingPointSource
		{
			pointSource = MetricKey.Point,
			exerciseId = ExerciseId.SideBend,
			PointType = TrackingPointType.HandTipRightSurface
		};
	}

	/// <summary>
	/// A single point from the face view, filtered to Y.
	/// </summary>
	public static SingleTrackingPointSource CreateBasePoint( TrackingPointType trackingPoint )
	{
		return new SingleTrackingPointSource
		{
			pointSource = MetricKey.SinglePoint,
			exerciseId = ExerciseId.StandStillFaceView,
			TrackingPoint = trackingPoint,
			Filter = AxisChoice.Y
		};
	}

	/// <summary>
	/// Point selection from startPoint down to the ankles' midpoint, on X then Y, with smoothing
	/// on; CreateOffsetPoint builds the same pair on Z then Y and leaves IsSmoothed at its default.
	/// </summary>
	public static TrackingPointSelector2 CreateFlaggedPoint( TrackingPointType startPoint )
	{
		return new TrackingPointSelector2
		{
			pointSource = MetricKey.PointSelection,
			exerciseId = ExerciseId.StandStillFaceView,
			StartPoint = startPoint,
			EndPoint = TrackingPointType.AnklesMiddleAnatomic,
			FirstFilter = AxisChoice.X,
			SecondFilter = AxisChoice.Y,
			IsSmoothed = true
		};
	}

	public static TrackingPointSelector2 CreateOffsetPoint( TrackingPointType startPoint )
	{
		return new TrackingPointSelector2
		{
			pointSource = MetricKey.PointSelection,
			exerciseId = ExerciseId.StandStillFaceView,
			StartPoint = startPoint,
			EndPoint = TrackingPointType.AnklesMiddleAnatomic,
			FirstFilter = AxisChoice.Z,
			SecondFilter = AxisChoice.Y
		};
	}

	/// <summary>
	/// The angle factories share metric key and exercise and differ in axis order and inversion:
	/// this one uses Z then X, CreateInvertedPair X then Z inverted, CreateForwardPair Y then X,
	/// and CreateBackwardPair X then Y.
	/// </summary>
	public static AngleRule CreateJointPair( TrackingPointType firstPoint, TrackingPointType secondPoint )
	{
		return new AngleRule
		{
			pointSource = MetricKey.Angle,
			exerciseId = ExerciseId.StandStillFaceView,
			FirstPoint = firstPoint,
			SecondPoint = secondPoint,
			FirstAxis = AxisChoice.Z,
			SecondAxis = AxisChoice.X,
			IsInverted = false
		};
	}

	/// <summary>
	/// Angle change between two points across the start..end range, on Y then X.
	/// </summary>
	public static TrackingPointRange CreateAngleDefinition( TrackingPointType firstPoint, TrackingPointType secondPoint,
		TrackingPointType start, TrackingPointType end )
	{
		return new TrackingPointRange
		{
			pointSource = MetricKey.AngleChange,
			exerciseId = ExerciseId.StandStillFaceView,
			FirstPoint = firstPoint,
			SecondPoint = secondPoint,
			Start = start,
			End = end,
			FirstAxis = AxisChoice.Y,
			SecondAxis = AxisChoice.X,
			IsInverted = false
		};
	}

	public static AngleRule CreateInvertedPair( TrackingPointType firstPoint, TrackingPointType secondPoint )
	{
		return new AngleRule
		{
			pointSource = MetricKey.Angle,
			exerciseId = ExerciseId.StandStillFaceView,
			FirstPoint = firstPoint,
			SecondPoint = secondPoint,
			FirstAxis = AxisChoice.X,
			SecondAxis = AxisChoice.Z,
			IsInverted = true
		};
	}

	public static AngleRule CreateForwardPair( TrackingPointType firstPoint, TrackingPointType secondPoint )
	{
		return new AngleRule
		{
			pointSource = MetricKey.Angle,
			exerciseId = ExerciseId.StandStillFaceView,
			FirstPoint = firstPoint,
			SecondPoint = secondPoint,
			FirstAxis = AxisChoice.Y,
			SecondAxis = AxisChoice.X,
			IsInverted = false
		};
	}

	public static AngleRule CreateBackwardPair( TrackingPointType firstPoint, TrackingPointType secondPoint )
	{
		return new AngleRule
		{
			pointSource = MetricKey.Angle,
			exerciseId = ExerciseId.StandStillFaceView,
			FirstPoint = firstPoint,
			SecondPoint = secondPoint,
			FirstAxis = AxisChoice.X,
			SecondAxis = AxisChoice.Y,
			IsInverted = false
		};
	}

	/// <summary>
	/// Tracks primaryPoint on X against the coordinate system origin.
	/// </summary>
	public static PostureTrackingInfo CreateExerciseStart( ExerciseId exerciseId, TrackingPointType primaryPoint )
	{
		return new PostureTrackingInfo
		{
			CurrentExercise = exerciseId,
			PrimaryPoint = primaryPoint,
			Tracking = AxisChoice.X,
			SecondaryPoint = TrackingPointType.CoordinateSystemOrigin
		};
	}

	/// <summary>
	/// The score always pairs the left and right wrist on Y; only the name, exercise and frame
	/// ranges vary.
	/// </summary>
	public static PointPairDistanceScore CreateExercise( string name, ExerciseId exerciseId, FrameRange[] ranges )
	{
		return new PointPairDistanceScore( name, exerciseId, TrackingPointType.WristLeft,
			TrackingPointType.WristRight, AxisChoice.Y, ranges );
	}

	/// <summary>
	/// Centre of mass on Y against an ankle picked by exercise: BalanceLeftLeg gives
	/// AnkleLeftAnatomic, BalanceRightLeg the right ankle, and StandStillFaceView the ankles'
	/// midpoint. Any other exercise throws ApplicationException.
	/// </summary>
	public static PostureTrackingInfo GetStartPoint( ExerciseId exerciseId )
	{
		var startPoint = new PostureTrackingInfo
		{
			CurrentExercise = exerciseId,
			PrimaryPoint = TrackingPointType.CenterOfMass,
			Tracking = AxisChoice.Y
		};

		switch ( exerciseId )
		{
			case ExerciseId.BalanceLeftLeg:
				startPoint.SecondaryPoint = TrackingPointType.AnkleLeftAnatomic;
				break;
			case ExerciseId.BalanceRightLeg:
				startPoint.SecondaryPoint = TrackingPointType.AnkleRightAnatomic;
				break;
			case ExerciseId.StandStillFaceView:
				startPoint.SecondaryPoint = TrackingPointType.AnklesMiddleAnatomic;
				break;
			default:
				throw new ApplicationException( StringTable.Resolve( 1922772676 ) );
		}

		return startPoint;
	}

	/// <summary>
	/// Same shape as GetStartPoint, but the caller names the secondary point, so no exercise is
	/// rejected.
	/// </summary>
	public static PostureTrackingInfo CreateStartPoint( ExerciseId exerciseId, TrackingPointType secondaryPoint )
	{
		return new PostureTrackingInfo
		{
			CurrentExercise = exerciseId,
			PrimaryPoint = TrackingPointType.CenterOfMass,
			Tracking = AxisChoice.Y,
			SecondaryPoint = secondaryPoint
		};
	}

	/// <summary>
	/// useFootTips selects the foot-tip points and also turns on IsInverted; false uses the foot
	/// centres, not inverted.
	/// </summary>
	public static PoseThresholds CreateDirection( ExerciseId exerciseId, bool useFootTips )
	{
		return new PoseThresholds
		{
			pointSource = MetricKey.Thresholds,
			exerciseId = exerciseId,
			FirstAxis = AxisChoice.Y,
			SecondAxis = AxisChoice.Z,
			IsInverted = useFootTips,
			FirstPoint = useFootTips
				? TrackingPointType.TechnicalFootTipLeft
				: TrackingPointType.TechnicalFootCenterLeft,
			SecondPoint = useFootTips
				? TrackingPointType.TechnicalFootTipRight
				: TrackingPointType.TechnicalFootCenterRight
		};
	}

	/// <summary>
	/// Foot centres left and right, with Y as the option.
	/// </summary>
	public static SmoothingParameters CreateFootSpec( ExerciseId exerciseId )
	{
		return new SmoothingParameters
		{
			pointSource = MetricKey.Smoothing,
			exerciseId = exerciseId,
			FirstPoint = TrackingPointType.TechnicalFootCenterLeft,
			SecondPoint = TrackingPointType.TechnicalFootCenterRight,
			Options = AxisChoice.Y
		};
	}
}
