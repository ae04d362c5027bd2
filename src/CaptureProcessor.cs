/*
 * Prepares a captured record for posture assessment and then runs the assessment over it. The
 * constructor interpolates the record if it lacks a first keyframe and wraps it in a
 * TrackingPointEvaluator. Run then assigns frame ranges to each known exercise, and only
 * afterwards runs the analysis pipeline, which reads those ranges. When tracking points are
 * already stored with the record, they are reused and transformed by any stored calibration
 * instead of being computed again. Two stored flags choose between alternative smoothing and
 * assessment steps, and every path ends with the evaluator's cache holding the resulting
 * tracking-point series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>Controls all logic for the assessment of a capture rCapturedData.</summary>
public sealed class CaptureProcessor
{
    private static readonly Logger log = new Logger( StringTable.Resolve( 1922774599 ) );
    /// <summary>
    /// Holds the two named boolean flags that are read and written below; because it is static, a
    /// change made through it applies to every instance.
    /// </summary>
    public static readonly RegistrySettingsStore sessionFlagStore = new RegistrySettingsStore( StringTable.Resolve( 1922774599 ), true );
    private static bool exportKeyExercisesDefault = false;
    /// <summary>
    /// RunPipeline checks this before analysis; only when it is true are the key exercises passed
    /// to PostureExporter and the export flag handed to the posture assessment.
    /// </summary>
    private static bool exportKeyExercises = exportKeyExercisesDefault;

    private readonly Record record;
    private readonly TrackingPointEvaluator context;
    /// <summary>
    /// Stays null until AssignExercises creates a fresh set of ranges, so RunPipeline must not run
    /// before EnsureExercisesAssigned.
    /// </summary>
    private ExerciseRanges results;


    /// <summary>Initialize a instance for the given CapturedData.</summary>
    /// <param name="record">Instance of the CapturedData to be assessed.</param>
    public CaptureProcessor( Record record )
    {
        this.record = record;
        if( !RecordInterpolator.HasFirstKeyframe( record ) )
            RecordInterpolator.ProcessRecord( record );

        // The evaluator is built only after interpolation, so it wraps the record in its processed
        // state.
        context = new TrackingPointEvaluator( record );
    }

    public TrackingPointEvaluator GetContext()
    {
        return context;
    }

    public ExerciseRanges GetResults()
    {
        return results;
    }

    private void SetResults( ExerciseRanges value )
    {
        results = value;
    }

    /// <summary>Validate the given capture rCapturedData.</summary>
    /// <param name="cancel">Token to cancel validation.</param>
    /// <exception cref="OperationCanceledException">Operation has been cancelled by the given token.</exception>
    /// <exception cref="ApplicationException">The rCapturedData is not valid for assessment.</exception>
    public void Run( CancellationToken cancel )
    {
        // Order matters: assignment creates the results object that RunPipeline reads, and it
        // throws before any analysis starts if the exercises do not classify.
        EnsureExercisesAssigned ();
        RunPipeline ( cancel );
    }

    /// <summary>Validate the given CapturedData.</summary>
    /// <exception cref="ApplicationException">The CapturedData is not valid for assessment.</exception>
    public void EnsureExercisesAssigned()
    {
        // The placement variable is passed by reference through every classifier in
        // AssignExercises, so each classifier sees the value left by the one before it.
        Placement placement = GetContext().GetPrimaryTransform();
        if( !AssignExercises( record, ref placement ) )
            throw new ApplicationException( "Exercises are not suitable for actual assessment of the Vibe app!" );
    }
    
    /// <summary>Gets or sets a value indicating whether repetitions counting just by movement level is enabled.</summary>
    public static bool IsFirstFlagSet()
    {
        // Read from the store on every call; RunPipeline uses it to choose AssessExercise over
        // CalibrateSurfaces.
        return sessionFlagStore.LoadValue( true, "SquatCountRepsByMovementLevel" );
    }

    /// <summary>Gets or sets a value indicating whether repetitions counting just by movement level is enabled.</summary>
    public static void SetFirstFlag( bool value )
    {
        sessionFlagStore.SaveValue( value, "SquatCountRepsByMovementLevel" );
    }

    /// <summary>Gets or sets a value indicating whether the left right esimation for an asymmetric state during squats is enabled.</summary>
    public static bool IsSecondFlagSet()
    {
        // Read on every call; RunPipeline passes it to AnalyzeExercise and also uses it to choose
        // smoothing over technical-point computation.
        return sessionFlagStore.LoadValue( true, "SquatLeftRightEstimatorActive" );
    }

    /// <summary>Gets or sets a value indicating whether the left right esimation for an asymmetric state during squats is enabled.</summary>
    public static void SetSecondFlag( bool value )
    {
        sessionFlagStore.SaveValue( value, "SquatLeftRightEstimatorActive" );
    }

    /// <summary>Validate the given capture assessment.</summary>
    /// <param name="cancel">Token to cancel validation.</param>
    /// <exception cref="OperationCanceledException">Operation has been cancelled by the given token.</exception>
    /// <exception cref="ApplicationException">The assessment has an unknown exercise type.</exception>
    public void RunPipeline( CancellationToken cancel )
    {
        // Segment averages are computed on every run, before the check below, so they are
        // refreshed even when stored tracking points make the rest of the pipeline unnecessary.
        ExerciseAnalyzer.ComputeSegmentAverage( GetContext(), record, GetResults() );
        // When the record carries stored joint states, those states fill and lock the evaluator's
        // cache, and all the analysis below is skipped.
        if( !LoadStoredTrackingPoints( GetContext(), record ) )
        {
            // AnalyzeExercise fills this dictionary, and the same instance is then passed to the
            // smoothing and assessment steps.
            Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> trackingPoints = new Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>>();

            bool exportKeys = exportKeyExercises;
            if( exportKeys )
                PostureExporter.ProcessKeyExercises( record );

            ExerciseAnalyzer.AnalyzeExercise( GetContext(), record, GetResults(), IsSecondFlagSet(), trackingPoints, cancel );

            if( IsSecondFlagSet() )
            {
                // The series is published to the evaluator before smoothing here and before
                // AssessExercise below; the technical-point and calibration branches run without
                // that refresh.
                GetContext().SetSeriesCache( trackingPoints );
                TrackingPointSmoothing.SmoothExercisePoints( GetContext(), record, trackingPoints, cancel );
            }
            else
                TrackingPointSmoothing.ComputeTechnicalPoints( GetContext(), record, trackingPoints, cancel );

            if( IsFirstFlagSet() )
            {
                GetContext().SetSeriesCache( trackingPoints );
                PostureAnalyzer.AssessExercise( GetContext(), record, GetResults(), exportKeys, trackingPoints, cancel );
            }
            else
                PostureAnalyzer.CalibrateSurfaces( GetContext(), record, GetResults(), trackingPoints, cancel );

            // Publishing the dictionary once more after all steps leaves the cache holding the
            // final series, whichever branches ran.
            GetContext().SetSeriesCache( trackingPoints );
        }
    }
    
    /// <summary>
    /// Returns false only when the record has no stored joint states. Otherwise it fills the cache,
    /// applying calibration when present, locks the cache and returns true.
    /// </summary>
    private static bool LoadStoredTrackingPoints( TrackingPointEvaluator evaluator, Record capture )
    {
        Tuple <Dictionary<TrackingPointType, Vector32>, double> calibration;
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> storedPoints = CapturedDataExtensions.GetJointStates( capture );
        if( storedPoints == null )
            return false;
        calibration = CapturedDataExtensions.GetCalibration( capture );
        // Missing calibration, no offsets or a zero reference scale all mean the stored points are
        // used unchanged; the zero check also keeps the division below from dividing by zero.
        if( calibration == null || calibration.Item1.Count == 0 || calibration.Item2 == 0.0 )
            evaluator.SetSeriesCache( storedPoints );
        else
        {
            // Offsets are rescaled from the calibration's reference scale to the evaluator's
            // scale. For example, with an evaluator scale of 2.0 and a stored scale of 1.0, an
            // offset of (0, 0, 0.05) becomes (0, 0, 0.1).
            double scale = evaluator.GetScaleFactor() / calibration.Item2;
            Dictionary<TrackingPointType, Vector32> offsets = new Dictionary<TrackingPointType, Vector32>();
            foreach( var offsetEntry in calibration.Item1 )
                offsets[offsetEntry.Key] = scale * offsetEntry.Value;

            Placement primary = evaluator.GetPrimaryTransform();
            {
                Placement secondary = evaluator.GetSecondaryTransform();
                Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> transformed;

                transformed = new Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>>();
                // New dictionaries are built here, so the dictionaries obtained from the record
                // are not modified.
                foreach( var sessionEntry in storedPoints )
                {
                    Dictionary<TrackingPointType, TrackedValue> points;

                    points = new Dictionary<TrackingPointType, TrackedValue>();
                    foreach( var pointEntry in sessionEntry.Value )
                    {
                        Vector32 offset;
                        // A point that has an offset is moved by the primary placement, shifted by
                        // the scaled offset, then moved by the secondary placement, and keeps its
                        // tracking state. Points without an offset are copied as they are.
                        if( offsets.TryGetValue( pointEntry.Key, out offset ) )
                            points[pointEntry.Key] = new TrackedValue( pointEntry.Value.Tracking, secondary.Apply( primary.Apply( pointEntry.Value.Value ) + offset ) );
                        else
                            points[pointEntry.Key] = pointEntry.Value;
                    }

                    transformed[sessionEntry.Key] = points;
                }

                evaluator.SetSeriesCache( transformed );
            }
        }

        // Both branches reach this line, so the cache is locked whether or not calibration was
        // applied.
        evaluator.SetCacheLocked( true );

        return true;
    }

    /// <summary>
    /// Finds the span of set indices that have stored joint states, from the first such set to the
    /// last, with the end exclusive. For sets A, B, C and D with only B and C stored, the result is
    /// (1, 3). With no stored states, or none that match, the span covers all sets starting from 0.
    /// </summary>
    private FrameRange GetFrameRange( Record capture, ExerciseRecord exercise )
    {
        int first;
        int last;
        Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> storedPoints;
        // Uses the computed rate, and falls back to the exercise weight when ComputeRate returns
        // null.
        double rate = exercise.ComputeRate() ?? exercise.Weight;

        storedPoints = CapturedDataExtensions.GetJointStates( capture );
        if( storedPoints != null )
        {
            for( first = 0; first < exercise.GetSetCount(); ++first )
            {
                if( storedPoints.ContainsKey( exercise.GetSets()[first] ) )
                {
                    last = exercise.GetSetCount();
                    // Scans backwards from the last set and stops at first at the latest, because
                    // that set is known to be stored; so last never drops below first.
                    while( last-- > first )
                    {
                        if( storedPoints.ContainsKey( exercise.GetSets()[last] ) )
                            break;
                    }

                    return new FrameRange( first, last + 1, rate );
                }
            }
        }
        
        return new FrameRange( 0, exercise.GetSetCount(), rate );
    }

    /// <summary>
    /// Returns false only when a squat or side bend exercise is present and fails its check. A
    /// failing optional exercise just gets an empty range, and absent exercises keep the values the
    /// new ExerciseRanges gives them.
    /// </summary>
    private bool AssignExercises( Record capture, ref Placement placement )
    {
        // A fresh results object is created on every call, so ranges from an earlier assignment
        // never carry over.
        SetResults( new ExerciseRanges() );

        ExerciseRecord squat;
        // SingleOrDefault throws if the record holds more than one exercise with this id; each
        // lookup below behaves the same way.
        squat = capture.Exercises.SingleOrDefault( p => p.GetExerciseId() == ExerciseId.Squat );
        if( squat != null )
        {
            // The out argument writes straight into the results field, so the classified range
            // stays there even when the check fails and false is returned.
            if( ExerciseEvaluator.ClassifySquatLeg( squat, ref placement, out GetResults().Squat, GetFrameRange( capture, squat ) ) != ExerciseId.Squat )
                return false;
        }

        ExerciseRecord squatLeft;
        squatLeft = capture.Exercises.SingleOrDefault( p => p.GetExerciseId() == ExerciseId.SquatLeft );
        if( squatLeft != null )
        {
            // Unlike the squat, a mismatch here lets assignment continue and clears only this
            // range.
            if( ExerciseEvaluator.ClassifySquatLeg( squatLeft, ref placement, out GetResults().SquatLeft, GetFrameRange( capture, squatLeft ) ) != ExerciseId.SquatLeft )
                GetResults().SquatLeft = FrameRange.Empty;
        }

        ExerciseRecord squatRight;
        squatRight = capture.Exercises.SingleOrDefault( p => p.GetExerciseId() == ExerciseId.SquatRight );
        if( squatRight != null )
        {
            if( ExerciseEvaluator.ClassifySquatLeg( squatRight, ref placement, out GetResults().SquatRight, GetFrameRange( capture, squatRight ) ) != ExerciseId.SquatRight )
                GetResults().SquatRight = FrameRange.Empty;
        }

        ExerciseRecord standStill;
        standStill = capture.Exercises.SingleOrDefault( p => p.GetExerciseId() == ExerciseId.StandStillFaceView );
        if( standStill != null )
            GetResults().StandStillFaceView = GetFrameRange( capture, standStill ); // Not required therefore no return.

        ExerciseRecord balanceLeft;
        balanceLeft = capture.Exercises.SingleOrDefault( p => p.GetExerciseId() == ExerciseId.BalanceLeftLeg );
        if( balanceLeft != null )
        {
            // Balance exercises use their own classifier but follow the same rule: a mismatch
            // empties the range without failing the assignment.
            if( ExerciseEvaluator.ClassifyBalanceLeg( balanceLeft, ref placement, out GetResults().BalanceLeftLeg, GetFrameRange( capture, balanceLeft ) ) != ExerciseId.BalanceLeftLeg )
                GetResults().BalanceLeftLeg = FrameRange.Empty;
        }

        ExerciseRecord balanceRight;
        balanceRight = capture.Exercises.SingleOrDefault( p => p.GetExerciseId() == ExerciseId.BalanceRightLeg );
        if( balanceRight != null )
        {
            if( ExerciseEvaluator.ClassifyBalanceLeg( balanceRight, ref placement, out GetResults().BalanceRightLeg, GetFrameRange( capture, balanceRight ) ) != ExerciseId.BalanceRightLeg )
                GetResults().BalanceRightLeg = FrameRange.Empty;
        }

        ExerciseRecord sideBend;
        sideBend = capture.Exercises.SingleOrDefault( p => p.GetExerciseId() == ExerciseId.SideBend );
        // The side bend check fills both side ranges plus the repetition count and target in one
        // call, and a failure fails the whole assignment, as with the squat.
        if( sideBend != null && !ExerciseEvaluator.TryGetSideBendOffset( sideBend, ref placement, out GetResults().SideBendLeft, out GetResults().SideBendRight, out GetResults().RepCount, out GetResults().RepTarget, GetFrameRange( capture, sideBend ) ) )
            return false;

        return true;
    }
}
