/// <summary>
/// Extension methods for <see cref="IArrayPool{T}"/>.
/// </summary>
internal static class ArrayPoolExtensions
{
	/// <summary>
	/// Frees limited life pointer storage if allocated.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="memory">The memory interface.</param>
	/// <param name="ptr">[out] Pointer to clean.</param>
	public static void ReturnArray<T>(this IArrayPool<T> memory, ref T[] ptr)
		where T : struct
	{
		if (ptr != null)
		{
			memory.Return(ptr);
			// Clearing the caller's reference keeps a later call from passing the same array to
			// Return again.
			ptr = null;
		}
	}

	/// <summary>
	/// Reallocate the limited life storages.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="memory">The memory interface.</param>
	/// <param name="ptr">[in,out] Pointer to re-allocate.</param>
	/// <param name="size">Capacity needed.</param>
	public static void ResizeArray<T>(this IArrayPool<T> memory, ref T[] ptr, int size)
		where T : struct
	{
		if (ptr != null)
		{
			memory.Return(ptr);
			ptr = null;
		}

		// Old contents are not carried over, since the new array is obtained from size alone. A
		// null ptr skips the release step.
		ptr = memory.Rent(size);
	}

	/// <summary>
	/// Resize the limited life storages.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="memory">The memory interface.</param>
	/// <param name="ptr">[in,out] Pointer to resize.</param>
	/// <param name="size">Capacity needed.</param>
	public static void ResizeArrayAligned<T>(this IArrayPool<T> memory, ref T[] ptr, int size)
		where T : struct
	{
		if (ptr != null)
		{
			memory.Return(ptr);
			ptr = null;
		}

		// Same steps as ResizeArray, but the new array comes from RentExact.
		ptr = memory.RentExact(size);
	}
}
