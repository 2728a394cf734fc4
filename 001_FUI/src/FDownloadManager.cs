using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/// when downloading something a DownloadEntry is created. "Succeeded" is triggered when the download has succeeeded,
/// "Failed" if it failed (network error, http response code).
public class FDownloadEntry : MonoBehaviour
{
    /// parameters as passed to the download function
    protected WWW mDownloader;
	protected HTTP.Request mHTTPRequest;
    protected string mOriginalURL;

    /// expiration time used if the download gets cached to a file
    public float CacheTTL
    {
        get;
        set;
    }

    /// whether or not the download as loaded from the cache
    public bool FromCache
    {
        get;
        set;
    }

    /// 
    /// returns the original URL that was passed in. (as opposed to a file:// URL that occurrs if read from cache)
    /// 
    public string OriginalURL
    {
        get
        {
            return mOriginalURL;
        }
    }

    /// 
    /// returns the URL that is being downloaded (either the original http:// or a file:// if its read from cache
    /// 
    public string URL
    {
        get
        {
            return FromCache ? mDownloader.url : mOriginalURL;
        }
    }

    /// 
    /// returns the downloaded bytes if possible
    /// 
    public byte[] Bytes
    {
        get
        {
            if (FromCache)
            {
                return mDownloader.bytes;
            }
            else
            {
                if (mHTTPRequest.response == null)
                {
                    return null;
                }
                return mHTTPRequest.response.Bytes;
            }
        }
    }

    /// 
    /// loads the texture from the downloaded bytes
    /// 
    public Texture2D MakeTexture2D()
    {
        if (FromCache)
        {
            // WWW can do the conversion independently from the thread for us.
            return mDownloader.textureNonReadable;
        }
        else
        {
            if (mHTTPRequest.response == null)
            {
                return null;
            }

            var result = new Texture2D(4,4, TextureFormat.ARGB32, false);
            result.LoadImage(Bytes);
            
            return result;
        }
    }

    /// 
    /// creates a download entry
    /// 
    /// <param name="url">the URL that eventually gets downloaded (could be a file:// if it comes from the cache)</param>
    /// <param name="originalURL">the URL as originally requested (for cache writing)</param>
    /// <param name="saveToCache">if set, will store the file to the cache once complete</param>
    /// <param name="cacheTTL">expiration date to set in the cache</param>
    /// <param name="fromCache">if set, this is not considered a network download</param>
    public static FDownloadEntry Create(string url, string originalURL, bool saveToCache, float cacheTTL, bool fromCache)
    {
        var obj = new GameObject("zDownloadEntry(" + url + ")");
        UnityEngine.Object.DontDestroyOnLoad(obj);

        var entry = obj.AddComponent<FDownloadEntry>();

        if (fromCache)
        {
            entry.mDownloader = new WWW(url);
        }
        else
        {
			entry.mHTTPRequest = new HTTP.Request("GET", url);
			entry.mHTTPRequest.Send();
        }

        entry.mOriginalURL = originalURL;
        entry.CacheTTL = cacheTTL;
        entry.FromCache = fromCache;

        entry.StartCoroutine(entry.InternalWait(saveToCache));
        return entry;
    }

    /// 
    /// invoked when the download failed
    /// 
    /// <param name="downloadEntry">download entry this applies to</param>
    /// <param name="errorMessage">error that occurred</param>
    public delegate void FailedHandler(FDownloadEntry downloadEntry, string errorMessage);
    public event FailedHandler Failed;

    /// 
    /// invoked when the download succeeded (just before being cached & destroyed)
    /// 
    /// <param name="downloadEntry">download entry this applies to</param>
    public delegate bool SuccessHandler(FDownloadEntry downloadEntry);
    public event SuccessHandler Succeeded;

    /// 
    /// internally triggers the download
    /// 
    protected System.Collections.IEnumerator InternalWait(bool saveToCache)
    {
        string error = null;
        if (FromCache)
        {
            yield return mDownloader;

            // HTTP error occurred?
            error = mDownloader.error;
        }
        else
        {
            while (!mHTTPRequest.isDone)
            {
                yield return null;
            }

            if (mHTTPRequest.exception != null)
            {
                error = mHTTPRequest.exception.ToString();
            }
            else if (mHTTPRequest.response.status != 200)
            {
                error = mHTTPRequest.response.status.ToString();
            }
        }

        if (error != null)
        {
            // Finished with error
            if (Failed != null)
            {
                Failed(this, error);
            }
        }
        else
        {
            // Finished successfully
            bool reset = true;
            if (Succeeded != null)
            {
                reset = Succeeded(this);
            }
            if (saveToCache && reset)
            {
                FDownloadManager.SaveToCache(mOriginalURL, Bytes, CacheTTL);
            }
        }

        // destroys the entry (might prevent other coroutine things, so make sure this is the last line)
        UnityEngine.Object.Destroy(gameObject);
    }

