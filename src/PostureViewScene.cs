using System;
using System.Collections.Generic;
using System.Linq;

using SharpDX;
using SharpDX.Toolkit.Graphics;
using GColor = SharpDX.Color;

using Gallabex.BaseDataTypes.Settings;
using Gallabex.Visualization;

/// <summary>
/// Core visualization scene. Contains all render components and their
/// behavior.
/// </summary>
public sealed class PostureViewScene : SceneBase
{
    // Background is always clearted to this color (it's the "default" used if the
    // background and floor plane aren't rendered).
    private static readonly GColor DefaultBackgroundColor = GColor.LightGray;

    // Persisted visualization preferences
    private static readonly RegistrySettingsStore Preferences = new RegistrySettingsStore(
        "MLab.UI.Visualization.ColorTheme",
        true
    );
    // The available color themes...
    private static readonly IReadOnlyList<string> availableColorThemes = new string[]
    {
        "Dark",
        "Light"
    };

    /// <summary>
    /// The available color themes.
    /// </summary>
    public static IReadOnlyList<string> AvailableColorThemes
    {
        get { return availableColorThemes; }
    }

    public PostureViewScene()
    {
        this.GetContentManager().Resolvers.Add(new ContentStreamResolver());

        // Create all the game systems that comprise the visualization view.

        // Camera
        this.cameraSystem = new OrbitCamera(this.GetServices());
        this.cameraSystem.AddViewChanged(this.cameraSystemViewChanged);
        this.GetServices().AddService<ICameraView>(this.cameraSystem);
        this.GetChildren().Add(this.cameraSystem);

        // Screen clearing
        var clearScreen = new ClearScreenComponent(this.GetServices());
        // Clears depth only, so anything drawn before order 50 stays visible but cannot hide the
        // body parts drawn after it.
        clearScreen.DrawOrder = 50;
        clearScreen.Visible = true;
        this.GetChildren().Add(clearScreen);

        // Plumbline
        this.plumbline = new CrosshairRenderer(this.GetServices());
        this.plumbline.DrawOrder = 61;
        this.GetChildren().Add(this.plumbline);

        // Skeleton
        this.skeleton = new SkeletonRenderer(this.GetServices());
        this.skeleton.DrawOrder = 62;
        this.GetChildren().Add(this.skeleton);

        this.trackingPointsDisplay = new OverlayRenderer(this.GetServices());
        this.trackingPointsDisplay.DrawOrder = 63;
        this.GetChildren().Add(this.trackingPointsDisplay);

        this.trackingPointsDisplayProjectionPoint = new PlaneShadowRenderer(this.GetServices());
        this.trackingPointsDisplayProjectionPoint.DrawOrder = 64;
        // Kept in step with TrackingPointsDisplayMode: the projection point shows only while
        // tracking points do.
        this.trackingPointsDisplayProjectionPoint.Visible =
            this.trackingPointsDisplay.DisplayMode != TrackingPointsDisplayMode.None;
        this.GetChildren().Add(this.trackingPointsDisplayProjectionPoint);

        // Box-man
        this.boxManSkeleton = new BoneBoxRenderer(this.GetServices());
        this.GetChildren().Add(this.boxManSkeleton);

        // Body plot
        this.bodyPlot = new BodyJointRenderer(this.GetServices()){ DrawOrder = 65 };
        this.GetChildren().Add(this.bodyPlot);
        // Holds the requested body-point visibility while the body depth map is hidden; see
        // BodyPointsVisible.
        this.bodyPointsVisible_ = this.bodyPlot.Visible;

        // Body depth map
        this.bodyDepthMap = new DepthSmoothingRenderer(this.GetServices());
        this.GetChildren().Add(this.bodyDepthMap);

        // Background plot
        this.backgroundPlot = new PointCloudRenderer(this.GetServices(), GColor.Gray, 0.8f){ Visible = false };
        this.GetChildren().Add(this.backgroundPlot);

        // Floor plane
        this.floorPlane = new CellGrid(this.GetServices()){ Visible = false };
        this.GetChildren().Add(this.floorPlane);

        // Feet directions
        this.feetDirectionsVisualizer = new FootOverlayRenderer(this.GetServices())
        {
            Visible = Preferences.LoadValue(false, "FeetDirectionsVisible")
        };
        this.GetChildren().Add(this.feetDirectionsVisualizer);

        // Back wall
        this.backWallPlot = new FloorGridOverlay(this.GetServices())
        {
            DrawOrder = 40,
            PlaneAlpha = 0.5f,
            Visible = false
        };
        this.GetChildren().Add(this.backWallPlot);

        // Draws the back wall's floor grid first, beneath the other components.
        BackWallComponent backWall = new BackWallComponent(this.backWallPlot, this.GetServices()) {DrawOrder = -10};
        // At -10 this grid is drawn before the depth clear at 50, so it never hides the body.
        this.GetChildren().Add(backWall);

        // Set default visualization display properties. These will apply once the scene
        // is rendered.
        SkeletonVisible = false;
        // Like the line above, these go through the setters, so dependent components and
        // NeedsRender are updated as well.
        TrackingPointsDisplayMode = TrackingPointsDisplayMode.None;
        BodyPointsVisible = false;
        BoxManVisible = false;
    }

