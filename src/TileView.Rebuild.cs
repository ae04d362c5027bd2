/// <summary>
/// The cropping half of TileView: Rebuild finds the rectangle of the pixels that carry the label
/// and copies their values into the tiles.
/// </summary>
public sealed partial class TileView
{
    /// <summary>
    /// Values and labels are full frames of the source's primary size, row-major.
    /// </summary>
    private Bounds ComputeBounds(ushort[] values, byte[] labels, byte label)
    {
        Size3 size = GetSource().Primary;
        Bounds bounds = default(Bounds);
        bounds.Reset(size);
        for (int y = 0; y < size.Height; y++)
        {
            for (int x = 0; x < size.GetWidth(); x++)
            {
                int index = y * size.GetWidth() + x;
                if (labels[index] == label)
                {
                    bounds.Include(x, y, values[index]);
                }
            }
        }
        return bounds;
    }

    /// <summary>
    /// Cells whose pixel has another label stay unset. A mirrored view reads each row from the
    /// right, so its first column is the source's column originX counted from the right edge.
    /// </summary>
    private void FillTiles(ushort[] values, byte[] labels, byte label, bool mirrored)
    {
        int sourceWidth = GetSource().Primary.GetWidth();
        int width = cellGrid.GetWidth();
        tiles = new FixedValue[cellGrid.Area()];
        for (int row = 0; row < cellGrid.Height; row++)
        {
            for (int column = 0; column < width; column++)
            {
                int x = mirrored ? sourceWidth - 1 - (originX + column) : originX + column;
                int index = (originY + row) * sourceWidth + x;
                if (labels[index] == label && FixedValue.IsValidBits(values[index]))
                {
                    tiles[row * width + column].Thousandths = values[index];
                }
            }
        }
    }
}
