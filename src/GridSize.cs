/// <summary>
/// Row and column counts giving the dimensions of a grid.
/// </summary>
internal struct GridSize
{
    public System.Int32 Rows;
    public System.Int32 Columns;
}
