using System;
using System.Collections.Generic;

/// <summary>
/// The fields hold radians, while the Get and Set methods work in degrees.
/// </summary>
internal struct EulerAngles
{
    public double Roll;
    public double Pitch;
    public double Yaw;
    public double GetRoll()
    {
        return AngleConverter.ToDegrees(this.Roll);
    }
    public void SetRoll(double value)
    {
        this.Roll = AngleConverter.ToRadians(value);
    }
    public double GetPitch()
    {
        return AngleConverter.ToDegrees(this.Pitch);
    }
    public void SetPitch(double value)
    {
        this.Pitch = AngleConverter.ToRadians(value);
    }
    public double GetYaw()
    {
        return AngleConverter.ToDegrees(this.Yaw);
    }
    public void SetYaw(double value)
    {
        this.Yaw = AngleConverter.ToRadians(value);
    }
    /// <summary>
    /// Roll, pitch and yaw come back in radians. Pitch comes from Asin, so it stays within ±π/2,
    /// while the Atan2 results lie in (-π, π].
    /// </summary>
    public static EulerAngles FromQuaternion(Vector42 quaternion)
    {
        // Normalizing first is required because the formulas below hold only for a unit
        // quaternion.
        quaternion.Normalize();
        return new EulerAngles
        {
            Yaw = System.Math.Atan2(2d * (quaternion.W * quaternion.X + quaternion.Y * quaternion.Z), quaternion.W * quaternion.W - quaternion.X * quaternion.X - quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z),
            Pitch = -System.Math.Asin(2d * (quaternion.X * quaternion.Z - quaternion.W * quaternion.Y)),
            Roll = System.Math.Atan2(2d * (quaternion.W * quaternion.Z + quaternion.X * quaternion.Y), quaternion.W * quaternion.W + quaternion.X * quaternion.X - quaternion.Y * quaternion.Y - quaternion.Z * quaternion.Z)
        };
    }
}

public sealed class ChartItemInfo
{
    private readonly int index;
    private readonly System.Collections.Generic.IReadOnlyList<TrackingSession> items;
    private readonly TrackingSession item;
    private readonly PostureSnapshot owner;
    private readonly ReportState context;
    public ChartItemInfo(ExerciseRecord record, int index, PostureSnapshot owner)
    {
        this.index = index;
        this.owner = owner;
        this.context = record.GetSource();
        this.items = record.GetSets();
        // index must lie within the record's sets. The item is picked once here.
        this.item = record.GetSets()[index];
    }
    public int GetIndex()
    {
        return index;
    }
    public System.Collections.Generic.IReadOnlyList<TrackingSession> GetItems()
    {
        return items;
    }
    public TrackingSession GetItem()
    {
        return item;
    }
    public StateSnapshot GetItemShape()
    {
        return GetItem().GetPrimaryStore();
    }
    public TileView GetItemStyle()
    {
        return GetItem().GetMetricsTracker();
    }
    public PostureSnapshot GetOwner()
    {
        return owner;
    }
    public ReportState GetContext()
    {
        return context;
    }
}

