/*
 * Tracking setup for yield measurements that reports no tracking point types, while asking for the
 * points of any type throws.
 */
using System;
using System.Collections.Generic;
using Gallabex.PostureAssessment.TrackingPoints;

internal sealed class YieldTrackingPointsTestSetup : ExerciseTrackingBase {
    public override IReadOnlyList<TrackingPointType> GetTrackingPointTypes() {
        return new List<TrackingPointType>();
    }
    public override IReadOnlyList<Vector32> GetTrackingPoints(ExerciseDataCache record,
        TrackingPointType trajectoryId) {
        // Fails on every call, whatever record and type are passed.
        throw new ApplicationException("What does it mean to add assessments to yield measurements?");
    }
}
