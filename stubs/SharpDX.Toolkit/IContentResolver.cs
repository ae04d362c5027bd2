// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System.IO;

namespace SharpDX.Toolkit.Content
{
    /// <summary>
    /// Finds the stream of an asset by name for a <see cref="ContentManager"/>.
    /// </summary>
    public interface IContentResolver
    {
        bool Exists(string assetName);

        Stream Resolve(string assetName);
    }
}