internal sealed class DispatchingMessageLog : ObservableObject, System.IDisposable
{
    private readonly MemoryTraceListener listener;
    private readonly System.Windows.Threading.Dispatcher dispatcher;
    private string messages;
    private System.EventHandler messagesChanged;
    public DispatchingMessageLog(System.Windows.Threading.Dispatcher dispatcher)
    {
        this.dispatcher = dispatcher;
        this.listener = MemoryTraceListener.GetInstance();
        // The handler is subscribed before the existing entries are read, so no logged message
        // falls between the snapshot and the first append.
        this.listener.AddMessageLogged(new System.EventHandler<MemoryTraceListener.TraceMessageEventArgs>(this.OnMessageLogged));
        this.messages = string.Join(System.Environment.NewLine, this.listener.GetEntries());
        if (this.messages.Length > 0)
        {
            // The trailing newline keeps every entry newline-terminated, the same as
            // AppendMessage. With no entries, the text stays empty.
            this.messages += System.Environment.NewLine;
        }
    }
    public void Dispose()
    {
        // A new delegate with the same target and method compares equal, so this removes the
        // handler added in the constructor.
        this.listener.RemoveMessageLogged(new System.EventHandler<MemoryTraceListener.TraceMessageEventArgs>(this.OnMessageLogged));
    }
    public string Messages {
        get {
            return this.messages;
        }
        private set {
            this.SetProperty<string>(value, ref this.messages, StringTable.Resolve(1922778842));
        }
    }
    public void SubscribeMessages(System.EventHandler handler)
    {
        // Lock-free add. If another thread replaced the field between the read and the swap,
        // CompareExchange returns its value and the loop retries on top of it.
        System.EventHandler current = this.messagesChanged;
        System.EventHandler previous;
        do
        {
            previous = current;
            System.EventHandler combined = (System.EventHandler)System.Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.messagesChanged, combined, previous);
        }
        while (current != previous);
    }
    public void UnsubscribeMessages(System.EventHandler handler)
    {
        System.EventHandler current = this.messagesChanged;
        System.EventHandler previous;
        do
        {
            previous = current;
            // Remove drops the last matching entry. If the handler is absent, the list is left
            // unchanged.
            System.EventHandler remaining = (System.EventHandler)System.Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.messagesChanged, remaining, previous);
        }
        while (current != previous);
    }
    private void OnMessageLogged(object sender, MemoryTraceListener.TraceMessageEventArgs e)
    {
        // The append is posted at Background priority, so the text and messagesChanged always
        // change on the dispatcher thread, never on the logging thread.
        DispatcherExtensions.BeginInvokeOnDispatcher(this.dispatcher, delegate
        {
            this.AppendMessage(e.GetMessage());
        }, System.Windows.Threading.DispatcherPriority.Background);
    }
    private void AppendMessage(string message)
    {
        this.Messages += message + System.Environment.NewLine;
        // The handler is copied to a local so that a concurrent unsubscribe cannot leave it null
        // between the check and the call.
        System.EventHandler handler = this.messagesChanged;
        if (handler == null)
        {
            return;
        }
        handler(this, System.EventArgs.Empty);
    }
}

