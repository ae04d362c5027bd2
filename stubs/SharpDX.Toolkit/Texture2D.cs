// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// A 2D texture described by its size, format and usage. It holds no pixels.
    /// </summary>
    public class Texture2D : Component
    {
        private readonly Direct3D11.Texture2DDescription description;

        internal Texture2D(GraphicsDevice device, Direct3D11.Texture2DDescription description)
        {
            GraphicsDevice = device;
            this.description = description;
        }

        public GraphicsDevice GraphicsDevice { get; }

        public int Width
        {
            get { return description.Width; }
        }

        public int Height
        {
            get { return description.Height; }
        }

        public PixelFormat Format
        {
            get { return description.Format; }
        }

        /// <summary>
        /// <see cref="MipMapCount.Auto"/>, the only count, gives a full mip chain.
        /// </summary>
        public static Texture2D New(GraphicsDevice device, int width, int height, MipMapCount mipCount, PixelFormat format, TextureFlags textureFlags, int arraySize, Direct3D11.ResourceUsage usage)
        {
            int mipLevels = 1;
            for (int size = Math.Max(width, height); size > 1; size /= 2)
            {
                mipLevels++;
            }
            return new Texture2D(device, Describe(width, height, mipLevels, format, ToBindFlags(textureFlags), arraySize, 1, usage));
        }

        /// <summary>
        /// Does nothing: the stand-in keeps no pixels to filter down.
        /// </summary>
        public void GenerateMipMaps()
        {
        }

        /// <summary>
        /// There is no Direct3D texture behind the stand-in, so this gives null.
        /// </summary>
        public static implicit operator Direct3D11.Resource(Texture2D texture)
        {
            return null;
        }

        internal static Direct3D11.Texture2DDescription Describe(int width, int height, int mipLevels, PixelFormat format, Direct3D11.BindFlags bindFlags, int arraySize, int sampleCount, Direct3D11.ResourceUsage usage)
        {
            return new Direct3D11.Texture2DDescription
            {
                Width = width,
                Height = height,
                MipLevels = mipLevels,
                ArraySize = arraySize,
                Format = format,
                SampleDescription = new DXGI.SampleDescription(sampleCount, 0),
                Usage = usage,
                BindFlags = bindFlags,
                CpuAccessFlags = Direct3D11.CpuAccessFlags.None,
                OptionFlags = Direct3D11.ResourceOptionFlags.None
            };
        }

        internal static Direct3D11.BindFlags ToBindFlags(TextureFlags textureFlags)
        {
            Direct3D11.BindFlags bindFlags = Direct3D11.BindFlags.None;
            if ((textureFlags & TextureFlags.ShaderResource) != 0)
            {
                bindFlags |= Direct3D11.BindFlags.ShaderResource;
            }
            if ((textureFlags & TextureFlags.RenderTarget) != 0)
            {
                bindFlags |= Direct3D11.BindFlags.RenderTarget;
            }
            return bindFlags;
        }
    }
}
