/*
 * Finds edge points in a grid of fixed-point tile values held by a TileView and turns them into
 * averaged Vector32 rays taken from the view's source. Public entry points take global Point2D
 * positions, check them against the source's Primary bounds, and round them into view-local grid
 * cells. From there they cast short rasterized rays with FindEdge, which stops at the last valid
 * cell before an invalid or off-grid one. Most entry points cast several parallel rays from points
 * spread along the ray's perpendicular, average the hits, and return null when nothing is hit.
 * TraceIsoline instead follows a target Z value after applying a Placement, and TraceContour walks
 * the border of connected cells with WalkRing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

internal static class EdgeTracer
{
  /// <summary>
  /// Eight neighbour steps, each turned 45 degrees from the one before, so index ± 1 (mod 8)
  /// rotates one step and index + 4 is the opposite step; WalkRing depends on this order and needs
  /// its heading to match one of these entries.
  /// </summary>
  private static readonly GridPoint[] Offsets =
  {
    new GridPoint(1, 0),
    new GridPoint(1, 1),
    new GridPoint(0, 1),
    new GridPoint(-1, 1),
    new GridPoint(-1, 0),
    new GridPoint(-1, -1),
    new GridPoint(0, -1),
    new GridPoint(1, -1),
  };

  /// <summary>
  /// Returns null when the point lies outside Primary; otherwise it averages the rays of valid
  /// cells in an 11x11 square (radius 5) centred a few rows above the point.
  /// </summary>
  public static Vector32? FindEdgePoint(TileView view, Point2D point)
  {
    if (!IsLocationValid(view, ref point))
    {
      return null;
    }

    var local = ToGridPoint(view, ref point);
    var y = local.Y;
    var grid = view.GetCellGrid();
    // Shift the point up by a small share of the grid height.
    local.Y = y - FloorToInt32(grid.Height * 0.03);
    return AverageNeighbourhood(view, local, 5);
  }

  // Finds the middle point between the crossings on both sides.
  public static Vector32? MidpointCrossing(TileView view, Point2D start, Point2D end)
  {
    // Both sides must produce a hit; a miss on either side gives null rather than a one-sided
    // result.
    var leftEdge = OffsetCrossing(view, start, end, true);
    if (!leftEdge.HasValue)
    {
      return null;
    }
    var rightEdge = OffsetCrossing(view, start, end, false);
    if (!rightEdge.HasValue)
    {
      return null;
    }
    return (leftEdge.Value + rightEdge.Value) / 2.0;
  }

  public static Vector32? OffsetCrossing(TileView view, Point2D start, Point2D end, bool leftSide)
  {
    if (!IsLocationValid(view, ref end))
    {
      return null;
    }
    // The rays start 30% of the way from start to end, e.g. start (100,40) and end (0,40) give
    // (70,40).
    var blended = start * 0.7 + end * 0.3;
    var first = ToGridPoint(view, ref start);
    var second = ToGridPoint(view, ref end);
    // The ray runs perpendicular to the start-end line, 100 times its length; e.g. first (10,10)
    // and second (10,20) give (-1000,0) for the left side and (1000,0) for the right.
    var sign = leftSide ? 1 : -1;
    return SampleAlong(view, blended,
      new GridPoint(sign * (first.Y - second.Y) * 100, -sign * (first.X - second.X) * 100));
  }

  public static Vector32? TraceIsoline(TileView view, Point2D start, Point2D end, double target, Placement placement)
  {
    if (!IsLocationValid(view, ref start) ||
        !IsLocationValid(view, ref end))
    {
      return null;
    }

    var first = ToGridPoint(view, ref start);
    var second = ToGridPoint(view, ref end);
    // The direction is flipped if needed, so the rays run from first towards where the target
    // value is expected.
    var direction = OrientDirection(view, first, second, target, placement);
    var normal = new GridPoint(direction.Y, -direction.X);
    var tiles = view.GetTiles();
    var count = 0;
    var sum = new GridPoint(0, 0);
    // Only one side is sampled: the start cell and the next two cells along the normal, each
    // searching along direction for the cell closest to the target.
    AccumulateIsoline(view, tiles, target, placement, first, normal, direction, 0, 3, ref count, ref sum);
    if (count == 0)
    {
      return null;
    }
    // The rounded mean of the hit cells is then re-centred horizontally, with a width tolerance of
    // 0.2.
    sum.DivideRounded(count);
    return RefineEdge(view, sum, 0.2);
  }

  /// <summary>
  /// Casts five horizontal rays to the right and five to the left of the point, and averages the
  /// 5x5 neighbourhood around the midpoint of the two edges found.
  /// </summary>
  public static Vector32? RefineEdge(TileView view, GridPoint point, double tolerance)
  {
    var right = ProbeEdge(view, point, new GridPoint(100, 0));
    if (!right.HasValue)
    {
      return null;
    }
    var left = ProbeEdge(view, point, new GridPoint(-100, 0));
    if (!left.HasValue)
    {
      return null;
    }
    // Example: a view width of 640 with tolerance 0.2 allows a gap of at most 128 cells; a wider
    // gap means the two edges are not taken as one region's borders.
    if (Math.Abs(right.Value.X - left.Value.X) > FloorToInt32(view.GetWidth() * tolerance))
    {
      // Falls back to averaging around the unrefined point.
      return AverageNeighbourhood(view, point, 2);
    }
    var middle = MidPoint(ref right, ref left);
    if (!middle.HasValue)
    {
      return null;
    }
    return AverageNeighbourhood(view, middle.Value, 2);
  }

  /// <summary>
  /// Same as RefineEdge but starts from a global point, and the wide-gap fallback samples at that
  /// global point through SampleAtPoint.
  /// </summary>
  public static Vector32? RefineEdgeAt(TileView view, Point2D point, double tolerance)
  {
    var right = ProbeEdge(view, point, new GridPoint(100, 0));
    if (!right.HasValue)
    {
      return null;
    }
    var left = ProbeEdge(view, point, new GridPoint(-100, 0));
    if (!left.HasValue)
    {
      return null;
    }
    if (Math.Abs(right.Value.X - left.Value.X) > FloorToInt32(view.GetWidth() * tolerance))
    {
      return SampleAtPoint(view, point);
    }
    var middle = MidPoint(ref right, ref left);
    if (!middle.HasValue)
    {
      return null;
    }
    return AverageNeighbourhood(view, middle.Value, 2);
  }

  public static Vector32? ScanRight(TileView view, Point2D point)
  {
    // A ray 100 cells long to the right; ScanLeft mirrors it.
    return SampleAlong(view, point, new GridPoint(100, 0));
  }

  public static Vector32? ScanLeft(TileView view, Point2D point)
  {
    return SampleAlong(view, point, new GridPoint(-100, 0));
  }

  public static Vector32? SampleAlong(TileView view, Point2D point, GridPoint direction)
  {
    if (!IsLocationValid(view, ref point))
    {
      return null;
    }
    var start = ToGridPoint(view, ref point);
    return SampleRay(view, start, direction);
  }

  /// <summary>
  /// Averages the rays of up to five edge cells, one per ray cast along direction from start and
  /// from two cells on each side of it.
  /// </summary>
  public static Vector32? SampleRay(TileView view, GridPoint start, GridPoint direction)
  {
    var tiles = view.GetTiles();
    var count = 0;
    var sum = Vector32.Zero;
    var normal = new GridPoint(direction.Y, -direction.X);
    // The first pass takes start and two cells along the normal; after negation the second pass
    // skips start (skip 1) so it is not counted twice.
    AccumulateEdgeSamples(view, tiles, start, normal, direction, 0, 3, ref count, ref sum);
    normal.Negate();
    AccumulateEdgeSamples(view, tiles, start, normal, direction, 1, 2, ref count, ref sum);
    if (count == 0)
    {
      return null;
    }
    sum.Divide(count);
    return sum;
  }

  private static GridPoint? ProbeEdge(TileView view, Point2D point, GridPoint direction)
  {
    if (!IsLocationValid(view, ref point))
    {
      return null;
    }
    var start = ToGridPoint(view, ref point);
    return ProbeEdge(view, start, direction);
  }

  /// <summary>
  /// Like SampleRay but averages the edge cell positions, rounded, instead of their rays.
  /// </summary>
  private static GridPoint? ProbeEdge(TileView view, GridPoint start, GridPoint direction)
  {
    var tiles = view.GetTiles();
    var count = 0;
    var sum = default(GridPoint);
    var normal = new GridPoint(direction.Y, -direction.X);
    AccumulateEdgePoints(tiles, view.GetCellGrid(), start, normal, direction, 0, 3, ref count, ref sum);
    normal.Negate();
    AccumulateEdgePoints(tiles, view.GetCellGrid(), start, normal, direction, 1, 2, ref count, ref sum);
    if (count == 0)
    {
      return null;
    }
    sum.DivideRounded(count);
    return sum;
  }

  public static Vector32? SampleBetween(TileView view, Point2D start, Point2D end)
  {
    if (!IsLocationValid(view, ref start) ||
        !IsLocationValid(view, ref end))
    {
      return null;
    }
    var point = ToGridPoint(view, ref start);
    // The ray runs away from end, four times the start-end distance; e.g. start (50,50) and end
    // (40,50) give (40,0).
    var pointDelta = GridPoint.FromDoublePoint((start - end) * 4.0);
    var normal = new GridPoint(pointDelta.Y, -pointDelta.X);
    return FindFurthestEdge(view, point, normal, pointDelta, 3);
  }

  // Follows the outline from the edge beside the start point and returns the point furthest away from it.
  public static Vector32? TraceContour(TileView view, Point2D start, Point2D end, bool towardsLeft)
  {
    var tiles = view.GetTiles();
    var grid = view.GetCellGrid();
    // start is neither bounds-checked nor clamped here; FindEdge and grid.Contains reject cells
    // off the grid.
    var offset = start - end;
    // Picks the perpendicular side: towardsLeft turns offset one way, otherwise the other way.
    var normal = towardsLeft ? new Point2D(-offset.Y, offset.X) : new Point2D(offset.Y, -offset.X);
    GridPoint? outside;
    // Moves from start along the normal to the last valid cell, and also gets the first cell past
    // it, which sets the walk's initial heading.
    var edge = FindEdge(tiles, grid, view.ToLocal(GridPoint.FromDoublePoint(start)),
      GridPoint.FromDoublePoint(normal), out outside);
    if (!edge.HasValue)
    {
      return null;
    }

    // The capacity also bounds the walk: WalkRing can circle a closed border forever, so filling
    // the list ends the trace with null before the list would grow.
    var path = new List<GridPoint>(2 * (grid.GetWidth() + grid.Height));
    var maxDistance = -1.0;
    var maxIndex = -1;
    // Integer maths: a height of 80 gives 72, so the walk stops once it passes below row 72.
    var bottom = 9 * grid.Height / 10;
    var length = offset.Length();
    var heading = outside.HasValue
      ? new GridPoint(outside.Value.X - edge.Value.X, outside.Value.Y - edge.Value.Y)
      : towardsLeft ? new GridPoint(-1, 0) : new GridPoint(1, 0);

    // The walk turns clockwise for the right side and the other way for the left.
    foreach (var point in WalkRing(tiles, grid, edge.Value, heading, !towardsLeft))
    {
      if (point.Y > bottom)
      {
        break;
      }
      path.Add(point);
      if (path.Count == path.Capacity)
      {
        return null;
      }
      // Path cells are local, so they are mapped back to global coordinates before measuring from
      // start.
      var distance = ((Point2D)view.ToGlobal(point) - start).Length();
      if (distance > maxDistance)
      {
        maxDistance = distance;
        maxIndex = path.Count - 1;
        // Example: with length 20 the walk stops past distance 50, or (below) once it falls back
        // more than 10 below the best distance so far.
        if (distance > 2.5 * length)
        {
          break;
        }
      }
      else if (distance < maxDistance - 0.5 * length)
      {
        break;
      }
    }

    var found = -1;
    if (maxIndex >= 0)
    {
      // A maximum well before the end is a real turning point; one among the last five cells may
      // just mean the walk was cut off while still moving away.
      if (maxIndex < path.Count - 5)
      {
        found = maxIndex;
      }
      else
      {
        // In that case only the prefix up to the last cell with valid side neighbours is searched
        // again for the furthest point.
        var last = FindLastBorderIndex(path, tiles, grid, towardsLeft);
        if (last >= 0)
        {
          maxDistance = -1.0;
          maxIndex = -1;
          for (var i = 0; i <= last; i++)
          {
            var distance = ((Point2D)view.ToGlobal(path[i]) - start).Length();
            if (distance > maxDistance)
            {
              maxDistance = distance;
              maxIndex = i;
            }
          }
          found = maxIndex;
        }
      }
    }
    if (found < 0)
    {
      return null;
    }
    // The chosen local cell is handed to the view to produce the result.
    return view.FindCell(path[found]);
  }

  /// <summary>
  /// Scans the path backwards for the last cell whose neighbour on the given side and that
  /// neighbour's cell at Y - 1 are both valid; cells off the grid count as invalid, and -1 means
  /// none.
  /// </summary>
  private static int FindLastBorderIndex(IReadOnlyList<GridPoint> path, FixedValue[] tiles, Size3 grid, bool towardsLeft)
  {
    var side = towardsLeft ? -1 : 1;
    for (var i = path.Count - 1; i >= 0; i--)
    {
      var point = path[i];
      var beside = new GridPoint(point.X + side, point.Y);
      var above = new GridPoint(point.X + side, point.Y - 1);
      var besideValue = grid.Contains(beside) ? tiles[grid.ToIndex(beside)] : FixedValue.Invalid;
      var aboveValue = grid.Contains(above) ? tiles[grid.ToIndex(above)] : FixedValue.Invalid;
      if (besideValue.IsValid && aboveValue.IsValid)
      {
        return i;
      }
    }
    return -1;
  }

  public static Vector32? SampleAtPoint(TileView view, Point2D point)
  {
    if (!IsLocationValid(view, ref point))
    {
      return null;
    }
    // Radius 2 averages up to 25 cells.
    return AverageNeighbourhood(view, ToGridPoint(view, ref point), 2);
  }

  // Averages all valid cells in a square around the given point.
  public static Vector32? AverageNeighbourhood(TileView view, GridPoint center, int radius)
  {
    var grid = view.GetCellGrid();
    var tiles = view.GetTiles();
    var count = 0;
    var sum = Vector32.Zero;
    // The square has (2 * radius + 1)^2 cells, e.g. 121 for radius 5.
    for (var dx = -radius; dx <= radius; dx++)
    {
      for (var dy = -radius; dy <= radius; dy++)
      {
        var point = new GridPoint(center.X + dx, center.Y + dy);
        if (!grid.Contains(point))
        {
          continue;
        }
        var value = tiles[grid.ToIndex(point)];
        if (!value.IsValid)
        {
          continue;
        }
        // The source works in global coordinates, so the view offset is added back.
        sum.Add(view.GetSource().GetRay(point.X + view.Left, point.Y + view.Top, value));
        count++;
      }
    }
    if (count == 0)
    {
      return null;
    }
    sum.Divide(count);
    return sum;
  }

  /// <summary>
  /// Like SampleRay, but the rays run from start away from end at three times their distance, e.g.
  /// start (20,20) and end (20,25) give (0,-15).
  /// </summary>
  public static Vector32? SampleGradient(TileView view, Point2D start, Point2D end)
  {
    if (!IsLocationValid(view, ref start) ||
        !IsLocationValid(view, ref end))
    {
      return null;
    }
    var point = ToGridPoint(view, ref start);
    var direction = GridPoint.FromDoublePoint((start - end) * 3.0);
    var normal = new GridPoint(direction.Y, -direction.X);
    var tiles = view.GetTiles();
    var count = 0;
    var sum = Vector32.Zero;
    AccumulateEdgeSamples(view, tiles, point, normal, direction, 0, 3, ref count, ref sum);
    normal.Negate();
    AccumulateEdgeSamples(view, tiles, point, normal, direction, 1, 2, ref count, ref sum);
    if (count == 0)
    {
      return null;
    }
    sum.Divide(count);
    return sum;
  }

  public static Vector32? SampleTangent(TileView view, Point2D start, Point2D end)
  {
    if (!IsLocationValid(view, ref start) ||
        !IsLocationValid(view, ref end))
    {
      return null;
    }
    var point = ToGridPoint(view, ref start);
    var step = GridPoint.FromDoublePoint(end - start);
    var direction = new GridPoint(step.Y, -step.X);
    // Keeps the ray direction at Y <= 0: step (-10,0) gives (0,10), which is negated to (0,-10);
    // with Y equal to 0 nothing changes.
    if (direction.Y > 0)
    {
      direction.Negate();
    }
    var tiles = view.GetTiles();
    var count = 0;
    var sum = Vector32.Zero;
    // Rays start at start and three cells towards end (take 4), then two cells on the other side,
    // up to six in all.
    AccumulateEdgeSamples(view, tiles, point, step, direction, 0, 4, ref count, ref sum);
    step.Negate();
    AccumulateEdgeSamples(view, tiles, point, step, direction, 1, 2, ref count, ref sum);
    if (count == 0)
    {
      return null;
    }
    sum.Divide(count);
    return sum;
  }

  /// <summary>
  /// Checks global coordinates against the Primary size only, not the view bounds; NaN fails each
  /// comparison and so gives false.
  /// </summary>
  private static bool IsLocationValid(TileView view, ref Point2D point)
  {
    return point.X >= 0 &&
           point.Y >= 0 &&
           point.X < view.GetSource().Primary.GetWidth() &&
           point.Y < view.GetSource().Primary.Height;
  }

  // Convert floating point value to integer (rounding half up)
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static int FloorToInt32(double value)
  {
    // Example: 2.5 gives 3 and -2.5 gives -2.
    return (int)Math.Floor(value + 0.5);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static GridPoint MidPoint(ref GridPoint a, ref GridPoint b)
  {
    var middle = new GridPoint(a.X + b.X, a.Y + b.Y);
    middle.DivideRounded(2);
    return middle;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static GridPoint? MidPoint(ref GridPoint? a, ref GridPoint? b)
  {
    var middle = new GridPoint(a.Value.X + b.Value.X, a.Value.Y + b.Value.Y);
    middle.DivideRounded(2);
    return middle;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static GridPoint ToGridPoint(TileView view, ref Point2D point)
  {
    // Example: (12.6, 7.4) with Left 10 and Top 5 rounds to (13,7) and gives local (3,2).
    return new GridPoint(FloorToInt32(point.X) - view.Left, FloorToInt32(point.Y) - view.Top);
  }

  // Searches edges from points on both sides of the start and keeps the one furthest along the direction.
  private static Vector32? FindFurthestEdge(TileView view, GridPoint start, GridPoint step, GridPoint direction, int reach)
  {
    var tiles = view.GetTiles();
    var grid = view.GetCellGrid();
    GridPoint? best = null;
    // The positive side takes reach + 1 points including start; the negative side skips start,
    // giving at most 2 * reach + 1 rays.
    foreach (var point in Enumerable.Take(
      LineRasterizer.GetLinePointsByCoords(start.X, start.Y, start.X + step.X, start.Y + step.Y), reach + 1))
    {
      var edge = FindEdge(tiles, grid, point, direction);
      IntegrateBestLocationFromPoints(ref best, edge, start, direction);
    }
    foreach (var point in Enumerable.Take(Enumerable.Skip(
      LineRasterizer.GetLinePointsByCoords(start.X, start.Y, start.X - step.X, start.Y - step.Y), 1), reach))
    {
      var edge = FindEdge(tiles, grid, point, direction);
      IntegrateBestLocationFromPoints(ref best, edge, start, direction);
    }
    if (!best.HasValue)
    {
      return null;
    }
    // best always comes from FindEdge, so this index is a valid cell inside the grid.
    var value = tiles[grid.ToIndex(best.Value)];
    return view.GetSource().GetRay(best.Value.X + view.Left, best.Value.Y + view.Top, value);
  }

  // Keep the location that lies further along the direction
  private static void IntegrateBestLocationFromPoints(ref GridPoint? best, GridPoint? candidate, GridPoint startPoint,
    GridPoint direction)
  {
    if (!candidate.HasValue)
    {
      return;
    }
    if (!best.HasValue)
    {
      best = candidate;
      return;
    }
    var num = CalculateDotProductOfPoints(best.Value, startPoint, direction);
    // The comparison is strict, so on a tie the earlier candidate is kept.
    if (CalculateDotProductOfPoints(candidate.Value, startPoint, direction) > num)
    {
      best = candidate;
    }
  }

  // Dot product of the offset between two points with a direction.
  private static int CalculateDotProductOfPoints(GridPoint a, GridPoint s, GridPoint direction)
  {
    // Example: a = (5,3), s = (2,3) and direction (40,0) give 120.
    var delta = direction.X * (a.X - s.X) + direction.Y * (a.Y - s.Y);
    return delta;
  }

  /// <summary>
  /// Rasterizes from start to start + step, keeps take points after skipping skip, casts a ray
  /// along direction from each, and adds the edge cell's ray; misses change neither count nor sum.
  /// </summary>
  private static void AccumulateEdgeSamples(TileView view, FixedValue[] tiles, GridPoint start, GridPoint step,
    GridPoint direction, int skip, int take, ref int count, ref Vector32 sum)
  {
    var grid = view.GetCellGrid();
    foreach (var point in Enumerable.Take(Enumerable.Skip(
      LineRasterizer.GetLinePointsByCoords(start.X, start.Y, start.X + step.X, start.Y + step.Y), skip), take))
    {
      var edge = FindEdge(tiles, grid, point, direction);
      if (!edge.HasValue)
      {
        continue;
      }
      var value = tiles[grid.ToIndex(edge.Value)];
      sum.Add(view.GetSource().GetRay(edge.Value.X + view.Left, edge.Value.Y + view.Top, value));
      count++;
    }
  }

  private static void AccumulateEdgePoints(FixedValue[] tiles, Size3 grid, GridPoint start, GridPoint step,
    GridPoint direction, int skip, int take, ref int count, ref GridPoint sum)
  {
    foreach (var point in Enumerable.Take(Enumerable.Skip(
      LineRasterizer.GetLinePointsByCoords(start.X, start.Y, start.X + step.X, start.Y + step.Y), skip), take))
    {
      var edge = FindEdge(tiles, grid, point, direction);
      if (!edge.HasValue)
      {
        continue;
      }
      sum.X += edge.Value.X;
      sum.Y += edge.Value.Y;
      count++;
    }
  }

  // Flips the direction when the target value lies on the other side of the start.
  private static GridPoint OrientDirection(TileView view, GridPoint first, GridPoint second, double target,
    Placement placement)
  {
    // Without a value at first, the raw first-to-second direction is kept.
    var direction = new GridPoint(second.X - first.X, second.Y - first.Y);
    var firstCell = view.FindCell(first.X, first.Y);
    var secondCell = view.FindCell(second.X, second.Y);
    if (!firstCell.HasValue)
    {
      return direction;
    }
    var firstValue = placement.Apply(firstCell.Value).Z;
    double secondValue;
    if (secondCell.HasValue)
    {
      secondValue = placement.Apply(secondCell.Value).Z;
    }
    else
    {
      // A missing second value is assumed to rise by one per row from first towards lower Y.
      secondValue = firstValue + (first.Y - second.Y);
    }
    // Flips when target lies on the other side of firstValue from secondValue: values 10 and 12
    // with target 8 give +1 * -1 < 0. Any zero difference leaves the direction as is.
    if (Math.Sign(secondValue - firstValue) * Math.Sign(target - firstValue) < 0)
    {
      direction.Negate();
    }
    return direction;
  }

  private static void AccumulateIsoline(TileView view, FixedValue[] tiles, double target, Placement placement,
    GridPoint start, GridPoint step, GridPoint direction, int skip, int take, ref int count, ref GridPoint sum)
  {
    foreach (var point in Enumerable.Take(Enumerable.Skip(
      LineRasterizer.GetLinePointsByCoords(start.X, start.Y, start.X + step.X, start.Y + step.Y), skip), take))
    {
      var hit = FindIsolinePoint(view, tiles, point, direction, target, placement);
      if (!hit.HasValue)
      {
        continue;
      }
      sum.X += hit.Value.X;
      sum.Y += hit.Value.Y;
      count++;
    }
  }

  private static GridPoint? FindEdge(FixedValue[] tiles, Size3 grid, GridPoint start, GridPoint direction)
  {
    GridPoint? outside;
    return FindEdge(tiles, grid, start, direction, out outside);
  }

  // Returns the last valid cell along the direction and the first cell behind it.
  private static GridPoint? FindEdge(FixedValue[] tiles, Size3 grid, GridPoint start, GridPoint direction,
    out GridPoint? outside)
  {
    // Returns null with outside set to start when start itself is invalid; outside stays null if
    // every cell on the ray is valid. Valid cells past a gap are never reached.
    GridPoint? last = null;
    outside = null;
    foreach (var point in LineRasterizer.GetLinePointsByCoords(start.X, start.Y, start.X + direction.X,
      start.Y + direction.Y))
    {
      if (grid.Contains(point) && tiles[grid.ToIndex(point)].IsValid)
      {
        last = point;
        continue;
      }
      outside = point;
      break;
    }
    return last;
  }

  // Walks along the border of connected valid cells.
  private static IEnumerable<GridPoint> WalkRing(FixedValue[] cells, Size3 grid, GridPoint start, GridPoint direction,
    bool clockwise)
  {
    // Yields start, then each neighbour it accepts, turning in the given rotation. The walk only
    // ends when all neighbours are rejected, so callers must stop it.
    if (!grid.Contains(start))
    {
      yield break;
    }
    var current = cells[grid.ToIndex(start)];
    if (!current.IsValid)
    {
      yield break;
    }
    yield return start;

    // The heading is reduced to signs so that it matches an Offsets entry.
    var heading = new GridPoint(Math.Sign(direction.X), Math.Sign(direction.Y));
    var index = Array.IndexOf(Offsets, heading);
    var position = start;
    var attempts = 0;
    do
    {
      var offset = Offsets[index];
      var next = new GridPoint(position.X + offset.X, position.Y + offset.Y);
      if (grid.Contains(next))
      {
        var value = cells[grid.ToIndex(next)];
        // A neighbour counts as part of the border only if it is valid and its Thousandths differ
        // from the current cell's by less than 100, so sharp jumps act as boundaries while gradual
        // drift is followed.
        if (value.IsValid && Math.Abs(value.Thousandths - current.Thousandths) < 100)
        {
          current = value;
          var back = (index + Offsets.Length / 2) % Offsets.Length;
          // Restarts the sweep next to the reverse of the step just taken; with the increment
          // below, the next try begins two steps against the rotation from the move (index i
          // becomes i + 6 mod 8).
          index = clockwise ? (back + 1) % Offsets.Length : (back - 1 + Offsets.Length) % Offsets.Length;
          position = next;
          attempts = 0;
          yield return position;
        }
      }
      // attempts counts consecutive rejections, so eight misses without a move end the
      // enumeration.
      index = clockwise ? (index + 1) % Offsets.Length : (index - 1 + Offsets.Length) % Offsets.Length;
      attempts++;
    } while (attempts < 8);
  }

  /// <summary>
  /// Walks the ray until it leaves the grid, skipping cells without a value, and returns the cell
  /// whose placed Z is closest to target before values start moving away; null if no cell has a
  /// value.
  /// </summary>
  private static GridPoint? FindIsolinePoint(TileView view, FixedValue[] tiles, GridPoint start, GridPoint direction,
    double target, Placement placement)
  {
    var grid = view.GetCellGrid();
    var lastValue = double.MaxValue;
    GridPoint? best = null;
    foreach (var point in LineRasterizer.GetLinePointsByCoords(start.X, start.Y, start.X + direction.X,
      start.Y + direction.Y))
    {
      if (!grid.Contains(point))
      {
        break;
      }
      var cell = view.GetCellAt(point.X + view.Left, point.Y + view.Top);
      if (cell.HasValue)
      {
        cell = placement.Apply(cell.Value);
        // Example: target 5 with Z values 9, 7, 6, 4.5, 3 gives distances 4, 2, 1, 0.5, 2, so the
        // walk stops at 3 and returns the 4.5 cell; equal distances keep going.
        if (lastValue != double.MaxValue && Math.Abs(lastValue - target) < Math.Abs(cell.Value.Z - target))
        {
          break;
        }
        lastValue = cell.Value.Z;
        best = point;
      }
    }
    return best;
  }
}
