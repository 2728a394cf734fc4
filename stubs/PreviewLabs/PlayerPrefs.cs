// Stands in for PreviewLabs' PlayerPrefs replacement: string values in memory, saved to a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PreviewLabs
{
    public static class PlayerPrefs
    {
        private const string cFileName = "PreviewLabsPlayerPrefs.txt";

        private static readonly object sLock = new object();
        private static Dictionary<string, string> sValues;

        private static string FilePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, cFileName); }
        }

        // Callers may come from worker threads, so every entry point takes sLock.
        private static void EnsureLoaded()
        {
            if (sValues != null)
            {
                return;
            }
            sValues = new Dictionary<string, string>();
            string path = FilePath;
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    sValues[Uri.UnescapeDataString(line.Substring(0, split))] = Uri.UnescapeDataString(line.Substring(split + 1));
                }
            }
        }

        /// <summary>Writes every value to the file, one escaped key=value a line.</summary>
        private static void Flush()
        {
            var text = new StringBuilder();
            foreach (var pair in sValues)
            {
                text.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value)).Append('\n');
            }
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }

        public static void SetString(string key, string value)
        {
            lock (sLock)
            {
                EnsureLoaded();
                sValues[key] = value ?? string.Empty;
                // Each SetString rewrites the whole file, unlike PreviewLabs' PlayerPrefs, where
                // values stay in memory until its public Flush is called.
                Flush();
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (sLock)
            {
                EnsureLoaded();
                string value;
                return sValues.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void DeleteAll()
        {
            lock (sLock)
            {
                sValues = new Dictionary<string, string>();
                Flush();
            }
        }
    }
}
