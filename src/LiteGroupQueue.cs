/*
 * Keeps a first-in, first-out queue of values tagged with a group string in a LiteDB collection,
 * ordering items by their ObjectId, which begins with a creation timestamp. Every public method
 * opens its own DatabaseSession and unit of work, so no connection or transaction outlives a call.
 * Items can be dequeued singly, drained or moved by group, and requeued under a fresh ObjectId so
 * they sort behind everything already queued. EntryKey hands callers an item's ObjectId for later
 * lookup, removal or moving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;

public sealed class LiteGroupQueue<T>
{
    /// <summary>
    /// Database location and sharing flag, passed to every DatabaseSession the queue opens.
    /// </summary>
    private readonly string _path;
    /// <summary>
    /// Name of the collection used as this queue; it also serves as the default target when items
    /// are requeued.
    /// </summary>
    private readonly string _collection;
    private readonly bool _shared;

    public LiteGroupQueue(string path, string collection, bool shared = false)
    {
        _path = path;
        _collection = collection;
        _shared = shared;
    }

    /// <summary>
    /// Each call returns a new session that the caller must dispose; its collection cache lives
    /// only as long as the session.
    /// </summary>
    private DatabaseSession OpenDatabase()
    {
        return new DatabaseSession(_path, _shared);
    }

    public EntryKey Enqueue(T value, string group)
    {
        // serialize BsonDocument and store in NoSql queue
        using (var connection = OpenDatabase())
        using (var transaction = connection.BeginUnitOfWork())
        {
            var doc = new StoredItem();
            doc.Id = LiteDB.ObjectId.NewObjectId();
            doc.Value = value;
            doc.GroupId = group;

            // Insert happens before Commit, so the item is stored only if Commit is reached.
            var queue = connection.GetOrOpenCollection(_collection);
            queue.Insert(doc);
            transaction.Commit();

            return new EntryKey(doc.Id);
        }
    }

    /// <summary>
    /// Returns the key of the first stored item whose value the comparer judges equal, inserting
    /// only when none matches. The group is not compared: with "a" stored in group g1,
    /// GetOrAdd("a", "g2") returns the existing key and the item stays in g1.
    /// </summary>
    public EntryKey GetOrAdd(T value, string group, IEqualityComparer<T> comparer)
    {
        // A null comparer falls back to the default equality for T.
        if (comparer == null)
            comparer = EqualityComparer<T>.Default;

        // serialize BsonDocument and store in NoSql queue
        using (var connection = OpenDatabase())
        using (var transaction = connection.BeginUnitOfWork())
        {
            // Every document is loaded into memory for the comparison, so the cost grows with the
            // queue length.
            var queue = connection.GetOrOpenCollection(_collection);

            // Check for a value in the queue matching the comparer
            var matchingDoc =
                queue.FindAll()
                    .ToList()
                    .FirstOrDefault(x => comparer.Equals(value, x.Value));
            if (matchingDoc == null)
            {
                // If document with a value isn't found, create a new one and enqueue it.
                var doc = new StoredItem();
                doc.Id = LiteDB.ObjectId.NewObjectId();
                doc.Value = value;
                doc.GroupId = group;

                queue.Insert(doc);
                transaction.Commit();

                return new EntryKey(doc.Id);
            }

            // A match leaves the collection untouched, so nothing needs committing.
            return new EntryKey(matchingDoc.Id);
        }
    }

    public bool TryDequeue(out T value, out string group)
    {
        group = null;
        value = default(T);

        using (var connection = OpenDatabase())
        using (var transaction = connection.BeginUnitOfWork())
        {
            var queue = connection.GetOrOpenCollection(_collection);

            // get first-in document
            // The oldest item has the smallest ObjectId, since an ObjectId begins with its
            // creation timestamp. An empty collection yields no minimum, so this returns false
            // (LiteDB 5's Min throws on an empty collection, so the query takes the first Id).
            var minId = queue.Query().OrderBy(x => x.Id).Select(x => x.Id).FirstOrDefault();
            if (minId == null) return false;

            // remove document from queue and return
            var doc = queue.FindById(minId);
            // The find and the delete both run in this unit of work, and Commit is reached only
            // after both succeed.
            if (doc == null) return false;
            value = doc.Value;
            group = doc.GroupId;
            if (!queue.Delete(minId)) return false;

            transaction.Commit();
        }
        return true;
    }

    /// <summary>
    /// Removes every item tagged with the group and returns their values; an unknown group yields
    /// an empty list.
    /// </summary>
    public IEnumerable<T> DrainGroup(string group)
    {
        using (var db = OpenDatabase())
        using (var tr = db.BeginUnitOfWork())
        {
            var col = db.GetOrOpenCollection(_collection);
            // Read all messages with matching group and then delete them from the queue in a single transaction
            var purge = col.Find(x => x.GroupId == group).ToList();
            col.Delete(x => x.GroupId == group);
            tr.Commit();

            // The values are copied into a list while the session is still open, so enumerating
            // the result later does not touch the disposed database.
            return purge.Select(x => x.Value).ToList();
        }
    }

    /// <summary>
    /// Reports the key of the oldest item without removing it; returns false with a null key when
    /// the queue is empty.
    /// </summary>
    public bool TryPeekKey(out EntryKey id)
    {
        id = null;

        using (var db = OpenDatabase())
        using (var tr = db.BeginTrans())
        {
            var col = db.GetOrOpenCollection(_collection);

            // Retrieve minimum id from collection
            var min = col.Query().OrderBy(x => x.Id).Select(x => x.Id).FirstOrDefault();
            if (min == null) return false;

            id = new EntryKey(min);
            return true;
        }
    }

    public bool Remove(EntryKey id)
    {
        using (var db = OpenDatabase())
        using (var tr = db.BeginUnitOfWork())
        {
            // Delete reports whether a document with that ObjectId existed, so removing an already
            // removed key returns false.
            var deleted = db.GetOrOpenCollection(_collection).Delete(new BsonValue(id.objectKey));
            tr.Commit();
            return deleted;
        }
    }

    /// <summary>
    /// Looks up an item by key without removing it; on a miss, value is default(T) and group is
    /// null.
    /// </summary>
    public bool TryGet(EntryKey id, out T value, out string group)
    {
        group = null;
        value = default(T);

        using (var db = OpenDatabase())
        using (var tr = db.BeginTrans())
        {
            var doc = db.GetOrOpenCollection(_collection).FindById(new BsonValue(id.objectKey));
            if (doc == null)
                return false;

            value = doc.Value;
            group = doc.GroupId;

            return true;
        }
    }

    /// <summary>
    /// Moves the item to the back of this same queue by giving it a new ObjectId.
    /// </summary>
    public bool Requeue(EntryKey id)
    {
        return MoveToGroup(id, _collection);
    }

    /// <summary>
    /// Moves every item of the group to the back of this queue, keeping their relative order, and
    /// returns how many moved.
    /// </summary>
    public int RequeueGroup(string group)
    {
        return MoveGroup(group, _collection);
    }

    /// <summary>
    /// The collection parameter names the target queue; the item is always read from this queue's
    /// own collection.
    /// </summary>
    public bool MoveToGroup(EntryKey id, string collection)
    {
        using (var db = OpenDatabase())
        using (var tr = db.BeginUnitOfWork())
        {
            var col = db.GetOrOpenCollection(_collection);
            var bvId = new BsonValue(id.objectKey);

            var doc = col.FindById(bvId);
            if (doc == null) return false;

            // A false result means the document vanished between the find and the delete.
            if (!col.Delete(bvId)) return false;

            doc.Id = LiteDB.ObjectId.NewObjectId();
            // The item gets a fresh ObjectId so it sorts after everything already in the target
            // queue. Returning here skips Commit(), with the original already deleted.
            if (db.GetOrOpenCollection(collection).Insert(doc)?.AsObjectId != doc.Id)
                return false;

            tr.Commit();
        }

        return true;
    }

    /// <summary>
    /// Moves all items of a group from this queue into the named collection and returns the count;
    /// zero means nothing was found and nothing changed.
    /// </summary>
    public int MoveGroup(string group, string collection)
    {
        List<StoredItem> events;

        using (var connection = OpenDatabase())
        using (var transaction = connection.BeginUnitOfWork())
        {
            var col = connection.GetOrOpenCollection(_collection);

            events = col.Find(x => x.GroupId == group).ToList();
            if (events.Count == 0)
                return 0;

            col.Delete(x => x.GroupId == group);

            // requeue group into the target queue
            var queue = connection.GetOrOpenCollection(collection);
            // Sorting by the old Ids before assigning new ones keeps the group's original order,
            // since each fresh ObjectId sorts after the one before.
            foreach (var @event in events.OrderBy(x => x.Id))
            {
                @event.Id = LiteDB.ObjectId.NewObjectId();
                queue.Insert(@event);
            }

            transaction.Commit();
        }

        return events.Count;
    }

    /// <summary>
    /// Counts items without a transaction.
    /// </summary>
    public int Count2()
    {
        using (var db = OpenDatabase())
        {
            var collection = db.GetOrOpenCollection(_collection);
            return collection.Count();
        }
    }

    /// <summary>
    /// Sorting by Id yields the same order TryDequeue would remove the items in.
    /// </summary>
    public T[] ToArray()
    {
        // Convert the entire queue to an array in queue order
        using (var db = OpenDatabase())
        {
            var col = db.GetOrOpenCollection(_collection);
            return col.FindAll().OrderBy(x => x.Id).Select(x => x.Value).ToArray();
        }
    }

    /// <summary>
    /// Wraps an item's ObjectId; the constructor is internal, so callers get keys only from this
    /// queue.
    /// </summary>
    public sealed class EntryKey : IEquatable<EntryKey>
    {
        internal readonly LiteDB.ObjectId objectKey;

        internal EntryKey(LiteDB.ObjectId objectKey)
        {
            this.objectKey = objectKey;
        }

        /// <summary>
        /// After Requeue or a move, this is the time of the move, because the item's ObjectId was
        /// replaced.
        /// </summary>
        public DateTime GetCreationTime()
        {
            return objectKey.CreationTime;
        }

        public bool Equals(EntryKey other)
        {
            return objectKey.Equals(other?.objectKey);
        }

        /// <summary>
        /// Compares the wrapped ObjectIds with null propagation, so two null keys compare equal.
        /// </summary>
        public static bool operator ==(EntryKey left, EntryKey right)
        {
            return left?.objectKey == right?.objectKey;
        }

        public static bool operator !=(EntryKey left, EntryKey right)
        {
            return left?.objectKey != right?.objectKey;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EntryKey);
        }

        public override int GetHashCode()
        {
            return objectKey.GetHashCode();
        }

        public override string ToString()
        {
            return objectKey.ToString();
        }
    }

    private sealed class DatabaseSession : DatabaseBase
    {
        /// <summary>
        /// Registers how StoredItem instances are created before any session of this type is used.
        /// </summary>
        static DatabaseSession()
        {
            DatabaseBase.RegisterFactory<StoredItem>(() => new StoredItem());
        }

        /// <summary>
        /// Caches collections opened in this session so the index setup runs once per name per
        /// session.
        /// </summary>
        private readonly IDictionary<string, LiteCollection<StoredItem>> _collections = new Dictionary<string, LiteCollection<StoredItem>>();

        public DatabaseSession(string path, bool shared)
            : base(path, shared)
        {
        }

        public LiteCollection<StoredItem> GetOrOpenCollection(string name)
        {
            LiteCollection<StoredItem> collection;
            if (!_collections.TryGetValue(name, out collection))
            {
                // The stored collection name is a fixed prefix resolved from the string table
                // followed by the queue name; the non-unique GroupId index backs the group lookups
                // and deletes.
                collection = GetCollection<StoredItem>(StringTable.Resolve(1922769997) + name);
                collection.EnsureIndex(x => x.GroupId, false);
                _collections.Add(name, collection);
            }
            return collection;
        }
    }

    /// <summary>
    /// Document shape stored for each queue item.
    /// </summary>
    private sealed class StoredItem
    {
        /// <summary>
        /// The ObjectId is the document key and doubles as the queue order.
        /// </summary>
        [BsonId]
        public LiteDB.ObjectId Id { get; set; }

        [BsonField(Name = "Value")]
        public T Value { get; set; }

        [BsonField(Name = "GroupId")]
        [BsonIndex]
        public string GroupId { get; set; }
    }
}
