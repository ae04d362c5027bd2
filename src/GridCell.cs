/// <summary>
/// Row and column index pair locating one cell in a grid.
/// </summary>
internal struct GridCell
{
    public System.Int32 Row;
    public System.Int32 Column;
}
