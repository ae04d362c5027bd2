using System;
using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// Trajectory of a tracked point, resampled over the frame range of an exercise
/// </summary>
public sealed class TrajectorySeries : LazyValue<DataSeries<Point2D>>, IPointSeriesSource
{
    /// <summary>Samples per second of the resampled trajectory.</summary>
    private const double SamplesPerSecond = 15.0;

    /// <summary>The frame range.</summary>
    private readonly LazyValue<FrameRange> mRange;

    /// <summary>The tracked points and the exercise.</summary>
    private readonly PostureTrackingInfo mTrackingInfo;

    /// <summary>The cache of the exercise data.</summary>
    private ExerciseDataCache mDataCache;

    #region Constructors and Cloning

    /// <summary>
    /// Creates a new TrajectorySeries object.
    /// </summary>
    /// <param name="pName">The name of the value</param>
    /// <param name="pTrackingInfo">The tracked points and the exercise</param>
    /// <param name="pRange">The frame range</param>
    public TrajectorySeries(string pName, PostureTrackingInfo pTrackingInfo, LazyValue<FrameRange> pRange)
      : base(pName)
    {
        this.mRange = pRange;
        this.mTrackingInfo = pTrackingInfo;
    }

    #endregion

    #region Functions

    /// <inheritdoc/>
    public LazyValue<DataSeries<Point2D>> GetLazySeries()
    {
        return this;
    }

    /// <summary>
    /// Retrieves the resampled trajectory.
    /// </summary>
    public DataSeries<Point2D> GetSeries()
    {
        return this.Value;
    }

    /// <inheritdoc/>
    public FrameRange GetFrameRange()
    {
        return this.mRange.Value;
    }

    /// <inheritdoc/>
    protected override DataSeries<Point2D> CreateValue()
    {
        return this.BuildSeries(this.mRange.Value);
    }

    /// <summary>
    /// Builds the trajectory, relative to the centroid of the secondary point if there is one.
    /// </summary>
    private DataSeries<Point2D> BuildSeries(FrameRange pRange)
    {
        DataSeries<Vector32> primary = this.ResampleTrack(this.mTrackingInfo.PrimaryPoint, pRange);

        // CoordinateSystemOrigin as secondary means no reference point: the absolute positions are
        // projected.
        if (this.mTrackingInfo.SecondaryPoint == TrackingPointType.CoordinateSystemOrigin)
            return primary.Map<Point2D>(this.ProjectPoint);

        DataSeries<Vector32> secondary = this.ResampleTrack(this.mTrackingInfo.SecondaryPoint, pRange);
        // One origin for the whole range, the centroid of all secondary samples, is subtracted
        // from every primary sample.
        Vector32 origin = StatsExtensions.Centroid(secondary.GetValues());

        return primary.Map<Point2D>(point => StressTransforms.SelectComponentPair(this.mTrackingInfo.Tracking, point - origin));
    }

    /// <summary>
    /// Resamples the samples of a tracking point at a fixed rate, weighting the neighbouring samples.
    /// </summary>
    private DataSeries<Vector32> ResampleTrack(TrackingPointType pType, FrameRange pRange)
    {
        // Process must have run before Value is read, since it is the only place mDataCache is
        // set.
        IReadOnlyList<TrackedValue> samples =
            this.mDataCache.GetWindowSamples(this.mTrackingInfo.CurrentExercise, pType, pRange.StartFrame, pRange.EndFrame);

        if (samples.Count < 3)
            return DataSeries<Vector32>.Empty;

        // Assumes samples spread evenly over the range: 10 s with 301 samples gives 1/30 s per
        // sample.
        double sampleInterval = pRange.DurationSeconds() / (samples.Count - 1);
        // 10 s gives 150 steps; the loop covers steps 1 to 149 only, so the range edges get no
        // output point.
        int stepCount = (int)Math.Floor(pRange.DurationSeconds() * SamplesPerSecond);

        if (stepCount < 2)
            return DataSeries<Vector32>.Empty;

        const double stepLength = 1.0 / SamplesPerSecond;
        const double minWeight = 1e-06;

        var times = new List<double>(stepCount);
        var points = new List<Vector32>(stepCount);

        for (int step = 1; step < stepCount; step++)
        {
            double stepTime = step * stepLength;
            // Window of 2.5 steps either side, clamped to the samples; endSample is exclusive.
            // Example at 1/30 s per sample: step 10 reads samples 15 to 25.
            int firstSample = Math.Max(0, (int)Math.Ceiling((step - 2.5) * stepLength / sampleInterval));
            int endSample = Math.Min(samples.Count, (int)Math.Floor((step + 2.5) * stepLength / sampleInterval) + 1);

            bool hasEarlier = false;
            bool hasLater = false;
            double timeSum = 0.0;
            Vector32 pointSum = Vector32.Zero;
            double weightSum = 0.0;

            for (int index = firstSample; index < endSample; index++)
            {
                double sampleTime = index * sampleInterval;
                TrackedValue sample = samples[index];

                if (!sample.IsTracked())
                    continue;

                double weight = AngleConverter.Logistic(sampleTime, 1.0, stepTime, stepLength);

                // Negligible weights are skipped so they neither dilute the sum nor count as an
                // earlier or later neighbour.
                if (weight <= minWeight)
                    continue;

                timeSum += sampleTime * weight;
                pointSum += sample.Value * weight;
                weightSum += weight;

                if (sampleTime < stepTime - minWeight)
                    hasEarlier = true;

                if (sampleTime > stepTime + minWeight)
                    hasLater = true;
            }

            // A point is kept only when tracked samples lie on both sides, so gaps and edges are
            // not extrapolated; its time is the weighted mean, not stepTime, so times may be
            // uneven.
            if (hasEarlier && hasLater)
            {
                times.Add(timeSum / weightSum);
                points.Add(pointSum / weightSum);
            }
        }

        return new DataSeries<Vector32>(times, points);
    }

    /// <inheritdoc/>
    public override ExerciseId GetExerciseId()
    {
        return this.mTrackingInfo.CurrentExercise;
    }

    /// <inheritdoc/>
    public override IReadOnlyList<TrackingPointType> GetTrackingPoints()
    {
        return this.mTrackingInfo.GetTrackedPoints();
    }

    /// <inheritdoc/>
    public override void Process(ExerciseDataCache pDataCache)
    {
        this.mDataCache = pDataCache;
    }

    /// <summary>
    /// Projects a point onto the tracked axes.
    /// </summary>
    private Point2D ProjectPoint(Vector32 pPoint)
    {
        return StressTransforms.SelectComponentPair(this.mTrackingInfo.Tracking, ref pPoint);
    }

    #endregion
}
