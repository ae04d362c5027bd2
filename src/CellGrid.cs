internal sealed class CellGrid : GridRenderer
{
    private PlaneEquation plane;
    public CellGrid(SharpDX.IServiceRegistry services) : base(services)
    {
        // 100 × 100 cells of 0.15 give a grid 15 units across.
        base.CellSize = new SharpDX.Vector2(0.15f);
        base.NumberOfCells = CellGrid.DefaultNumberOfCells;
    }
    public static SharpDX.Size2 DefaultNumberOfCells
    {
        get
        {
            return new SharpDX.Size2(100, 100);
        }
    }
    public PlaneEquation Plane
    {
        get
        {
            return this.plane;
        }
        set
        {
            // Every assigned value goes through Sanitize before it is stored.
            this.plane = PlaneEquation.Sanitize(value);
        }
    }
    protected override SharpDX.Matrix GetWorldMatrix()
    {
        // SharpDX applies matrices left to right. The grid is first laid flat by a quarter turn
        // about X and pushed 2.5 along -Z. When the plane is valid, it is then turned so Y follows
        // the plane normal and moved to the plane's projection of the origin.
        var matrix = SharpDX.Matrix.RotationAxis(SharpDX.Vector3.UnitX, -1.5707964f);
        matrix *= SharpDX.Matrix.Translation(-2.5f * SharpDX.Vector3.UnitZ);

        if (Plane.IsValid)
        {
            var transformToLocalNormal = Vector42.RotationBetween(Vector32.UnitY, Plane.GetNormal(), Vector32.UnitZ);
            matrix *= SharpDX.Matrix.RotationQuaternion(transformToLocalNormal.ToQuaternion());

            var localOrigin = Plane.ProjectPoint(Vector32.Zero);
            matrix *= SharpDX.Matrix.Translation(localOrigin.ToVector3());
        }

        return matrix;
    }
    public override void Draw()
    {
        // Nothing is drawn until a valid plane is set.
        if (!this.Plane.IsValid)
        {
            return;
        }
        base.Draw();
    }
}
