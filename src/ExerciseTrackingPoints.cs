/*
 * Knows which tracking points each exercise uses. The static constructor builds one report object
 * for each of eight exercise kinds, using a default frame range and calibration, and keeps them in
 * a fixed list. GetTrackingPoints picks the reports whose exercise id matches and merges their
 * points. GetPrimaryPoint and IsSquatVariant are plain switches on the id that do not use that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

static class ExerciseTrackingPoints // Utilities for exercise workouts
{
    /// <summary>
    /// Built once in the static constructor and never changed afterwards.
    /// </summary>
    private static readonly IReadOnlyList<ExerciseReportBase> exercises;

    #region Construction

    static ExerciseTrackingPoints()
    {
        var range = default(FrameRange);

        var calibration = default(SideBendExercise.SideBendCalibration);

        var allExercises =
            new List<ExerciseReportBase>
            {
                new PostureAnalyzer2(ref range),
                new SideBendExercise(ref calibration),
                SquatAssessment.Create(ref range, true),
                SquatLeftAssessment.Create(ref range, true),
                SquatRightKneeAssessment.Create(ref range, true),
                BalanceExercise.CreateLeftVariant(ref range),
                StandStillFaceView.Create(ref range),
                BalanceExercise.CreateRightVariant(ref range),
            };

        exercises = allExercises.AsReadOnly();
    }

    #endregion

    #region Methods

    public static IReadOnlyCollection<TrackingPointType> GetTrackingPoints(ExerciseId id)
    {
        var matching = exercises.Where(_ => _.GetExerciseId() == id);

        Func<ExerciseReportBase, IEnumerable<TrackingPointType>> selector = _ => _.GetTrackingPoints();
        
        // The HashSet drops points shared by several matching reports. An id that no report
        // carries gives an empty set.
        var result = new HashSet<TrackingPointType>(matching.SelectMany(selector));

        return result;
    }

    public static TrackingPointType? GetPrimaryPoint(ExerciseId id)
    {
        switch (id)
        {
            case ExerciseId.StandStillFaceView:
            case ExerciseId.SideBend:
            case ExerciseId.Squat:
                {
                    return TrackingPointType.AnklesMiddleAnatomic;
                }

            case ExerciseId.SquatLeft:
            case ExerciseId.BalanceLeftLeg:
                {
                    return TrackingPointType.AnkleLeftAnatomic;
                }

            case ExerciseId.SquatRight:
            case ExerciseId.BalanceRightLeg:
                {
                    return TrackingPointType.AnkleRightAnatomic;
                }
        }

        // Any id not listed above gets null, for example StandStillSideView.
        var none = default(TrackingPointType?);

        return none;
    }

    public static bool IsSquatVariant(ExerciseId id)
    {
        switch (id)
        {
            case ExerciseId.SideBend:
            case ExerciseId.Squat:
            case ExerciseId.SquatLeft:
            case ExerciseId.SquatRight:
            // This list also covers SideBend and StandStillSideView, so the answer comes from
            // these cases rather than from the method's name.
            case ExerciseId.StandStillSideView:
                {
                    return true;
                }
        }

        return false;
    }

    #endregion
}
