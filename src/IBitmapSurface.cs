/// <summary>
/// Creates WPF writeable bitmaps of a given width and height, shows one through SetBitmap, and
/// clears the surface.
/// </summary>
public interface IBitmapSurface
{
    System.Windows.Media.Imaging.WriteableBitmap CreateBitmap(System.Int32 width, System.Int32 height);
    void SetBitmap(System.Windows.Media.Imaging.WriteableBitmap bitmap);
    void Clear();
}
