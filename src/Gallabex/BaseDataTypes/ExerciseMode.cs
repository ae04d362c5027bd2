namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// Normal is 0, the mode an exercise header without a stored mode reads as.
    /// </summary>
    public enum ExerciseMode
    {
        Normal,
        Easy,
        PseudoEasy
    }
}
