/*
 * Base class for a SharpDX render component that keeps a service registry and, on Initialize,
 * fetches the graphics device service and content manager from it. Subclasses override Update and
 * Draw, which do nothing here.
 */
#region Usings

#endregion

public class RenderComponent : SharpDX.Component
  {
  private SharpDX.Toolkit.Graphics.IGraphicsDeviceService myGraphicsDeviceService;
  private int myUpdateOrder;
  private bool myVisible;
  private int myDrawOrder;

  public RenderComponent ( SharpDX.IServiceRegistry a )
    {
    myServiceRegistry = a;
    }

  /// <summary>
  /// Enabled starts true while Visible starts false and both orders start at zero, so a new
  /// component must be made visible explicitly.
  /// </summary>
  private bool myEnabled = true;
  public bool Enabled { get => myEnabled; set => myEnabled = value; }

  public int UpdateOrder {
    get => myUpdateOrder;
    set => myUpdateOrder = value;
    }

  public bool Visible {
    get =>myVisible;
    set => myVisible = value;
    }

  public int DrawOrder {
    get =>myDrawOrder;
    set =>myDrawOrder = value;
    }

  protected SharpDX.IServiceRegistry GetServices ()
    {
    return myServiceRegistry;
    }

  protected SharpDX.Toolkit.Graphics.GraphicsDevice GetGraphicsDevice ()
    {
    // Before Initialize the device service field is null, so calling this first throws a
    // NullReferenceException.
    return myGraphicsDeviceService.GraphicsDevice;
    }

  protected SharpDX.Toolkit.Content.IContentManager GetContentManager ()
    {
    return myContentManager;
    }

  private void setMyContentManager ( SharpDX.Toolkit.Content.IContentManager value )
    {
    myContentManager = value;
    }

  public virtual void Initialize ()
    {
    // Services are looked up once here; one registered later is not seen unless Initialize runs
    // again.
    myGraphicsDeviceService = GetServices ().GetService<SharpDX.Toolkit.Graphics.IGraphicsDeviceService> ();
    setMyContentManager ( GetServices ().GetService<SharpDX.Toolkit.Content.IContentManager> () );
    }

  public virtual void Update ()
    {
    }
  public virtual void Draw ()
    {
    }
  
  private readonly SharpDX.IServiceRegistry myServiceRegistry;
  private SharpDX.Toolkit.Content.IContentManager myContentManager;
  }
