/*
 * Descriptive statistics plus line and ellipse fits over numbers and 2-D points. The line fits
 * split points into X and Y arrays and get variances through SampleCovariance, which divides by n
 * - 1, while the ellipse methods share ComputeMoments, which divides by n, and return fixed values
 * on empty input instead of calling it. ComputeDirection turns the moment terms into an axis
 * vector for ComputeEllipseAxes and ComputeEllipseOrientationAlt.
 */
using System;
using System.Linq;
using System.Collections.Generic;

internal static class StatsExtensions {

    /// <summary>
    /// Returns null both for a null and for an empty sequence, so callers can tell missing data
    /// from an average of zero.
    /// </summary>
    public static double? AverageOrNull(
        this IEnumerable<double> values)
    {
        if (values != null && values.Any()) {
            return values.Average();
        } else {
            return null;
        }
    }

    /// <summary>
    /// Returns 0 when empty; otherwise sorts a copy and, for an even count, averages the middle
    /// pair, so {4, 1, 3, 2} gives (2 + 3) / 2 = 2.5.
    /// </summary>
    public static double Median(
        this IEnumerable<double> values)
    {
        int count;
        List<double> sorted;
        double sum;

        count = values.Count();

        if (count == 0) {
            return 0;
        }

        sorted = values.ToList();
        sorted.Sort();

        if (count % 2 != 0) {
            return sorted[count / 2];
        } else {
            sum = sorted[count / 2 - 1] + sorted[count / 2];
            return sum / 2;
        }
    }

    /// <summary>
    /// Both Centroid overloads sum the points, divide by the count and throw
    /// InvalidOperationException on an empty sequence; DrawCentroid checks Count first.
    /// </summary>
    public static Vector32 Centroid(this IEnumerable<Vector32> points)
    {
        Vector32 total;

        long count = 0;

        total = Vector32.Zero;

        foreach (Vector32 point in points) {
            total.Add(point);
            count++;
        }

        if (count > 0) {
            total.Divide(count);
            return total;
        } else {
            throw new InvalidOperationException(
                StringTable.Resolve(1922771143));
        }
    }

    public static Point2D Centroid(this IEnumerable<Point2D> points)
    {
        Point2D total;

        long count = 0;

        total = Point2D.Zero;

        foreach (Point2D point in points) {
            total.Add(point);
            count++;
        }

        if (count > 0) {
            total /= count;
            return total;
        } else {
            throw new InvalidOperationException(
                StringTable.Resolve(1922771143));
        }
    }

    /// <summary>
    /// Returns -1 when empty; the strict comparison keeps the first index on ties, so {3, 1, 1}
    /// gives 1, and the minIndex check accepts the first value even if it is double.MaxValue.
    /// </summary>
    public static int IndexOfMin(this IEnumerable<double> values) {
        int minIndex;
        int index;
        double minValue;

        minIndex = -1;
        index = 0;
        minValue = double.MaxValue;

        foreach (double value in values) {
            if (minIndex < 0 || value < minValue) {
                minValue = value;
                minIndex = index;
            }
            index++;
        }

        return minIndex;
    }

    /// <summary>
    /// Takes the mean of the squares minus the square of the target, as an absolute value; a NaN
    /// target becomes the mean, giving the population variance, so {1, 3} gives 5 - 4 = 1.
    /// </summary>
    public static double DeviationFromTarget( // root mean square things
        this IEnumerable<double> values,
        double target) {

        double difference;
        double result;

        if (double.IsNaN(target)) {
            target = values.Average();
        }

        difference = values.Select(value => value * value).Average() - target * target;

        result = Math.Abs(difference);
        return result;
    }

    public static double RootDeviationFromTarget(
        this IEnumerable<double> values,
        double target) {

        double result;

        result = Math.Sqrt(values.DeviationFromTarget(target));
        return result;
    }

    // OLS
    public static void FitLinearModel(
        Point2D[] points,
        out double intercept,
        out double slope)
    {
        FitLinearModel(points, 1, out intercept, out slope);
    }

