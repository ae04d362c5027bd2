// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// A mesh: its vertices in a buffer, drawn as indexed primitives with an effect. Of the indices
    /// only their number is kept, as the device keeps no index buffer; so <c>toLeftHanded</c>, which
    /// only reverses the winding, changes nothing here.
    /// </summary>
    public class GeometricPrimitive<T> : Component where T : struct
    {
        private readonly GraphicsDevice graphicsDevice;
        private readonly Buffer<T> vertexBuffer;
        private readonly int indexCount;

        public GeometricPrimitive(GraphicsDevice graphicsDevice, T[] vertices, int[] indices, bool toLeftHanded = false)
            : this(graphicsDevice, vertices, indices.Length)
        {
        }

        public GeometricPrimitive(GraphicsDevice graphicsDevice, T[] vertices, short[] indices, bool toLeftHanded = false)
            : this(graphicsDevice, vertices, indices.Length)
        {
        }

        private GeometricPrimitive(GraphicsDevice graphicsDevice, T[] vertices, int indexCount)
        {
            this.graphicsDevice = graphicsDevice;
            vertexBuffer = ToDispose(Buffer.New<T>(graphicsDevice, vertices.Length, BufferFlags.VertexBuffer));
            vertexBuffer.SetData(vertices, 0, 0, 0, SetDataOptions.Discard);
            this.indexCount = indexCount;
        }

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
        /// Applies <paramref name="pass"/>, binds the vertex buffer and draws every index as
        /// <paramref name="primitiveType"/>.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice, PrimitiveType primitiveType, EffectPass pass)
        {
            pass.Apply();
            graphicsDevice.SetVertexBuffer(0, vertexBuffer, 0);
            graphicsDevice.DrawIndexed(primitiveType, indexCount, 0, 0);
        }
    }
}
