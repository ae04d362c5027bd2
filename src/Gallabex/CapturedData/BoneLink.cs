namespace Gallabex.CapturedData
{
    /// <summary>
    /// One bone of a body model: the parent joint index, the child joint index and the body segment
    /// it belongs to.
    /// </summary>
    public sealed class BoneLink
    {
        private readonly int parent;
        private readonly int child;
        private readonly BodySegment kind;

        public BoneLink(int parent, int child, BodySegment kind)
        {
            this.parent = parent;
            this.child = child;
            this.kind = kind;
        }

        /// <summary>
        /// The parent joint index.
        /// </summary>
        public int GetLineIndex()
        {
            return parent;
        }

        /// <summary>
        /// The child joint index, unique per link.
        /// </summary>
        public int GetSegmentIndex()
        {
            return child;
        }

        public BodySegment GetKind()
        {
            return kind;
        }
    }
}
