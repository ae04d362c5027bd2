using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Gallabex.Utilities
{
  /// <summary>
  /// This helper class is used to store and restore state values related to
  /// the Gallabex applications in the Current User or Local Machine area
  /// of the Windows Registry.
  /// 
  /// Stored values normally go into the Current User area (which implicitly
  /// overrides values stored in the Local Machine area). Restoring values
  /// will search for the value in the Current User area and then continue
  /// searching in the Local Machine area, if the value was not found in the
  /// Current User area.
  /// </summary>
  internal static class RegistryHelper
  {
    /// <summary>The general root path for all registry entries of the Gallabex applications.</summary>
    private const string GALLABEX_KEY_NAME = @"\Software\Gallabex\";
    /// <summary>String value used in the registry internally to mark the 'null' value.</summary>
    private const string VALUE_FOR_NULL = "null";
    /// <summary>String value used in the registry internally to mark the 'true' value.</summary>
    private const string VALUE_FOR_TRUE = "yes";
    /// <summary>String value used in the registry internally to mark the 'false' value.</summary>
    private const string VALUE_FOR_FALSE = "no";


    /// <summary>Cached application name, which is used to store and restore values.</summary>
    private static string appName = null;
    /// <summary>Synchronization object used in locks.</summary>
    private static readonly object syncObj = new object();


    /// <summary>
    /// Initializes this class.
    /// </summary>
    static RegistryHelper()
    {
      // initialize default application name from entry application
      // assembly, assembly's title attribute or process name
      Assembly asm = Assembly.GetEntryAssembly();
      // The first non-blank choice wins: title attribute, then assembly name, then process name.
      // The entry assembly can be null, for example when it is called from unmanaged code.
      if ((asm != null) &&
          (asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false) is object[] attrs) &&
          attrs.Any() && (attrs.First() is AssemblyTitleAttribute title) &&
          !string.IsNullOrWhiteSpace(title.Title))
      {
        // set the name of this software from the assembly attribute
        AppName = title.Title;
      }
      else if ((asm != null) && ((AppName = asm.GetName().Name) != null)
               && (AppName.Trim() != string.Empty))
      { // fallback: set the name of this software from the assembly
      }
      else
      {
        // fallback: determine from process
        AppName = Process.GetCurrentProcess().ProcessName;
      }
    }


    /// <summary>
    /// This static property contains the currently set application name
    /// for registry operations. Setting this name to application specific
    /// allows to store values per application independent of each other.
    /// </summary>
    public static string AppName
    {
      get
      {
        // Every registry path is built from this value, so changing it while reading or writing
        // moves subsequent operations to a different application key.
        lock (syncObj)
        {
          return appName;
        }
      }
      set
      {
        lock (syncObj)
        {
          appName = value;
        }
      }
    }


    /// <summary>
    /// Returns the fully qualified registry key name from given
    /// human readable sub key (may be null).
    /// </summary>
    /// <param name="subKey">Human readable sub key (may be null) for current application.</param>
    /// <param name="root">Root key of current application used to store and restore registry values.</param>
    private static string GetKeyName(RegistryKey root, string subKey)
    {
      // Registry.SetValue and Registry.GetValue require the full path to begin with a root name.
      // An example result is "HKEY_CURRENT_USER\Software\Gallabex\MyApp\Window". The constant
      // already supplies the backslashes around AppName.
      StringBuilder sb = new StringBuilder();
      // add base root path for all gallabex software
      sb.Append(root.Name);
      sb.Append(GALLABEX_KEY_NAME);
      // add application specific sub registry key
      sb.Append(AppName);
      // add custom sub registry key
      if (!string.IsNullOrEmpty(subKey))
      {
        // The separator is added only when a sub key exists, so an empty sub key from a leading
        // backslash adds no trailing backslash.
        sb.Append('\\');
        sb.Append(subKey);
      }
      return sb.ToString();
    }


    /// <summary>
    /// Splits given fully qualified value name into subKey and valueName.
    /// </summary>
    /// <param name="name">Fully qualified value name, ie. subKey + '\\' + valueName.</param>
    /// <param name="subKey">See `name`.</param>
    /// <param name="valueName">See `name`.</param>
    private static void SplitRegistryName(string name, out string subKey, out string valueName)
    {
      // A null or empty name is passed through unchanged as the value name, so it addresses the
      // default value of the application key.
      subKey = null;
      valueName = name;
      // check for user provided sub registry key
      if ((name != null) && (name != string.Empty))
      {
        // Only the last backslash separates the value name. For "Layout\Main\Width", subKey is
        // "Layout\Main" and valueName is "Width". A name without a backslash has no sub key, and a
        // trailing backslash gives an empty value name, which addresses the key's default value.
        int index = name.LastIndexOf('\\');
        if (index >= 0)
        {
          // extract user provided sub registry key
          subKey = name.Substring(0, index);
          valueName = name.Substring(index + 1);
        }
      }
    }


    /// <summary>
    /// Stores a registry value (default kind given registry type) in
    /// registry at given location name for current application.
    /// </summary>
    /// <param name="root">The registry root to store the value.</param>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    /// <param name="valueKind">Kind of this value as its saved in the registry.</param>
    private static void StoreValue(RegistryKey root, string name, object value,
                                   RegistryValueKind valueKind)
    {
      // extract value name and sub key from given name (may be no sub key)
      string subKey, valueName;
      // Writes always target the Current User area, whatever root is passed.
      SplitRegistryName(name, out subKey, out valueName);
      // store value in current user area of registry - all values implicitly
      // override values stored in the local machine area of the registry
      Registry.SetValue(GetKeyName(Registry.CurrentUser, subKey), valueName, value, valueKind);
    }

    /// <summary>
    /// Restore the registry value recognized by its given name.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    private static object RestoreValue(string name)
    {
      // extract value name and sub key from given name (may be no sub key)
      string subKey, valueName;
      // Both lookups pass null as the default, so a missing key and a missing value both give null
      // and the ?? moves on to the Local Machine area. A value present in Current User, even an
      // empty string, always wins.
      SplitRegistryName(name, out subKey, out valueName);

      // restore value from current user area of registry - local values always override values
      // stored in the local machine area of the registry
      return Registry.GetValue(GetKeyName(Registry.CurrentUser, subKey), valueName, null) ??
             Registry.GetValue(GetKeyName(Registry.LocalMachine, subKey), valueName, null);
    }

    /// <summary>
    /// Stores a string value in registry at given location name for current application.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store (may be null, will be stored as empty string then).</param>
    public static void StoreValueForCurrentUser(string name, string value)
    {
      // Null is written as an empty string, so a later RestoreStringValue returns "" rather than
      // its default value.
      StoreValue(Registry.CurrentUser, name, value ?? string.Empty, RegistryValueKind.String);
    }

    /// <summary>
    /// Tries to restore the registry value recognized by its given name and returns
    /// the default value (may be null) if its not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">Default value to return if name is not present in registry (may be null).</param>
    public static string RestoreStringValue(string name, string defaultValue)
    {
      object value = RestoreValue(name);
      // Values of non-string kinds are returned as text, so a DWORD 42 becomes "42".
      return value == null ? defaultValue : value.ToString();
    }


    /// <summary>
    /// Stores a boolean value in registry at given location name for current application.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    public static void StoreValueForCurrentUser(string name, bool value)
    {
      string valueString = value ? VALUE_FOR_TRUE : VALUE_FOR_FALSE;
      StoreValue(Registry.CurrentUser, name, valueString, RegistryValueKind.String);
    }

    /// <summary>
    /// Stores a Nullable&lt;bool&gt; value in registry at given location name for current application.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    public static void StoreValueForCurrentUser(string name, bool? value)
    {
      string valueString = !value.HasValue ? VALUE_FOR_NULL : (value.Value ? VALUE_FOR_TRUE : VALUE_FOR_FALSE);
      StoreValue(Registry.CurrentUser, name, valueString, RegistryValueKind.String);
    }

    /// <summary>
    /// Tries to restore the registry value recognized by its given name and returns
    /// the default value if its not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">Default value to return if name is not present in registry.</param>
    public static bool RestoreBooleanValue(string name, bool defaultValue)
    {
      object value = RestoreValue(name);
      if (value == null)
        return defaultValue;

      string valueString = value as string;
      if (valueString != null)
      {
        // The comparison is case-insensitive, so "YES" and "No" are also accepted.
        if (valueString.Equals(VALUE_FOR_TRUE, StringComparison.InvariantCultureIgnoreCase))
          return true;
        if (valueString.Equals(VALUE_FOR_FALSE, StringComparison.InvariantCultureIgnoreCase))
          return false;
      }

      try
      {
        // This fallback accepts "True"/"False" text and numeric kinds, where any nonzero value
        // means true. Text such as "1" or "null" throws and yields the default value.
        return Convert.ToBoolean(value);
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// Tries to restore the registry value recognized by its given name and returns
    /// the default value if its not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">Default value to return if name is not present in registry.</param>
    public static bool? RestoreNullableBooleanValue(string name, bool? defaultValue)
    {
      object value = RestoreValue(name);
      if (value == null)
        return defaultValue;

      string valueString = value as string;
      if (valueString != null)
      {
        // The stored "null" marker returns null even when defaultValue is not null. Only a missing
        // value returns the default.
        if (valueString.Equals(VALUE_FOR_NULL, StringComparison.InvariantCultureIgnoreCase))
          return default(bool?);
        if (valueString.Equals(VALUE_FOR_TRUE, StringComparison.InvariantCultureIgnoreCase))
          return new bool?(true);
        if (valueString.Equals(VALUE_FOR_FALSE, StringComparison.InvariantCultureIgnoreCase))
          return new bool?(false);
      }

      try
      {
        return new bool?(Convert.ToBoolean(value));
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }


    /// <summary>
    /// Stores a 32 bit signed integer value in registry at given location name for current application.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    public static void StoreValueForCurrentUser(string name, int value)
    {
      StoreValue(Registry.CurrentUser, name, value, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Tries to restore the registry value recognized by its given name and returns
    /// the default value if its not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">The default value to return if name is not present in the registry.</param>
    public static int RestoreInt32Value(string name, int defaultValue)
    {
      object value = RestoreValue(name);
      if (value == null)
        return defaultValue;

      try
      {
        // A stored QWORD outside the Int32 range throws OverflowException, and the default is
        // returned. Numeric text is parsed with the current culture.
        return Convert.ToInt32(value);
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }


    /// <summary>
    /// Stores a 64 bit signed integer value in registry at given location name for current application.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    public static void StoreValueForCurrentUser(string name, long value)
    {
      StoreValue(Registry.CurrentUser, name, value, RegistryValueKind.QWord);
    }

    /// <summary>
    /// Tries to restore the registry value recognized by its given name and returns
    /// the default value if its not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">The default value to return if name is not present in the registry.</param>
    public static long RestoreInt64Value(string name, long defaultValue)
    {
      object value = RestoreValue(name);
      if (value == null)
        return defaultValue;

      try
      {
        return Convert.ToInt64(value);
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }


    /// <summary>
    /// Stores a date-time value in registry at given location name for current application.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    public static void StoreValueForCurrentUser(string name, DateTime value)
    {
      // ToBinary keeps the DateTimeKind. Local times are converted to UTC for storage and
      // converted back to the current local zone by FromBinary.
      StoreValue(Registry.CurrentUser, name, value.ToBinary(), RegistryValueKind.QWord);
    }

    /// <summary>
    /// Tries to restore the registry value recognized by its given name and returns
    /// the default value if its not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">The default value to return if name is not present in the registry.</param>
    public static DateTime RestoreDateTimeValue(string name, DateTime defaultValue)
    {
      object value = RestoreValue(name);
      if (value == null)
        return defaultValue;

      try
      {
        return DateTime.FromBinary(Convert.ToInt64(value));
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }


    /// <summary>
    /// Stores a time-span value in registry at given location name for current application.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    public static void StoreValueForCurrentUser(string name, TimeSpan value)
    {
      // The duration is stored as 100-nanosecond ticks; one second is 10,000,000.
      StoreValue(Registry.CurrentUser, name, value.Ticks, RegistryValueKind.QWord);
    }

    /// <summary>
    /// Tries to restore the registry value recognized by its given name and returns
    /// the default value if its not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">The default value to return if name is not present in the registry.</param>
    public static TimeSpan RestoreTimeSpanValue(string name, TimeSpan defaultValue)
    {
      object value = RestoreValue(name);
      if (value == null)
        return defaultValue;

      try
      {
        // Any integer kind, or numeric text, that fits in Int64 is accepted as ticks.
        return TimeSpan.FromTicks(Convert.ToInt64(value));
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }


    /// <summary>
    /// Stores a double value in registry at given location name for current application.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    public static void StoreValueForCurrentUser(string name, double value)
    {
      // The raw IEEE bit pattern is stored as a QWORD, so every double round-trips exactly,
      // including NaN and infinities; 1.0 is stored as 0x3FF0000000000000 (4607182418800017408).
      StoreValue(Registry.CurrentUser, name, BitConverter.DoubleToInt64Bits(value), RegistryValueKind.QWord);
    }

    /// <summary>
    /// Tries to restore the registry value recognized by its given name and returns
    /// the default value if its not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">The default value to return if name is not present in the registry.</param>
    public static double RestoreDoubleValue(string name, double defaultValue)
    {
      object value = RestoreValue(name);
      if (value == null)
        return defaultValue;

      try
      {
        // The stored integer is reinterpreted as bits, not converted as a number, so only values
        // written by the double overload come back meaningful. A DWORD 1 would read back as about
        // 4.9E-324.
        return BitConverter.Int64BitsToDouble(Convert.ToInt64(value));
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }


    /// <summary>
    /// Stores an XML serializable object as an XML string value in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="value">Value to store.</param>
    public static void StoreXmlSerializableValueForCurrentUser(string name, object value)
    {
      string serializedString = null;
      if (value != null)
      {
        var stringBuilder = new StringBuilder();
        using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder))
        {
          // This serializes with the runtime type, while restoring uses the generic type argument.
          // An object of a derived type may therefore fail to restore and yield the default value.
          XmlSerializer serializer = new XmlSerializer(value.GetType());
          serializer.Serialize(xmlWriter, value);
        }
        // This is read only after the using block has disposed the writer, which flushes the
        // buffered XML into the builder.
        serializedString = stringBuilder.ToString();
      }

      StoreValueForCurrentUser(name, serializedString);
    }

    /// <summary>
    /// Restores an XML serializable object which was previously stored in the registry as
    /// XML string value, the default value is used if the given name is not present in the registry.
    /// </summary>
    /// <param name="name">Fully qualified name of the value (including subkeys).</param>
    /// <param name="defaultValue">The default value to return if name is not present in the registry.</param>
    public static TXmlSerializable RestoreXmlSerializableValue<TXmlSerializable>(string name, TXmlSerializable defaultValue)
    {
      TXmlSerializable restoredObject = defaultValue;

      // A null object was written as an empty string, which is not null here. Deserializing it
      // throws InvalidOperationException, which is caught below, so the caller still gets
      // defaultValue.
      string serializedString = RestoreStringValue(name, null);
      if (serializedString != null)
      {
        // XmlReader.Create does not parse yet, so malformed XML only surfaces inside Deserialize
        // within the try.
        using (var reader = XmlReader.Create(new StringReader(serializedString)))
        {
          try
          {
            // Constructing the serializer for an unsupported type also throws
            // InvalidOperationException, so that case falls back to defaultValue too. Any other
            // exception type propagates to the caller.
            XmlSerializer deserializer = new XmlSerializer(typeof(TXmlSerializable));
            restoredObject = (TXmlSerializable)deserializer.Deserialize(reader);
          }
          catch (InvalidOperationException)
          {
            // there seems to be an error while deserializing
          }
        }
      }

      return restoredObject;
    }


    /// <summary>
    /// Tries to find the command line to open documents of give type.
    /// The returned string is usually in form of a command targeting the Windows explorer
    /// to cause it open a document of given type like this: `cmd /c start "" "%1"`
    /// </summary>
    /// <param name="documentType">The extension describing the type of the document (like .txt for text document).</param>
    /// <returns>The command line to open the document of given type</returns>
    public static string GetDocumentOpenCommand(string documentType)
    {
      // try to load the command in registry
      using (RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(documentType + @"\shell\open\command"))
      {
        // GetValue(null) reads the key's unnamed default value. When the key exists but has no
        // default value, Convert.ToString returns an empty string, not null. Null is returned only
        // when the key itself is missing.
        return registryKey != null ? Convert.ToString(registryKey.GetValue(null)) : null;
      }
    }
  }
}
