/// <summary>
/// Shares a Direct3D surface with WPF through its size, a size-change subscription, its D3DImage
/// and a native back-buffer handle.
/// </summary>
public interface ISharedSurface
{
    SharpDX.Size2 GetSize();
    void AddSizeChangedHandler(System.EventHandler handler);
    void RemoveSizeChangedHandler(System.EventHandler handler);
    System.Windows.Interop.D3DImage GetD3DImage();
    System.IntPtr GetBackBufferHandle();
}
