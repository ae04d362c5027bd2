/*
 * Smooths a sequence of tracked 3D values in place, one index at a time. Each window reaches up to
 * halfWidth neighbours on each side, weighted by exp(-sharpness·p²), where p runs from -1 to 1
 * across the window. Four public entry points choose the estimator: a weighted mean, a weighted
 * mean with outlier removal, a weighted line fit with outlier removal, and an iteratively
 * reweighted line fit. Each reads from a cloned copy, so smoothed results never feed later
 * windows. A result is written only when some tracked sample lies at or before the index and some
 * at or after it, and entries that were untracked become Inferred.
 */
using System;

internal static class KernelSmoother
{
    /// <summary>
    /// Replaces each value with the weighted mean of the tracked samples in its window. Untracked
    /// samples contribute nothing, so gaps are filled from their neighbours.
    /// </summary>
    public static void SmoothValues(
        TrackedValue[] values,
        int halfWidth,
        double sharpness)
    {
        // Weight table indexed by offset + halfWidth. For example, halfWidth 2 and sharpness 2
        // give positions -1, -0.5, 0, 0.5, 1 and weights of about 0.135, 0.607, 1, 0.607, 0.135.
        double[] weights = new double[halfWidth * 2 + 1];
        for (int i = 0; i <= 2 * halfWidth; i++)
        {
            double position = (double)(i - halfWidth) / (double)halfWidth;
            weights[i] = System.Math.Exp(-sharpness * position * position);
        }

        // Clone copies the structs, so every window reads the original values rather than ones
        // already overwritten earlier in this loop.
        TrackedValue[] samples = (TrackedValue[])values.Clone();
        for (int index = 0; index < values.Length; index++)
        {
            Vector32 sum = Vector32.Zero;
            double weightSum = 0.0;
            // The window is clipped at both ends. With halfWidth 3, index 1 gets start -1 and the
            // last index gets end 0.
            int start = index >= halfWidth ? -halfWidth : -index;
            int end = index + halfWidth < values.Length ? halfWidth : values.Length - 1 - index;
            // first uses 1 to mean not yet set, and last uses -1. Below, the only thing that
            // matters is whether the first tracked offset is at most 0 and the last is at least 0.
            int first = 1, last = -1;
            for (int offset = start; offset <= end; offset++)
            {
                var sample = samples[index + offset];
                if (sample.Tracking != TrackingState.NotTracked)
                {
                    if (first == 1)
                    {
                        first = offset;
                    }

                    last = offset;
                    var weight = weights[offset + halfWidth];
                    sum += weight * sample.Value;
                    weightSum += weight;
                }
            }

            // Needs a tracked sample at or before the index and one at or after it, so values are
            // interpolated and never extrapolated past the ends of a tracked run. Otherwise the
            // entry is left unchanged.
            if (first <= 0 && last >= 0 && weightSum > 0)
            {
                values[index].Value = sum / weightSum;
                // Only untracked entries change state. Entries in any other state keep it, even
                // though their value is replaced.
                if (values[index].Tracking == TrackingState.NotTracked)
                {
                    values[index].Tracking = TrackingState.Inferred;
                }
            }
        }
    }

