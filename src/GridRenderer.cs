using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// A drawable 3D tiled plane.
/// </summary>
class GridRenderer : RenderComponent
{
    private ICameraView camera;
    private BasicEffect effect;
    private GeometricPrimitive plane;
    private GeometricPrimitive<PositionVertex> grid_lines;
    private Size2 cells = new Size2(1, 1);
    private SharpDX.Vector2 cell_size = new SharpDX.Vector2(1.0f);
    private Color color = Color.White;
    private float alpha = 1.0f;
    private Color gridColor = Color.Gray;

    /// <summary>
    /// Creates a <see cref="GridRenderer"/> component.
    /// </summary>
    /// <param name="serviceProvider">An instance of a <see cref="IServiceRegistry"/> container.</param>
    public GridRenderer(IServiceRegistry serviceProvider) : base(serviceProvider)
    {
        this.Enabled = true;
        this.Visible = true;
    }

    /// <summary>
    /// Gets or sets the cell count <see cref="Size2"/>(number of columns and number of rows)
    /// </summary>
    /// <value>
    /// The number of cells.
    /// </value>
    public Size2 NumberOfCells
    {
        get => cells;
        // Changing this does not alter existing geometry; call RebuildPlane afterwards.
        set => cells = value;
    }
    /// <summary>
    /// Gets or sets the size of the cell.
    /// </summary>
    /// <value>
    /// The size of the cell.
    /// </value>
    public SharpDX.Vector2 CellSize
    {
        get => cell_size;
        set => cell_size = value;
    }
    /// <summary>
    /// Gets or sets the plane <see cref="Color"/>.
    /// </summary>
    /// <value>
    /// The color of the plane.
    /// </value>
    public Color PlaneColor
    {
        get => color;
        set => color = value;
    }
    /// <summary>
    /// Gets or sets the plane alpha value.
    /// </summary>
    /// <value>
    /// The plane's alpha.
    /// </value>
    public float PlaneAlpha
    {
        get => alpha;
        set => alpha = value;
    }
    /// <summary>
    /// Gets or sets the grid color <see cref="Color"/>.
    /// </summary>
    /// <value>
    /// The color of the grid.
    /// </value>
    public Color GridColor
    {
        get => gridColor;
        set => gridColor = value;
    }
    /// <summary>
    /// Load content of component.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        camera = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(GetServices());
        effect = ToDispose(new BasicEffect(GetGraphicsDevice()));
        createPlane(out plane, out grid_lines);
    }
    /// <summary>
    /// Updates the cache.
    /// </summary>
    public void RebuildPlane()
    {
        // Nothing to rebuild before Initialize creates the geometry.
        if (plane == null && grid_lines == null)
            return;
        GeometricPrimitive newPlane;
        GeometricPrimitive<PositionVertex> newLines;
        // Build the replacements before releasing the old ones, so a failure keeps the current
        // geometry.
        createPlane(out newPlane, out newLines);

        RemoveAndDispose(ref plane);
        RemoveAndDispose(ref grid_lines);

        plane = newPlane;
        grid_lines = newLines;
    }
    private void createPlane(out GeometricPrimitive pl, out GeometricPrimitive<PositionVertex> gl)
    {
        // The plane spans the whole grid: 4x2 cells of size 0.5 give a 2 by 1 plane.
        pl = ToDispose(GeometricPrimitive.Plane.New(GetGraphicsDevice(), NumberOfCells.Width * CellSize.X, NumberOfCells.Height * CellSize.Y, 1, false));

        // Each column edge and row edge is one line with two endpoints: 4x2 cells give 5*2 + 3*2 =
        // 16 vertices.
        var vertexCount = (NumberOfCells.Width + 1) * 2 + (NumberOfCells.Height + 1) * 2;
        var vertices = new PositionVertex[vertexCount];
        // Indices simply repeat the vertex order as shorts; counts above 32768 wrap when cast.
        var indices = Enumerable.Range(0, vertices.Length).Select(a => (short)a).ToArray();

        var vertexOffset = 0;
        for (var i = 0; i <= NumberOfCells.Width; i++)
        {
            // Centered on the origin: with Width 4 and CellSize.X 0.5, x runs from -1 to 1 in 0.5
            // steps.
            var x = (i - NumberOfCells.Width * 0.5f) * CellSize.X;
            var z = NumberOfCells.Height * 0.5f * CellSize.Y;

            // Endpoints must stay adjacent, because LineList draws each consecutive pair as one
            // segment.
            vertices[vertexOffset++] = new PositionVertex(new Vector3(x, -z, 0));
            vertices[vertexOffset++] = new PositionVertex(new Vector3(x, z, 0));
        }

        for (var i = 0; i <= NumberOfCells.Height; i++)
        {
            var x = NumberOfCells.Width * 0.5f * CellSize.X;
            var z = (i - NumberOfCells.Height * 0.5f) * CellSize.Y;

            vertices[vertexOffset++] = new PositionVertex(new Vector3(-x, z, 0));
            vertices[vertexOffset++] = new PositionVertex(new Vector3(x, z, 0));
        }

        gl = ToDispose(new GeometricPrimitive<PositionVertex>(GetGraphicsDevice(), vertices, indices, false));
    }
    /// <summary>
    /// Updates the component
    /// </summary>
    public override void Update()
    {
        // Draw uses these matrices, so Update must run first.
        effect.World = GetWorldMatrix();
        effect.View = camera.View;
        effect.Projection = camera.Projection;
    }
    /// <summary>
    /// Gets the world matrix.
    /// </summary>
    /// <returns>
    /// The world matrix.
    /// </returns>
    protected virtual SharpDX.Matrix GetWorldMatrix() => Matrix.Identity;
    /// <summary>
    /// Draws the component.
    /// </summary>
    public override void Draw()
    {
        // The plane is depth-tested but writes no depth, so it hides nothing drawn after it.
        GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.DepthRead, 0);
        GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.AlphaBlend);

        // No culling keeps the plane visible from both sides.
        GetGraphicsDevice().SetRasterizerState(GetGraphicsDevice().RasterizerStates.CullNone);

        DrawPlane(PlaneAlpha);

        GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default, 0);

        DrawGridLines();
    }
    /// <summary>
    /// Draws the grid lines, opaque, in the grid color.
    /// </summary>
    protected void DrawGridLines()
    {
        effect.DiffuseColor = GridColor.ToVector4();
        // The effect is shared with DrawPlane, so the plane's alpha must be reset for opaque
        // lines.
        effect.Alpha = 1;
        EffectHelpers.ApplyEachPass(pass =>
        {
            grid_lines.Draw(GetGraphicsDevice(), PrimitiveType.LineList, pass);
        }, effect);
    }
    /// <summary>
    /// Draws the plane.
    /// </summary>
    /// <param name="alpha">The alpha.</param>
    protected void DrawPlane(float alpha)
    {
        // Set on every call because the lines reuse this effect.
        effect.DiffuseColor = PlaneColor.ToVector4();
        effect.Alpha = alpha;

        plane.Draw(effect);
    }
}
