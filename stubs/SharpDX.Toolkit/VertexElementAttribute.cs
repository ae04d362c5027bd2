// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// Names the shader semantic (for example "SV_Position") a vertex struct field feeds; only a GPU
    /// would read it, so it is not kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class VertexElementAttribute : Attribute
    {
        public VertexElementAttribute(string semanticName)
        {
        }
    }
}
