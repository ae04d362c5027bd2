// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// How drawn colours mix with the target. The stand-in keeps no settings: a state is known by
    /// which one it is (see <see cref="GraphicsDevice.BlendStates"/>).
    /// </summary>
    public class BlendState : Component
    {
        internal BlendState()
        {
        }
    }

    /// <summary>
    /// Depth and stencil testing, known by which one it is (see
    /// <see cref="GraphicsDevice.DepthStencilStates"/>).
    /// </summary>
    public class DepthStencilState : Component
    {
        internal DepthStencilState()
        {
        }
    }

    /// <summary>
    /// Texture filtering and addressing, known by which one it is (see
    /// <see cref="GraphicsDevice.SamplerStates"/>).
    /// </summary>
    public class SamplerState : Component
    {
        internal SamplerState()
        {
        }
    }

    /// <summary>
    /// Culling and fill settings, known by which one it is (see
    /// <see cref="GraphicsDevice.RasterizerStates"/>); the description it is made from is not kept.
    /// </summary>
    public class RasterizerState : Component
    {
        internal RasterizerState()
        {
        }

        public static RasterizerState New(GraphicsDevice device, Direct3D11.RasterizerStateDescription description)
        {
            return new RasterizerState();
        }
    }
}
