/*
 * Persists settings in a LiteDB file under the package path, in two shapes. One shape is key/value
 * entries addressed by a login name plus a setting code; the other is records addressed by a
 * SettingCode, which can carry a binary blob in the database's file storage. Each public call
 * opens its own SettingsDatabase, works inside a transaction and disposes both, and writes commit
 * explicitly at the end. The Try readers catch every exception, log a warning and report false,
 * while the writers let exceptions reach the caller. Defaults are ordinary entries stored under a
 * fixed login name.
 */
using System;
using System.IO;
using LiteDB;
using Gallabex.BaseDataTypes.Settings;

public sealed class SettingsStore
{
    private readonly string _packagePath;
    public static readonly string DatabaseFileName = StringTable.Resolve(1922788776);
    private static readonly Logger _debugger = new Logger("AMDatabase");

    public SettingsStore(string packagePath)
    {
        _packagePath = packagePath;
    }

    private SettingsDatabase OpenFile()
    {
        return new SettingsDatabase(_packagePath);
    }

    /// <summary>
    /// Runs inside a read transaction that is never committed. A missing entry, a failure to open
    /// the file, or a stored value that cannot be cast to TResult all end with false and
    /// default(TResult).
    /// </summary>
    public bool TryGetSetting<TResult>(string userLoginName, string settingCode, out TResult value)
    {
        try
        {
            using (var dbFile = OpenFile())
            using (var transaction = dbFile.BeginTrans())
            {
                var loginAndKey = KeyValueEntry.BuildKey(userLoginName, settingCode);
                var element = dbFile.GetEntries().FindById(loginAndKey);
                if (element != null)
                {
                    value = (TResult) element.Value;
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            _debugger.Warning(ex, $"Error while load setting ({settingCode})");
        }

        value = default(TResult);
        return false;
    }

    public bool TryGetDefaultSetting<TResult>(string settingCode, out TResult value)
    {
        // The default login is a fixed string-table name, so a user logged in under that same name
        // would read and overwrite the defaults.
        return TryGetSetting(StringTable.Resolve(1922802169), settingCode, out value);
    }

    /// <summary>
    /// Upserts the entry: an existing key has its value replaced, otherwise a new entry is
    /// inserted; any exception propagates before Commit is reached.
    /// </summary>
    public void SetValue(string userLoginName, string settingCode, object value)
    {
        using (var dbFile = OpenFile())
        using (var transaction = dbFile.BeginUnitOfWork())
        {
            var loginAndKey = KeyValueEntry.BuildKey(userLoginName, settingCode);
            var element = dbFile.GetEntries().FindById(loginAndKey);
            if (element != null)
            {
                element.Value = value;
                dbFile.GetEntries().Update(element);
            }
            else
            {
                element = new KeyValueEntry
                {
                    LoginAndKey = loginAndKey,
                    Value = value
                };
                dbFile.GetEntries().Insert(element);
            }
            transaction.Commit();
        }
    }

    public void SetDefaultValue(string settingCode, object value)
    {
        SetValue(StringTable.Resolve(1922802169), settingCode, value);
    }

    /// <summary>
    /// Upserts the record's string value and then replaces its blob: any stored file for the code
    /// is deleted first, so passing a null blob clears a previously saved one.
    /// </summary>
    public void SaveSetting(SettingCode settingCode, string value, byte[] blobValue)
    {
        using (var dbFile = OpenFile())
        using (var transaction = dbFile.BeginUnitOfWork())
        {
            // Records are looked up by the text that ToString() gives for the code.
            var settingId = new BsonValue(settingCode.ToString());
            var record = dbFile.GetSettingRecords().FindById(settingId);
            if (record != null)
            {
                record.ValueAsCanonicalString = value;
                dbFile.GetSettingRecords().Update(record);
            }
            else
            {
                record = new SettingRecord
                {
                    SettingCode = settingCode,
                    ValueAsCanonicalString = value
                };
                dbFile.GetSettingRecords().Insert(record);
            }

            // The file name is built from the collection name and the code, giving each code at
            // most one stored file.
            var storedFileName = ToStoredFileName(dbFile, settingCode);
            dbFile.FileStorage.Delete(storedFileName);
            if (blobValue != null)
            {
                using (var stream = new MemoryStream(blobValue))
                {
                    dbFile.FileStorage.Upload(storedFileName, stream);
                }
            }
            transaction.Commit();
        }
    }

    /// <summary>
    /// Removes the record and its blob in one transaction; the results of both deletes are
    /// discarded, so deleting an absent setting is not reported.
    /// </summary>
    public void DeleteSetting(SettingCode settingCode)
    {
        using (var dbFile = OpenFile())
        using (var transaction = dbFile.BeginUnitOfWork())
        {
            var settingId = new BsonValue(settingCode.ToString());
            dbFile.GetSettingRecords().Delete(settingId);
            var storedFileName = ToStoredFileName(dbFile, settingCode);
            dbFile.FileStorage.Delete(storedFileName);
            transaction.Commit();
        }
    }

    /// <summary>
    /// Returns true with blobValue null when the record exists but no file was stored for it; a
    /// missing record or any exception gives false with both outputs null.
    /// </summary>
    public bool TryLoadSetting(SettingCode settingCode, out string value, out byte[] blobValue)
    {
        try
        {
            using (var dbFile = OpenFile())
            using (var transaction = dbFile.BeginTrans())
            {
                var settingId = new BsonValue(settingCode.ToString());
                var record = dbFile.GetSettingRecords().FindById(settingId);
                if (record != null)
                {
                    value = record.ValueAsCanonicalString;
                    var storedFileName = ToStoredFileName(dbFile, settingCode);
                    if (dbFile.FileStorage.Exists(storedFileName))
                    {
                        using (var stream = new MemoryStream())
                        {
                            dbFile.FileStorage.Download(storedFileName, stream);
                            blobValue = stream.ToArray();
                        }
                    }
                    else
                    {
                        blobValue = null;
                    }
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            _debugger.Warning(ex, string.Format(StringTable.Resolve(1922788831), settingCode));
        }

        value = null;
        blobValue = null;
        return false;
    }

    /// <summary>
    /// Reading Name forces the lazy record collection to load even when only a file name is needed.
    /// </summary>
    private static string ToStoredFileName(SettingsDatabase dbFile, SettingCode settingCode)
    {
        return string.Format(StringTable.Resolve(1922788397), dbFile.GetSettingRecords().Name, settingCode);
    }

    /// <summary>
    /// Shrinks the database file outside any transaction.
    /// </summary>
    public void Compact()
    {
        using (var dbFile = OpenFile())
        {
            dbFile.Shrink();
        }
    }

    /// <summary>
    /// Wraps DatabaseBase with two collections, each resolved once per instance on first use
    /// through Lazy. The static constructor registers the entity factories before the first
    /// instance is created.
    /// </summary>
    protected sealed class SettingsDatabase : DatabaseBase
    {
        private readonly Lazy<LiteCollection<KeyValueEntry>> _entries;
        private readonly Lazy<LiteCollection<SettingRecord>> _settingRecords;

        static SettingsDatabase()
        {
            DatabaseBase.RegisterFactory<KeyValueEntry>(() => new KeyValueEntry());
            DatabaseBase.RegisterFactory<SettingRecord>(() => new SettingRecord());
        }

        public SettingsDatabase(string packagePath)
            : base(packagePath, true)
        {
            _entries = new Lazy<LiteCollection<KeyValueEntry>>(LoadEntries);
            _settingRecords = new Lazy<LiteCollection<SettingRecord>>(LoadSettingRecords);
        }

        public LiteCollection<KeyValueEntry> GetEntries()
        {
            return _entries.Value;
        }

        private LiteCollection<KeyValueEntry> LoadEntries()
        {
            return GetCollection<KeyValueEntry>(StringTable.Resolve(1922788693));
        }

        public LiteCollection<SettingRecord> GetSettingRecords()
        {
            return _settingRecords.Value;
        }

        private LiteCollection<SettingRecord> LoadSettingRecords()
        {
            return GetCollection<SettingRecord>(StringTable.Resolve(1922788676));
        }
    }

    protected sealed class SettingRecord
    {
        [BsonId(false)]
        public SettingCode SettingCode { get; set; }

        [BsonField(Name = "value")]
        public string ValueAsCanonicalString { get; set; }
    }

    protected sealed class KeyValueEntry
    {
        [BsonId(false)]
        public string LoginAndKey { get; set; }

        /// <summary>
        /// Stored as object under the field "value"; TryGetSetting casts it back to whatever type
        /// the caller asks for.
        /// </summary>
        [BsonField(Name = "value")]
        public object Value { get; set; }

        /// <summary>
        /// Joins login and code with a string-table separator, so a login or code containing that
        /// separator could produce the same key as another pair.
        /// </summary>
        public static string BuildKey(string userLoginName, string settingCode)
        {
            return userLoginName + StringTable.Resolve(1922788784) + settingCode;
        }
    }
}
