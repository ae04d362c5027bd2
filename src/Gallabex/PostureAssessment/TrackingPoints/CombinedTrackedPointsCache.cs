/*
 * Combines several tracking point sources into one, answering each lookup from the first source,
 * in construction order, that returns a value. The constructor copies the given array and computes
 * the union of all sources' point types once, so later changes to the caller's array have no
 * effect, and types outside that union return null without any source being queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallabex.PostureAssessment.TrackingPoints
{
    internal sealed class CombinedTrackedPointsCache : ITrackingPointSource
    {
        private readonly HashSet<TrackingPointType> trackedPointsAvailable;
        private readonly ITrackingPointSource[] trackedPointsMap;


        public CombinedTrackedPointsCache(params ITrackingPointSource[] trackedPointsMap)
        {
            this.trackedPointsMap = (ITrackingPointSource[])trackedPointsMap.Clone();
            Func<ITrackingPointSource, IEnumerable<TrackingPointType>> clonedTrackedPointsMap
                = pointCacheMap => pointCacheMap.GetTrackingPointTypes();
            trackedPointsAvailable = new HashSet<TrackingPointType>(
                this.trackedPointsMap.SelectMany(clonedTrackedPointsMap));
        }

        public IEnumerable<TrackingPointType> GetTrackingPointTypes() => trackedPointsAvailable;


        public TrackedValue? GetTrackedValue(TrackingPointType type, int subject)
        {
            if (!trackedPointsAvailable.Contains(type))
            {
                return null;
            }

            // Order decides conflicts: an earlier source shadows later ones for the same type and
            // subject.
            foreach (var pointCache in trackedPointsMap)
            {
                TrackedValue? pos = pointCache.GetTrackedValue(type, subject);
                if (pos != null)
                {
                    return pos;
                }
            }

            return null;
        }
    }
}
