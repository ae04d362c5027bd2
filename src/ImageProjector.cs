/*
 * Maps 3D camera-space points to corrected 2D image positions. The constructor derives focal
 * lengths from the image size and two camera angles. It then fills a per-pixel offset table from
 * the input points, one per pixel in row-major order. Each grid cell's four points are projected
 * and split into two triangles, and the differences between pixel and projection are spread over
 * the covered pixels by barycentric weights. ProjectPoint applies the pinhole projection and adds
 * the bilinearly interpolated offset of the four surrounding pixels.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

public sealed class ImageProjector
{
	/// <summary>
	/// One nullable offset per pixel; null marks a pixel that no triangle covered, and any
	/// projection that touches such a pixel returns null.
	/// </summary>
	private readonly Point2D?[] offsets;
	private readonly double focalLengthX;
	private readonly double focalLengthY;
	private readonly Size3 imageSize;

	public ImageProjector(Size3 host, Orientation camera, Point2D[] inputPoints)
	{
		imageSize = host;
		offsets = new Point2D?[host.Area()];

		var img = GetSourceImage();
		// Example: a width of 640 and an angle of π/2 give 640 / (2·tan(π/4)) = 320.
		focalLengthX = img.GetWidth() / (2 * Math.Tan(camera.GetRoll() / 2.0));
		img = GetSourceImage();
		focalLengthY = img.Height / (2 * Math.Tan(camera.GetPitch() / 2.0));

		// Runs after both focal lengths are set, because the offsets are built from projections
		// that use them.
		BuildOffsets(inputPoints);
	}

	public Size3 GetSourceImage() => this.imageSize;

	public Point2D? ProjectPoint(Vector32 actualPoint)
	{
		// Non-finite coordinates and depths within 1e-6 of zero are rejected before dividing by Z.
		if (
			double.IsNaN(actualPoint.X)
			|| double.IsInfinity(actualPoint.X)
			|| double.IsNaN(actualPoint.Y)
			|| double.IsInfinity(actualPoint.Y)
			|| double.IsNaN(actualPoint.Z)
			|| double.IsInfinity(actualPoint.Z)
			|| AngleConverter.Approx(actualPoint.Z, 0.0, 1e-6))
		{
			return null;
		}

		var img = GetSourceImage();
		double x = img.GetWidth() / 2.0 - focalLengthX * actualPoint.X / actualPoint.Z;
		img = GetSourceImage();
		double y = img.Height / 2.0 + focalLengthY * actualPoint.Y / actualPoint.Z;

		int
			ix1 = (int)Math.Floor(x),
			iy1 = (int)Math.Floor(y),
			ix2 = ix1 + 1,
			iy2 = iy1 + 1;
		// These are the four pixels around (x, y); any that lies outside the image or has no
		// offset comes back null.
		Point2D? p11 = this.GetOffset(ix1, iy1), p12 = this.GetOffset(ix1, iy2), p21 = this.GetOffset(ix2, iy1), p22 = this.GetOffset(ix2, iy2);

		if (!p11.HasValue || !p12.HasValue || !p21.HasValue || !p22.HasValue)
		{
			return null;
		}

		// The bilinear weights sum to one; for x = 10.25 and y = 4.5 they are 0.375 for p11 and
		// p12 and 0.125 for p21 and p22.
		var fxy = (ix2 - x) * (iy2 - y) * p11.Value
			+ (x - ix1) * (iy2 - y) * p21.Value
			+ (ix2 - x) * (y - iy1) * p12.Value
			+ (x - ix1) * (y - iy1) * p22.Value;

		return new Point2D(x + fxy.X, y + fxy.Y);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private Point2D? GetOffset(int xi, int yi)
	{
		var img = GetSourceImage();
		if (!img.Contains(xi, yi))
		{
			return null;
		}

		return this.offsets[GetSourceImage().ToIndex(xi, yi)];
	}

	private void BuildOffsets(Point2D[] inputPoints)
	{
		var img = GetSourceImage();
		double centerX = img.GetWidth() / 2.0, centerY = img.Height / 2.0;
		img = GetSourceImage();
		// The loops stop one short of height and width because each cell also reads the pixel to
		// its right and the pixel below.
		var start = img.Height - 1;
		img = GetSourceImage();
		var end = img.GetWidth() - 1;
		var fourCorners = new[] { 0, 0, 0, 0 };
		var ips = new Point2D[fourCorners.Length];
		var dotPoints = new Point2D[fourCorners.Length];
		var projectedPoints = new Point2D[fourCorners.Length];
		var dpMinusIp = new Point2D[fourCorners.Length];

		// go through all ips and calculate the output points
		for (var y = 0; y < start; y++)
		{
			img = GetSourceImage();
			var row = img.ToIndex(0, y);
			var rowPlus1 = row + img.GetWidth();

			for (var x = 0; x < end; x++)
			{
				// setCorners
				fourCorners[0] = row;
				fourCorners[1] = row + 1;
				fourCorners[2] = rowPlus1 + 1;
				fourCorners[3] = rowPlus1;

				// prepare ips
				var containsNanInfinity = true;
				for (var pi = 0; pi < fourCorners.Length; pi++)
				{
					var ip = ips[pi] = inputPoints[fourCorners[pi]];

					if (double.IsNaN(ip.X)
					    || double.IsInfinity(ip.X)
					    || double.IsNaN(ip.Y)
					    || double.IsInfinity(ip.Y))
					{
						containsNanInfinity = false;
						break;
					}
				}

				// The flag stays true only when all four corner points are finite; otherwise the
				// cell is skipped and its pixels may stay null.
				if (containsNanInfinity)
				{
					#region Prepare dot and dp-ip

					dotPoints[0] = new Point2D(x, y);
					dotPoints[1] = new Point2D(x + 1, y);
					dotPoints[2] = new Point2D(x + 1, y + 1);
					dotPoints[3] = new Point2D(x, y + 1);

					for (var pi = 0; pi < fourCorners.Length; pi++)
					{
						var ip = ips[pi];
						// Projects the input point into pixel coordinates; the grid position minus
						// this projection becomes that corner's offset.
						projectedPoints[pi] = new Point2D(centerX + focalLengthX * ip.X, centerY - focalLengthY * ip.Y);
						dpMinusIp[pi] = dotPoints[pi] - projectedPoints[pi];
					}

					#endregion

					InterpolateArea(projectedPoints, dpMinusIp);
				}

				row++;
				rowPlus1++;
			}
		}
	}

	/// <summary>
	/// Interpolates the given area box by box.
	/// </summary>
	/// <param name="dp">The <see cref="Point2D"/> of the dot projector.</param>
	/// <param name="dpMinusIp">The <see cref="Point2D"/> of difference between inner points and dot projector points.</param>
	private void InterpolateArea(Point2D[] dp, Point2D[] dpMinusIp)
	{
		// Bounding box of the projected quad, clamped to the image, so only pixels that can fall
		// inside it are tested.
		var xMin = this.ClampX(Math.Floor(dp.Min(p => p.X)));
		var xMax = this.ClampX(Math.Ceiling(dp.Max(p => p.X)));
		var yMin = ClampY(Math.Floor(dp.Min(p => p.Y)));
		var yMax = ClampY(Math.Ceiling(dp.Max(p => p.Y)));

		for (var yi = yMin; yi <= yMax; yi++)
		{
			for (var xi = xMin; xi <= xMax; xi++)
			{
				// Each pixel tries triangle 3-0-1 first and falls back to triangle 1-2-3, the two
				// halves of the quad.
				if (!this.InterpolateTriangle(xi, yi, dp, dpMinusIp, 3, 0, 1))
				{
					this.InterpolateTriangle(xi, yi, dp, dpMinusIp, 1, 2, 3);
				}
			}
		}
	}

	private bool InterpolateTriangle(int xi, int yi, Point2D[] dps, Point2D[] ips, int iIp1, int iIp2, int iIp3)
	{
		// check if a value already has been interpolated and return if yes
		if (this.offsets[GetSourceImage().GetWidth() * yi + xi].HasValue)
		{
			return true;
		}

		// get areas from dot projector triangle
		var A1 = TriangleArea(dps[iIp1], dps[iIp2], dps[iIp3]);

		// Near-degenerate triangles are skipped to avoid dividing by a tiny area.
		if (A1 <= 0.01)
		{
			return false;
		}

		// get areas for subtriangles from x/y dot
		var point = new Point2D(xi, yi);
		var subA1 = TriangleArea(point, dps[iIp2], dps[iIp3]);
		var subA2 = TriangleArea(dps[iIp1], point, dps[iIp3]);
		var subA3 = TriangleArea(dps[iIp1], dps[iIp2], point);

		// if point is not inside the triangle, return
		if (Math.Abs(A1 - subA1 - subA2 - subA3) > 0.01)
		{
			return false;
		}

		// Each sub-area lies opposite one vertex, so a pixel on vertex iIp1 gets subA1 = A1 and
		// takes that vertex's difference exactly.
		this.offsets[GetSourceImage().GetWidth() * yi + xi] = new Point2D(
				ips[iIp1].X * subA1 / A1
				+ ips[iIp2].X * subA2 / A1
				+ ips[iIp3].X * subA3 / A1,
			ips[iIp1].Y * subA1 / A1
			+ ips[iIp2].Y * subA2 / A1
			+ ips[iIp3].Y * subA3 / A1);
		return true;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private int ClampX(double xi) => Math.Min(GetSourceImage().GetWidth() - 1, Math.Max(0, (int)xi));

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private int ClampY(double yi) => Math.Min(GetSourceImage().Height - 1, Math.Max(0, (int)yi));

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static double TriangleArea(Point2D a, Point2D b, Point2D c) => 0.5 * Math.Abs((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));
}