    /// <summary>
    /// Works like SmoothValues, but repeatedly drops the included sample whose squared distance
    /// from the current mean is largest and above bandwidth, then recomputes. This stops when no
    /// such sample remains, when the mean can no longer be formed, or when the count falls to
    /// minSamples or below.
    /// </summary>
    public static void SmoothWithLocalMean(
        TrackedValue[] values,
        int halfWidth,
        double sharpness,
        double bandwidth,
        int minSamples)
    {
        // State and bounds live in small structs passed by ref to the helpers. The Weights and
        // Samples arrays inside them are shared with those helpers.
        LocalFitState state;
        state.HalfWidth = halfWidth;
        state.Bandwidth = bandwidth;
        state.Weights = new double[state.HalfWidth * 2 + 1];
        for (int i = 0; i <= 2 * state.HalfWidth; i++)
        {
            var position = (double)(i - state.HalfWidth) / (double)state.HalfWidth;
            state.Weights[i] = System.Math.Exp(-sharpness * position * position);
        }

        state.Samples = (TrackedValue[])values.Clone();
        // Reused for every index. Only the entries inside the current window are reset below, and
        // the helpers read only that range, so stale entries outside it are never seen.
        var included = new bool[(2 * state.HalfWidth) + 1];

        for (PositionHolder current = default(PositionHolder); current.Index < values.Length; current.Index++)
        {
            WindowBounds window;
            window.Start = current.Index >= state.HalfWidth ? -state.HalfWidth : -current.Index;
            window.End = current.Index + state.HalfWidth < values.Length ? state.HalfWidth : values.Length - 1 - current.Index;
            for (var offset = window.Start; offset <= window.End; offset++)
            {
                included[state.HalfWidth + offset] = state.Samples[current.Index + offset].Tracking != TrackingState.NotTracked;
            }

            var result = Vector32.Zero;
            bool found = false;
            // Each pass removes one sample, so the loop ends within the window's tracked count.
            // result keeps the last mean that succeeded, so if a removal leaves no valid mean, the
            // earlier mean is still written.
            while (TryLocalMean(out var mean, out int count, included, ref state, ref current, ref window))
            {
                result = mean;
                found = true;
                // The count checked is that of the mean just computed. Stopping at minSamples or
                // below keeps up to that many samples in the final mean.
                if (count <= minSamples)
                {
                    break;
                }

                if (!TryFindOutlier(out int outlier, mean, included, ref state, ref current, ref window))
                {
                    break;
                }

                // Excludes the outlier for the next mean at this index only, because the mask is
                // rebuilt for the next index.
                included[state.HalfWidth + outlier] = false;
            }

            if (found)
            {
                values[current.Index].Value = result;
                if (values[current.Index].Tracking == TrackingState.NotTracked)
                {
                    values[current.Index].Tracking = TrackingState.Inferred;
                }
            }
        }
    }

    /// <summary>
    /// Fits a weighted line, value ≈ intercept + slope·offset, through the window. Offsets are
    /// relative to the current index, so the intercept is the fitted value at the index itself.
    /// Outliers are removed one at a time, choosing the removal that best improves the refit.
    /// </summary>
    public static void SmoothWithLinearFit(
        TrackedValue[] values,
        int halfWidth,
        double sharpness,
        double bandwidth,
        int minSamples)
    {
        LinearFitState state;
        state.HalfWidth = halfWidth;
        state.Bandwidth = bandwidth;
        state.Weights = new double[state.HalfWidth * 2 + 1];
        for (int i = 0; i <= 2 * state.HalfWidth; i++)
        {
            var position = (double)(i - state.HalfWidth) / (double)state.HalfWidth;
            state.Weights[i] = System.Math.Exp(-sharpness * position * position);
        }

        state.Samples = (TrackedValue[])values.Clone();
        var included = new bool[(2 * state.HalfWidth) + 1];

        for (BaseIndexHolder current = default(BaseIndexHolder); current.Index < values.Length; current.Index++)
        {
            SpanBounds span;
            span.Start = current.Index >= state.HalfWidth ? -state.HalfWidth : -current.Index;
            span.End = current.Index + state.HalfWidth < values.Length ? state.HalfWidth : values.Length - 1 - current.Index;
            for (var offset = span.Start; offset <= span.End; offset++)
            {
                included[state.HalfWidth + offset] = state.Samples[current.Index + offset].Tracking != TrackingState.NotTracked;
            }

            var result = Vector32.Zero;
            bool found = false;
            // As in SmoothWithLocalMean, result holds the intercept of the last successful fit.
            // The slope is used only in the outlier search.
            while (TryLinearFit(out var intercept, out var slope, out int count, included, ref state, ref current, ref span))
            {
                result = intercept;
                found = true;
                if (count <= minSamples)
                {
                    break;
                }

                if (!TryFindLinearOutlier(out int outlier, intercept, slope, included, ref state, ref current, ref span))
                {
                    break;
                }

                included[state.HalfWidth + outlier] = false;
            }

            if (found)
            {
                values[current.Index].Value = result;
                if (values[current.Index].Tracking == TrackingState.NotTracked)
                {
                    values[current.Index].Tracking = TrackingState.Inferred;
                }
            }
        }
    }

