/*
 * Holds process-wide feature switches and tuning values as public static fields and properties, so
 * any code can read or change them without an instance and every reader sees the same value.
 * Nothing in this class reads them, and each value shown is only a default until other code
 * assigns it. The only logic is in the UIHotspots setter, which keeps three other flags in step
 * with it.
 */
using TorneVik;
using UnityEngine;

public class FConfigCore
{
    public static bool WinMouseHack = true;

    public static bool LogConsumedInput = false;

    public static bool LogUnconsumedInput = false;

    public static string InputLoggerOptions = "None";

    public static string RecoveryLoggingContext = "Recovery";

    public static bool LowResSupport = true;

    // ASSET BUNDLES
    public static bool AssetBundleUnloading = true;

    public static bool AbFX = true;

    public static bool AbSound = true;

    public static bool AbUnits = true;

    public static bool AbAtlas = true;

    public static bool AbAtlasStartOnly = true;

    public static bool LabelGeomCache = false;

    public static string AssetBundleRootURL;

    public static bool AssetJITPreload = true;

    public static bool JITCards = true;

    public static bool JITUnits = true;

    public static bool JITSounds = true;

    public static bool AbAsync = true;

    public static float JITTimeout = 2.0f;

    public static int JITTimeoutCount = 200;

    public static bool JITImproved = true;

    public static bool LoadOnDemandFX = true;

    public static bool LoadOnDemandSound = true;
    // END ASSET BUNDLES

    public static bool AtlasUnloading = true;

    public static bool CompressedAtlases = true;

    public static bool BackgroundDownloads = true;

    public static int BundleDownloadTimeout = 20;

    public static bool DynamicFonts = true;

    public static bool FontClampFix = true;


    public static bool SoundFix = true;

    public static bool GCFix1 = true;

    public static bool LoadDelayFix = true;

    public static bool DisableDynamicIcons = true;

    public static bool CacheXMLMarkup = true;

    public static bool CacheFCharInfo = true;

    /// <summary>
    /// Backing field for UIHotspots. It is initialized directly, so the setter's side effects do
    /// not run at startup. PoolFLetterQuad therefore starts false, and the two cache flags start
    /// true only through their own initializers.
    /// </summary>
    private static bool mUIHotspots = true;

    /// <summary>
    /// Reading returns the stored flag. Writing also overwrites PoolFLetterQuad, CacheXMLMarkup and
    /// CacheFCharInfo with the same value, so any value given to those three earlier is lost. To
    /// give one of them a different value, set it after UIHotspots.
    /// </summary>
    public static bool UIHotspots
    {
        get { return mUIHotspots; }
        set
        {
            PoolFLetterQuad =  value;
            CacheXMLMarkup = value;
            CacheFCharInfo = value;

            mUIHotspots = value;
        }
    }

    public static bool LoadDelayedBundles = true;

    public static bool SceneDelayLoad = true;

    public static bool IgnoreStreamingAssetBundles = false;

    public static bool AbDelayLoad = false;

    public static bool JITLog = false;

    public static bool JITMaxCache = false;

    public static bool DontWaitOnAsyncLoading = false;


    public static bool LoadIfAvailable = false;

    public static bool LowMemTest = false;

    public static bool DisableConsoleSpew = false;

    public static bool HybridDynamicFonts = false;

    public static bool DynamicFontsFallback = false;

    public static bool DynamicSuperSample = false;

    public static bool DynamicMaxFonts = false;

    public static bool WideScreenSupport = true;

    public static bool SoundDataUnloading = false;

    public static int UnloadFrames = 30;

    public static bool TestDisable7330 = false;

    /// <summary>
    /// Starts false even though UIHotspots starts true. It becomes true only through a UIHotspots
    /// assignment or a direct one.
    /// </summary>
    public static bool PoolFLetterQuad = false;

    public static bool CullNodesX = false;

    public static bool LessLabelInv = false;

    public static bool PreloadAllBundles = false;

    public static bool QueuePreloadAssetBundle = false;

    public static bool TAN6463_AnimSpeed = false;

    public static bool DeallocateListItems = true;

    public static int VSyncLevel = -1;

    public static bool DontInitG = false;

    public static bool DontLoginG = false;

    public static bool NestedClippingEnabled = true;

    public static bool EnableGCCollect = true;

    public static bool EnableUnloadUnused = true;

    public static bool LazyPoolFix = true;

    public static bool AllowGamepadMode = true;

    /// <summary>
    /// These three auto-properties have no initializer, so they read false until something sets
    /// them.
    /// </summary>
    public static bool ObfuscateAndCompressInEditor { get; set; }

    public static bool FailOnBadSignatureInEditor { get; set; }

    public static bool ForceUnityLog { get; set; }
}
