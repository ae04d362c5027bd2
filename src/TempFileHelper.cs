/*
 * Builds unique paths in the system temp folder and removes old temp files. Every path begins with
 * the same fixed prefix followed by a new GUID, either as a ".tmp" file in the temp root or as a
 * new subfolder holding a named file. DeleteTempFile removes one such file and also removes its
 * folder once the folder is prefixed and holds no files. CleanUpTempFiles sweeps the temp root
 * twice: first ".tmp" files and prefixed folders older than one day, then any file or folder older
 * than thirty days. A folder's age is the newest write time found anywhere inside it.
 */
using System;
using System.IO;
using System.Linq;

internal static class TempFileHelper
{
    private static readonly Logger Log = new Logger("Utl");

    public static string CreateTempFilePath()
    {
        var tmpFolder = Path.GetTempPath();
        var subFolder = "47722248-150d-11e6-9dcb-080027108366_";
        // The file lands directly in the temp root and ends in ".tmp", so the one-day sweep can
        // remove it.
        return Path.Combine(tmpFolder, subFolder + Guid.NewGuid() + ".tmp");
    }

    public static string CreateTempDirectoryFile(string fileName)
    {
        var tmpFolder = Path.GetTempPath();
        var subFolder = "47722248-150d-11e6-9dcb-080027108366_";
        var tmpFolderName = Path.Combine(tmpFolder, subFolder + Guid.NewGuid());
        // Only the folder is created; the returned file path does not exist until a caller writes
        // to it.
        Directory.CreateDirectory(tmpFolderName);
        var tmpFile = Path.Combine(tmpFolderName, fileName);
        return tmpFile;
    }

    public static bool DeleteTempFile(string fileName)
    {
        try
        {
            if (File.Exists(fileName))
                File.Delete(fileName);

            var dir = Path.GetDirectoryName(fileName);
            // For a file made by CreateTempFilePath, dir is the temp root, whose name lacks the
            // prefix, so the root is never removed.
            if (dir != null && Directory.Exists(dir) &&
                Path.GetFileName(dir).StartsWith(subFolderPrefix, StringComparison.InvariantCultureIgnoreCase) &&
                Directory.GetFiles(dir).Length == 0)
            {
                // This delete is not recursive, so a remaining subfolder makes it throw; the catch
                // below then returns false.
                Directory.Delete(dir);
            }
            // Also returns true when neither the file nor the folder existed.
            return true;
        }
        catch (Exception e)
        {
            Log.Warning(e, "Could not delete temp file: " + fileName);
            return false;
        }
    }

    private const string subFolderPrefix = "47722248-150d-11e6-9dcb-080027108366_";

    public static void CleanUpTempFiles()
    {
        try
        {
            var rootTmp = Path.GetTempPath();

            TryDeleteFilesInFolder(rootTmp, "*.tmp", 1d);
            TryDeleteSubFoldersInFolder(rootTmp, subFolderPrefix + "*", 1d);

            // With a null pattern, every file and folder in the temp root is a candidate, but only
            // past thirty days.
            TryDeleteFilesInFolder(rootTmp, null, 30d);
            TryDeleteSubFoldersInFolder(rootTmp, null, 30d);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Could not delete old temp folders and subfolders");
        }
    }

    private static void TryDeleteFilesInFolder(string rootTmp, string searchPatter, double numberOfDays)
    {
        // With one day, a file last written 25 hours ago is at or before the cutoff and is
        // deleted.
        var cutoffDateTime = DateTime.UtcNow.AddDays(-numberOfDays);
        var files = !string.IsNullOrEmpty(searchPatter)
            ? Directory.GetFiles(rootTmp, searchPatter)
            : Directory.GetFiles(rootTmp);
        foreach (var tmpFile in files)
        {
            // The list is taken once, so an entry may be gone by the time the loop reaches it.
            if (File.Exists(tmpFile) && File.GetLastWriteTimeUtc(tmpFile) <= cutoffDateTime)
            {
                try
                {
                    File.Delete(tmpFile);
                    Log.Info("Deleted temp file: " + tmpFile);
                }
                catch (Exception e)
                {
                    // A failure on one file is logged and the loop goes on to the next file.
                    Log.Warning(e, "Could not delete temp file: " + tmpFile);
                }
            }
        }
    }

    private static void TryDeleteSubFoldersInFolder(string rootTmp, string searchPatter, double numberOfDays)
    {
        var cutoffDateTime = DateTime.UtcNow.AddDays(-numberOfDays);
        var subFolders = !string.IsNullOrEmpty(searchPatter)
            ? Directory.GetDirectories(rootTmp, searchPatter)
            : Directory.GetDirectories(rootTmp);
        foreach (var tmpFolder in subFolders)
        {
            if (Directory.Exists(tmpFolder) && GetLastModified(tmpFolder) <= cutoffDateTime)
            {
                try
                {
                    Directory.Delete(tmpFolder, true);
                    Log.Info("Deleted temp folder: " + tmpFolder);
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Could not delete temp folder: " + tmpFolder);
                }
            }
        }
    }

    private static DateTime GetLastModified(string folder)
    {
        var lastModified = Directory.GetLastWriteTimeUtc(folder);
        var files = Directory.GetFiles(folder);
        if (files.Length > 0)
        {
            // The newest file time is taken if it is later than the folder's own write time.
            var lastModifiedChild = files.Max(f => File.GetLastWriteTimeUtc(f));
            if (lastModifiedChild > lastModified)
                lastModified = lastModifiedChild;
        }
        var subFolders = Directory.GetDirectories(folder);
        if (subFolders.Length > 0)
        {
            // Recurses into each subfolder, so a file written an hour ago deep inside keeps the
            // whole tree from being deleted.
            var lastModifiedChild = subFolders.Max(age => GetLastModified(age));
            if (lastModifiedChild > lastModified)
                lastModified = lastModifiedChild;
        }
        return lastModified;
    }
}
