/// <summary>
/// Rent and RentExact always return a fresh array, so nothing is pooled or reused.
/// </summary>
sealed class ArrayAllocator<T> : IArrayPool<T>
    where T : struct
{
    public static readonly ArrayAllocator<T> Shared = new ArrayAllocator<T>();

    public void Release()
    {
    }

    public void Return(T[] array)
    {
    }

    public T[] Rent(int size)
    {
        return new T[size];
    }

    public T[] RentExact(int size)
    {
        return new T[size];
    }
}
