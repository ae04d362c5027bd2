// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// A DXGI format named by its channel layout, as in <c>PixelFormat.B8G8R8A8.UNorm</c>.
    /// </summary>
    public struct PixelFormat
    {
        private readonly Format value;

        private PixelFormat(Format value)
        {
            this.value = value;
        }

        public static class B8G8R8A8
        {
            public static readonly PixelFormat UNorm = new PixelFormat(Format.B8G8R8A8_UNorm);
        }

        public static implicit operator Format(PixelFormat format)
        {
            return format.value;
        }

        public static implicit operator PixelFormat(Format format)
        {
            return new PixelFormat(format);
        }
    }
}
