/*
 * Draws a body state in 3D with SharpDX Toolkit, each joint as a gold sphere and each bone as an
 * ivory cylinder stretched between two points. Initialize resolves the camera view and builds one
 * shared effect plus a unit sphere and a unit cylinder, and Update aims that effect at the camera.
 * Draw sets opaque, depth-tested state and, when BodyState is set, reuses the two primitives for
 * every joint and bone by rewriting the effect's World matrix before each draw call. Initialize
 * must therefore run before Update or Draw.
 */
using System.Linq;
using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;

/// <summary>A 3D effect for drawing a body state.</summary>
/// <remarks>
/// The camera view is queried from the service registry; joints are drawn as spheres and bones as cylinders.
/// </remarks>
internal sealed class SkeletonRenderer : RenderComponent
{
  private static readonly Color JOINT_COLOR = Color.Gold;
  private static readonly Color BONE_COLOR = Color.Ivory;

  public SkeletonRenderer(IServiceRegistry registry) : base(registry)
  {
    // default:
    this.Enabled = true;
    this.Visible = true;
  } // SkeletonRenderer

  private ICameraView cameraView;

  private BasicEffect basicEffect;
  private GeometricPrimitive sphere;
  private GeometricPrimitive cylinder;

  public StateSnapshot BodyState
  {
    get => this.bodyState;
    set => this.bodyState = value;
  } // BodyState

  private StateSnapshot bodyState;

  public override void Initialize()
  {
    base.Initialize();
    // Initialize fails if no ICameraView is registered, and Update and Draw depend on it.
    this.cameraView = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(this.GetServices());
    // The effect and both primitives are registered with ToDispose and drawn many times per frame
    // with different World matrices.
    this.basicEffect = this.ToDispose(new BasicEffect(this.GetGraphicsDevice()));
    EffectHelpers.ApplyDefaultLighting(this.basicEffect);
    // A sphere of diameter 1 and a cylinder of height 1 and diameter 1, so later scaling factors
    // give sizes in world units directly.
    this.sphere = this.ToDispose(GeometricPrimitive.Sphere.New(this.GetGraphicsDevice(), 1f, 16, false));
    this.cylinder = this.ToDispose(GeometricPrimitive.Cylinder.New(this.GetGraphicsDevice(), 1f, 1f, 32, false));
  }

  public override void Update()
  {
    EffectHelpers.SetLightDirection(this.basicEffect, this.cameraView);
    EffectHelpers.ApplyCamera(this.basicEffect, this.cameraView);
  } // Update

  public override void Draw()
  {
    this.GetGraphicsDevice().SetDepthStencilState(this.GetGraphicsDevice().DepthStencilStates.Default);
    this.GetGraphicsDevice().SetBlendState(this.GetGraphicsDevice().BlendStates.Opaque);
    // Face culling follows the camera's Mirror flag, because mirroring reverses triangle winding.
    EffectHelpers.UseCullFront(this.GetGraphicsDevice(), this.cameraView.Mirror);

    // With no body state nothing is drawn, but the device state above has already been changed.
    if (this.BodyState == null) return;

    // this.basicEffect.World is set right before drawing

    this.DrawJoints();
    this.DrawBones();
  } // Draw

  private void DrawJoints()
  {
    SharpDX.Color color;
    this.basicEffect.DiffuseColor = (color = SkeletonRenderer.JOINT_COLOR).ToVector4();
    this.basicEffect.SpecularColor = (color = SkeletonRenderer.JOINT_COLOR).ToVector3();
    // Joints are the blocks whose index lies below the source's range start.
    for (int a = 0; a < this.BodyState.GetSource().GetRangeStart(); ++a)
    {
      Vector3 t = VectorExtensions.ToVector3(this.BodyState.GetBlocks()[a]);
      // Neighbours are this joint's line indices plus the IndexOf result when that is not
      // negative.
      var parents = this.BodyState.GetSource().SelectLineIndices(a).ToList();
      var parent = this.BodyState.GetSource().IndexOf(a);
      if (parent >= 0) parents.Add(parent);
      // A joint closer than 0.15 to every neighbour gets diameter 0.02, otherwise 0.03; a joint
      // with no neighbours counts as near, since All is true on an empty list.
      bool nearParents = parents.All(p => (t - VectorExtensions.ToVector3(this.BodyState.GetBlocks()[p])).Length() < 0.15f);
      this.basicEffect.World = Matrix.Scaling(nearParents ? 0.02f : 0.03f) * Matrix.Translation(t);
      this.sphere.Draw(this.basicEffect);
    }
  } // DrawJoints

  private void DrawBones()
  {
    SharpDX.Color color;
    this.basicEffect.DiffuseColor = (color = SkeletonRenderer.BONE_COLOR).ToVector4();
    this.basicEffect.SpecularColor = (color = SkeletonRenderer.BONE_COLOR).ToVector3();
    foreach (var foo in this.BodyState.GetSource().GetItems())
    {
      // Reset for each bone because the following steps multiply onto World.
      this.basicEffect.World = Matrix.Identity;
      Vector32 p1 = this.BodyState.GetBlocks()[foo.GetLineIndex()];
      Vector32 p2 = this.BodyState.GetBlocks()[foo.GetSegmentIndex()];
      float length = (float)(p2 - p1).Length();
      float thickness = (length < 0.15f) ? 0.01f : 0.02f;
      // In SharpDX's row-vector order, the unit cylinder is first shifted up half its height so
      // its base sits at the origin, then scaled to the bone length along Y and to the thickness
      // across; a bone of length 0.1 gets thickness 0.01, one of 0.3 gets 0.02.
      this.basicEffect.World *= Matrix.Translation(0.5f * Vector3.UnitY) * Matrix.Scaling(new Vector3(thickness, length, thickness));
      // The rotation turns +Y onto the bone direction, with UnitX passed as the extra axis; a
      // zero-length bone keeps the identity rotation.
      Vector42 r = (length > 0 ? Vector42.RotationBetween(Vector32.UnitY, p2 - p1, Vector32.UnitX) : Vector42.Identity);
      this.basicEffect.World *= Matrix.RotationQuaternion(VectorExtensions.ToQuaternion(r));
      // The last translation moves the base to p1, so the cylinder's far end lands on p2.
      this.basicEffect.World *= Matrix.Translation(VectorExtensions.ToVector3(p1));
      this.cylinder.Draw(this.basicEffect);
    }
  } // DrawBones
} // SkeletonRenderer
