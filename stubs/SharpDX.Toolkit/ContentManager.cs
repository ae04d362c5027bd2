// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;
using System.Collections.Generic;
using System.IO;
using SharpDX.Toolkit.Graphics;

namespace SharpDX.Toolkit.Content
{
    /// <summary>
    /// Loads textures by asset name through its <see cref="Resolvers"/>, once per name; loaded
    /// assets are disposed with the manager. Textures keep no pixels: a PNG found by a resolver
    /// gives a texture of the PNG's size, and any other asset, or one no resolver has, gives a
    /// blank 1x1 texture.
    /// </summary>
    public class ContentManager : Component, IContentManager
    {
        private readonly IServiceProvider serviceProvider;
        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public List<IContentResolver> Resolvers { get; } = new List<IContentResolver>();

        /// <summary>
        /// Only <see cref="Texture2D"/> assets can be loaded; the texture is made on the device of
        /// the registered <see cref="IGraphicsDeviceService"/>. <paramref name="options"/> is not
        /// used.
        /// </summary>
        public T Load<T>(string assetName, object options = null)
        {
            object asset;
            if (!loadedAssets.TryGetValue(assetName, out asset))
            {
                if (typeof(T) != typeof(Texture2D))
                {
                    throw new NotSupportedException(typeof(T).FullName);
                }
                var deviceService = (IGraphicsDeviceService)serviceProvider.GetService(typeof(IGraphicsDeviceService));
                int width = 1;
                int height = 1;
                foreach (IContentResolver resolver in Resolvers)
                {
                    if (resolver.Exists(assetName))
                    {
                        using (Stream stream = resolver.Resolve(assetName))
                        {
                            ReadPngSize(stream, ref width, ref height);
                        }
                        break;
                    }
                }
                asset = ToDispose(new Texture2D(deviceService.GraphicsDevice, Texture2D.Describe(width, height, 1, PixelFormat.B8G8R8A8.UNorm, Direct3D11.BindFlags.ShaderResource, 1, 1, Direct3D11.ResourceUsage.Default)));
                loadedAssets.Add(assetName, asset);
            }
            return (T)asset;
        }

        /// <summary>
        /// Takes width and height from the IHDR chunk when the stream starts as a PNG; otherwise
        /// leaves them as they are.
        /// </summary>
        private static void ReadPngSize(Stream stream, ref int width, ref int height)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            var header = new byte[24];
            int read = 0;
            int count;
            while (read < header.Length && (count = stream.Read(header, read, header.Length - read)) > 0)
            {
                read += count;
            }
            if (read < header.Length)
            {
                return;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (header[i] != signature[i])
                {
                    return;
                }
            }
            width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
            height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
        }
    }
}
