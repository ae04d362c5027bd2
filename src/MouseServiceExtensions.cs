using Gallabex.Visualization.Scene3D;

internal static class MouseServiceExtensions
{
    #region Methods

    public static bool IsAnyButtonDown(this IMouseService mouse) => mouse.IsLeftButtonDown
        || mouse.IsRightButtonDown
        || mouse.IsMiddleButtonDown;

    /// <summary>
    /// Both bounds are inclusive, so a position exactly on an edge counts as inside.
    /// </summary>
    public static bool IsPositionInUnitRange(this IMouseService mouse)
        => 0f <= mouse.Position.X && mouse.Position.X <= 1f && 0f <= mouse.Position.Y && mouse.Position.Y <= 1f;

    #endregion
}