    /// <summary>
    /// Down-weights samples instead of removing them. Each fit multiplies the kernel weight by a
    /// robustness weight of 1/(1+d²/bandwidth²), computed from the previous fit's residual, and
    /// fitting repeats until the line settles or maxIterations is reached.
    /// </summary>
    public static void SmoothWithRobustFit(
        TrackedValue[] values,
        int halfWidth,
        double sharpness,
        double bandwidth,
        int minIterations,
        int maxIterations,
        double toleranceFactor)
    {
        RobustFitState state;
        state.HalfWidth = halfWidth;
        state.Bandwidth = bandwidth;
        state.MaxIterations = maxIterations;
        state.MinIterations = minIterations;
        // Forcing at least one reweighting before the convergence test means the first fit is
        // never compared against the zero starting values.
        if (state.MinIterations < 1)
        {
            state.MinIterations = 1;
        }

        // Tolerance is in the same units as distances between values. For example, factor 0.1 with
        // bandwidth 0.05 gives 0.005.
        state.Tolerance = toleranceFactor * state.Bandwidth;
        state.Weights = new double[(state.HalfWidth * 2) + 1];
        for (int i = 0; i <= 2 * state.HalfWidth; i++)
        {
            double position = (double)(i - state.HalfWidth) / (double)state.HalfWidth;
            state.Weights[i] = System.Math.Exp(-sharpness * position * position);
        }

        state.Samples = (TrackedValue[])values.Clone();
        var included = new bool[(2 * state.HalfWidth) + 1];

        for (IndexHolder current = default(IndexHolder); current.Index < values.Length; current.Index++)
        {
            RangeBounds range;
            range.Start = current.Index >= state.HalfWidth ? -state.HalfWidth : -current.Index;
            range.End = current.Index + state.HalfWidth < values.Length ? state.HalfWidth : values.Length - 1 - current.Index;
            for (var offset = range.Start; offset <= range.End; offset++)
            {
                included[state.HalfWidth + offset] = state.Samples[current.Index + offset].Tracking != TrackingState.NotTracked;
            }

            // Slope and count are not needed here. The intercept is already the fitted value at
            // the current index.
            if (TryRobustFit(out var intercept, out var slope, out _, included, ref state, ref current, ref range))
            {
                values[current.Index].Value = intercept;
                if (values[current.Index].Tracking == TrackingState.NotTracked)
                {
                    values[current.Index].Tracking = TrackingState.Inferred;
                }
            }
        }
    }

    /// <summary>
    /// Weighted mean of the samples still marked included, with count set to how many were used.
    /// Fails and leaves mean zero when no included sample lies at or before the index, none lies at
    /// or after it, or the weights sum to zero.
    /// </summary>
    private static bool TryLocalMean(
        out Vector32 mean,
        out int count,
        bool[] included,
        ref LocalFitState state,
        ref PositionHolder current,
        ref WindowBounds window)
    {
        int first = 1;
        Vector32 sum;
        int last = -1;
        count = 0;
        sum = Vector32.Zero;
        double weightSum = 0.0;

        for (var offset = window.Start; offset <= window.End; offset++)
        {
            if (included[state.HalfWidth + offset])
            {
                count++;
                if (first == 1)
                {
                    first = offset;
                }

                last = offset;
                var weight = state.Weights[offset + state.HalfWidth];
                sum = sum + (weight * state.Samples[current.Index + offset].Value);
                weightSum += weight;
            }
        }

        if (first > 0 || last < 0 || weightSum == 0.0)
        {
            mean = Vector32.Zero;
            return false;
        }

        mean = sum / weightSum;
        return true;
    }

