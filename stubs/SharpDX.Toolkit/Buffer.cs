// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// A vertex or index buffer of a fixed number of elements.
    /// </summary>
    public class Buffer : Component
    {
        internal Buffer(int elementCount)
        {
            ElementCount = elementCount;
        }

        public int ElementCount { get; }

        /// <summary>
        /// A buffer of <paramref name="elementCount"/> elements of <typeparamref name="T"/>, all
        /// default until <see cref="Buffer{T}.SetData"/> writes them.
        /// </summary>
        public static Buffer<T> New<T>(GraphicsDevice device, int elementCount, BufferFlags bufferFlags, Direct3D11.ResourceUsage usage = Direct3D11.ResourceUsage.Default) where T : struct
        {
            return new Buffer<T>(elementCount);
        }
    }

    /// <summary>
    /// A buffer whose contents are kept in <see cref="Data"/>, so what was uploaded can be read
    /// back.
    /// </summary>
    public class Buffer<T> : Buffer where T : struct
    {
        internal Buffer(int elementCount)
            : base(elementCount)
        {
            Data = new T[elementCount];
        }

        /// <summary>
        /// The buffer's contents, <see cref="Buffer.ElementCount"/> long.
        /// </summary>
        public T[] Data { get; }

        /// <summary>
        /// Copies <paramref name="elementCount"/> elements (0: the rest of the array) from
        /// <paramref name="fromData"/>, starting at <paramref name="startIndex"/>, into the buffer at
        /// <paramref name="offsetInBytes"/>. <see cref="SetDataOptions.Discard"/> first clears the
        /// whole buffer.
        /// </summary>
        public void SetData(T[] fromData, int startIndex, int elementCount, int offsetInBytes, SetDataOptions options)
        {
            if (options == SetDataOptions.Discard)
            {
                Array.Clear(Data, 0, Data.Length);
            }
            int count = elementCount == 0 ? fromData.Length - startIndex : elementCount;
            Array.Copy(fromData, startIndex, Data, offsetInBytes / Utilities.SizeOf<T>(), count);
        }
    }
}
