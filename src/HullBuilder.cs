using System;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Quickhull-style convex hull and shoelace polygon area over 2D points.
/// </summary>
internal static class HullBuilder
{
	/// <summary>
	/// Points must be in boundary order, with either winding, and there must be at least one. Abs
	/// removes the sign that the winding gives. E.g. the unit square (0,0),(1,0),(1,1),(0,1) sums
	/// to -1, giving 1.
	/// </summary>
	public static double PolygonArea(IReadOnlyList<Point2D> points)
	{
		var result = 0.0d;
		for (var i = 1; i < points.Count; i++)
		{
			result += GetShoelaceCalcResult(points[i - 1], points[i]);
		}

		// Closing edge from the last point back to the first; without it the polygon stays open.
		result += GetShoelaceCalcResult(points[points.Count - 1], points[0]);
		return Math.Abs(result);
	}

	/// <summary>
	/// Trapezoid term for one edge: horizontal run times mean height.
	/// </summary>
	private static double GetShoelaceCalcResult(Point2D a, Point2D b)
	{
		var secondPoint = b;
		var x = secondPoint.X - a.X;
		var averageY = (secondPoint.Y + a.Y) / 2;
		var shoelaceResult = x * averageY;
		return shoelaceResult;
	}

	/// <summary>
	/// Hull vertices come back in cyclic order, with the list wrapping from its last entry to its
	/// first, so the result suits PolygonArea. Points lying exactly on a hull edge are left out.
	/// </summary>
	public static List<Point2D> BuildHull(IReadOnlyList<Point2D> points)
	{
		var result = new List<Point2D>();

		// Up to three points come back unchanged and in input order.
		if (points.Count <= 3)
		{
			// already convex
			result.AddRange(points);
			return result;
		}

		var pl = points.First(p => p.X == points.Min(fep => fep.X));
		var pr = points.First(p => p.X == points.Max(fep => fep.X));

		result.Add(pl);
		result.Add(pr);

		// Points strictly on either side of pl→pr. Points on that line lie between the X extremes,
		// so they are not hull vertices and drop out.
		var q1 = points.Where(p => Sign(ref pl, ref pr, ref p) > 0).ToList();
		var q2 = points.Where(p => Sign(ref pl, ref pr, ref p) < 0).ToList();

		SplitHull(pl, pr, q1, result);
		// The arguments are swapped so the side negative for pl→pr is positive for pr→pl, as
		// SplitHull expects. Its points are inserted before pl, wrapping between pr and pl.
		SplitHull(pr, pl, q2, result);

		return result;
	}

	/// <summary>
	/// Inserts just before b the hull vertices among others. Expects b already in result and others
	/// strictly on the positive side of a→b; others is consumed.
	/// </summary>
	public static void SplitHull(
		Point2D a,
		Point2D b,
		List<Point2D> others,
		List<Point2D> result)
	{
		var origIndex = result.IndexOf(b);

		if (others.Count == 0)
		{
			// no more points, return
			return;
		}

		if (others.Count == 1)
		{
			// one last point
			result.Insert(origIndex, others[0]);
			others.RemoveAt(0);
			return;
		}

		// find the point that is most distant from the line a - b
		var distanceFromLine = 0.0d;
		// Every point in others is off the line a–b, so some distance exceeds zero and index gets
		// set.
		int index = -1;

		for (var i = 0; i < others.Count; i++)
		{
			var eval = GetDistanceFromLine(ref a, ref b, others[i]);
			if (eval > distanceFromLine)
			{
				distanceFromLine = eval;
				index = i;
			}
		}

		var newPoint = others[index];

		// Removed from others first so the sub-lists below cannot pick it again.
		MoveFurthestPointToHull(result, origIndex, others, index);

		// points outside the lines a - c and c - b
		var aToC = others.Where(p => Sign(ref a, ref newPoint, ref p) > 0).ToList();
		var cToB = others.Where(p => Sign(ref newPoint, ref b, ref p) > 0).ToList();

		// Points inside triangle a, c, b are in neither list and drop out. Each call looks up its
		// own b, so the order of these two calls does not matter.
		SplitHull(a, newPoint, aToC, result);
		SplitHull(newPoint, b, cToB, result);
	}

	/// <summary>
	/// Cross-product magnitude, i.e. distance times |ab|; with a and b fixed it ranks points as
	/// true distance would. E.g. a=(0,0), b=(2,0), c=(1,3) gives 6 = 3 × 2.
	/// </summary>
	private static double GetDistanceFromLine(ref Point2D a, ref Point2D b, Point2D c)
	{
		var bDiffX = b.X - a.X;
		var evalResult =
			Math.Abs(
				(bDiffX * (a.Y - c.Y)) - ((b.Y - a.Y) * (a.X - c.X)));
		return evalResult;
	}

	/// <summary>
	/// Sign of (b−a)×(c−a): 0 on the line, and swapping a and b flips it. E.g. a=(0,0), b=(1,0),
	/// c=(0,1) gives +1.
	/// </summary>
	private static int Sign(ref Point2D a, ref Point2D b, ref Point2D c)
	{
		var bDiffX = b.X - a.X;
		var sign =
			Math.Sign(
				(bDiffX * (c.Y - a.Y)) - ((b.Y - a.Y) * (c.X - a.X)));
		return sign;
	}

	private static void MoveFurthestPointToHull(
		List<Point2D> result,
		int origIndex,
		List<Point2D> others,
		int index)
	{
		result.Insert(origIndex, others[index]);
		others.RemoveAt(index);
	}
}
