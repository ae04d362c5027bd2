/*
 * Finds a content file in the most culture-specific form, trying a country folder, then a language
 * folder, then the plain RootFolder path. GetContentStream asks the application's packaged content
 * for each candidate and returns the first stream found, and GetContentUri looks for each
 * candidate on disk under the entry directory and returns an absolute Uri. Both return null when
 * no candidate matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Resources;

namespace Gallabex.Utilities.Wpf
{
    public class ApplicationContentLoader
    {
        public ApplicationContentLoader(string rootFolder)
        {
            RootFolder = rootFolder;
        }

        public string RootFolder { get; }

        public Stream GetContentStream(string contentPath, CultureInfo culture = null)
        {
            StreamResourceInfo ri = null;

            foreach (var cp in GetContentPaths(contentPath, culture))
            {
                var r = Application.GetContentStream(new Uri(cp, UriKind.Relative));
                // A candidate with no stream is skipped, so the search falls back to the next,
                // less specific path.
                if (r == null) continue;
                ri = r;
                break;
            }

            Stream result = null;
            if (ri != null)
                result = ri.Stream;

            return result;
        }

        public Uri GetContentUri(string contentPath, CultureInfo culture = null)
        {
            string path = null;
            var root = PathHelper.GetEntryDirectory(false);

            foreach (var cp in GetContentPaths(contentPath, culture))
            {
                // If RootFolder is an absolute path, Path.Combine ignores root and uses cp as it
                // stands.
                path = Path.Combine(root, cp);
                if (File.Exists(path))
                {
                    return new Uri(path);
                }
            }

            return null;
        }

        private IEnumerable<string> GetContentPaths(string fileName, CultureInfo culture)
        {
            if (culture == null)
                culture = CultureInfo.CurrentUICulture;

            // Expects names of the form "xx-YY": "en-US" gives "en" and "US", so the candidates
            // are Root\en\US\file, Root\en\file and Root\file. A neutral culture ("en") has no
            // country path, and the invariant culture ("") only Root\file.
            var name = culture.Name;
            if (name.Length > 3)
            {
                var path = Path.Combine(RootFolder, name.Substring(0, 2), name.Substring(3), fileName);
                yield return path;
            }
            if (name.Length >= 2)
            {
                var path = Path.Combine(RootFolder, name.Substring(0, 2), fileName);
                yield return path;
            }
            {
                // This root candidate is yielded for every culture, last, so a missing culture
                // folder still finds the shared file.
                var path = Path.Combine(RootFolder, fileName);
                yield return path;
            }
        }
    }
}
