/// <summary>
/// Exposes SharpDX view and projection matrices, a mirror flag and the view direction vector.
/// </summary>
internal interface ICameraView
{
    SharpDX.Matrix View { get; }
    SharpDX.Matrix Projection { get; }
    System.Boolean Mirror { get; }
    SharpDX.Vector3 ViewDirection { get; }
}
