// Replacement for outside code (SimpleFileBrowser's FileBrowser): written from its callers.
// With no screen, the load dialog asks for a path on the console (read on a background thread)
// and offers only files its selected filter shows: the default filter, else the first one.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public class Filter
        {
            internal readonly string[] extensions; // null: all files

            public Filter(string name, params string[] extensions)
            {
                this.extensions = extensions?.Select(e => e.ToLowerInvariant()).ToArray();
            }
        }

        static List<Filter> filters = new List<Filter> { new Filter("All Files (.*)", null) };
        static string defaultFilter;
        static string[] excludedExtensions = new string[0];

        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters)
        {
            FileBrowser.filters = new List<Filter>(filters);
            if (showAllFilesFilter) FileBrowser.filters.Insert(0, new Filter("All Files (.*)", null));
        }

        public static void SetDefaultFilter(string defaultFilter)
        {
            FileBrowser.defaultFilter = defaultFilter.ToLowerInvariant();
        }

        public static void SetExcludedExtensions(params string[] excludedExtensions)
        {
            FileBrowser.excludedExtensions = excludedExtensions.Select(e => e.ToLowerInvariant()).ToArray();
        }

        // The console dialog has no link panel; like the real one, a link to a missing folder is not added.
        public static bool AddQuickLink(string name, string path, Sprite icon)
        {
            return Directory.Exists(path);
        }

        public static IEnumerator WaitForLoadDialog(bool folderMode, bool allowMultiSelection, string initialPath, string title, string loadButtonText)
        {
            Success = false;
            Result = null;
            TextReader input = System.Console.In;
            Task<string> ask = Task.Run(() => Ask(input, title));
            while (!ask.IsCompleted) yield return null;
            if (ask.Result == null) yield break;
            Result = new[] { Path.GetFullPath(ask.Result) };
            Success = true;
        }

        static string Ask(TextReader input, string title)
        {
            Filter shown = filters.FirstOrDefault(f => f.extensions != null && f.extensions.Contains(defaultFilter)) ?? filters.FirstOrDefault();
            while (true)
            {
                System.Console.WriteLine(title + ": enter a file path (empty line cancels)");
                string path = input.ReadLine();
                if (string.IsNullOrEmpty(path)) return null;
                string ext = Path.GetExtension(path).ToLowerInvariant();
                if (!File.Exists(path)) System.Console.WriteLine("No such file: " + path);
                else if (excludedExtensions.Contains(ext) || (shown?.extensions != null && !shown.extensions.Contains(ext)))
                    System.Console.WriteLine("Not offered by the filters: " + path);
                else return path;
            }
        }
    }
}
