/*
 * Extension helpers for sequences, collections and dictionaries, plus async projection and
 * filtering. The public SelectAsync and WhereAsync check the parallel flag and dispatch either to
 * the private sequential overloads, which await one item before starting the next, or to
 * ParallelSelect and ParallelWhere, which start every task first and then await them all. Both
 * paths return results in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

static class AsyncEnumerableExtensions
{
    public static void ForEachPrevious<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var i in items)
            action(i);
    }

    public static int IndexOfFrom<T>(this IReadOnlyList<T> items, T item, int startIndex, IEqualityComparer<T> comparer)
    {
        // A null comparer falls back to default equality. For example, with [a, b, a], searching
        // for a from index 1 returns 2.
        comparer = comparer ?? EqualityComparer<T>.Default;
        for (int i = startIndex; i < items.Count; i++)
        {
            if (comparer.Equals(items[i], item))
                return i;
        }
        return -1;
    }
    public static IEnumerable<T> ExceptItem<T>(this IEnumerable<T> items, T val)
    {
        // object.Equals treats two nulls as equal, so passing null drops every null item. Every
        // matching item is removed, not just the first.
        return items.Where(i => !object.Equals(i, val));
    }
    public static IEnumerable<T> WhereHasValue<T>(this IEnumerable<T> items) where T : class
    {
        return items.Where(i => i != null);
    }
    public static IEnumerable<T?> WhereHasValue<T>(this IEnumerable<T?> items) where T : struct
    {
        return items.Where(i => i != null);
    }
	public static void AddEach<T>(this ICollection<T> items, IEnumerable<T> newitems) 
	{
        foreach (T n in newitems)
            items.Add(n);
	}
    public static void RemoveEach<T>(this ICollection<T> items, IEnumerable<T> itemsToRemove)
    {
        foreach(var item in itemsToRemove)
            items.Remove(item);
    }
    public static TValue GetValueOrDefault<TKey,TValue>(this IDictionary<TKey, TValue> dict, TKey key)
    {
        TValue value;
        // A missing key gives the type's default, such as 0 for int or null for reference types.
        return dict.TryGetValue(key, out value) ? value : default(TValue);
    }

    public static TValue GetValueOrDefault<TKey,TValue>(this IReadOnlyDictionary<TKey, TValue> dict, TKey key)
    {
        TValue value;
        return dict.TryGetValue(key, out value) ? value : default(TValue);
    }

    public static void SetValueIfNotNull<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
    {
        // Only the dictionary is checked for null, so a null value is still stored.
        if (dict != null)
            dict[key] = value;
    }

	/// <summary>
	/// Returns the items if there are items in it, otherwise null
	/// </summary>
	/// <param name="items">The items to check</param>
	public static IEnumerable<T> NullIfEmpty<T>(this IEnumerable<T> items)
	{
		// Any() reads the first element, so a lazy sequence is enumerated once here and again by
		// the caller.
		return items != null && items.Any() ? items : null;
	}
	
	/// <summary>
	/// Returns the items if there are items in it, otherwise null
	/// </summary>
	/// <param name="items">The items to check</param>
	public static T[] NullIfEmpty<T>(this T[] items)
	{
		return items != null && items.Length > 0 ? items : null;
	}
	
    public static Task<IEnumerable<TResult>> SelectAsync<T, TResult>(this IEnumerable<T> items, Func<T, Task<TResult>> action, bool parallel)
    {
        if (!parallel)
            return items.SelectAsync(action);
        return ParallelSelect(items, action);
    }

    static async Task<IEnumerable<TResult>> ParallelSelect<T, TResult>(IEnumerable<T> items, Func<T, Task<TResult>> action)
    {
        // ToArray invokes action on every item before awaiting, so all tasks run concurrently. A
        // lazy Select would instead be re-run on each enumeration.
        var tasks = items.Select(r => action(r)).ToArray();
        // If any task faults, WhenAll throws and no results are returned.
        await Task.WhenAll(tasks).ConfigureAwait(false);
        // Every task has completed by now, so Result does not block, and the array keeps input
        // order.
        return tasks.Select(r => r.Result);
    }

    public static Task<IEnumerable<T>> WhereAsync<T>(this IEnumerable<T> items, Func<T, Task<bool>> action, bool parallel)
    {
        if (!parallel)
            return items.WhereAsync(action);
        return ParallelWhere(items, action);
    }

    static async Task<IEnumerable<T>> ParallelWhere<T>(IEnumerable<T> items, Func<T, Task<bool>> action)
    {
        // Each item is paired with its task, so the filter can map a result back to its item.
        var tasks = items.Select(r => new Pair<T, Task<bool>>(r, action(r))).ToArray();
        await Task.WhenAll(tasks.Select(r => r.GetSecond())).ConfigureAwait(false);
        return tasks.Where(r => r.GetSecond().Result).Select(r => r.GetFirst());
    }

    static async Task<IEnumerable<TResult>> SelectAsync<T, TResult>(this IEnumerable<T> items, Func<T, Task<TResult>> action)
    {
        var data = new List<TResult>();
        foreach (var item in items)
        {
            // Awaiting inside the loop means the next action starts only after this one finishes.
            var result = await action(item).ConfigureAwait(false);
            data.Add(result);
        }
        return data;
    }

    static async Task<IEnumerable<T>> WhereAsync<T>(this IEnumerable<T> items, Func<T, Task<bool>> action)
    {
        var data = new List<T>();
        foreach (var item in items)
        {
            var result = await action(item).ConfigureAwait(false);
            if (result)
                data.Add(item);
        }
        return data;
    }

}
