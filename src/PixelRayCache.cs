/*
 * Caches per-pixel ray slopes for a camera, plus a lazily built projector that maps vectors back
 * to pixels. The slope table is either supplied through SetPoints or computed on first use from
 * the Primary size and Secondary orientation. Replacing the table drops the projector, so the next
 * GetIndex or FindPoint rebuilds it from the new table. GetRay scales a pixel's slope pair by a
 * depth to give a vector.
 */
using System.Runtime.CompilerServices;

using System;
using System.Diagnostics.Contracts;


/// <summary>
/// Calculates and distributes ray directions for each pixel.
/// </summary>
public sealed class PixelRayCache: ResultPair
{
    private Point2D[] raydir;
    private ImageProjector pxLut;

    public PixelRayCache(Size3 sdal, Orientation cam, Point2D[] raydir): base(sdal, cam)
    {
        SetPoints(raydir);
    }

    public Point2D[] GetPoints()
    {
        return CRayDir();
    }

    public void SetPoints(Point2D[] _raydir)
    {
        if (_raydir != raydir)
        {
            raydir = _raydir;
            // The projector was built from the old table, so it is discarded; the check is by
            // reference, and passing null makes the table recompute on next use.
            pxLut = null;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Point2D[] CRayDir()
    {
        if (raydir == null)
        {
            raydir = CompRayDirs();
        }
        return raydir;
    }
    public ImageProjector GetIndex()
    {
        return CPixelLUT();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private ImageProjector CPixelLUT()
    {
        if (pxLut == null)
        {
            pxLut = new ImageProjector(Primary, Secondary, CRayDir());
        }
        return pxLut;
    }

    /// <summary>
    /// Calculates the direction to (x, y) based on having z away from it in the view direction.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public Vector32 GetRay(int x, int y, double dist)
    {
        Vector32 v = GetSingleDist(x, y, dist);
        return v;
    }

    /// <summary>
    /// Calculates the direction to (x, y) based on having z away from it in the view direction.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Vector32 GetSingleDist(int x, int y, double dist)
    {
        Point2D[] tbl = CRayDir();
        Size3 res = Primary;
        Point2D d = tbl[res.ToIndex(x, y)];
        // Depth runs along negative z. For example, a slope of (0.1, -0.2) at dist 10 gives (1,
        // -2, -10).
        Vector32 v = new Vector32(d.X * dist, d.Y * dist, -dist);
        return v;
    }
    /// <summary>
    /// Calculates the direction to the specified point.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public Vector32 GetRay(int x, int y, FixedValue srcr)
    {
        Vector32 v = GetSingleDist(x, y, srcr.ToDouble());
        return v;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Point2D? FindPoint(Vector32 a)
    {
        ImageProjector by = CPixelLUT();
        Vector32 coord = a;
        Point2D? b = by.ProjectPoint(coord);
        return b;
    }

    private Point2D[] CompRayDirs()
    {
        int i, j, h, w;
        Size3 vp = Primary;
        w = vp.GetWidth();
        vp = Primary;
        h = vp.Height;
        Point2D[] raydir;
        int k = 0;
        Orientation c = Secondary;
        // The half-angle tangent is divided by the width so that tanX * (2j - w) spans the view.
        // For example, with w = 4, j = 0 gives -tan(roll/2) and j = 2 gives 0.
        double tanX = Math.Tan(c.GetRoll() / 2.0) / w;
        c = Secondary;
        double tanY = Math.Tan(c.GetPitch() / 2.0) / h;
        vp = Primary;
        raydir = new Point2D[vp.Area()];
        for (i = 0; i < h; i++)
        {
            for (j = 0; j < w; j++)
            {
                // Rows are stored in y order and then x order. The y term is negated, so row 0
                // gets +tan(pitch/2) and lower rows decrease.
                raydir[k++] = new Point2D(tanX * (2 * j - w), tanY * (-2 * i + h));
            }
        }
        return raydir;
    }
}
