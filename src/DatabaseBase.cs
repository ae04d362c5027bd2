using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LiteDB;

/// <summary>
/// One open LiteDB file with the mapper, transactions and file storage the stores use.
/// </summary>
public abstract class DatabaseBase : IDisposable
{
    static readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

    readonly LiteDatabase database;

    protected DatabaseBase(string path, bool shared)
    {
        Mapper = new BsonMapper(CreateInstance);
        // LiteDB 5 keeps only the UTC instant of a DateTimeOffset. Values such as a scan's capture
        // time are compared and formatted with their offset, so they are stored with it.
        Mapper.RegisterType<DateTimeOffset>(
            value => value.ToString("o", CultureInfo.InvariantCulture),
            bson => DateTimeOffset.ParseExact(bson.AsString, "o", CultureInfo.InvariantCulture));
        RegisterMappings();

        var connection = new ConnectionString
        {
            Filename = path,
            Connection = shared ? ConnectionType.Shared : ConnectionType.Direct
        };
        database = new LiteDatabase(connection, Mapper);
        FileStorage = new FileStore(database.FileStorage);
    }

    protected BsonMapper Mapper { get; }

    public FileStore FileStorage { get; }

    /// <summary>
    /// The factory creates the stored objects when they are read back; it is registered once per
    /// type, before any database is opened.
    /// </summary>
    protected static void RegisterFactory<T>(Func<T> factory)
    {
        lock (factories)
        {
            factories[typeof(T)] = () => factory();
        }
    }

    static object CreateInstance(Type type)
    {
        lock (factories)
        {
            return factories.TryGetValue(type, out var factory) ? factory() : null;
        }
    }

    protected virtual void RegisterMappings()
    {
    }

    protected LiteCollection<T> GetCollection<T>(string name)
    {
        return (LiteCollection<T>)database.GetCollection<T>(name);
    }

    /// <summary>
    /// A read transaction. It is rolled back on Dispose unless committed.
    /// </summary>
    public Transaction BeginTrans()
    {
        return new Transaction(database);
    }

    /// <summary>
    /// A write transaction. It is rolled back on Dispose unless committed.
    /// </summary>
    public Transaction BeginUnitOfWork()
    {
        return new Transaction(database);
    }

    public void Shrink()
    {
        database.Rebuild();
    }

    public void Dispose()
    {
        database.Dispose();
    }

    public sealed class Transaction : IDisposable
    {
        readonly LiteDatabase database;
        bool done;

        internal Transaction(LiteDatabase database)
        {
            this.database = database;
            database.BeginTrans();
        }

        public void Commit()
        {
            database.Commit();
            done = true;
        }

        public void Dispose()
        {
            if (!done)
            {
                database.Rollback();
                done = true;
            }
        }
    }

    /// <summary>
    /// Files kept inside the database; a file's id is also its name.
    /// </summary>
    public sealed class FileStore
    {
        readonly ILiteStorage<string> storage;

        internal FileStore(ILiteStorage<string> storage)
        {
            this.storage = storage;
        }

        public void Upload(string id, Stream stream)
        {
            storage.Upload(id, id, stream);
        }

        public void Download(string id, Stream stream)
        {
            storage.Download(id, stream);
        }

        public bool Exists(string id)
        {
            return storage.Exists(id);
        }

        public void Delete(string id)
        {
            storage.Delete(id);
        }
    }
}
