using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
/**
 * The FAssetBundleManager class provides an interface for managing asset
 * bundles and their downloading and loading.  The Init method
 * reads the list of asset bundles to download and then
 * triggers each of these bundles to be downloaded.  The
 * Get and GetAll methods provide access to objects within the loaded asset
 * bundles.
 *<p />
 * The Xml file format expected by the Init method looks like this:
 *<pre>
 *  &lt;Root&gt;
 *    &lt;AssetBundle Name="Abc" SHA1="..." Size="1234"&gt;
 *      &lt;File p="Assets/Path/file.png" /&gt;
 *    &lt;/AssetBundle&gt;
 *    &lt;AssetBundle Name="Def" SHA1="..." Size="5678"&gt;
 *      &lt;File p="Assets/Path/file2.png" /&gt;
 *    &lt;/AssetBundle&gt;
 *  &lt;/Root&gt;
 *</pre>
 *<p />
 * Here Name is the name of an asset bundle available on the server
 * and p is the path to an asset (one of the assets that are in the asset bundle).
 */
public class FAssetBundleManager : MonoBehaviour
{
    public static string[] AssetsToNotPreload = new string[] { };
    public static string[] FTUEMaps = new string[] { "MapStoryFTUE001", "MapStoryFTUE002", "MapStoryFTUE003" };
    public delegate void LogAssetBundleEventDelegate(string clientActionName, int? phase = null, bool? isBackground = null, long? phaseBytes = null, double? elapsedSec = null, long? bytesDownloaded = null, double? transferRate = null,
        string bundleName = null, string bundleSha1String = null, long? bundleBytes = null, float? phasePercentComplete = null, string requestURL = null, int? requestResponseCode = null, string requestErrorMessage = null);
    
    protected static FAssetBundleManager mInstance = null;
    public static Dictionary<string,FAssetBundleEntry> mBundleEntries = new Dictionary<string,FAssetBundleEntry>();
    public static Dictionary<string,AssetBundle> mAssetPathToBundleMap = new Dictionary<string,AssetBundle>();
    public static Dictionary<string,FAssetBundleEntry> mAssetPathToBundleEntry = new Dictionary<string, FAssetBundleEntry>();
    public static Dictionary<string,string> mSceneNameMap = new Dictionary<string,string>();
    public static Dictionary<string, FAssetBundleEntry> mCanonicalSceneToBundle = new Dictionary<string, FAssetBundleEntry>();

    protected static string mFilename;
    public enum States
    {
        NeedToDownload,
        Downloading,
        ErrorDownloading,
        DownloadComplete,
        Error = ErrorDownloading
    };
    protected static bool mRetryDownload = false;
    protected static bool mUseStreamingAssets = false;

    protected static FDownloadRequest mCurrentDownload = null;

    protected static bool mBackgroundDownloadMode = false;
    protected static float mBackgroundDownloadBaseProgress = 0f;

    //Time to stall between background downloads.
    protected static float mDownloadRetryTimeout = 1f;

    protected static int mLoadPhase = 0;
    public static Action<int> OnDownloadPhaseComplete;
    protected static Dictionary<int, long> mBytesToDownloadPerPhase = new Dictionary<int, long>();

    private static bool Android4x = false;

    protected static States mState = States.NeedToDownload;
    protected static bool mIntrospectingBundles = false;
    protected static long mBytesToDownload = 0;
    protected static long mBytesDownloaded = 0;
    protected static long mCurrentDownloadSize = 0;
    protected static string mRootURL;
    public static LogAssetBundleEventDelegate OnLogAssetBundleEvent = null;
    
    static FAssetBundleManager()
    {
    }

    public static States State
    {
        get
        {
            return mState;
        }
    }
    
    public static bool IsDownloading
    {
        get
        {
            return mState == States.Downloading && !mBackgroundDownloadMode;
        }
    }

    public static bool IsBackgroundDownloading
    {
        get
        {
            return (mState == States.Downloading || mState == States.NeedToDownload) && mBackgroundDownloadMode;
        }
    }

    public static bool IsFinishedDownloading
    {
        get
        {
            return (mState == States.DownloadComplete && mLoadPhase == -1);
        }
    }

    public static bool IsDownloadError
    {
        get
        {
            return mState == States.ErrorDownloading;
        }
    }

    public static bool IntrospectingBundles
    {
        get
        {
            return mIntrospectingBundles;
        }
    }

    public static float DownloadPercent
    {
        get
        {
            if (BytesToDownload == 0)
                return 1;

            return ((float)BytesDownloaded) / BytesToDownload;
        }
    }

    public static float BackgroundDownloadPercent
    {
        get
        {
            return mBackgroundDownloadBaseProgress + (1f - mBackgroundDownloadBaseProgress) * DownloadPercent;
        }
    }

    public static long BytesToDownload
    {
        get
        {
            return mBytesToDownload;
        }
    }

