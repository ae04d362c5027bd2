/*
 * Extension methods that write and read values on BinaryWriter and BinaryReader in matching pairs.
 * Enums go out as fixed-width integers, TimeSpan and DateTime as tick counts, and optional
 * strings, structs and objects sit behind a leading bool presence flag. Each Read method consumes
 * exactly what its Write partner emits, so a stream can only be read back if the reader calls the
 * partners in the same order the writer did. The flag helpers hand the payload to a
 * caller-supplied delegate, and the reading delegate must consume what the writing delegate wrote.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal static class BinaryExtensions3 {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteInt32Value<T>(this BinaryWriter writer, T value) where T : struct, IConvertible {
        writer.Write(value.ToInt32(null));
    }
    public static T ReadEnumInt32<T>(this BinaryReader reader, bool validate) where T : struct, IConvertible {
        // Enum.IsDefined needs the boxed value's type to match T's underlying type, so this
        // overload fits enums backed by int. The same boxed int is then unboxed directly into T.
        object raw = reader.ReadInt32();
        if (validate && !Enum.IsDefined(typeof(T), raw)) {
            throw new InvalidDataException(string.Format(StringTable.Resolve(1922791224), raw, typeof(T)));
        }
        return (T)raw;
    }
    /// <summary>
    /// Four bytes are always consumed, even when the number is rejected. Any number that is not a
    /// named member of T yields fallback: reading 7 for an enum with members 0 and 1 returns
    /// fallback.
    /// </summary>
    public static T ReadEnumInt32<T>(this BinaryReader reader, T fallback) where T : struct, IConvertible {
        object raw = reader.ReadInt32();
        T result;
        if (!Enum.IsDefined(typeof(T), raw)) {
            result = fallback;
        } else {
            result = (T)raw;
        }
        return result;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteInt16Value<T>(this BinaryWriter writer, T value) where T : struct, IConvertible {
        writer.Write(value.ToInt16(null));
    }
    public static T ReadEnumInt16<T>(this BinaryReader reader, bool validate) where T : struct, IConvertible {
        // Same as the Int32 variant but consumes two bytes, so T's underlying type must be short
        // for the check and the cast to match.
        object raw = reader.ReadInt16();
        if (validate && !Enum.IsDefined(typeof(T), raw)) {
            throw new InvalidDataException(string.Format(StringTable.Resolve(1922791224), raw, typeof(T)));
        }
        return (T)raw;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteByteValue<T>(this BinaryWriter writer, T value) where T : struct, IConvertible {
        writer.Write(value.ToByte(null));
    }
    public static T ReadEnumByte<T>(this BinaryReader reader, bool validate) where T : struct, IConvertible {
        // Consumes one byte, so T's underlying type must be byte.
        object raw = reader.ReadByte();
        if (validate && !Enum.IsDefined(typeof(T), raw)) {
            throw new InvalidDataException(string.Format(StringTable.Resolve(1922791224), raw, typeof(T)));
        }
        return (T)raw;
    }
    /// <summary>
    /// Layout is a bool flag followed by the length-prefixed string only when non-null. A null
    /// costs one byte and stays distinct from an empty string.
    /// </summary>
    public static void WriteNullableString(this BinaryWriter writer, string value) {
        bool hasValue = value != null;
        writer.Write(hasValue);
        if (hasValue) {
            writer.Write(value);
        }
    }
    public static string ReadNullableString(this BinaryReader reader) {
        string value;
        if (!reader.ReadBoolean()) {
            value = null;
        } else {
            value = reader.ReadString();
        }
        return value;
    }
    /// <summary>
    /// The flag is written even when writeValue is not called, because ReadNullable uses it to
    /// decide whether to invoke its own delegate.
    /// </summary>
    public static void WriteNullable<T>(this BinaryWriter writer, T? value, Action<BinaryWriter, T> writeValue) where T : struct {
        writer.Write(value.HasValue);
        if (value.HasValue) {
            writeValue(writer, value.Value);
        }
    }
    public static T? ReadNullable<T>(this BinaryReader reader, Func<BinaryReader, T> readValue) where T : struct {
        T? value;
        if (!reader.ReadBoolean()) {
            value = null;
        } else {
            value = readValue(reader);
        }
        return value;
    }
    /// <summary>
    /// Same flag layout as WriteNullable, applied to reference types.
    /// </summary>
    public static void WriteObject<T>(this BinaryWriter writer, T value, Action<BinaryWriter, T> writeValue) where T : class {
        writer.Write(value != null);
        if (value != null) {
            writeValue(writer, value);
        }
    }
    public static T ReadObject<T>(this BinaryReader reader, Func<BinaryReader, T> readValue) where T : class {
        T value;
        if (!reader.ReadBoolean()) {
            value = null;
        } else {
            value = readValue(reader);
        }
        return value;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteTimeSpan(this BinaryWriter writer, TimeSpan value) {
        writer.Write(value.Ticks);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static TimeSpan ReadTimeSpan(this BinaryReader reader) {
        return new TimeSpan(reader.ReadInt64());
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteDateTime(this BinaryWriter writer, DateTime value) {
        writer.Write(value.Ticks);
        // Kind follows the ticks as an Int32, making each DateTime twelve bytes.
        WriteInt32Value(writer, value.Kind);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static DateTime ReadDateTime(this BinaryReader reader) {
        // C# evaluates arguments left to right, so the ticks are read before the kind, matching
        // the write order. Passing false accepts any stored kind number without checking it.
        return new DateTime(reader.ReadInt64(), ReadEnumInt32<DateTimeKind>(reader, false));
    }
}
