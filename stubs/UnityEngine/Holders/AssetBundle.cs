// Stand-in for UnityEngine.AssetBundle: a bundle here is a zip file whose entries are the assets ("assets/path/name.ext"); text and images load from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle mBundle;

        public AssetBundle assetBundle
        {
            get { return mBundle; }
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object mAsset;

        public Object asset
        {
            get { return mAsset; }
        }
    }

    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> sLoaded = new List<AssetBundle>();

        // Lower-case entry path -> the entry's bytes.
        private readonly Dictionary<string, byte[]> mEntries = new Dictionary<string, byte[]>();

        private AssetBundle()
        {
        }

        /// <summary>Reads a zip bundle; null (with an error logged) when the file is missing or not a bundle.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return LoadFromMemory(File.ReadAllBytes(path), path);
        }

        private static AssetBundle LoadFromMemory(byte[] binary, string source)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileName(source);
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/"))
                        {
                            continue;
                        }
                        using (Stream s = entry.Open())
                        {
                            MemoryStream ms = new MemoryStream();
                            s.CopyTo(ms);
                            bundle.mEntries[entry.FullName.Replace('\\', '/').ToLowerInvariant()] = ms.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + source + "'.");
                return null;
            }
            // Nothing checks whether this file is already loaded, so loading it twice gives two
            // separate bundles; Unity instead logs an error and returns null for a bundle whose
            // contents are already loaded.
            sLoaded.Add(bundle);
            return bundle;
        }

        /// <summary>Loads now; the request completes at the start of the next frame.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.mBundle = LoadFromFile(path);
            EngineLoop.QueueOperation(request);
            return request;
        }

        public string[] GetAllAssetNames()
        {
            return new List<string>(mEntries.Keys).ToArray();
        }

        /// <summary>The entry named by full path, or by file name with or without extension.</summary>
        private string FindEntry(string name)
        {
            string lower = name.ToLowerInvariant();
            if (mEntries.ContainsKey(lower))
            {
                return lower;
            }
            foreach (string key in mEntries.Keys)
            {
                if (Path.GetFileName(key) == lower || Path.GetFileNameWithoutExtension(key) == lower)
                {
                    return key;
                }
            }
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        /// <summary>Text assets from any entry; textures from PNG/JPG entries.</summary>
        public Object LoadAsset(string name, Type type)
        {
            string key = FindEntry(name);
            if (key == null)
            {
                return null;
            }
            byte[] bytes = mEntries[key];
            string assetName = Path.GetFileNameWithoutExtension(key);
            string ext = Path.GetExtension(key);
            bool isImage = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            if (isImage && (type.IsAssignableFrom(typeof(Texture2D))))
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.name = assetName;
                if (tex.LoadImage(bytes))
                {
                    return tex;
                }
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                return new TextAsset(assetName, bytes);
            }
            return null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return LoadAssetAsync(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.mAsset = LoadAsset(name, type);
            EngineLoop.QueueOperation(request);
            return request;
        }

        /// <summary>
        /// unloadAllLoadedObjects is ignored here, so textures and text assets already loaded from
        /// this bundle stay alive; Unity destroys those objects when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            mEntries.Clear();
            sLoaded.Remove(this);
        }
    }
}
