/*
 * Keeps typed values under string keys by turning each into a byte array and handing it, with the
 * key, to the shared store from ResourceLoader. Every typed Store overload ends in Store(string,
 * byte[]); every typed read goes through Retrieve(key, out byte[], out DateTime) and converts the
 * bytes back, returning false when they cannot be read as that type. A null value is stored as a
 * null array, which nullable and reference reads return as null while the non-nullable value reads
 * and RetrieveEnum report false. Read and Clear also open the storage registry key.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;
using Gallabex.Installation;
using Microsoft.Win32;

/// <summary>
/// Stores and retrieves protected values by key.
/// </summary>
public static class SecureStorage {
    /// <summary>
    /// Callers hold this while reading or changing a group of values, so they see it whole.
    /// </summary>
    public static readonly object Lock = new object();

    /// <summary>
    /// The thread-safe Lazy runs LoadKey at most once under concurrent first use and caches any
    /// exception it throws, so a failed load fails every later use.
    /// </summary>
    private static readonly Lazy<byte[]> Key = new Lazy<byte[]>(LoadKey, true);
    private static readonly Encoding TextEncoding = new UTF8Encoding(false);

    public static bool Store(string key, byte[] value) {
        // The key and bytes go to the shared store's cnx call, whose result is unboxed as the
        // success flag.
        var args = new object[] { key, value };
        return (bool)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "AHJBmR[]\\4", args);
    }

    public static bool Store(string key, string value) {
        // Null stays a null array and an empty string an empty one, so Retrieve(string) can tell
        // them apart.
        byte[] bytes = value != null ? TextEncoding.GetBytes(value) : null;
        return Store(key, bytes);
    }

    public static bool Store(string key, SecureString value) {
        if (value == null) {
            return Store(key, (byte[])null);
        }

        var result = false;
        // The bytes are scrambled in place before storing, and Retrieve(SecureString) reverses
        // this with Unscramble; the result is captured in the closure.
        CryptoUtils.WithPlainBytes(value, bytes => {
            ScrambleInPlace(bytes);
            result = Store(key, bytes);
        });
        return result;
    }

    public static bool Store(string key, int value) {
        // BitConverter uses the machine's byte order, so numbers read back correctly only on a
        // machine of the same endianness.
        return Store(key, BitConverter.GetBytes(value));
    }

    public static bool Store(string key, int? value) {
        byte[] bytes = value.HasValue ? BitConverter.GetBytes(value.Value) : null;
        return Store(key, bytes);
    }

    public static bool Store(string key, long value) {
        return Store(key, BitConverter.GetBytes(value));
    }

    public static bool Store(string key, long? value) {
        byte[] bytes = value.HasValue ? BitConverter.GetBytes(value.Value) : null;
        return Store(key, bytes);
    }

    public static bool Store(string key, double value) {
        return Store(key, BitConverter.GetBytes(value));
    }

    public static bool Store(string key, double? value) {
        byte[] bytes = value.HasValue ? BitConverter.GetBytes(value.Value) : null;
        return Store(key, bytes);
    }

    public static bool Store(string key, DateTime value) {
        // ToBinary keeps the DateTimeKind with the ticks, and the DateTime reads restore it
        // through FromBinary.
        return Store(key, BitConverter.GetBytes(value.ToBinary()));
    }

    public static bool Store(string key, DateTime? value) {
        byte[] bytes = value.HasValue ? BitConverter.GetBytes(value.Value.ToBinary()) : null;
        return Store(key, bytes);
    }

    public static bool Store(string key, bool value) {
        return Store(key, BitConverter.GetBytes(value));
    }

    public static bool Store(string key, bool? value) {
        byte[] bytes = value.HasValue ? BitConverter.GetBytes(value.Value) : null;
        return Store(key, bytes);
    }

    public static bool Store(string key, Enum value) {
        // Convert.ToInt32 throws OverflowException for long-based enum values outside the int
        // range; RetrieveEnum reads the same four bytes back.
        return Store(key, BitConverter.GetBytes(Convert.ToInt32(value)));
    }

    public static bool Exists(string key) {
        var args = new object[] { key };
        return (bool)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "1Gt\\nR[]\\4", args);
    }

    public static bool Retrieve(string key, out byte[] value, out DateTime timestamp) {
        // Slots 1 and 2 carry the outputs back and are copied in finally, so the out parameters
        // are set on every path, null and default(DateTime) if left untouched.
        var args = new object[] { key, null, default(DateTime) };
        var store = ResourceLoader.GetSharedStore();
        var stream = ResourceLoader.GetManifestStream();
        try {
            return (bool)store.cnx(stream, "%[*?QR[]\\4", args);
        }
        finally {
            value = (byte[])args[1];
            timestamp = (DateTime)args[2];
        }
    }

    /// <summary>
    /// Yields the timestamp kept with the entry, not a stored DateTime value; Retrieve(key, out
    /// DateTime) reads that.
    /// </summary>
    public static bool RetrieveDateTime(string key, out DateTime timestamp) {
        byte[] value;
        return Retrieve(key, out value, out timestamp);
    }

    public static bool Retrieve(string key, out byte[] value) {
        DateTime timestamp;
        return Retrieve(key, out value, out timestamp);
    }

    public static bool Retrieve(string key, out string value) {
        byte[] bytes;
        if (Retrieve(key, out bytes)) {
            if (bytes == null) {
                value = null;
                return true;
            }
            if (bytes.Length == 0) {
                value = string.Empty;
                return true;
            }
            try {
                value = TextEncoding.GetString(bytes);
                return true;
            }
            catch (ArgumentException) {
            }
        }
        value = null;
        return false;
    }

    public static bool Retrieve(string key, out SecureString value) {
        value = null;
        byte[] bytes;
        if (!Retrieve(key, out bytes)) {
            return false;
        }
        if (bytes == null) {
            return true;
        }
        // An odd count cannot hold whole UTF-16 units, so it fails before a SecureString is built.
        if (bytes.Length % 2 > 0) {
            return false;
        }

        var secure = new SecureString();
        // Each two unscrambled bytes decode as one little-endian UTF-16 char, so 0x41, 0x00 gives
        // 'A'; the unchecked second MoveNext holds because Unscramble keeps the even length. A
        // pair that fails to decode to one char returns false with value null.
        var enumerator = Unscramble(bytes).GetEnumerator();
        while (enumerator.MoveNext()) {
            var pair = new byte[2];
            pair[0] = enumerator.Current;
            enumerator.MoveNext();
            pair[1] = enumerator.Current;
            char[] chars;
            try {
                chars = Encoding.Unicode.GetChars(pair, 0, 2);
            }
            catch (ArgumentException) {
                return false;
            }
            if (chars == null || chars.Length != 1) {
                return false;
            }
            secure.AppendChar(chars[0]);
        }
        secure.MakeReadOnly();
        value = secure;
        return true;
    }

    public static bool Retrieve(string key, out int value) {
        int? stored;
        // A stored null or unreadable bytes give false and 0; the long, double, DateTime and bool
        // overloads follow the same pattern with their own defaults.
        if (Retrieve(key, out stored) && stored.HasValue) {
            value = stored.Value;
            return true;
        }
        value = 0;
        return false;
    }

    public static bool Retrieve(string key, out int? value) {
        byte[] bytes;
        if (Retrieve(key, out bytes)) {
            if (bytes == null) {
                value = null;
                return true;
            }
            try {
                // Only the first four bytes are read, so a longer array succeeds; a shorter or
                // empty one throws an ArgumentException or subclass, which becomes false.
                value = BitConverter.ToInt32(bytes, 0);
                return true;
            }
            catch (ArgumentException) {
            }
        }
        value = null;
        return false;
    }

    public static bool Retrieve(string key, out long value) {
        long? stored;
        if (Retrieve(key, out stored) && stored.HasValue) {
            value = stored.Value;
            return true;
        }
        value = 0L;
        return false;
    }

    public static bool Retrieve(string key, out long? value) {
        byte[] bytes;
        if (Retrieve(key, out bytes)) {
            if (bytes == null) {
                value = null;
                return true;
            }
            try {
                value = BitConverter.ToInt64(bytes, 0);
                return true;
            }
            catch (ArgumentException) {
            }
        }
        value = null;
        return false;
    }

    public static bool Retrieve(string key, out double value) {
        double? stored;
        if (Retrieve(key, out stored) && stored.HasValue) {
            value = stored.Value;
            return true;
        }
        value = 0d;
        return false;
    }

    public static bool Retrieve(string key, out double? value) {
        byte[] bytes;
        if (Retrieve(key, out bytes)) {
            if (bytes == null) {
                value = null;
                return true;
            }
            try {
                value = BitConverter.ToDouble(bytes, 0);
                return true;
            }
            catch (ArgumentException) {
            }
        }
        value = null;
        return false;
    }

    public static bool Retrieve(string key, out DateTime value) {
        DateTime? stored;
        if (Retrieve(key, out stored) && stored.HasValue) {
            value = stored.Value;
            return true;
        }
        value = default(DateTime);
        return false;
    }

    public static bool Retrieve(string key, out DateTime? value) {
        byte[] bytes;
        if (Retrieve(key, out bytes)) {
            if (bytes == null) {
                value = null;
                return true;
            }
            try {
                // FromBinary throws ArgumentException for a value outside the DateTime range,
                // which becomes false.
                long binary = BitConverter.ToInt64(bytes, 0);
                value = DateTime.FromBinary(binary);
                return true;
            }
            catch (ArgumentException) {
            }
        }
        value = null;
        return false;
    }

    public static bool Retrieve(string key, out bool value) {
        bool? stored;
        if (Retrieve(key, out stored) && stored.HasValue) {
            value = stored.Value;
            return true;
        }
        value = false;
        return false;
    }

    public static bool Retrieve(string key, out bool? value) {
        byte[] bytes;
        if (Retrieve(key, out bytes)) {
            if (bytes == null) {
                value = null;
                return true;
            }
            try {
                // Any nonzero first byte reads as true.
                value = BitConverter.ToBoolean(bytes, 0);
                return true;
            }
            catch (ArgumentException) {
            }
        }
        value = null;
        return false;
    }

    public static bool RetrieveEnum<T>(string key, out T value) where T : struct {
        byte[] bytes;
        if (Retrieve(key, out bytes)) {
            try {
                // A stored null throws ArgumentNullException, an ArgumentException, so it gives
                // false here. Enum.ToObject accepts numbers naming no member, and a T that is not
                // an enum throws ArgumentException, also false.
                int number = BitConverter.ToInt32(bytes, 0);
                value = (T)Enum.ToObject(typeof(T), number);
                return true;
            }
            catch (ArgumentException) {
            }
        }
        value = default(T);
        return false;
    }

    /// <summary>
    /// Reads the installation stored under folder, as InstallationRepository.TrySave writes it.
    /// False when the storage key cannot be opened or a field is missing.
    /// </summary>
    public static bool Read(string folder, out InstallationInfo installationInfo) {
        installationInfo = null;
        // Opened read-only just to confirm it is available, then closed before any field is read.
        using (var storageKey = OpenStorageKey(false)) {
            if (storageKey == null) {
                return false;
            }
        }

        long? id;
        string name;
        string orgUnit;
        string orgUnitDisplayName;
        OrgUnitKind orgUnitKind;
        // The first failing field stops the read; a stored null passes for the id and the three
        // strings but not for the kind.
        if (!Retrieve(folder + "/" + FieldNames.Id, out id) ||
            !Retrieve(folder + "/" + FieldNames.Name, out name) ||
            !Retrieve(folder + "/" + FieldNames.OrgUnitParentIds, out orgUnit) ||
            !Retrieve(folder + "/" + FieldNames.OrgUnitDisplayName, out orgUnitDisplayName) ||
            !RetrieveEnum(folder + "/" + FieldNames.OrgUnitKind, out orgUnitKind)) {
            return false;
        }

        installationInfo = new InstallationInfo {
            Id = id,
            Name = name,
            OrgUnit = (OrgUnitCode)orgUnit,
            OrgUnitDisplayName = orgUnitDisplayName,
            OrgUnitKind = orgUnitKind
        };
        return true;
    }

    /// <summary>
    /// Removes every stored value. False when the storage key cannot be opened.
    /// </summary>
    public static bool Clear() {
        // GetValueNames returns an array, so deleting inside the loop does not disturb it. Only
        // values are removed; subkeys stay.
        using (var storageKey = OpenStorageKey(true)) {
            if (storageKey == null) {
                return false;
            }
            foreach (var valueName in storageKey.GetValueNames()) {
                storageKey.DeleteValue(valueName);
            }
        }
        return true;
    }

    private static string ToValueName(string key) {
        var args = new object[] { key };
        return (string)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "OgU^MR[]\\4", args);
    }

    /// <summary>
    /// Each byte is XORed with the key byte at its index modulo the key length, then written as
    /// eight characters, least significant bit first: no-break space for 0, space for 1. A byte
    /// that XORs to 5 becomes space, no-break space, space, then five no-break spaces.
    /// </summary>
    private static string EncodeToWhitespace(byte[] data) {
        if (data == null) {
            return null;
        }

        byte[] key = Key.Value;
        var builder = new StringBuilder(data.Length * 8);
        for (int i = 0; i < data.Length; i++) {
            int bits = data[i] ^ key[i % key.Length];
            for (int bit = 0; bit < 8; bit++) {
                builder.Append(bits % 2 == 0 ? '\u00A0' : ' ');
                bits /= 2;
            }
        }
        return builder.ToString();
    }

    private static bool DecodeFromWhitespace(string text, out byte[] data) {
        if (text == null) {
            data = null;
            return true;
        }
        // Eight characters per byte, so another length, or any other character below, fails with
        // data null.
        if (text.Length % 8 != 0) {
            data = null;
            return false;
        }

        data = new byte[text.Length / 8];
        byte[] key = Key.Value;
        int position = 0;
        for (int i = 0; i < data.Length; i++) {
            int bits = 0;
            // Weights 1 to 128 read the bits in the order they were written; the example above
            // gives 1 + 4 = 5 before the key XOR restores the byte.
            for (int weight = 1; weight < 256; weight *= 2) {
                switch (text[position++]) {
                    case '\u00A0':
                        break;
                    case ' ':
                        bits += weight;
                        break;
                    default:
                        data = null;
                        return false;
                }
            }
            data[i] = (byte)(bits ^ key[i % key.Length]);
        }
        return true;
    }

    private static byte[] Protect(byte[] data) {
        var args = new object[] { data };
        return (byte[])ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "QI).mR[]\\4", args);
    }

    private static bool TryUnprotect(byte[] data, out byte[] plain, out DateTime timestamp) {
        // Same output-slot pattern as Retrieve: plain bytes and timestamp are copied from the
        // argument array in finally.
        var args = new object[] { data, null, default(DateTime) };
        var store = ResourceLoader.GetSharedStore();
        var stream = ResourceLoader.GetManifestStream();
        try {
            return (bool)store.cnx(stream, "BC).ZR[]\\4", args);
        }
        finally {
            plain = (byte[])args[1];
            timestamp = (DateTime)args[2];
        }
    }

    private static void ScrambleInPlace(byte[] data) {
        var args = new object[] { data };
        // The cjj call returns nothing; Store(SecureString) then stores the same array it passed
        // in.
        ResourceLoader.GetSharedStore().cjj(ResourceLoader.GetManifestStream(), "3<5S?R[]\\4", args);
    }

    private static IEnumerable<byte> Unscramble(byte[] data) {
        int position;
        // Each triple comes out reordered as third, first, second, each byte XORed with a fixed
        // constant; bytes the loop does not reach pass unchanged, so output length equals input
        // length.
        for (position = 0; position < data.Length - 3; position += 3) {
            yield return (byte)(data[position + 2] ^ 29);
            yield return (byte)(data[position] ^ 212);
            yield return (byte)(data[position + 1] ^ 113);
        }
        while (position < data.Length) {
            yield return data[position++];
        }
    }

    private static RegistryKey OpenStorageKey(bool writable) {
        var args = new object[] { writable };
        // Read and Clear treat a null key as failure and dispose the key they get.
        return (RegistryKey)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "09;WoR[]\\4", args);
    }

    private static byte[] LoadKey() {
        return (byte[])ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), "m^&FSR[]\\4", null);
    }
}
