/*
 * Abstract lazily computed value bound to one exercise. The id and tracking points are fixed at
 * construction and returned by the overrides, and the cache that Process receives is kept in a
 * protected field.
 */
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;

public abstract class TrackedExercise<T> : LazyValue<T>
{
   private ExerciseId exerciseId;

   protected ExerciseDataCache frameSink;

   private IReadOnlyList<TrackingPointType> trackingPoints;

   public TrackedExercise(string name, ExerciseId exerciseId, IReadOnlyList<TrackingPointType> trackingPoints)
       : base(name)
   {
      this.exerciseId = exerciseId;
      frameSink = null;
      this.trackingPoints = trackingPoints;
   }

   public override void Process(ExerciseDataCache cache)
   {
      // frameSink stays null from construction until Process stores the cache here, and subclasses
      // can read it through this field.
      frameSink = cache;
   }

   public override ExerciseId GetExerciseId()
   {
      return exerciseId;
   }

   public override IReadOnlyList<TrackingPointType> GetTrackingPoints()
   {
      return trackingPoints;
   }
}
