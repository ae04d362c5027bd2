/*
 * Holds a FrameRange given at construction and returns it as a lazy value tied to an exercise id;
 * Process does nothing and no tracking points are requested.
 */
using System.Collections.Generic;

using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

public sealed class ExerciseDefinition : LazyValue<FrameRange>
{
  private ExerciseId _exerciseId;
  private FrameRange _exResult;

  public ExerciseDefinition(string id, ExerciseId exerciseId, ref FrameRange exResult) : base(id)
  {
    _exerciseId = exerciseId;
    _exResult = exResult;
  }

  /// <summary>
  /// Same as the first constructor but with a fixed id string.
  /// </summary>
  public ExerciseDefinition(ExerciseId exerciseId, ref FrameRange exResult) : base("MovementId DoubleLegSquat")
  {
    _exerciseId = exerciseId;
    _exResult = exResult;
  }

  public override void Process(ExerciseDataCache cache) { }

  protected override FrameRange CreateValue() => _exResult;

  public override ExerciseId GetExerciseId() => _exerciseId;
  /// <summary>
  /// Each call returns a new, empty list.
  /// </summary>
  public override IReadOnlyList<TrackingPointType> GetTrackingPoints() => new List<TrackingPointType>();
}
