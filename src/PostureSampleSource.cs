using System.Collections.Generic;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// Liefert die Tracking-Point-Werte einer Exercise aus der aufgezeichneten Session
/// </summary>
internal sealed class PostureSampleSource : ITrackingPointSource
{
    /// <summary>Das Objekt, das die Tracking-Points auswertet</summary>
    private readonly TrackingPointEvaluator mPersonTrackingPointSet;

    /// <summary>Die aufgezeichneten Frames der Exercise</summary>
    private readonly IReadOnlyList<TrackingSession> mHeadTrackingPoints;

    /// <summary>Die Tracking-Points, die für die Exercise verwendet werden</summary>
    private readonly HashSet<TrackingPointType> mUsedTrackingPointTypes;

    /// <summary>
    /// Erstellt ein neues PostureSampleSource-Objekt.
    /// </summary>
    /// <param name="pPersonTrackingPointSet">Das auswertende Objekt</param>
    /// <param name="pExerciseId">Die ID der Exercise</param>
    public PostureSampleSource(TrackingPointEvaluator pPersonTrackingPointSet, ExerciseId pExerciseId)
    {
        this.mPersonTrackingPointSet = pPersonTrackingPointSet;

        // Stays null when there is no record, no exercise list or no exercise with this ID;
        // SingleOrDefault throws if two exercises share the ID.
        this.mHeadTrackingPoints = pPersonTrackingPointSet.GetCapturedRecord()?.Exercises?
                                       .SingleOrDefault(bLeg => bLeg.GetExerciseId() == pExerciseId)?
                                       .GetSets();

        this.mUsedTrackingPointTypes = new HashSet<TrackingPointType>(ExerciseTrackingPoints.GetTrackingPoints(pExerciseId));
    }

    #region TrackingPoints

    /// <summary>
    /// Ruft die von der Exercise verwendeten Tracking-Point-Typen ab.
    /// </summary>
    public IEnumerable<TrackingPointType> GetTrackingPointTypes() => this.mUsedTrackingPointTypes;

    /// <inheritdoc/>
    public TrackedValue? GetTrackedValue(TrackingPointType pType, int pFrameIndex)
    {
        // Without recorded frames every lookup yields null.
        if (this.mHeadTrackingPoints == null)
            return null;

        // An index outside the recorded frames yields null instead of throwing.
        if (pFrameIndex < 0 | pFrameIndex >= this.mHeadTrackingPoints.Count)
            return null;

        // Types the exercise does not use yield null even when they were recorded.
        if (!this.mUsedTrackingPointTypes.Contains(pType))
            return null;

        return this.mPersonTrackingPointSet.Evaluate(pType, this.mHeadTrackingPoints[pFrameIndex], true);
    }

    #endregion
}
