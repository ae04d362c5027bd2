/*
 * Smooths grids of FixedValue depth samples in two ways: a bilateral-style filter over one image
 * using an integer weight table, and a per-pixel average of one tile with the same positions in
 * tiles on either side of it in an array. ApplyBilateralFilter reads resampledPoints and writes
 * cleanedPoints, splitting the work by row. Its weight table is indexed as a square of side
 * 2*heatMapSize+1, so the 25- and 49-entry kernels fit heatMapSize 2 and 3. ExtractTile always
 * reports the tile's corner and grid, and fills combined only when it is not null.
 */
using System;

internal static class BilateralDepthFilter
{
    /// <summary>
    /// The smoothing kernels, square and row by row: KernelRowOffsets is the 5x5 mean,
    /// KernelColumnOffsets the 5x5 Gaussian, KernelRowWeights the 7x7 mean and KernelColumnWeights
    /// the 7x7 Gaussian. The Gaussians are binomial weights (1 4 6 4 1 and 1 6 15 20 15 6 1 times
    /// themselves), so they stay integers.
    /// </summary>
    public static readonly int[] KernelRowOffsets = SquareKernel(new[] { 1, 1, 1, 1, 1 });
    public static readonly int[] KernelColumnOffsets = SquareKernel(new[] { 1, 4, 6, 4, 1 });
    public static readonly int[] KernelRowWeights = SquareKernel(new[] { 1, 1, 1, 1, 1, 1, 1 });
    public static readonly int[] KernelColumnWeights = SquareKernel(new[] { 1, 6, 15, 20, 15, 6, 1 });

    /// <summary>
    /// Builds the outer product of the weights with themselves in row-major order. For example,
    /// {1,4,6,4,1} gives a centre entry of 6*6=36 at index 12 and corners of 1.
    /// </summary>
    private static int[] SquareKernel(int[] weights)
    {
        int[] kernel = new int[weights.Length * weights.Length];
        for (int row = 0; row < weights.Length; row++)
        {
            for (int column = 0; column < weights.Length; column++)
            {
                kernel[row * weights.Length + column] = weights[row] * weights[column];
            }
        }
        return kernel;
    }


    /// <summary>
    /// Smooth the depth image with a weighted kernel, ignoring neighbors whose depth differs too much from the center.
    /// </summary>
    public static void ApplyBilateralFilter(FixedValue[] resampledPoints, FixedValue[] cleanedPoints, Size3 bitmapSize, int[] heatMap, int heatMapSize)
    {
        int width = bitmapSize.GetWidth();
        int height = bitmapSize.Height;
        // Each iteration handles one row, named pixel, and writes only that row's outputs, so
        // iterations never write the same element.
        System.Threading.Tasks.Parallel.For(0, height, pixel =>
        {
            // The vertical offsets are clamped at the image edges, so the window shrinks instead
            // of reading out of bounds. For row 0 with heatMapSize 2, hx runs from 0 to 2.
            int minHx = Math.Max(-heatMapSize, -pixel);
            int maxHx = Math.Min(heatMapSize, height - pixel - 1);
            for (int d = 0; d < width; d++)
            {
                FixedValue center = resampledPoints[pixel * width + d];
                if (center.IsValid)
                {
                    ushort centerDepth = center.Thousandths;
                    int minHy = Math.Max(-heatMapSize, -d);
                    int maxHy = Math.Min(heatMapSize, width - d - 1);

                    int weightedDepth = 0;
                    int weight = 0;
                    for (int hx = minHx; hx <= maxHx; hx++)
                        for (int hy = minHy; hy <= maxHy; hy++)
                        {
                            FixedValue p = resampledPoints[(pixel + hx) * width + (d + hy)];
                            if (p.IsValid)
                            {
                                ushort depth = p.Thousandths;
                                // Only neighbours within 300 thousandths of the centre count. With
                                // a centre of 1000, 1299 is included but 1300 is not. The centre
                                // always passes its own test, so its weight is always added.
                                if (Math.Abs(depth - centerDepth) < 300)
                                {
                                    // Maps the offset (hx,hy) into the square table. With
                                    // heatMapSize 2 the side is 5, and offset (0,0) maps to index
                                    // 2*5+2=12.
                                    var w = heatMap[(hx + heatMapSize) * (1 + heatMapSize * 2) + (hy + heatMapSize)];
                                    weightedDepth += w * depth;
                                    weight += w;
                                }
                            }
                        }

                    // Integer division truncates the result. For weights 36 and 24 on depths 1000
                    // and 1010, the result is 60240/60=1004.
                    cleanedPoints[pixel * width + d].Thousandths = (ushort)(weightedDepth / weight);
                }
                else
                {
                    cleanedPoints[pixel * width + d] = FixedValue.Invalid;
                }
            }
        });
    }

