/*
 * Renders each body part of a StateSnapshot as a semi-transparent yellow-green box. Initialize
 * builds the effect and a unit cube, Update pushes the camera into the effect, and Draw walks the
 * snapshot's items. For each part it reads an orientation and two joint positions, turns the
 * orientation so the box's long axis heads from the distal joint to the proximal one, and sizes
 * the cross-section from the part kind and length. When BodyState is null nothing is drawn.
 */
using System.Collections.Generic;
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Draws each body part as a box stretched from its distal joint to its proximal joint, using the
/// snapshot in BodyState at the moment Draw runs.
/// </summary>
internal sealed class BoneBoxRenderer : RenderComponent
{
	#region Constructor

	public BoneBoxRenderer( IServiceRegistry registry ) : base( registry )
	{
		Enabled = true;
		Visible = true;
	}

	#endregion

	#region Overrides of RenderComponent

	public override void Initialize()
	{
		base.Initialize();

		this.cameraView = this.GetServices().ResolveRequiredService<ICameraView>();

		this.basicEffect = this.ToDispose(new BasicEffect(
			this.GetGraphicsDevice() ) );
		this.basicEffect.DiffuseColor = Color.YellowGreen.ToVector4();
		this.basicEffect.Alpha = 0.8f;
		this.basicEffect.EnableDefaultLighting();

		// Unit cube centred on the origin; Draw shifts and scales it per part, so one mesh serves
		// every body part.
		this.sphere = this.ToDispose( SharpDX.Toolkit.Graphics.GeometricPrimitive.Cube.New(
			this.GetGraphicsDevice(), 1, false ) );
	}

	public override void Update()
	{
		EffectHelpers.ApplyCamera( this.basicEffect, this.cameraView );
	}

	public override void Draw()
	{
		var graphicsDevice = this.GetGraphicsDevice();

		graphicsDevice.SetDepthStencilState( graphicsDevice.DepthStencilStates.Default );
		// Alpha blending is needed because the effect's Alpha is 0.8.
		graphicsDevice.SetBlendState( graphicsDevice.BlendStates.AlphaBlend );

		EffectHelpers.UseCullFront( graphicsDevice, this.cameraView.Mirror );

		if ( this.BodyState != null )
		{
			foreach ( var bodyPart in this.BodyState.GetSource().GetItems() )
			{
				var orientation = this.BodyState.GetParameters()[bodyPart.GetLineIndex()]
					.ToQuaternion();
				// The proximal joint is read at the line index, the same index as the orientation,
				// and the distal joint at the segment index.
				var proximalJoint = this.BodyState.GetBlocks()[bodyPart.GetLineIndex()].ToVector3();
				var distalJoint = this.BodyState.GetBlocks()[bodyPart.GetSegmentIndex()].ToVector3();
				var extremityLength = Vector3.Distance( proximalJoint, distalJoint );

				this.FixExtremityOrientationOnZeroQuaternion( ref orientation, proximalJoint, distalJoint, extremityLength );
				var cylinderDepth = DetermineCylinderDepth( bodyPart.GetKind(), extremityLength );

				this.basicEffect.World = Matrix.Identity;
				// Matrices compose left to right: lifting the cube half a unit puts its base at
				// the origin, so after scaling it runs from y 0 to extremityLength, and after
				// rotating and translating it starts at the distal joint. A 0.4 long arm gets
				// depth 0.35 × 0.4 = 0.14.
				this.basicEffect.World *= Matrix.Translation( 0.5f * Vector3.UnitY );
				this.basicEffect.World *= Matrix.Scaling( cylinderDepth, extremityLength, cylinderDepth );
				this.basicEffect.World *= Matrix.RotationQuaternion( orientation );
				this.basicEffect.World *= Matrix.Translation( distalJoint );

				this.sphere.Draw( this.basicEffect );
			}
		}
	}

	#endregion

	#region Methods

	private void FixExtremityOrientationOnZeroQuaternion( ref Quaternion orientation,
		Vector3 pointB, Vector3 pointASource, float distance )
	{
		Vector3 pointACurrent;

		// A zero quaternion is treated as no rotation, so the box first points straight up along Y
		// from pointASource.
		if ( orientation == Quaternion.Zero )
		{
			orientation = Quaternion.Identity;
			pointACurrent = pointASource + distance * Vector3.UnitY;
		}
		else
		{
			pointACurrent = pointASource +
			                Vector3.TransformCoordinate( distance * Vector3.UnitY,
				                Matrix.RotationQuaternion( orientation ) );
		}

		// If the rotated tip lands more than 0.01 from pointB, a correcting rotation from the
		// current direction to the wanted one is premultiplied, turning the box onto that joint.
		if ( Vector3.Distance( pointB, pointACurrent ) > 0.01f )
		{
			var delta = VectorExtensions.RotationBetween(
				pointACurrent - pointASource,
				pointB - pointASource,
				orientation.Axis );

			orientation = delta * orientation;
		}
	}

	private static float DetermineCylinderDepth( BodySegment bodyPart, float length )
	{
		if ( !scalingFactors.TryGetValue( bodyPart, out var factor ) )
		{
			factor = 0.2f;
		}

		// Depth is factor × length clamped to 0.04..0.25: Spine at length 0.5 gives 0.5, clamped
		// to 0.25; an unlisted kind at length 0.1 gives 0.02, raised to 0.04.
		return System.Math.Max( System.Math.Min( factor * length, 0.25f ), 0.04f );
	}

	#endregion

	#region Fields

	private static readonly Color color = Color.YellowGreen;
	private static readonly Dictionary<BodySegment, float> scalingFactors = new Dictionary<BodySegment, float>
	{
		{ BodySegment.Head, 1.0f },
		{ BodySegment.Neck, 1.0f },
		{ BodySegment.Spine, 1.0f },
		{ BodySegment.RightArm, 0.35f },
		{ BodySegment.LeftArm, 0.35f },
		{ BodySegment.RightLeg, 0.3f },
		{ BodySegment.LeftLeg, 0.3f },
	};

	private BasicEffect basicEffect;
	private GeometricPrimitive sphere;
	private ICameraView cameraView;
	private StateSnapshot bodyState;

	#endregion

	#region Properties

	public StateSnapshot BodyState
	{
		get => this.bodyState;
		set => this.bodyState = value;
	}

	#endregion
}
