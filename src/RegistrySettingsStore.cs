using System;
using System.Collections.Generic;
using System.Linq;
using Gallabex.Utilities;

/// <summary>
/// Per-section preference store over the current user's registry. Every method that touches the
/// cache locks lockObj; SaveStructValue and LoadEnumValue get the lock through the overloads they
/// call.
/// </summary>
public sealed class RegistrySettingsStore
{
    private readonly string sectionName;
    /// <summary>
    /// Keyed by value name alone, shared by all value types, and held per instance; null when
    /// caching is off. The default comparer is case-sensitive while registry names are not, so
    /// "Zoom" and "zoom" get separate entries. Once a name is cached, registry changes made
    /// elsewhere are not seen, including those made by another instance for the same section.
    /// </summary>
    private readonly Dictionary<string, object> structureCache;
    /// <summary>
    /// Guards structureCache, which is a plain Dictionary. The private cache helpers assume the
    /// caller already holds this lock.
    /// </summary>
    private readonly object lockObj = new object();

    /// <summary>
    /// Initializes a new section for preferences.
    /// </summary>
    /// <param name="sectionName">The name of the section.</param>
    /// <param name="useCache">Whether a structure cache should be used, defaults to true.</param>
    public RegistrySettingsStore(
        string sectionName,
        bool useCache = true)
    {
        this.sectionName = sectionName;
        this.structureCache = useCache
                                ? new Dictionary<string, object>()
                                : null;
    }

    /// <summary>
    /// Returns section name.
    /// </summary>
    public string GetSectionName()
    {
        return this.sectionName;
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveValue(
        string value,
        string valueName)
    {
        // The compare, cache and write steps run under one lock. Without it, two callers saving
        // the same name could both pass the check, or could leave the cache holding one value
        // while the registry holds the other.
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue))
            {
                // Null against null counts as unchanged. Two strings count as unchanged only when
                // string.Equals matches them ordinally, so a difference in case alone still
                // writes.
                if (value == null && cachedValue == null)
                {
                    return false;
                }
                else if (cachedValue is string && string.Equals((string)cachedValue, value))
                {
                    return false;
                }
            }

