/*
 * Caches setting values from a settings server per organisational unit and answers typed setting
 * reads, letting a locally stored override win where allowed. Three current units (installation,
 * user, scan) are set through setters, and setting a non-null one creates its cache entry, which
 * starts the server fetch at once. A read finds the setting's definition, maps its source to one
 * of the current units, and takes the first matching value from that unit's fetched array. When
 * the server has no value, the definition's default is used. Writes and removals only touch the
 * local store. Cached entries are only replaced by explicit invalidation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallabex.Communication.Shared;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;

/// <summary>
/// Abstract base whose subclasses can react to key changes through OnKeyChanged and release
/// resources in Dispose; both are empty here.
/// </summary>
public abstract class OrgUnitSettingsCache : IDisposable
{
    private readonly SettingsStore store;
    private readonly Func<ISettingsClient> clientFactory;
    /// <summary>
    /// One entry per unit; every read or change happens under a lock on this dictionary, so
    /// concurrent callers for the same unit share one entry and one fetch.
    /// </summary>
    private readonly Dictionary<OrgUnitCode, OrgUnitCacheEntry> entries = new Dictionary<OrgUnitCode, OrgUnitCacheEntry>();

    private static readonly Logger logger = new Logger(StringTable.Resolve(1922788039));

    private string key;
    private OrgUnitCode installationUnit;
    private OrgUnitCode userUnit;
    private OrgUnitCode scanUnit;

    protected OrgUnitSettingsCache(SettingsStore store, Func<ISettingsClient> clientFactory)
    {
        this.store = store;
        this.clientFactory = clientFactory;
    }

    protected static Logger GetLogWriter()
    {
        return logger;
    }
    protected SettingsStore GetStore()
    {
        return store;
    }
    public virtual void Dispose()
    {
    }

    public string GetKey()
    {
        return key;
    }
    public void SetKey(string value)
    {
        // Setting the same string again does nothing, so OnKeyChanged runs only on a real change.
        if (value != key)
        {
            key = value;
            OnKeyChanged();
        }
    }

    public OrgUnitCode GetInstallationUnit()
    {
        return installationUnit;
    }
    public void SetInstallationUnit(OrgUnitCode value)
    {
        SetUnit(value, ref installationUnit);
    }
    public OrgUnitCode GetUserUnit()
    {
        return userUnit;
    }
    public void SetUserUnit(OrgUnitCode value)
    {
        SetUnit(value, ref userUnit);
    }
    public OrgUnitCode GetScanUnit()
    {
        return scanUnit;
    }
    public void SetScanUnit(OrgUnitCode value)
    {
        SetUnit(value, ref scanUnit);
    }
    private void SetUnit(OrgUnitCode value, ref OrgUnitCode field)
    {
        // The field changes only when the value differs; a new non-null unit gets its entry
        // created, prefetching its values in the background. Null clears the field but leaves the
        // previous unit's entry cached.
        if (value != field)
        {
            field = value;
            if (value != null)
            {
                GetEntry(value);
            }
        }
    }

    public void InvalidateUnits(OrgUnitCode[] units)
    {
        InvalidateUnits(units.AsEnumerable());
    }
    public void InvalidateUnits(IEnumerable<OrgUnitCode> units)
    {
        // A null list is ignored. Entries for the listed units are replaced and fetched again.
        if (units == null)
        {
            return;
        }
        ReplaceEntries(AsyncEnumerableExtensions.WhereHasValue(units));
    }

    /// <summary>
    /// An unknown code yields default(TResult) without any fetch; an unset source unit is logged
    /// and rethrown. Unlike GetResultAsync, stored overrides are not consulted.
    /// </summary>
    public Task<TResult> GetSettingFromSource<TResult>(SettingCode settingCode)
    {
        SettingDefinition definition = SettingDefinition.Find(settingCode);
        if (definition == null)
        {
            return Task.FromResult(default(TResult));
        }
        OrgUnitCode unit;
        try
        {
            unit = ResolveUnit(definition.GetSource(), true);
        }
        catch (InvalidOperationException e)
        {
            GetLogWriter().Warning(e, string.Format(StringTable.Resolve(1922788022), definition.GetSource(), settingCode));
            throw;
        }
        return LoadSetting<TResult>(unit, definition);
    }
    /// <summary>
    /// Takes the unit directly, skipping ResolveUnit, so any unit can be read; its entry is created
    /// on demand if absent.
    /// </summary>
    public Task<TResult> LoadSetting<TResult>(OrgUnitCode unit, SettingCode settingCode)
    {
        SettingDefinition definition = SettingDefinition.Find(settingCode);
        if (definition == null)
        {
            return Task.FromResult(default(TResult));
        }
        return LoadSetting<TResult>(unit, definition);
    }
    private async Task<TResult> LoadSetting<TResult>(OrgUnitCode unit, SettingDefinition definition)
    {
        OrgUnitSettingValue value = await GetSettingValueAsync(unit, definition.GetCode()).ConfigureAwait(false);
        if (value == null)
        {
            // The cast requires the default's runtime type to match TResult, otherwise it throws
            // InvalidCastException.
            return (TResult)definition.GetDefaultValue();
        }
        return await ConvertValueAsync<TResult>(unit, value).ConfigureAwait(false);
    }

    private async Task<TResult> ConvertValueAsync<TResult>(OrgUnitCode unit, OrgUnitSettingValue value)
    {
        // Only a byte[] request for an image-format setting goes through the binary download;
        // every other case converts the fetched value itself.
        if (typeof(TResult) == typeof(byte[]) && SettingExtensions.ToConverter(value) is SettingRule.ImageFormatRule)
        {
            OrgUnitCacheEntry entry = GetEntry(unit);
            object data;
            // With no binary data flagged, null is returned without contacting the server.
            if (value.HasBinaryData)
            {
                // Downloads are cached per setting in the entry, so repeated image reads share one
                // task.
                data = await entry.GetBinaryAsync(value.Setting, clientFactory).ConfigureAwait(false);
            }
            else
            {
                data = null;
            }
            return (TResult)data;
        }
        return SettingExtensions.GetValue<TResult>(value);
    }

    private async Task<OrgUnitSettingValue> GetSettingValueAsync(OrgUnitCode unit, SettingCode settingCode)
    {
        OrgUnitCacheEntry entry = GetEntry(unit);
        OrgUnitSettingValue[] values;
        try
        {
            values = await entry.GetValuesTask().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            GetLogWriter().Warning(e, StringTable.Resolve(1922788084), new object[] { settingCode, unit });
            throw;
        }
        // Returns the first value with this code, or null when the unit has none or the server
        // does not know the unit (it answers null).
        return values?.FirstOrDefault(v => v.Setting == settingCode);
    }

    public async Task<IEnumerable<SettingCode>> GetOverridableSettings()
    {
        List<SettingCode> result = new List<SettingCode>();
        // Only supported-scope definitions are checked, and they are awaited one after another.
        foreach (SettingDefinition definition in SettingDefinition.GetAll().Where(d => d.IsSupportedScope()))
        {
            // Not throwing here means definitions whose source unit is unset are skipped, not
            // reported as errors.
            OrgUnitCode unit = ResolveUnit(definition.GetSource(), false);
            if (unit != null)
            {
                OrgUnitSettingValue value = await GetSettingValueAsync(unit, definition.GetCode()).ConfigureAwait(false);
                // A server value decides by its CanBeOverriden flag; with no value the fallback is
                // IsSupportedScope, always true after the filter above. Example: unit set, server
                // has no value, so the code is added; server value with CanBeOverriden false, so
                // it is left out.
                if (value?.CanBeOverriden ?? definition.IsSupportedScope())
                {
                    result.Add(definition.GetCode());
                }
            }
        }
        return result;
    }

    private void ReplaceEntries(IEnumerable<OrgUnitCode> units)
    {
        AsyncEnumerableExtensions.ForEachPrevious(units, delegate(OrgUnitCode unit)
        {
            // Remove followed by GetEntry drops the old entry and builds a new one that starts a
            // fresh fetch; callers already holding the old entry keep awaiting its task. The
            // nested lock in GetEntry is re-entrant on the same thread.
            lock (this.entries)
            {
                this.entries.Remove(unit);
                this.GetEntry(unit);
            }
        });
    }
    private OrgUnitCacheEntry GetEntry(OrgUnitCode unit)
    {
        lock (entries)
        {
            if (!entries.TryGetValue(unit, out OrgUnitCacheEntry entry))
            {
                entry = new OrgUnitCacheEntry(unit, clientFactory);
                entries.Add(unit, entry);
            }
            return entry;
        }
    }
    /// <summary>
    /// An unknown source always throws ArgumentOutOfRangeException; a null unit throws
    /// InvalidOperationException only when throwIfMissing is true, otherwise null is returned.
    /// </summary>
    private OrgUnitCode ResolveUnit(OrgUnitSource source, bool throwIfMissing)
    {
        OrgUnitCode unit = null;
        switch (source)
        {
            case OrgUnitSource.Installation:
                unit = this.GetInstallationUnit();
                break;
            case OrgUnitSource.User:
                unit = this.GetUserUnit();
                break;
            case OrgUnitSource.Scan:
                unit = this.GetScanUnit();
                break;
            default:
                throw new ArgumentOutOfRangeException(StringTable.Resolve(1922788653));
        }
        if (unit == null && throwIfMissing)
        {
            throw new InvalidOperationException(string.Format(StringTable.Resolve(1922788642), source));
        }
        return unit;
    }

    public async Task<TResult> GetValueAsync<TResult>(SettingCode settingCode)
    {
        SettingResult<TResult> result = await GetResultAsync<TResult>(settingCode).ConfigureAwait(false);
        return result.Value;
    }

    public async Task<SettingResult<TResult>> GetResultAsync<TResult>(SettingCode settingCode)
    {
        // An unknown code gives Empty: default value, null unit, not overridden.
        SettingDefinition definition = SettingDefinition.Find(settingCode);
        if (definition == null)
        {
            return SettingResult<TResult>.Empty;
        }
        OrgUnitCode unit;
        try
        {
            unit = ResolveUnit(definition.GetSource(), true);
        }
        catch (InvalidOperationException e)
        {
            GetLogWriter().Warning(e, string.Format(StringTable.Resolve(1922788022), definition.GetSource(), settingCode));
            throw;
        }
        OrgUnitSettingValue value = await GetSettingValueAsync(unit, settingCode).ConfigureAwait(false);
        if (value == null)
        {
            value = new OrgUnitSettingValue
            {
                Setting = settingCode,
                ValueAsCanonicalString = definition.GetValidator().FormatValue(definition.GetDefaultValue()),
                HasBinaryData = false,
                CanBeOverriden = definition.IsSupportedScope(),
                RetrievedAtUtc = DateTime.UtcNow
            };
        }
        string overrideValue;
        byte[] overrideData;
        string error;
        // Short-circuit order matters: the store is read only for overridable values, and an
        // override that fails validation is ignored, falling through to the server or default
        // value.
        if (value.CanBeOverriden && GetStore().TryLoadSetting(settingCode, out overrideValue, out overrideData) && definition.GetValidator().Validate(overrideValue, out error))
        {
            // For byte[] results the stored binary data is returned as is; otherwise the stored
            // string is parsed by the validator. The unit is still the resolved source unit.
            return SettingResult<TResult>.OfOverridden((TResult)(typeof(TResult) == typeof(byte[]) ? (object)overrideData : definition.GetValidator().ParseValue(overrideValue)), unit);
        }
        TResult converted = await ConvertValueAsync<TResult>(unit, value).ConfigureAwait(false);
        return SettingResult<TResult>.Of(converted, unit);
    }

    public void WriteSetting(SettingCode settingCode, object value, byte[] data)
    {
        SettingDefinition definition = SettingDefinition.Find(settingCode);
        // Unknown codes are silently ignored; the value is stored in its validator-formatted
        // string form. No cache entry is touched, since overrides are read from the store on each
        // GetResultAsync call.
        if (definition == null)
        {
            return;
        }
        GetStore().SaveSetting(settingCode, definition.GetValidator().FormatValue(value), data);
    }

    public void RemoveSetting(SettingCode settingCode)
    {
        // Deletes without checking that the code has a definition.
        GetStore().DeleteSetting(settingCode);
    }

    protected virtual void OnKeyChanged()
    {
    }

    /// <summary>
    /// Holds one unit's fetched values and its binary downloads. The values task is created once
    /// and is read-only, so an entry never refetches; refreshing means replacing the entry.
    /// </summary>
    private sealed class OrgUnitCacheEntry
    {
        private readonly Task<OrgUnitSettingValue[]> valuesTask;
        private readonly Dictionary<SettingCode, Task<byte[]>> binaryTasks = new Dictionary<SettingCode, Task<byte[]>>();
        private readonly OrgUnitCode unit;

        public OrgUnitCacheEntry(OrgUnitCode unit, Func<ISettingsClient> clientFactory)
        {
            this.unit = unit;
            // Starts the server fetch as soon as the entry exists, so creating an entry
            // prefetches. A faulted fetch stays cached and every later read for this unit
            // rethrows it until the unit is invalidated.
            valuesTask = Task.Run(() => LoadValuesAsync(clientFactory));
        }

        public OrgUnitCode GetUnit()
        {
            return unit;
        }

        public Task<OrgUnitSettingValue[]> GetValuesTask()
        {
            return valuesTask;
        }
        public Task<byte[]> GetBinaryAsync(SettingCode settingCode, Func<ISettingsClient> clientFactory)
        {
            // Check-and-add under the lock gives one download per setting; a faulted download
            // stays cached for that setting as long as this entry is used.
            lock (binaryTasks)
            {
                if (!binaryTasks.TryGetValue(settingCode, out Task<byte[]> task))
                {
                    task = Task.Run(() => DownloadBinaryAsync(settingCode, clientFactory));
                    binaryTasks.Add(settingCode, task);
                }
                return task;
            }
        }
        private async Task<OrgUnitSettingValue[]> LoadValuesAsync(Func<ISettingsClient> clientFactory)
        {
            // Each fetch obtains a fresh client from the factory and passes the unit converted to
            // string.
            return await clientFactory().GetOrgUnitSettings((string)GetUnit()).ConfigureAwait(false);
        }
        private async Task<byte[]> DownloadBinaryAsync(SettingCode settingCode, Func<ISettingsClient> clientFactory)
        {
            return await clientFactory().DownloadSetting((string)GetUnit(), settingCode).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Carries a read's value, the unit it was resolved from, and whether a local override supplied
    /// it; only OfOverridden sets IsOverridden.
    /// </summary>
    public struct SettingResult<T>
    {
        public static readonly SettingResult<T> Empty;
        public T Value;
        public OrgUnitCode Unit;
        public bool IsOverridden;

        static SettingResult()
        {
            // Every field ends at its default, so Empty equals default(SettingResult<T>).
            SettingResult<T> empty = default(SettingResult<T>);
            empty.Value = default(T);
            empty.Unit = null;
            empty.IsOverridden = false;
            SettingResult<T>.Empty = empty;
        }
        public static SettingResult<T> FromSource(SettingDefinition definition, OrgUnitCode unit)
        {
            // The definition's default is cast to T and throws if its runtime type differs.
            SettingResult<T> result = new SettingResult<T>
            {
                Value = (T)definition.GetDefaultValue(),
                Unit = unit,
                IsOverridden = false
            };
            return result;
        }
        public static SettingResult<T> Of(T value, OrgUnitCode unit)
        {
            SettingResult<T> result = new SettingResult<T>
            {
                Value = value,
                Unit = unit,
                IsOverridden = false
            };
            return result;
        }
        public static SettingResult<T> OfOverridden(T value, OrgUnitCode unit)
        {
            SettingResult<T> result = new SettingResult<T>
            {
                Value = value,
                Unit = unit,
                IsOverridden = true
            };
            return result;
        }
    }
}
