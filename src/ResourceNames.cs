/// <summary>
/// Defines resources path that are either embedded or in a package.
/// </summary>
static class ResourceNames
{
    /// <summary>
    /// Path of mesh resources.
    /// </summary>
    public static readonly string FirstResourceName = "Toolkit/Game/Content/Mesh/";

    /// <summary>
    /// Path of texture resources.
    /// </summary>
    public static readonly string SecondResourceName = "Toolkit/Game/Content/Texture/";
}
