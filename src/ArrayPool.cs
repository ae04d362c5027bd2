using System;
using System.Runtime.InteropServices;

/// <summary>
/// A simple pool for arrays, to reduce GC load. The pool does not grow above a fixed size and evicts
/// the least recently used buffers.
/// </summary>
/// <typeparam name="T0">The array element type.</typeparam>
internal sealed class ArrayPool<T0> : IArrayPool<T0> where T0 : struct
{
	// Buckets have a 'time' value used by the LRU eviction policy. It is incremented each time a buffer is
	// requested and the bucket's buffer is not a match.
	private struct Bucket
	{
		public int time;
		public T0[] buffer;
	}

	/// <summary>
	/// A static field in a generic class, so each element type gets its own logger.
	/// </summary>
	private static readonly Logger log = new Logger(StringTable.Resolve(1922792448) + typeof(T0).Name + StringTable.Resolve(1922792551));
	private static readonly int elementSize = Marshal.SizeOf<T0>();

	private readonly Bucket[] buckets;
	private int maxSize;
	private int currentSize;
	private int currentTime;

	public ArrayPool(int numBuckets=8, int maxKBytes=256*1024)
	{
		this.buckets = new Bucket[numBuckets];
		// Defaults give 262144 * 8 = 2097152, compared below against byte totals.
		this.maxSize = maxKBytes * numBuckets;
	}

	public void Clear()
	{
		Array.Clear(buckets, 0, buckets.Length);
		currentSize = 0;
		currentTime = 0;
	}

	public void Return(T0[] buffer)
	{
		// Place the buffer into an empty bucket if there's one available. If this would put the pool above maxSize,
		// find the least-recently-used items to trim down to size.
		bool placed = false;
		for (int i = 0; i < buckets.Length; i++)
		{
			if (buckets[i].buffer == null)
			{
				DepositBufferInBucket(i, buffer);
				placed = true;
				break;
			}
		}
		// Grow the pool if the buffer is more than half its size.
		if (maxSize < 2 * (buffer.Length * elementSize))
		{
			log.Info(string.Format("Note: the buffer pool is configured for {0} bytes but is being given buffers of {1} elements", maxSize, buffer.Length));
			// Twice the buffer's bytes, e.g. 1000000 floats gives 8000000; it never shrinks, not
			// even on Clear.
			maxSize = 2 * (buffer.Length * elementSize);
		}
		while (placed == false || currentSize > maxSize)
		{
			int oldest = -1;
			for (int i = 0; i < buckets.Length; i++)
			{
				if (buckets[i].buffer == null)
					continue;
				// Buckets with time 0 are never chosen, so a buffer stays until a rent misses it;
				// the most misses goes first, ties to the lower index.
				if ((oldest < 0 && buckets[i].time != 0) || (oldest >= 0 && buckets[oldest].time < buckets[i].time))
					oldest = i;
			}
			// No bucket can be evicted, so stop trying.
			if (oldest < 0)
			{
				// Every filled bucket has time 0, so currentSize may stay above maxSize.
				break;
			}
			// Evict the old buffer, and deposit our new one if we didn't do that already.
			EvictBucket(oldest);
			if (placed == false)
			{
				DepositBufferInBucket(oldest, buffer);
				placed = true;
			}
		}
		// If we drop out of the loop without the buffer being deposited, the buckets are all full of references
		// that are being reused, so there's no point storing this one or evicting others.
		if (!placed)
		{
			log.Info(string.Format("Discarding buffer because pool is full ({0} buckets). Consider increasing max bucket count.", buckets.Length));
		}
	}

	public T0[] RentExact(int size)
	{
		return GetBufferCore(size, true);
	}

	public T0[] Rent(int size)
	{
		return GetBufferCore(size, false);
	}

	// Put the buffer into the given bucket, recording its size.
	private void DepositBufferInBucket(int i, T0[] buffer)
	{
		buckets[i].buffer = buffer;
		currentSize += buffer.Length * elementSize;
	}

	// Empty a bucket that we're trying to write over (eviction) and updates our size tracking.
	private void EvictBucket(int i)
	{
		currentSize -= buckets[i].buffer.Length * elementSize;
		buckets[i] = new Bucket();
	}

	// Find the next best buffer of the given size, or allocate it if there's none usable in the pool.
	private T0[] GetBufferCore(int size, bool exact_size)
	{
		// Look for the smallest buffer that can satisfy the request, or a buffer right on size if requested.
		int best = -1;
		for (int i = 0; i < buckets.Length; i++)
		{
			if (buckets[i].buffer == null)
				continue;
			int bucketSize = buckets[i].buffer.Length;
			if ((exact_size && bucketSize == size) || (!exact_size && bucketSize >= size))
			{
				// Smallest matching buffer wins; equal lengths keep the first found.
				if (best < 0 || bucketSize < buckets[best].buffer.Length)
					best = i;
			}
			else
			{
				// Increment the use counter. Frequently used buckets stay in the pool (since they have a lower
				// relative time than the other buffers) while rarely-used ones eventually get evicted.
				buckets[i].time++;
			}
		}
		// Evict the item we chose, if any. Otherwise, allocate a new buffer.
		if (best >= 0)
		{
			T0[] list = buckets[best].buffer;
			// A rented buffer leaves the pool and comes back only through Return.
			EvictBucket(best);
			return list;
		}
		else
		{
			// Counts misses since Clear and is never decremented, so with 8 buckets the note logs
			// once, at the 12th miss.
			currentTime++;
			if (currentTime == buckets.Length * 3 / 2)
			{
				log.Info(string.Format("{0} buffer acquisitions outstanding in a pool configured for {1} buffers", currentTime, buckets.Length));
			}
			// Non-exact rents get 50% slack: 100 gives 150, but 1 gives 1.
			return new T0[exact_size ? size : (size*3/2)];
		}
	}

}