    /// <summary>
    /// Picks the included offset whose squared distance to mean is largest and strictly greater
    /// than Bandwidth. Bandwidth is compared directly against a squared distance, and ties keep the
    /// earliest offset.
    /// </summary>
    private static bool TryFindOutlier(
        out int outlier,
        Vector32 mean,
        bool[] included,
        ref LocalFitState state,
        ref PositionHolder current,
        ref WindowBounds window)
    {
        double largest = state.Bandwidth;
        // Start - 1 can never be an offset in the window, so it marks that nothing was found.
        int found = window.Start - 1;

        for (var offset = window.Start; offset <= window.End; offset++)
        {
            if (included[state.HalfWidth + offset])
            {
                var sample = state.Samples[current.Index + offset];
                var distance = Vector32.DistanceSquared(mean, sample.Value);
                if (distance > largest)
                {
                    largest = distance;
                    found = offset;
                }
            }
        }

        if (found == window.Start - 1)
        {
            outlier = 0;
            return false;
        }

        outlier = found;
        return true;
    }

    /// <summary>
    /// Solves the weighted least-squares normal equations [W S1; S1 S2][a; b] = [V; M]. W, S1 and
    /// S2 are the sums of w, w·offset and w·offset². V and M are the sums of w·value and
    /// w·offset·value.
    /// </summary>
    private static bool TryLinearFit(
        out Vector32 intercept,
        out Vector32 slope,
        out int count,
        bool[] included,
        ref LinearFitState state,
        ref BaseIndexHolder current,
        ref SpanBounds span)
    {
        int first = 1;
        int last = -1;
        count = 0;
        double weightSum = 0.0, offsetSum = 0.0, squareSum = 0.0;
        Vector32 valueSum, momentSum;
        valueSum = Vector32.Zero;
        momentSum = Vector32.Zero;

        for (var offset = span.Start; offset <= span.End; offset++)
        {
            if (included[state.HalfWidth + offset])
            {
                count++;
                if (first == 1)
                {
                    first = offset;
                }

                last = offset;
                var weight = state.Weights[offset + state.HalfWidth];
                Vector32 value = state.Samples[current.Index + offset].Value;
                weightSum += weight;
                offsetSum += offset * weight;
                squareSum += offset * offset * weight;
                valueSum = valueSum + (weight * value);
                momentSum = momentSum + (weight * offset * value);
            }
        }

        // This is the usual determinant negated (S1² − W·S2), and the formulas below carry the
        // matching sign. It is zero when all included samples share one offset, such as a lone
        // sample, and then no slope exists.
        var determinant = (offsetSum * offsetSum) - (weightSum * squareSum);
        if (first > 0 || last < 0 || weightSum == 0.0 || determinant == 0.0)
        {
            intercept = Vector32.Zero;
            slope = Vector32.Zero;
            return false;
        }

        // Example with unit weights at offsets -1, 0, 1 and values 1, 2, 3: W is 3, S1 is 0, S2 is
        // 2, V is 6, M is 2 and the determinant is -6. This gives intercept 2 and slope 1.
        intercept = (-squareSum / determinant * valueSum) + (offsetSum / determinant * momentSum);
        slope = (offsetSum / determinant * valueSum) - (weightSum / determinant * momentSum);
        return true;
    }

