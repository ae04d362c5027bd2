/// <summary>
/// A source of temporary arrays. Rent may return a longer array than asked for; RentExact returns
/// one of exactly the given length.
/// </summary>
internal interface IArrayPool<T> where T : struct
{
    T[] Rent(int size);

    T[] RentExact(int size);

    void Return(T[] array);
}
