/*
 * Describes a key by a name (a string-table prefix plus a file name) and a salt (the UTF-8 bytes
 * of that file name). Its text, secure-text and byte results are all produced by invoking named
 * entries of a shared resource store, passing this instance along.
 */
using System.IO;
using System.Security;
using System.Text;

internal sealed class KeyDescriptor
{
    private readonly string _name;

    private readonly byte[] _salt;

    private KeyDescriptor(string name, byte[] salt)
    {
        _name = name;
        _salt = salt;
    }

    public static KeyDescriptor FromFile(string path)
    {
        // Only the file-name part is kept, so the same file name in two different folders yields
        // equal name and salt.
        string name = Path.GetFileName(path);
        string qualifiedName = StringTable.Resolve(1922770094) + name;
        var saltData = Encoding.UTF8.GetBytes(name);
        return new KeyDescriptor(qualifiedName, saltData);
    }

    public string GetText()
    {
        return (string)ResourceLoader.GetSharedStore().Invoke(ResourceLoader.GetManifestStream(), "FIo\"nR[]\\4", new object[] { this });
    }

    public SecureString GetSecureText()
    {
        return (SecureString)ResourceLoader.GetSharedStore().Invoke(ResourceLoader.GetManifestStream(), "!k4\\jR[]\\4", new object[] { this });
    }

    private static SecureString GetDefaultSecureText()
    {
        return (SecureString)ResourceLoader.GetSharedStore().Invoke(ResourceLoader.GetManifestStream(), "(\"AbER[]\\4", null);
    }

    public byte[] GetBytes(int length)
    {
        // The requested length is passed to the store together with this descriptor.
        return (byte[])ResourceLoader.GetSharedStore().Invoke(ResourceLoader.GetManifestStream(), "W9p+GR[]\\4", new object[] { this, length });
    }
}