    protected override void OnInitialized()
    {
        // RefreshScene does nothing before initialization, so a frame assigned earlier is first
        // shown here.
        this.RefreshScene();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.cameraSystem.RemoveViewChanged(this.cameraSystemViewChanged);
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The current frame displayed in the visualization.
    /// </summary>
    public ChartItemInfo FrameToDisplay
    {
        get { return this.frameToDisplay; }
        set
        {
            // Compared by reference: assigning the same object again does not refresh, so call
            // RefreshScene to redraw a frame whose contents changed.
            if (!object.ReferenceEquals(this.frameToDisplay, value))
            {
                this.frameToDisplay = value;
                this.RefreshScene();
            }
        }
    }

    /// <summary>
    /// Updates the frame being displayed.
    /// </summary>
    public void RefreshScene()
    {
        if (!this.IsInitialized)
        {
            // Can't update display in a device-independent way when not initialized
            return;
        }

        if (null != this.frameToDisplay)
        {
            // Render selected frame
            StateSnapshot displayFrame = this.frameToDisplay.GetItemShape();
            TileView bgDepthMap = this.frameToDisplay.GetItemStyle();

            this.skeleton.BodyState = displayFrame;
            this.trackingPointsDisplay.FrameAnalysis = this.frameToDisplay.GetOwner();
            this.trackingPointsDisplayProjectionPoint.ProjectionPoint =
                this.frameToDisplay.GetOwner().GetSecondaryStatus();
            this.boxManSkeleton.BodyState = displayFrame;
            this.bodyPlot.BodyState = displayFrame;
            this.bodyPlot.BodyDepthMap = bgDepthMap;
            this.bodyDepthMap.SetSampleWindow(
                this.frameToDisplay.GetItems(), this.frameToDisplay.GetIndex());
            this.plumbline.FrameAnalysis = this.frameToDisplay.GetOwner();
            // The camera orbits the reference joint of the displayed body.
            this.cameraSystem.RotationOrigin = VectorExtensions.ToVector3(
                displayFrame.GetBlocks()[this.frameToDisplay.GetItem().GetProfile().GetRangeEnd()]);

            ParticleFrame rec = this.frameToDisplay.GetItem().GetContext().Background;
            // UpdateVertices runs only when a different background object arrives; later frames
            // that share it reuse the existing plot.
            if (!ReferenceEquals(rec, this.background))
            {
                this.backgroundPlot.UpdateVertices(rec);
                this.background = rec;
            }
            this.feetDirectionsVisualizer.FrameAnalysis = this.frameToDisplay.GetOwner();
            // The feet overlay takes the floor only here, so a floor loaded later reaches it on
            // the next refresh.
            this.feetDirectionsVisualizer.Plane = this.Floor;
        }
        else
        {
            // Blank all the dynamic visualization for a blank display when nothing is selected.
            this.skeleton.BodyState = null;
            this.trackingPointsDisplay.FrameAnalysis = null;
            this.trackingPointsDisplayProjectionPoint.ProjectionPoint = TrackedValue.Untracked;
            this.boxManSkeleton.BodyState = null;
            this.bodyPlot.BodyState = null;
            this.bodyPlot.BodyDepthMap = null;
            this.bodyDepthMap.SetSampleWindow(null, 0);
            this.backgroundPlot.UpdateVertices(null);
            this.background = null;
            this.plumbline.FrameAnalysis = null;
            this.cameraSystem.RotationOrigin = Vector3.Zero;
            this.feetDirectionsVisualizer.FrameAnalysis = null;
        }
        this.NeedsRender = true;
    }

    // Current frame to display
    private ChartItemInfo frameToDisplay;

    /// <summary>
    /// The floor and orientation axes used to calibrate Floor space.
    /// </summary>
    public PlaneEquation Floor
    {
        get { return this.floor; }
        private set
        {
            // Always runs doFloorUpdate, even when the same value is assigned.
            this.floor = value;
            this.doFloorUpdate();
        }
    }

    /// <summary>
    ///  Displays or hides the background with an image captured using the depth sensor and observing the empty environment.
    /// </summary>
    public bool BackgroundVisible
    {
        get { return this.backgroundPlot.Visible; }
        set
        {
            this.backgroundPlot.Visible = value;
            this.NeedsRender = true;
        }
    }

    /// <summary>
    /// Displays or hides the skeleton depiction of the subject of the exercise.
    /// </summary>
    public bool SkeletonVisible
    {
        get { return this.skeleton.Visible; }
        set
        {
            this.skeleton.Visible = value;
            this.NeedsRender = true;
        }
    }


    /// <summary>
    /// Displays or hides the box man depiction of the subject of the exercise.
    /// </summary>
    public bool BoxManVisible
    {
        get { return this.boxManSkeleton.Visible; }
        set
        {
            this.boxManSkeleton.Visible = value;
            this.NeedsRender = true;
        }
    }

    /// <summary>
    /// Display mode for the visualization tracking points.
    /// </summary>
    public TrackingPointsDisplayMode TrackingPointsDisplayMode
    {
        get { return this.trackingPointsDisplay.DisplayMode; }
        set
        {
            this.trackingPointsDisplay.DisplayMode = value;
            this.trackingPointsDisplayProjectionPoint.Visible = value != TrackingPointsDisplayMode.None;
            this.NeedsRender = true;
        }
    }

    /// <summary>
    /// Displays or hides the (potentially confusing and distracting) "technical" tracking points.
    /// </summary>
    public bool TechnicalTrackingPointsVisible
    {
        get { return this.trackingPointsDisplay.DrawTechnicalPoints; }
        set
        {
            this.trackingPointsDisplay.DrawTechnicalPoints = value;
            this.NeedsRender = true;
        }
    }

    /// <summary>
    /// Enables or disables the display of the body points; they are only shown while the body is visible.
    /// </summary>
    public bool BodyPointsVisible
    {
        // While the body is hidden, the renderer is always off, so the requested value is returned
        // instead.
        get { return !this.BodyVisible ? this.bodyPointsVisible_ : this.bodyPlot.Visible; }
        set
        {
            this.bodyPointsVisible_ = value;
            // Body points are only made visible while the body depth map is; otherwise the value
            // waits in bodyPointsVisible_.
            if (this.BodyVisible) this.bodyPlot.Visible = value;
            this.NeedsRender = true;
        }
    }

    /// <summary>
    /// Displays or hides the body depth map.
    /// </summary>
    public bool BodyVisible
    {
        get { return this.bodyDepthMap.Visible; }

        set
        {
            // Only a real change touches the renderers and requests a redraw.
            if (this.bodyDepthMap.Visible != value)
            {
                this.bodyDepthMap.Visible = value;
                // Hiding the body hides its points, and showing it again restores the requested
                // point visibility.
                this.bodyPlot.Visible = (value) ? this.bodyPointsVisible_ : false;
                this.NeedsRender = true;
            }
        }
    }

    /// <summary>
    /// Plumbline alignment visualization visibility setting.
    /// </summary>
    public bool PlumblineVisible
    {
        get { return this.plumbline.Visible; }

        set
        {
            if (this.plumbline.Visible != value)
            {
                this.plumbline.Visible = value;
                this.NeedsRender = true;
            }
        }
    }

    /// <summary>
    /// Floor plane visibility setting.
    /// </summary>
    public bool FloorVisible
    {
        get { return this.floorPlane.Visible; }
        set
        {
            this.floorPlane.Visible = value;
            this.NeedsRender = true;
        }
    }

    /// <summary>
    /// Base visibility for direction indicator arrows at both feet.
    /// </summary>
    public bool FeetDirectionsVisible
    {
        get
        {
            return this.feetDirectionsVisualizer.Visible;
        }
        set
        {
            this.feetDirectionsVisualizer.Visible = value;
            // Every change is written to the preferences, which the constructor reads when a scene
            // is created.
            Preferences.SaveValue(value, "FeetDirectionsVisible");
            this.NeedsRender = true;
        }
    }

    /// <summary>
    ///  Provides the option of displaying the background as a plane behind the body.
    /// </summary>
    public bool BackWallVisible
    {
        get { return this.backWallPlot.Visible; }
        set
        {
            this.backWallPlot.Visible = value;
            this.NeedsRender = true;
        }
    }

    /// <summary>
    /// The closest allowed clipped distance from the pelvis; the plane position will be clipped such that
    /// it is/at least BackwallDistanceFromBody from the pelvvis.
    /// </summary>
    public double BackWallDistanceFromBody
    {
        get { return this.backWallPlot.DistanceFromBody; }
        set
        {
            this.backWallPlot.DistanceFromBody = (float) value;
            this.NeedsRender = true;
        }
    }

    /// <summary>
    /// Whether to automatically align the camera with the floor plane's normal vector; when true,
    /// the camera's "up" vector is parallel to the floor plane's normal vector, allowing easy viewing
    /// of the body in its Floor-space alignment and its orientation in that coordinate system.
    /// </summary>
    public bool AlignToFloorPlane
    {
        get { return this.alignToFloorPlane; }
        set
        {
            this.alignToFloorPlane = value;
            this.doFloorUpdate();
        }
    }

    /// <summary>
    /// Sets the smoothing and colors according to the given settings
    /// </summary>
    /// <param name="a">Visualization style settings</param>
    public void ApplySettings(VisualizationStyleSettings a)
    {
        // Besides smoothing, the two color settings also decide floor and back wall visibility:
        // None hides the plane and any other value shows it, overriding FloorVisible and
        // BackWallVisible.
        switch (a.GetPrimarySmoothing())
        {
            case VisualizationSmoothing.None:
                this.bodyDepthMap.SmoothingMode = DepthSmoothingMode.None;
            break;

            case VisualizationSmoothing.Aggressive:
                this.bodyDepthMap.SmoothingMode = DepthSmoothingMode.Mean5x5;
            break;

            default:
                this.bodyDepthMap.SmoothingMode = DepthSmoothingMode.Gaussian5x5;
            break;
        }

        switch (a.GetSecondarySmoothing())
        {
            case VisualizationSmoothing.None:
                this.bodyDepthMap.TemporalAveragingVicinity = 0;
            break;

            case VisualizationSmoothing.Aggressive:
                this.bodyDepthMap.TemporalAveragingVicinity = 2;
            break;

            default:
                this.bodyDepthMap.TemporalAveragingVicinity = 1;
            break;
        }

        switch (a.GetSecondaryColor())
        {
            case VisualizationColor.None:
                this.floorPlane.Visible = false;
                this.plumbline.CrosshairColor = CrosshairRenderer.DefaultCrosshairColor;
            break;

            case VisualizationColor.Blue:
                this.floorPlane.PlaneColor = new GColor(0xFF9100);
                this.floorPlane.GridColor = new GColor(0xEE8800);
                this.floorPlane.Visible = true;
                // The crosshair takes the grid color scaled by 0.67, so it follows the floor
                // theme.
                this.plumbline.CrosshairColor =
                    GColor.Scale(this.floorPlane.GridColor, 0.67f);
            break;

            default:
                this.floorPlane.PlaneColor = new GColor((byte)0xe0);
                this.floorPlane.GridColor = new GColor((byte)0xd0);
                this.floorPlane.Visible = true;
                this.plumbline.CrosshairColor =
                    GColor.Scale(this.floorPlane.GridColor, 0.67f);
            break;
        }

        switch (a.GetPrimaryColor())
        {
            case VisualizationColor.None:
                this.backWallPlot.Visible = false;
            break;

            case VisualizationColor.Gray:
                this.backWallPlot.PlaneColor = new GColor((byte)0x50);
                this.backWallPlot.GridColor = new GColor((byte)0x60);
                this.backWallPlot.Visible = true;
            break;

            default:
                this.backWallPlot.PlaneColor = new GColor(0xFFC67200u);
                this.backWallPlot.GridColor = new GColor(0xFFDD7E00u);
                this.backWallPlot.Visible = true;
            break;
        }

        this.NeedsRender = true;
    }

    /// <summary>
    /// Whether the camera system is mirrored or not (left of screen is right of subject).
    /// </summary>
    public bool Mirror
    {
        get { return this.cameraSystem.Mirror; }
        set { this.cameraSystem.Mirror = value; }
    }

    /// <summary>
    /// Reset camera view position/orientation to default view.
    /// </summary>
    public void SetCameraLookAt()
    {
        this.cameraSystem.SetPose(Vector3.Zero, this.DefaultCameraDirection);
    }

    /// <summary>
    /// Sets camera view position/direction to the specified points.
    /// </summary>
    /// <param name="rotationOrigin">The 3D position around which the visualization camera revolves.</param>
    /// <param name="orientation">The vector representing the direction the camera points.</param>
    public void SetCameraLookAtPoints(Vector32 rotationOrigin, Vector32 orientation)
    {
        this.cameraSystem.SetPose(VectorExtensions.ToVector3(rotationOrigin), VectorExtensions.ToVector3(orientation));
    }

    /// <summary>
    /// Zooms the camera in.
    /// </summary>
    public void EnableCameraControls()
    {
        this.cameraSystem.ZoomIn();
    }

    /// <summary>
    /// Zooms the camera out.
    /// </summary>
    public void DisableCameraControls()
    {
        this.cameraSystem.ZoomOut();
    }

    protected override void UpdateChildren()
    {
        base.UpdateChildren();

        // Show the floor opaque and first when the camera is above it, faded and last otherwise.
        PlaneEquation plane = this.floorPlane.Plane;
        // Above means a positive signed distance from the floor plane.
        bool isCameraAbove = plane.GetSignedDistance(VectorExtensions.ToPoint3D(this.cameraSystem.Position)) > 0d;
        this.floorPlane.PlaneAlpha = isCameraAbove ? 1f : 0.3f;
        // At -100 the opaque floor is drawn before the depth clear at 50 and so never hides the
        // body. At 100 the faded floor is drawn after the body, with the body's depth still in the
        // buffer.
        this.floorPlane.DrawOrder = isCameraAbove ? -100 : 100;
    }

    protected override void DrawChildren()
    {
        // This is the only colour clear; ClearScreenComponent clears depth alone, later in the
        // draw order.
        this.GetGraphicsDevice().Clear((Color4)DefaultBackgroundColor);
        base.DrawChildren();
    }

    private void cameraSystemViewChanged(object sender, EventArgs e)
    {
        this.NeedsRender = true;
    }

    private void doFloorUpdate()
    {
        // Called from the Floor and AlignToFloorPlane setters. Every floor consumer is updated
        // here except the feet overlay, which takes the floor in RefreshScene.
        this.floorPlane.Plane = this.Floor;
        this.backWallPlot.FloorPlane = this.Floor;

        PlaneEquation floorPlane = this.Floor;
        Vector3 floorPlaneNormal = VectorExtensions.ToVector3(floorPlane.GetNormal());
        this.trackingPointsDisplayProjectionPoint.FloorNormal = floorPlaneNormal;
        this.plumbline.FloorNormal = floorPlaneNormal;

        // The up vector follows the floor normal only when alignment is on and the floor is valid;
        // otherwise it is world up.
        this.cameraSystem.UpDirection =  this.AlignToFloorPlane
            ? (floorPlane.IsValid ? floorPlaneNormal : Vector3.Up)
            : Vector3.Up;

        this.NeedsRender = true;
    }

    private PlaneEquation floor;
    private bool alignToFloorPlane = true;

    public void ResetScene()
    {
        // Clearing the frame first blanks every per-frame renderer before the floor is reset.
        this.FrameToDisplay = null;
        this.Floor = default(PlaneEquation);
        // Set before SetCameraLookAt, which reads it.
        this.DefaultCameraDirection = -Vector3.UnitZ;
        // 1.0471976 rad is 60 degrees, the field of view used until a record or session sets one
        // from its camera format.
        this.cameraSystem.VerticalFovRadians = 1.0471976f;
        this.SetCameraLookAt();
    }

    public void LoadRecord(Gallabex.CapturedData.Record r)
    {
        if (r == null)
            throw new ArgumentNullException("r");

        // The floor goes first, so its setter has updated the camera up direction before the pose
        // is set.
        this.Floor = Gallabex.PostureAssessment.FloorExtensions.GetRecordFloor(r);
        this.configureCameraFromCameraBodyConfiguration(r.GetFirstScanPart());
    }

    public void LoadSession(ExerciseRecord c)
    {
        if (c == null)
            throw new ArgumentNullException("c");

        // Unlike LoadRecord, this leaves the floor as it is.
        this.configureCameraFromCameraBodyConfiguration(c.GetSource());
        this.configureBackWallPosition(c.GetSets());
    }

    private void configureBackWallPosition(IEnumerable<TrackingSession> sessions)
    {
        // The query is lazy: Any() and Centroid each enumerate the sessions again.
        IEnumerable<Vector32> bodyPositions = sessions
            .Where((TrackingSession s) =>
                s.GetPrimaryStore().HasTrackedState() &&
                s.GetPrimaryStore().GetTrackStates()[s.GetProfile().GetRangeEnd()] != TrackingState.NotTracked)
            .Select((TrackingSession s) =>
                s.GetPrimaryStore().GetBlocks()[s.GetProfile().GetRangeEnd()]);
        // If no session has a tracked reference joint, the back wall keeps its previous body
        // position.
        if (bodyPositions.Any())
        {
            Vector32 p = StatsExtensions.Centroid(bodyPositions);
            this.backWallPlot.BodyPosition = VectorExtensions.ToVector3(p);
            this.NeedsRender = true;
        }
    }

    private void configureCameraFromCameraBodyConfiguration(
        ReportState cameraBodyConfiguration)
    {
        if (cameraBodyConfiguration == null)
            throw new ArgumentNullException("cameraBodyConfiguration");

        PixelRayCache format = cameraBodyConfiguration.GetFormat();
        // Taken as is, with only the float cast applied.
        this.cameraSystem.VerticalFovRadians = (float) format.Secondary.GetPitch();

        Size3 zWindow = format.Primary;
        // The direction comes from GetRay at the middle of the primary size; the halves use
        // integer division, so widths 640 and 641 both give column 320.
        Vector32 cameraPosition = format.GetRay(
            zWindow.GetWidth() / 2, zWindow.Height / 2, FixedValue.FromDouble(1.0));
        this.DefaultCameraDirection = VectorExtensions.ToVector3(cameraPosition);
        this.SetCameraLookAt();
        this.NeedsRender = true;
    }

    private Vector3 DefaultCameraDirection = -Vector3.UnitZ;

    // System components
    private readonly OrbitCamera cameraSystem;
    private readonly SkeletonRenderer skeleton;
    private readonly OverlayRenderer trackingPointsDisplay;
    private readonly PlaneShadowRenderer trackingPointsDisplayProjectionPoint;
    private readonly BoneBoxRenderer boxManSkeleton;
    private readonly BodyJointRenderer bodyPlot;
    private readonly DepthSmoothingRenderer bodyDepthMap;
    private readonly CrosshairRenderer plumbline;
    private readonly PointCloudRenderer backgroundPlot;
    private readonly CellGrid floorPlane;
    private readonly FootOverlayRenderer feetDirectionsVisualizer;
    private readonly FloorGridOverlay backWallPlot;

    // Current background displayed
    private ParticleFrame background;

    private bool bodyPointsVisible_;

    /// <summary>
    /// Draws the back wall's floor grid.
    /// </summary>
    private sealed class BackWallComponent : RenderComponent
    {
        private readonly FloorGridOverlay backWall;

        public BackWallComponent(FloorGridOverlay backWall, IServiceRegistry services) : base(services)
        {
            this.backWall = backWall;
            Visible = true;
        }

        public override void Draw()
        {
            this.backWall.DrawFloorGrid();
        }
    }

    /// <summary>
    /// Clears the depth buffer.
    /// </summary>
    private sealed class ClearScreenComponent : RenderComponent
    {
        public ClearScreenComponent(IServiceRegistry services) : base(services)
        {
        }

        public override void Draw()
        {
            // Depth is reset to 1 and stencil to 0; the colour argument has no effect because only
            // DepthBuffer is requested.
            GetGraphicsDevice().Clear(ClearOptions.DepthBuffer, Color4.Black, 1f, 0);
        }
    }
}
