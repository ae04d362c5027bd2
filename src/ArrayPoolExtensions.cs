/// <summary>
/// Extension methods for <see cref="Buffer2{T}"/>.
/// </summary>
internal static class ArrayPoolExtensions
{
	/// <summary>
	/// Frees limited life pointer storage if allocated.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="memory">The memory interface.</param>
	/// <param name="ptr">[out] Pointer to clean.</param>
	public static void ReturnArray<T>(this Buffer2<T> memory, ref T[] ptr)
		where T : struct
	{
		if (ptr != null)
		{
			memory.__n788bf8950523d68dc4f64425(ptr);
			// Clearing the caller's reference keeps a later call from passing the same array to
			// __n788bf8950523d68dc4f64425 again.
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
	public static void ResizeArray<T>(this Buffer2<T> memory, ref T[] ptr, int size)
		where T : struct
	{
		if (ptr != null)
		{
			memory.__n788bf8950523d68dc4f64425(ptr);
			ptr = null;
		}

		// Old contents are not carried over, since the new array is obtained from size alone. A
		// null ptr skips the release step.
		ptr = memory.__ne5edbbf6aedcd8e59d771ef8(size);
	}

	/// <summary>
	/// Resize the limited life storages.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="memory">The memory interface.</param>
	/// <param name="ptr">[in,out] Pointer to resize.</param>
	/// <param name="size">Capacity needed.</param>
	public static void ResizeArrayAligned<T>(this Buffer2<T> memory, ref T[] ptr, int size)
		where T : struct
	{
		if (ptr != null)
		{
			memory.__n788bf8950523d68dc4f64425(ptr);
			ptr = null;
		}

		// Same steps as ResizeArray, but the new array comes from __n6782cdc0e09e5e24a67d93ac.
		ptr = memory.__n6782cdc0e09e5e24a67d93ac(size);
	}
}