    /// 
    /// stop the download and destroy the entry. any handler for Success/Failed won't be called
    /// 
    public void Cancel()
    {
        StopAllCoroutines();

        UnityEngine.Object.Destroy(gameObject);
    }
}

/// 
/// represents one cache entry uses by FDownloadManager
/// 
public class FDownloadCacheEntry
{
    /// the URL that this cache entry originates from
    public string OriginalURL;

    /// Created + TTL is the time this entry will no longer be valid
    public float TTL = -1;

    /// the filename in the file system (relative to the cache directory)
    public string Filename;

    public DateTime LastAccess;
    public DateTime Created;

    /// full filename in the filesystem (includes the cache directory)
    public string FullFilename
    {
        get
        {
            return FDownloadManager.CacheDirectory + Filename;
        }
    }

    /// loads an entry from one XML node from the cache DB
    public static FDownloadCacheEntry CreateFromXml(XmlElement root)
    {
        var result = new FDownloadCacheEntry();
        bool success = result.LoadFromXml(root);
        if (!success)
        {
            return null;
        }
        return result;
    }

    /// loads an entry from one XML node from the cache DB
    public bool LoadFromXml(XmlElement root)
    {
        Filename = root.GetAttribute("Filename");
        if (string.IsNullOrEmpty(Filename))
        {
            // really bogus entry
            return false;
        }

        OriginalURL = root.GetAttribute("OriginalURL");
        if (!File.Exists(FullFilename))
        {
            // didn't find the entry in the filesystem: purge.
            Debug.LogError("File '" + Filename + "' in download cache db for '" + OriginalURL + "' but was not found, purging from db");
            return false;
        }

        if (string.IsNullOrEmpty(OriginalURL))
        {
            // entry has no known url
            return false;
        }

        // parse last-access and created times
        long timeTicks;
        if (!long.TryParse(root.GetAttribute("LastAccess"), out timeTicks))
        {
            return false;
        }
        LastAccess = DateTime.FromFileTimeUtc(timeTicks);

        if (!long.TryParse(root.GetAttribute("Created"), out timeTicks))
        {
            return false;
        }
        Created = DateTime.FromFileTimeUtc(timeTicks);

        if (!float.TryParse(root.GetAttribute("TTL"), out TTL))
        {
            TTL = -1;
        }

        // success
        return true;
    }

    /// writes the entry into the XML node for the cache DB
    public void WriteToXml(XmlElement node)
    {
        node.SetAttribute("OriginalURL", OriginalURL);
        node.SetAttribute("Filename", Filename);
        node.SetAttribute("LastAccess", LastAccess.ToFileTimeUtc().ToString());
        node.SetAttribute("Created", Created.ToFileTimeUtc().ToString());
        node.SetAttribute("TTL", TTL.ToString("R"));
    }

    /// true if the entry has exceeded the TTL
    public bool IsExpired
    {
        get
        {
            if (TTL < 0)
            {
                // Unlimited TTL
                return false;
            }

            // check whether the entry is too old
            double totalSeconds = (DateTime.UtcNow - Created).TotalSeconds;
            if (totalSeconds > TTL)
            {
                return true;
            }

            return false;
        }
    }

    /// whether the entry is in the file system and has not exceeded the TTL.
    public bool IsValid
    {
        get
        {
            if (IsExpired)
            {
                return false;
            }

            if (!File.Exists(FullFilename))
            {
                return false;
            }

            return true;
        }
    }
}

/// scripting API for downloading files, and caching them either as XML-savegames or as binary files.
public class FDownloadManager
{
    public static string CacheDirectory
    {
        get
        {
            return mCacheDirectory;
        }
    }

    /// initializes the downloading manager
    public static void Init()
    {
        // determine the paths of the cache directory and the cache DB
        mCacheDirectory = FUtil.PersistentDataPath + "/DownloadCache/";
        try
        {
            Directory.CreateDirectory(mCacheDirectory);
        }
        catch (Exception ex)
        {
            Debug.LogError("could not create cache directory: " + ex);
        }
    	mFilename = FUtil.PersistentDataPath + "/DownloadCache.xml";

        // read and re-write the DB, making sure any expired cache entries get deleted.
        ReadCacheDB();
        WriteCacheDB();
    }

    /// loads the DB from XML
    public static void ReadCacheDB()
    {
        mCacheEntries.Clear();

        var cacheDB = new XmlDocument();
        cacheDB.XmlResolver = null;
        try
        {
            cacheDB.Load(mFilename);

            var root = cacheDB.DocumentElement;
            if (root != null)
            {
                LoadCacheDBXml(root);
            }
        }
        catch (FileNotFoundException)
        {
            // no db, no big deal: we start empty
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to load/parse download cache db: " + ex);
        }
    }

