internal static class ArrayUtil
{
    /// <summary>
    /// False for null as well as for an empty array.
    /// </summary>
    public static bool IsNotEmpty<T>(T[] array)
    {
        return array != null && array.Length != 0;
    }
}
