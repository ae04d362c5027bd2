internal enum CellAlignment
{
    Left,
    Right,
    /// <summary>
    /// Numeric values follow declaration order, Left 0, Right 1, Center 2, so reordering changes
    /// any stored numbers.
    /// </summary>
    Center
}
