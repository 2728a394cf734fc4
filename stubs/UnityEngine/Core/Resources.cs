// Stand-in for UnityEngine.Resources and TextAsset: text files under Assets/Resources, silent clips for the blank sound files there, and the host's prefab templates.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Serves Resources paths from two sources: prefab templates registered by the host and matched
    /// without regard to case, and files found by walking the Assets/Resources folders without
    /// regard to case, skipping .meta files. Load tries a template first, returning it or one of
    /// its components, then a file read as a TextAsset, then a silent AudioClip for a matching
    /// sound file. TextAsset decodes its bytes only when text is first read, honouring UTF-8 and
    /// UTF-16 byte-order marks.
    /// </summary>
    public class TextAsset : Object
    {
        private readonly byte[] mBytes;
        private string mText;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            mText = text ?? "";
            mBytes = Encoding.UTF8.GetBytes(mText);
        }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            mBytes = bytes;
        }

        public string text
        {
            get
            {
                if (mText == null)
                {
                    mText = DecodeText(mBytes);
                }
                return mText;
            }
        }

        public byte[] bytes
        {
            get { return mBytes; }
        }

        public override string ToString()
        {
            return text;
        }

        private static string DecodeText(byte[] data)
        {
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            {
                return Encoding.UTF8.GetString(data, 3, data.Length - 3);
            }
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
            {
                return Encoding.Unicode.GetString(data, 2, data.Length - 2);
            }
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
            {
                return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
            }
            return Encoding.UTF8.GetString(data);
        }
    }

    public static class Resources
    {
        internal static string sRoot = Path.Combine(Path.GetFullPath("Assets"), "Resources");
        private static readonly Dictionary<string, GameObject> sTemplates = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        // ---- stand-in calls for the host ----

        /// <summary>A new GameObject kept out of the live scene (never woken or updated); build a template under it.</summary>
        public static GameObject NewTemplate(string name)
        {
            return GameObject.CreateOutOfScene(name);
        }

        /// <summary>Registers a prefab template under a Resources path ("Prefabs/HUD"); a live object is taken out of the scene.</summary>
        public static void AddTemplate(string path, GameObject template)
        {
            if (!template.mIsTemplate)
            {
                template.SetTemplateRecursive(true);
                template.RefreshActive();
            }
            sTemplates[Normalize(path)] = template;
        }

        internal static void Reset()
        {
            sTemplates.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            string key = Normalize(path);
            if (sTemplates.TryGetValue(key, out GameObject template) && !template.mDestroyed)
            {
                if (systemTypeInstance.IsInstanceOfType(template))
                {
                    return template;
                }
                if (typeof(Component).IsAssignableFrom(systemTypeInstance))
                {
                    return template.GetComponent(systemTypeInstance);
                }
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(key);
                if (file != null)
                {
                    return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
                }
            }
            if (systemTypeInstance == typeof(AudioClip) && FindFile(key) != null)
            {
                // sound files are blank placeholders: the clip is silent
                return new AudioClip { name = Path.GetFileName(key) };
            }
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // In this stub the asset is loaded synchronously, so the request is already complete
            // when it is returned, whereas Unity loads in the background over later frames.
            ResourceRequest request = new ResourceRequest();
            request.mAsset = Load(path, typeof(T));
            request.Complete();
            return request;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return (T[])LoadAll(path, typeof(T));
        }

        /// <summary>Every asset in the folder 'path' (and below) of the given type: text files and templates.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string key = Normalize(path);
            List<Object> found = new List<Object>();
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string dir = FindDirectory(key);
                if (dir != null)
                {
                    List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                    files.Sort(StringComparer.Ordinal);
                    foreach (string file in files)
                    {
                        if (!file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                        {
                            found.Add(new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file)));
                        }
                    }
                }
                else
                {
                    string file = FindFile(key);
                    if (file != null)
                    {
                        found.Add(new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file)));
                    }
                }
            }
            string prefix = key.Length == 0 ? "" : key + "/";
            foreach (KeyValuePair<string, GameObject> pair in sTemplates)
            {
                if ((pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase)) && !pair.Value.mDestroyed)
                {
                    if (systemTypeInstance.IsInstanceOfType(pair.Value))
                    {
                        found.Add(pair.Value);
                    }
                    else if (typeof(Component).IsAssignableFrom(systemTypeInstance) && pair.Value.GetComponent(systemTypeInstance) != null)
                    {
                        found.Add(pair.Value.GetComponent(systemTypeInstance));
                    }
                }
            }
            return Object.ToTypedArray(found, systemTypeInstance);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return (T[])FindObjectsOfTypeAll(typeof(T));
        }

        /// <summary>Every object not destroyed, including inactive ones and templates.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (Object o in Object.AllObjects())
            {
                if (type.IsInstanceOfType(o))
                {
                    found.Add(o);
                }
            }
            return Object.ToTypedArray(found, type);
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // In this stub nothing is unloaded and the operation is already complete when it is
            // returned, whereas Unity frees unused assets asynchronously.
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        // ---- files ----

        private static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        /// <summary>Walks the folders case-insensitively, as the engine's Resources paths are.</summary>
        private static string FindDirectory(string key)
        {
            if (!Directory.Exists(sRoot))
            {
                return null;
            }
            string current = sRoot;
            if (key.Length == 0)
            {
                return current;
            }
            foreach (string part in key.Split('/'))
            {
                string next = null;
                foreach (string d in Directory.GetDirectories(current))
                {
                    if (string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase))
                    {
                        next = d;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        /// <summary>The file "path.&lt;any extension&gt;" under the Resources root, or null.</summary>
        private static string FindFile(string key)
        {
            int slash = key.LastIndexOf('/');
            string dir = FindDirectory(slash < 0 ? "" : key.Substring(0, slash));
            if (dir == null)
            {
                return null;
            }
            string baseName = slash < 0 ? key : key.Substring(slash + 1);
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (string.Equals(Path.GetFileNameWithoutExtension(f), baseName, StringComparison.OrdinalIgnoreCase))
                {
                    return f;
                }
            }
            return null;
        }
    }
}
