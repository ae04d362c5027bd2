// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// One of the three directional lights of a <see cref="BasicEffect"/>.
    /// </summary>
    public sealed class DirectionalLight
    {
        internal DirectionalLight()
        {
        }

        public bool Enabled { get; set; }

        public Vector3 DiffuseColor { get; set; }

        public Vector3 SpecularColor { get; set; }

        public Vector3 Direction { get; set; }
    }
}
