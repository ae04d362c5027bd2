internal sealed class PlaneShadowRenderer : RenderComponent
{
    private ICameraView camera;
    private SharpDX.Toolkit.Graphics.BasicEffect effect;
    private SharpDX.Toolkit.Graphics.Texture2D texture;
    private SharpDX.Toolkit.Graphics.GeometricPrimitive primitive;
    private SharpDX.Matrix placement;
    private SharpDX.Vector3 floorNormal;
    private TrackedValue projectionPoint;
    /// <summary>
    /// The quarter turn about X lays the plane primitive flat. The 0.001 lift along Y keeps the
    /// marker from fighting the floor for depth.
    /// </summary>
    private static readonly SharpDX.Matrix floorAlignment = SharpDX.Matrix.RotationX(-1.5707964f) * SharpDX.Matrix.Translation(0.001f * SharpDX.Vector3.UnitY);
    public PlaneShadowRenderer(SharpDX.IServiceRegistry services) : base(services)
    {
        this.Enabled = true;
        this.Visible = true;
    }
    public SharpDX.Vector3 FloorNormal
    {
        get
        {
            return this.floorNormal;
        }
        set
        {
            this.floorNormal = value;
        }
    }
    public TrackedValue ProjectionPoint
    {
        get
        {
            return this.projectionPoint;
        }
        set
        {
            this.projectionPoint = value;
        }
    }
    public override void Initialize()
    {
        base.Initialize();
        this.camera = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(this.GetServices());
        this.texture = TextureExtensions.LoadTexture(this.GetContentManager(), StringTable.Resolve(1922780578), true);
        SharpDX.Toolkit.Graphics.BasicEffect basicEffect = base.ToDispose<SharpDX.Toolkit.Graphics.BasicEffect>(new SharpDX.Toolkit.Graphics.BasicEffect(this.GetGraphicsDevice()));
        this.effect = basicEffect;
        this.effect.LightingEnabled = false;
        this.effect.Texture = this.texture;
        this.effect.TextureEnabled = true;
        this.effect.DiffuseColor = SharpDX.Color.White.ToVector4();
        this.effect.Sampler = this.GetGraphicsDevice().SamplerStates.LinearClamp;
        this.primitive = base.ToDispose<SharpDX.Toolkit.Graphics.GeometricPrimitive>(SharpDX.Toolkit.Graphics.GeometricPrimitive.Plane.New(this.GetGraphicsDevice(), 0.05f, 0.05f, 1, false));
    }
    public override void Update()
    {
        EffectHelpers.ApplyCamera(this.effect, this.camera);
        // Orient the marker's up axis to the floor normal, then move it to the projection point.
        this.placement = SharpDX.Matrix.RotationQuaternion(VectorExtensions.RotationBetween(SharpDX.Vector3.UnitY, this.FloorNormal, SharpDX.Vector3.UnitZ))
                   * SharpDX.Matrix.Translation(this.ProjectionPoint.Value.ToVector3());
    }
    public override void Draw()
    {
        // The placement is still computed while untracked, but nothing is drawn.
        if (!this.ProjectionPoint.IsTracked())
        {
            return;
        }
        this.GetGraphicsDevice().SetDepthStencilState(this.GetGraphicsDevice().DepthStencilStates.Default, 0);
        // The blend suits straight-alpha texture data. CullNone keeps the marker visible from both
        // sides, and the default depth state lets scene geometry hide it.
        this.GetGraphicsDevice().SetBlendState(this.GetGraphicsDevice().BlendStates.NonPremultiplied);
        this.GetGraphicsDevice().SetRasterizerState(this.GetGraphicsDevice().RasterizerStates.CullNone);
        this.effect.World = PlaneShadowRenderer.floorAlignment * this.placement;
        this.primitive.Draw(this.effect);
    }
}
