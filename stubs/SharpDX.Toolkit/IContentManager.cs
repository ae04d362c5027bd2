// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Content
{
    public interface IContentManager
    {
        T Load<T>(string assetName, object options = null);
    }
}
