// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    public class RenderTarget2D : Texture2D
    {
        private RenderTarget2D(GraphicsDevice device, Direct3D11.Texture2DDescription description)
            : base(device, description)
        {
        }

        /// <summary>
        /// A single-mip, shader-readable render target with <paramref name="multiSampleCount"/>
        /// samples per pixel.
        /// </summary>
        public static Direct3D11.Texture2DDescription CreateDescription(GraphicsDevice device, int width, int height, MSAALevel multiSampleCount, PixelFormat format, int arraySize)
        {
            return Describe(width, height, 1, format, Direct3D11.BindFlags.ShaderResource | Direct3D11.BindFlags.RenderTarget, arraySize, (int)multiSampleCount, Direct3D11.ResourceUsage.Default);
        }

        /// <summary>
        /// A single-mip, single-sample texture bound as <paramref name="textureFlags"/> say.
        /// </summary>
        public static Direct3D11.Texture2DDescription CreateDescription(GraphicsDevice device, int width, int height, PixelFormat format, TextureFlags textureFlags, int arraySize)
        {
            return Describe(width, height, 1, format, ToBindFlags(textureFlags), arraySize, 1, Direct3D11.ResourceUsage.Default);
        }

        public static RenderTarget2D New(GraphicsDevice device, Direct3D11.Texture2DDescription description)
        {
            return new RenderTarget2D(device, description);
        }
    }
}