internal sealed class CellGrid : GridRenderer
{
    private DepthCamera plane;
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
    public DepthCamera Plane
    {
        get
        {
            return this.plane;
        }
        set
        {
            // Every assigned value goes through Sanitize before it is stored.
            this.plane = DepthCamera.Sanitize(value);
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
    public override void Draw2()
    {
        // Nothing is drawn until a valid plane is set.
        if (!this.Plane.IsValid)
        {
            return;
        }
        base.Draw2();
    }
}

public sealed class D3DImagePresenter : SharpDX.Toolkit.Graphics.GraphicsPresenter
{
    private SharpDX.Toolkit.Graphics.RenderTarget2D backBuffer;
    private SharpDX.Toolkit.Graphics.RenderTarget2D sharedTarget;
    private readonly SharpDX.Direct3D11.Query eventQuery;
    private readonly SharedTextureHost textureHost;
    public D3DImagePresenter(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Toolkit.Graphics.PresentationParameters parameters, System.Windows.Interop.D3DImage image) : base(device, parameters)
    {
        this.textureHost = base.ToDispose<SharedTextureHost>(new SharedTextureHost(image, device.Adapter, (base.Description.DeviceWindowHandle is System.IntPtr) ? ((System.IntPtr)base.Description.DeviceWindowHandle) : System.IntPtr.Zero));
        SharpDX.Direct3D11.QueryDescription desc = default(SharpDX.Direct3D11.QueryDescription);
        desc.Type = SharpDX.Direct3D11.QueryType.Event;
        desc.Flags = SharpDX.Direct3D11.QueryFlags.None;
        this.eventQuery = base.ToDispose<SharpDX.Direct3D11.Query>(new SharpDX.Direct3D11.Query(((SharpDX.Direct3D11.Device)device), desc));
        this.CreateBuffers();
    }
    public System.Windows.Interop.D3DImage Image
    {
        get
        {
            return this.textureHost.Image;
        }
    }
    public override SharpDX.Toolkit.Graphics.RenderTarget2D BackBuffer
    {
        get
        {
            return this.backBuffer;
        }
    }
    public override object NativePresenter
    {
        get
        {
            return null;
        }
    }
    public override bool IsFullScreen
    {
        get
        {
            return base.Description.IsFullScreen;
        }
        set
        {
            base.Description.IsFullScreen = value;
        }
    }
    public override void Present()
    {
        SharpDX.Direct3D11.DeviceContext context = (SharpDX.Direct3D11.DeviceContext)base.GraphicsDevice;
        // sharedTarget is set only with multisampling. A multisampled back buffer is never handed
        // to the texture host, so it is first resolved into the single-sample shared texture.
        // Without multisampling the back buffer itself is the shared texture.
        if (this.sharedTarget != null)
        {
            context.ResolveSubresource(this.backBuffer, 0, this.sharedTarget, 0, this.backBuffer.Format);
        }
        // The event is queued after the resolve, so its completion also covers the copy.
        context.End(this.eventQuery);
        int done;
        // Block until the GPU signals the event query, so the D3DImage is never refreshed with a
        // frame still being rendered. GetData returns false, or leaves done at 0, while the query
        // is pending, and Yield gives up the time slice between polls.
        while (!context.GetData<int>(this.eventQuery, out done) || done == 0)
        {
            System.Threading.Thread.Yield();
        }
        this.textureHost.UpdateImage();
    }
    public override bool Resize(int width, int height, SharpDX.DXGI.Format format, SharpDX.DXGI.Rational? refreshRate)
    {
        if (!base.Resize(width, height, format, refreshRate))
        {
            return false;
        }
        // Both targets are released and set to null before being rebuilt at the new size.
        // sharedTarget is already null without multisampling, which makes its release a no-op.
        base.RemoveAndDispose<SharpDX.Toolkit.Graphics.RenderTarget2D>(ref this.sharedTarget);
        base.RemoveAndDispose<SharpDX.Toolkit.Graphics.RenderTarget2D>(ref this.backBuffer);
        this.CreateBuffers();
        return true;
    }
    private void CreateBuffers()
    {
        // The back buffer must exist first, because without multisampling CreateSharedTarget
        // returns it as the shared texture.
        this.CreateBackBuffer();
        SharpDX.Toolkit.Graphics.RenderTarget2D renderTarget2D = this.CreateSharedTarget();
        this.textureHost.SetSourceTexture(renderTarget2D);
    }
    private void CreateBackBuffer()
    {
        SharpDX.Direct3D11.Texture2DDescription description;
        if (base.Description.MultiSampleCount != SharpDX.Toolkit.Graphics.MSAALevel.None)
        {
            description = SharpDX.Toolkit.Graphics.RenderTarget2D.CreateDescription(base.GraphicsDevice, base.Description.BackBufferWidth, base.Description.BackBufferHeight, base.Description.MultiSampleCount, base.Description.BackBufferFormat, 1);
        }
        else
        {
            description = SharpDX.Toolkit.Graphics.RenderTarget2D.CreateDescription(base.GraphicsDevice, base.Description.BackBufferWidth, base.Description.BackBufferHeight, base.Description.BackBufferFormat, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource | SharpDX.Toolkit.Graphics.TextureFlags.RenderTarget, 1);
            // Only the single-sample buffer gets the Shared option, because only then is it given
            // to the texture host directly.
            description.OptionFlags |= SharpDX.Direct3D11.ResourceOptionFlags.Shared;
        }
        this.backBuffer = base.ToDispose<SharpDX.Toolkit.Graphics.RenderTarget2D>(SharpDX.Toolkit.Graphics.RenderTarget2D.New(base.GraphicsDevice, description));
    }
    private SharpDX.Toolkit.Graphics.RenderTarget2D CreateSharedTarget()
    {
        if (base.Description.MultiSampleCount == SharpDX.Toolkit.Graphics.MSAALevel.None)
        {
            return this.backBuffer;
        }
        SharpDX.Direct3D11.Texture2DDescription description = SharpDX.Toolkit.Graphics.RenderTarget2D.CreateDescription(base.GraphicsDevice, base.Description.BackBufferWidth, base.Description.BackBufferHeight, base.Description.BackBufferFormat, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource | SharpDX.Toolkit.Graphics.TextureFlags.RenderTarget, 1);
        description.OptionFlags |= SharpDX.Direct3D11.ResourceOptionFlags.Shared;
        this.sharedTarget = base.ToDispose<SharpDX.Toolkit.Graphics.RenderTarget2D>(SharpDX.Toolkit.Graphics.RenderTarget2D.New(base.GraphicsDevice, description));
        return this.sharedTarget;
    }
}

internal sealed class PlaneShadowRenderer : RenderComponent
{
    private ICameraView camera;
    private SharpDX.Toolkit.Graphics.BasicEffect effect;
    private SharpDX.Toolkit.Graphics.Texture2D texture;
    private SharpDX.Toolkit.Graphics.GeometricPrimitive primitive;
    private SharpDX.Matrix placement;
    private SharpDX.Vector3 floorNormal;
    private TrackedValue projectionPoint;
    /// <summary>
    /// The quarter turn about X lays the plane primitive flat. The 0.001 lift along Y keeps the
    /// marker from fighting the floor for depth.
    /// </summary>
    private static readonly SharpDX.Matrix floorAlignment = SharpDX.Matrix.RotationX(-1.5707964f) * SharpDX.Matrix.Translation(0.001f * SharpDX.Vector3.UnitY);
    public PlaneShadowRenderer(SharpDX.IServiceRegistry services) : base(services)
    {
        this.Enabled = true;
        this.Visible = true;
    }
    public SharpDX.Vector3 FloorNormal
    {
        get
        {
            return this.floorNormal;
        }
        set
        {
            this.floorNormal = value;
        }
    }
    public TrackedValue ProjectionPoint
    {
        get
        {
            return this.projectionPoint;
        }
        set
        {
            this.projectionPoint = value;
        }
    }
    public override void Initialize()
    {
        base.Initialize();
        this.camera = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(this.GetServices());
        this.texture = TextureExtensions.LoadTexture(this.GetContentManager(), StringTable.Resolve(1922780578), true);
        SharpDX.Toolkit.Graphics.BasicEffect basicEffect = base.ToDispose<SharpDX.Toolkit.Graphics.BasicEffect>(new SharpDX.Toolkit.Graphics.BasicEffect(this.GetGraphicsDevice()));
        this.effect = basicEffect;
        this.effect.LightingEnabled = false;
        this.effect.Texture = this.texture;
        this.effect.TextureEnabled = true;
        this.effect.DiffuseColor = SharpDX.Color.White.ToVector4();
        this.effect.Sampler = this.GetGraphicsDevice().SamplerStates.LinearClamp;
        this.primitive = base.ToDispose<SharpDX.Toolkit.Graphics.GeometricPrimitive>(SharpDX.Toolkit.Graphics.GeometricPrimitive.Plane.New(this.GetGraphicsDevice(), 0.05f, 0.05f, 1, false));
    }
    public override void Update()
    {
        EffectHelpers.ApplyCamera(this.effect, this.camera);
        // Orient the marker's up axis to the floor normal, then move it to the projection point.
        this.placement = SharpDX.Matrix.RotationQuaternion(VectorExtensions.RotationBetween(SharpDX.Vector3.UnitY, this.FloorNormal, SharpDX.Vector3.UnitZ))
                   * SharpDX.Matrix.Translation(this.ProjectionPoint.Value.ToVector3());
    }
    public override void Draw2()
    {
        // The placement is still computed while untracked, but nothing is drawn.
        if (!this.ProjectionPoint.IsTracked())
        {
            return;
        }
        this.GetGraphicsDevice().SetDepthStencilState(this.GetGraphicsDevice().DepthStencilStates.Default, 0);
        // The blend suits straight-alpha texture data. CullNone keeps the marker visible from both
        // sides, and the default depth state lets scene geometry hide it.
        this.GetGraphicsDevice().SetBlendState(this.GetGraphicsDevice().BlendStates.NonPremultiplied);
        this.GetGraphicsDevice().SetRasterizerState(this.GetGraphicsDevice().RasterizerStates.CullNone);
        this.effect.World = PlaneShadowRenderer.floorAlignment * this.placement;
        this.primitive.Draw(this.effect);
    }
}
