// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// Which vertex struct the buffer in a slot holds; only a GPU would read it, so it keeps nothing.
    /// </summary>
    public sealed class VertexInputLayout
    {
        private VertexInputLayout()
        {
        }

        public static VertexInputLayout New<T>(int slot) where T : struct
        {
            return new VertexInputLayout();
        }

        public static VertexInputLayout FromBuffer<T>(int slot, Buffer<T> buffer) where T : struct
        {
            return New<T>(slot);
        }
    }
}
