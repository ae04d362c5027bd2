using System;
using Gallabex.Visualization.Scene3D;
using SharpDX;

/// <summary>
/// Represents a view camera that orbits around a rotation origin when dragged with the mouse.
/// </summary>
internal sealed class OrbitCamera : RenderComponent, ICameraView
{
    IMouseService mouseService;
    ISharedSurface sharedSurface;

    Vector3 position;
    Vector3 viewDirection;
    bool isRotating;
    Vector2 rotationStart;
    Vector2 rotationEnd;
    Vector3 rotationOriginPos;
    Vector3 rotationPosStart;
    Vector3 rotationViewStart;
    bool isMirrored;
    Matrix mirrorMatrix = Matrix.Scaling(1);

    public Matrix View { get; private set; }
    public Matrix Projection { get; private set; }
    float verticalFov;
    public float VerticalFovRadians
    {
        get
        {
            return this.verticalFov;
        }
        set
        {
            if (value != this.verticalFov)
            {
                this.verticalFov = value;
                // The constructor sets the field of view before Initialize has fetched the
                // surface, so the projection is built later, in Initialize, instead of here.
                if (sharedSurface != null) SetupProjectionMatrix();
            }
        }
    }
    public Vector3 RotationOrigin { get; set; }

    public Vector3 Position { get { return position; } }
    public Vector3 ViewDirection { get { return GetViewDirection(); } }
    private void SetViewDirection(Vector3 value)
    {
        // The view direction is always stored normalized, so callers of SetPose may pass a vector
        // of any length.
        this.viewDirection = Vector3.Normalize(value);
    }
    private Vector3 GetViewDirection()
    {
        return this.viewDirection;
    }
    Vector3 upDirection;
    public Vector3 UpDirection
    {
        get
        {
            return this.upDirection;
        }
        set
        {
            if (value != upDirection)
            {
                this.upDirection = value;
                SetupViewMatrix();
            }
        }
    }
    public bool Mirror
    {
        get
        {
            return this.isMirrored;
        }
        set
        {
            if (isMirrored != value)
            {
                this.isMirrored = value;
                this.mirrorMatrix = Matrix.Scaling(this.isMirrored ? -1 : 1, 1, 1);
                SetupViewMatrix();
            }
        }
    }

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="services">Service provider.</param>
    public OrbitCamera(IServiceRegistry services) : base(services)
    {
        // The camera has no per-frame work; it reacts only to mouse and surface events.
        Enabled = false;
        Visible = false;
        VerticalFovRadians = (float)Math.PI / 3;
        UpDirection = Vector3.Up;
        // This replaces the zero view direction the UpDirection setter saw just above with a valid
        // pose, then rebuilds the view.
        this.ResetCamera();
    }

    /// <summary>
    /// Resets the camera position and orientation.
    /// </summary>
    public void ResetCamera()
    {
        this.position = Vector3.Zero;
        this.SetViewDirection(-Vector3.UnitZ);
        this.SetupViewMatrix();
    }

    /// <summary>
    /// Sets the camera's position and orientation.
    /// </summary>
    /// <param name="position">Position.</param>
    /// <param name="viewDirection">Direction the camera is pointing.</param>
    public void SetPose(Vector3 position, Vector3 viewDirection)
    {
        this.position = position;
        this.SetViewDirection(viewDirection);
        this.SetupViewMatrix();
    }

    /// <summary>
    /// Zooms into the scene by a fixed step.
    /// </summary>
    public void ZoomIn()
    {
        // A positive delta moves along the view direction, toward the rotation origin. Zoom clamps
        // the step.
        this.Zoom(0.2f);
    }

    /// <summary>
    /// Zooms out of the scene by a fixed step.
    /// </summary>
    public void ZoomOut()
    {
        this.Zoom(-0.2f);
    }

    private event EventHandler Changed;

    public void AddViewChanged(EventHandler handler)
    {
        this.Changed += handler;
    }

    public void RemoveViewChanged(EventHandler handler)
    {
        this.Changed -= handler;
    }

    #region IGameComponent members
    /// <summary>
    /// Subscribes to the mouse service and to size changes of the drawing surface.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        IMouseService mouseService = this.GetServices().GetService(typeof(IMouseService)) as IMouseService;
        this.mouseService = mouseService;
        if (this.mouseService != null)
        {
            this.mouseService.PositionChanged += this.HandlePositionChanged;
            this.mouseService.ButtonsStateChanged += this.HandleButtonsChanged;
            this.mouseService.WheelScrolled += this.HandleWheelScrolled;
        }

