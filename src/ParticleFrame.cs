/// <summary>
/// The background of a scan part: one depth value per pixel of the source's frame, row-major.
/// </summary>
public sealed class ParticleFrame
{
    private readonly PixelRayCache source;

    internal FixedValue[] values;

    public ParticleFrame(PixelRayCache source)
    {
        this.source = source;
        values = new FixedValue[source.Primary.Area()];
    }

    public Size3 GetSize()
    {
        return source.Primary;
    }

    public Size3? GetCellGrid()
    {
        return GetSize();
    }

    /// <summary>
    /// Fills points with the camera-space point of each valid value, row by row, and returns how
    /// many it filled. points must hold at least GetSize().Area() entries.
    /// </summary>
    public int CopyPoints(Vector32[] points)
    {
        int width = GetSize().GetWidth();
        int count = 0;
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i].IsValid)
            {
                points[count++] = source.GetRay(i % width, i / width, values[i]);
            }
        }
        return count;
    }
}
