/*
 * Creates numbered .tmp files in one directory and prunes the oldest ones. Enumerate scans for
 * files that match the optional prefix and parses a sequence number from each name. CreateNextFile
 * continues after the highest number found, and DeleteOldFiles keeps only the RetainCount highest
 * numbers. The prefix is read on each call, so changing it switches which files count as belonging
 * to this rotator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

sealed class LogFileRotator
{
    private readonly string _directoryPath;
    private string _filePrefix;
    /// <summary>
    /// DeleteOldFiles skips this many of the newest files. A value of zero or less keeps none,
    /// because LINQ Skip then skips nothing.
    /// </summary>
    private int _retainCount = 10;

    public LogFileRotator(string directoryPath)
    {
        _directoryPath = directoryPath;
    }

    private static readonly Logger _logger = new Logger(typeof(LogFileRotator));

    public int RetainCount()
    {
        return _retainCount;
    }

    public void SetRetainCount(int value)
    {
        _retainCount = value;
    }

    public string FilePrefix()
    {
        return _filePrefix;
    }

    public void SetFilePrefix(string value)
    {
        _filePrefix = value;
    }

    private string FilePrefixPart()
    {
        // A prefix of "trace" gives "trace_", so the search pattern becomes "trace_*.tmp". A null
        // or empty prefix adds nothing.
        if (!string.IsNullOrEmpty(FilePrefix()))
        {
            return FilePrefix() + "_";
        }

        return string.Empty;
    }

    public FileStream CreateNextFile()
    {
        Directory.CreateDirectory(_directoryPath);

        // The cast to long? makes Max return null when there are no files, so numbering starts
        // after 0.
        var sequence = Enumerate().ToArray().Max(a => (long?)a.Item2) ?? 0;

        // The loop makes up to three attempts, each with the next number. A failure on the last
        // attempt is wrapped and rethrown.
        for (var k = 3; k > 0; k--)
        {
            // At long.MaxValue the number wraps back to 1 instead of overflowing.
            sequence = sequence == long.MaxValue ? 1 : (sequence + 1);

            var file = string.Format(CultureInfo.InvariantCulture,
                "{0}{1}{2:00000000000000000000}.tmp",
                FilePrefixPart(), sequence, StringTable.Resolve(1922770572));

            string path = Path.Combine(_directoryPath, file);

            try
            {
                // FileMode.Create overwrites any file with the same name. FileShare.None opens the
                // file exclusively.
                var stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);

                return stream;
            }
            catch (Exception ex)
            {
                if (k == 1)
                {
                    throw new InvalidOperationException("Cannot create a timestamped file.", ex);
                }
            }
        }

        return null;
    }

    public void DeleteOldFiles()
    {
        var files =
            (from pair in Enumerate().ToArray()
             orderby pair.Item2 descending
             select pair.Item1)
                .Skip(RetainCount());

        foreach (var file in files)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex)
            {
                // A file that fails to delete is logged, and the remaining files are still
                // attempted.
                _logger.Info(ex, "Cannot delete file " + Path.GetFileName(file));
            }
        }

    }

    private IEnumerable<Tuple<string, long>> Enumerate()
    {
        IEnumerable<string> files;

        try
        {
            files = Directory.EnumerateFiles(_directoryPath, FilePrefixPart() + "*.tmp");
        }
        catch (DirectoryNotFoundException)
        {
            // A missing directory produces an empty sequence instead of an error.
            yield break;
        }

        var prefixLength = FilePrefixPart().Length;

        foreach (var path in files)
        {
            var fileName = Path.GetFileName(path);

            long sequence;

            // The text between the prefix and the last six characters of the name must parse as
            // plain digits (NumberStyles.None rejects signs and spaces). Names that fail to parse
            // are skipped.
            if (!long.TryParse(fileName.Substring(prefixLength, fileName.Length - prefixLength - 6),
                NumberStyles.None,
                CultureInfo.InvariantCulture,
                out sequence))
            {
                continue;
            }

            yield return Tuple.Create(path, sequence);
        }
    }
}
