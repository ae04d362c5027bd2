using SharpDX;

namespace Gallabex.Visualization
{
    /// <summary>
    /// The back wall: a grid standing upright on the floor, facing the sensor, DistanceFromBody
    /// behind the body. Draw draws the translucent wall; DrawFloorGrid draws its grid lines, so
    /// that they can be drawn before everything else. Nothing is drawn without a valid floor.
    /// </summary>
    internal sealed class FloorGridOverlay : GridRenderer
    {
        private PlaneEquation floorPlane;

        public FloorGridOverlay(IServiceRegistry services) : base(services)
        {
            // 40 x 20 cells of 0.15 give a wall 6 wide and 3 high.
            CellSize = new Vector2(0.15f);
            NumberOfCells = new Size2(40, 20);
        }

        public float DistanceFromBody { get; set; } = 0.5f;

        /// <summary>
        /// Stored normalized, or invalid when the value is not a valid plane.
        /// </summary>
        public PlaneEquation FloorPlane
        {
            get { return floorPlane; }
            set { floorPlane = PlaneEquation.Sanitize(value); }
        }

        /// <summary>
        /// The body's reference point (the pelvis).
        /// </summary>
        public Vector3 BodyPosition { get; set; }

        public void DrawFloorGrid()
        {
            if (!Visible || !FloorPlane.IsValid)
            {
                return;
            }
            GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default, 0);
            GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.Opaque);
            GetGraphicsDevice().SetRasterizerState(GetGraphicsDevice().RasterizerStates.CullNone);
            DrawGridLines();
        }

        public override void Draw()
        {
            if (!FloorPlane.IsValid)
            {
                return;
            }
            // Like the floor, the wall is depth-tested but writes no depth.
            GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.DepthRead, 0);
            GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.AlphaBlend);
            GetGraphicsDevice().SetRasterizerState(GetGraphicsDevice().RasterizerStates.CullNone);
            DrawPlane(PlaneAlpha);
        }

        /// <summary>
        /// The grid lies in its local XY plane. Local Y becomes the floor normal and local Z points
        /// from the wall back towards the sensor; the wall's lower edge stands on the floor at the
        /// foot of the body moved DistanceFromBody away from the sensor.
        /// </summary>
        protected override Matrix GetWorldMatrix()
        {
            if (!FloorPlane.IsValid)
            {
                return Matrix.Identity;
            }
            Vector3 up = VectorExtensions.ToVector3(FloorPlane.GetNormal());
            Vector3 bodyFoot = VectorExtensions.ToVector3(FloorPlane.ProjectPoint(VectorExtensions.ToPoint3D(BodyPosition)));
            Vector3 sensorFoot = VectorExtensions.ToVector3(FloorPlane.ProjectPoint(Vector32.Zero));
            Vector3 away = bodyFoot - sensorFoot;
            if (away.LengthSquared() < 1e-6f)
            {
                // Body straight below the sensor: take the sensor's view direction laid on the floor.
                away = -Vector3.UnitZ - Vector3.Dot(-Vector3.UnitZ, up) * up;
            }
            away.Normalize();
            Vector3 towardsSensor = -away;
            Vector3 across = Vector3.Cross(up, towardsSensor);
            Vector3 center = bodyFoot + DistanceFromBody * away + 0.5f * NumberOfCells.Height * CellSize.Y * up;

            Matrix world = Matrix.Identity;
            world.Row1 = new Vector4(across, 0f);
            world.Row2 = new Vector4(up, 0f);
            world.Row3 = new Vector4(towardsSensor, 0f);
            world.Row4 = new Vector4(center, 1f);
            return world;
        }
    }
}
