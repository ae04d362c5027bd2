/*
 * Works out which plane to treat as the floor for a recorded session, then measures a body point's
 * offset and tilt against it. GetRecordFloor picks a stand-still exercise. TryGetPrimaryFloorPoint
 * then weighs the plane from the exercise source against one estimated from per-frame planes, with
 * an optional broader fallback controlled by a persisted flag. ComputeFloorError scores a
 * candidate plane by the lowest signed distance of two joints across frames. The TryMeasure
 * methods require a usable floor and a tracked block 0, then pass to TryComputeTiltAndOffset,
 * which sets both outputs to NaN and returns false whenever a measurement cannot be made.
 */
using System;
using System.Linq;
using Gallabex.CapturedData;
using Gallabex.BaseDataTypes;

namespace Gallabex.PostureAssessment
{
    static class FloorExtensions
    {
        /// <summary>
        /// Backing store for the fallback flag, created once when the class initializes and shared
        /// by every caller.
        /// </summary>
        static RegistrySettingsStore settingsStore = new RegistrySettingsStore(StringTable.Resolve(1922772662), true);
        /// <summary>
        /// Read once from the store at type initialization, defaulting to false so the broad-floor
        /// fallback is on unless a stored value says otherwise; volatile so a change made by
        /// SetFallbackDisabled on one thread is seen by TryGetPrimaryFloorPoint on another.
        /// </summary>
        static volatile bool fallbackDisabled = settingsStore.LoadValue(false, StringTable.Resolve(1922772640));

        public static bool GetFallbackDisabled()
        {
            return fallbackDisabled;
        }

        public static void SetFallbackDisabled(bool value)
        {
            // The in-memory flag is updated before saving, so the new value takes effect even if
            // persisting it throws.
            fallbackDisabled = value;
            settingsStore.SaveValue(value, StringTable.Resolve(1922772640));
        }

        /// <summary>
        /// Check if point is valid floor point
        /// </summary>
        public static bool IsUsableFloor(this PlaneEquation a)
        {
            // A plane counts as floor only when it is valid and its Y component is at least 0.1;
            // EstimateFloor and the per-frame measurements use this stricter test, while the
            // second-layer estimates check validity alone.
            return a.IsValid && a.Y >= 0.1;
        }

        public static PointSpread EstimateFloor(this ExerciseRecord an)
        {
            // Builds the spread from each set's first-layer plane, dropping those that fail
            // IsUsableFloor.
            return PointSpread.FromPoints(an.GetSets().Select(p => p.GetFirstLayer()).Where(a => a.IsUsableFloor()));
        }

        public static PointSpread EstimateFloorFromFrames(this ExerciseRecord an)
        {
            return PointSpread.FromPoints(an.GetSets().Select(p => p.GetSecondLayer()).Where(a => a.IsValid));
        }

        public static PointSpread EstimateFloorWithCounts(this ExerciseRecord sampleSet, out int interestingFrames, out int totalFrames)
        {
            // totalFrames counts every set, valid or not, while interestingFrames comes from the
            // valid second-layer planes only, so their ratio is the share of frames that
            // contributed.
            totalFrames = sampleSet.GetSetCount();
            return PointSpread.FromPointsWithCount(sampleSet.GetSets().Select(p => p.GetSecondLayer()).Where(a => a.IsValid), out interestingFrames);
        }

        /// <summary>
        /// Check how far away is this point from any existing tracking joint or inferred joint
        /// </summary>
        public static double ComputeFloorError(this System.Collections.Generic.IEnumerable<TrackingSession> samples, PlaneEquation point)
        {
            // Tracked positions of joints 15 and 19 are tried first; double.MaxValue means no
            // frame had that joint in the requested state.
            var m1 = GetMinimumEuclidianDistance(15, TrackingState.Tracked, samples, point);
            var m2 = GetMinimumEuclidianDistance(19, TrackingState.Tracked, samples, point);

            var minimumEuclidianDistance = Math.Min(m1, m2);
            // If either joint was tracked in any frame, that result is returned without looking at
            // inferred positions.
            if (minimumEuclidianDistance != double.MaxValue)
            {
                return minimumEuclidianDistance;
            }

            // Reached only when neither joint was tracked, so both are retried with inferred
            // positions; if those are absent too, double.MaxValue is returned.
            if (m1 == double.MaxValue)
            {
                m1 = GetMinimumEuclidianDistance(15, TrackingState.Inferred, samples, point);
            }

            if (m2 == double.MaxValue)
            {
                m2 = GetMinimumEuclidianDistance(19, TrackingState.Inferred, samples, point);
            }

            return Math.Min(m1, m2);
        }

