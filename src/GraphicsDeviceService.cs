/*
 * Creates and maintains a Direct3D 11 device that renders into a shared surface's D3DImage,
 * resizing or rebuilding it when the surface size changes and rebuilding it when the device status
 * is not normal. The constructor subscribes to the parent's size-change notifications, and the
 * handler calls IntializeOrResetGraphicsDevice, which first tries a presenter resize and falls
 * back to disposing and recreating the device. Callers bracket each frame with TryBeginFrame and
 * PresentFrame, and _isBeginDrawOk carries whether the begin succeeded so that Present is skipped
 * otherwise. Changes to the device are announced through the five events.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class GraphicsDeviceService : Component, IGraphicsDeviceService
{
    /// <summary>
    /// True only while IntializeOrResetGraphicsDevice is running, so the size-change handler does
    /// not start a second reset inside one already in progress.
    /// </summary>
    private bool _isDeviceReady;
    /// <summary>
    /// Set by TryBeginFrame; PresentFrame presents only when the most recent begin returned true.
    /// </summary>
    private bool _isBeginDrawOk;
    private ISharedSurface _parent;
    private GraphicsDevice _graphicsDevice;

    public GraphicsDeviceService(ISharedSurface parent)
    {
        _parent = parent;
        // The same handler is removed in Dispose when managed resources are released.
        parent.AddSizeChangedHandler(RenderingService_ControlReloaded);
    }

    private static readonly Logger _logger = new Logger(StringTable.Resolve(1922780287));
    public static readonly int DefaultWidth = 800;
    public static readonly int DefaultHeight = 480;

    protected override void Dispose(bool disposeManagedResources)
    {
        if (disposeManagedResources)
        {
            _parent.RemoveSizeChangedHandler(RenderingService_ControlReloaded);
        }

        base.Dispose(disposeManagedResources);
    }

    public GraphicsDevice GraphicsDevice { get { return _graphicsDevice; } }

    #region Context

    public event EventHandler<EventArgs> DeviceCreated;
    public event EventHandler<EventArgs> DeviceDisposing;
    public event EventHandler<EventArgs> DeviceLost;
    public event EventHandler<EventArgs> DeviceChangeBegin;
    public event EventHandler<EventArgs> DeviceChangeEnd;

    protected void OnDeviceCreated(object sender, EventArgs e)
    {
        if (DeviceCreated != null)
            DeviceCreated(sender, e);
    }

    protected void OnDeviceDisposing(object sender, EventArgs e)
    {
        if (DeviceDisposing != null)
            DeviceDisposing(sender, e);
    }

    protected void OnDeviceLost(object sender, EventArgs e)
    {
        if (DeviceLost != null)
            DeviceLost(sender, e);
    }

    protected void OnDeviceChangeBegin(object sender, EventArgs e)
    {
        if (DeviceChangeBegin != null)
            DeviceChangeBegin(sender, e);
    }

    protected void OnDeviceChangeEnd(object sender, EventArgs e)
    {
        if (DeviceChangeEnd != null)
            DeviceChangeEnd(sender, e);
    }

    #endregion Context
    #region Device methods

    public void ResetDevice()
    {
        IntializeOrResetGraphicsDevice(forceGraphicsDeviceReset: true);
    }

    public bool TryBeginFrame()
    {
        // Cleared first so that an early return or a failed reset leaves PresentFrame as a no-op
        // for this frame.
        _isBeginDrawOk = false;

        if (GraphicsDevice == null)
        {
            // There is no device until the surface has reported a positive size or ResetDevice has
            // been called.
            return false;
        }
        
        if (GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.Normal)
        {
            #region Default BeginDraw
            // Binds the back buffer and depth-stencil buffer, with a viewport covering the whole
            // back buffer, for example 0,0 to 800x480 at the default size.
            GraphicsDevice.ClearState();
            if (GraphicsDevice.BackBuffer != null)
            {
                GraphicsDevice.SetRenderTargets(GraphicsDevice.DepthStencilBuffer, GraphicsDevice.BackBuffer);
                GraphicsDevice.SetViewport(0, 0, GraphicsDevice.BackBuffer.Width, GraphicsDevice.BackBuffer.Height);
            }
            #endregion Default BeginDraw

        }
        else
        {
            System.Threading.Thread
                .Sleep(20); // Give some time when the CPU is spinning trying to reset the GraphicsDevice, otherwise the reset will happen too fast (100% CPU)

            try
            {
                // Any status other than Normal is treated as a lost device: listeners are told,
                // then the device is forcibly rebuilt, and on failure a warning is logged and
                // false is returned so that the next call tries again.
                OnDeviceLost(this, EventArgs.Empty);
                IntializeOrResetGraphicsDevice(forceGraphicsDeviceReset: true);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "An error occurred while resetting the GraphicsDevice.");
                return false;
            }
        }

        // Reached after a normal begin or a successful rebuild; after a rebuild, no render targets
        // are bound in this call.
        _isBeginDrawOk = true;
        return true;
    }

    public void PresentFrame()
    {
        if (_isBeginDrawOk && GraphicsDevice != null)
        {
            try
            {
                GraphicsDevice.Present();
            }
            catch (SharpDXException e)
            {
                // Removed and reset devices are swallowed so that the frame is simply dropped; any
                // other Present failure is rethrown.
                if (e.ResultCode != SharpDX.DXGI.ResultCode.DeviceRemoved &&
                    e.ResultCode != SharpDX.DXGI.ResultCode.DeviceReset)
                {
                    throw;
                }
            }
        }
    }

    private void RenderingService_ControlReloaded(object sender, EventArgs e)
    {
        // Skips the call while a reset is running or when either dimension is zero or negative, so
        // a zero-sized surface leaves the device as it is.
        if (!_isDeviceReady && _parent.GetSize().Height > 0 && _parent.GetSize().Width > 0)
            IntializeOrResetGraphicsDevice();
    }

    private void GraphicsDevice_Disposing(object sender, EventArgs eventArgs)
    {
        // The field is cleared before listeners run, so during DeviceDisposing the property
        // already returns null and the device is only reachable through sender.
        _graphicsDevice = null;
        OnDeviceDisposing(sender, eventArgs);
    }

    // Handles loading DirectX content, and resizing the back buffer.
    private void IntializeOrResetGraphicsDevice(bool forceGraphicsDeviceReset = false)
    {
        // A forced reset calls GraphicsAdapter.Reset and also skips the resize attempt below,
        // always recreating the device.
        if (forceGraphicsDeviceReset)
        {
            GraphicsAdapter.Reset();
        }

        var needsFullReinitialization = true;
        // This is the re-entrancy guard; finally clears it even if recreation throws, whereas
        // DeviceChangeEnd is raised only when the change succeeds.
        _isDeviceReady = true;

        OnDeviceChangeBegin(this, EventArgs.Empty);

        try
        {
            if (!forceGraphicsDeviceReset &&
                GraphicsDevice != null)
            {
                // First, we try to handle it without a full reinitialization
                try
                {
                    var description = GraphicsDevice.Presenter.Description;
                    // A non-positive surface size keeps the current back buffer size; for example,
                    // width 0 with an 800-wide buffer stays 800, and the existing format is
                    // reused.
                    var newWidth = _parent.GetSize().Width > 0 ? _parent.GetSize().Width : description.BackBufferWidth;
                    var newHeight = _parent.GetSize().Height > 0 ? _parent.GetSize().Height : description.BackBufferHeight;
                    GraphicsDevice.Presenter.Resize(newWidth, newHeight, (SharpDX.DXGI.Format)description.BackBufferFormat);
                    needsFullReinitialization = false;
                }
                catch (Exception exception)
                {
                    // After the failure is logged, needsFullReinitialization is still true, so
                    // execution falls through to a full rebuild.
                    _logger.Warning(exception, "Failed to resize the GraphicsDevice.");
                }
            }

            if (needsFullReinitialization)
            {
                // Else we dispose everything and try to recreate
                RemoveAndDispose(ref _graphicsDevice);
                InitializeGraphicsDevice();
            }

            OnDeviceChangeEnd(this, EventArgs.Empty);
        }
        finally
        {
            _isDeviceReady = false;
        }
    }

    private void InitializeGraphicsDevice()
    {
        // Device creation requires feature level 11_0.
        var graphicsDevice = GraphicsDevice.New(SharpDX.Direct3D11.DeviceCreationFlags.None, SharpDX.Direct3D.FeatureLevel.Level_11_0);
        // A non-positive surface dimension falls back to 800x480; the back buffer uses 4x
        // multisampling and immediate presentation.
        var presentationParameters = new PresentationParameters()
        {
            BackBufferFormat = PixelFormat.B8G8R8A8.UNorm,
            DepthStencilFormat = DepthFormat.Depth24Stencil8,
            BackBufferWidth = _parent.GetSize().Width > 0 ? _parent.GetSize().Width : DefaultWidth,
            BackBufferHeight = _parent.GetSize().Height > 0 ? _parent.GetSize().Height : DefaultHeight,
            MultiSampleCount = MSAALevel.X4,
            Flags = SharpDX.DXGI.SwapChainFlags.None,
            PresentationInterval = PresentInterval.Immediate,
            RefreshRate = new SharpDX.DXGI.Rational(60,1),
            IsFullScreen = false,
            DeviceWindowHandle = _parent.GetBackBufferHandle()
        };
        // The presenter targets the parent's D3DImage instead of a window swap chain.
        graphicsDevice.Presenter = new D3DImagePresenter(graphicsDevice, presentationParameters, _parent.GetD3DImage());
        // Registered with the component so that disposing the service disposes the device; the
        // Disposing handler clears the field if the device is disposed.
        _graphicsDevice = ToDispose(graphicsDevice);
        graphicsDevice.Disposing += GraphicsDevice_Disposing;
        OnDeviceCreated(this, EventArgs.Empty);
    }

    #endregion Device methods
}
