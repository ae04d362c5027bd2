internal static class LineRasterizer
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static System.Collections.Generic.IEnumerable<GridPoint> GetLinePointsByRef(ref GridPoint start, ref GridPoint end)
    {
        return GetLinePointsByCoords(start.X, start.Y, end.X, end.Y);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static System.Collections.Generic.IEnumerable<GridPoint> GetLinePoints(GridPoint start, GridPoint end)
    {
        return GetLinePointsByCoords(start.X, start.Y, end.X, end.Y);
    }
    /// <summary>
    /// Bresenham line walk over integer grid points. Both endpoints are included, and equal
    /// endpoints yield a single point. For example, (0,0) to (3,1) yields (0,0), (1,0), (2,1),
    /// (3,1). The method is a lazy iterator, so nothing runs until the result is enumerated.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<GridPoint> GetLinePointsByCoords(int startX, int startY, int endX, int endY)
    {
        int x = startX;
        int y = startY;
        int deltaX = System.Math.Abs(endX - x);
        int deltaY = System.Math.Abs(endY - y);
        int stepX = x < endX ? 1 : -1;
        int stepY = y < endY ? 1 : -1;
        // The error starts at deltaX - deltaY, so the walk steps along the longer axis each time.
        int error = deltaX - deltaY;
        while (true)
        {
            yield return new GridPoint(x, y);
            if (x == endX && y == endY)
            {
                yield break;
            }
            int doubledError = 2 * error;
            // Both branches can run in one pass, which makes a diagonal step. The error term
            // decides whether x, y or both advance.
            if (doubledError > -deltaY)
            {
                error -= deltaY;
                x += stepX;
            }
            if (doubledError < deltaX)
            {
                error += deltaX;
                y += stepY;
            }
        }
    }
}
