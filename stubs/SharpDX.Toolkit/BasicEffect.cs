// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// The fixed-function style effect: transforms, material colours, three directional lights and
    /// an optional texture, all kept as set. <see cref="Alpha"/> is the opacity; the W of
    /// <see cref="DiffuseColor"/> is not used as alpha.
    /// </summary>
    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device)
            : base(device)
        {
            DirectionalLight0.Enabled = true;
            DirectionalLight0.DiffuseColor = Vector3.One;
            DirectionalLight0.SpecularColor = Vector3.One;
            DirectionalLight0.Direction = -Vector3.UnitY;
        }

        public Matrix World { get; set; } = Matrix.Identity;

        public Matrix View { get; set; } = Matrix.Identity;

        public Matrix Projection { get; set; } = Matrix.Identity;

        public Vector4 DiffuseColor { get; set; } = Vector4.One;

        public Vector3 SpecularColor { get; set; } = Vector3.One;

        public float Alpha { get; set; } = 1f;

        public bool LightingEnabled { get; set; }

        public bool PreferPerPixelLighting { get; set; }

        public Vector3 AmbientLightColor { get; set; }

        public DirectionalLight DirectionalLight0 { get; } = new DirectionalLight();

        public DirectionalLight DirectionalLight1 { get; } = new DirectionalLight();

        public DirectionalLight DirectionalLight2 { get; } = new DirectionalLight();

        public bool TextureEnabled { get; set; }

        public Texture2D Texture { get; set; }

        public SamplerState Sampler { get; set; }

        public bool VertexColorEnabled { get; set; }

        /// <summary>
        /// Turns lighting on with the usual three-light rig (key, fill and back light) and a dim
        /// blue ambient.
        /// </summary>
        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
            AmbientLightColor = new Vector3(0.05333332f, 0.09882354f, 0.1819608f);
            SetLight(DirectionalLight0, new Vector3(-0.5265408f, -0.5735765f, -0.6275069f), new Vector3(1f, 0.9607844f, 0.8078432f), new Vector3(1f, 0.9607844f, 0.8078432f));
            SetLight(DirectionalLight1, new Vector3(0.7198464f, 0.3420201f, 0.6040227f), new Vector3(0.9647059f, 0.7607844f, 0.4078432f), Vector3.Zero);
            SetLight(DirectionalLight2, new Vector3(0.4545195f, -0.7660444f, 0.4545195f), new Vector3(0.3231373f, 0.3607844f, 0.3937255f), new Vector3(0.3231373f, 0.3607844f, 0.3937255f));
        }

        private static void SetLight(DirectionalLight light, Vector3 direction, Vector3 diffuseColor, Vector3 specularColor)
        {
            light.Enabled = true;
            light.Direction = direction;
            light.DiffuseColor = diffuseColor;
            light.SpecularColor = specularColor;
        }
    }
}