    public static long BytesDownloaded
    {
        get
        {
            long result = mBytesDownloaded;
            if (mCurrentDownload != null && mCurrentDownload.InstanceID >= 0)
                result += mCurrentDownload.DownloadedBytes;
            return result;
        }
    }

    public static long CurrentDownloadSize
    {
        get
        {
            return mCurrentDownloadSize;
        }
    }

    public static IEnumerator Init(string filename, LogAssetBundleEventDelegate onLogAssetBundleEvent = null)
    {
        mBackgroundDownloadMode = false;
        if (FConfigCore.AbDelayLoad)
        {
            AssetsToNotPreload = new string[] { "prefabs/units/", "phase02/prefabs/units/", "scenes", "fx" };
        }

        Android4x = FAssetBundleManager.IsAndroid4x();
      
        GameObject go = new GameObject("zzzAssetBundleManager");

        GameObject.DontDestroyOnLoad(go);

        mInstance = go.AddComponent<FAssetBundleManager>();
        mFilename = filename;
        OnLogAssetBundleEvent = onLogAssetBundleEvent; // When set, allows analytics to be logged

        TextAsset rootURLData = (TextAsset)Resources.Load("Data/AssetBundleRootURL", typeof(TextAsset));
        if ( rootURLData != null )
        {
            mRootURL = rootURLData.text.Trim();
        }
        else
        {
            mRootURL = @"http://localhost:7888/"; //default
        }

        if (!string.IsNullOrEmpty(FConfigCore.AssetBundleRootURL))
        {
            mRootURL = FConfigCore.AssetBundleRootURL;
        }
        
        XmlElement root = FUtil.LoadXmlAsset(mFilename);
        
        if (root == null)
        {
            //There is no list of asset bundles, so all assets better be preloaded.
            mState = States.DownloadComplete;
            mLoadPhase = -1;
            yield break;
        }

        if (FConfigCore.IgnoreStreamingAssetBundles)
        {
            mUseStreamingAssets = false;
        }
        else
        {
            mUseStreamingAssets = root.GetAttrib("UseStreamingAssets", mUseStreamingAssets);
        }

        foreach (XmlElement e in root.Elements())
        {
            FAssetBundleEntry entry = new FAssetBundleEntry();
            entry.Name = e.GetAttrib("Name");
            if (string.IsNullOrEmpty(entry.Name)) {
                continue;
            }
            
            if (mBundleEntries.Get(entry.Name) != null) {
                continue;
            }
            
            string sha1String = e.GetAttrib("SHA1");
            if (string.IsNullOrEmpty(sha1String)) {
                continue;
            }
            
            entry.Sha1 = FCoreUtil.BytesFromHexString(sha1String);
            if (entry.Sha1 == null) {
                continue;
            }
            
            entry.FileSize = e.GetAttrib("Size", (long)-1);
            if (entry.FileSize < 0) {
                continue;
            }
            
            entry.Phase = e.GetAttrib("Phase", -1);
            entry.AlwaysStream = (e.GetAttrib("AlwaysStream", false));
            
			entry.LocalFilename = FUtil.PersistentDataPath + "/AssetBundleCache/" + entry.Name;

			entry.Url = mRootURL + GetPlatformString() + "/" +  entry.Sha1String + "/" + entry.Name;

            mBundleEntries[entry.Name] = entry;

            for (int i = 0; i < AssetsToNotPreload.Length; i++)
            {
                if (entry.Name.StartsWith(AssetsToNotPreload[i]))
                {
                    entry.DontPreload = true;
                }
            }
            
            foreach (XmlElement e2 in e.Elements()) {
                string p = e2.GetAttrib("p");
                if (p.EndsWith(".unity"))
                {
                    string lowerPath = p;
                    string sceneName = Path.GetFileNameWithoutExtension(lowerPath);
                    mSceneNameMap[lowerPath.ToLowerInvariant()] = sceneName;
                    lowerPath = Path.ChangeExtension(lowerPath.ToLowerInvariant(), null); //Chop .unity
                    lowerPath = FCoreUtil.RemovePrefix(lowerPath, "assets/"); //Chop "Assets/Scenes/Map..."
                    mSceneNameMap[lowerPath] = sceneName; //Add key of "Scenes/MenuScenePro-1.5KLevel42-test"
                    string lowerPathWithoutDirectory = Path.GetFileName(lowerPath);
                    if (!mSceneNameMap.ContainsKey(lowerPathWithoutDirectory)) {
                        mSceneNameMap[lowerPathWithoutDirectory] = sceneName; //and "MenuScenePro-1.5KLevel42-test"
                    }
                    
                    mCanonicalSceneToBundle[sceneName] = entry;
                }
                
                p = p.ToLower();
                
                //Remove "Assets/".
                p = p.Replace("assets/", string.Empty);
                
                //Remove ".bytes" extension from xml files.
                p = Path.ChangeExtension(p, null);
                
                entry.mStrippedNames.Add(p);
                mAssetPathToBundleEntry[p] = entry;
            }
        }
        
        while (mState != States.DownloadComplete)
        {
            mBytesDownloaded = 0;
            mBytesToDownload = 0;
            
            yield return mInstance.StartCoroutine(Preload(0));
            
            yield return mInstance.StartCoroutine(Load(0));
         
            while (mState != States.DownloadComplete && !mRetryDownload) {
                yield return null;
            }
            
            if (mState != States.DownloadComplete && mRetryDownload && (OnLogAssetBundleEvent != null)) {
                OnLogAssetBundleEvent("ABAutoRetry");
            }
            
            mRetryDownload = false;
        }
        
        if (FConfigCore.BackgroundDownloads)
        {
            FAssetBundleManager.mInstance.StartCoroutine(BackgroundDownload());
        }
        else { 
            yield return FAssetBundleManager.mInstance.StartCoroutine(BackgroundDownload());
        }
    }
        
