// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

namespace MigraDoc.DocumentObjectModel.Shapes
{
    /// <summary>
    /// A shape's horizontal position: a distance, or <see cref="ShapePosition.Left"/> (distance 0).
    /// </summary>
    public struct LeftPosition
    {
        private readonly Unit position;

        private LeftPosition(Unit position)
        {
            this.position = position;
        }

        internal double Point => position.Point;

        public static implicit operator LeftPosition(string value)
        {
            return new LeftPosition(value);
        }

        public static implicit operator LeftPosition(ShapePosition value)
        {
            return new LeftPosition(0);
        }
    }
}
