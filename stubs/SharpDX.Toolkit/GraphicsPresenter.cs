// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// Owns the back buffer a <see cref="GraphicsDevice"/> draws into and shows it. This base keeps
    /// the description and a depth buffer of the back buffer's size.
    /// </summary>
    public abstract class GraphicsPresenter : Component
    {
        private Texture2D depthStencilBuffer;

        protected GraphicsPresenter(GraphicsDevice device, PresentationParameters presentationParameters)
        {
            GraphicsDevice = device;
            Description = presentationParameters;
            depthStencilBuffer = ToDispose(CreateDepthStencilBuffer());
        }

        public GraphicsDevice GraphicsDevice { get; }

        public PresentationParameters Description { get; }

        public abstract RenderTarget2D BackBuffer { get; }

        internal Texture2D DepthStencilBuffer
        {
            get { return depthStencilBuffer; }
        }

        public abstract object NativePresenter { get; }

        public abstract bool IsFullScreen { get; set; }

        public abstract void Present();

        /// <summary>
        /// Takes the new size and format into <see cref="Description"/> and rebuilds the depth
        /// buffer at that size.
        /// </summary>
        public virtual bool Resize(int width, int height, DXGI.Format format, DXGI.Rational? refreshRate = null)
        {
            Description.BackBufferWidth = width;
            Description.BackBufferHeight = height;
            Description.BackBufferFormat = format;
            if (refreshRate.HasValue)
            {
                Description.RefreshRate = refreshRate.Value;
            }
            RemoveAndDispose(ref depthStencilBuffer);
            depthStencilBuffer = ToDispose(CreateDepthStencilBuffer());
            return true;
        }

        private Texture2D CreateDepthStencilBuffer()
        {
            // Depth24Stencil8 is the only depth format.
            return new Texture2D(GraphicsDevice, Texture2D.Describe(Description.BackBufferWidth, Description.BackBufferHeight, 1, DXGI.Format.D24_UNorm_S8_UInt, Direct3D11.BindFlags.DepthStencil, 1, (int)Description.MultiSampleCount, Direct3D11.ResourceUsage.Default));
        }
    }
}
