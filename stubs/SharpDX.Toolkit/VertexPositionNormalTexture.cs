// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// The vertex of the built-in shapes of <see cref="GeometricPrimitive"/>.
    /// </summary>
    public struct VertexPositionNormalTexture
    {
        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        [VertexElement("SV_Position")]
        public Vector3 Position;

        [VertexElement("NORMAL")]
        public Vector3 Normal;

        [VertexElement("TEXCOORD0")]
        public Vector2 TextureCoordinate;
    }
}
