// Stand-in for UnityEngine.PlayerPrefs: values in memory, kept in a file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Keeps integer preferences in a dictionary that is read on first use from a file under
    /// persistentDataPath. Save rewrites the whole file, and Reset drops the dictionary so the next
    /// call reads the file again.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string cFileName = "PlayerPrefs.txt";
        private static Dictionary<string, int> sInts;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, cFileName); }
        }

        /// <summary>Loads the file on first use: one "key TAB value" line per entry, keys escaped.</summary>
        private static void EnsureLoaded()
        {
            if (sInts != null)
            {
                return;
            }
            sInts = new Dictionary<string, int>();
            if (!File.Exists(FilePath))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                int tab = line.LastIndexOf('\t');
                if (tab > 0 && int.TryParse(line.Substring(tab + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                {
                    sInts[Uri.UnescapeDataString(line.Substring(0, tab))] = value;
                }
            }
        }

        public static void SetInt(string key, int value)
        {
            EnsureLoaded();
            sInts[key] = value;
        }

        public static void Save()
        {
            EnsureLoaded();
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> pair in sInts)
            {
                lines.Add(Uri.EscapeDataString(pair.Key) + "\t" + pair.Value.ToString(CultureInfo.InvariantCulture));
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, lines, Encoding.UTF8);
        }

        internal static void Reset()
        {
            sInts = null;
        }
    }
}
