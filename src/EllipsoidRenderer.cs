/*
 * Draws each foot cluster as a translucent ellipsoid by stretching, turning and placing one shared
 * sphere mesh. Initialize resolves the camera and builds the effect and sphere. Update copies the
 * camera's light and view into the effect each frame. Draw walks EllipsoidsToDraw, which callers
 * assign and which may stay null to draw nothing, and sets the colour on the one effect before
 * each cluster is drawn.
 */
using System.Collections.Generic;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class EllipsoidRenderer : RenderComponent
{
	public EllipsoidRenderer(IServiceRegistry services) : base(services)
	{
		Enabled = Visible = true;
	}

	/// <summary>
	/// Both colours get alpha (byte)(255 * 0.25f) = 63, so the effect's Alpha becomes 63 / 255,
	/// about 0.25.
	/// </summary>
	private static readonly Color _activeColor = Convert(Color.Olive, 0.25f);
	private static readonly Color _inactiveColor = Convert(Color.IndianRed, 0.25f);

	private ICameraView _camera;
	private BasicEffect _effect;
	private GeometricPrimitive _shape;
	private IEnumerable<StatusPair> _ellipsoidsToDraw;

	public IEnumerable<StatusPair> EllipsoidsToDraw { get => _ellipsoidsToDraw; set => _ellipsoidsToDraw = value; }

	public override void Initialize()
	{
		base.Initialize();

		_camera = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(GetServices());
		_effect = ToDispose(new BasicEffect(GetGraphicsDevice()));
		EffectHelpers.ApplyDefaultLighting(_effect);

		_shape = ToDispose(GeometricPrimitive.Sphere.New(GetGraphicsDevice(), 1f, 16, false));
	}

	public override void Update()
	{
		EffectHelpers.SetLightDirection(_effect, _camera);
		EffectHelpers.ApplyCamera(_effect, _camera);
	}

	public override void Draw()
	{
		if (_ellipsoidsToDraw != null)
		{
			GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default, 0);
			GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.AlphaBlend);

			EffectHelpers.UseCullFront(GetGraphicsDevice(), _camera.Mirror);

			foreach (StatusPair ellipsoid in _ellipsoidsToDraw)
			{
				DrawEllipsoid(ellipsoid);
			}
		}
	}

	private void DrawEllipsoid(StatusPair ellipsoid)
	{
		if (!ellipsoid.Source.IsNaN())
		{
			// Only the Tracked state gets the active colour; every other state draws in the
			// inactive one.
			Color color = ellipsoid.State == TrackingState.Tracked ? _activeColor : _inactiveColor;

			_effect.DiffuseColor = color.ToVector4();
			_effect.SpecularColor = color.ToVector3();
			_effect.Alpha = color.A / 255f;
			_effect.World = BuildWorldMatrix(ref ellipsoid.Source);

			_shape.Draw(_effect);
		}
	}

	public Matrix BuildWorldMatrix(ref FootClusterFactory.FootCluster cluster)
	{
		// The sphere mesh has diameter 1, so a spread s becomes a half-axis of 0.5 * 3.5 * s =
		// 1.75 * s; MajorSpread 0.2 gives 0.35 along the cluster direction.
		Matrix scale = Matrix.Scaling((float)cluster.MajorSpread * 3.5f, (float)cluster.NormalSpread * 3.5f, (float)cluster.MinorSpread * 3.5f);

		Matrix orientation = Matrix.RotationQuaternion(VectorExtensions.ToQuaternion(Vector42.RotationBetween(Vector32.UnitX, cluster.Direction, null)));

		double tiltAngle = Vector32.AngleBetween(Vector32.UnitY, cluster.Tilt);
		Matrix tiltRotation = Matrix.RotationAxis(VectorExtensions.ToVector3(cluster.Direction), (float)tiltAngle);

		// SharpDX multiplies row vectors, so this scales first, then turns local X onto Direction,
		// then rolls about Direction by the tilt angle, and only then moves to Center.
		return scale * orientation * tiltRotation * Matrix.Translation(VectorExtensions.ToVector3(cluster.Center));
	}

	private static Color Convert(Color baseColor, float transperancy)
	{
		Color color = baseColor;
		color.A = (byte)(255 * transperancy);
		return color;
	}
}