    /// <summary>
    /// Least squares of Y on X; with no spread in X the slope falls back to 1. Example: (0, 1), (1,
    /// 3), (2, 5) give covariance 2 over variance 1, so slope 2 and intercept 3 - 2 = 1.
    /// </summary>
    public static void FitLinearModel(
        Point2D[] points,
        double varianceRatio,
        out double intercept,
        out double slope)
    {
        double[] xs;
        double[] ys;
        double meanX;
        double meanY;
        double varianceX;
        double covariance;
        xs = points.Select(point => point.X).ToArray();
        ys = points.Select(point => point.Y).ToArray();
        meanX = xs.Average();
        meanY = ys.Average();
        varianceX = SampleCovariance(xs, meanX, xs, meanX);
        covariance = SampleCovariance(xs, meanX, ys, meanY);
        if (varianceX == 0) slope = 1; else
        slope = covariance / varianceX;
        intercept = meanY - slope * meanX;
    }

    // ODR
    public static void FitOrthogonalModel(
        Point2D[] points,
        out double intercept,
        out double slope)
    {
        FitOrthogonalModel(points, 1, out intercept, out slope);
    }

    // varianceRatio: ratio of variances; varianceRatio = 1 => orthogonal regression
    public static void FitOrthogonalModel(
        Point2D[] points,
        double varianceRatio,
        out double intercept,
        out double slope) {
        double[] xs;
        double[] ys;
        double meanX;
        double meanY;
        double varianceX;
        double varianceY;
        double covariance;
        double spread;
        xs = points.Select(point => point.X).ToArray();
        ys = points.Select(point => point.Y).ToArray();
        meanX = xs.Average();
        meanY = ys.Average();
        varianceX = SampleCovariance(xs, meanX, xs, meanX);
        varianceY = SampleCovariance(ys, meanY, ys, meanY);
        covariance = SampleCovariance(xs, meanX, ys, meanY);
        // Deming slope for the given variance ratio; zero covariance gives slope 0. Example: (0,
        // 0), (1, 1), (2, 2) have all three variances 1, so spread is 0 and the slope is sqrt(4) /
        // 2 = 1.
        spread = varianceY - varianceRatio * varianceX;
        if (covariance == 0) slope = 0; else
        slope = (spread + Math.Sqrt(spread * spread + 4 * varianceRatio * covariance * covariance)) / (2 * covariance);
        intercept = meanY - slope * meanX;
    }

    /// <summary>
    /// Population moments: crossTerm is twice the covariance, diffTerm the X variance minus the Y
    /// variance and sumTerm their sum. An empty sequence makes the scale infinite; the sequence is
    /// enumerated twice.
    /// </summary>
    public static void ComputeMoments(
        IEnumerable<Point2D> points,
        out double crossTerm,
        out double diffTerm,
        out double sumTerm,
        out double meanX,
        out double meanY) {

        double sumX;
        double sumXX;
        double sumY;
        double sumYY;
        double sumXY;
        double scale;

        int count = points.Count();
        sumX = 0;
        sumXX = 0;
        sumY = 0;
        sumYY = 0;
        sumXY = 0;

        foreach (Point2D point in points) {
            sumX += point.X;
            sumXX += point.X * point.X;
            sumY += point.Y;
            sumYY += point.Y * point.Y;
            sumXY += point.X * point.Y;
        }

        scale = 1.0 / count;
        sumX *= scale;
        sumXX *= scale;
        sumY *= scale;
        sumYY *= scale;
        sumXY *= scale;

        crossTerm = 2 * (sumXY - sumX * sumY);
        diffTerm = sumXX - sumX * sumX - sumYY + sumY * sumY;
        sumTerm = sumXX - sumX * sumX + sumYY - sumY * sumY;
        meanX = sumX;
        meanY = sumY;
    }

    public static void ComputeEllipseOrientation(
        IEnumerable<Point2D> points,
        out double angle,
        out double scale,
        out double shape) {

        if (!points.Any()) {
            angle = 0;
            scale = 1e15;
            shape = 0;

            return;
        }

        double crossTerm;
        double diffTerm;
        double sumTerm;
        double meanSpread;
        double magnitudeSquared;
        double ratio;
        double meanX;
        double meanY;

        ComputeMoments(points, out crossTerm, out diffTerm, out sumTerm, out meanX, out meanY);

        // Half the angle of (diffTerm, crossTerm) gives the main-axis orientation; points on y = x
        // have equal variances and positive covariance, so atan2 returns pi/2 and the angle is
        // pi/4.
        angle = 0.5 * Math.Atan2(crossTerm, diffTerm);

        meanSpread = sumTerm / points.Count();

        magnitudeSquared = crossTerm * crossTerm + diffTerm * diffTerm;
        // Caps the ratio at 1e30 when magnitudeSquared is zero or tiny, as for evenly spread
        // points, instead of dividing by it.
        if (meanSpread >= 1e30 * magnitudeSquared) ratio = 1e30; else
        ratio = meanSpread / magnitudeSquared;

        scale = Math.Sqrt(ratio);

        // Equals sqrt((major - minor) / (major + minor)) of the variances along the axes, running
        // from 0 for round scatter to 1 for collinear points.
        if (sumTerm == 0) shape = 0; else
        shape = Math.Sqrt(Math.Sqrt(crossTerm * crossTerm + diffTerm * diffTerm) / sumTerm);
    }