    /// loads the cache entries from the XML root node
    public static bool LoadCacheDBXml(XmlElement root)
    {
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
                continue;

            var entry = FDownloadCacheEntry.CreateFromXml(child as XmlElement);
            if (entry != null)
            {
                bool keepEntry = true;

                if (entry.IsExpired)
                {
                    // instead of getting the entry, we will just try to delete the file now.
                    try
                    {
                        File.Delete(entry.FullFilename);
                        keepEntry = false;
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("could not delete " + entry.FullFilename + " from cache: " + ex);
                    }
                }

                if (keepEntry)
                {
                    // add the cache entry for this URL.
                    mCacheEntries.Add(entry.OriginalURL, entry);
                }
            }
        }

        return true;
    }

    /// saves the DB to XML
    public static void WriteCacheDB()
    {
        // writes the DB with all cache entries to the defined file
        var cacheDB = new XmlDocument();

        var decl = cacheDB.CreateXmlDeclaration("1.0", null, null);
        cacheDB.AppendChild(decl);

        var base_node = cacheDB.CreateElement("DownloadCache");
        cacheDB.AppendChild(base_node);

        foreach (var pair in mCacheEntries)
        {
            var elem = cacheDB.CreateElement("Entry");
            pair.Value.WriteToXml(elem);
            base_node.AppendChild(elem);
        }

        cacheDB.Save(mFilename);
    }

    /// returns a cache entry for a given URL (or null if none exists)
    public static FDownloadCacheEntry GetCacheEntry(string url)
    {
        FDownloadCacheEntry result;
        if (mCacheEntries.TryGetValue(url, out result))
        {
            return result;
        }
        return null;
    }

    /// purges the cache entry for a given URL (if existing). This can be used to force a new download and overwriting of the cache entry
    public static void RemoveCacheEntry(string url)
    {
        FDownloadCacheEntry result;
        if (mCacheEntries.TryGetValue(url, out result))
        {
            mCacheEntries.Remove(url);
            if (File.Exists(result.FullFilename))
            {
                File.Delete(result.FullFilename);
            }
        }
    }

    /// whether the a given URL is in the filesystem cache
    public static bool IsInCache(string url)
    {
        FDownloadCacheEntry result;
        if (mCacheEntries.TryGetValue(url, out result))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Downloads a texture from the network (after checking the cache if <paramref name="loadFromCache"/> is defined)
    /// </summary>
    /// <param name="url">the URL to download</param>
    /// <param name="saveToCache">whether the download should be cached</param>
    /// <param name="loadFromCache">whether the file could be existing in the cache already</param>
    /// <param name="cacheTTL">expiration time for the file in the download cache</param>
    public static FDownloadEntry DownloadURL(string url, bool saveToCache, bool loadFromCache, float cacheTTL)
    {
        if (loadFromCache)
        {
            var cacheEntry = GetCacheEntry(url);
            if (cacheEntry != null && cacheEntry.IsValid)
            {
                return FDownloadEntry.Create("file://" + cacheEntry.FullFilename, url, false, 0, true);
            }
        }

        return FDownloadEntry.Create(url, url, saveToCache, cacheTTL, false);
    }

    /// persistent saving of downloaded files in the cache
    public static void SaveToCache(string originalURL, byte[] bytes, float cacheTTL)
    {
        var cacheEntry = GetCacheEntry(originalURL);
        string filename;
        if (cacheEntry != null)
        {
            filename = cacheEntry.Filename;
        }
        else
        {
            filename = Guid.NewGuid().ToString();
        }

        string destination = CacheDirectory + filename;
        try
        {
            using (var s = new FileStream(destination, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                s.Write(bytes, 0, bytes.Length);
        }
        catch (Exception e)
        {
            Debug.LogError("could not save cache file for: " + originalURL + " (" + e + ")");
            return;
        }

        if (cacheEntry == null)
        {
            cacheEntry = new FDownloadCacheEntry();
            cacheEntry.Filename = filename;
            cacheEntry.OriginalURL = originalURL;
            mCacheEntries.Add(originalURL, cacheEntry);
        }

        cacheEntry.Created = DateTime.UtcNow;
        cacheEntry.TTL = cacheTTL;
        cacheEntry.LastAccess = DateTime.Now;
        WriteCacheDB();
    }

    /// <summary>
    /// location of the DB on the filesystem
    /// </summary>
    protected static string mFilename;

    /// <summary>
    /// location of the cache directory on the filesystem
    /// </summary>
    protected static string mCacheDirectory;

    /// <summary>
    /// cache entries by url
    /// </summary>
    protected static Dictionary<string, FDownloadCacheEntry> mCacheEntries = new Dictionary<string, FDownloadCacheEntry>();
};