        this.sharedSurface = this.GetServices().GetService<ISharedSurface>();
        this.sharedSurface.AddSizeChangedHandler(this.HandleViewportChanged);
        SetupProjectionMatrix();
    }

    /// <summary>
    /// Disposes the camera object and removes all event listeners that were attached.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.mouseService != null)
            {
                this.mouseService.PositionChanged -= this.HandlePositionChanged;
                this.mouseService.ButtonsStateChanged -= this.HandleButtonsChanged;
                this.mouseService.WheelScrolled -= this.HandleWheelScrolled;
                this.mouseService = null;
            }
            if (this.sharedSurface != null)
            {
                this.sharedSurface.RemoveSizeChangedHandler(this.HandleViewportChanged);
            }
        }
        base.Dispose(disposing);
    }
    #endregion
    #region Setup methods
    /// <summary>
    /// Sets up the view matrix.
    /// </summary>
    private void SetupViewMatrix()
    {
        // The mirror is applied after the look-at, so it flips X in view space and the picture
        // appears swapped left to right.
        this.View = Matrix.LookAtRH(this.position, this.position + this.GetViewDirection(), this.UpDirection) * mirrorMatrix;

        // Every view rebuild raises Changed, including rebuilds from the UpDirection and Mirror
        // setters.
        this.Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Sets up the projection matrix.
    /// </summary>
    private void SetupProjectionMatrix()
    {
        Size2 size = this.sharedSurface.GetSize();
        // A zero-sized surface falls back to an aspect of 1 instead of dividing by zero. For
        // example, 1920 x 1080 gives 1.78.
        float aspect = size.Width > 0 && size.Height > 0
            ? size.Width / (float)size.Height : 1;

        // Geometry nearer than 0.01 or farther than 100 units is clipped.
        this.Projection = Matrix.PerspectiveFovRH(this.VerticalFovRadians, aspect, 0.01f, 100);

        var changeHandler = this.Changed;
        changeHandler?.Invoke(this, EventArgs.Empty);
    }
    #endregion
    #region Event handlers
    /// <summary>
    /// Event handler for when the mouse position changed and the camera needs to rotated according to the new position.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Event arguments.</param>
    private void HandlePositionChanged(object sender, EventArgs e)
    {
        // The rotation is only recomputed while a drag is active and the mouse has actually moved.
        if (this.isRotating && this.mouseService.Position != this.rotationEnd)
        {
            this.rotationEnd = this.mouseService.Position;

            // The rotation always spans the whole drag and is applied to the pose saved at drag
            // start, so small errors do not add up over many moves.
            Quaternion q = this.ComputeRotationQuaternion();
            this.AlignUp(this.rotationOriginPos - this.rotationPosStart, MathUtil.Pi / 1000);
            this.ApplyRotationToCamera(q, out Vector3 pos, out Vector3 viewDir);

            // A new pose is only taken if the camera moved more than 0.01 units or turned more
            // than Pi/1000 rad (about 0.18 degrees). This avoids raising Changed for jitter.
            if ((pos - this.position).Length() > 0.01f || VectorExtensions.AngleBetween(this.GetViewDirection(), viewDir) > MathUtil.Pi / 1000)
            {
                this.position = pos;
                this.SetViewDirection(viewDir);
                this.SetupViewMatrix();
            }
        }
    }

    /// <summary>
    /// Event handler for when a button was pressed or released; pressing a button starts a rotation, releasing all buttons ends it.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Additional information about the event.</param>
    private void HandleButtonsChanged(object sender, EventArgs e)
    {
        // A drag cannot start while RotationOrigin is exactly zero. The origin and the start pose
        // are copied here, so changing RotationOrigin mid-drag has no effect until the next drag.
        if (!this.isRotating && this.RotationOrigin != Vector3.Zero && this.mouseService.IsAnyButtonDown())
        {
            this.isRotating = true;
            this.rotationStart = this.rotationEnd = this.mouseService.Position;
            this.rotationOriginPos = this.RotationOrigin;
            this.rotationPosStart = this.position;
            this.rotationViewStart = this.GetViewDirection();
        }
        else if (this.isRotating && !this.mouseService.IsAnyButtonDown())
        {
            this.isRotating = false;
        }
    }

    /// <summary>
    /// Event handler for when the mouse wheel is scrolled, then the camera should be zoomed in or out.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Additional information about the event.</param>
    private void HandleWheelScrolled(object sender, IndexEventArgs e)
    {
        // A zero wheel delta is ignored. For example, a delta of 120 asks for a step of 0.24
        // units, which Zoom then clamps.
        if (e.GetIndex() != 0)
        {
            this.Zoom(0.002f * e.GetIndex());
        }
    }

    /// <summary>
    /// Event handler for when the size or geometry of the viewing region has changed we need to update our aspect
    /// ratio and recompute the projection matrix.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Additional information about the event.</param>
    private void HandleViewportChanged(object sender, EventArgs e)
    {
        this.SetupProjectionMatrix();
    }
    #endregion
    #region Camera movement
    /// <summary>
    /// Computes the new camera rotation according to the last two positions.
    /// </summary>
    /// <returns>The rotation as a quaternion</returns>
    private Quaternion ComputeRotationQuaternion()
    {
        ViewportF vp = this.GetGraphicsDevice().Viewport;

        // This uses the drag-start pose, the current up direction and mirror, so the unprojected
        // drag matches what is on screen.
        Matrix viewMatrix = Matrix.LookAtRH(this.rotationPosStart, this.rotationPosStart + this.rotationViewStart, this.UpDirection) * mirrorMatrix;

        // Mouse positions are scaled by the viewport size here, so they are taken as fractions of
        // the viewport. Z = 0 unprojects onto the near plane.
        Vector3 start = new Vector3(this.rotationStart.X * vp.Width, this.rotationStart.Y * vp.Height, 0);
        Vector3 end = new Vector3(this.rotationEnd.X * vp.Width, this.rotationEnd.Y * vp.Height, 0);
        Vector3 origin = vp.Unproject(start, this.Projection, viewMatrix, Matrix.Identity);
        Vector3 direction = vp.Unproject(end, this.Projection, viewMatrix, Matrix.Identity) - origin;
        // Z = 1 takes the screen centre on the far plane.
        Vector3 ocenter = new Vector3(vp.Width / 2, vp.Height / 2, 1);
        Vector3 center = vp.Unproject(ocenter, this.Projection, viewMatrix, Matrix.Identity);
        Vector3 axis = Vector3.Cross(direction, center);
        // The angle grows with drag length, with a fixed gain of 300. Angles below Pi/1000 give
        // the identity rotation, so a tiny, unstable axis is never used.
        float angle = 300 * axis.Length() / center.Length();
        axis.Normalize();
        Quaternion qrot = angle < MathUtil.Pi / 1000 ? Quaternion.Identity : Quaternion.RotationAxis(axis, angle);
        qrot.Normalize();
        return qrot;
    }

    /// <summary>
    /// Gets the new camera position and view direction based on the given rotation.
    /// </summary>
    /// <param name="rotation">Rotation in quaternion format</param>
    /// <param name="position">New camera position</param>
    /// <param name="direction">New view direction</param>
    private void ApplyRotationToCamera(Quaternion rotation, out Vector3 position, out Vector3 direction)
    {
        // The inverse is applied to the camera, so the scene appears to turn with the drag.
        Quaternion inverted = Quaternion.Invert(rotation);
        inverted.Normalize();
        direction = Vector3.Transform(this.rotationViewStart, inverted);
        // Translate the origin to zero, rotate, then translate back. Together these orbit the
        // start position about rotationOriginPos.
        Matrix transform = Matrix.Translation(-this.rotationOriginPos) * Matrix.RotationQuaternion(inverted) * Matrix.Translation(this.rotationOriginPos);
        position = Vector3.TransformCoordinate(this.rotationPosStart, transform);
    }

    /// <summary>
    /// Aligns the view direction such that the up vector is still up.
    /// </summary>
    /// <param name="axis">The axis about which to do the alignment</param>
    /// <param name="threshold">The maximum angle in radians by which one alignment step turns</param>
    private void AlignUp(Vector3 axis, float threshold)
    {
        float angle = VectorExtensions.AngleBetween(this.rotationViewStart, axis);
        if (Math.Abs(angle) > MathUtil.Pi / 100)
        {
            // This is the fraction of the remaining angle to turn. For example, an angle of 0.5
            // rad with a threshold of Pi/1000 gives f of about 0.0063.
            float f = Math.Min(threshold, Math.Abs(angle)) / Math.Abs(angle);
            Quaternion q = VectorExtensions.RotationBetween(this.rotationViewStart, axis, Vector3.UnitY);
            Quaternion r = Quaternion.Slerp(Quaternion.Identity, q, f);
            Matrix transform = Matrix.RotationQuaternion(r);
            this.rotationViewStart = Vector3.TransformCoordinate(this.rotationViewStart, transform);
        }
    }

    /// <summary>
    /// Zooms the camera by the given amount with respect to the current view direction.
    /// </summary>
    /// <param name="delta">The amount to zoom</param>
    private void Zoom(float delta)
    {

        // This is the signed distance to the rotation origin, measured along the view direction.
        // It is negative when the origin is behind the camera.
        float distance = Vector3.Dot(this.RotationOrigin - this.position, this.GetViewDirection());
        
        // Ensure we are not moved too close or too far away.
        delta = Math.Max(distance - 4, Math.Min(distance - 1, delta));

        // The clamp above keeps the distance remaining after the move between 1 and 4. For
        // example, from a distance of 3, ZoomIn leaves 2.8. From 1.1 the step is cut to 0.1 and
        // leaves 1. From -2 the camera moves back by 3 to 6 units, leaving the origin 1 to 4 units
        // in front.
        this.position += delta * this.GetViewDirection();
        this.SetupViewMatrix();
    }

    #endregion
}