    /// <summary>
    /// Works in two stages. It first checks whether any included sample's squared residual from the
    /// current line exceeds Bandwidth, and returns no outlier if none does. Otherwise it removes
    /// each included sample in turn, refits without it, and picks the sample whose removal leaves
    /// the smallest summed squared residual.
    /// </summary>
    private static bool TryFindLinearOutlier(
        out int outlier,
        Vector32 intercept,
        Vector32 slope,
        bool[] included,
        ref LinearFitState state,
        ref BaseIndexHolder current,
        ref SpanBounds span)
    {
        double largest = state.Bandwidth;
        bool exceeded = false;
        for (var offset = span.Start; offset <= span.End; offset++)
        {
            if (included[state.HalfWidth + offset])
            {
                var sample = state.Samples[current.Index + offset];
                double distance = Vector32.DistanceSquared(intercept + (offset * slope), sample.Value);
                if (distance > largest)
                {
                    largest = distance;
                    exceeded = true;
                }
            }
        }

        if (!exceeded)
        {
            outlier = 0;
            return false;
        }

        int best = span.Start - 1;
        double lowestResidual = double.MaxValue;

        for (var candidate = span.Start; candidate <= span.End; candidate++)
        {
            if (!included[state.HalfWidth + candidate])
            {
                continue;
            }

            // Excludes the candidate temporarily, so the refit and the residual sum see the window
            // without it.
            included[state.HalfWidth + candidate] = false;
            if (TryLinearFit(out var refitIntercept, out var refitSlope, out _, included, ref state, ref current, ref span))
            {
                double residual = 0.0;

                // Sums only over samples still included, so the residual measures how well the
                // refit line matches the rest.
                for (int offset = span.Start; offset <= span.End; offset++)
                {
                    if (!included[state.HalfWidth + offset])
                    {
                        continue;
                    }

                    var sample = state.Samples[current.Index + offset];
                    double distance = Vector32.DistanceSquared(refitIntercept + (offset * refitSlope), sample.Value);
                    residual += distance;
                }

                if (residual < lowestResidual)
                {
                    lowestResidual = residual;
                    best = candidate;
                }
            }

            // Restores the candidate so each later candidate is tested against the full set, and
            // the caller's mask is unchanged on return.
            included[state.HalfWidth + candidate] = true;
        }

        // Reached when no candidate produced a valid refit, for example when every removal left a
        // single offset.
        if (best == span.Start - 1)
        {
            outlier = 0;
            return false;
        }

        outlier = best;
        return true;
    }

    /// <summary>
    /// Same normal-equation solve as TryLinearFit, with each kernel weight multiplied by the
    /// matching robustness weight.
    /// </summary>
    private static bool TryWeightedLinearFit(
        out Vector32 intercept,
        out Vector32 slope,
        out int count,
        bool[] included,
        double[] robustWeights,
        ref RobustFitState state,
        ref IndexHolder current,
        ref RangeBounds range)
    {
        int first = 1;
        int last = -1;
        count = 0;
        double weightSum = 0.0, offsetSum = 0.0, squareSum = 0.0;
        Vector32 valueSum, momentSum;
        valueSum = Vector32.Zero;
        momentSum = Vector32.Zero;

        for (var offset = range.Start; offset <= range.End; offset++)
        {
            if (included[state.HalfWidth + offset])
            {
                count++;
                if (first == 1)
                {
                    first = offset;
                }

                last = offset;
                double weight = state.Weights[offset + state.HalfWidth] * robustWeights[offset + state.HalfWidth];
                Vector32 value = state.Samples[current.Index + offset].Value;
                weightSum += weight;
                offsetSum += offset * weight;
                squareSum += offset * offset * weight;
                valueSum = valueSum + (weight * value);
                momentSum = momentSum + (weight * offset * value);
            }
        }

        var determinant = (offsetSum * offsetSum) - (weightSum * squareSum);
        if (first > 0 || last < 0 || weightSum == 0.0 || determinant == 0.0)
        {
            intercept = Vector32.Zero;
            slope = Vector32.Zero;
            return false;
        }

        intercept = (-squareSum / determinant * valueSum) + (offsetSum / determinant * momentSum);
        slope = (offsetSum / determinant * valueSum) - (weightSum / determinant * momentSum);
        return true;
    }

