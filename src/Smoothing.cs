/*
 * Three-point smoothing filters over arrays. Output i is computed from inputs i, i+1 and i+2, so
 * each result is two elements shorter than its input. MovingAverage returns its input unchanged
 * when it has fewer than three points.
 */
using System.Linq;

internal static class Smoothing
{
    public static double[] MedianFilter(double[] values)
    {
        var filtered = new double[values.Length - 2];
        for (int i = 0; i < values.Length - 2; i++)
        {
            //ordered filter
            filtered[i] = values[i] > values[i + 1]
                ? values[i + 2] > values[i] ? values[i] : values[i + 2] > values[i + 1] ? values[i + 2] : values[i + 1]
                : values[i + 2] > values[i + 1]
                    ? values[i + 1]
                    : values[i + 2] > values[i]
                        ? values[i + 2]
                        : values[i];
        }

        return filtered;
    }

    public static Point2D[] MedianFilterPoints(Point2D[] points)
    {
        var xs = MedianFilter(points.Select(z => z.X).ToArray());
        var ys = MedianFilter(points.Select(z => z.Y).ToArray());
        // X and Y are filtered independently, then paired back up position by position.
        return xs.Zip(ys, (x, y) => new Point2D(x, y)).ToArray();
    }

    public static double[] WeightedFilter(double[] values)
    {
        var filtered = new double[values.Length - 2];
        for (int i = 0; i < values.Length - 2; i++)
        {
            // The weights 1/4, 1/2 and 1/4 sum to 1, so a constant series is unchanged. Example:
            // 0, 4, 0 gives 2.
            filtered[i] = 0.25 * values[i] + 0.5 * values[i + 1] + 0.25 * values[i + 2];
        }

        return filtered;
    }

    public static Point2D[] MovingAverage(Point2D[] points)
    {
        if (points.Length < 3)
        {
            return points;
        }

        var returnVal = new Point2D[points.Length - 2];
        for (int i = 0; i < points.Length - 2; i++)
        {
            returnVal[i] =
                (points[i] + points[i + 1] + points[i + 2]) / 3.0;
        }

        return returnVal;
    }
}
