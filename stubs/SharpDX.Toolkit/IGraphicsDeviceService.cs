// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }
}
