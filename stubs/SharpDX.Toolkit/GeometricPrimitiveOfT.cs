// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// A mesh: vertices and indices in buffers, drawn as indexed primitives with an effect.
    /// </summary>
    public class GeometricPrimitive<T> : Component where T : struct
    {
        private readonly GraphicsDevice graphicsDevice;

        /// <summary>
        /// With <paramref name="toLeftHanded"/>, the winding of every triangle is reversed.
        /// </summary>
        public GeometricPrimitive(GraphicsDevice graphicsDevice, T[] vertices, int[] indices, bool toLeftHanded = false)
        {
            this.graphicsDevice = graphicsDevice;
            VertexBuffer = CreateVertexBuffer(vertices);
            IndexBuffer = CreateIndexBuffer(indices, toLeftHanded);
            IsIndex32Bits = true;
            VertexInputLayout = VertexInputLayout.FromBuffer(0, VertexBuffer);
        }

        /// <summary>
        /// With <paramref name="toLeftHanded"/>, the winding of every triangle is reversed.
        /// </summary>
        public GeometricPrimitive(GraphicsDevice graphicsDevice, T[] vertices, short[] indices, bool toLeftHanded = false)
        {
            this.graphicsDevice = graphicsDevice;
            VertexBuffer = CreateVertexBuffer(vertices);
            IndexBuffer = CreateIndexBuffer(indices, toLeftHanded);
            IsIndex32Bits = false;
            VertexInputLayout = VertexInputLayout.FromBuffer(0, VertexBuffer);
        }

        public Buffer<T> VertexBuffer { get; }

        /// <summary>
        /// A <see cref="Buffer{T}"/> of int when <see cref="IsIndex32Bits"/>, of short otherwise.
        /// </summary>
        public Buffer IndexBuffer { get; }

        public bool IsIndex32Bits { get; }

        public VertexInputLayout VertexInputLayout { get; }

        /// <summary>
        /// Draws the mesh as a triangle list once per pass of the effect's current technique.
        /// </summary>
        public void Draw(Effect effect)
        {
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                Draw(graphicsDevice, PrimitiveType.TriangleList, pass);
            }
        }

        /// <summary>
        /// Applies <paramref name="pass"/>, binds the buffers and draws every index as
        /// <paramref name="primitiveType"/>.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice, PrimitiveType primitiveType, EffectPass pass)
        {
            pass.Apply();
            graphicsDevice.SetVertexBuffer(0, VertexBuffer, 0);
            graphicsDevice.SetVertexInputLayout(VertexInputLayout);
            graphicsDevice.SetIndexBuffer(IndexBuffer, IsIndex32Bits, 0);
            graphicsDevice.DrawIndexed(primitiveType, IndexBuffer.ElementCount, 0, 0);
        }

        private Buffer<T> CreateVertexBuffer(T[] vertices)
        {
            Buffer<T> buffer = ToDispose(Buffer.New<T>(graphicsDevice, vertices.Length, BufferFlags.VertexBuffer));
            buffer.SetData(vertices, 0, 0, 0, SetDataOptions.Discard);
            return buffer;
        }

        private Buffer<TIndex> CreateIndexBuffer<TIndex>(TIndex[] indices, bool toLeftHanded) where TIndex : struct
        {
            Buffer<TIndex> buffer = ToDispose(Buffer.New<TIndex>(graphicsDevice, indices.Length, BufferFlags.IndexBuffer));
            buffer.SetData(indices, 0, 0, 0, SetDataOptions.Discard);
            if (toLeftHanded)
            {
                TIndex[] data = buffer.Data;
                for (int i = 0; i + 2 < data.Length; i += 3)
                {
                    TIndex second = data[i + 1];
                    data[i + 1] = data[i + 2];
                    data[i + 2] = second;
                }
            }
            return buffer;
        }
    }
}