    public static void ComputeEllipseAxes(
        IEnumerable<Point2D> points,
        out double directionX,
        out double directionY,
        out double offset,
        out double magnitude,
        out double sumTerm) {

        if (!points.Any()) {
            directionX = 0;
            directionY = 0;
            offset = 0;
            magnitude = 0;
            sumTerm = 0;

            return;
        }

        double crossTerm;
        double diffTerm;
        double meanX;
        double meanY;

        ComputeMoments(points, out crossTerm, out diffTerm, out sumTerm, out meanX, out meanY);

        magnitude = Math.Sqrt(crossTerm * crossTerm + diffTerm * diffTerm);

        ComputeDirection(crossTerm, diffTerm, out directionX, out directionY);

        // Projects the mean onto (-directionX, directionY), the normal to the main axis, giving
        // the line offset in unnormalized units.
        offset = -meanX * directionX + meanY * directionY;
    }

    /// <summary>
    /// Returns an unnormalized vector whose negated X component makes it normal to the main axis;
    /// branching on diffTerm's sign avoids subtracting nearly equal numbers. Both components are
    /// zero when the scatter has no preferred direction.
    /// </summary>
    private static void ComputeDirection(
        double crossTerm,
        double diffTerm,
        out double directionX,
        out double directionY) {

        double norm;
        norm = Math.Sqrt(diffTerm * diffTerm + crossTerm * crossTerm);

        if (diffTerm > 0) {
            directionX = crossTerm;
            directionY = norm + diffTerm;
        } else {
            directionX = norm - diffTerm;
            directionY = crossTerm;
        }
    }

    // OR, alternative method
    public static void ComputeEllipseOrientationAlt(
        IEnumerable<Point2D> points,
        out double angle,
        out double scale,
        out double shape,
        out double offset) {

        if (!points.Any()) {
            angle = 0;
            scale = 1e15;
            shape = 0;
            offset = 0;

            return;
        }

        double crossTerm;
        double diffTerm;
        double sumTerm;
        double meanSpread;
        double magnitudeSquared;
        double ratio;
        double directionX;
        double directionY;
        double meanX;
        double meanY;

        ComputeMoments(points, out crossTerm, out diffTerm, out sumTerm, out meanX, out meanY);

        angle = 0.5 * Math.Atan2(crossTerm, diffTerm);

        meanSpread = sumTerm / points.Count();

        magnitudeSquared = crossTerm * crossTerm + diffTerm * diffTerm;
        if (meanSpread >= 1e30 * magnitudeSquared) ratio = 1e30; else
        ratio = meanSpread / magnitudeSquared;

        scale = Math.Sqrt(ratio);

        if (sumTerm == 0) shape = 0; else
        shape = Math.Sqrt(Math.Sqrt(crossTerm * crossTerm + diffTerm * diffTerm) / sumTerm);

        // With no preferred direction ComputeDirection would give a zero vector, so the offset
        // falls back to the mean Y instead of dividing by zero.
        if (crossTerm * crossTerm + diffTerm * diffTerm > 0) {

            ComputeDirection(crossTerm, diffTerm, out directionX, out directionY);

            offset = (-meanX * directionX + meanY * directionY) / Math.Sqrt(directionX * directionX + directionY * directionY);
        } else
        offset = meanY;
    }

    /// <summary>
    /// Divides by n - 1, so one value gives 0 / 0 = NaN; the second list is read at the first
    /// list's indexes and must be at least as long.
    /// </summary>
    public static double SampleCovariance(
        IReadOnlyList<double> first,
        double firstMean,
        IReadOnlyList<double> second,
        double secondMean) {

        double sum;
        int index;
        sum = 0;
        index = 0;
        while (index < first.Count) {
            sum += (first[index] - firstMean) * (second[index] - secondMean);
            index++;
        }

        double covariance;
        covariance = sum / (first.Count - 1);
        return covariance;
    }
}
