namespace Gallabex.BaseDataTypes
{
    public enum CustomSurveyKind
    {
        /// <summary>
        /// The only value, 0, is also the default.
        /// </summary>
        Madrs,
    }
}
