/*
 * Creates one ResourcesManager the first time GetSharedStore is called, under its method lock, and
 * each call wraps it in a new CryptoTransform. The manifest stream is cached per thread, so each
 * thread opens its own.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal static class ResourceLoader
  {
    private static ResourcesManager? sharedStore;

    [ThreadStatic]
    private static Stream? manifestStream;

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static CryptoTransform GetSharedStore() 
    {
      if (sharedStore == null)
      {
        sharedStore = new ResourcesManager();
      }
      return new CryptoTransform(sharedStore);
    }

    public static Stream GetManifestStream()
    {
      if (manifestStream == null)
      {
        manifestStream = typeof(ResourceLoader).Assembly.GetManifestResourceStream("e444878fb15a418f97b20e48313a3c17");
      }
      return manifestStream;
    }
  }
