/// <summary>
/// The depth camera's image size and fields of view, as exported to JSON.
/// </summary>
internal sealed class CameraView
{
    public int Width { get; set; }

    public int Height { get; set; }

    public double HorizontalFov { get; set; }

    public double VerticalFov { get; set; }
}
