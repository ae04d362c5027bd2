// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;

namespace SharpDX.Toolkit.Graphics
{
    public interface IGraphicsDeviceService
    {
        event EventHandler<EventArgs> DeviceCreated;

        event EventHandler<EventArgs> DeviceDisposing;

        event EventHandler<EventArgs> DeviceLost;

        event EventHandler<EventArgs> DeviceChangeBegin;

        event EventHandler<EventArgs> DeviceChangeEnd;

        GraphicsDevice GraphicsDevice { get; }
    }
}
