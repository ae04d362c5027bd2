/*
 * Builds and holds one set of exercise analyzers for a recorded session, plus per-exercise failure
 * reasons and easy-mode flags read from that record. The constructor first takes the floor plane
 * and primary transform from the evaluator. It then creates the analyzers from the ranges,
 * creating the optional ones only when their range is not empty. It applies the session to every
 * analyzer that exists, and last indexes the record's exercises by id. A static flag shared by
 * every instance is read once, at construction, as the isEasy argument, so SetEnabled only affects
 * bundles built after it is called.
 */
#pragma warning disable 1718
#pragma warning disable 659

namespace Gallabex.PostureAssessment
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BaseDataTypes;
    using CapturedData;
    using TrackingPoints;

    public sealed class AssessmentBundle
    {
        /// <summary>
        /// Each mode maps to one ExerciseId in IsModeActive; StandStill and BalanceTwoLegs both map
        /// to StandStillFaceView.
        /// </summary>
        public enum AssessmentMode
        {
            StandStill,
            SideBend,
            SquatTwoLegs,
            SquatLeft,
            SquatRight,
            BalanceTwoLegs,
            BalanceLeft,
            BalanceRight,
        }

        private readonly PostureAnalyzer2 standStillMovement;
        private readonly SideBendExercise sideBendMovement;
        private readonly SquatAssessment squatMovement;
        private readonly SquatLeftAssessment squatLeftMovement;
        private readonly SquatRightKneeAssessment squatRightMovement;
        private readonly StandStillFaceView faceViewMovement;
        private readonly BalanceExercise legBalanceLeftMovement;
        private readonly BalanceExercise legBalanceRightMovement;

        /// <summary>
        /// Holds the non-null analyzers in the fixed order listed in the constructor; lookups by
        /// ExerciseId filter this list, so that order also decides result order.
        /// </summary>
        private readonly IReadOnlyList<ExerciseReportBase> allMovements;

        /// <summary>
        /// Filled from record.Exercises rather than from the analyzers, so an id can have failure
        /// reasons even when its analyzer was not created.
        /// </summary>
        private readonly Dictionary<ExerciseId, HashSet<ExerciseFailureReason>> allFailureReasons;
        private readonly Dictionary<ExerciseId, bool> isEasyMode;

        private readonly PlaneEquation sessionInfo;
        private readonly Placement deviceInfo;

        public AssessmentBundle(Record record, TrackingPointEvaluator evaluator, ExerciseRanges ranges)
        {
            sessionInfo = evaluator.GetFloorPlane();
            deviceInfo = evaluator.GetPrimaryTransform();

            // Uses the same StandStillFaceView range that faceViewMovement is created from further
            // down.
            standStillMovement = new PostureAnalyzer2(ref ranges.StandStillFaceView);
            var calibration = new SideBendExercise.SideBendCalibration
            {
                leftCalibration = ranges.SideBendLeft,
                leftLimit = ranges.RepCount,
                rightCalibration = ranges.SideBendRight,
                rightLimit = ranges.RepTarget,
            };
            sideBendMovement = new SideBendExercise(ref calibration);

            // Read once here, so later SetEnabled calls do not change analyzers already built by
            // this bundle.
            var isEasy = IsEnabled();

            squatMovement = SquatAssessment.Create(ref ranges.Squat, isEasy);
            // An empty range leaves the field null; the matching Has method then returns false and
            // allMovements drops the entry.
            squatLeftMovement = ranges.SquatLeft.IsEmpty() ? null : SquatLeftAssessment.Create(ref ranges.SquatLeft, isEasy);
            squatRightMovement = ranges.SquatRight.IsEmpty() ? null : SquatRightKneeAssessment.Create(ref ranges.SquatRight, isEasy);
            legBalanceLeftMovement = ranges.BalanceLeftLeg.IsEmpty() ? null : BalanceExercise.CreateLeftVariant(ref ranges.BalanceLeftLeg);
            faceViewMovement = StandStillFaceView.Create(ref ranges.StandStillFaceView);
            legBalanceRightMovement = ranges.BalanceRightLeg.IsEmpty() ? null : BalanceExercise.CreateRightVariant(ref ranges.BalanceRightLeg);

            allMovements = new ExerciseReportBase[]
            {
                standStillMovement, sideBendMovement, squatMovement,
                squatLeftMovement, squatRightMovement, faceViewMovement,
                legBalanceLeftMovement, legBalanceRightMovement,
            }.Where(a => a != null).ToList().AsReadOnly();

            // Runs after allMovements is built, so only analyzers that exist receive the session.
            foreach (var movement in allMovements)
            {
                movement.ApplySession(record, evaluator);
            }

            allFailureReasons = new Dictionary<ExerciseId, HashSet<ExerciseFailureReason>>();
            isEasyMode = new Dictionary<ExerciseId, bool>();
            foreach (ExerciseRecord exercise in record.Exercises)
            {
                // Dictionary.Add throws ArgumentException on a repeated key, so each exercise id
                // may appear at most once in the record.
                allFailureReasons.Add(exercise.GetExerciseId(), exercise.GetFailureReasons());
                isEasyMode.Add(exercise.GetExerciseId(), exercise.GetExerciseMode() == ExerciseMode.Easy);
            }
        }

        /// <summary>
        /// Static, so the value is shared by all bundles; it starts as true.
        /// </summary>
        private static bool is2DAssessment = true;

        public static bool IsEnabled()
        {
            return is2DAssessment;
        }

        public static void SetEnabled(bool way)
        {
            is2DAssessment = way;
        }

        /// <summary>
        /// Returns null both when the id is absent and when its set is empty. For example,
        /// SquatLeft with zero reasons gives null, not an empty set, so callers only need a null
        /// check.
        /// </summary>
        private HashSet<ExerciseFailureReason> GetFailureReasons(ExerciseId type)
        {
            if (!allFailureReasons.TryGetValue(type, out var r) || r.Count == 0)
            {
                return null;
            }

            return r;
        }

        /// <summary>
        /// An id missing from the record counts as not easy.
        /// </summary>
        private bool GetIsEasy(ExerciseId type)
        {
            if (!isEasyMode.TryGetValue(type, out var r))
            {
                return false;
            }

            return r;
        }

        public PlaneEquation GetSessionInfo()
        {
            return sessionInfo;
        }

        public Placement GetDeviceInfo()
        {
            return deviceInfo;
        }

        /// <summary>
        /// Comes only from the stand-still analyzer; no other analyzer contributes.
        /// </summary>
        public double GetMotionMetric()
        {
            return standStillMovement.ComputeTotalDeviation();
        }

        public IReadOnlyList<ExerciseReportBase> GetComponents()
        {
            return allMovements;
        }

        public ITrackingPointSource GetTrackedPoints(ExerciseId type)
        {
            // The cast to ITrackingPointSource treats each analyzer as a point source. Zero
            // matches give null and one match is returned as is. Two or more analyzers with the
            // same id are wrapped together in a CombinedTrackedPointsCache.
            var movements = allMovements.Where(a => a.GetExerciseId() == type).ToArray<ITrackingPointSource>();

            switch (movements.Length)
            {
                case 0:
                    return null;
                case 1:
                    return movements[0];
                default:
                    return new CombinedTrackedPointsCache(movements);
            }
        }

        /// <summary>
        /// Retrieves all non-empty frame ranges of an exercise, ordered by start frame.
        /// </summary>
        public IReadOnlyList<FrameRange> GetOrderedResults(ExerciseId type)
        {
            // OrderBy is a stable sort, so ranges with equal StartFrame keep analyzer order, then
            // the order of each analyzer's records.
            return allMovements
                .Where(a => a.GetExerciseId() == type)
                .SelectMany(a => a.GetTypedRecords())
                .Select(a => a.Value)
                .Where(a => !a.IsEmpty())
                .OrderBy(a => a.StartFrame)
                .ToArray();
        }

        /// <summary>
        /// Calls Reset on every record of every analyzer in allMovements; it runs no analysis
        /// itself.
        /// </summary>
        public void ExecuteAll()
        {
            foreach (var movement in GetComponents())
            {
                foreach (var analyzation in movement.GetRecords())
                {
                    analyzation.Reset();
                }
            }
        }

        public PostureAnalyzer2 GetStandStill()
        {
            return standStillMovement;
        }

        public SideBendExercise GetSideBend()
        {
            return sideBendMovement;
        }

        public SquatAssessment GetSquat()
        {
            return squatMovement;
        }

        public SquatLeftAssessment GetSquatLeft()
        {
            return squatLeftMovement;
        }

        /// <summary>
        /// True exactly when the SquatLeft range was non-empty at construction.
        /// </summary>
        public bool HasSquatLeft()
        {
            return squatLeftMovement != null;
        }

        /// <summary>
        /// Looks the id up in the record's failure data, so the result can be non-null even when
        /// HasSquatLeft is false.
        /// </summary>
        public HashSet<ExerciseFailureReason> GetSquatLeftFailures()
        {
            return GetFailureReasons(ExerciseId.SquatLeft);
        }

        public SquatRightKneeAssessment GetSquatRight()
        {
            return squatRightMovement;
        }

        public bool HasSquatRight()
        {
            return squatRightMovement != null;
        }

        public HashSet<ExerciseFailureReason> GetSquatRightFailures()
        {
            return GetFailureReasons(ExerciseId.SquatRight);
        }

        public StandStillFaceView GetStandStillFaceView()
        {
            return faceViewMovement;
        }

        public BalanceExercise GetBalanceLeft()
        {
            return legBalanceLeftMovement;
        }

        public bool HasBalanceLeft()
        {
            return legBalanceLeftMovement != null;
        }

        public HashSet<ExerciseFailureReason> GetBalanceLeftFailures()
        {
            return GetFailureReasons(ExerciseId.BalanceLeftLeg);
        }

        public BalanceExercise GetBalanceRight()
        {
            return legBalanceRightMovement;
        }

        public bool HasBalanceRight()
        {
            return legBalanceRightMovement != null;
        }

        public HashSet<ExerciseFailureReason> GetBalanceRightFailures()
        {
            return GetFailureReasons(ExerciseId.BalanceRightLeg);
        }

        /// <summary>
        /// Reports the record's easy-mode flag for the mapped exercise; an id absent from the
        /// record gives false.
        /// </summary>
        public bool IsModeActive(AssessmentMode type)
        {
            switch (type)
            {
                case AssessmentMode.StandStill:
                case AssessmentMode.BalanceTwoLegs:
                    return GetIsEasy(ExerciseId.StandStillFaceView);
                case AssessmentMode.SideBend:
                    return GetIsEasy(ExerciseId.SideBend);
                case AssessmentMode.SquatTwoLegs:
                    return GetIsEasy(ExerciseId.Squat);
                case AssessmentMode.SquatLeft:
                    return GetIsEasy(ExerciseId.SquatLeft);
                case AssessmentMode.SquatRight:
                    return GetIsEasy(ExerciseId.SquatRight);
                case AssessmentMode.BalanceLeft:
                    return GetIsEasy(ExerciseId.BalanceLeftLeg);
                case AssessmentMode.BalanceRight:
                    return GetIsEasy(ExerciseId.BalanceRightLeg);
            }

            // Reached only for values outside the declared members, such as an integer cast to
            // AssessmentMode.
            throw new ArgumentOutOfRangeException("type", string.Format("We need to cover: ExerciseTypeType.{0} in here", type));
        }
    }
}
