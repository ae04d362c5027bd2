// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// The named blend states of one device.
    /// </summary>
    public sealed class BlendStateCollection
    {
        internal BlendStateCollection()
        {
        }

        public BlendState Opaque { get; } = new BlendState();

        public BlendState AlphaBlend { get; } = new BlendState();

        public BlendState NonPremultiplied { get; } = new BlendState();

        public BlendState Default { get; } = new BlendState();
    }

    /// <summary>
    /// The named depth-stencil states of one device.
    /// </summary>
    public sealed class DepthStencilStateCollection
    {
        internal DepthStencilStateCollection()
        {
        }

        public DepthStencilState Default { get; } = new DepthStencilState();

        /// <summary>Depth is tested but not written.</summary>
        public DepthStencilState DepthRead { get; } = new DepthStencilState();
    }

    /// <summary>
    /// The named rasterizer states of one device.
    /// </summary>
    public sealed class RasterizerStateCollection
    {
        internal RasterizerStateCollection()
        {
        }

        public RasterizerState CullNone { get; } = new RasterizerState();

        public RasterizerState CullFront { get; } = new RasterizerState();

        public RasterizerState CullBack { get; } = new RasterizerState();
    }

    /// <summary>
    /// The named sampler states of one device.
    /// </summary>
    public sealed class SamplerStateCollection
    {
        internal SamplerStateCollection()
        {
        }

        public SamplerState LinearClamp { get; } = new SamplerState();

        public SamplerState AnisotropicClamp { get; } = new SamplerState();
    }
}
