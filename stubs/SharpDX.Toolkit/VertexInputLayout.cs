// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// Says which vertex struct the buffer in a slot holds.
    /// </summary>
    public sealed class VertexInputLayout
    {
        private VertexInputLayout(int slot, Type vertexType)
        {
            Slot = slot;
            VertexType = vertexType;
        }

        public int Slot { get; }

        public Type VertexType { get; }

        public static VertexInputLayout New<T>(int slot) where T : struct
        {
            return new VertexInputLayout(slot, typeof(T));
        }

        public static VertexInputLayout FromBuffer<T>(int slot, Buffer<T> buffer) where T : struct
        {
            return New<T>(slot);
        }
    }
}
