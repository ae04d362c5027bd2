using System.Collections.Generic;

internal static class ArrayUtil
{
    /// <summary>
    /// False for null as well as for an empty array.
    /// </summary>
    public static bool IsNotEmpty<T>(ICollection<T> array)
    {
        return array != null && array.Count != 0;
    }
}
