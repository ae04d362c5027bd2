using System;
using System.Collections.Generic;
using System.Linq;

public sealed partial class TileView : ICloneable
{
    /// <summary>
    /// Pixel rays are requested from this source, and its Primary size gives the full-frame bounds
    /// used when mirroring.
    /// </summary>
    private readonly PixelRayCache source;

    /// <summary>
    /// Full-frame column of the grid's top-left cell; originX and originY convert between local
    /// cell coordinates and whole-image pixel coordinates.
    /// </summary>
    internal int originX;

    internal int originY;

    internal Size3 cellGrid;

    /// <summary>
    /// The smallest and largest valid raw values that Rebuild's bounds pass accepted; both are
    /// reset to zero when nothing was found.
    /// </summary>
    internal FixedValue minTile;

    internal FixedValue maxTile;

    /// <summary>
    /// One entry per grid cell, read row-major at y * width + x; entries that are not IsValid mark
    /// empty cells and are skipped by lookups and enumeration.
    /// </summary>
    internal FixedValue[] tiles = new FixedValue[0];

    public TileView(PixelRayCache source)
    {
        this.source = source;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public PixelRayCache GetSource()
    {
        return source;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool HasCells()
    {
        return !cellGrid.IsEmpty();
    }

    public int Left
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        get
        {
            return originX;
        }
    }

    public int Top
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        get
        {
            return originY;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public int GetWidth()
    {
        return cellGrid.GetWidth();
    }

    public int Height
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        get
        {
            return cellGrid.Height;
        }
    }

    /// <summary>
    /// The size of the source's full frame, which pixel coordinates of the whole image fall in.
    /// </summary>
    public Size3 GetBounds()
    {
        return GetSource().Primary;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Size3 GetCellGrid()
    {
        return cellGrid;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public FixedValue GetMinTile()
    {
        return minTile;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public FixedValue GetMaxTile()
    {
        return maxTile;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public FixedValue[] GetTiles()
    {
        return tiles;
    }

    /// <summary>
    /// The grid geometry is kept as it is, so only an array of the same length is accepted; the
    /// given array is stored by reference, and later changes to it show through this view.
    /// </summary>
    public void SetTiles(FixedValue[] values)
    {
        if (tiles == null)
        {
            throw new ApplicationException(StringTable.Resolve(1922795619));
        }
        if (values == null)
        {
            throw new ArgumentNullException(StringTable.Resolve(1922795678));
        }
        if (values.Length != tiles.Length)
        {
            throw new ArgumentException(StringTable.Resolve(1922795749));
        }
        tiles = values;
    }

    /// <summary>
    /// Takes full-frame coordinates: with origin (5,3), pixel (7,4) becomes local (2,1) before the
    /// lookup.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Vector32? GetCellAt(int x, int y)
    {
        int localX = x - originX;
        int localY = y - originY;
        return FindCell(localX, localY);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Vector32? GetCellAt(GridPoint point)
    {
        int localX = point.X - originX;
        int localY = point.Y - originY;
        return FindCell(localX, localY);
    }

    /// <summary>
    /// Takes local coordinates and returns null for points outside the grid or for invalid tiles;
    /// the ray is requested with coordinates shifted back to full-frame, together with the stored
    /// tile value.
    /// </summary>
    public Vector32? FindCell(int x, int y)
    {
        if (!cellGrid.Contains(x, y))
        {
            return null;
        }
        int index = cellGrid.ToIndex(x, y);
        FixedValue tile = tiles[index];
        if (!tile.IsValid)
        {
            return null;
        }
        return GetSource().GetRay(x + originX, y + originY, tile);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Vector32? FindCell(GridPoint point)
    {
        return FindCell(point.X, point.Y);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public GridPoint ToLocal(GridPoint point)
    {
        return new GridPoint(point.X - originX, point.Y - originY);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public GridPoint ToGlobal(GridPoint point)
    {
        return new GridPoint(point.X + originX, point.Y + originY);
    }

    /// <summary>
    /// Walks the grid row by row, left to right, yielding rays only for valid tiles; being lazy, it
    /// reads tiles as they are at iteration time, so a SetTiles or Rebuild during iteration changes
    /// what is yielded.
    /// </summary>
    public IEnumerable<Vector32> EnumerateCells()
    {
        int width = cellGrid.GetWidth();
        int height = cellGrid.Height;
        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                FixedValue tile = tiles[i * width + j];
                if (tile.IsValid)
                {
                    yield return source.GetRay(originX + j, originY + i, tile);
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// The row is a local index; the loop reads the width entries that start at row * width and
    /// yields a ray for each valid one, using full-frame coordinates.
    /// </summary>
    public IEnumerable<Vector32> EnumerateRow(int row)
    {
        int width = cellGrid.GetWidth();
        int startIndex = row * width;
        int pos = 0;
        while (pos < width)
        {
            FixedValue tile = tiles[startIndex++];
            if (tile.IsValid)
            {
                yield return source.GetRay(originX + pos, originY + row, tile);
            }
            int next = pos + 1;
            pos = next;
        }
        yield break;
    }

    public void Rebuild(ushort[] values, byte[] labels, byte label, bool mirrored)
    {
        // A bounds result with MinX above MaxX means no valid value was included, so the view is
        // cleared to an empty grid at the origin.
        Bounds bounds = ComputeBounds(values, labels, label);
        if (bounds.MinX > bounds.MaxX)
        {
            originX = 0;
            originY = 0;
            cellGrid = new Size3(0, 0);
            minTile.Thousandths = 0;
            maxTile.Thousandths = 0;
            tiles = new FixedValue[0];
        }
        else
        {
            // When mirrored, the origin is measured from the right edge of the full frame: with a
            // frame width of 10 and MaxX 7, originX is 10 - 1 - 7 = 2.
            originX = (mirrored ? (GetSource().Primary.GetWidth() - 1 - bounds.MaxX) : bounds.MinX);
            originY = bounds.MinY;
            // Width and height are inclusive spans, so bounds from 3 to 7 give 5 cells.
            cellGrid = new Size3(Math.Max(0, bounds.MaxX - bounds.MinX + 1), Math.Max(0, bounds.MaxY - bounds.MinY + 1));
            minTile.Thousandths = bounds.MinValue;
            maxTile.Thousandths = bounds.MaxValue;
            FillTiles(values, labels, label, mirrored);
        }
    }

    public TileView Copy()
    {
        TileView copy = new TileView(source);
        CopyTo(copy);
        return copy;
    }

    object ICloneable.Clone()
    {
        return Copy();
    }

    /// <summary>
    /// All geometry and value range are copied, and the tile array is copied element by element, so
    /// the target does not share the array; its existing array is reused only when the lengths
    /// already match. The target keeps its own source.
    /// </summary>
    public void CopyTo(TileView target)
    {
        target.originX = originX;
        target.originY = originY;
        target.cellGrid = cellGrid;
        target.minTile = minTile;
        target.maxTile = maxTile;
        if (target.tiles.Length != tiles.Length)
        {
            target.tiles = new FixedValue[tiles.Length];
        }
        Array.Copy(tiles, target.tiles, tiles.Length);
    }

    /// <summary>
    /// Accumulates the bounding box of valid samples and the range of their raw values during a
    /// single pass.
    /// </summary>
    private struct Bounds
    {
        public int MinX;

        public int MinY;

        public int MaxX;

        public int MaxY;

        public ushort MinValue;

        public ushort MaxValue;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Reset(Size3 size)
        {
            // These start values lie outside any real coordinate or value, so the first included
            // sample replaces all of them; if nothing is included, MinX stays above MaxX, which
            // Rebuild reads as empty.
            MinX = size.GetWidth() + 1;
            MaxX = -1;
            MinY = size.Height + 1;
            MaxY = -1;
            MinValue = 65535;
            MaxValue = 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Include(int x, int y, ushort value)
        {
            // Samples whose bits are not a valid FixedValue are ignored, so they widen neither the
            // box nor the value range.
            if (!FixedValue.IsValidBits(value))
            {
                return;
            }
            if (x < MinX)
            {
                MinX = x;
            }
            if (x > MaxX)
            {
                MaxX = x;
            }
            if (y < MinY)
            {
                MinY = y;
            }
            if (y > MaxY)
            {
                MaxY = y;
            }
            if (value < MinValue)
            {
                MinValue = value;
            }
            if (value > MaxValue)
            {
                MaxValue = value;
            }
        }
    }
}
