using System;
using System.Collections.Generic;
using System.Linq;

using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// Restricts an original <see cref="ITrackingPointSource"/> to a set of tracking points
/// and a range of percentiles.
/// </summary>
internal sealed class FilteredTrackingSource : ITrackingPointSource
{
    private readonly ITrackingPointSource _originalFrame;
    private readonly int _minPercentile;
    private readonly int _maxPercentile;
    private readonly IReadOnlyCollection<TrackingPointType> _validTrackingPoints;


    /// <summary>
    /// Create a <see cref="ITrackingPointSource"/> from another <see cref="ITrackingPointSource"/>, applying
    /// the given tracking points and percentile range.
    /// </summary>
    /// <param name="originalFrame">Source frame</param>
    /// <param name="validTrackingPoints">Tracking points to consider.  if <c>null</c>, all tracking points are used.</param>
    /// <param name="minPercentile">Minimum percentile to include</param>
    /// <param name="maxPercentile">Maximum percentile to include</param>
    public FilteredTrackingSource(ITrackingPointSource originalFrame, IReadOnlyCollection<TrackingPointType> validTrackingPoints = null, int minPercentile = 0, int maxPercentile = int.MaxValue)
    {
        this._originalFrame = originalFrame;
        this._validTrackingPoints = validTrackingPoints;
        this._minPercentile = minPercentile;
        this._maxPercentile = maxPercentile;
    }


    /// <summary>
    /// A null point set falls back to the source's own points, so this never returns null unless
    /// the source does.
    /// </summary>
    public IEnumerable<TrackingPointType> GetTrackingPointTypes() => _validTrackingPoints ?? _originalFrame.GetTrackingPointTypes();


    /// <summary>
    /// Get the value of the tracking point at the given percentile from the source frame.
    /// </summary>
    /// <param name="trackingPoint"><see cref="TrackingPointType"/> queried</param>
    /// <param name="percentile">Percentile queried</param>
    /// <returns>The value, or <c>null</c> if the tracking point or the percentile is excluded</returns>
    public TrackedValue? GetTrackedValue(TrackingPointType trackingPoint, int percentile)
    {
        // With no point set, the null-conditional gives null rather than false, so every point
        // passes.
        if (_validTrackingPoints?.Contains(trackingPoint) == false) return null;
        // Both bounds are inclusive; the defaults reject only negative percentiles.
        if (percentile < _minPercentile || _maxPercentile < percentile) return null;

        return _originalFrame.GetTrackedValue(trackingPoint, percentile);
    }
}
