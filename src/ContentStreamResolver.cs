using System.IO;
using System.Reflection;
using SharpDX.Toolkit.Content;

/// <summary>
/// An <see cref="IContentResolver"/> that loads resources from embedded resources in executing assembly.
/// </summary>
sealed class ContentStreamResolver : IContentResolver
{
    /// <summary>
    /// Returns whether a name exists.
    /// </summary>
    /// <param name="assetName">Name of the asset.</param>
    /// <returns>
    /// 	<c>true</c> if exists.
    /// </returns>
    public bool Exists(string assetName)
    {
        // Null or empty names are reported missing without querying the assembly.
        if (string.IsNullOrEmpty(assetName))
            return false;
        var s = Assembly.GetExecutingAssembly();
        return s.GetManifestResourceInfo(getPath(assetName)) != null;
    }
    /// <summary>
    /// Returns a stream from a specified name.
    /// </summary>
    /// <param name="assetName">Name of the asset.</param>
    /// <returns>Stream from a name.</returns>
    /// <remarks>
    /// This is the responsability of the caller to close the stream
    /// </remarks>
    public Stream Resolve(string assetName)
    {
        if (string.IsNullOrEmpty(assetName))
            return null;
        var s = Assembly.GetExecutingAssembly();
        // Null when no resource has that name; the caller disposes the stream.
        return s.GetManifestResourceStream(getPath(assetName));
    }

    private static string getPath(string a)
    {
        var s = "SharpDX.Toolkit.";
        // Asset names are looked up under this prefix: "Mesh/a.x" becomes
        // "SharpDX.Toolkit.Mesh/a.x".
        return s + a;
    }
}
