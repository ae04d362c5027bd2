/*
 * Tracks one chosen tracking point. Its type list holds only that point, and its exercise points
 * are the cache's window frames for this exercise and that point.
 */
using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

internal sealed class SingleTrackingPointSource : ExerciseTrackingBase
{
	#region Überschriebene Funktionen

	public TrackingPointType TrackingPoint;

	public AxisChoice Filter;

	public override IReadOnlyList<TrackingPointType> GetTrackingPointTypes()
	{ 
		// Builds a new one-element list on every call.
		var types = new List<TrackingPointType>();
		var source = this;
		
		types.Add(source.TrackingPoint);

		return types;
	}

	public IReadOnlyList<Vector32> GetExercisePoints(ExerciseDataCache cache)
	{
		var exercise = this.exerciseId;
		var trackingPoint = this.TrackingPoint;

		var frames = cache.GetWindowFrames(exercise, trackingPoint);

		return frames;
	}
	#endregion
}