    /// <summary>
    /// Copy the samples of one tile, averaging each with the matching samples of the neighboring tiles on both sides.
    /// </summary>
    public static void ExtractTile(TileView[] tiles, int tileIndex, int neighborCount, FixedValue[] combined, out int cornerX, out int cornerY, out Size3 trackedSize)
    {
        cornerX = tiles[tileIndex].Left;
        cornerY = tiles[tileIndex].Top;
        trackedSize = tiles[tileIndex].GetCellGrid();

        // The corner and grid are assigned before this return, so a null buffer still reports the
        // tile's geometry.
        if (combined == null) return;

        // If there are fewer tiles below than requested, averaging is switched off rather than
        // reduced. For example, tileIndex 2 with neighborCount 3 gives 0.
        if (tileIndex < neighborCount) neighborCount = 0;
        // The upper side is clamped instead. With 10 tiles, tileIndex 8 and neighborCount 3, the
        // count becomes 1. If the tile is the last one, the count becomes 0.
        if (tileIndex + neighborCount > tiles.Length - 1) neighborCount = tiles.Length - tileIndex - 1;

        if (neighborCount == 0)
        {
            Array.Copy(tiles[tileIndex].GetTiles(), combined, trackedSize.Area());
        }
        else
        {
            // Out parameters cannot be used inside a lambda, so their values are copied into
            // locals first.
            int originX = cornerX;
            int originY = cornerY;
            Size3 layout = trackedSize;
            System.Threading.Tasks.Parallel.For(0, layout.Height, pixel =>
            {
                for (int d = 0; d < layout.GetWidth(); d++)
                {
                    int weightedDepth = 0;
                    int numSamples = 0;

                    TileView tile = tiles[tileIndex];
                    FixedValue[] samples = tile.GetTiles();
                    Size3 grid = tile.GetCellGrid();
                    FixedValue local = samples[grid.ToIndex(d, pixel)];
                    if (local.IsValid)
                    {
                        weightedDepth = local.Thousandths;
                        numSamples = 1;

                        // Walk outwards while both neighboring tiles hold a valid sample at this position
                        for (int shift = 1; shift <= neighborCount; shift++)
                        {
                            TileView next = tiles[tileIndex + shift];
                            // Converts this tile's cell into the neighbour's cell coordinates by
                            // going through the shared origin given by Left and Top.
                            int x = d + originX - next.Left;
                            int y = pixel + originY - next.Top;
                            Size3 nextGrid = next.GetCellGrid();
                            if (!nextGrid.Contains(x, y)) break;
                            FixedValue nextSample = next.GetTiles()[nextGrid.ToIndex(x, y)];
                            if (!nextSample.IsValid) break;

                            TileView previous = tiles[tileIndex - shift];
                            x = d + originX - previous.Left;
                            y = pixel + originY - previous.Top;
                            Size3 previousGrid = previous.GetCellGrid();
                            if (!previousGrid.Contains(x, y)) break;
                            FixedValue previousSample = previous.GetTiles()[previousGrid.ToIndex(x, y)];
                            if (!previousSample.IsValid) break;

                            // Samples are added in pairs so the average stays centred on this
                            // tile. For example, 1000, 1010 and 990 give 3000/3=1000.
                            weightedDepth += nextSample.Thousandths + previousSample.Thousandths;
                            numSamples += 2;
                        }
                    }

                    // An invalid local sample leaves numSamples at 0, and the cell is written as
                    // ushort.MaxValue.
                    combined[layout.ToIndex(d, pixel)].Thousandths = numSamples > 0 ? (ushort)(weightedDepth / numSamples) : ushort.MaxValue;
                }
            });
        }
    }
}
