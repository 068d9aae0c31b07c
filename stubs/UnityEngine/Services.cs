// Stand-in for Unity's static services: Time (real clock), Input (set by the host), Screen,
// Application, Debug (to Console.Out) and PlayerPrefs (a file under the user's config folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        // Real time between the last two Ticks.
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        /// <summary>
        /// Settable here, unlike Unity, where Input.mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return keysHeld.Contains(key);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 800;
        public static int height { get; private set; } = 600;

        /// <summary>
        /// The fullscreen argument is ignored, and width and height change at once; Unity applies a
        /// resolution change only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whatever system runs the code; Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static void Quit()
        {
            Engine.RequestQuit();
        }

        /// <summary>
        /// Only prints the address; unlike Unity, nothing is opened.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    // Kept in $XDG_CONFIG_HOME (else ~/.config)/unity3d/DefaultCompany/PowerGif/prefs, one
    // "key<TAB>value" a line with \ , tab and line breaks escaped; read on first use.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> data;

        static string FilePath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                return Path.Combine(config, "unity3d", "DefaultCompany", "PowerGif", "prefs");
            }
        }

        static Dictionary<string, string> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, string>();
                if (!File.Exists(FilePath)) return data;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) data[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                }
                return data;
            }
        }

        internal static void Reload()
        {
            data = null;
        }

        public static void SetString(string key, string value)
        {
            Data[key] = value;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Data.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Data[key] = value.ToString();
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Data.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        }

        // Nothing to write when nothing was read or set.
        public static void Save()
        {
            if (data == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in data) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
            File.WriteAllText(FilePath, sb.ToString());
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    c = s[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
