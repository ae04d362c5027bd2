using System;
using System.Windows;
using System.Windows.Interop;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Hands the rendered texture to a WPF D3DImage. The texture is shared with a Direct3D 9 surface
/// set as the image's back buffer; no Direct3D 9 binding is referenced here, so no back buffer is
/// set and UpdateImage only marks the image changed when one exists.
/// </summary>
public sealed class SharedTextureHost : IDisposable
{
    private readonly D3DImage image;
    private RenderTarget2D sourceTexture;

    public SharedTextureHost(D3DImage image, GraphicsAdapter adapter, IntPtr windowHandle)
    {
        this.image = image;
    }

    public D3DImage Image
    {
        get { return image; }
    }

    public void SetSourceTexture(RenderTarget2D texture)
    {
        sourceTexture = texture;
    }

    /// <summary>
    /// Tells WPF that the whole image changed, so it shows the new frame.
    /// </summary>
    public void UpdateImage()
    {
        if (sourceTexture == null || !image.IsFrontBufferAvailable || image.PixelWidth == 0)
        {
            return;
        }
        image.Lock();
        image.AddDirtyRect(new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight));
        image.Unlock();
    }

    public void Dispose()
    {
        sourceTexture = null;
    }
}