        /// <summary>
        /// Scans every frame and keeps the smallest signed distance from the plane to the given
        /// joint, counting only frames whose joint state equals trackingStatus exactly; because the
        /// distance is signed, a negative value beats any positive one.
        /// </summary>
        static double GetMinimumEuclidianDistance(int jointId, TrackingState trackingStatus, System.Collections.Generic.IEnumerable<TrackingSession> samples, PlaneEquation point)
        {
            var priorBodyModel = default(StateSnapshot);
            var result = double.MaxValue;
            foreach (var sample in samples)
            {
                var bodyModel = sample.GetPrimaryStore();

                priorBodyModel = bodyModel;

                if (priorBodyModel.GetTrackStates()[jointId] != trackingStatus)
                {
                    continue;
                }

                var distance = point.GetSignedDistance(priorBodyModel.GetBlocks()[jointId]);
                if (distance < result)
                {
                    result = distance;
                }
            }

            return result;
        }

        public static PlaneEquation GetRecordFloor(this Gallabex.CapturedData.Record rr)
        {
            // Prefers the StandStillFaceView exercise and otherwise takes the first exercise; with
            // no exercises, stand is null and the result is PlaneEquation.Invalid.
            var stand = rr.Exercises.FirstOrDefault(p => p.GetExerciseId() == ExerciseId.StandStillFaceView) ?? rr.Exercises.FirstOrDefault();
            return TryGetPrimaryFloorPoint(stand);
        }

