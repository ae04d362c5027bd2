/*
 * Holds a shared surface, a mouse service and a camera controller behind plain get/set pairs with
 * no checks, so each getter returns whatever was last set, or null before the first set.
 */
using Gallabex.Visualization.Scene3D;

public sealed class SceneInputState
{
    private ISharedSurface session;
    private IMouseService mouseService;
    private IAnnotationTarget cameraController;

    public ISharedSurface GetSession()
    {
        return session;
    }

    public void SetSession(ISharedSurface session)
    {
        this.session = session;
    }

    public IMouseService GetMouseService()
    {
        return mouseService;
    }

    public void SetMouseService(IMouseService mouseService)
    {
        this.mouseService = mouseService;
    }

    public IAnnotationTarget GetCameraController()
    {
        return cameraController;
    }

    public void SetCameraController(IAnnotationTarget cameraController)
    {
        this.cameraController = cameraController;
    }
}
