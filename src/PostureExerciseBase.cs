/*
 * Builds a posture exercise report from tracked body points. The constructor creates one exercise
 * definition for the id and frame range and shares it with a center-of-mass metric and with
 * trajectory series for the hips middle and both shoulders. It then pairs each series with the
 * center of mass in an angle calculator, wraps each series in a sample series, and registers all
 * eleven objects through AddRecords. Each piece is stored through a private setter and read back
 * through a public getter.
 */
using System;
using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using Gallabex.PostureAssessment.TrackingPoints;

public class PostureExerciseBase : ExerciseReportBase
{
	/// <summary>
	/// Shared by the center-of-mass metric and all three trajectory series, so they are all built
	/// from the same exercise id and frame range.
	/// </summary>
	protected readonly ExerciseDefinition Context;
	/// <summary>
	/// Holds a NearestTrackingPointMetric built for the center-of-mass tracking point, and is the
	/// second argument of every angle calculator.
	/// </summary>
	private LazyValue<int> centerOfMass;
	private TrajectorySeries hipsMiddle;
	private PostureAngleCalculator hipsToCenterAngle;
	private TrajectorySeries shoulderLeft;
	private PostureAngleCalculator shoulderLeftToCenterAngle;
	private TrajectorySeries shoulderRight;
	private PostureAngleCalculator shoulderRightToCenterAngle;
	private SampleSeries hipsMeasure;
	private SampleSeries shoulderLeftMeasure;
	private SampleSeries shoulderRightMeasure;

	protected PostureExerciseBase(ExerciseId exerciseId, String name, ref FrameRange range)
		: base(exerciseId, name)
	{

		// Created before anything else in the constructor because the metric and series below take
		// it as an argument.
		Context = new ExerciseDefinition(exerciseId, ref range);

		AddMeasurement(ref range);

		SetCenterOfMass(new NearestTrackingPointMetric(
			StringTable.Resolve(1922776319),
			GetExerciseId(),
			TrackingPointType.CenterOfMass,
			Context
			));

		// Each series gets its starting configuration from PostureConfig.CreateExerciseStart for
		// this exercise id and one tracking point type.
		SetHipsMiddle(new TrajectorySeries(StringTable.Resolve(1922776296), PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.HipsMiddleAnatomic), Context));

		SetShoulderLeft(new TrajectorySeries(StringTable.Resolve(1922776257), PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.ShoulderLeftSurface), Context));

		SetShoulderRight(new TrajectorySeries(StringTable.Resolve(1922776849), PostureConfig.CreateExerciseStart(GetExerciseId(), TrackingPointType.ShoulderRightSurface), Context));

		// The calculators and sample series read their inputs back through the getters, so they
		// must be built after the setters above; moving them earlier would pass null fields.
		SetHipsToCenterAngle(new PostureAngleCalculator(StringTable.Resolve(1922776928), HipsMiddle(), CenterOfMass()));

		SetShoulderLeftToCenterAngle(new PostureAngleCalculator(StringTable.Resolve(1922777023), ShoulderLeft(), CenterOfMass()));

		SetShoulderRightToCenterAngle(new PostureAngleCalculator(StringTable.Resolve(1922776981), ShoulderRight(), CenterOfMass()));

		SetHipsMeasure(new SampleSeries(StringTable.Resolve(1922777066), HipsMiddle()));

		SetShoulderLeftMeasure(new SampleSeries(StringTable.Resolve(1922775916), ShoulderLeft()));

		SetShoulderRightMeasure(new SampleSeries(StringTable.Resolve(1922775972), ShoulderRight()));

		// Registers the definition, the three series, the metric, the three angle calculators and
		// the three sample series, in that order.
		AddRecords(new List<ExerciseBase>()
            {
                Context,
                HipsMiddle(),
                ShoulderLeft(),
                ShoulderRight(),
                CenterOfMass(),
                HipsToCenterAngle(),
                ShoulderLeftToCenterAngle(),
                ShoulderRightToCenterAngle(),
                HipsMeasure(),
                ShoulderLeftMeasure(),
                ShoulderRightMeasure()
                });

		// Runs after every record has been registered with AddRecords.
		RemoveTrackingPoint(TrackingPointType.TechnicalHipsMiddleAnatomic);

	}

	public LazyValue<int> CenterOfMass()
	{
		return centerOfMass;
	}

	private void SetCenterOfMass(LazyValue<int> value)
	{
		centerOfMass = value;
	}

	public TrajectorySeries HipsMiddle()
	{
		return hipsMiddle;
	}

	private void SetHipsMiddle(TrajectorySeries value)
	{
		hipsMiddle = value;
	}

	public PostureAngleCalculator HipsToCenterAngle()
	{
		return hipsToCenterAngle;
	}

	private void SetHipsToCenterAngle(PostureAngleCalculator value)
	{
		hipsToCenterAngle = value;
	}

	public TrajectorySeries ShoulderLeft()
	{
		return shoulderLeft;
	}

	private void SetShoulderLeft(TrajectorySeries value)
	{
		shoulderLeft = value;
	}

	public PostureAngleCalculator ShoulderLeftToCenterAngle()
	{
		return shoulderLeftToCenterAngle;
	}

	private void SetShoulderLeftToCenterAngle(PostureAngleCalculator value)
	{
		shoulderLeftToCenterAngle = value;
	}

	public TrajectorySeries ShoulderRight()
	{
		return shoulderRight;
	}

	private void SetShoulderRight(TrajectorySeries value)
	{
		shoulderRight = value;
	}

	public PostureAngleCalculator ShoulderRightToCenterAngle()
	{
		return shoulderRightToCenterAngle;
	}

	private void SetShoulderRightToCenterAngle(PostureAngleCalculator value)
	{
		shoulderRightToCenterAngle = value;
	}

	public SampleSeries HipsMeasure()
	{
		return hipsMeasure;
	}

	private void SetHipsMeasure(SampleSeries value)
	{
		hipsMeasure = value;
	}

	public SampleSeries ShoulderLeftMeasure()
	{
		return shoulderLeftMeasure;
	}

	private void SetShoulderLeftMeasure(SampleSeries value)
	{
		shoulderLeftMeasure = value;
	}

	public SampleSeries ShoulderRightMeasure()
	{
		return shoulderRightMeasure;
	}

	private void SetShoulderRightMeasure(SampleSeries value)
	{
		shoulderRightMeasure = value;
	}

}