    /// <summary>
    /// Iteratively reweighted fit. The first pass uses robustness weights of 1, so it equals the
    /// plain weighted fit. Fails as soon as any pass cannot be solved.
    /// </summary>
    private static bool TryRobustFit(
        out Vector32 intercept,
        out Vector32 slope,
        out int count,
        bool[] included,
        ref RobustFitState state,
        ref IndexHolder current,
        ref RangeBounds range)
    {
        double bandwidthSquared = state.Bandwidth * state.Bandwidth;
        // Created fresh on every call, so each index starts unweighted instead of inheriting the
        // previous index's weights.
        var robustWeights = new double[state.Weights.Length];
        for (int i = 0; i < robustWeights.Length; i++)
        {
            robustWeights[i] = 1.0;
        }

        Vector32 previousIntercept, previousSlope;
        previousIntercept = Vector32.Zero;
        previousSlope = Vector32.Zero;

        for (int iteration = 0; ; iteration++)
        {
            if (!TryWeightedLinearFit(out intercept, out slope, out count, included, robustWeights, ref state, ref current, ref range))
            {
                return false;
            }

            // Checked before convergence, so at most MaxIterations + 1 fits run. If MaxIterations
            // is below MinIterations, this returns before the convergence test is ever reached.
            if (iteration >= state.MaxIterations)
            {
                return true;
            }

            if (iteration >= state.MinIterations)
            {
                double interceptChange = Vector32.Distance(intercept, previousIntercept);
                // Scaling by HalfWidth turns the slope change into the shift at the window edge,
                // in the same units as the intercept change.
                double slopeChange = state.HalfWidth * Vector32.Distance(slope, previousSlope);
                if (interceptChange <= state.Tolerance && slopeChange <= state.Tolerance)
                {
                    return true;
                }
            }

            previousIntercept = intercept;
            previousSlope = slope;

            for (var offset = range.Start; offset <= range.End; offset++)
            {
                if (included[state.HalfWidth + offset])
                {
                    var sample = state.Samples[current.Index + offset];
                    double distance = Vector32.DistanceSquared(intercept + (offset * slope), sample.Value);
                    // Cauchy-style weight: a residual equal to bandwidth gives 0.5, and one three
                    // times bandwidth gives 0.1. Excluded offsets keep their old weight but are
                    // never read.
                    robustWeights[state.HalfWidth + offset] = 1.0 / (1.0 + (distance / bandwidthSquared));
                }
            }
        }
    }

    /// <summary>
    /// Inclusive window offsets relative to the current index, with Start ≤ 0 ≤ End. The other
    /// bounds structs have the same shape.
    /// </summary>
    private struct RangeBounds
    {
        public int Start;

        public int End;
    }

    /// <summary>
    /// The current index, passed by ref together with the state and bounds.
    /// </summary>
    private struct IndexHolder
    {
        public int Index;
    }

    private struct WindowBounds
    {
        public int Start;

        public int End;
    }

    private struct PositionHolder
    {
        public int Index;
    }

    private struct SpanBounds
    {
        public int Start;

        public int End;
    }

    /// <summary>
    /// Shared by the local-mean helpers. Samples is the copy taken before smoothing, and Weights is
    /// indexed by offset + HalfWidth.
    /// </summary>
    private struct LocalFitState
    {
        public int HalfWidth;

        public double[] Weights;

        public TrackedValue[] Samples;

        public double Bandwidth;
    }

    private struct LinearFitState
    {
        public int HalfWidth;

        public double[] Weights;

        public TrackedValue[] Samples;

        public double Bandwidth;
    }

    /// <summary>
    /// Adds the iteration limits and the convergence tolerance, already scaled by Bandwidth.
    /// </summary>
    private struct RobustFitState
    {
        public int HalfWidth;

        public double[] Weights;

        public TrackedValue[] Samples;

        public double Bandwidth;

        public int MaxIterations;

        public int MinIterations;

        public double Tolerance;
    }

    private struct BaseIndexHolder
    {
        public int Index;
    }
}