            // The cache is updated before the registry write, and every typed overload keeps this
            // order. If the write throws, the cache already holds the new value, so a later save
            // of that same value returns false and nothing reaches the registry.
            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreValueForCurrentUser(this.GetFullValueName(valueName), value);
            return true;
        }
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveValue(
        bool value,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is bool && (bool)cachedValue == value)
            {
                return false;
            }

            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreValueForCurrentUser(this.GetFullValueName(valueName), value);
            return true;
        }
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveValue(
        bool? value,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            // A boxed bool? is either null or a plain boxed bool, so an entry cached by the bool
            // overload also matches here. A cached null never matches, so saving null always
            // writes.
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is bool? &&
                (bool?)cachedValue == value)
            {
                return false;
            }

            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreValueForCurrentUser(this.GetFullValueName(valueName), value);
            return true;
        }
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveValue(
        int value,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            // A boxed int is never a long, so a name saved as int and loaded as long, or the
            // reverse, misses the cache.
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is int && (int)cachedValue == value)
            {
                return false;
            }

            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreValueForCurrentUser(this.GetFullValueName(valueName), value);
            return true;
        }
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveValue(
        long value,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is long && (long)cachedValue == value)
            {
                return false;
            }

            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreValueForCurrentUser(this.GetFullValueName(valueName), value);
            return true;
        }
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveValue(
        double value,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            // NaN never equals itself under ==, so saving NaN always writes. 0.0 and -0.0 compare
            // equal, so saving -0.0 after 0.0 is skipped.
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is double && (double)cachedValue == value)
            {
                return false;
            }

            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreValueForCurrentUser(this.GetFullValueName(valueName), value);
            return true;
        }
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveValue(
        DateTime value,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            // DateTime == compares Ticks only. A value that differs from the cached one only in
            // Kind (Utc against Local with the same ticks) counts as unchanged and is not written.
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is DateTime && (DateTime)cachedValue == value)
            {
                return false;
            }

            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreValueForCurrentUser(this.GetFullValueName(valueName), value);
            return true;
        }
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveValue(
        TimeSpan value,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is TimeSpan && (TimeSpan)cachedValue == value)
            {
                return false;
            }

            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreValueForCurrentUser(this.GetFullValueName(valueName), value);
            return true;
        }
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>True if the <paramref name="value"/> was stored.</returns>
    public bool SaveStructValue<T>(
        T value,
        string valueName)
        where T : struct
    {
        // The value goes through ToString and is cached as a string, so it shares the string
        // overload's change check. An enum saved here is stored as its member name, which
        // LoadEnumValue reads back.
        return this.SaveValue(
                   value.ToString(),
                   valueName);
    }

    /// <summary>
    /// Stores the <paramref name="value"/> associated with a specified
    /// <paramref name="valueName"/> in the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="value">The value to store.</param>
    /// <param name="valueName">The name of the value to store.</param>
    public void SaveXmlSerializableValue(
        object value,
        string valueName)
    {
        lock (this.lockObj)
        {
            // No change check is made, so this always writes and reports nothing. The cache keeps
            // the caller's reference, so changing that object later changes what
            // LoadXmlSerializableValue returns from the cache without any registry write.
            this.AddValueToStructureCache(valueName, value);
            RegistryHelper.StoreXmlSerializableValueForCurrentUser(this.GetFullValueName(valueName), value);
        }
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public string LoadValue(
        string defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            // Only a non-null string hit is returned. A cached null, or an entry of another type
            // such as an int saved under the same name, falls through to the registry and is then
            // replaced by the string.
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue is string)
            {
                return (string)cachedValue;
            }

            string result = RegistryHelper.RestoreStringValue(
                                this.GetFullValueName(valueName),
                                defaultValue);
            // The result is cached even when it is defaultValue. A later load of this name returns
            // that first default, not a different defaultValue passed then, until a save replaces
            // the entry.
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public bool LoadValue(
        bool defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is bool)
            {
                return (bool)cachedValue;
            }

            bool result = RegistryHelper.RestoreBooleanValue(
                            this.GetFullValueName(valueName),
                            defaultValue);
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public bool? LoadValue(
        bool? defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            // A cached null is skipped, so a stored null is read from the registry again on every
            // call.
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is bool?)
            {
                return (bool?)cachedValue;
            }

            bool? result = RegistryHelper.RestoreNullableBooleanValue(
                             this.GetFullValueName(valueName),
                             defaultValue);
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public int LoadValue(
        int defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is int)
            {
                return (int)cachedValue;
            }

            int result = RegistryHelper.RestoreInt32Value(
                            this.GetFullValueName(valueName),
                            defaultValue);
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public long LoadValue(
        long defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is long)
            {
                return (long)cachedValue;
            }

            long result = RegistryHelper.RestoreInt64Value(
                            this.GetFullValueName(valueName),
                            defaultValue);
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public double LoadValue(
        double defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is double)
            {
                return (double)cachedValue;
            }

            double result = RegistryHelper.RestoreDoubleValue(
                                this.GetFullValueName(valueName),
                                defaultValue);
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public DateTime LoadValue(
        DateTime defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is DateTime)
            {
                return (DateTime)cachedValue;
            }

            DateTime result = RegistryHelper.RestoreDateTimeValue(
                                this.GetFullValueName(valueName),
                                defaultValue);
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public TimeSpan LoadValue(
        TimeSpan defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue != null && cachedValue is TimeSpan)
            {
                return (TimeSpan)cachedValue;
            }

            TimeSpan result = RegistryHelper.RestoreTimeSpanValue(
                              this.GetFullValueName(valueName),
                              defaultValue);
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Retrieves the enumeration value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public T LoadEnumValue<T>(
        T defaultValue,
        string valueName)
        where T : struct
    {
        // This method takes no lock of its own. LoadValue takes it, and the parse works on the
        // string it returns.
        T result;

        // Enum.TryParse also accepts numeric text such as "7". IsDefined then rejects numbers with
        // no named member and flag combinations that are not themselves members, so both fall back
        // to defaultValue. Both calls throw ArgumentException when T is a struct that is not an
        // enum.
        if (!Enum.TryParse(this.LoadValue(string.Empty, valueName), out result) ||
            !Enum.IsDefined(typeof(T), result))
        {
            result = defaultValue;
        }

        return result;
    }

    /// <summary>
    /// Retrieves the value associated with a specified
    /// <paramref name="valueName"/> from the current user's registry area
    /// ("HKEY_CURRENT_USER\Software\Gallabex\MovementLab\User\Preferences\&lt;section&gt;").
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="defaultValue">A default value that is returned if the value is not found.</param>
    /// <returns>The value associated with <paramref name="valueName"/> or
    /// <paramref name="defaultValue"/> if the value is not found.</returns>
    public TXmlSerializable LoadXmlSerializableValue<TXmlSerializable>(
        TXmlSerializable defaultValue,
        string valueName)
    {
        lock (this.lockObj)
        {
            object cachedValue;
            // A cached null fails the is test, so a stored null is read from the registry again.
            // An entry of another type cached under this name also falls through and is replaced.
            if (this.TryGetValueFromStructureCache(valueName, out cachedValue) &&
                cachedValue is TXmlSerializable)
            {
                return (TXmlSerializable)cachedValue;
            }

            TXmlSerializable result = RegistryHelper.RestoreXmlSerializableValue<TXmlSerializable>(
                                          this.GetFullValueName(valueName),
                                          defaultValue);
            this.AddValueToStructureCache(valueName, result);
            return result;
        }
    }

    /// <summary>
    /// Returns the full name of the value.
    /// </summary>
    /// <param name="valueName">The name of the value to store.</param>
    /// <returns>The full name of the value.</returns>
    private string GetFullValueName(string valueName)
    {
        // Example: section "Display" and name "Zoom" give "User\Preferences\Display\Zoom", which
        // RegistryHelper places below the application key "Software\Gallabex\<AppName>".
        // string.Concat treats a null section as empty, which gives "...Preferences\\Zoom".
        return string.Concat(
                   @"User\Preferences\",
                   this.sectionName,
                   @"\",
                   valueName);
    }

    /// <summary>
    /// Attempts to retrieve a <paramref name="value"/> associated with the
    /// given <paramref name="valueName"/> from structure cache.
    /// </summary>
    /// <param name="valueName">The name of the value to retrieve.</param>
    /// <param name="value">The value if found, otherwise null.</param>
    /// <returns>True if the value was found; otherwise, false.</returns>
    private bool TryGetValueFromStructureCache(
        string valueName,
        out object value)
    {
        // With caching off, every load reads the registry and every save writes to it.
        if (this.structureCache == null)
        {
            value = null;
            return false;
        }

        return this.structureCache.TryGetValue(valueName, out value);
    }

    /// <summary>
    /// Adds a specified <paramref name="value"/> associated with the
    /// given <paramref name="valueName"/> in structure cache.
    /// </summary>
    /// <param name="valueName">The name of the value to store.</param>
    /// <param name="value">The value.</param>
    private void AddValueToStructureCache(
        string valueName,
        object value)
    {
        if (this.structureCache != null)
        {
            this.structureCache[valueName] = value;
        }
    }
}
