/*
 * Fills per-set tracking values for selected points of each exercise in a capture record. A static
 * table maps exercise identifiers to smoothing settings, each pairing a raw point type with the
 * type under which its result is stored, plus a factor. SmoothExercisePoints reads each raw
 * series, smooths it with KernelSmoother and writes the result under the smoothed type.
 * ComputeTechnicalPoints copies raw series under those same types without smoothing. Both write
 * into the shared per-set dictionary, creating inner dictionaries as needed, so if both run on one
 * dictionary, whichever runs later decides the stored values. Exercises missing from the table are
 * skipped by both.
 */
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;
using System.Threading;

internal static class TrackingPointSmoothing
{
    /// <summary>
    /// The four settings below are shared by several exercises in the table and all use a factor of
    /// 0.01.
    /// </summary>
    private static TrackingPointSmoothing.SmoothingSetting centerOfMassSetting;
    private static TrackingPointSmoothing.SmoothingSetting handTipLeftSetting;
    private static TrackingPointSmoothing.SmoothingSetting handTipRightSetting;
    private static TrackingPointSmoothing.SmoothingSetting hipsMiddleSetting;
    /// <summary>
    /// Keyed by exercise; each array lists the settings in the order they are processed for that
    /// exercise, and the squat variants are the only entries that include the hips setting.
    /// </summary>
    private static Dictionary<ExerciseId, TrackingPointSmoothing.SmoothingSetting[]> exerciseSettings;
    /// <summary>
    /// The individual settings must be assigned before the dictionary is built, because the
    /// dictionary initializer copies the struct values held in the fields at that moment.
    /// </summary>
    static TrackingPointSmoothing()
    {
        TrackingPointSmoothing.SmoothingSetting setting;
        setting = default(TrackingPointSmoothing.SmoothingSetting);
        setting.RawPoint = TrackingPointType.CenterOfMassRaw;
        setting.SmoothedPoint = TrackingPointType.CenterOfMass;
        setting.Factor = 0.01;
        TrackingPointSmoothing.centerOfMassSetting = setting;
        setting = default(TrackingPointSmoothing.SmoothingSetting);
        setting.RawPoint = TrackingPointType.HandTipLeftSurfaceRaw;
        setting.SmoothedPoint = TrackingPointType.HandTipLeftSurface;
        setting.Factor = 0.01;
        TrackingPointSmoothing.handTipLeftSetting = setting;
        setting = default(TrackingPointSmoothing.SmoothingSetting);
        setting.RawPoint = TrackingPointType.HandTipRightSurfaceRaw;
        setting.SmoothedPoint = TrackingPointType.HandTipRightSurface;
        setting.Factor = 0.01;
        TrackingPointSmoothing.handTipRightSetting = setting;
        setting = default(TrackingPointSmoothing.SmoothingSetting);
        setting.RawPoint = TrackingPointType.HipsMiddleAnatomic;
        setting.SmoothedPoint = TrackingPointType.TechnicalHipsMiddleAnatomic;
        setting.Factor = 0.01;
        TrackingPointSmoothing.hipsMiddleSetting = setting;
        TrackingPointSmoothing.exerciseSettings = new Dictionary<ExerciseId, TrackingPointSmoothing.SmoothingSetting[]>
        {
            {
                ExerciseId.StandStillFaceView,
                new TrackingPointSmoothing.SmoothingSetting[]
                {
                    TrackingPointSmoothing.centerOfMassSetting,
                    TrackingPointSmoothing.handTipLeftSetting,
                    TrackingPointSmoothing.handTipRightSetting
                }
            },
            {
                ExerciseId.SideBend,
                new TrackingPointSmoothing.SmoothingSetting[]
                {
                    TrackingPointSmoothing.centerOfMassSetting,
                    TrackingPointSmoothing.handTipLeftSetting,
                    TrackingPointSmoothing.handTipRightSetting
                }
            },
            {
                ExerciseId.BalanceLeftLeg,
                new TrackingPointSmoothing.SmoothingSetting[]
                {
                    TrackingPointSmoothing.centerOfMassSetting
                }
            },
            {
                ExerciseId.BalanceRightLeg,
                new TrackingPointSmoothing.SmoothingSetting[]
                {
                    TrackingPointSmoothing.centerOfMassSetting
                }
            },
            {
                ExerciseId.Squat,
                new TrackingPointSmoothing.SmoothingSetting[]
                {
                    TrackingPointSmoothing.centerOfMassSetting,
                    TrackingPointSmoothing.hipsMiddleSetting
                }
            },
            {
                ExerciseId.SquatLeft,
                new TrackingPointSmoothing.SmoothingSetting[]
                {
                    TrackingPointSmoothing.centerOfMassSetting,
                    TrackingPointSmoothing.hipsMiddleSetting
                }
            },
            {
                ExerciseId.SquatRight,
                new TrackingPointSmoothing.SmoothingSetting[]
                {
                    TrackingPointSmoothing.centerOfMassSetting,
                    TrackingPointSmoothing.hipsMiddleSetting
                }
            }
        };
    }
    public static void SmoothExercisePoints(TrackingPointEvaluator evaluator, Gallabex.CapturedData.Record record, Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> framePoints, CancellationToken cancellationToken)
    {
        // Cancellation is checked once per exercise, so an exercise already in progress finishes
        // before the exception is thrown.
        foreach (ExerciseRecord exercise in record.Exercises)
        {
            cancellationToken.ThrowIfCancellationRequested();
            TrackingPointSmoothing.SmoothingSetting[] settings;
            if (!TrackingPointSmoothing.exerciseSettings.TryGetValue(exercise.GetExerciseId(), out settings))
            {
                continue;
            }
            // The range is built from 0 and the exercise's set count; positions in the series and
            // the values buffer are offsets from its start frame.
            FrameRange range = new FrameRange(0, exercise.GetSetCount(), 1.0);
            // One buffer is reused across settings; every entry in the range is overwritten from
            // the new series before each smoothing pass, so no values leak between settings.
            TrackedValue[] values = new TrackedValue[range.FrameCount()];
            for (int j = 0; j < settings.Length; j++)
            {
                TrackingPointSmoothing.SmoothingSetting setting = settings[j];
                IReadOnlyList<TrackedValue> series = evaluator.GetRangeSeries(setting.RawPoint, exercise, range, true);
                for (int k = range.StartFrame; k < range.EndFrame; k++)
                {
                    values[k - range.StartFrame] = series[k - range.StartFrame];
                }
                // Smoothing width is 10 when the smoothed point is TechnicalHipsMiddleAnatomic,
                // otherwise 4.
                int num = (setting.SmoothedPoint == TrackingPointType.TechnicalHipsMiddleAnatomic) ? 10 : 4;
                // Smoothing happens in place in the buffer, using the setting's factor; the
                // remaining constants are the same for every setting.
                KernelSmoother.SmoothWithRobustFit(values, num, 1.0, setting.Factor, 2, 6, 0.25);
                for (int l = range.StartFrame; l < range.EndFrame; l++)
                {
                    // The set list is indexed by absolute frame, while the buffer uses the offset
                    // from the start frame.
                    TrackingSession key = exercise.GetSets()[l];
                    Dictionary<TrackingPointType, TrackedValue> dictionary;
                    if (!framePoints.TryGetValue(key, out dictionary))
                    {
                        // The first value written for a set creates its inner dictionary, and
                        // later settings add to that same dictionary.
                        dictionary = new Dictionary<TrackingPointType, TrackedValue>();
                        framePoints[key] = dictionary;
                    }
                    // Writing by indexer overwrites any value already stored for this point type
                    // in the set.
                    dictionary[setting.SmoothedPoint] = values[l - range.StartFrame];
                }
            }
        }
    }
    public static void ComputeTechnicalPoints(TrackingPointEvaluator evaluator, Gallabex.CapturedData.Record record, Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> framePoints, CancellationToken cancellationToken)
    {
        foreach (ExerciseRecord exercise in record.Exercises)
        {
            cancellationToken.ThrowIfCancellationRequested();
            TrackingPointSmoothing.SmoothingSetting[] settings;
            if (!TrackingPointSmoothing.exerciseSettings.TryGetValue(exercise.GetExerciseId(), out settings))
            {
                continue;
            }
            FrameRange range = new FrameRange(0, exercise.GetSetCount(), 1.0);
            for (int j = 0; j < settings.Length; j++)
            {
                TrackingPointSmoothing.SmoothingSetting setting = settings[j];
                // Every setting in the table has different raw and smoothed types, so this check
                // skips none of them; it only matters for a setting whose two types are the same.
                if (setting.RawPoint != setting.SmoothedPoint)
                {
                    IReadOnlyList<TrackedValue> series = evaluator.GetRangeSeries(setting.RawPoint, exercise, range, true);
                    for (int k = range.StartFrame; k < range.EndFrame; k++)
                    {
                        TrackingSession key = exercise.GetSets()[k];
                        Dictionary<TrackingPointType, TrackedValue> dictionary;
                        if (!framePoints.TryGetValue(key, out dictionary))
                        {
                            dictionary = new Dictionary<TrackingPointType, TrackedValue>();
                            framePoints[key] = dictionary;
                        }
                        // The raw value is stored under the smoothed type without any smoothing,
                        // replacing whatever that key held before.
                        dictionary[setting.SmoothedPoint] = series[k - range.StartFrame];
                    }
                }
            }
        }
    }
    /// <summary>
    /// Mutable value type, so every copy read from the table is independent of the static fields it
    /// was built from.
    /// </summary>
    private struct SmoothingSetting
    {
        public TrackingPointType RawPoint;
        public TrackingPointType SmoothedPoint;
        public double Factor;
    }
}
