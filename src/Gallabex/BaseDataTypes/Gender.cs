namespace Gallabex.BaseDataTypes
{
    public enum Gender
    {
        /// <summary>
        /// Male is 0, so an unset value reads as Male, not Unknown.
        /// </summary>
        Male,
        Female,
        Unknown
    }
}
