// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// What a <see cref="GraphicsPresenter"/> presents into: back buffer size and format, depth
    /// format, multisampling and the window it belongs to.
    /// </summary>
    public class PresentationParameters
    {
        public PixelFormat BackBufferFormat;

        public DepthFormat DepthStencilFormat;

        public int BackBufferWidth;

        public int BackBufferHeight;

        public MSAALevel MultiSampleCount;

        public SwapChainFlags Flags;

        public PresentInterval PresentationInterval;

        public Rational RefreshRate;

        public bool IsFullScreen;

        public object DeviceWindowHandle;
    }
}
