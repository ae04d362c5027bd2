using System;
using System.IO;
using System.Windows.Media.Imaging;

/// <summary>
/// Access to embedded resources.
/// </summary>
internal static class EmbeddedResources
{
    /// <summary>
    /// Opens a stream from an embedded resource.
    /// </summary>
    public static Stream GetResourceStream(string resourceName)
    {
        Stream stream;

        if (!TryGetResourceStream(resourceName, out stream))
        {
            // The throwing variant is for resources that must exist; use TryGetResourceStream when
            // absence is expected.
            throw new ArgumentException(StringTable.Resolve(1922786056));
        }

        return stream;
    }

    /// <summary>
    /// Opens a stream from an embedded resource.
    /// </summary>
    public static bool TryGetResourceStream(string resourceName, out Stream stream)
    {
        var fullName = StringTable.Resolve(1922786165) + resourceName;
        // The lookup is limited to this assembly; a missing resource yields null rather than an
        // exception, which is turned into the false result.
        stream = typeof(EmbeddedResources).Assembly.GetManifestResourceStream(fullName);

        return stream != null;
    }

    /// <summary>
    /// Loads an application stock image.
    /// </summary>
    /// <param name="imageName">Name of the stock image.</param>
    /// <returns>A frozen bitmap source.</returns>
    public static BitmapSource LoadBitmapSource(string imageName)
    {
        var image = new BitmapImage();   

        image.BeginInit();

        Stream stream;

        if (TryGetResourceStream(imageName, out stream))
        {
            image.StreamSource = stream;
        }
        else 
        { 
            // When no embedded resource matches, the name is resolved through a URI prefix instead
            // of failing.
            var uri = new Uri(StringTable.Resolve(1922786129) + imageName);
            image.UriSource = uri;
        }

        image.EndInit();
        // Freezing makes the bitmap read-only and usable from threads other than the one that
        // created it.
        image.Freeze();

        var source = image as BitmapSource;

        return source;
    }
}
