/*
 * Summarizes a set of planes as one mean plane plus two spread values. FromPointsWithCount drops
 * invalid planes, normalizes the rest and sums their coefficients. It then normalizes that sum to
 * get the mean, and measures the spread of the normals and of the Z coefficient around it.
 * FromPoints does the same work but discards the count.
 */
using System.Linq;

using static System.Math;

internal struct PointSpread
{
	public PlaneEquation Point;

	public double VarianceX;

	public double VarianceY;

	public PointSpread(PlaneEquation point, double varianceX, double varianceY)
	{
		this.Point = point;
		this.VarianceX = varianceX;
		this.VarianceY = varianceY;
	}

	public bool IsValid => this.Point.IsValid;

	public double GetStdDevX() => Sqrt(this.VarianceX);
	public double GetStdDevY() => Sqrt(this.VarianceY);

	public static PointSpread FromPoints(System.Collections.Generic.IEnumerable<PlaneEquation> points)
		=> FromPointsWithCount(points, out var __count);

	public static PointSpread FromPointsWithCount(System.Collections.Generic.IEnumerable<PlaneEquation> points, out int count)
	{
		var validPoints = points.Where(p => p.IsValid).Select(p => PlaneEquation.Normalize(p)).ToList();
		count = validPoints.Count;
		if (validPoints.Count == 0)
		{
			// With no valid planes, count is 0 and the default struct is returned.
			return default;
		}

		// Each plane was normalized first, so every plane weighs equally in this summed mean
		// before it is normalized again.
		var mean = default(PlaneEquation);
		mean.D = validPoints.Sum(p => p.D);
		mean.X = validPoints.Sum(p => p.X);
		mean.Y = validPoints.Sum(p => p.Y);
		mean.Z = validPoints.Sum(p => p.Z);
		mean.Normalize();

		// VarianceX measures how far each normal lies from the mean normal against a target of 0;
		// VarianceY measures Z around the mean Z, and the GetStdDev methods take their square
		// roots.
		var varianceX = StatsExtensions.DeviationFromTarget(validPoints.Select(p => Vector32.Distance(p.GetNormal(), mean.GetNormal())), 0);
		var varianceY = StatsExtensions.DeviationFromTarget(validPoints.Select(p => p.Z), mean.Z);
		return new PointSpread(mean, varianceX, varianceY);
	}
}
