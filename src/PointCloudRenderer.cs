/// <summary>
/// Draws a set of 3D points as one flat-coloured, alpha-blended point list. UpdateVertices copies a
/// frame's points into reusable arrays, converts them to vertices, grows the GPU vertex buffer when
/// it is too small and uploads them. Draw then renders exactly the count from the last upload.
/// Initialize must run before UpdateVertices, because that method reads the vertex buffer's size.
/// Update refreshes the effect's camera matrices each frame.
/// </summary>
internal sealed class PointCloudRenderer : RenderComponent
{
    private readonly SharpDX.Color color;

    private readonly float alpha;

    private ICameraView camera;

    private SharpDX.Toolkit.Graphics.BasicEffect effect;

    private SharpDX.Toolkit.Graphics.Buffer<PositionVertex> vertexBuffer;

    private int drawCount;

    private SharpDX.Toolkit.Graphics.VertexInputLayout inputLayout;

    private Vector32[] points;

    private PositionVertex[] vertices;

    private int pointCount;

    public PointCloudRenderer(SharpDX.IServiceRegistry services, SharpDX.Color color, float alpha)
        : base(services)
    {
        this.color = color;
        this.alpha = alpha;
        base.Enabled = true;
        base.Visible = true;
    }

    public void UpdateVertices(ParticleFrame frame)
    {
        if (frame == null)
        {
            // A null frame leaves drawCount at zero, so Draw draws nothing.
            this.pointCount = 0;
            if (this.points == null)
            {
                this.points = new Vector32[0];
            }
            if (this.vertices == null)
            {
                this.vertices = new PositionVertex[0];
            }
        }
        else
        {
            // The arrays are sized to the frame's area and only ever grow, so frames of equal or
            // smaller size reuse them without allocating.
            if (this.points == null || this.points.Length < frame.GetSize().Area())
            {
                this.points = new Vector32[frame.GetSize().Area()];
            }
            if (this.vertices == null || this.vertices.Length < frame.GetSize().Area())
            {
                this.vertices = new PositionVertex[frame.GetSize().Area()];
            }
            // CopyPoints returns how many points it wrote. Only that many vertices are converted
            // and uploaded, even if the arrays are larger.
            this.pointCount = frame.CopyPoints(this.points);
            for (int i = 0; i < this.pointCount; i++)
            {
                this.vertices[i] = new PositionVertex(VectorExtensions.ToVector3(this.points[i]));
            }
        }
        // Capacity doubles until it holds every point. For example, 8192 with 20000 points becomes
        // 16384 and then 32768. A smaller point count keeps the current buffer, so it never
        // shrinks.
        int num = this.vertexBuffer.ElementCount;
        while (num < this.pointCount)
        {
            num *= 2;
        }
        if (num != this.vertexBuffer.ElementCount)
        {
            // The old buffer is disposed before being replaced. ToDispose registers the new one so
            // the component releases it later.
            base.RemoveAndDispose(ref this.vertexBuffer);
            this.vertexBuffer = base.ToDispose<SharpDX.Toolkit.Graphics.Buffer<PositionVertex>>(SharpDX.Toolkit.Graphics.Buffer.New<PositionVertex>(this.GetGraphicsDevice(), num, SharpDX.Toolkit.Graphics.BufferFlags.VertexBuffer, SharpDX.Direct3D11.ResourceUsage.Default));
        }
        if (this.pointCount != 0)
        {
            // The upload is skipped for an empty frame. Otherwise only the first pointCount
            // vertices are written, starting at element 0.
            this.vertexBuffer.SetData(this.vertices, 0, this.pointCount, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
        }
        // Draw uses this count rather than the buffer's capacity, so stale elements past it are
        // never drawn.
        this.drawCount = this.pointCount;
    }

    public override void Initialize()
    {
        base.Initialize();
        this.camera = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(this.GetServices());
        this.effect = base.ToDispose<SharpDX.Toolkit.Graphics.BasicEffect>(new SharpDX.Toolkit.Graphics.BasicEffect(this.GetGraphicsDevice()));
        // Lighting and vertex colour are off, so every point gets DiffuseColor at Alpha.
        // AlphaBlend in Draw makes the alpha visible.
        this.effect.LightingEnabled = false;
        this.effect.DiffuseColor = this.color.ToVector4();
        this.effect.VertexColorEnabled = false;
        this.effect.Alpha = this.alpha;
        this.vertexBuffer = base.ToDispose<SharpDX.Toolkit.Graphics.Buffer<PositionVertex>>(SharpDX.Toolkit.Graphics.Buffer.New<PositionVertex>(this.GetGraphicsDevice(), 8192, SharpDX.Toolkit.Graphics.BufferFlags.VertexBuffer, SharpDX.Direct3D11.ResourceUsage.Default));
        // The layout describes PositionVertex rather than a particular buffer, so it stays valid
        // after the buffer is reallocated.
        this.inputLayout = SharpDX.Toolkit.Graphics.VertexInputLayout.FromBuffer<PositionVertex>(0, this.vertexBuffer);
    }

    public override void Update()
    {
        // The camera is reapplied on every update so view changes reach the effect before Draw.
        EffectHelpers.ApplyCamera(this.effect, this.camera);
    }

    public override void Draw()
    {
        if (this.drawCount > 0)
        {
            // The default depth state depth-tests the points against the rest of the scene.
            this.GetGraphicsDevice().SetDepthStencilState(this.GetGraphicsDevice().DepthStencilStates.Default);
            this.GetGraphicsDevice().SetBlendState(this.GetGraphicsDevice().BlendStates.AlphaBlend);
            // Which faces are culled follows whether the camera view is mirrored.
            EffectHelpers.UseCullFront(this.GetGraphicsDevice(), this.camera.Mirror);
            EffectHelpers.ApplyEachPass(() =>
            {
                this.GetGraphicsDevice().SetVertexBuffer(0, this.vertexBuffer, 0);
                this.GetGraphicsDevice().SetVertexInputLayout(this.inputLayout);
                this.GetGraphicsDevice().Draw(SharpDX.Toolkit.Graphics.PrimitiveType.PointList, this.drawCount, 0);
            }, this.effect);
        }
    }
}