    public static bool CanStartMap(string mapName)
    {
        if (IsFinishedDownloading)
        {
            return true;
        }

        int numberOfDownloadsComplete = mLoadPhase;

        if (numberOfDownloadsComplete < 0)
            numberOfDownloadsComplete = FTUEMaps.Length;

        for (int i = 0; i < numberOfDownloadsComplete; i++)
        {
            if (mapName == FTUEMaps[i])
                return true;
        }
        return false;
    }

    public static float GetPhaseDownloadedPercent(int phase)
    {
        if (phase < 0)
            return BackgroundDownloadPercent;

        if (phase < mLoadPhase)
            return 1.0f;

        if (mLoadPhase < 0)
            return 1.0f;

        // Get total bytes for all phases up to and including current phase.
        long phaseTotalBytes = 0;
        foreach (KeyValuePair<int, long> kvp in mBytesToDownloadPerPhase)
        {
            if (kvp.Key >= 0 && kvp.Key <= phase)
            {
                phaseTotalBytes += kvp.Value;
            }
        }

        float result = (float)mBytesDownloaded / phaseTotalBytes;
        return result < 0.99f ? result : 0.99f;
    }

    public static long GetPhaseBytesToDownload(int phase)
    {
        if (phase < 0)
            return BytesToDownload;

        long result;
        if (!mBytesToDownloadPerPhase.TryGetValue(phase, out result))
            result = 0;

        return result;
    }

    public static IEnumerator BackgroundDownload()
    {
        mBackgroundDownloadMode = true;
        mState = States.NeedToDownload;
        mBackgroundDownloadBaseProgress = 0;
        mBytesToDownloadPerPhase.Clear();
        mDownloadRetryTimeout = 1f;

        List<int> phases = new List<int>();

        for(int i =  1;i < FTUEMaps.Length;i++)
        {
            phases.Add(i);
        }

        phases.Add(-1);

        while(!IsFinishedDownloading)
        {
            List<int> workingPhases = new List<int>(phases);

            mBytesDownloaded = 0;
            mBytesToDownload = 1; // Preload will determine actual number.
            mIntrospectingBundles = true;

            // Loop through and determine all the bytes to download before we actually kick off the dowloading.
            for (int i = 0; i < workingPhases.Count;i++)
            {
                yield return FAssetBundleManager.mInstance.StartCoroutine(Preload(workingPhases[i]));
            }
            mIntrospectingBundles = false;
            mBytesToDownload = mBytesToDownload - 1; // Subtract the 1 we added.

            for (int i = 0; i < workingPhases.Count; i++)
            {
                mState = States.NeedToDownload;
                yield return FAssetBundleManager.mInstance.StartCoroutine(Load(workingPhases[i]));

                if (mState == States.DownloadComplete)
                {
                    // Track download phase ended
                    if (OnDownloadPhaseComplete != null)
                    {
                        OnDownloadPhaseComplete(workingPhases[i]);
                    }
                    phases.RemoveAt(0);
                }
                else
                {
                    mBackgroundDownloadBaseProgress = BackgroundDownloadPercent;
                    // Track download retry/failures
                    if (OnLogAssetBundleEvent != null)
                    {
                        int logAsPhase = workingPhases[i];
                        OnLogAssetBundleEvent("ABManualRetry",
                            logAsPhase,
                            mBackgroundDownloadMode,
                            GetPhaseBytesToDownload(logAsPhase),
                            null,
                            mBytesDownloaded,
                            null,
                            null, null, null,
                            GetPhaseDownloadedPercent(logAsPhase));
                    }

                    //If we get here due to a failure, we don't want to enter into a tight loop due to repeated 404 errors.  Stall.
                    yield return new WaitForSecondsRealtime(mDownloadRetryTimeout);
                    
                    if (mDownloadRetryTimeout < 30f) {
                        mDownloadRetryTimeout *= 2; //up to a max of 32 seconds between retries
                    }
                    
                    break;
                }
            }
        }
    }

