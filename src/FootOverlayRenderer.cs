/*
 * Draws a foot-direction overlay for each side, left and right, whose snapshot has both a
 * foot-center and a foot-tip reading. The overlay is a translucent cylinder from the center toward
 * the tip, with its length taken from both points projected onto Plane, plus a small sphere at the
 * center point. Initialize must run first: it resolves the camera view and creates the effect and
 * meshes. Update then copies the camera and light into the shared effect each frame, and Draw sets
 * device state and renders with that effect.
 */
using System;
using Gallabex.PostureAssessment.TrackingPoints;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class FootOverlayRenderer : RenderComponent
{
    private ICameraView fCameraService;
    private BasicEffect fEffect;
    private GeometricPrimitive fAxis;
    private GeometricPrimitive fSphere;
    /// <summary>
    /// Holds the plane in normalized form, because the Plane setter normalizes before storing.
    /// </summary>
    private PlaneEquation fPlane;

    #region Ctors

    public FootOverlayRenderer(SharpDX.IServiceRegistry registry) : base(registry)
    {
        Enabled = true;
        Visible = true;
    }

    #endregion Ctors

    #region Properties

    /// <summary>
    /// The alpha byte is truncated: 255 * 0.5 = 127.5 becomes 127.
    /// </summary>
    static readonly Color fAxisColor = AlphaColor(Color.SandyBrown, 0.5f);
    static readonly Color fSphereColor = AlphaColor(Color.LightGreen, 1f);

    public PostureSnapshot FrameAnalysis { get; set; }

    /// <summary>
    /// The setter stores a normalized copy, so reading Plane back can differ from the value
    /// assigned.
    /// </summary>
    public PlaneEquation Plane { get => fPlane; set => fPlane = PlaneEquation.Normalize(value); }

    #endregion Properties

    #region Methods

    public override void Initialize()
    {
        base.Initialize();

        // Throws if no ICameraView is registered; Update and Draw rely on this and on the effect
        // being created here.
        fCameraService = GetServices().ResolveRequiredService<ICameraView>();

        fEffect = ToDispose(new BasicEffect(GetGraphicsDevice()));
        EffectHelpers.ApplyDefaultLighting(fEffect);
        fAxis = ToDispose(GeometricPrimitive.Cylinder.New(GetGraphicsDevice(), 1f, 1f, 32, false));
        fSphere = ToDispose(GeometricPrimitive.Sphere.New(GetGraphicsDevice(), 1f, 16, false));
    }

    public override void Update()
    {
        // Runs every frame so the light direction and view/projection follow camera moves before
        // Draw uses fEffect.
        EffectHelpers.SetLightDirection(fEffect, fCameraService);
        EffectHelpers.ApplyCamera(fEffect, fCameraService);
    }

    public override void Draw()
    {
        if (FrameAnalysis != null)
        {
            // Draw resets depth and blend state itself rather than relying on whatever state an
            // earlier component left behind.
            GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default, 0);
            GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.Opaque);
            // Passes the camera's Mirror flag so the cull mode follows the mirroring of the view.
            EffectHelpers.UseCullFront(GetGraphicsDevice(), fCameraService.Mirror);

            // A side is drawn only when both its center and tip readings exist; a snapshot with
            // just one of them draws nothing for that side.
            if (FrameAnalysis.GetReadings().TryGetValue(TrackingPointType.TechnicalFootCenterLeft, out SelectionState tpfcl))
            {
                if (FrameAnalysis.GetReadings().TryGetValue(TrackingPointType.TechnicalFootTipLeft, out SelectionState tpftl))
                {
                    DrawArrow(tpfcl.GetCurrentItem(), tpftl.GetCurrentItem());
                }
            }

            if (FrameAnalysis.GetReadings().TryGetValue(TrackingPointType.TechnicalFootCenterRight, out SelectionState tpfcr) &&
                FrameAnalysis.GetReadings().TryGetValue(TrackingPointType.TechnicalFootTipRight, out SelectionState tpftr))
            {
                DrawArrow(tpfcr.GetCurrentItem(), tpftr.GetCurrentItem());
            }
        }
    }

    /// <summary>
    /// Both meshes share one effect, so colour and World are reassigned before each draw call.
    /// </summary>
    private void DrawArrow(ThemeSet pos, ThemeSet target)
    {
        fEffect.DiffuseColor = fAxisColor.ToVector4();
        fEffect.SpecularColor = fAxisColor.ToVector3();
        fEffect.World = ComputeFootPlaneWorld(pos.GetPrimaryColor(), target.GetPrimaryColor());
        fAxis.Draw(fEffect);

        fEffect.DiffuseColor = fSphereColor.ToVector4();
        fEffect.SpecularColor = fSphereColor.ToVector3();
        // The sphere is placed at pos, the foot center, and not at target.
        fEffect.World = ComputeTipWorld(pos.GetPrimaryColor());
        fSphere.Draw(fEffect);
    }

    public Matrix ComputeFootPlaneWorld(Vector32 from, Vector32 to)
    {
        // Only the projected difference sets length and direction; the cylinder is still anchored
        // at the unprojected from point.
        var diff = Plane.ProjectPoint(ref to) - Plane.ProjectPoint(ref from);
        var length = (float)diff.Length();
        // Y is the cylinder's axis and is stretched by 1.44 times the projected distance, e.g. 0.2
        // gives 0.288, while X and Z shrink the unit diameter to 0.025.
        var scaling = Matrix.Scaling(0.025f, length * 1.2f * 1.2f, 0.025f);
        var rotation = Matrix.RotationQuaternion(Vector42.RotationBetween(Vector32.UnitY, diff, Vector32.UnitX).ToQuaternion());
        // With SharpDX row vectors, the mesh is scaled first, then turned from +Y onto diff, then
        // moved to from.
        var translation = scaling * rotation * Matrix.Translation(from.ToVector3());
        return translation;
    }

    public Matrix ComputeTipWorld(Vector32 location)
    {
        var scaling = Matrix.Scaling(0.05f, 0.05f, 0.05f);
        var translation = scaling * Matrix.Translation(location.ToVector3());
        return translation;
    }

    private static Color AlphaColor(Color color, float alphaFactor)
    {
        Color newColor = color;
        newColor.A = (byte)(255f * alphaFactor);
        return newColor;
    }

    #endregion Methods
}
