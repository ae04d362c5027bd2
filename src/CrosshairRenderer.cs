/*
 * Draws a textured ring lying on a surface at a tracked position, plus a line from that position
 * along FloorNormal. Initialize builds the GPU resources once. Update must run before each Draw,
 * because it reads FrameAnalysis and FloorNormal, sets crosshairPosition, refills the two-vertex
 * buffer and computes rayGrabMatrix. Draw renders only while crosshairPosition has a value: first
 * the alpha-blended ring, then the opaque line.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;
using Color = SharpDX.Color;

internal sealed class CrosshairRenderer : RenderComponent
{
    private ICameraView cameraView;
    private BasicEffect ringEffect;
    private Buffer<PositionVertex> ringBuffer;
    private VertexInputLayout ringLayout;
    private RasterizerState rasterizerState;
    private Texture2D ringTexture;
    private GeometricPrimitive ringPlane;
    /// <summary>
    /// Null when the frame has no tracked tertiary status; Update skips the buffer refill and Draw
    /// draws nothing while it is null.
    /// </summary>
    private Vector3? crosshairPosition;
    /// <summary>
    /// Length of the line along FloorNormal: the score plus 0.25 when the score is positive,
    /// otherwise 2.5; a score of 1.0 gives 1.25.
    /// </summary>
    private float directionRadius;
    /// <summary>
    /// Turns the ring's local up toward FloorNormal and moves it to the crosshair position;
    /// recomputed only in Update while a position exists.
    /// </summary>
    private Matrix rayGrabMatrix;
    public PostureSnapshot FrameAnalysis { get; set; }
    public Vector3 FloorNormal { get; set; }
    public Color CrosshairColor { get; set; } = DefaultCrosshairColor;

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="services">Service provider.</param>
    public CrosshairRenderer(IServiceRegistry services) : base(services)
    {
        Enabled = true;
        Visible = true;
    }

    /// <summary>
    /// Declared before DefaultCrosshairColor, so that static initializer copies an already set
    /// value, since static initializers run in textual order.
    /// </summary>
    private static Color baseColor = new Color(0x002F2D2B);
    public static readonly Color DefaultCrosshairColor = baseColor;

    /// <summary>
    /// Lays the plane primitive down with a quarter turn about X and lifts it 0.0009 along Y; in
    /// Draw it is applied before rayGrabMatrix, so after rotation the lift runs along FloorNormal.
    /// </summary>
    private static readonly Matrix ringTransform = Matrix.RotationX(-MathUtil.PiOverTwo) * Matrix.Translation(0.0009f * Vector3.UnitY);

    private bool HasCrosshairPosition()
    {
        return crosshairPosition.HasValue;
    }

    #region RenderComponent members
    /// <summary>
    /// Before we can draw anything for the crosshair we have to initialize the buffers, states, texture and effect.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        cameraView = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(GetServices());

        // Holds exactly one line segment (two vertices), rewritten in Update each frame that has a
        // position.
        ringBuffer = ToDispose(Buffer.New<PositionVertex>(GetGraphicsDevice(), 2, BufferFlags.VertexBuffer, SharpDX.Direct3D11.ResourceUsage.Default));
        ringLayout = VertexInputLayout.FromBuffer(0, ringBuffer);
        // Multisampled and without culling; Draw sets it only for the line pass.
        SharpDX.Direct3D11.RasterizerStateDescription rasterizerDescription = SharpDX.Direct3D11.RasterizerStateDescription.Default();
        rasterizerDescription.IsMultisampleEnabled = true;
        rasterizerDescription.CullMode = SharpDX.Direct3D11.CullMode.None;
        rasterizerState = ToDispose(RasterizerState.New(GetGraphicsDevice(), rasterizerDescription));
        ringTexture = TextureExtensions.LoadTexture(GetContentManager(), "Ring_v7.png", true);
        ringPlane = ToDispose(GeometricPrimitive.Plane.New(GetGraphicsDevice(), 0.3f, 0.3f, 1, false));
        ringEffect = ToDispose(new BasicEffect(GetGraphicsDevice()));
        ringEffect.LightingEnabled = false;
        // Draw switches DiffuseColor between CrosshairColor for the ring and this base color for
        // the line.
        ringEffect.DiffuseColor = baseColor.ToVector4();
        ringEffect.Texture = ringTexture;
        ringEffect.Sampler = GetGraphicsDevice().SamplerStates.AnisotropicClamp;
    }

    /// <summary>
    /// Applies the camera and places the crosshair and its direction line at the tracked position.
    /// </summary>
    public override void Update()
    {
        // Copies the current camera matrices into the effect each frame, so camera moves show up
        // in the next Draw.
        EffectHelpers.ApplyCamera(ringEffect, cameraView);

        PostureSnapshot frameAnalysis = FrameAnalysis;
        // Without a tracked tertiary status the position is null, and Draw then draws nothing.
        bool isTracked = frameAnalysis != null && frameAnalysis.GetTertiaryStatus().IsTracked();
        crosshairPosition = isTracked
            ? VectorExtensions.ToVector3(FrameAnalysis.GetTertiaryStatus().Value)
            : default(Vector3?);

        this.directionRadius = FrameAnalysis != null && FrameAnalysis.GetScore() > 0
            ? (float)(FrameAnalysis.GetScore() + 0.25) 
            : 2.5f;

        if (HasCrosshairPosition())
        {
            PositionVertex[] vertices = new PositionVertex[2];
            vertices[0] = new PositionVertex(crosshairPosition.Value);
            // End point = position + radius * FloorNormal; with radius 2.5 and normal (0,1,0) it
            // lies 2.5 units above the start, and a non-unit normal scales the line too.
            vertices[1] = new PositionVertex(crosshairPosition.Value + directionRadius * FloorNormal);
            // Discard replaces the whole buffer contents rather than patching part of it.
            ringBuffer.SetData(vertices, 0, 0, 0, SetDataOptions.Discard);
            rayGrabMatrix = Matrix.RotationQuaternion(VectorExtensions.RotationBetween(Vector3.UnitY, FloorNormal, Vector3.UnitZ))
                * Matrix.Translation(crosshairPosition.Value);
        }
    }

    /// <summary>
    /// Draws the ring and the direction line at the crosshair position.
    /// </summary>
    public override void Draw()
    {
        if (HasCrosshairPosition())
        {
            // Ring pass: alpha blending, depth tested but not written, and no culling, so the flat
            // ring shows from either side.
            GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.AlphaBlend);
            GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.DepthRead, 0);
            GetGraphicsDevice().SetRasterizerState(GetGraphicsDevice().RasterizerStates.CullNone);

            ringEffect.TextureEnabled = true;
            ringEffect.DiffuseColor = CrosshairColor.ToVector4();
            ringEffect.Alpha = 0.9f;
            ringEffect.World = ringTransform * rayGrabMatrix;
            ringPlane.Draw(ringEffect);
            // Returns to default blend and depth before the line pass and switches to this
            // component's own rasterizer state.
            GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.Default);
            GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default, 0);
            GetGraphicsDevice().SetRasterizerState(rasterizerState);

            // Line pass: untextured, opaque, base color, with an identity world matrix because the
            // vertices are already in world space.
            ringEffect.TextureEnabled = false;
            ringEffect.DiffuseColor = baseColor.ToVector4();
            ringEffect.Alpha = 1;
            ringEffect.World = Matrix.Identity;

            // Binds the layout and buffer and issues the two-vertex line draw once for every
            // effect pass.
            EffectHelpers.ApplyEachPass(() =>
            {
                GetGraphicsDevice().SetVertexInputLayout(ringLayout);
                GetGraphicsDevice().SetVertexBuffer(0, ringBuffer, 0);
                GetGraphicsDevice().Draw(PrimitiveType.LineList, 2, 0);
            }, ringEffect);
        }
    }
    #endregion
}
