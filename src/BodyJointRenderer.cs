/*
 * Draws one small sphere per tracked body joint, placed by looking up each joint's image
 * coordinates in a depth map. Initialize must run first, since Update and Draw use the camera,
 * effect and sphere it creates. Update aims the effect's light and camera, then rebuilds
 * _jointPositions from BodyState and BodyDepthMap, which are set from outside through their
 * properties. Draw sets opaque, depth-tested render state and calls DrawJoints only when Update
 * left positions in place. Joint colour comes from progress entries read from BodyState.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Draws the tracked body joints as spheres
/// </summary>
internal sealed class BodyJointRenderer : RenderComponent
{
    /// <summary>
    /// Colours are chosen per joint in DrawJoints: pending wins over completed, and every other
    /// joint uses black.
    /// </summary>
    private static readonly Color DefaultJointColor = Color.Black;
    private static readonly Color PendingJointColor = Color.Blue;
    private static readonly Color CompletedJointColor = Color.Red;

    private ICameraView _camera;
    private BasicEffect _effect;
    private GeometricPrimitive _sphere;
    /// <summary>
    /// One entry per joint. A null entry is a cell GetCellAt returned no value for, and DrawJoints
    /// skips it.
    /// </summary>
    private Vector32?[] _jointPositions;
    private StateSnapshot _bodyState;
    private TileView _bodyDepthMap;

    public BodyJointRenderer(IServiceRegistry services) : base(services)
    {
        Enabled = true;
        Visible = true;
    }

    public StateSnapshot BodyState
    {
        get => _bodyState;
        set => _bodyState = value;
    }

    public TileView BodyDepthMap
    {
        get => _bodyDepthMap;
        set => _bodyDepthMap = value;
    }

    public override void Initialize()
    {
        base.Initialize();
        _camera = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(GetServices());
        _effect = ToDispose(new BasicEffect(GetGraphicsDevice()));
        EffectHelpers.ApplyDefaultLighting(_effect);
        // A sphere of size 0.02 with tessellation 16, built once and reused for every joint by
        // moving the effect's World matrix.
        _sphere = ToDispose(GeometricPrimitive.Sphere.New(GetGraphicsDevice(), 0.02f, 16, false));
    }

    public override void Update()
    {
        EffectHelpers.SetLightDirection(_effect, _camera);
        EffectHelpers.ApplyCamera(_effect, _camera);

        // Positions are refreshed only when the state has extras and a depth map is set. Otherwise
        // they are cleared below, so Draw draws nothing instead of stale joints.
        if (BodyState != null && BodyState.GetExtras().Length != 0 && BodyDepthMap != null)
        {
            // The array is reallocated only when the joint count reported by the source changes,
            // so frames with the same count reuse it.
            if (_jointPositions == null || _jointPositions.Length != BodyState.GetSource().GetDefaultValue())
            {
                _jointPositions = new Vector32?[BodyState.GetSource().GetDefaultValue()];
            }

            for (var i = 0; i < _jointPositions.Length; i++)
            {
                // Each joint's extra is an X,Y pair cast to int, which truncates toward zero, so
                // (120.9, 45.2) reads cell (120, 45).
                _jointPositions[i] = BodyDepthMap.GetCellAt((int)BodyState.GetExtras()[i].X, (int)BodyState.GetExtras()[i].Y);
            }

            return;
        }

        _jointPositions = null;
    }

    public override void Draw()
    {
        if (_jointPositions != null)
        {
            GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default, 0);
            GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.Opaque);
            // Face culling is chosen from the camera's Mirror flag.
            EffectHelpers.UseCullFront(GetGraphicsDevice(), _camera.Mirror);
            DrawJoints();
        }
    }

    private void DrawJoints()
    {
        for (var i = 0; i < _jointPositions.Length; i++)
        {
            if (!_jointPositions[i].HasValue)
            {
                continue;
            }

            var isPending = IsPendingJoint(i);
            var isCompleted = IsCompletedJoint(i);
            // No index is both pending and completed, because pending covers joints 0 and 1 and
            // completed covers joints 3 and 4.
            var color = isPending
                ? PendingJointColor
                : isCompleted ? CompletedJointColor : DefaultJointColor;

            _effect.DiffuseColor = color.ToVector4();
            // The sphere is built around the origin, so a translation alone places it on the
            // joint.
            _effect.World = Matrix.Translation(VectorExtensions.ToVector3(_jointPositions[i].Value));
            _sphere.Draw(_effect);
        }
    }

    /// <summary>
    /// Joint 0 follows progress entry 6 and joint 1 follows entry 7, and each stays blue until its
    /// entry is Full.
    /// </summary>
    private bool IsPendingJoint(int index)
    {
        switch (index)
        {
            case 0:
                return GetJointState(6) != JointState.Full;
            case 1:
                return GetJointState(7) != JointState.Full;
            default:
                return false;
        }
    }

    private bool IsCompletedJoint(int index)
    {
        // Joints 3 and 4 both follow progress entry 11.
        if (index == 3 || index == 4)
        {
            return GetJointState(11) == JointState.Full;
        }

        return false;
    }

    private JointState GetJointState(int index)
    {
        // A missing state or an index past the end reads as None, so joints 0 and 1 show as
        // pending and joints 3 and 4 as not completed.
        if (BodyState == null || index >= BodyState.GetProgresses().Length)
        {
            return JointState.None;
        }

        return BodyState.GetProgresses()[index];
    }
}
