/*
 * Loads a 2D texture through the content manager and can return a copy of it with a full mipmap
 * chain.
 */
using SharpDX.Toolkit;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

internal static class TextureExtensions
{
    public static Texture2D LoadTexture(this IContentManager contentManager, string assetName, bool generateMipMaps)
    {
        // Without mipmaps the loaded texture is returned unchanged.
        Texture2D texture2D = contentManager.Load<Texture2D>(assetName, null);
        if (generateMipMaps)
        {
            // A new texture is created because it needs MipMapCount.Auto and both the
            // shader-resource and render-target bindings, which Direct3D 11 requires for mipmap
            // generation.
            Texture2D texture2D2 = Texture2D.New(texture2D.GraphicsDevice, texture2D.Width, texture2D.Height, MipMapCount.Auto, texture2D.Format, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1, SharpDX.Direct3D11.ResourceUsage.Default);
            // Copies only subresource 0, the full-size top level, into the new texture;
            // GenerateMipMaps then derives every smaller level from it.
            texture2D.GraphicsDevice.Copy(texture2D, 0, texture2D2, 0, 0, 0, 0);
            texture2D2.GenerateMipMaps();
            return texture2D2;
        }
        return texture2D;
    }
}
