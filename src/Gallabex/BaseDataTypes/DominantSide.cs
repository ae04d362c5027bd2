namespace Gallabex.BaseDataTypes
{
    public enum DominantSide
    {
        /// <summary>
        /// Left is 0, so an unset value reads as Left, not Unknown.
        /// </summary>
        Left,
        Right,
        Mixed,
        Unknown
    }
}
