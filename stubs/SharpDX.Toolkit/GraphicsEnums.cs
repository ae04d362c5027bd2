// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;

namespace SharpDX.Toolkit.Graphics
{
    public enum GraphicsDeviceStatus
    {
        Normal
    }

    public enum ClearOptions
    {
        DepthBuffer
    }

    public enum PrimitiveType
    {
        PointList,
        LineList,
        TriangleList
    }

    public enum SetDataOptions
    {
        /// <summary>The previous contents of the whole buffer are dropped before the write.</summary>
        Discard,

        /// <summary>Only the written range changes; the rest of the buffer keeps its contents.</summary>
        NoOverwrite
    }

    [Flags]
    public enum BufferFlags
    {
        VertexBuffer = 1,
        IndexBuffer = 2
    }

    [Flags]
    public enum TextureFlags
    {
        ShaderResource = 1,
        RenderTarget = 2
    }

    public enum DepthFormat
    {
        Depth24Stencil8
    }

    /// <summary>
    /// Multisampling; each value is its number of samples per pixel.
    /// </summary>
    public enum MSAALevel
    {
        None = 1,
        X4 = 4
    }

    public enum PresentInterval
    {
        Immediate
    }

    public enum MipMapCount
    {
        /// <summary>A full mip chain, down to 1x1.</summary>
        Auto
    }
}
