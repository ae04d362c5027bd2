/*
 * Pools items of type T in a linked list whose last node is the shared current item. Borrow gives
 * that item to any number of holders, up to the semaphore's limit, and counts them in UseCount.
 * Reserve gives one caller at a time an item no one is using, or a newly created one, and
 * MoveToEnd can then make it the item Borrow shares. Both lease types release what they hold in
 * Dispose, so they belong in using blocks.
 */
using System;
using System.Collections.Generic;
using System.Threading;

// thread-safe resource pool
#nullable enable
internal sealed class ObjectPool<T>
  where T : class
{
  private LinkedList<PoolNode> _resPool;
  private IPoolItemFactory _itemCreator;
  private object _lockResPool; // res pool access
  private Semaphore _poolSemaphore;
  private object _lockTakeResource; // resource take access (enables load balancing)

  public ObjectPool(int maxCount, IPoolItemFactory itemCreator)
  {
    _itemCreator = itemCreator;
    _lockResPool = new object();
    // Initial and maximum count are both maxCount, so the pool starts with every slot free.
    _poolSemaphore = new Semaphore(maxCount, maxCount);
    _lockTakeResource = new object();
    // create the respool with some initial data
    _resPool = new LinkedList<PoolNode>();
    var resPoolEntry = new PoolNode();
    resPoolEntry.Item = itemCreator.CreateInitialItem();
    _resPool.AddFirst(resPoolEntry);
  }

  // share the most recent entry
  // the max number of concurrent holders of the returned handles is 'maxCount'
  public SharedLease Borrow()
  {
    // Blocks until fewer than maxCount shared leases are outstanding; each lease releases one slot
    // when disposed.
    _poolSemaphore.WaitOne();
    lock (_lockResPool) {
      var first = _resPool.Last.Value;
      first.UseCount += 1;
      return new SharedLease(first, _lockResPool, _poolSemaphore);
    }
  }

  // find best available data or create new data. not guaranteed thread-safe nor
  // number-safe wrt. Borrow(). For load-balancing purposes.
  public RecentItemLease Reserve()
  {
    // This lock stays held after the method returns and is released only by the lease's Dispose or
    // by the catch below; because it is a Monitor, Dispose must run on the thread that called
    // Reserve.
    Monitor.Enter(_lockTakeResource);
    lock (_lockResPool) {
      // The last node is skipped because it is the item Borrow shares.
      for (var current = _resPool.First; current != _resPool.Last; current = current.Next) {
        if (current.Value.UseCount == 0) {
          return new RecentItemLease(current, _resPool, _lockResPool, _lockTakeResource);
        }
      }
      // create a new _resPool element for balancing purposes
      var resPoolEntry = new PoolNode();
      try {
        resPoolEntry.Item = _itemCreator.CreateItem();
      } catch {
        // No lease is returned on failure, so the reservation lock is released here before
        // rethrowing.
        Monitor.Exit(_lockTakeResource);
        throw;
      }
      // New items go to the front, where later scans find them first once they are idle.
      var newItemNode = _resPool.AddFirst(resPoolEntry);
      return new RecentItemLease(newItemNode, _resPool, _lockResPool, _lockTakeResource);
    }
  }

  /// <summary>standard API access handle</summary>
  public sealed class SharedLease : IDisposable
  {
    private PoolNode _resPoolEntry;
    private object _lockResPool;
    private Semaphore _poolSemaphore;

    public SharedLease(PoolNode entry, object lockResPool, Semaphore poolSemaphore)
    {
      _resPoolEntry = entry;
      _lockResPool = lockResPool;
      _poolSemaphore = poolSemaphore;
    }

    public T Value => _resPoolEntry.Item;

    public void Dispose()
    {
      lock (_lockResPool) {
        _resPoolEntry.UseCount -= 1;
      }
      _poolSemaphore.Release();
    }
  }

  /// <summary>load-balancing API access handle</summary>
  public sealed class RecentItemLease : IDisposable
  {
    private LinkedListNode<PoolNode> _resPoolNode;
    private LinkedList<PoolNode> _resPool;
    private object _lockResPool;
    private object _lockTakeResource;

    public RecentItemLease(LinkedListNode<PoolNode> node, LinkedList<PoolNode> resPool, object lockResPool, object lockTakeResource)
    {
      _resPoolNode = node;
      _resPool = resPool;
      _lockResPool = lockResPool;
      _lockTakeResource = lockTakeResource;
    }

    public T Value => _resPoolNode.Value.Item;

    /// <summary>moves the current resource to the end of the queue, making it the entry handed out by Borrow()</summary>
    public void MoveToEnd()
    {
      lock (_lockResPool) {
        _resPool.Remove(_resPoolNode);
        _resPool.AddLast(_resPoolNode);
      }
    }


    public void Dispose()
    {
      Monitor.Exit(_lockTakeResource);
    }
  }

  public sealed class PoolNode
  {
    public int UseCount;
    public T Item;
  }

  /// <summary>abstraction that provides a mechanism to ObjectPool for generically loading arbitrary data</summary>
  public interface IPoolItemFactory
  {
    T CreateItem();
    T CreateInitialItem();
  }
}
