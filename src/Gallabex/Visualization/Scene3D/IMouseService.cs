using System;

namespace Gallabex.Visualization.Scene3D
{
    /// <summary>
    /// Mouse buttons, position and wheel over the drawing surface. Position is a fraction of the
    /// surface size, 0 to 1 inside it.
    /// </summary>
    public interface IMouseService
    {
        bool IsLeftButtonDown { get; }

        bool IsMiddleButtonDown { get; }

        bool IsRightButtonDown { get; }

        SharpDX.Vector2 Position { get; }

        event EventHandler ButtonsStateChanged;

        event EventHandler PositionChanged;

        /// <summary>
        /// The index carries the wheel delta.
        /// </summary>
        event EventHandler<IndexEventArgs> WheelScrolled;
    }
}
