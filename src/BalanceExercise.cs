using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;

public sealed class BalanceExercise : ProfiledReport
{
    /// <summary>
    /// Private, so instances come only from CreateLeftVariant or CreateRightVariant, which fix the
    /// leg id and variant id. SetSamples must run before the profile is built, because the
    /// trajectory series reads GetSamples.
    /// </summary>
    private BalanceExercise(ExerciseId exerciseId, string variantId, ref FrameRange config)
        : base(exerciseId, variantId)
    {
        SetSamples(new ExerciseDefinition(exerciseId, ref config));
        AddMeasurement(ref config);
        SetProfile(new TrajectorySeries(StringTable.Resolve(1922771510), PostureConfig.GetStartPoint(exerciseId), GetSamples()));
        AddRecords(new List<ExerciseBase>
        {
            GetProfile(), GetSamples(),
            new ComputedValue<double>(StringTable.Resolve(1922771470), () => GetMaxWidth(), GetProfile()),
            new ComputedValue<IReadOnlyList<Point2D>>(StringTable.Resolve(1922771575), () => GetItems(), GetProfile()),
            new ComputedValue<double>(StringTable.Resolve(1922771556), () => CalculateWeightShare(), GetProfile()),
            new ComputedValue<double>(StringTable.Resolve(1922771523), () => GetMeanAngle(), GetProfile()),
        });
        // Initialize runs after the profile, samples and computed values are registered; only the
        // tolerance for the chosen leg is added afterwards.
        Initialize(GetProfile());
        AddRecords(exerciseId == ExerciseId.BalanceLeftLeg
            ? new List<ExerciseBase> { GetLeftMetric() }
            : new List<ExerciseBase> { GetRightMetric() });
    }

    public double CalculateWeightShare()
    {
        var points = GetProfile().Value.GetValues();
        var totalArea = points.Sum(a => Math.Abs(a.X));
        // Percentage of the absolute X sum that comes from positive X values. When the total is
        // zero (no points or all X zero), the result is 0 instead of a division by zero. Example:
        // X values 3 and -1 give 3*100/4 = 75.
        var leftArea = totalArea > 0
            ? points.Where(a => a.X > 0).Sum(a => Math.Abs(a.X)) * 100 / totalArea
            : 0;
        // Any id other than the left leg gets the complement, so the same points give 25. With a
        // zero total, these ids get 100.
        return GetExerciseId() != ExerciseId.BalanceLeftLeg ? 100 - leftArea : leftArea;
    }

    /// <summary>
    /// Same percentage on the Y axis, 0 when the Y total is zero, and the same for both legs.
    /// </summary>
    public double CalculateForwardShare()
    {
        var points = GetProfile().Value.GetValues();
        var totalArea = points.Sum(a => Math.Abs(a.Y));
        return totalArea > 0
            ? points.Where(a => a.Y > 0).Sum(a => Math.Abs(a.Y)) * 100 / totalArea
            : 0;
    }

    public AngleTolerance GetLeftMetric() => leftTolerance;

    public AngleTolerance GetRightMetric() => rightTolerance;

    public static BalanceExercise CreateLeftVariant(ref FrameRange config) => new(ExerciseId.BalanceLeftLeg, StringTable.Resolve(1922771618), ref config);

    public static BalanceExercise CreateRightVariant(ref FrameRange config) => new(ExerciseId.BalanceRightLeg, StringTable.Resolve(1922771600), ref config);

    public LazyValue<FrameRange> GetSamples() => samples;

    private void SetSamples(LazyValue<FrameRange> willowProperties) => samples = willowProperties;

    private double GetMaxWidth() => GetTotalValue();

    private double GetMeanAngle() => CalculateForwardShare();

    private LazyValue<FrameRange> samples;
    
    /// <summary>
    /// Both tolerances are 5 degrees in radians (about 0.0873); only the leg id and direction flag
    /// differ.
    /// </summary>
    private readonly AngleTolerance leftTolerance = new(StringTable.Resolve(1922771949), PostureConfig.CreateDirection(ExerciseId.BalanceLeftLeg, false),
        5 * Math.PI / 180);
    
    private readonly AngleTolerance rightTolerance = new(StringTable.Resolve(1922771922), PostureConfig.CreateDirection(ExerciseId.BalanceRightLeg, true),
        5 * Math.PI / 180);
}
