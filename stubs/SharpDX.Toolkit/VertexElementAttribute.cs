// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// Names the shader semantic (for example "SV_Position") a vertex struct field feeds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class VertexElementAttribute : Attribute
    {
        public VertexElementAttribute(string semanticName)
        {
            SemanticName = semanticName;
        }

        public string SemanticName { get; }
    }
}