        static PlaneEquation TryGetPrimaryFloorPoint(this ExerciseRecord standStillFaceViewExercise)
        {
            if (standStillFaceViewExercise == null)
            {
                return PlaneEquation.Invalid;
            }

            var lo = standStillFaceViewExercise.GetSource();

            PlaneEquation initial;

            // A null source or an invalid filter plane leaves initial at its default, and the
            // later initial.IsValid check decides whether a source plane is used at all.
            var observedInitialFloor = lo != null ? lo.GetFilter() : default(PlaneEquation);
            if (!observedInitialFloor.IsValid)
            {
                initial = default(PlaneEquation);
            }
            else
            {
                initial = observedInitialFloor;
            }

            var floorPoints = standStillFaceViewExercise.EstimateFloor();

            // Without a valid source plane, the first-layer estimate is used alone, or Invalid if
            // that is missing too.
            if (!initial.IsValid)
            {
                if (!floorPoints.IsValid)
                {
                    return PlaneEquation.Invalid;
                }

                return floorPoints.Point;
            }

            // When the first-layer estimate is unusable or the source has a Background, the source
            // plane is kept unless the fallback is enabled and yields a tight second-layer
            // estimate.
            if (!floorPoints.IsValid || lo.Background != null)
            {
                if (!fallbackDisabled)
                {
                    var broad = standStillFaceViewExercise.EstimateFloorWithCounts(out int interestingFrames, out int totalFrames);

                    // Example: 30 valid of 50 sets gives 0.6 and passes; 20 of 50 gives 0.4 and
                    // falls through to initial.
                    if (broad.IsValid && broad.Point.IsValid && ((double)interestingFrames / (double)totalFrames) >= 0.5)
                    {
                        // The broad spread replaces the source plane only if its standard
                        // deviation is at most 0.002 in X and 0.005 in Y.
                        if (broad.GetStdDevX() <= 0.002 && broad.GetStdDevY() <= 0.005)
                        {
                            return broad.Point;
                        }
                    }
                }

                return initial;
            }

            // VarianceX is converted to degrees and compared with 0.5, while VarianceY is compared
            // unconverted with 0.02; exceeding either keeps the source plane.
            if (AngleConverter.ToDegrees(floorPoints.VarianceX) > 0.5 || floorPoints.VarianceY > 0.02)
            {
                // Floor points are not in good horizontal plane, then points have not be extracted from floor
                return initial;
            }

            // If both initial point (observed from point cloud) and frequent point (extracted from floor) are close
            // to each other then it's safe to keep the initial point.
            if ((AngleConverter.ToDegrees(Vector32.AngleBetween(initial.GetNormal(), floorPoints.Point.GetNormal())) < 0.5)
                && (Math.Abs(initial.P - floorPoints.Point.P) < 0.02))
            {
                return initial;
            }

            // The joint-based comparison below supports only Kinect2 and Kinect2WithFace sources;
            // any other model throws NotSupportedException instead of returning a plane.
            if (lo != null && (lo.GetProvider().GetModelId() != BodyModelId.Kinect2 && lo.GetProvider().GetModelId() != BodyModelId.Kinect2WithFace))
            {
                throw new NotSupportedException();
            }

            // Figure out which floor is closer to lowest moving point.
            var dd = standStillFaceViewExercise.GetSets().ComputeFloorError(initial);
            // Each candidate is scored over the exercise's frames; a double.MaxValue score for one
            // candidate makes it lose to any finite score.
            var dn = standStillFaceViewExercise.GetSets().ComputeFloorError(floorPoints.Point);

            // Example: dd 0.05 and dn 0.01 differ by 0.04, so the closer frame estimate wins; dd
            // 0.03 and dn 0.02 differ by 0.01, so the plane with the smaller absolute P is
            // returned, and a tie on P keeps initial.
            if (Math.Abs(dd - dn) < 0.02)
            {
                // Both are about equally close, then choose the one with the smaller magnitude
                return Math.Abs(initial.P) > Math.Abs(floorPoints.Point.P) ? floorPoints.Point : initial;
            }

            if (Math.Abs(dn) < Math.Abs(dd))
            {
                return floorPoints.Point;
            }

            return initial;

        }

        public static bool TryGetFrameOffsets(this PlaneEquation a, TrackingSession sample, out double NormalDistance, out double Angle)
        {
            // TryMeasureBetweenFloors repeats this IsUsableFloor check, so the early return only
            // skips looking up the snapshot.
            if (!sample.GetFirstLayer().IsUsableFloor())
            {
                NormalDistance = Angle = double.NaN;
                return false;
            }

            return TryMeasureBetweenFloors(a, sample.GetFirstLayer(), sample, out NormalDistance, out Angle);
        }

        public static bool TryMeasureFromFrame(this PlaneEquation a, PlaneEquation floor, TrackingSession sample, out double NormalDistance, out double Angle)
        {
            // Only validity is checked here; TryMeasureBetweenFloors still rejects a floor that
            // fails IsUsableFloor.
            if (!floor.IsValid)
            {
                NormalDistance = Angle = double.NaN;
                return false;
            }

            return TryMeasureBetweenFloors(a, floor, sample, out NormalDistance, out Angle);
        }

        public static bool TryMeasureBetweenFloors(this PlaneEquation a, PlaneEquation floor, TrackingSession sample, out double NormalDistance, out double Angle)
        {
            var bodyModel = sample.GetPrimaryStore();
            // Needs a usable floor and a snapshot whose block 0 passes
            // IsHipCenterPointTrackedOrInferred; otherwise both outputs are NaN.
            if ( (!floor.IsUsableFloor()) || (!IsHipCenterPointTrackedOrInferred(bodyModel)))
            {
                NormalDistance = Angle = double.NaN;
                return false;
            }

            var hipCenter = bodyModel.GetBlocks()[0];
            return a.TryComputeTiltAndOffset(floor, hipCenter, out NormalDistance, out Angle);
        }

