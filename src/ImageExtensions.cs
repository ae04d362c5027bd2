using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class ImageExtensions
{
    public static ImageSource ToImageSource(byte[] imageData)
    {
        var imageSource = (ImageSource)new ImageSourceConverter().ConvertFrom(imageData);
        return imageSource;
    }

    /// <summary>
    /// Converts a <see cref="BitmapSource"/> to a frozen instance of itself as is if it's a <see cref="WriteableBitmap"/> and frozen or as a frozen clone.
    /// </summary>
    /// <param name="source">The source which shall be deep cloned and frozen if it is not considered frozen</param>
    /// <returns>If <paramref name="source"/> is a frozen <see cref="WriteableBitmap"/> then it will be returned but if is not then it will be a deep clone of the source frozen. It will never return a non-frozen <see cref="WriteableBitmap"/>.</returns>
    public static BitmapSource ToFrozen(this BitmapSource source)
    {
        BitmapSource clonedSource;
        // A frozen WriteableBitmap is returned without copying. Any other source, including other
        // frozen bitmaps, is copied into a new WriteableBitmap. A frozen bitmap can be used from
        // any thread.
        if (source is WriteableBitmap writableBitmap && writableBitmap.IsFrozen)
        {
            clonedSource = writableBitmap;
        }
        else
        {
            var result = new WriteableBitmap(source);
            result.Freeze();
            clonedSource = result;
        }
        return clonedSource;
    }
}