    public static IEnumerator GetExistingHashes(int phase)
    {
        yield return new FWaitForWorkQueueItem(() =>
            {
                foreach (FAssetBundleEntry entry in mBundleEntries.Values)
                {
                    if (entry.Phase != phase)
                        continue;

                    entry.LoadExistingHashIfPossible();
                }
            }
        );
    }

    public static IEnumerator Preload(int phase)
    {
        DateTime startTimeUTC = DateTime.UtcNow;
        if (OnLogAssetBundleEvent != null) {
            OnLogAssetBundleEvent("ABPreloadBegin", phase, mBackgroundDownloadMode);
        }
        
        //Get the hashes for the files on disk using WorkQueue
        yield return FAssetBundleManager.mInstance.StartCoroutine(GetExistingHashes(phase));
        long phaseBytes = 0;
        
        DateTime frameStartTime = DateTime.UtcNow;
        float timePerFrame = 1.0f/60.0f; //16.6ms
        
        foreach (FAssetBundleEntry entry in mBundleEntries.Values) {
            if (FConfigCore.BackgroundDownloads && entry.Phase != phase) {
                continue;
            }
            
            //Check if we've gone 16ms since last frame, if so wait for next frame. This is potentially more accurate long term than a fixed count for the loop.
            if ((DateTime.UtcNow - frameStartTime).TotalSeconds > timePerFrame) {
                 yield return null;
               frameStartTime = DateTime.UtcNow;
            }
            
            byte[] existingHash = entry.ExistingFileSha1; // Use hash from WorkQueue
            
            if (entry.Bundle != null) {
                continue;
            }
            
            bool haveStreaming = false;
            bool isCached = false;
            
            if (mUseStreamingAssets || entry.AlwaysStream) {
				#if UNITY_ANDROID
				string streamingAssetBundleCache = Application.streamingAssetsPath + "/AssetBundles/" + entry.Name;
				string oldPath = entry.LocalFilename;
				entry.LocalFilename = streamingAssetBundleCache;
				bool isStreamingCacheValid = entry.LoadBundleFromLocalFile(mAssetPathToBundleMap,mSceneNameMap, true, false, oldPath);
				if (isStreamingCacheValid) {
					haveStreaming = true;
					isCached = true;
				} else {
					entry.LocalFilename = oldPath;
				}
				#elif UNITY_IPHONE
				string streamingAssetBundleCache = Application.streamingAssetsPath + "/AssetBundles/" + entry.Name;
				string oldPath = entry.LocalFilename;
				if(entry.UseUrlForStreaming){	 
					entry.LocalFilename = entry.Url;
				}else{
					entry.LocalFilename = streamingAssetBundleCache;
				}
                
                bool isStreamingCacheValid = entry.LoadBundleFromLocalFile(mAssetPathToBundleMap,mSceneNameMap, true, false, oldPath);
                if (isStreamingCacheValid) {
                    haveStreaming = true;
                    isCached = true;
                } else {
                    entry.LocalFilename = oldPath;
                }
            #endif
            }
            
            if (!haveStreaming) {
                if (existingHash == null) {
                    try {
                        existingHash = FCoreUtil.SHA1HashFile(entry.LocalFilename);
                    } catch (Exception e) {
                        if (e is FileNotFoundException || e is DirectoryNotFoundException) {
                        } else {
                            continue;
                        }
                    }
                }
                if (existingHash == null) {
                    isCached = false;
                } else {
                    isCached = FCoreUtil.CompareByteArrays(entry.Sha1, existingHash);
                }
            }
            
            if (!isCached) {
                mBytesToDownload += entry.FileSize;
                phaseBytes += entry.FileSize;
                mState = States.Downloading;
                if (File.Exists(entry.HashFilename)) {
                    try {
                        File.Delete(entry.HashFilename);
                    } catch (Exception) {
                    }
                }
            } else if (!haveStreaming) {
                //Load the asset bundles for assets that have been previously cached since we're about to need them.
                if (phase != -1 || FConfigCore.PreloadAllBundles) {
                    if (FConfigCore.QueuePreloadAssetBundle) {
                        FAssetPreloader.QueuePreloadAssetBundle(entry);
                        while (FAssetPreloader.GetQueueLength() > 0) {
                            yield return new WaitForSeconds(0.1f);
                            FAssetPreloader.UpdateQueue();
                        }
                    } else {
                        bool loadSuccess = entry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, false, false, string.Empty);
                        if (!loadSuccess)
                        {
                            continue;
                        }
                    }
                } else {
                    entry.DelayLoading = true;
                }
            }
        }
        
