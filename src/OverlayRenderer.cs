/*
 * Draws a posture snapshot's tracking points as spheres in a 3D scene, optionally followed by
 * their trajectories drawn as thin cylinders. Initialize resolves the camera view and creates one
 * BasicEffect, one sphere and one cylinder, each registered with ToDispose. Update copies the
 * light direction and camera into the effect, and Draw sets opaque, depth-tested state and draws
 * only when FrameAnalysis is set. All geometry shares the one effect, so every draw step
 * overwrites its World matrix, colours and lighting flag before using it.
 */
using Gallabex.PostureAssessment.TrackingPoints;
using Gallabex.Visualization;
using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

internal sealed class OverlayRenderer : RenderComponent
{
    private ICameraView _parameters;
    private BasicEffect _basicEffect;
    private GeometricPrimitive _selectedPointDrawer;
    private CylinderPrimitive _vectorDrawer;
    private PostureSnapshot _frameAnalysis;
    private TrackingPointsDisplayMode _displayMode;
    private bool _drawTechnicalPoints = false;

    public OverlayRenderer(IServiceRegistry registry)
        : base(registry)
    {
        Enabled = Visible = true;
    }

    private static readonly Color SelectedPointColor = Color.BlueViolet;
    private static readonly Color UnselectedPointColor_L = new Color(2770367);
    private static readonly Color UnselectedPointColor_R = new Color(3496178);

    public PostureSnapshot FrameAnalysis
    {
        get { return _frameAnalysis; }
        set { _frameAnalysis = value; }
    }

    public TrackingPointsDisplayMode DisplayMode
    {
        get { return _displayMode; }
        set { _displayMode = value; }
    }

    public bool DrawTechnicalPoints
    {
        get { return _drawTechnicalPoints; }
        set { _drawTechnicalPoints = value; }
    }

    public override void Initialize()
    {
        base.Initialize();
        // Update and Draw both read this camera view for light, camera matrices and the Mirror
        // flag, so Initialize must run before either of them.
        _parameters = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(GetServices());
        _basicEffect = ToDispose(new BasicEffect(GetGraphicsDevice()));
        EffectHelpers.ApplyDefaultLighting(_basicEffect);
        _selectedPointDrawer = ToDispose(GeometricPrimitive.Sphere.New(GetGraphicsDevice(), 0.040f, 16));
        _vectorDrawer = ToDispose(new CylinderPrimitive(GetGraphicsDevice(), 0.015f, 0.015f));
    }

    public override void Update()
    {
        EffectHelpers.SetLightDirection(_basicEffect, _parameters);
        EffectHelpers.ApplyCamera(_basicEffect, _parameters);
    }

    public override void Draw()
    {
        GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default);
        GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.Opaque);
        EffectHelpers.UseCullFront(GetGraphicsDevice(), _parameters.Mirror);

        if (FrameAnalysis != null)
        {
            DrawTrackedPoints();
        }
    }

    private void DrawTrackedPoints()
    {
        if (FrameAnalysis.GetReadings() == null)
            return;
        if (DisplayMode == TrackingPointsDisplayMode.None)
            return;

        GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default);
        GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.Opaque);
        EffectHelpers.UseCullFront(GetGraphicsDevice(), _parameters.Mirror);

        _basicEffect.DiffuseColor = Color.Green.ToVector4();
        _basicEffect.World = Matrix.Identity;
        _basicEffect.DiffuseColor = SelectedPointColor.ToVector4();
        _basicEffect.SpecularColor = SelectedPointColor.ToVector3();

        var trackedPointsTransform = Matrix.Identity;

        // Every mode except CurrentPosition draws the spheres at 75% size. The scale sits to the
        // left of the translation, so it acts about the sphere's own centre before the sphere is
        // moved.
        if (DisplayMode != TrackingPointsDisplayMode.CurrentPosition)
        {
            trackedPointsTransform = Matrix.Scaling(0.75f);
        }

        var B_Points = FrameAnalysis.GetReadings().AsEnumerable();
        // Technical points are dropped unless DrawTechnicalPoints is set. The filter is lazy and
        // runs as the loop below enumerates the readings.
        if (!DrawTechnicalPoints)
        {
            B_Points = B_Points.Where(p => !PointExclusions.IsTechnicalPoint(p.Key));
        }


        foreach (var pointPair in B_Points)
        {
            var p = pointPair.Value;

            var c = VectorExtensions.ToVector3(p.GetCurrentItem().GetPrimaryColor());

            var trackingPointType = pointPair.Key;
            var c_Body = p.GetCurrentItem();
            // The colours are set per point type before each sphere is drawn, which also undoes
            // the whitening left by the previous iteration.
            UpdateColorScheme(trackingPointType, c_Body.GetPrimaryFont());

            // This is set again on every iteration because DrawTrajectory turns lighting off and
            // leaves it off.
            _basicEffect.LightingEnabled = true;
            _basicEffect.World = trackedPointsTransform * Matrix.Translation(c);
            _selectedPointDrawer.Draw(_basicEffect);
            // This point's trajectory cylinders use the sphere colour moved a quarter of the way
            // toward white, so each channel rises by 25% of its gap to 1.
            _basicEffect.DiffuseColor = Vector4.Lerp(_basicEffect.DiffuseColor, Color.White.ToVector4(), 0.25f);

            // CurrentPosition draws no trajectory. WholeTrajectory draws the pending items and
            // then the history items, both in the same colour.
            switch (DisplayMode)
            {
                case TrackingPointsDisplayMode.BeforeTrajectory:
                    DrawTrajectory(p.GetPendingItems());
                    break;
                case TrackingPointsDisplayMode.WholeTrajectory:
                    DrawTrajectory(p.GetPendingItems());
                    DrawTrajectory(p.GetHistoryItems());
                    break;
            }
        }
    }

    /// <summary>
    /// CVMi points take the two unselected colours for diffuse and specular, and every other point
    /// type takes the selected colour for both.
    /// </summary>
    private void UpdateColorScheme(TrackingPointType pointType, TrackingState trackingState)
    {
        switch (pointType)
        {
            case TrackingPointType.CVMi:
                _basicEffect.DiffuseColor = UnselectedPointColor_L.ToVector4();
                _basicEffect.SpecularColor = UnselectedPointColor_R.ToVector3();
                break;
            default:
                _basicEffect.DiffuseColor = SelectedPointColor.ToVector4();
                _basicEffect.SpecularColor = SelectedPointColor.ToVector3();
                break;
        }
    }

    private void DrawTrajectory(IEnumerable<ThemeSet> _trajectoryPointsToDraw)
    {
        _basicEffect.LightingEnabled = false;
        var translation = Matrix.Translation(0, -0.005f, 0);

        foreach (var vector in _trajectoryPointsToDraw)
        {
            if (!vector.IsActive())
            {
                continue;
            }

            var a = VectorExtensions.ToVector3(vector.GetPrimaryColor());
            _basicEffect.World = translation;

            var dir = VectorExtensions.ToVector3(vector.GetFallbackColor());
            // The cylinder mesh is treated as lying along Y, and this rotation turns that axis
            // onto the item's GetFallbackColor vector.
            var rot = VectorExtensions.RotationBetween(Vector3.UnitY, dir, Vector3.UnitX);

            // In SharpDX row-vector order, the mesh is first lowered by 0.005 along its own axis,
            // then rotated, then moved to position a. Inactive items are skipped before any of
            // this.
            _basicEffect.World *= Matrix.RotationQuaternion(rot) * Matrix.Translation(a);

            _vectorDrawer.Draw(_basicEffect);
        }
    }

}
