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
