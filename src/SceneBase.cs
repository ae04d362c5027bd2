using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// A scene that is ready to use.
/// </summary>
public abstract class SceneBase : SharpDX.Component
{
    readonly ICollection<RenderComponent> m_Components = 
        new Collection<RenderComponent>();
    private GraphicsDeviceService deviceManager;
    private IAnnotationTarget annotationTarget;

    // Private to avoid modifications
    bool isInitialized;
    bool needsRender;
    readonly SharpDX.IServiceRegistry m_Services;
    readonly ContentManager m_Content;

    /// <summary>
    /// Initializes a new instance of the <see cref="SceneBase"/> 
    /// class.
    /// </summary>
    protected SceneBase()
    {
        // The registry registers itself under both interfaces so that services can resolve it. The
        // content manager is created afterwards so it receives the complete registry.
        m_Services = new SceneServiceRegistry();
        m_Services.AddService<IServiceProvider>(m_Services);
        m_Services.AddService<SharpDX.IServiceRegistry>(m_Services);

        // ToDispose ties the content manager's lifetime to the scene.
        m_Content = ToDispose(new ContentManager(m_Services));

        m_Services.AddService<
            SharpDX.Toolkit.Content.IContentManager>(m_Content);
    }

    /// <summary>
    /// Gets a value indicating whether this instance has been initialized.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is initialized; otherwise, 
    /// <c>false</c>.
    /// </value>
    public bool IsInitialized {
        get => isInitialized;
        private set => isInitialized = value;
    }

    /// <summary>
    /// Gets the services for this scene instance.
    /// </summary>
    /// <returns>
    /// The services.
    /// </returns>
    protected SharpDX.IServiceRegistry GetServices() => m_Services;

    /// <summary>
    /// Gets the content manager.
    /// </summary>
    /// <returns>
    /// The content manager.
    /// </returns>
    protected ContentManager GetContentManager() => m_Content;

    /// <summary>
    /// Gets the component list.
    /// </summary>
    /// <returns>
    /// The component list.
    /// </returns>
    protected ICollection<RenderComponent> GetChildren() => m_Components;

    /// <summary>
    /// Gets the graphics device.
    /// </summary>
    /// <returns>
    /// The graphics device.
    /// </returns>
    protected GraphicsDevice GetGraphicsDevice() => 
        deviceManager.GraphicsDevice;

    /// <summary>
    /// Initializes the scene.
    /// </summary>
    public void Initialize(SceneInputState config)
    {
        // Initialize may run only once. A second call throws before any service is registered.
        if (IsInitialized)
        {
            throw new InvalidOperationException(
                Dominion.Seats.ImplementationText.DuplicateInitialization);
        }

        m_Services.AddService<ISharedSurface>(config.GetSession());

        // The mouse service is optional. When it is absent, no IMouseService is registered.
        if (config.GetMouseService() != null)
        {
            m_Services.AddService<
                Gallabex.Visualization.Scene3D.IMouseService>(
                config.GetMouseService());
        }

        deviceManager = ToDispose(
            new GraphicsDeviceService(config.GetSession()));

        // The device is reset and registered before the children initialize, so components can
        // resolve a ready device.
        deviceManager.ResetDevice();

        m_Services.AddService<IGraphicsDeviceService>(deviceManager);

        // allow users to override
        InitializeChildren(); 

        // This guarantees the first Render call draws. IsInitialized is set only after the
        // children initialized without throwing.
        NeedsRender = true;

        IsInitialized = true;

        // The scene is added to the annotation target only once it counts as initialized. Dispose
        // removes it again.
        annotationTarget = config.GetCameraController();
        if (annotationTarget != null)
        {
            annotationTarget.AddAnnotation(this);
        }

        // finally, notify that initialization is done.
        OnInitialized();
    }

    /// <summary>
    /// Initializes every component in the component list.
    /// Allow users to override this.
    /// </summary>
    protected virtual void InitializeChildren()
    {
        AsyncEnumerableExtensions.ForEachPrevious(
            m_Components, x => x.Initialize());
    }

    /// <summary>
    /// Called once initialization has completed.
    /// </summary>
    protected virtual void OnInitialized()
    {
        // do nothing by defaults
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">
    /// <c>true</c> to release both managed and unmanaged resources; 
    /// <c>false</c> to release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        // Only the managed path unhooks the annotation target and disposes children. Null entries
        // in the component list are tolerated.
        if (disposing)
        {
            if (annotationTarget != null)
            {
                annotationTarget.RemoveAnnotation(this);
                annotationTarget = null;
            }

            AsyncEnumerableExtensions.ForEachPrevious(
                m_Components, x => x?.Dispose());
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Updates the components and invokes subsequently 
    /// the drawing of the scene.
    /// </summary>
    public void Render()
    {
        // Render throws until Initialize has completed.
        if (!IsInitialized)
        {
            throw new InvalidOperationException(Dominion.Seats
                .ImplementationText.NotInitializedYet);
        }
        
        // Updates run before drawing, so the frame shows the current state. Drawing is bracketed
        // by the frame begin and present calls.
        UpdateChildren();
        if (!deviceManager.TryBeginFrame())
        {
            return;
        }
        DrawChildren();
        deviceManager.PresentFrame();

        // This is cleared only after a complete pass. If any step throws, the flag stays set.
        NeedsRender = false;
    }

    /// <summary>
    /// Gets a value indicating whether this instance needs render.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance needs render; otherwise, 
    ///   <c>false</c>.
    /// </value>
    public bool NeedsRender
    {
        get => needsRender;
        protected set => needsRender = value;
    }

    /// <summary>
    /// Performs updates at every frame before drawing the scene.
    /// </summary>
    protected virtual void UpdateChildren()
    {
        // Only enabled components update, in ascending UpdateOrder. LINQ orderby is stable, so
        // equal orders keep collection order.
        AsyncEnumerableExtensions.ForEachPrevious(
            from component in m_Components
            where component.Enabled == true
            orderby component.UpdateOrder ascending
            select component, x => x.Update());
    }

    /// <summary>
    /// Perform actual drawing.
    /// </summary>
    protected virtual void DrawChildren()
    {
        // Only visible components draw, in ascending DrawOrder. Equal orders keep collection
        // order.
        AsyncEnumerableExtensions.ForEachPrevious(
            from component in m_Components
            where component.Visible == true
            orderby component.DrawOrder ascending
            select component, x => x.Draw());
    }
}
