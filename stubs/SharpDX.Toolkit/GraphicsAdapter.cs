// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// The display adapter a <see cref="GraphicsDevice"/> is created on. There is no hardware
    /// behind it: <see cref="Reset"/> only replaces the adapter that new devices get.
    /// </summary>
    public sealed class GraphicsAdapter
    {
        private static GraphicsAdapter current = new GraphicsAdapter();

        private GraphicsAdapter()
        {
        }

        internal static GraphicsAdapter Current
        {
            get { return current; }
        }

        public static void Reset()
        {
            current = new GraphicsAdapter();
        }
    }
}
