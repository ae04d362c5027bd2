/*
 * Persists an MSAL token cache and a last-access timestamp in one file, encrypted with DPAPI for
 * the current user. The cache's before-access hook reloads the file, and its after-access hook
 * writes the file back when the cache reports a change; SetLastAccess also writes. All file work
 * runs under one lock and retries IOExceptions for up to five attempts with a per-instance pause,
 * logging and giving up after the last one. The file holds record 1 with the serialized cache and
 * record 2 with the timestamp.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Identity.Client;

sealed class TokenCacheStore
{
    private static readonly Logger Log = new Logger(StringTable.Resolve(1922804928));

    private readonly string _path;

    private readonly object _pathLock = new object();

    /// <summary>
    /// Random.Next excludes its upper bound, so the pause is 40 to 99 ms and differs between
    /// instances.
    /// </summary>
    private readonly int _pause = new Random().Next(40, 100);

    private readonly TokenCache _tokenCache = new TokenCache();

    private DateTime _token = DateTime.MinValue;

    public TokenCacheStore(string path)
    {
        _path = path;

        _tokenCache.SetBeforeAccess(BeforeAccessNotification);
        _tokenCache.SetAfterAccess(AfterAccessNotification);

        // Any existing file is loaded immediately, so both the cache and the timestamp reflect
        // disk state from construction.
        Read();
    }

    public TokenCache GetCache()
    {
        var result = _tokenCache;
        return result;
    }

    public DateTime GetLastAccess()
    {
        // The file is re-read on every call, so a timestamp written through another store on the
        // same path is picked up.
        Read();

        return _token;
    }

    public void SetLastAccess(DateTime t1)
    {
        // A write happens only when the value actually changes.
        if (t1 != _token)
        {
            _token = t1;

            WriteInternal();
        }
    }

    public void Clear()
    {
        // Only the timestamp is reset in memory; the token cache's contents are left untouched.
        _token = DateTime.MinValue;

        lock (_pathLock)
        {
            var i1 = 1;

            while (true)
            {
                try
                {
                    File.Delete(_path);

                    break;
                }
                catch (IOException t1)
                {
                    // The fifth failed attempt is logged and the loop stops, so the file may
                    // remain. Four pauses occur before that point.
                    if (i1 == 5)
                    {
                        Log.Warning(t1, StringTable.Resolve(1922805540));

                        break;
                    }
                }

                Thread.Sleep(_pause);

                i1++;
            }
        }
    }

    private void BeforeAccessNotification(TokenCacheNotificationArgs tean)
    {
        Read();
    }

    private void AfterAccessNotification(TokenCacheNotificationArgs tean)
    {
        if (_tokenCache.HasStateChanged)
        {
            WriteInternal();
        }
    }

    private void Read()
    {
        lock (_pathLock)
        {
            if (File.Exists(_path))
            {
                var i1 = (byte[]) null;

                var i2 = 1;

                while (true)
                {
                    // A CryptographicException from Unprotect escapes the inner catch and is not
                    // retried. It is logged and the read gives up at once.
                    try
                    {
                        try
                        {
                            i1 = ProtectedData.Unprotect(File.ReadAllBytes(_path), null,
                                DataProtectionScope.CurrentUser);

                            break;
                        }
                        catch (IOException t1)
                        {
                            if (i2 == 5)
                            {
                                Log.Warning(t1, StringTable.Resolve(1922805515));

                                break;
                            }
                        }
                    }
                    catch (CryptographicException t2)
                    {
                        Log.Warning(t2, StringTable.Resolve(1922805515));

                        break;
                    }

                    Thread.Sleep(_pause);

                    i2++;
                }

                // i1 stays null when every attempt fails, and the in-memory state is then kept
                // unchanged.
                if (i1 != null)
                {
                    Deserialize(i1);
                }
            }
        }
    }

    private void Deserialize(byte[] a)
    {
        using var i1 = new MemoryStream(a);

        using (var t1 = new BinaryReader(i1))
        {
            try
            {
                // Record 1 holds the raw cache bytes, sized by the record's length, and record 2
                // holds the timestamp, matching the order Serialize writes them.
                BinaryRecordExtensions.ReadRecord(t1, 1, (reader, record) =>
                {
                    var i2 = reader.ReadBytes(record.Length);

                    _tokenCache.Deserialize(i2);
                });

                BinaryRecordExtensions.ReadRecord(t1, 2, reader => { _token = BinaryExtensions3.ReadDateTime(reader); });
            }
            catch (IOException t2)
            {
                Log.Warning(t2, StringTable.Resolve(1922805619));
            }
            catch (InvalidDataException t3)
            {
                Log.Warning(t3, StringTable.Resolve(1922805619));
            }
            catch (SerializationException t4)
            {
                Log.Warning(t4, StringTable.Resolve(1922805619));
            }
        }
    }

    private void WriteInternal()
    {
        lock (_pathLock)
        {
            // Serialization and encryption happen once, before the loop, so only the file write is
            // retried.
            var i1 = Serialize();

            var i2 = ProtectedData.Protect(i1, null, DataProtectionScope.CurrentUser);

            var i3 = 1;

            while (true)
            {
                try
                {
                    File.WriteAllBytes(_path, i2);

                    // The changed flag is cleared only after a successful write. A failed write
                    // leaves it set, so the next after-access notification tries again.
                    _tokenCache.HasStateChanged = false;

                    break;
                }
                catch (IOException t1)
                {
                    if (i3 == 5)
                    {
                        Log.Warning(t1, StringTable.Resolve(1922805588));

                        break;
                    }
                }

                Thread.Sleep(_pause);

                i3++;
            }
        }
    }

    private byte[] Serialize()
    {
        using (var i1 = new MemoryStream())
        {
            using (var t1 = new BinaryWriter(i1))
            {
                try
                {
                    BinaryRecordExtensions.WriteRecord(t1, 1, writer =>
                    {
                        var bytes = _tokenCache.Serialize();

                        writer.Write(bytes);
                    });

                    BinaryRecordExtensions.WriteRecord(t1, 2, writer => { BinaryExtensions3.WriteDateTime(writer, _token); });
                }
                catch (InvalidDataException t2)
                {
                    // A record failure is logged, and the bytes already in the stream are still
                    // returned and then encrypted by the caller.
                    Log.Warning(t2, StringTable.Resolve(1922805691));
                }

                return i1.ToArray();
            }
        }
    }
}
