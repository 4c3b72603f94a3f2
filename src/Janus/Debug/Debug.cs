using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Janus.Debug
{
    /// <summary>
    /// Named logger that prints "[level] name: message" lines to the console. Levels from least to
    /// most verbose are e, w, i, d and v; the "debug" console command sets which are shown, for
    /// every logger or for the loggers whose name starts with a given prefix.
    /// </summary>
    [ComVisible(true)]
    public class Debug
    {
        private const string LEVELS = "ewidv";
        private const int OFF = -1;

        private static readonly object g_lock = new object();
        private static int g_level = LEVELS.IndexOf('w');
        private static readonly Dictionary<string, int> g_prefixLevels = new Dictionary<string, int>();
        private static readonly Debug g_exceptions = new Debug("Exception");

        private readonly string _name;

        public Debug(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Names the logger after the owner's type; perInstance adds the owner's identity hash, so
        /// each instance logs under a name of its own.
        /// </summary>
        public Debug(object owner, bool perInstance)
            : this(perInstance ? owner.GetType().FullName + "#" + RuntimeHelpers.GetHashCode(owner) : owner.GetType().FullName)
        {
        }

        public void e(string msg) { _print(0, msg); }
        public void w(string msg) { _print(1, msg); }
        public void i(string msg) { _print(2, msg); }
        public void d(string msg) { _print(3, msg); }
        public void v(string msg) { _print(4, msg); }

        public static void LogException(Exception ex)
        {
            g_exceptions.e(ex.ToString());
        }

        /// <summary>
        /// args[0] is the command word: "debug &lt;e|w|i|d|v|off&gt; [logger name prefix]". With no
        /// level the usage and the current level are printed.
        /// </summary>
        public static void ConsoleCommand(string[] args)
        {
            string word = args.Length > 1 ? args[1].ToLower() : "";
            int level = word == "off" ? OFF : (word.Length == 1 && LEVELS.Contains(word) ? LEVELS.IndexOf(word[0]) : -2);
            lock (g_lock)
            {
                if (level < OFF)
                {
                    Console.WriteLine("debug <e|w|i|d|v|off> [logger name prefix]; level is {0}", _levelName(g_level));
                }
                else if (args.Length > 2)
                {
                    g_prefixLevels[args[2]] = level;
                    Console.WriteLine("debug level for {0}* is {1}", args[2], _levelName(level));
                }
                else
                {
                    g_level = level;
                    g_prefixLevels.Clear();
                    Console.WriteLine("debug level is {0}", _levelName(level));
                }
            }
        }

        private static string _levelName(int level)
        {
            return level == OFF ? "off" : LEVELS[level].ToString();
        }

        private void _print(int level, string msg)
        {
            int shown;
            lock (g_lock)
            {
                // The longest matching prefix wins over the global level.
                shown = g_level;
                int longest = -1;
                foreach (KeyValuePair<string, int> pair in g_prefixLevels)
                {
                    if (pair.Key.Length > longest && _name.StartsWith(pair.Key, StringComparison.Ordinal))
                    {
                        shown = pair.Value;
                        longest = pair.Key.Length;
                    }
                }
            }
            if (level <= shown)
            {
                Console.WriteLine("[{0}] {1}: {2}", LEVELS[level], _name, msg);
            }
        }
    }
}