        public static bool TryMeasureExercise(this PlaneEquation a, ExerciseRecord exercise, out double NormalDistance, out double Angle)
        {
            // The floor comes from the spread of all first-layer planes and the point from the
            // first qualifying frame, so the two need not come from the same frame.
            var floor = exercise.EstimateFloor();
            if ((!floor.IsValid) || (!exercise.TryGetHipCenter(out var hipCenter)))
            {
                NormalDistance = Angle = double.NaN;
                return false;
            }

            return a.TryComputeTiltAndOffset(floor.Point, hipCenter, out NormalDistance, out Angle);
        }

        public static bool TryMeasureFromExercise(this PlaneEquation a, PlaneEquation b, ExerciseRecord exercise, out double NormalDistance, out double Angle)
        {
            if (!b.IsValid || !exercise.TryGetHipCenter(out var hipCenter))
            {
                NormalDistance = Angle = double.NaN;
                return false;
            }
            return a.TryComputeTiltAndOffset(b, hipCenter, out NormalDistance, out Angle);
        }

        static bool TryGetHipCenter(this ExerciseRecord exercise, out Vector32 hipCenter)
        {
            // Takes the first snapshot, in set order, that passes the check; later sets are not
            // examined.
            var model = exercise.GetSets().Select(a => a.GetPrimaryStore()).FirstOrDefault(a => IsHipCenterPointTrackedOrInferred(a));
            if (model == null)
            {
                hipCenter = default(Vector32);
                return false;
            }

            hipCenter = model.GetBlocks()[0];
            return true;
        }

        static bool IsHipCenterPointTrackedOrInferred(StateSnapshot body)
        {
            // Requires a non-null snapshot with tracked state, a Kinect2 or Kinect2WithFace source
            // model, and block 0 in state Tracked exactly, so an Inferred block 0 fails.
            return body != null &&
                body.HasTrackedState() &&
                (body.GetSource().GetModelId() == BodyModelId.Kinect2 || body.GetSource().GetModelId() == BodyModelId.Kinect2WithFace) &&
                body.GetTrackStates()[0] == TrackingState.Tracked;
        }

        /// <summary>
        /// Angle (radians) between the planes and distance (along this plane's normal) from point to floor.
        /// </summary>
        public static bool TryComputeTiltAndOffset(this PlaneEquation a, PlaneEquation floor, Vector32 p, out double NormalDistance, out double Angle)
        {
            if ((!a.IsValid) || (!floor.IsValid))
            {
                NormalDistance = Angle = double.NaN;
                return false;
            }

            // Normalizing the floor makes floor.P and the dot product with its normal below refer
            // to a unit normal.
            floor.Normalize();

            // b is p projected onto plane a; its distance from the floor is what NormalDistance
            // reports.
            var b = a.ProjectPoint(ref p);
            var aa = a.GetNormal();
            var bb = floor.GetNormal();
            var cosAlfa = Vector32.Dot(ref bb, ref aa);
            // A near-zero cosine means the planes are almost perpendicular, and dividing by it
            // below would give an unbounded distance, so the measurement is rejected.
            if (Math.Abs(cosAlfa) < 0.001)
            {
                NormalDistance = Angle = double.NaN;
                return false;
            }

            // floor.P is added to the floor normal's dot with the projected hip point b, giving
            // b's signed distance from the floor. Dividing by cosAlfa measures that distance along
            // this plane's normal instead. Example: a distance of 0.10 with planes 60° apart
            // (cosAlfa 0.5) gives 0.20.
            NormalDistance = -(floor.P + Vector32.Dot(ref bb, ref b)) / cosAlfa;
            // The guard keeps Acos from returning NaN when rounding pushes the cosine past 1; it
            // also returns 0 for a cosine of -1 or below, and otherwise Angle lies between 0 and π
            // radians.
            Angle = Math.Abs(cosAlfa) >= 1.0 ? 0.0 : Math.Acos(cosAlfa);

            return true;
        }



    }
}