        if (mBytesToDownloadPerPhase.ContainsKey(phase)) {
            mBytesToDownloadPerPhase[phase] = phaseBytes;
        } else {
            mBytesToDownloadPerPhase.Add(phase, phaseBytes);
        }
        
        DateTime endTimeUTC = DateTime.UtcNow;
        if (OnLogAssetBundleEvent != null) {
            TimeSpan ts = endTimeUTC - startTimeUTC;
            double seconds = Math.Max(ts.TotalSeconds, 0);
            OnLogAssetBundleEvent("ABPreloadEnd", phase, mBackgroundDownloadMode, phaseBytes, seconds);
        }
    }
    
    public static IEnumerator Load(int phase)
    {
        DateTime startTimeUTC = DateTime.UtcNow;
        
        DateTime downloadBeginTime = DateTime.UtcNow;
        long bundleBytesDownloaded = 0;
        
        DateTime frameStartTime = DateTime.UtcNow;
        float timePerFrame = 1.0f/60.0f; //16.6ms
        foreach (FAssetBundleEntry entry in mBundleEntries.Values)
        {
            //Throttle for hitch
            if ((DateTime.UtcNow - frameStartTime).TotalSeconds > timePerFrame) {
                yield return null;
                frameStartTime = DateTime.UtcNow;
            }
            
            if (entry.Bundle != null)
                continue;

            if (FConfigCore.BackgroundDownloads && entry.Phase != phase)
                continue;

            downloadBeginTime = DateTime.UtcNow;
            mCurrentDownload = FDownloadQueue.Download(entry.Url);
            mCurrentDownloadSize = entry.FileSize;
            
            while (mCurrentDownload != null)
            {
                yield return null;
                
                DownloadStatus ds = mCurrentDownload.Update();
                
                if (ds == DownloadStatus.Pending)
                {
                    continue;
                }
                else if (ds == DownloadStatus.Success || ds == DownloadStatus.SuccessFinishing)
                {
                    //Hash the downloaded file on a worker thread
                    byte[] newHash = null;
                    Exception hashE = null;
                    yield return new FWaitForWorkQueueItem(() => {
                        try
                        {
                            newHash = FCoreUtil.SHA1HashFile(entry.LocalFilename);
                        }
                        catch (Exception ex)
                        {
                            hashE = ex;
                        }
                    }
                    );
                    if (hashE != null || !FCoreUtil.CompareByteArrays(entry.Sha1, newHash))
                    {
                        mState = States.ErrorDownloading;
                        break;
                    }
                    
                    if (mLoadPhase == 0 && phase == -1)
                    {
                        PlayerPrefs.SetInt("FABM_LoadPhase", -1);
                    }
                    
                    if (entry.Name.ToLower().EndsWith("xml"))
                    {
                        XmlElement r = FUtil.LoadXmlFile(entry.LocalFilename);
                        
                        foreach (XmlElement e2 in r.Elements())
                        {
                            string p = e2.GetAttrib("p");
                            
                            FAssetBundleEntry entry2 = entry;
                            
                            if (p.EndsWith(".unity"))
                            {
                                string lowerCasePath = p.ToLowerInvariant();
                                string sceneName = Path.GetFileNameWithoutExtension(lowerCasePath);
                                mSceneNameMap[lowerCasePath] = sceneName;
                                //Remove ".unity" extension from scenes to allow map.xml indirection in client code.
                                lowerCasePath = Path.ChangeExtension(lowerCasePath, null);
                                mSceneNameMap[lowerCasePath] = sceneName;
                                
                                lowerCasePath = FCoreUtil.RemovePrefix(lowerCasePath, "assets/"); //Chop "Assets/Scenes/Map..."
                                mSceneNameMap[lowerCasePath] = sceneName; //Add key of "Scenes/MenuScenePro-1.5KLevel42-test"
                                string lowerPathWithoutDirectory = Path.GetFileName(lowerCasePath);

                                if (!mSceneNameMap.ContainsKey(lowerPathWithoutDirectory)) {
                                    mSceneNameMap[lowerPathWithoutDirectory] = sceneName; //and "MenuScenePro-1.5KLevel42-test"
                                }
                                mCanonicalSceneToBundle[sceneName] = entry; //"MenuScenePro-1.5KLevel42-test"
                            }
                            
                            p = p.ToLower();
                            p = p.Replace("assets/", string.Empty);
                            p = Path.ChangeExtension(p, null);
                            
                            entry2.mStrippedNames.Add(p);
                            mAssetPathToBundleEntry[p] = entry2;
                        }
                    }

                    if ( entry.LoadBundleFromLocalFile(mAssetPathToBundleMap,mSceneNameMap,false,false,String.Empty) ) {
                        //Remove the finished download and assets
                        mCurrentDownload = null;
                        bundleBytesDownloaded += entry.FileSize;
                        mBytesDownloaded += entry.FileSize;
                        
                        if (OnLogAssetBundleEvent != null) {
                            TimeSpan ts = DateTime.UtcNow - downloadBeginTime;
                            double seconds = Math.Max(ts.TotalSeconds, 0);
                            double rate = bundleBytesDownloaded/seconds;
                            OnLogAssetBundleEvent("ABBundleComplete",phase, mBackgroundDownloadMode, null, seconds, bundleBytesDownloaded, rate, entry.Name, entry.Sha1String, entry.FileSize);
                        }
                        
                        if (mState == States.ErrorDownloading) {
                            PlayerPrefs.SetInt("FABM_LoadPhase", mLoadPhase);
                        }
                    } else {
                        continue;
                    }
                    break;
                }
                else
                {
                    //Download failed, quit
                    mState = States.ErrorDownloading;
                    if (Application.platform == RuntimePlatform.Android) {
                        mInstance.StartCoroutine(FTemporaryDiskCacheCleaner.ProcessFiles());
                    }
                    List<string> extra = new List<string>();
                    extra.Add("CACHE_SIZE=" + FTemporaryDiskCacheCleaner.SCached.ToString());
                    extra.Add("CACHE_LIMIT=" + FTemporaryDiskCacheCleaner.SBundleMaxCacheSize.ToString());
                    extra.Add("CACHE_CLEAR_SBEGIN=" + FTemporaryDiskCacheCleaner.SBegin.ToString());
                    extra.Add("CACHE_CLEAR_PROCESSED=" + FTemporaryDiskCacheCleaner.SProcessedFiles.ToString());
                    extra.Add("CACHE_CLEAR_FILESDELETED=" + FTemporaryDiskCacheCleaner.SFilesDeleted.ToString());
                    extra.Add("CACHE_CLEAR_DONE=" + FTemporaryDiskCacheCleaner.SDone.ToString());
                    extra.Add("CACHE_CLEAR_SIZERELEASED=" + FTemporaryDiskCacheCleaner.SReleasedSpace.ToString());
                    if (OnLogAssetBundleEvent != null) {
                        OnLogAssetBundleEvent("ABDownloadErrorEncountered", phase, mBackgroundDownloadMode, mCurrentDownloadSize, null, bundleBytesDownloaded, 0.0, entry.Name, entry.Sha1String, entry.FileSize, null, mCurrentDownload.RequestURL, (int) mCurrentDownload.RequestResponseCode, string.Join("|", extra.ToArray()));
                    }
                    break;
                }
            }
            
            if (mState == States.ErrorDownloading)
                break;
        }
        
        DateTime endTimeUTC = DateTime.UtcNow;
        if (OnLogAssetBundleEvent != null) {
            TimeSpan ts = endTimeUTC - startTimeUTC;
            double seconds = Math.Max(ts.TotalSeconds, 0);
            double rate = bundleBytesDownloaded/seconds;
            OnLogAssetBundleEvent("ABLoadEnd", phase, mBackgroundDownloadMode, null, seconds, bundleBytesDownloaded, rate);
        }
        //Are we done yet?
        if (mState != States.ErrorDownloading)
        {
            mState = States.DownloadComplete;
            mLoadPhase = (phase < 0) ? -1 : phase + 1; // phase -1 is the last one: all bundles are in
            if (phase >= 0) {
                PlayerPrefs.SetInt("FABM_LoadPhase", mLoadPhase);
            }
        }

        yield return null;
    }
    
    public static void RegisterAsyncBundle(FAssetBundleEntry entry) {
        if (entry != null)
        {
            entry.LoadBundleFromLocalFile(mAssetPathToBundleMap,mSceneNameMap, false, false, string.Empty);
        }
    }

    public static bool IsAndroid4x() 
    {
        string platform = SystemInfo.operatingSystem;
        if (platform.Contains("API-19") || platform.Contains("API-20")) {
            return true;
        }
        return false;
    }

    public static void RetryDownload()
    {
        mRetryDownload = true;
    }
    
    public static AssetBundle GetBundle(string bundleName)
    {
        FAssetBundleEntry entry = mBundleEntries.Get(bundleName);

        if (entry == null) {
            return null;
        }

        return entry.Bundle;
    }

    public static string GetPlatformString()
    {
#if UNITY_EDITOR
        return "Android";
#elif UNITY_IPHONE
        return "iPhone";
#else
        return "Android";
#endif
    }

    public static T Get<T>(string assetPath) where T : UnityEngine.Object
    {
        // If there is a preloaded Object for the given path, we will return it.
        if (FConfigCore.AssetJITPreload)
        {
            T resultPreload = FAssetPreloader.GetPreloadedAsset(assetPath) as T;

            if (resultPreload != null)
                return resultPreload;
        }

        // File is not part of a bundle, load from Resources.
        T result = Resources.Load<T>(assetPath);
        if (result != null)
        {
            if (FConfigCore.AssetJITPreload)
                FAssetPreloader.RegisterLoaded(assetPath, result, false);

            return result;
        }

        // Not in Resources; check asset bundles as fallback or alt to resources.
        T ab_result = GetAssetFromBundleOnly<T>(assetPath);
        if (FConfigCore.AssetJITPreload && ab_result != null)
            FAssetPreloader.RegisterLoaded(assetPath, ab_result, false);

        return ab_result;
    }

    public static FAssetLoadResultUnion GetAsync<T>(string assetPath) where T : UnityEngine.Object
    {
        FAssetLoadResultUnion result = new FAssetLoadResultUnion();

        // If there is a preloaded asset for the given path, we will return it.
        if (FConfigCore.AssetJITPreload)
        {
            FAssetLoadResultUnion result2 = FAssetPreloader.GetPreloadedAssetAsync(assetPath);

            if (result2 != null)
                return result2;
        }

        //File is not part of a bundle, load from Resources directly.
        string lowerPath = assetPath.ToLowerInvariant();
        if ((mAssetPathToBundleEntry.Count == 0) || !mAssetPathToBundleEntry.ContainsKey(lowerPath)) {
            result.mResourceRequest = Resources.LoadAsync<T>(assetPath);
            if (result.mResourceRequest != null)
            {
                // File was found, return it.
                if (!result.mResourceRequest.isDone || result.mResourceRequest.asset != null)
                    return result;
            }
        }

        // Not in resources; check bundle only as fallback to resources...
        result = GetAssetFromBundleOnlyAsync<T>(assetPath);
        return result;
    }

    public static void BundleStatus(string search = "")
    {
        foreach(KeyValuePair<string, FAssetBundleEntry> entries in mBundleEntries)
        {
            FAssetBundleEntry entry = entries.Value;
            if ( entry == null ) continue;
            AssetBundle ab = entry.Bundle;
            if ( ab == null) continue;
            string abName = ab.name;
            if ( search != string.Empty && !abName.Contains(search) ) continue;
        }
    }

    public static void UnloadAssetBundles(string search = "")
    {
        if (! FConfigCore.AssetBundleUnloading ) {
            return;
        }
        foreach(KeyValuePair<string, FAssetBundleEntry> entries in mBundleEntries)
        {
            FAssetBundleEntry entry = entries.Value;
            if ( entry == null ) continue;
            AssetBundle ab = entry.Bundle;
            if ( ab == null) continue;
            string abName = ab.name;
            if ( search != string.Empty && !abName.Contains(search) ) continue;
            UnloadAssetBundle(entry);
        }
        UpdatePathToBundleMap();
         
    }

    private static void UnloadAssetBundle(FAssetBundleEntry entry, bool unloadAllRelatedObjectes = false)
    {
        if (! FConfigCore.AssetBundleUnloading ) {
            return;
        }
        if (entry != null && !entry.Unloaded ) {
            AssetBundle ab = entry.Bundle;
            string abName = ab != null ? ab.name : entry.Name;
            entry.Unloaded = true;
            if (ab != null)
                ab.Unload(unloadAllRelatedObjectes);
        }
    }

    public static void LoadDelayLoadingAssetBundles(List<string> excludeList = null)
    {
        if (! FConfigCore.AssetBundleUnloading ) {
            return;
        }
        foreach (KeyValuePair<string, FAssetBundleEntry> entries in mBundleEntries) {
            FAssetBundleEntry entry = entries.Value;
            if (entry == null) continue;
            if ( ! entry.DelayLoading ) continue;
            AssetBundle ab = entry.Bundle;
            if (ab != null) continue;

            string abName = entry.Name;
            if (excludeList != null) {
                bool skip = false;
                for (int i = 0; i < excludeList.Count; i++) {
                    string match = excludeList[i];
                    if ( match != string.Empty && abName.Contains(match) ) {
                        skip = true;
                        break;
                    }
                }
                if ( skip ) {
                    continue;
                }
            }

            bool success = entry.LoadBundleFromLocalFile(mAssetPathToBundleMap,mSceneNameMap, false, true,string.Empty);
            entry.DelayLoading = false;
         }
         UpdatePathToBundleMap();
    }

    private static void UpdatePathToBundleMap()
    {
        mAssetPathToBundleEntry.Clear ();
        foreach (KeyValuePair<string, FAssetBundleEntry> entries in mBundleEntries) {
            FAssetBundleEntry entry = entries.Value;
            if ( entry == null ) continue;
            foreach (string path in entry.mStrippedNames) {
                mAssetPathToBundleEntry[path] = entry;
            }
        }
    }

    public static void UnloadBundleByPath(string assetPath, bool unloadAllRelatedObjectes = false) {
        if ( mAssetPathToBundleEntry.Count == 0 ) {
            UpdatePathToBundleMap();
        }
        string path = assetPath.ToLowerInvariant();

        FAssetBundleEntry entry = mAssetPathToBundleEntry.Get(path);

        if ( entry != null && ! entry.Unloaded ) {
            UnloadAssetBundle(entry, unloadAllRelatedObjectes);

            if (FConfigCore.GCFix1) {
                Futile.QueueGCCollect(true, 10f);
            } else {
                FUtil.GCCollect();
                FUtil.GCCollect();
            }
        }
    }

    public static bool IsAssetDownloaded(string assetPath)
    {
        string lowerPath = assetPath.ToLowerInvariant();
        FAssetBundleEntry entry = mAssetPathToBundleEntry.Get(lowerPath);

        if ( entry != null && entry.FileDownloaded ) {
            return true;
        }
        return false;
    }

    public static T GetAssetFromBundleOnly<T>(string assetPath) where T : UnityEngine.Object
    {
        string lowerPath = assetPath.ToLowerInvariant();

        if (FConfigCore.AssetBundleUnloading)
        {
            FAssetBundleEntry entry = mAssetPathToBundleEntry.Get(lowerPath);

            if (entry != null && entry.Unloaded )  {
                
                if (!entry.FileDownloaded)
                    return null; //Not downloaded yet.
                
                if ( entry.LoadBundleFromLocalFile(mAssetPathToBundleMap,mSceneNameMap, true, true,String.Empty) ) {
                    UpdatePathToBundleMap();
                }
            }
        } 

        AssetBundle ab = mAssetPathToBundleMap.Get(lowerPath);
        if (ab == null)
            return null;
        
        string name = Path.GetFileNameWithoutExtension(lowerPath);
        T result = ab.LoadAsset<T>(name);
        return result;
    }

    public static FAssetLoadResultUnion GetAssetFromBundleOnlyAsync<T>(string assetPath) where T : UnityEngine.Object
    {
        FAssetLoadResultUnion result = null;
        string lowerPath = assetPath.ToLowerInvariant();

        if (FConfigCore.AssetBundleUnloading)
        {
            FAssetBundleEntry entry = mAssetPathToBundleEntry.Get(lowerPath);

            if (entry != null && entry.Unloaded)
            {
                if (!entry.FileDownloaded)
                    return null; //Not downloaded yet.

                if (entry.mBundleRequest == null)
                {
                    AssetBundleCreateRequest bundleResult = entry.PreLoadBundleFromLocalFileAsync();

                    result = new FAssetLoadResultUnion();
                    result.mAssetBundleCreateRequest = bundleResult;
                    return result;
                }

                if (entry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, true, true, String.Empty))
                {
                    UpdatePathToBundleMap();
                }
            }
        }

        AssetBundle ab = mAssetPathToBundleMap.Get(lowerPath);
        if (ab == null)
            return null;

        string name = Path.GetFileNameWithoutExtension(lowerPath);
        result = new FAssetLoadResultUnion();
        result.mAssetBundleRequest = ab.LoadAssetAsync<T>(name);
        return result;
    }

    public static List<T> GetAll<T>(string assetPath) where T : UnityEngine.Object
    {
        List<T> result = new List<T>();
        
        //Load files from Resources.
        T[] resourceResult = Resources.LoadAll<T>(assetPath);
        result.AddRange(resourceResult);
        
        GetAllFromBundleOnly<T>(assetPath.ToLowerInvariant(), result);
        
        return result;
    }

    protected static void GetAllFromBundleOnly<T>(string assetPathLower, List<T> resultList) where T : UnityEngine.Object
    {
        foreach (KeyValuePair<string,AssetBundle> kvp in mAssetPathToBundleMap) {
            if (kvp.Key.StartsWith(assetPathLower)) {
                T asset = GetAssetFromBundleOnly<T>(kvp.Key);
                if (asset != null) {
                    resultList.Add(asset);
                }
            }
        }
    }

    public static string GetCanonicalSceneName(string sceneName)
    {
        string canonicalName = mSceneNameMap.Get(sceneName.ToLowerInvariant());
        if (canonicalName != null) {
            return canonicalName;
        }
        
        return Path.GetFileNameWithoutExtension(sceneName);
    }

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
        return SceneManager.LoadSceneAsync(FAssetBundleManager.GetCanonicalSceneName(sceneName), mode);
    }

    public static FAssetBundleEntry GetBundleForScene(string sceneName)
    {
        string canonicalName = GetCanonicalSceneName(sceneName);
        if (!canonicalName.Valid())
        {
            return null;
        }

        FAssetBundleEntry result;
        if (mCanonicalSceneToBundle.TryGetValue(canonicalName, out result))
        {
            return result;
        }

        return null;
    }

    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
        SceneManager.LoadScene(FAssetBundleManager.GetCanonicalSceneName(sceneName), mode);
    }
}
